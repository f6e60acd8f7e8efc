using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace PelroLor.Utils
{
    /// <summary>
    /// 下载文件到本地
    /// </summary>
    public class DownloadFile
    {
        public static async Task<bool> Download(string url, string fileName)
        {
            try
            {
                using (var client = new HttpClient())
                using (var stream = await client.GetStreamAsync(url).ConfigureAwait(false))
                using (var file = File.Create(fileName))
                {
                    await stream.CopyToAsync(file).ConfigureAwait(false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
