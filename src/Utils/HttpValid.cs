using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PelroLor.Utils
{
    /// <summary>
    /// 与平台服务器的 HTTP 通讯。地址取自 AutoUpdater.config：
    /// PostUri 接口，UploadUri 上传，ServerD 直播/会议接口。令牌放在请求头 token 中。
    /// 失败时返回 code 为 0、msg 为错误信息的 Result。
    /// </summary>
    public class HttpValid
    {
        private static readonly string ConfigFile = AppDomain.CurrentDomain.BaseDirectory + "AutoUpdater.config";

        private static Config config;

        public static void Init()
        {
            config = Config.LoadConfig(ConfigFile);
        }

        public static void InitUpload()
        {
            Init();
        }

        public static void InitD()
        {
            Init();
        }

        public static Result HttpPost(string uri, string token, string body, int timeout)
        {
            return Send(HttpMethod.Post, Address(config?.PostUri, uri), token, body, timeout).Result;
        }

        public static Result HttpPostD(string uri, string token, string body, int timeout)
        {
            return Send(HttpMethod.Post, Address(config?.ServerD, uri), token, body, timeout).Result;
        }

        public static Result HttpGet(string uri, string token, int timeout)
        {
            return Send(HttpMethod.Get, Address(config?.PostUri, uri), token, null, timeout).Result;
        }

        /// <summary>
        /// 向完整地址 url 发送 POST
        /// </summary>
        public static Task<Result> HttpPostCAsync(string url, string token, string body, int timeout)
        {
            return Send(HttpMethod.Post, url, token, body, timeout);
        }

        /// <summary>
        /// 以 multipart 表单上传文件，返回服务器的原始回复，失败返回空串
        /// </summary>
        public static string HttpUpload(string uri, string filePath, string fieldName, int timeout)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(timeout) })
                using (var form = new MultipartFormDataContent())
                using (var file = new StreamContent(File.OpenRead(filePath)))
                {
                    client.DefaultRequestHeaders.Add("token", LoginInfo.CurrentUser.post_token ?? "");
                    form.Add(file, fieldName, Path.GetFileName(filePath));
                    var response = client.PostAsync(Address(config?.UploadUri, uri), form).Result;
                    return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().Result : "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static string Address(string server, string uri)
        {
            return (server ?? "").TrimEnd('/') + uri;
        }

        private static async Task<Result> Send(HttpMethod method, string url, string token, string body, int timeout)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(timeout) })
                using (var request = new HttpRequestMessage(method, url))
                {
                    request.Headers.Add("token", token ?? "");
                    if (body != null)
                    {
                        request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                    }
                    var response = await client.SendAsync(request).ConfigureAwait(false);
                    string reply = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        return Result.Error("The remote server returned an error: (" + (int)response.StatusCode + ") " + response.ReasonPhrase);
                    }
                    return JsonConvert.DeserializeObject<Result>(reply) ?? Result.Error("Empty reply");
                }
            }
            catch (Exception ex)
            {
                return Result.Error(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
