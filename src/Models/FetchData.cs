namespace PelroLor.Models
{
    /// <summary>
    /// 扫描数据
    /// </summary>
    public class FetchData
    {
        public string Id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string filepath { get; set; }
    }
}
