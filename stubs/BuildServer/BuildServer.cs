/*
 * STAND-IN for the kit's login and build server, which is not part of this repository.
 * It listens on this machine (localhost and 127.0.0.1) at the port given (80 by default) and
 * speaks the program's wire format: an HTTP POST whose body is a JSON command
 * {"Cmd": "login" | "beat" | "build" | "logout", ...}, answered with a JSON response
 * {"Code", "Cmd", "SessionID", "HexFile"}.
 * The real server holds the licence check: a login grants the session that the program validates.
 * This stand-in grants none: it refuses every login, and every command that needs a session gets
 * the same refusal (Code 1). It builds nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace BuildServer
{
    public class BuildServer
    {
        public const int CODE_REFUSED = 1;

        private readonly HttpListener mListener = new HttpListener();

        public BuildServer(int port)
        {
            mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            mListener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            mListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            mListener.Close();
        }

        private void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = mListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string cmd = null;
                try
                {
                    using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    {
                        cmd = (string)JObject.Parse(reader.ReadToEnd())["Cmd"];
                    }
                }
                catch (Exception)
                {
                    ctx.Response.StatusCode = 400;
                }
                Console.WriteLine("{0:HH:mm:ss} {1}: refused", DateTime.Now, cmd ?? "bad request");
                JObject answer = new JObject { ["Code"] = CODE_REFUSED, ["Cmd"] = cmd };
                byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 80;
            BuildServer server = new BuildServer(port);
            server.Start();
            Console.WriteLine("Build server stand-in on localhost:{0}; every login is refused. Enter ends it.", port);
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);   // no console: runs until killed
            }
            server.Stop();
        }
    }
}
