namespace PelroLor.Models
{
    /// <summary>
    /// 加工厂（可选列表）
    /// </summary>
    public class FactoryCate
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
