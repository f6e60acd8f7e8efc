using System.Runtime.CompilerServices;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Xunit;

namespace PelroLor.Tests
{
    /// <summary>
    /// Order detail: the tooth ranges the detail windows show and the requests OrderDetailViewModel sends
    /// (taken without its constructor, which starts background requests; replies pass through
    /// FunctionHelp.CheckOnLine, which names WPF types and cannot run here).
    /// </summary>
    public class OrderDetailTests
    {
        private static OrderDetailViewModel Detail(string oid, string detailType)
        {
            LoginInfo.CurrentUser = new LoginInfo { id = "5", UserType = "9", post_token = "tk" };
            var vm = (OrderDetailViewModel)RuntimeHelpers.GetUninitializedObject(typeof(OrderDetailViewModel));
            vm.OId = oid;
            vm.DetailType = detailType;
            vm.OrderSaveTmp = new OrderSubmit();
            return vm;
        }

        [Theory]
        [InlineData("A1,A2,A3,B1,B2", "", "A3-B2")]
        [InlineData("A1,A2,A3,B5", "", "A3-A1,B5")]
        [InlineData("A1,A3", "", "A1,A3")]
        [InlineData("A1,A2,A3", "2", "A1,A2,A3")]
        public void NeighbouringTeethShowAsOneRangeAndGapsApart(string teeth, string zztype, string shown)
        {
            Assert.Equal(shown, FunctionHelp.lgDis(teeth, zztype));
        }

        [Fact]
        public void TheDetailIsAskedAsItsTypeThenAsReworkThenAsClinicOrder()
        {
            var vm = Detail("7", "1");
            using var server = new LoopbackServer(200, "{\"code\":0,\"msg\":\"none\"}", 3);
            LoopbackServer.PointConfigAt(server.Address);

            vm.GetDetail().Wait();

            Assert.Equal("/api/order/getDetail", server.PathAndQuery);
            Assert.Equal(new[]
            {
                "{\"id\":\"7\",\"type\":\"1\"}",
                "{\"id\":\"7\",\"type\":\"3\"}",
                "{\"id\":\"7\",\"type\":\"2\"}"
            }, server.Bodies);
        }

        [Fact]
        public void RecallAndSplitPostTheOrderToTheirEndpoints()
        {
            var vm = Detail("7", "1");
            using (var server = new LoopbackServer(200, "{\"code\":1}"))
            {
                LoopbackServer.PointConfigAt(server.Address);
                Record.Exception(() => vm.Revoke()); // the message box it then shows needs WPF
                Assert.Equal("/api/recall/recallOrder", server.PathAndQuery);
                Assert.Equal("{\"id\":\"7\"}", server.Body);
            }
            using (var server = new LoopbackServer(200, "{\"code\":1}"))
            {
                LoopbackServer.PointConfigAt(server.Address);
                Record.Exception(() => vm.SplitOrder("12"));
                Assert.Equal("/pc/audit/splitorder", server.PathAndQuery);
                Assert.Equal("{\"id\":\"12\"}", server.Body);
            }
        }

        [Fact]
        public void AnOldDataFileThatTheServerRefusesIsAFailedDownload()
        {
            LoginInfo.CurrentUser = new LoginInfo { id = "5", UserType = "9", post_token = "tk" };
            var vm = RuntimeHelpers.GetUninitializedObject(typeof(FetchDataBakViewModel));
            using var server = new LoopbackServer(500, "");
            LoopbackServer.PointConfigAt(server.Address);

            var files = (System.Threading.Tasks.Task<bool>)typeof(FetchDataBakViewModel)
                .GetMethod("GetFilesB", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(vm, new object[] { System.IO.Path.GetTempPath(), "u1" });

            Assert.False(files.Result);
            Assert.Equal("/api/medit/getMdtCaseFiles", server.PathAndQuery);
        }
    }
}
