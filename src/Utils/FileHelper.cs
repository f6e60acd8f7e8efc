using System;
using System.IO;
using System.IO.Packaging;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace PelroLor.Utils
{
    /// <summary>
    /// 打印预览用的 XPS 文件
    /// </summary>
    public class FileHelper
    {
        private static string xpsPath;

        /// <summary>
        /// 把页面写入新的临时 XPS 文件（上次的仍由预览窗打开，不能覆盖）
        /// </summary>
        public static void SaveXPS(FixedPage page)
        {
            var document = new FixedDocument();
            var content = new PageContent();
            ((System.Windows.Markup.IAddChild)content).AddChild(page);
            document.Pages.Add(content);
            xpsPath = Path.Combine(Path.GetTempPath(), "PelroLorPrint" + Guid.NewGuid().ToString("N") + ".xps");
            using (var xps = new XpsDocument(xpsPath, FileAccess.Write))
            {
                XpsDocument.CreateXpsDocumentWriter(xps).Write(document);
            }
        }

        /// <summary>
        /// 最近写入的 XPS 文件路径
        /// </summary>
        public static string GetXPSFromDialog()
        {
            return xpsPath;
        }

        public static void LoadDocumentViewer(string xpsFile, DocumentViewer viewer)
        {
            var xps = new XpsDocument(xpsFile, FileAccess.Read);
            viewer.Document = xps.GetFixedDocumentSequence();
        }
    }
}
