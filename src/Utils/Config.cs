using System.IO;
using System.Xml.Serialization;

namespace PelroLor.Utils
{
    /// <summary>
    /// 配置文件 AutoUpdater.config（与程序同目录）：服务器地址、记住的登录名与密码等
    /// </summary>
    public class Config
    {
        public string ServerA { get; set; }
        public string ServerB { get; set; }
        public string ServerC { get; set; }
        public string ServerD { get; set; }
        public string ServerE { get; set; }
        public string PostUri { get; set; }
        public string UploadUri { get; set; }
        public string UserType { get; set; }
        public string CurVersion { get; set; }
        public string Company { get; set; }
        public string Audio { get; set; }
        public string PostLogName { get; set; }
        public string PostLogPwd { get; set; }

        /// <summary>
        /// 读取配置，文件不存在时返回 null
        /// </summary>
        public static Config LoadConfig(string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            using (var reader = new StreamReader(file))
            {
                return (Config)new XmlSerializer(typeof(Config)).Deserialize(reader);
            }
        }

        public void SaveConfig(string file)
        {
            using (var writer = new StreamWriter(file))
            {
                new XmlSerializer(typeof(Config)).Serialize(writer, this);
            }
        }
    }
}
