using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PelroLor.Utils;
using Xunit;

// The tests share AutoUpdater.config beside the assembly and LoginInfo.CurrentUser, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelroLor.Tests
{
    /// <summary>
    /// An HTTP peer on 127.0.0.1 that answers a number of requests as told and records what it was sent
    /// (the properties hold the last request, Bodies every body).
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Address { get; }
        public string Method { get; private set; }
        public string PathAndQuery { get; private set; }
        public string Token { get; private set; }
        public string ContentType { get; private set; }
        public string Body { get; private set; }
        public List<string> Bodies { get; } = new List<string>();

        public LoopbackServer(int status, string reply, int requests = 1)
        {
            Address = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(() =>
            {
                for (int i = 0; i < requests; i++)
                {
                    Serve(status, reply);
                }
            });
        }

        /// <summary>
        /// Points AutoUpdater.config beside the tests (which HttpValid and the view models read) at this machine.
        /// </summary>
        public static void PointConfigAt(string address, string uploadAddress = null)
        {
            new Config { PostUri = address, UploadUri = uploadAddress ?? address, ServerD = address }
                .SaveConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoUpdater.config"));
            HttpValid.Init();
        }

        private void Serve(int status, string reply)
        {
            var context = listener.GetContext();
            Method = context.Request.HttpMethod;
            PathAndQuery = context.Request.Url.PathAndQuery;
            Token = context.Request.Headers["token"];
            ContentType = context.Request.ContentType;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                Body = reader.ReadToEnd();
            }
            Bodies.Add(Body);
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => listener.Close();
    }
}
