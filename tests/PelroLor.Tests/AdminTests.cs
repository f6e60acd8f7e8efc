using System.IO;
using OfficeOpenXml;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Xunit;

namespace PelroLor.Tests
{
    /// <summary>
    /// Billing and administration: the rules that run without WPF.
    /// </summary>
    public class AdminTests
    {
        /// <summary>
        /// BillR's export (FunctionHelp.Export → JsonToTable → ExcelHelper.Export): the titles in row 1, one row per
        /// record with the nested "singleProject.*" values, column 7 (数量) written as a number, an empty one as text;
        /// a second export to the same file replaces it.
        /// </summary>
        [Fact]
        public void ReturnBillExportWritesTitlesRowsAndTheQuantityAsANumber()
        {
            string title = "订单号,患者姓名,医生,门诊名称,产品,牙位,数量,订单类型,创建时间";
            string cols = "order,patient_name,doctor_name,company,singleProject.title,singleProject.tooth,singleProject.num,type,create_time";
            var bills = new[]
            {
                new OrderInfo { order = "R001", patient_name = "张三", doctor_name = "李医生", company = "A诊所", type = "全流程", create_time = "2024-05-01 10:00",
                                singleProject = new Project { title = "全瓷冠", tooth = "11,12", num = "2" } },
                new OrderInfo { order = "R002", patient_name = "王五", doctor_name = "赵医生", company = "B诊所", type = "仅设计", create_time = "2024-05-02 11:00",
                                singleProject = new Project { title = "贴面", tooth = "21", num = "" } }
            };
            string file = Path.Combine(Path.GetTempPath(), "bill-" + Path.GetRandomFileName() + ".xlsx");
            FunctionHelp.Export(bills, file, title, cols, "1,2,3");

            Assert.True(FunctionHelp.Export(bills, file, title, cols, "7"));

            using var package = new ExcelPackage(new FileInfo(file));
            ExcelWorksheet sheet = Assert.Single(package.Workbook.Worksheets);
            Assert.Equal("订单号", sheet.Cells[1, 1].Value);
            Assert.Equal("创建时间", sheet.Cells[1, 9].Value);
            Assert.Equal("R001", sheet.Cells[2, 1].Value);
            Assert.Equal("全瓷冠", sheet.Cells[2, 5].Value);
            Assert.Equal("11,12", sheet.Cells[2, 6].Value);
            Assert.Equal(2d, sheet.Cells[2, 7].Value);
            Assert.Equal("", sheet.Cells[3, 7].Value);
            Assert.Equal("贴面", sheet.Cells[3, 5].Value);
            Assert.Null(sheet.Cells[4, 1].Value);
        }

        /// <summary>
        /// PunishS loads with DgRefresh(0), which asks for the page the view model holds: the first one.
        /// (BillP does the same, but its constructor sets a field typed Window and cannot run here.)
        /// </summary>
        [Fact]
        public void PenaltyListAsksForTheFirstPageOnOpening()
        {
            LoginInfo.CurrentUser = new LoginInfo { id = "5", UserType = "2", post_token = "tk" };
            using var server = new LoopbackServer(200, "{\"code\":1,\"data\":{\"total\":0,\"data\":[]}}");
            LoopbackServer.PointConfigAt(server.Address);

            new PunishSViewModel().GetPunish(0, 0);

            Assert.Equal("/api/designer/getPunishLsit", server.PathAndQuery);
            Assert.Equal("{\"page\":\"1\",\"size\":\"10\",\"sid\":\"5\",\"start_time\":\"\",\"end_time\":\"\",\"type\":\"0\"}", server.Body);
        }
    }
}
