namespace PelroLor.Models
{
    /// <summary>
    /// 数据字典
    /// </summary>
    public class DicM
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string status { get; set; }
        public string sort { get; set; }
        public string desc { get; set; }
    }
}
