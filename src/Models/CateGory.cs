/*
 * Category node linked to its parent by pid; IsSelected is the only non-string member and starts
 * false on every new instance.
 */
namespace PelroLor.Models
{
    internal class CateGory
    {
        public string? id { get; set; }
        public string? pid { get; set; }
        public string? type { get; set; }
        public string? top_type { get; set; }
        public string? cate_id { get; set; }
        public string? top_cate { get; set; }
        public string? title { get; set; }
        public bool IsSelected { get; set; }
    }
}
