/*
 * Exercises BrivetorComm's HTTP link to the build server. Each test points
 * Settings.Default.ServerPort at a free loopback port through Connect, sends a command and waits
 * for the bytes raised by ZenveVoReadEvent. One test runs the BuildServer class, which answers
 * every command with code 1 and no session. Another drives an HttpListener by hand, so the build
 * and heartbeat requests can be answered in reverse order. The last sends to a port nobody listens
 * on. ServerPort is shared settings state, so every client here is built right after Connect
 * writes the test's port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ArduinoVP.Events;
using ArduinoVP.Properties;
using ArduinoVP.Zenvevo;
using Xunit;

namespace ArduinoVP.Tests.ArduinoVPTests
{
    // J4, J19, J24: the server link, against the stand-in build server
    public class BrivetorCommTests
    {
        /// <summary>
        /// Binding to port 0 lets the operating system choose an unused port; the probe is stopped
        /// at once so that port can be given to the server under test.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // sends as the program does and waits for the answer handed to ZenveVoReadEvent
        private static byte[] Answer(BrivetorComm comm, System.Action send)
        {
            // data stays null if the event is raised without data, which is the no-server case
            // tested at the end.
            byte[] data = null;
            ManualResetEvent done = new ManualResetEvent(false);
            comm.ZenveVoReadEvent += (object sender, BytesEventArgs e) =>
            {
                data = e.Data;
                done.Set();
            };
            send();
            // WaitOne gives up after 10000 ms and returns false, so a client that never raises the
            // event fails the test instead of hanging it.
            Assert.True(done.WaitOne(10000));
            return data;
        }

        // the program's default host, on the test's port
        private static BrivetorComm Connect(int port)
        {
            // The client takes its server port from Settings.Default, so the test port is written
            // there before the client is created.
            Settings.Default.ServerPort = port;
            return new BrivetorComm { UID = 0, SerialCode = "SN-0001" };
        }

        [Fact]
        public void StandInRefusesLoginAndSessionlessHeartbeat()
        {
            int port = FreePort();
            BuildServer.BuildServer server = new BuildServer.BuildServer(port);
            server.Start();
            try
            {
                BrivetorComm comm = Connect(port);

                // BuildServer echoes the Cmd it read, sets Code to 1 and adds no SessionID, so the
                // decoded login keeps the job name but carries no session.
                ResponseDataObj login = comm.DecodeResponseObj(Answer(comm, comm.SendCmdLogin));
                Assert.NotEqual(ResponseDataObj.CODE_OK, login.Code);
                Assert.Equal(BrivetorCommnadDataObj.JOB_LOGIN, login.Cmd);
                Assert.Null(login.SessionID);

                // A fresh client holds no session from the refused login, and its heartbeat gets
                // the same refusal with the beat job echoed.
                BrivetorComm beat = Connect(port);
                ResponseDataObj heartbeat = beat.DecodeResponseObj(Answer(beat, beat.SendCmdHeartBeat));
                Assert.NotEqual(ResponseDataObj.CODE_OK, heartbeat.Code);
                Assert.Equal(BrivetorCommnadDataObj.JOB_BEAT, heartbeat.Cmd);
            }
            finally
            {
                // Closing the listener makes the blocking GetContext in the server thread throw,
                // which ends its loop.
                server.Stop();
            }
        }

        /// <summary>
        /// BeginGetContext with a 10-second wait gives a timeout that a blocking GetContext lacks;
        /// EndGetContext then returns the request that arrived.
        /// </summary>
        private static HttpListenerContext Accept(HttpListener server)
        {
            IAsyncResult pending = server.BeginGetContext(null, null);
            Assert.True(pending.AsyncWaitHandle.WaitOne(10000));
            return server.EndGetContext(pending);
        }

        private static void Reply(HttpListenerContext ctx, string cmd)
        {
            // Only Code and Cmd are sent, which is all the test reads back through
            // DecodeResponseObj.
            byte[] body = Encoding.UTF8.GetBytes("{\"Code\":" + ResponseDataObj.CODE_OK + ",\"Cmd\":\"" + cmd + "\"}");
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        // J19: a heartbeat sent while the server builds does not abandon the build
        [Fact]
        public void HeartbeatWhileBuildingKeepsTheBuildAnswer()
        {
            int port = FreePort();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://localhost:" + port + "/");
            server.Start();
            // An empty temporary file is the source handed to SendCmdBuild; finally deletes it.
            string source = Path.GetTempFileName();
            try
            {
                BrivetorComm comm = Connect(port);
                List<string> answered = new List<string>();
                // Two answers are expected, build and heartbeat; the handler adds them under a
                // lock because each reply can be raised from its own thread.
                CountdownEvent done = new CountdownEvent(2);
                comm.ZenveVoReadEvent += (object sender, BytesEventArgs e) =>
                {
                    lock (answered)
                    {
                        answered.Add(comm.DecodeResponseObj(e.Data)?.Cmd);
                    }
                    done.Signal();
                };

                // Order matters: the build request is accepted and held unanswered, the heartbeat
                // is sent and answered first, and only then is the build answered, so both answers
                // must still reach the event.
                comm.SendCmdBuild(source);
                HttpListenerContext build = Accept(server);
                comm.SendCmdHeartBeat();
                Reply(Accept(server), BrivetorCommnadDataObj.JOB_BEAT);
                Reply(build, BrivetorCommnadDataObj.JOB_BUILD);

                Assert.True(done.Wait(10000));
                Assert.Contains(BrivetorCommnadDataObj.JOB_BUILD, answered);
                Assert.Contains(BrivetorCommnadDataObj.JOB_BEAT, answered);
            }
            finally
            {
                server.Close();
                File.Delete(source);
            }
        }

        [Fact]
        public void NoServerOrUnreadableAnswerGivesNoResponse()
        {
            // Nothing listens on the fresh port, so the event is raised with null data;
            // DecodeResponseObj returns null for that and for a body that is not JSON.
            BrivetorComm comm = Connect(FreePort());
            byte[] data = Answer(comm, comm.SendCmdLogin);
            Assert.Null(data);
            Assert.Null(comm.DecodeResponseObj(data));
            Assert.Null(comm.DecodeResponseObj(System.Text.Encoding.UTF8.GetBytes("<html>busy</html>")));
        }
    }
}
