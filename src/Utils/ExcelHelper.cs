using System.Collections;
using System.Data;
using System.IO;
using OfficeOpenXml;

namespace PelroLor.Utils
{
    /// <summary>
    /// 导出 Excel（EPPlus）
    /// </summary>
    public class ExcelHelper
    {
        /// <summary>
        /// 导出：第一行为列标题，其后每行一条记录；numCols 为以数字写入的列号（从 1 起，逗号分隔）
        /// </summary>
        public static bool Export(string fileName, ArrayList titles, ArrayList colNames, DataTable dt, string sheetName, string sheetTitle, string numCols)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            using (var package = new ExcelPackage(new FileInfo(fileName)))
            {
                var sheet = package.Workbook.Worksheets.Add(sheetName == "" ? "Sheet1" : sheetName);
                for (int c = 0; c < titles.Count; c++)
                {
                    sheet.Cells[1, c + 1].Value = titles[c].ToString();
                }
                FillRows(sheet, 2, colNames, dt, new ArrayList(numCols.Split(',')));
                package.Save();
            }
            return true;
        }

        /// <summary>
        /// 按模板导出：复制模板文件，把记录写入模板工作表标题行之下
        /// </summary>
        public static void ExportModel(string fileName, ArrayList titles, ArrayList colNames, DataTable dt, string modelFile, string modelSheet)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            using (var package = new ExcelPackage(new FileInfo(fileName), new FileInfo(modelFile)))
            {
                FillRows(package.Workbook.Worksheets[modelSheet], 2, colNames, dt, new ArrayList());
                package.Save();
            }
        }

        private static void FillRows(ExcelWorksheet sheet, int firstRow, ArrayList colNames, DataTable dt, ArrayList numCols)
        {
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                for (int c = 0; c < colNames.Count; c++)
                {
                    string text = dt.Rows[r][colNames[c].ToString()].ToString();
                    object value = text;
                    if (numCols.Contains((c + 1).ToString()) && double.TryParse(text, out double num))
                    {
                        value = num;
                    }
                    sheet.Cells[firstRow + r, c + 1].Value = value;
                }
            }
        }
    }
}
