/*
 * Tests HttpUtil and Communicate against an HttpListener that the constructor starts on a free
 * loopback port. A background thread serves it until Dispose closes the listener. The server
 * records each request's Authorization header and answers by path. Paths under /test/ get a "0200
 * " reply that echoes the query, /missing gets 404 with an empty body, and any other path gets
 * "hello" plus the path.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CommUtil;
using Xunit;

namespace ArduinoVP.Tests.CommUtilTests
{
    // C3: the HTTP clients against a listener on this machine
    public class HttpTests : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        private readonly string mHost;
        /// <summary>
        /// Set on the server thread for each request and read by the test after its call has
        /// returned.
        /// </summary>
        private string mLastAuth;

        public HttpTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            mHost = "127.0.0.1:" + port;
            mListener.Prefixes.Add("http://" + mHost + "/");
            mListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (mListener.IsListening)
                {
                    HttpListenerContext ctx = mListener.GetContext();
                    mLastAuth = ctx.Request.Headers["Authorization"];
                    string path = ctx.Request.Url.PathAndQuery;
                    // The query is echoed without its '?', and one with no '=' gets "=42"
                    // appended: a get of volume reads back 42, and a set of volume=7 reads back 7.
                    string body = path.StartsWith("/test/") ? "0200 " + ctx.Request.Url.Query.Substring(1) + (path.Contains("=") ? "" : "=42")
                        : path.StartsWith("/missing") ? null : "hello " + path;
                    ctx.Response.StatusCode = body == null ? 404 : 200;
                    byte[] data = Encoding.UTF8.GetBytes(body ?? "");
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        public void Dispose()
        {
            mListener.Close();
        }

        [Fact]
        public void HttpGetReadsThePage()
        {
            Assert.Equal("hello /page", HttpUtil.HttpGet("http://" + mHost + "/page"));
        }

        [Fact]
        public void CommunicateGetsAndSetsCgiValuesWithBasicAuth()
        {
            Communicate comm = new Communicate(mHost, false);
            comm.User = "user";
            comm.Pass = "secret";

            Assert.Equal("42", comm.GetCmdValue("audio.cgi", "volume"));
            // Basic authentication sends the Base64 of "user:secret".
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret")), mLastAuth);
            Assert.Equal("7", comm.SetCmdValue("audio.cgi", "volume", "7"));
        }

        [Fact]
        public void CommunicateReturnsEmptyOnHttpError()
        {
            Communicate comm = new Communicate(mHost, false);
            // On a 404 HttpGetPage returns an empty string, and the status code is kept in
            // LastHttpStatusCode.
            Assert.Equal("", comm.HttpGetPage("http://" + mHost + "/missing", false));
            Assert.Equal(HttpStatusCode.NotFound, comm.LastHttpStatusCode);
        }
    }
}
