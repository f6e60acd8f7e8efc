using System;
using System.IO;
using System.Runtime.CompilerServices;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Xunit;

namespace PelroLor.Tests
{
    /// <summary>
    /// The auditor workspace (account type 9): the requests the view models send to a loopback peer
    /// (their replies pass through FunctionHelp.CheckOnLine, which names WPF types and cannot run here).
    /// </summary>
    public class AuditorTests
    {
        private static MainViewModel NewMain(string userId)
        {
            // not "9" and not on duty: the constructor then asks nothing of the server
            LoginInfo.CurrentUser = new LoginInfo { id = userId, UserType = "0", is_show = "0", post_token = "tk", audio = "0" };
            return new MainViewModel();
        }

        [Fact]
        public void OrdersByStatusAskTheAuditListForTheMenuStatusAndPage()
        {
            using var server = new LoopbackServer(200, "{\"code\":1,\"data\":{\"total\":25,\"data\":[{\"id\":\"7\",\"status\":\"9\"}]}}");
            LoopbackServer.PointConfigAt(server.Address);
            LoginInfo.CurrentUser = new LoginInfo { post_token = "tk" };
            var vm = new OrderCxViewModel("9-1") { KeyWord = "li", StartTime = "2024-01-01", EndTime = "2024-01-31" };

            vm.MultiSearch(2);

            Assert.Equal("POST", server.Method);
            Assert.Equal("/pc/audit/getOrderList?keywords=li&key_type=1&size=12&page=2&sid=0&status=9-1&start_time=2024-01-01&end_time=2024-01-31", server.PathAndQuery);
        }

        [Fact]
        public void DutyAsksWhoIsOnDutyForTheAuditor()
        {
            var vm = NewMain("5");
            using var server = new LoopbackServer(200, "{\"code\":1,\"data\":{\"id\":\"5\",\"name\":\"Li\"}}");
            LoopbackServer.PointConfigAt(server.Address);

            vm.GetDuty().Wait();

            Assert.Equal("/pc/audit/getDuty", server.PathAndQuery);
            Assert.Equal("{\"id\":\"5\"}", server.Body);
        }

        [Fact]
        public void OrderTipsAskFromTheLastStartTime()
        {
            var vm = NewMain("5");
            using var server = new LoopbackServer(200, "{\"code\":1,\"data\":{\"take_num\":0},\"time\":\"1700000000\"}");
            LoopbackServer.PointConfigAt(server.Address);

            vm.GetAlertOrder().Wait();

            Assert.Equal("/pc/index/getTips", server.PathAndQuery);
            Assert.Equal("{\"start_time\":\"\"}", server.Body);
        }

        [Fact]
        public void MarkingAChatAddsTheLatestMessageOnceAndUnmarkingRemovesIt()
        {
            // without the constructor, which asks the server and names WPF types
            var vm = (OrderLeftViewModel)RuntimeHelpers.GetUninitializedObject(typeof(OrderLeftViewModel));
            vm.Messages1 = new[] { new ChatInfo { oid = "3" }, new ChatInfo { oid = "4" } };
            vm.Messages2 = new ChatInfo[0];

            vm.ChatMark("4", "1");
            vm.ChatMark("9", "1");

            Assert.Equal("4", Assert.Single(vm.Messages2).oid);
            Assert.Equal(1, vm.MsgNum2);

            vm.ChatMark("4", "0");

            Assert.Empty(vm.Messages2);
            Assert.Equal(0, vm.MsgNum2);
        }
    }
}
