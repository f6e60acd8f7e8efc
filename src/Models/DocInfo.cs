namespace PelroLor.Models
{
    /// <summary>
    /// 医生
    /// </summary>
    public class DocInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
    }
}
