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
    /// Clinic/designer/factory/company workspaces: the list requests their view models send. The replies are not
    /// checked: every view model reads them through FunctionHelp.CheckOnLine, which names WPF types and so cannot run
    /// here (the view model catches that and returns 0).
    /// </summary>
    public class WorkspaceTests
    {
        private const string Page = "{\"code\":1,\"data\":{\"total\":1,\"data\":[]}}";

        private static void LogIn(string userType)
        {
            LoginInfo.CurrentUser.UserType = userType;
            LoginInfo.CurrentUser.id = "7";
            LoginInfo.CurrentUser.yy_id = "3";
            LoginInfo.CurrentUser.post_token = "tk";
        }

        [Fact]
        public void PatientSAsksTheUserTypesOrderListForTheCallersStatusAndPage()
        {
            LogIn("1");
            using var server = new LoopbackServer(200, Page);
            LoopbackServer.PointConfigAt(server.Address);
            var vm = new PatientSViewModel("0") { keywords = "wang" };
            vm.Ref("3,4,5,6,7,9");

            vm.GetOrder(2);

            Assert.Equal("GET", server.Method);
            Assert.Equal("/api/designer/getOrderList?keywords=wang&size=15&page=2&status=3,4,5,6,7,9", server.PathAndQuery);
            Assert.Equal("tk", server.Token);
        }

        [Theory]
        [InlineData("0", "/pc/order/getList?keywords=k&size=9&page=2&status=6,7,9&type=1&start_time=&end_time=")]
        [InlineData("3", "/pc/audit/getOrderList?keywords=k&key_type=1&size=9&page=2&sid=0&type=1&status=12&start_time=&end_time=")]
        public void SelPatientListsTheOrdersARedoCanStartFrom(string userType, string pathAndQuery)
        {
            LogIn(userType);
            using var server = new LoopbackServer(200, Page);
            LoopbackServer.PointConfigAt(server.Address);

            new SelPatientViewModel { keywords = "k" }.GetOrder(2);

            Assert.Equal(pathAndQuery, server.PathAndQuery);
        }

        [Fact]
        public void DoctorLListsTheClinicsDoctorsPageByPage()
        {
            LogIn("0");
            using var server = new LoopbackServer(200, Page);
            LoopbackServer.PointConfigAt(server.Address);

            new DoctorLViewModel { keywords = "li" }.GetDoctor(2);

            Assert.Equal("GET", server.Method);
            Assert.Equal("/api/doctor/list?keyword=li&size=10&page=2", server.PathAndQuery);
        }

        [Theory]
        [InlineData("2", "7")]
        [InlineData("4", "3")]
        public void UserLListsTheOperatorsOfTheFactoryItselfOrOfTheCompany(string userType, string yyId)
        {
            LogIn(userType);
            using var server = new LoopbackServer(200, Page);
            LoopbackServer.PointConfigAt(server.Address);

            new UserLViewModel { keywords = "k" }.GetUser(1);

            Assert.Equal("/api/department/getOperaterList", server.PathAndQuery);
            Assert.Equal("{\"yy_id\":\"" + yyId + "\",\"page\":\"1\",\"size\":\"10\",\"keyword\":\"k\"}", server.Body);
        }

        [Fact]
        public void MainGListsTheOperatorsOfTheSelectedType()
        {
            LogIn("4");
            // without the constructor, whose own requests would reach the peer first
            var vm = (MainGViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainGViewModel));
            using var server = new LoopbackServer(200, Page);
            LoopbackServer.PointConfigAt(server.Address);
            vm.OperatorType = "2";
            vm.CurPage = 3;

            vm.GetUser().Wait();

            Assert.Equal("/api/operater/getList?user_type=2&size=20&page=3", server.PathAndQuery);
        }

        [Fact]
        public void DepartLNamesTheParentsOfAnEditedDepartmentUpToTheRoot()
        {
            LogIn("4");
            LoopbackServer.PointConfigAt("http://127.0.0.1:" + LoopbackServer.FreePort());
            var vm = new DepartLViewModel();
            vm.DeptS = new[]
            {
                new Depart { id = "1", title = "HQ", pid = "0" },
                new Depart { id = "2", title = "A", pid = "1" },
                new Depart { id = "3", title = "B", pid = "2" },
            };
            vm.RootId = "1";

            vm.PId = "3";
            Assert.Equal("2;3", vm.GetPars());
            vm.PId = "1";
            Assert.Equal("", vm.GetPars());

            // a department outside the root's branch: the walk ends at the top instead of spinning
            vm.RootId = "2";
            vm.DeptS[2].pid = "1";
            vm.PId = "3";
            Assert.True(System.Threading.Tasks.Task.Run(() => vm.GetPars()).Wait(5000));
        }
    }
}
