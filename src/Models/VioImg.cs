namespace PelroLor.Models
{
    /// <summary>
    /// 违规图片
    /// </summary>
    public class VioImg
    {
        public string id { get; set; }
        public string filepath { get; set; }
    }
}
