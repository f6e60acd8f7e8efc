using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// The tests share AutoUpdater.config beside the assembly and LoginInfo.CurrentUser, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelroLor.Tests
{
    /// <summary>
    /// A one-request HTTP peer on 127.0.0.1 that records what it was sent and replies as told.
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

        public LoopbackServer(int status, string reply)
        {
            Address = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(() =>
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
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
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
