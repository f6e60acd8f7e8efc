using System;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Xunit;

namespace PelroLor.Tests
{
    /// <summary>
    /// Messaging: the chat cache, and the requests of common phrases (ChatComm) and internal messages (MsgM). The replies
    /// are not checked: the view models read them through FunctionHelp.CheckOnLine, which names WPF types and cannot run here.
    /// </summary>
    public class MessagingTests
    {
        private const string Page = "{\"code\":1,\"data\":{\"total\":1,\"data\":[]}}";

        private static void LogIn()
        {
            LoginInfo.CurrentUser.id = "3";
            LoginInfo.CurrentUser.user_type = "9";
            LoginInfo.CurrentUser.post_token = "tk";
        }

        /// <summary>
        /// MsgMViewModel's constructor starts three requests at once (recent list, duty auditor, history);
        /// these tests call one request method on a view model without them.
        /// </summary>
        private static MsgMViewModel BareMsgM()
        {
            var vm = (MsgMViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MsgMViewModel));
            vm.MessagesNew = new ChatInfo[0];
            vm.CurPageR = 1;
            return vm;
        }

        [Fact]
        public void ChatCacheKeepsTheStartTimeAndTheMessagesInTheFormChatReadsBackAndClearChatDropsIt()
        {
            string oid = "t" + Guid.NewGuid().ToString("N");
            var sent = new[] { new ChatInfo { id = "11", msg_type = "1", content = "http://f/a.png", isSend = true } };

            Assert.True(FunctionHelp.SetChat(oid, "2024-05-01 10:00:00", sent));
            string cached = FunctionHelp.GetChat(oid);

            // ChatViewModel.GetMessage: the first 19 characters are the start_time of the next request, the rest the messages
            Assert.Equal("2024-05-01 10:00:00", cached.Substring(0, 19));
            ChatInfo[] back = JsonConvert.DeserializeObject<ChatInfo[]>(cached.Substring(19));
            Assert.Equal("11", back[0].id);
            Assert.Equal("http://f/a.png", back[0].content);
            Assert.True(back[0].isSend);

            FunctionHelp.DelChat(oid);
            Assert.Equal("", FunctionHelp.GetChat(oid));
        }

        [Fact]
        public void ChatCommAsksForTheFirstPageOnOpenAndThePagerPageAfter()
        {
            LogIn();
            ChatCommViewModel vm;
            using (var server = new LoopbackServer(200, Page))
            {
                LoopbackServer.PointConfigAt(server.Address);
                vm = new ChatCommViewModel();

                Assert.Equal("GET", server.Method);
                Assert.Equal("/admin/chat/getCommonList?size=8&page=1&keywords=", server.PathAndQuery);
                Assert.Equal("tk", server.Token);
            }
            using (var server = new LoopbackServer(200, Page))
            {
                LoopbackServer.PointConfigAt(server.Address);
                vm.GetComm(3);

                Assert.Equal("/admin/chat/getCommonList?size=8&page=3&keywords=", server.PathAndQuery);
                Assert.Equal(3, vm.PageCur);
            }
        }

        [Fact]
        public void ChatCommSearchSendsTheKeywords()
        {
            LogIn();
            using var server = new LoopbackServer(200, Page, 2);
            LoopbackServer.PointConfigAt(server.Address);
            var vm = new ChatCommViewModel();

            // btnSearch: keywords from the search box, then ChatComm.DgRefresh(1)
            vm.keywords = "种植";
            vm.GetComm(1);

            Assert.Equal("/admin/chat/getCommonList?size=8&page=1&keywords=种植", Uri.UnescapeDataString(server.PathAndQuery));
        }

        [Fact]
        public void UnreadCountAddsUpEveryConversationAfterAReadOne()
        {
            var vm = BareMsgM();
            vm.RecentMsgM = new[] { new MsgInfo { read = "0" }, new MsgInfo { read = "3" }, new MsgInfo { read = "2" } };

            vm.ComputeMsgMNum();

            Assert.Equal("5", vm.MsgMNum);
        }

        [Fact]
        public void AHistoryTextWithALinkAndNoDotIsNotAPicture()
        {
            // ChatViewModel.GetMessage asks checkPic2 of every piece that holds "http"
            Assert.False(FunctionHelp.checkPic2("see http"));
            Assert.True(FunctionHelp.checkPic2("http://f/a.png"));
        }

        [Fact]
        public void MsgMRecentListAsksForThePageOfConversations()
        {
            LogIn();
            var vm = BareMsgM();
            vm.CurPageR = 2;
            vm.startRecent = "";
            using var server = new LoopbackServer(200, Page);
            LoopbackServer.PointConfigAt(server.Address);

            vm.GetRecent().Wait();

            Assert.Equal("POST", server.Method);
            Assert.Equal("/pc/msg/getList", server.PathAndQuery);
            Assert.Equal("tk", server.Token);
            Assert.Equal("{\"page\":\"2\",\"size\":\"20\",\"start_time\":\"\"}", server.Body);
        }

        [Fact]
        public void MsgMHistoryAsksForTheConversationFromTheLastStartTime()
        {
            LogIn();
            var vm = BareMsgM();
            vm.MId = "3,7";
            vm.startTime = "2024-05-01 10:00:00";
            vm.MsgMType = "1";
            using var server = new LoopbackServer(200, "{\"code\":1,\"data\":{\"time\":\"2024-05-01 10:00:05\",\"msgList\":[]}}");
            LoopbackServer.PointConfigAt(server.Address);

            vm.GetMessage().Wait();

            Assert.Equal("/pc/Msg/getHistoryList", server.PathAndQuery);
            Assert.Equal("{\"ids\":\"3,7\",\"start_time\":\"2024-05-01 10:00:00\",\"end_time\":\"\",\"type\":\"1\"}", server.Body);
        }
    }
}
