namespace PelroLor.Models
{
    /// <summary>
    /// 文件
    /// </summary>
    public class File
    {
        public string id { get; set; }
        public string name { get; set; }
        public string filepath { get; set; }
        public string uuid { get; set; }
    }
}
