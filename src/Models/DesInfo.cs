/*
 * Person record referenced by Designer, OrderDet and OrderInfo; excel_txt and excel_arr are
 * separate nullable members, so filling one leaves the other null, and total is text rather than a
 * number.
 */
namespace PelroLor.Models
{
    public class DesInfo
    {
        public string? id { get; set; }
        public string? name { get; set; }
        public string? nameAll  { get; set; }
        public string? nick_name  { get; set; }
        public string? mobile  { get; set; }
        public string? company { get; set; }
        public string? plat_marks { get; set; }
        public string? type { get; set; }
        public string? headimgurl { get; set; }
        public string? is_tryout  { get; set; }
        public string? excel_txt { get; set; }
        public string[]? excel_arr  { get; set; }
        public string? total { get; set; }

        
    }
}
