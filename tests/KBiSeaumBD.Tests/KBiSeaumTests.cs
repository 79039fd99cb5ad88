/*
 * Tests KBiSeaum end to end against an in-process KactusHost on a free loopback port. xUnit builds
 * a new instance for each test, so the constructor gives every test its own host and client, and
 * Dispose stops that host. Login, DropSession and LoginAndHoldReplies set up the session states
 * the tests need. The fields data, owner, error and count take the out and ref results of the
 * calls. Most expected values follow from KactusService echoing or counting what it receives.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using KactusServer;
using KBiSeaumBD;
using Xunit;

namespace KBiSeaumBD.Tests
{
    public class KBiSeaumTests : IDisposable
    {
        private readonly int port;
        private KactusHost host;
        private readonly KBiSeaum server = new KBiSeaum();
        private object data;
        private object owner = "owner";
        private string error;
        private int count;

        public KBiSeaumTests()
        {
            // Binding port 0 lets the operating system pick a free port, which is read back and
            // released so the host can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            StartHost();
            server.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            host.Stop();
        }

        /// <summary>
        /// KactusService accepts any non-empty user and password, so the default logs in and an
        /// empty password gives code 1.
        /// </summary>
        private int Login(string password = "secreto")
        {
            return server.ProgramLogin(new object[] { "ana", password }, out data, out error);
        }

        private void StartHost()
        {
            host = new KactusHost(port);
            host.Start();
        }

        /// <summary>
        /// Stop closes the listener and every open connection, so the client's channel dies with
        /// its session. The new host on the same port starts with an empty Sessions list, which
        /// makes Sessions[0] the next session opened.
        /// </summary>
        private void DropSession()
        {
            host.Stop();
            StartHost();
        }

        // Logs in through a relay to the host, then holds back the replies on that connection; later ones pass.
        private void LoginAndHoldReplies()
        {
            TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            int opened = 0, held = 0;
            Task.Run(async () =>
            {
                while (true)
                {
                    NetworkStream downstream = (await relay.AcceptTcpClientAsync()).GetStream();
                    NetworkStream upstream = new TcpClient("localhost", port).GetStream();
                    // Each connection keeps the number it was accepted with; its replies go back
                    // only while that number is at least held, which is read anew for each chunk.
                    int connection = opened++;
                    _ = downstream.CopyToAsync(upstream);
                    _ = Task.Run(async () =>
                    {
                        byte[] buffer = new byte[4096];
                        for (int n; (n = await upstream.ReadAsync(buffer)) > 0; )
                            if (connection >= held) await downstream.WriteAsync(buffer, 0, n);
                    });
                }
            });
            server.Set_Appserver("localhost", ((IPEndPoint)relay.LocalEndpoint).Port.ToString());
            Login();
            // held is 0 during Login, so that login's replies pass. Raising it to opened
            // afterwards blocks replies on every connection opened so far, while connections
            // opened later still get theirs.
            held = opened;
        }

        [Fact]
        public void ProgramLogin_AcceptsRefusesAndReportsAMissingServer()
        {
            Assert.Equal(1, Login(""));
            Assert.Empty((object[])data);
            Assert.Equal("Usuario o contraseña no válidos", error);

            Assert.Equal(0, Login());
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal("", error);

            host.Stop();
            KBiSeaum unreachable = new KBiSeaum();
            unreachable.Set_Appserver("localhost", port.ToString());
            // A missing server is reported through code 0, data 0 and an error naming host and
            // port, not through an exception.
            Assert.Equal(0, unreachable.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            Assert.Equal(0, data);
            Assert.Contains("localhost:" + port, error);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerDate()
        {
            Login();
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_SendsTheArrayAndDBNullAsAnEmptyString()
        {
            Login();
            Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out data));
            Assert.Equal(new object[] { "a", 1 }, data);
            // DBNull as input reaches the server as a one-element array holding an empty string,
            // which the stub echoes back and counts as 1.
            Assert.Equal(1, server.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            Login();
            server.ActualizarSalidas("PRG01");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsTheOutArray()
        {
            Login();
            server.BuscarPathProgramaArreglo(new object[] { "PRG01" }, "p", "A", "ana", out data);
            Assert.Equal(new object[] { "PRG01", "p", "A", "ana" }, data);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServerNumber()
        {
            Login();
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_ChangesTheSessionCompany()
        {
            Login();
            server.AsignaEmpresa(new object[] { "EMP01" });
            // Sessions[0] is this test's session, since each test has its own host and Login opens
            // its first connection.
            Assert.Equal("EMP01", host.Sessions[0].Company);
        }

        [Fact]
        public void EjecutarSQL_ReturnsCodeRowsAndError()
        {
            Login();
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(new object[] { "SELECT 1" }, data);
            Assert.Equal("", error);

            LoginAndHoldReplies();
            Assert.Contains("El tiempo de inactividad ha sido superado",
                Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "INSERT" }, out data, out error)).Message);
            // Two sessions, one from each Login, show that the timed-out call opened no further
            // session through the relay.
            Assert.Equal(2, host.Sessions.Count);
        }

        [Fact]
        public void AS_GetRecords_SendsParamsAndResetsThem()
        {
            Login();
            object parameters = new object[] { "p1", 2 };
            // The stub answers with provider, command text and the params it received. An array
            // goes as is, RecsOut counts its 2 items, and the client hands parameters back as an
            // empty string.
            Assert.Equal(new object[] { "dsp", "SELECT", new object[] { "p1", 2 } },
                server.AS_GetRecords("dsp", -1, out count, 0, "SELECT", ref parameters, ref owner));
            Assert.Equal(2, count);
            Assert.Equal("", parameters);

            parameters = 7;
            Assert.Equal(new object[] { "dsp", "SELECT", new object[] { 7 } },
                server.AS_GetRecords("dsp", -1, out count, 0, "SELECT", ref parameters, ref owner));

            parameters = DBNull.Value;
            Assert.Equal(new object[] { "dsp", "", new object[] { "" } },
                server.AS_GetRecords("dsp", -1, out count, 0, null, ref parameters, ref owner));
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNullForNull()
        {
            Login();
            // The stub returns null and copies Delta into OwnerData, so the client is expected to
            // give DBNull.Value and owner becomes "delta".
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("dsp", "delta", 0, out count, ref owner));
            Assert.Equal(0, count);
            Assert.Equal("delta", owner);

            LoginAndHoldReplies();
            Assert.Contains("El tiempo de inactividad ha sido superado",
                Assert.Throws<COMException>(() => server.AS_ApplyUpdates("dsp", "delta", 0, out count, ref owner)).Message);
            Assert.Equal(2, host.Sessions.Count);
        }

        [Fact]
        public void AS_GetParams_AS_RowRequest_AS_DataRequest_AnswerTheProvider()
        {
            Login();
            Assert.Equal("dsp", server.AS_GetParams("dsp", ref owner));
            Assert.Equal("row", server.AS_RowRequest("dsp", "row", 1, ref owner));
            Assert.Equal(new object[] { "d1" }, server.AS_DataRequest("dsp", new object[] { "d1" }));
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("dsp", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_PassesParamsByReference()
        {
            Login();
            object parameters = "";
            server.AS_Execute("dsp", "UPDATE", ref parameters, ref owner);
            Assert.Equal("UPDATE", parameters);
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheNamedProviders()
        {
            Login();
            server.AS_GetParams("dspA", ref owner);
            server.AS_GetParams("dspB", ref owner);
            // The stub lists provider names in order of first use in the session, joined by
            // commas.
            Assert.Equal("dspA,dspB", server.AS_GetProviderNames());
        }

        [Fact]
        public void ServerFault_BecomesCOMException()
        {
            // Without a login the stub throws FaultException "Sesión no iniciada". The host sends
            // it as a SOAP fault, and the client is expected to raise it as a COMException with
            // the same message.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => server.Generic(new object[0], out data)).Message);
        }

        [Fact]
        public void DroppedSession_LogsInAgainOrReportsInactivity()
        {
            Login();
            object parameters = "p";
            DropSession();
            // After the drop the call still succeeds and the new session's User is "ana", so the
            // client is expected to log in again on a new connection before sending the call.
            Assert.Equal(new object[] { "dsp", "", new object[] { "p" } },
                server.AS_GetRecords("dsp", -1, out count, 0, "", ref parameters, ref owner));
            Assert.Equal("ana", host.Sessions[0].User);

            DropSession();
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));

            // A third drop is expected to end in the inactivity message instead of another login.
            DropSession();
            Assert.Contains("El tiempo de inactividad ha sido superado",
                Assert.Throws<COMException>(() => server.Generic(new object[0], out data)).Message);

            Login();
            DropSession();
            // After a fresh Login and a drop, AS_Execute is expected to fail with some other
            // message.
            Assert.DoesNotContain("inactividad",
                Assert.Throws<COMException>(() => server.AS_Execute("dsp", "UPDATE", ref parameters, ref owner)).Message);

            Login("");
            DropSession();
            // After a failed login and a drop, the login error itself is what AS_GetRecords is
            // expected to throw.
            Assert.Equal("Usuario o contraseña no válidos",
                Assert.Throws<COMException>(() => server.AS_GetRecords("dsp", -1, out count, 0, "", ref parameters, ref owner)).Message);
        }

        [Fact]
        public void Dispose_ClosesTheSession()
        {
            Login();
            server.Dispose();
            // The host sees the closed connection asynchronously, when Serve ends and sets Ended,
            // so the test polls for up to five seconds.
            Assert.True(SpinWait.SpinUntil(() => host.Sessions[0].Ended, 5000));
            Assert.Throws<COMException>(() => server.Generic(new object[0], out data));
        }
    }
}
