using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xunit;

namespace KFdReginBD.Tests
{
    /// <summary>
    /// Drives KFdRegin as a COM client does, against the stand-in application server.
    /// </summary>
    public class KFdReginTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// Text expected inside the COMException when a call fails at the transport, as when the
        /// server is held or the session has dropped; the tests only check that the message
        /// contains it.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado";
        private readonly StandInServer server;

        public KFdReginTests(StandInServer server)
        {
            this.server = server;
        }

        private static void Save(KFdRegin regin, string provider, params object[][] rows)
        {
            object owner = null;
            regin.AS_ApplyUpdates(provider, rows.Cast<object>().ToArray(), 0, out _, ref owner);
        }

        [Fact]
        public void ConnectsAndLogsIn()
        {
            using var regin = server.Connect(login: false);
            Assert.Equal(0, regin.ProgramLogin(new object[] { StandInServer.User, StandInServer.Password }, out object dataOut, out string error));
            Assert.Equal(new object[] { StandInServer.User }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void RefusedLoginReturnsOneAndATransportFailureReturnsZero()
        {
            using var regin = server.Connect(login: false);
            Assert.Equal(1, regin.ProgramLogin(new object[] { StandInServer.User, "mala" }, out _, out string error));
            Assert.Equal("Usuario o clave no validos", error);

            // FreePort returns a port it has just released, so nothing listens there and the login
            // fails in the transport. The expected result is 0, the same as a successful login,
            // with dataOut 0 and the failure in error, so the return code alone does not show
            // success.
            using var unreachable = new KFdRegin();
            unreachable.Set_Appserver("localhost", StandInServer.FreePort());
            Assert.Equal(0, unreachable.ProgramLogin(new object[] { StandInServer.User, StandInServer.Password }, out object dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.Contains("Could not connect", error);
        }

        [Fact]
        public void DataAccessMembersSaveReadAndRemoveRows()
        {
            using var regin = server.Connect();
            object owner = null;
            var rejected = regin.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { "A", 1 }, new object[] { "B", 2 }, "suelto" }, 0, out int errors, ref owner);
            Assert.Equal(new object[] { "suelto" }, rejected);
            Assert.Equal(1, errors);

            object parameters = new object[] { "B" };
            Assert.Equal(new object[] { new object[] { "B", 2 } }, regin.AS_GetRecords("CLIENTES", -1, out int count, 0, null, ref parameters, ref owner));
            Assert.Equal(1, count);
            Assert.Contains("CLIENTES", ((string)regin.AS_GetProviderNames()).Split(','));
            // AS_GetParams answers with the provider's row count, here 2.
            Assert.Equal(new object[] { 2 }, regin.AS_GetParams("CLIENTES", ref owner));
            Assert.Equal(new object[] { "A", 1 }, regin.AS_RowRequest("CLIENTES", "A", 0, ref owner));
            Assert.Equal(new object[] { "dato" }, regin.AS_DataRequest("CLIENTES", new object[] { "dato" }));

            object key = "A";
            // Removes every row whose first value equals the key and puts the number removed, 1,
            // into owner, so the row count falls from 2 to 1.
            regin.AS_Execute("CLIENTES", "", ref key, ref owner);
            Assert.Equal(1, owner);
            Assert.Equal(new object[] { 1 }, regin.AS_GetParams("CLIENTES", ref owner));
        }

        [Fact]
        public void GetRecordsSendsDBNullAsEmptyAndAScalarAsAnArrayAndClearsParams()
        {
            using var regin = server.Connect();
            Save(regin, "ARTICULOS", new object[] { "A" }, new object[] { "B" });
            object owner = null;

            object parameters = DBNull.Value;
            Assert.Equal(2, ((object[])regin.AS_GetRecords("ARTICULOS", -1, out _, 0, null, ref parameters, ref owner)).Length);
            Assert.Equal("", parameters);

            parameters = "B";
            // A scalar is expected to go as a one-element array, so only the row starting with B
            // returns, and parameters is again cleared to "".
            Assert.Equal(new object[] { new object[] { "B" } }, regin.AS_GetRecords("ARTICULOS", -1, out _, 0, null, ref parameters, ref owner));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ApplyUpdatesReturnsDBNullForANullResult()
        {
            using var regin = server.Connect();
            object owner = null;
            Assert.Equal(DBNull.Value, regin.AS_ApplyUpdates("BODEGAS", new object[] { new object[] { "B1" } }, 0, out int errors, ref owner));
            Assert.Equal(0, errors);
        }

        [Fact]
        public void DataRequestSendsDBNullAsEmptyAndThrowsOnANonArray()
        {
            using var regin = server.Connect();
            Save(regin, "CIUDADES", new object[] { "BOG" });
            Assert.Equal(new object[] { "" }, regin.AS_DataRequest("CIUDADES", DBNull.Value));
            // Unlike AS_GetRecords, a scalar here is expected to raise InvalidCastException rather
            // than be wrapped in an array.
            Assert.Throws<InvalidCastException>(() => regin.AS_DataRequest("CIUDADES", "dato"));
        }

        [Fact]
        public void GenericSendsValuesAndAsignaEmpresaSetsTheCompany()
        {
            using var regin = server.Connect();
            Assert.Equal(1, regin.Generic(DBNull.Value, out object values));
            Assert.Equal(new object[] { StandInServer.User, null, "" }, values);

            regin.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(2, regin.Generic(new object[] { "uno", 2 }, out values));
            Assert.Equal(new object[] { StandInServer.User, "EMP01", "uno", 2 }, values);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersDate()
        {
            using var regin = server.Connect();
            // Server and test run on one machine, so a minute either way covers the delay of the
            // call.
            Assert.InRange(regin.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheExit()
        {
            using var regin = server.Connect();
            regin.ActualizarSalidas("PRG01");
            object parameters = "PRG01", owner = null;
            Assert.Equal(new object[] { new object[] { "PRG01", StandInServer.User } }, regin.AS_GetRecords("SALIDAS", -1, out _, 0, null, ref parameters, ref owner));
        }

        [Fact]
        public void BuscarPathProgramaArregloFindsEachProgramsPath()
        {
            using var regin = server.Connect();
            Save(regin, "PROGRAMAS", new object[] { "PRG01", "/programas/prg01" });
            // PRG99 has no row under PROGRAMAS, so its path comes back as "".
            regin.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG99" }, "", "", StandInServer.User, out object paths);
            Assert.Equal(new object[] { "/programas/prg01", "" }, paths);
        }

        [Fact]
        public void GenerarRMTAddsAnRmt()
        {
            using var regin = server.Connect();
            // RMT rows persist across tests while the server runs, so only the step of one between
            // two calls is checked.
            var first = regin.GenerarRMT(new object[] { "RMT", 1 });
            Assert.Equal(first + 1, regin.GenerarRMT(new object[] { "RMT", 2 }));
        }

        [Fact]
        public void EjecutarSQLReturnsTheResultAndError()
        {
            using var regin = server.Connect();
            Assert.Equal(0, regin.EjecutarSQL(new object[] { "UPDATE T SET A = 1" }, out object rows, out string error));
            Assert.Equal(new object[] { "UPDATE T SET A = 1" }, rows);
            Assert.Equal("", error);
        }

        [Fact] // the address and the login input are kept for the reconnect
        public void DroppedSessionIsRecoveredOnlyWhereTheCodeSays()
        {
            using KFdRegin sql = server.Connect(), records = server.Connect(), refused = server.Connect();
            KFdRegin generic = server.Connect(), execute = server.Connect();
            Assert.Equal(1, refused.ProgramLogin(new object[] { StandInServer.User, "mala" }, out _, out _));
            // The restart kills the process, so every client session drops and the new process
            // starts with no providers; writer then logs in afresh and stores P1.
            server.Restart();
            using var writer = server.Connect();
            Save(writer, "PEDIDOS", new object[] { "P1" });
            object parameters = DBNull.Value, owner = null;

            // EjecutarSQL and AS_GetRecords are expected to reconnect, log in again and repeat the
            // call, so both succeed after the restart.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "DELETE FROM T" }, out _, out string error));
            Assert.Equal("", error);
            Assert.Equal(new object[] { new object[] { "P1" } }, records.AS_GetRecords("PEDIDOS", -1, out _, 0, null, ref parameters, ref owner));
            // Reconnecting with the stored wrong password is refused, and that login's error
            // becomes the exception message.
            Assert.Equal("Usuario o clave no validos", Assert.Throws<COMException>(() => refused.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _)).Message);

            object key = "P1";
            // AS_Execute is expected not to be repeated. It fails with an error other than the
            // inactivity one, and P1 remains, so the count stays 1.
            Assert.DoesNotContain(Inactivity, Assert.Throws<COMException>(() => execute.AS_Execute("PEDIDOS", "", ref key, ref owner)).Message);
            Assert.Equal(new object[] { 1 }, writer.AS_GetParams("PEDIDOS", ref owner));

            // The second transport failure leaves the channel faulted, and Dispose aborts it.
            for (var attempt = 0; attempt < 2; attempt++)
                Assert.Contains(Inactivity, Assert.Throws<COMException>(() => generic.Generic(new object[] { "x" }, out _)).Message);
            generic.Dispose();
        }

        [Fact] // a write that timed out may have been applied, so it is not sent again
        public void TimedOutWriteIsReportedNotSentAgain()
        {
            using KFdRegin updates = server.Connect(), sql = server.Connect();
            // kill -STOP freezes the process, so calls get no reply and time out.
            server.Hold();
            try
            {
                // Both writes run on separate tasks so that their timeouts run at the same time
                // instead of one after the other.
                var update = Task.Run(() => Assert.Throws<COMException>(() => Save(updates, "DEVOLUCIONES", new object[] { "D1" })));
                var statement = Task.Run(() => Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "DELETE FROM T" }, out _, out _)));
                Assert.Contains(Inactivity, update.Result.Message);
                Assert.Contains(Inactivity, statement.Result.Message);
            }
            finally
            {
                // Restart kills the stopped process and starts a fresh one, so the tests after
                // this one find a working server.
                server.Restart();
            }
        }

        [Fact]
        public void ServerFaultReachesTheCallerAsCOMException()
        {
            using var regin = server.Connect(login: false);
            var e = Assert.Throws<COMException>(() => regin.GenerarRMT(new object[] { "RMT" }));
            Assert.Equal("Debe iniciar sesion antes de esta operacion", e.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            var regin = server.Connect();
            regin.Dispose();
            // After Dispose, a call is expected to fail with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => regin.BuscarFechaServidor()).Message);
        }
    }
}
