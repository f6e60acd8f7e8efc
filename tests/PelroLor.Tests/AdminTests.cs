using System.Collections;
using System.Data;
using System.IO;
using OfficeOpenXml;
using PelroLor.Utils;
using Xunit;

namespace PelroLor.Tests
{
    /// <summary>
    /// Billing and administration: the rules that run without WPF.
    /// </summary>
    public class AdminTests
    {
        /// <summary>
        /// BillR's export (FunctionHelp.Export → ExcelHelper.Export): the titles in row 1, one row per record with the
        /// nested "singleProject.*" values, column 7 (数量) written as a number; a second export to the same file replaces it.
        /// </summary>
        [Fact]
        public void ReturnBillExportWritesTitlesRowsAndTheQuantityAsANumber()
        {
            string title = "订单号,患者姓名,医生,门诊名称,产品,牙位,数量,订单类型,创建时间";
            string cols = "order,patient_name,doctor_name,company,singleProject.title,singleProject.tooth,singleProject.num,type,create_time";
            var dt = new DataTable();
            foreach (string c in cols.Split(','))
            {
                dt.Columns.Add(c, typeof(string));
            }
            dt.Rows.Add("R001", "张三", "李医生", "A诊所", "全瓷冠", "11,12", "2", "全流程", "2024-05-01 10:00");
            dt.Rows.Add("R002", "王五", "赵医生", "B诊所", "贴面", "21", "", "仅设计", "2024-05-02 11:00");
            string file = Path.Combine(Path.GetTempPath(), "bill-" + Path.GetRandomFileName() + ".xlsx");
            ExcelHelper.Export(file, new ArrayList(title.Split(',')), new ArrayList(cols.Split(',')), dt, "", "", "1,2,3");

            Assert.True(ExcelHelper.Export(file, new ArrayList(title.Split(',')), new ArrayList(cols.Split(',')), dt, "", "", "7"));

            using var package = new ExcelPackage(new FileInfo(file));
            Assert.Single(package.Workbook.Worksheets);
            ExcelWorksheet sheet = package.Workbook.Worksheets["Sheet1"];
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
    }
}
