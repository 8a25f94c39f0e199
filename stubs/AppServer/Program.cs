// Stand-in for the application server, which can't be had here: it serves the contract that the
// library calls, computing each answer from what it is sent and from what earlier calls stored.
// Started as: mono AppServer.exe PORT USER:PASSWORD [USER:PASSWORD ...]
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KFdReginBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class Service : IKFdReginWCF
    {
        static HashSet<string> Users;
        // Providers, each a named list of rows, shared by all sessions; every use holds its lock.
        static readonly Dictionary<string, List<object[]>> Providers = new Dictionary<string, List<object[]>>();
        string user;
        object company;

        static void Main(string[] args)
        {
            Users = new HashSet<string>(args.Skip(1));
            var address = "net.tcp://localhost:" + args[0] + "/";
            var host = new ServiceHost(typeof(Service));
            var endpoint = host.AddServiceEndpoint(typeof(IKFdReginWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArrays(operation));
            }
            host.Description.Behaviors.Add(new FaultReplies());
            host.Open();
            Console.WriteLine("Listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        void LoggedIn()
        {
            if (user == null)
                throw new FaultException("Debe iniciar sesion antes de esta operacion");
        }

        static List<object[]> Rows(string name, bool create = false)
        {
            List<object[]> rows;
            if (!Providers.TryGetValue(name, out rows))
            {
                if (!create)
                    throw new FaultException("Proveedor desconocido: " + name);
                Providers[name] = rows = new List<object[]>();
            }
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            var items = (object[])Delta;
            lock (Providers)
                Rows(ProviderName, true).AddRange(items.OfType<object[]>());
            var rejected = items.Where(item => !(item is object[])).ToArray();
            ErrorCount = rejected.Length;
            return rejected.Length == 0 ? null : rejected;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            var key = Params[0];
            object[] rows;
            lock (Providers)
                rows = Rows(ProviderName).Where(row => "".Equals(key) || Equals(row[0], key)).Take(Count >= 0 ? Count : int.MaxValue).ToArray<object>();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            lock (Providers)
                Rows(ProviderName);
            return Data;
        }

        // The contract declares no array type for this result, so the names go as one string.
        public object AS_GetProviderNames()
        {
            LoggedIn();
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            lock (Providers)
                return new object[] { Rows(ProviderName).Count };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            lock (Providers)
                return Rows(ProviderName).FirstOrDefault(row => Equals(row[0], Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            var key = Params;
            lock (Providers)
                OwnerData = Rows(ProviderName).RemoveAll(row => Equals(row[0], key));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (!Users.Contains(string.Join(":", pDataIN)))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            lock (Providers)
                Rows("SALIDAS", true).Add(new object[] { pStCodProg, user });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            List<object[]> programs;
            lock (Providers)
            {
                if (!Providers.TryGetValue("PROGRAMAS", out programs))
                    programs = new List<object[]>();
                pDataOUT = pArrPrograma.Select(code => programs.Where(row => Equals(row[0], code)).Select(row => row[1]).DefaultIfEmpty("").First()).ToArray();
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            lock (Providers)
            {
                var rows = Rows("RMT", true);
                rows.Add(pDataIN);
                return rows.Count;
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = pDataIN[0];
        }

        // The stand-in has no SQL engine: a statement is echoed back, an empty one is refused.
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            pDataOUT = pDataIN;
            pStError = "".Equals(pDataIN[0]) ? "La sentencia SQL esta vacia" : "";
            return pStError == "" ? 0 : 1;
        }
    }

    // Mono ignores [ServiceKnownType(typeof(object[]))] on synchronous operations; this adds it.
    class KnownArrays : DataContractSerializerOperationBehavior
    {
        public KnownArrays(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    // Mono sends no reply for a FaultException; this builds the fault reply to the request itself.
    class FaultReplies : IServiceBehavior, IErrorHandler
    {
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var request = OperationContext.Current.IncomingMessageHeaders;
            fault = Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), error.Message), request.Action + "Fault");
            fault.Headers.RelatesTo = request.MessageId;
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }
}
