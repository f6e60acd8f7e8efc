/*
 * Fetches dictionary entries from the server and turns value lists into label lists. GetDictData
 * posts the type with the current user's post token and unwraps the paged response into a DictData
 * array. DataString maps matching values in a set to their labels.
 */
using PelroLor.Models;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Text;

namespace PelroLor.Utils
{
    public class Common
    {
        public static DictData[] DataGets { get; set; }
        public static DictData[] GetDictData(string type) 
        {
            DictData[] listsd = null;
            HttpValid.Init();
            string path = "/pc/index/getDictData";
            int timeout = 30;
            string[] parameter = new[] { "type" };
            string[] nvalue = new[] { type};
            string postbody = FunctionHelp.f_get_postbody(parameter, nvalue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postbody, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        // The data payload is serialized back to JSON and read as a PageList, and
                        // its data member goes through the same round trip to become DictData[].
                        // This converts loosely typed objects into the target types.
                        listsd = Newtonsoft.Json.JsonConvert.DeserializeObject<DictData[]>(Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.JsonConvert.DeserializeObject<PageList>(Newtonsoft.Json.JsonConvert.SerializeObject(result.data)).data));
                    }
                }
            }
            catch (Exception ex)
            {
                // Request and parsing exceptions become an error Result instead of propagating, so
                // listsd stays null in that case.
                result = Result.Error("获取失败！" + ex.Message);
            }
            if (result.code == 0)
            {
                listsd.Append(new DictData());
            }
            return listsd;
        }
        public static string DataString(string scan_platform,DictData[] MySets)
        {
            if (!string.IsNullOrEmpty(scan_platform))
            {
                StringBuilder sb = new StringBuilder();
                // Labels are joined in MySets order, not scan_platform order, for every entry
                // Contain matches. A null or empty scan_platform is returned as it came in.
                foreach (DictData dt in MySets)
                {
                    if (FunctionHelp.Contain(dt.value, scan_platform, ","))
                    {
                        if (sb.Length > 0) sb.Append(",");
                        sb.Append(dt.label);
                    }
                }
                scan_platform = sb.ToString();
            }
            return scan_platform;
        }
    }
}
