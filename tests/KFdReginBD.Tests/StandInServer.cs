using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KFdReginBD;
using Xunit;

namespace KFdReginBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server (stubs/AppServer) under Mono on a free port on
    /// localhost, for as long as the tests of a class need it.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public const string User = "ana";
        public const string Password = "secreto";
        public readonly string Port = FreePort();
        private Process process;

        public StandInServer()
        {
            Start();
        }

        public static string FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        private void Start()
        {
            // The output folder is tests/KFdReginBD.Tests/bin/CONFIGURATION/net10.0.
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            var root = output.Parent.Parent.Parent.Parent.Parent.FullName;
            var exe = Path.Combine(root, "stubs", "AppServer", "bin", output.Parent.Name, "net48", "AppServer.exe");
            var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
            start.ArgumentList.Add(exe);
            start.ArgumentList.Add(Port);
            start.ArgumentList.Add(User + ":" + Password);
            process = Process.Start(start);
            Assert.StartsWith("Listening", process.StandardOutput.ReadLine());
        }

        /// <summary>Stops the server and starts it again on the same port: every session drops.</summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        /// <summary>Holds the server process where it stands, so that calls to it time out, until Restart.</summary>
        public void Hold()
        {
            Process.Start("kill", new[] { "-STOP", process.Id.ToString() }).WaitForExit();
        }

        /// <summary>A KFdRegin connected to the server as a COM client connects it, and logged in unless told not to.</summary>
        public KFdRegin Connect(bool login = true)
        {
            var regin = new KFdRegin();
            regin.Set_Appserver("localhost", Port);
            if (login)
                Assert.Equal(0, regin.ProgramLogin(new object[] { User, Password }, out _, out _));
            return regin;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
