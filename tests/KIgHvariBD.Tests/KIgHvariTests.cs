/*
 * Each test gets a fresh instance, so each one starts its own in-process server and KIgHvari, and
 * Dispose closes that server. The port comes from binding a listener to port 0 and releasing it.
 * The server writes one line per arriving call to Console.Out, so the tests swap Console.Out to
 * see what actually reached it. The slow mode makes that first write outlast a one-second call
 * timeout, which produces transport failures on demand. RestartServer reopens on the same port to
 * test how KIgHvari behaves after it loses its session.
 */
namespace KIgHvariBD.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// Drives KIgHvari as a COM caller does, against the stand-in application server hosted here on
    /// a free port with the one provider "customers".
    /// </summary>
    public class KIgHvariTests : IDisposable
    {
        /// <summary>
        /// Kept so that RestartServer reopens on the same address KIgHvari was pointed at.
        /// </summary>
        readonly string port;
        ServiceHost host;
        readonly KIgHvari server = new KIgHvari();
        /// <summary>
        /// owner is passed by ref and comes back as "owner" from the server's echo. output and
        /// error are out targets shared by the helpers.
        /// </summary>
        object owner = "owner", output;
        string error;

        public KIgHvariTests()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            host = AppServer.AppServer.Start(port, new[] { "customers" });
            server.Set_Appserver("localhost", port);
        }

        public void Dispose()
        {
            host.Close();
        }

        int Login(string user)
        {
            return server.ProgramLogin(new object[] { user, "secret" }, out output, out error);
        }

        /// <summary>
        /// The new host starts new sessions, so the server's per-session loggedIn flag is false
        /// again until something logs in.
        /// </summary>
        void RestartServer()
        {
            host.Close();
            host = AppServer.AppServer.Start(port, new[] { "customers" });
        }

        /// <summary>
        /// What the stand-in printed while the call ran. With slowServer, the stand-in's first line
        /// takes two seconds while the channel's call timeout is one second.
        /// </summary>
        string Arrived(Action call, bool slowServer = false)
        {
            // The server runs in this process and writes with Console.WriteLine, so swapping
            // Console.Out captures its lines.
            TextWriter console = Console.Out;
            StringWriter lines = slowServer ? new SlowWriter() : new StringWriter();
            if (slowServer)
                ((IContextChannel)typeof(KIgHvari).GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server)).OperationTimeout = TimeSpan.FromSeconds(1);
            Console.SetOut(lines);
            try
            {
                call();
                // Waiting three seconds lets the delayed write finish before Console.Out is
                // restored; otherwise that line would be lost from the result.
                if (slowServer)
                    Thread.Sleep(3000);
            }
            finally
            {
                // Runs even when the call throws, so a failing assertion cannot leave the output
                // redirected.
                Console.SetOut(console);
            }
            return lines.ToString().Trim();
        }

        /// <summary>
        /// Only the first WriteLine sleeps. That line is written before the server's method
        /// returns, so the reply comes after the client has already timed out.
        /// </summary>
        class SlowWriter : StringWriter
        {
            bool slept;

            public override void WriteLine(string value)
            {
                if (!slept)
                    Thread.Sleep(2000);
                slept = true;
                base.WriteLine(value);
            }
        }

        [Fact]
        public void ACallBeforeSetAppserverIsACOMException()
        {
            // No Set_Appserver call, so there is no address to reach.
            Assert.Throws<COMException>(() => new KIgHvari().BuscarFechaServidor());
        }

        [Fact]
        public void LoginGivesTheServersDataOrItsRefusalWithoutAnException()
        {
            // An empty user makes the server return 1 with "No user given". KIgHvari passes this
            // through as a return value and error text, not as an exception.
            Assert.NotEqual(0, Login(""));
            Assert.Equal("No user given", error);
            Assert.Equal(0, Login("ana"));
            Assert.Equal(new object[] { "ana" }, output);
            int timedOut = 0;
            // On timeout, Login also returns non-zero rather than throwing.
            Arrived(() => timedOut = Login("ana"), true);
            Assert.NotEqual(0, timedOut);
        }

        [Fact]
        public void ReadsThroughAProvider()
        {
            Login("ana");
            Assert.Equal(new object[] { "customers" }, server.AS_GetProviderNames());
            Assert.Equal(new object[] { "customers", "owner" }, server.AS_GetParams("customers", ref owner));
            Assert.Equal("row", server.AS_RowRequest("customers", "row", 1, ref owner));
            Assert.Equal(new object[] { "a", 1 }, server.AS_DataRequest("customers", new object[] { "a", 1 }));
        }

        /// <summary>
        /// parameters goes by ref as an object and must come back as "". records must equal the
        /// element count the server saw. For example, Records("select", new object[] { 1, "a" }, 2)
        /// gets RecsOut 2 and the packet customers|select|{1, "a"}.
        /// </summary>
        string Records(string commandText, object parameters, int expectedRecords)
        {
            int records;
            byte[] packet = (byte[])server.AS_GetRecords("customers", -1, out records, 0, commandText, ref parameters, ref owner);
            Assert.Equal(expectedRecords, records);
            Assert.Equal("", parameters);
            return Encoding.UTF8.GetString(packet);
        }

        [Fact]
        public void GetRecordsDataRequestAndGenericNormaliseTheirInput()
        {
            Login("ana");
            // DBNull arrives at the server as a one-element {""}, so one record is counted. The
            // null CommandText concatenates as nothing between the bars.
            Assert.Equal("customers||{\"\"}", Records(null, DBNull.Value, 1));
            Assert.Equal("customers|select|{5}", Records("select", 5, 1));
            Assert.Equal("customers|select|{1, \"a\"}", Records("select", new object[] { 1, "a" }, 2));
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("customers", DBNull.Value));
            Assert.Equal(1, server.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "" }, output);
        }

        [Fact]
        public void WritesThroughAProvider()
        {
            Login("ana");
            object parameters = "p";
            int errors = -1;
            // The server returns null, which the test expects KIgHvari to hand back to COM as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("customers", new byte[] { 1, 2, 3 }, 0, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal("AS_Execute(\"customers\", \"update\", \"p\", \"owner\")",
                Arrived(() => server.AS_Execute("customers", "update", ref parameters, ref owner)));
            // The call did reach the server, which printed its line, yet the caller gets the
            // inactivity message because the reply came too late.
            Assert.Equal("AS_ApplyUpdates(\"customers\", \"delta length 3\", 0, \"owner\")", Arrived(() => Assert.Contains("El tiempo de inactividad",
                Assert.Throws<COMException>(() => server.AS_ApplyUpdates("customers", new byte[] { 1, 2, 3 }, 0, out errors, ref owner)).Message), true));
        }

        [Fact]
        public void GenericCall()
        {
            Login("ana");
            Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out output));
            Assert.Equal(new object[] { "a", 1 }, output);
        }

        [Fact]
        public void ServerDate()
        {
            Login("ana");
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramPaths()
        {
            Login("ana");
            server.BuscarPathProgramaArreglo(new object[] { "P01" }, "", "A", "ana", out output);
            Assert.Equal(new object[] { "P01" }, output);
        }

        [Fact]
        public void UpdateExits()
        {
            Login("ana");
            Assert.Equal("ActualizarSalidas(\"P01\")", Arrived(() => server.ActualizarSalidas("P01")));
        }

        [Fact]
        public void GenerateRmt()
        {
            Login("ana");
            Assert.Equal(2, server.GenerarRMT(new object[] { "T1", "T2" }));
        }

        [Fact]
        public void AssignCompany()
        {
            Login("ana");
            Assert.Equal("AsignaEmpresa({\"E01\"})", Arrived(() => server.AsignaEmpresa(new object[] { "E01" })));
        }

        [Fact]
        public void RunSql()
        {
            Login("ana");
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out output, out error));
            Assert.Equal(new object[] { "select 1" }, output);
            // The exact single line shows the server received EjecutarSQL only once while it timed
            // out, with no resend inside the three-second window.
            Assert.Equal("EjecutarSQL({\"select 2\"})", Arrived(() => Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "select 2" }, out output, out error)), true));
        }

        [Fact]
        public void FaultsReachCOMWithTheServersTextAndTransportErrorsAsInactivity()
        {
            // Before login, the server's FaultException text is expected to reach the COMException
            // message.
            Assert.Contains("Not logged in", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
            Login("ana");
            // Exact equality means the fault text is passed through unchanged.
            Assert.Equal("Unknown provider: orders", Assert.Throws<COMException>(() => server.AS_GetParams("orders", ref owner)).Message);
            host.Close();
            // With the host closed, the transport error becomes the fixed inactivity message.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => server.Generic(DBNull.Value, out output)).Message);
        }

        [Fact]
        public void ARetryingCallLogsInAgainAfterTheServerRestarts()
        {
            Login("ana");
            RestartServer();
            // The restarted server's session is not logged in, yet EjecutarSQL succeeds. The
            // captured output must contain a ProgramLogin with the earlier user and password.
            string arrived = Arrived(() => Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out output, out error)));
            Assert.Contains("ProgramLogin({\"ana\", \"secret\"})", arrived);
            Assert.Equal(new object[] { "select 1" }, output);
        }

        [Fact]
        public void AsExecuteDoesNotReconnectAfterTheServerRestarts()
        {
            Login("ana");
            RestartServer();
            object parameters = "";
            // AS_Execute is expected to fail after the restart instead of logging in again.
            Assert.Throws<COMException>(() => server.AS_Execute("customers", "update", ref parameters, ref owner));
        }

        [Fact]
        public void CallsAfterDisposeAreCOMExceptions()
        {
            Login("ana");
            // Disposes only KIgHvari; the fixture's Dispose still closes the host afterwards.
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
