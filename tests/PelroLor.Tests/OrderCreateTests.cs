using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Xunit;

namespace PelroLor.Tests
{
    /// <summary>
    /// Order creation and rework orders: the tooth-position rules OrderAdd/AddProject rest on, and the requests
    /// their view models build. Runs alone: it points AutoUpdater.config and LoginInfo.CurrentUser, both shared.
    /// What a view model does with the reply cannot run here: FunctionHelp.CheckOnLine names a DispatcherTimer,
    /// so only the request that goes out is checked.
    /// </summary>
    public class OrderCreateTests
    {
        private static void LogIn(string userType)
        {
            LoginInfo.CurrentUser = new LoginInfo { id = "5", puid = "4", UserType = userType, post_token = "tk" };
        }

        // view models whose constructors start background requests (or make a DispatcherTimer) are taken
        // without them; the test sets what the constructor would
        private static T Bare<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));

        private static string Join(ArrayList a) => string.Join(",", a.Cast<object>());

        [Theory]
        [InlineData("A1,B2,C3", "", 3)]
        [InlineData("A3-A5", "", 3)]
        [InlineData("A2-B3", "", 5)]
        [InlineData("A3-A5", "2", 5)]
        [InlineData("A3-A5", "-4", 1)]
        [InlineData("A3-A5", "A4", 3)]
        [InlineData("A1", "1数量变化", 2)]
        [InlineData("", "", 0)]
        public void ComputeNumCountsTeethBridgesAndTheAddedCount(string pos, string exclude, int num)
        {
            Assert.Equal(num, FunctionHelp.ComputeNum(pos, exclude));
        }

        [Fact]
        public void ToothRangesSplitNeighboursAndExclusionsFollowTheChart()
        {
            Assert.Equal("A1,A2,B1,B2,B3", Join(FunctionHelp.splitA("A2-B3")));
            Assert.Equal("C3,C4,C5", Join(FunctionHelp.splitA("C5-C3")));
            Assert.Equal("D4", Join(FunctionHelp.splitA("D4")));
            Assert.Equal("A3-A5|A1,B2", string.Join("|", FunctionHelp.splitB("A1,A3-A5,B2").Cast<object>()));

            Assert.Equal("A3,A5,A6", FunctionHelp.refExc("A3-A6", "A4"));
            Assert.Equal("A2,B2", FunctionHelp.refExc("A2-B2", "A1,B1"));
            Assert.Equal("A3-A6", FunctionHelp.refExc("A3-A6", ""));

            Assert.Equal("A2,B1", Join(FunctionHelp.GetBA("A1")));
            Assert.Equal("C7", Join(FunctionHelp.GetBA("C8")));
            Assert.Equal("D3,D5", Join(FunctionHelp.GetBA("D4")));

            Assert.Equal("1", FunctionHelp.checkIns("A", "B1,A3-A5,A7", 4, 4));
            Assert.Equal("0", FunctionHelp.checkIns("B", "A2-B3", 2, 2));
            Assert.Equal("-1", FunctionHelp.checkIns("A", "B1,A7", 4, 4));

            // FDI quadrant digits typed into the tooth boxes become letters: 1->A 2->B 4->C 3->D
            Assert.Equal("A1,B", FunctionHelp.regTxt("A1,2", "AB"));
            Assert.Equal("C1,D", FunctionHelp.regTxt("C1,3", "CD"));
            Assert.Equal("C1,C", FunctionHelp.regTxt("C1,4", "CD"));
        }

        [Theory]
        [InlineData("0", 0, "0", "/api/user/getFactory", "{\"id\":\"5\"}")]
        [InlineData("3", 0, "0", "/api/user/getFactory", "{\"id\":\"4\"}")]
        [InlineData("9", 0, "12", "/api/user/getFactory", "{\"id\":\"12\"}")]
        [InlineData("4", 1, "0", "/pc/user/getUserList", "{\"type\":\"2\",\"user_type\":\"0\",\"is_reset\":\"2\",\"page\":\"1\",\"size\":\"1000\"}")]
        [InlineData("9", 0, "0", null, null)]
        public void OrderAddAsksForTheFactoriesOfTheClinicTheUserWorksFor(string userType, int wt, string clinicId, string path, string body)
        {
            LogIn(userType);
            using var server = new LoopbackServer(200, "{\"code\":1,\"data\":[]}");
            LoopbackServer.PointConfigAt(server.Address);
            var vm = Bare<OrderAddViewModel>();
            vm.Wt = wt;
            vm.OrderSave = new OrderSubmit { clinic_id = clinicId };

            vm.GetFactory().Wait();

            Assert.Equal(path, server.PathAndQuery);
            Assert.Equal(body, server.Body);
        }

        [Fact]
        public void OrderAddChecksThePatientNameForARework()
        {
            LogIn("9");
            using var server = new LoopbackServer(200, "{\"code\":1,\"data\":[]}");
            LoopbackServer.PointConfigAt(server.Address);
            var vm = Bare<OrderAddViewModel>();
            vm.OrderSave = new OrderSubmit { clinic_id = "12" };

            Assert.Equal("", vm.checkReturn(""));
            Assert.Null(server.Body); // no name, no question
            vm.checkReturn("张三");

            Assert.Equal("/pc/order/getRefundByName", server.PathAndQuery);
            Assert.Equal("{\"patient_name\":\"张三\",\"uid\":\"12\"}", server.Body);
        }

        [Fact]
        public void ReworkOrderSendsItsProjectsSortedCountedAndTyped()
        {
            LogIn("9");
            using var server = new LoopbackServer(200, "{\"code\":1}");
            LoopbackServer.PointConfigAt(server.Address);
            var vm = Bare<OrderReturnViewModel>();
            vm.UserType = "9";
            vm.OId = "7";
            vm.OrderSaveTmp = new OrderSubmit { kqFlagHt = "{\"AB\":0,\"CD\":0}" }; // as GetDetail leaves it
            vm.OrderSave = vm.OrderSaveTmp;
            vm.Jt1Mate = new[]
            {
                new Material { id = "5", Pos = "B2,A1", GoodsName = "基台", JtPlat = "P", JtModel = "M", exclude = "" },
                new Material { id = "6", Pos = "A4", GoodsName = "", exclude = "" },
            };
            vm.Jt0Mate = new[] { new Material { id = "9", Pos = "A3-A5", GoodsName = "全瓷冠", chi_type = "2", exclude = "1" } };

            // the reply is shown in a WPF message box, which cannot open here
            Record.Exception(() => vm.editOrderPlate("添加新项：全瓷冠/A3-A5"));

            Assert.Equal("/api/order/editOrderPlate", server.PathAndQuery);
            JObject body = JObject.Parse(server.Body);
            Assert.Equal(("7", "添加新项：全瓷冠/A3-A5"), ((string)body["id"], (string)body["log"]));
            JArray project = (JArray)body["project"];
            Assert.Equal(2, project.Count); // the implant without a product is left out
            Assert.Equal(("5", "A1,B2", "1", "2", "P", "M"), ((string)project[0]["pid"], (string)project[0]["tooth"],
                (string)project[0]["chi_type"], (string)project[0]["num"], (string)project[0]["system_zz"], (string)project[0]["system_xh"]));
            Assert.Equal(("9", "A3-A5", "2", "4"), ((string)project[1]["pid"], (string)project[1]["tooth"],
                (string)project[1]["chi_type"], (string)project[1]["num"]));

            vm.UserType = "2";
            Assert.True(vm.editOrderPlate("x")); // designers and factories do not edit the plate
        }

        [Fact]
        public void ReworkProjectEditSendsTheProjectAndABlankToothDeletesIt()
        {
            LogIn("9");
            var vm = Bare<OrderReturnViewModel>();
            vm.OId = "7";
            using (var server = new LoopbackServer(200, "{\"code\":1,\"data\":{\"id\":\"88\"}}"))
            {
                LoopbackServer.PointConfigAt(server.Address);
                vm.setProject("0", "0", "12", "3", "A3-A5", "2", "", "");
                Assert.Equal("/pc/order/editProject", server.PathAndQuery);
                Assert.Equal("{\"id\":\"0\",\"oid\":\"7\",\"pid\":\"12\",\"num\":\"3\",\"tooth\":\"A3-A5\",\"chi_type\":\"2\",\"system_zz\":\"\",\"system_xh\":\"\"}", server.Body);
            }
            using (var server = new LoopbackServer(200, "{\"code\":1}"))
            {
                LoopbackServer.PointConfigAt(server.Address);
                Assert.Equal("0", vm.setProject("0", "88", "12", "0", " ", "2", "", ""));
                Assert.Equal("/api/order/deleteProject", server.PathAndQuery);
                Assert.Equal("{\"id\":\"88\"}", server.Body);
            }
        }

        [Fact]
        public void ANewDoctorIsAddedToTheOrdersClinic()
        {
            LogIn("0");
            using var server = new LoopbackServer(200, "{\"code\":1}");
            LoopbackServer.PointConfigAt(server.Address);
            var vm = Bare<SelDocColViewModel>();
            vm.clinic_id = "12";

            _ = vm.SaveDoctor("王医生", "13800000000");

            Assert.Equal("/admin/doctor/add", server.PathAndQuery);
            Assert.Equal("{\"pid\":\"12\",\"name\":\"王医生\",\"phone\":\"13800000000\"}", server.Body);
        }

        [Fact]
        public void FetchDataAsksForAPageOfTheScanFiles()
        {
            LogIn("0");
            using var server = new LoopbackServer(200, "{\"code\":1,\"data\":{\"total\":0,\"data\":[]}}");
            LoopbackServer.PointConfigAt(server.Address);
            var vm = Bare<FetchDataViewModel>();
            vm.PageSize = 4;
            vm.FType = "1,2,3,4";
            vm.KeyWord = "张三";

            vm.GetDownLoads(2);

            Assert.Equal("/api/file/getList", server.PathAndQuery);
            Assert.Equal("{\"page\":\"2\",\"size\":\"4\",\"type\":\"1,2,3,4\",\"keywords\":\"张三\"}", server.Body);
            Assert.Equal(2, vm.PageCur);
        }

        [Theory]
        [InlineData(1, "/api/xianLin/getOrderList")]
        [InlineData(2, "/api/pintai/getList")]
        [InlineData(3, "/api/medit/getMdtCaseList")]
        public void FetchDataBakAsksTheScannerPlatformOfTheTab(int tab, string path)
        {
            LogIn("0");
            using var server = new LoopbackServer(200, "{\"code\":1,\"data\":[]}");
            LoopbackServer.PointConfigAt(server.Address);
            var vm = Bare<FetchDataBakViewModel>();
            vm.TabIndex = tab;
            vm.PageSize = 8;

            vm.GetDownLoads(0);

            Assert.Equal(path, server.PathAndQuery);
            Assert.Equal("", server.Body);
        }
    }
}
