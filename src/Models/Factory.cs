namespace PelroLor.Models
{
    /// <summary>
    /// 加工厂
    /// </summary>
    public class Factory
    {
        public string id { get; set; }
        public string name { get; set; }
        public string company { get; set; }
        public string address { get; set; }
        public string mobile { get; set; }
        public string customer { get; set; }
    }
}
