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
        private static readonly string xpsPath = Path.Combine(Path.GetTempPath(), "PelroLorPrint.xps");

        /// <summary>
        /// 把页面写入临时 XPS 文件
        /// </summary>
        public static void SaveXPS(FixedPage page)
        {
            var document = new FixedDocument();
            var content = new PageContent();
            ((System.Windows.Markup.IAddChild)content).AddChild(page);
            document.Pages.Add(content);
            if (File.Exists(xpsPath))
            {
                File.Delete(xpsPath);
            }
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
