using System.Net;
using System.Net.Sockets;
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
            byte[] data = null;
            ManualResetEvent done = new ManualResetEvent(false);
            comm.ZenveVoReadEvent += (object sender, BytesEventArgs e) =>
            {
                data = e.Data;
                done.Set();
            };
            send();
            Assert.True(done.WaitOne(10000));
            return data;
        }

        private static BrivetorComm Connect(int port)
        {
            Settings.Default.ServerHost = "127.0.0.1";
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

                ResponseDataObj login = comm.DecodeResponseObj(Answer(comm, comm.SendCmdLogin));
                Assert.NotEqual(ResponseDataObj.CODE_OK, login.Code);
                Assert.Equal(BrivetorCommnadDataObj.JOB_LOGIN, login.Cmd);
                Assert.Null(login.SessionID);

                BrivetorComm beat = Connect(port);
                ResponseDataObj heartbeat = beat.DecodeResponseObj(Answer(beat, beat.SendCmdHeartBeat));
                Assert.NotEqual(ResponseDataObj.CODE_OK, heartbeat.Code);
                Assert.Equal(BrivetorCommnadDataObj.JOB_BEAT, heartbeat.Cmd);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void NoServerOrUnreadableAnswerGivesNoResponse()
        {
            BrivetorComm comm = Connect(FreePort());
            byte[] data = Answer(comm, comm.SendCmdLogin);
            Assert.Null(data);
            Assert.Null(comm.DecodeResponseObj(data));
            Assert.Null(comm.DecodeResponseObj(System.Text.Encoding.UTF8.GetBytes("<html>busy</html>")));
        }
    }
}
