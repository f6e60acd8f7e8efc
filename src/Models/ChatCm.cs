namespace PelroLor.Models
{
    /// <summary>
    /// 常用语
    /// </summary>
    public class ChatCm
    {
        public string id { get; set; }
        public string content { get; set; }
        public string type { get; set; }
        public string use_type { get; set; }
        public string sort { get; set; }
    }
}
