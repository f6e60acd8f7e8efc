using System;
using System.IO;
using PelroLor.Utils;
using Xunit;

namespace PelroLor.Tests
{
    /// <summary>
    /// HttpValid against a loopback peer named by AutoUpdater.config beside the test assembly.
    /// </summary>
    public class HttpValidTests
    {
        [Fact]
        public void AnHttpErrorStatusIsAnErrorResult()
        {
            using var server = new LoopbackServer(500, "boom");
            LoopbackServer.PointConfigAt(server.Address);

            Result res = HttpValid.HttpPost("/pc/order/getList", "tk", "{}", 5);

            Assert.Equal(0, res.code);
            Assert.Contains("(500)", res.msg);
        }

        [Fact]
        public void ARefusedConnectionIsAnErrorResult()
        {
            LoopbackServer.PointConfigAt("http://127.0.0.1:" + LoopbackServer.FreePort());

            Result res = HttpValid.HttpPost("/pc/user/login", "", "{}", 5);

            Assert.Equal(0, res.code);
            Assert.False(string.IsNullOrEmpty(res.msg));
        }

        [Fact]
        public void UploadPostsTheFileToTheUploadServerAndReturnsTheRawReply()
        {
            using var server = new LoopbackServer(200, "{\"code\":1,\"data\":{\"filepath\":\"http://f/a.png\"}}");
            LoopbackServer.PointConfigAt("http://127.0.0.1:1", server.Address);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "scan-bytes");

            string reply = HttpValid.HttpUpload("/api/common/upload?serverPath=user/x&name=a.png", file, "filename", 5);

            Assert.Equal("/api/common/upload?serverPath=user/x&name=a.png", server.PathAndQuery);
            Assert.StartsWith("multipart/form-data", server.ContentType);
            Assert.Contains("name=filename", server.Body);
            Assert.Contains("scan-bytes", server.Body);
            Assert.Contains("http://f/a.png", reply);
        }
    }
}
