/*
 * A person or account record held entirely as nullable strings, so is_reset and showOff are
 * compared as text rather than tested as bools, and ids is a separate string from id.
 */
namespace PelroLor.Models
{
    public class AuditInfo
    {
        public string? id { get; set; }
        public string? name { get; set; }
        public string? username { get; set; }
        public string? nick_name { get; set; }
        public string? type { get; set; }
        public string? headimgurl { get; set; }
        public string? phone { get; set; }
        public string? is_reset { get; set; }
        public string? company { get; set; }
        public string? showOff { get; set; }
        public string? ids { get; set; }
        public string? desc { get; set; }

    }
}
