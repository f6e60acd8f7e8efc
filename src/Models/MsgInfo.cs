/*
 * Message record with both a single receive_id and an rids string, plus a nested user typed
 * AuditInfo and an order typed OrderInfo, either of which may be null; create_time and
 * create_time_dis are separate strings.
 */
namespace PelroLor.Models
{
    public class MsgInfo
    {
        public string? id { get; set; }
        public string? msg_type { get; set; }
        public string? content { get; set; }
        public string? status { get; set; }
        public string? send_id { get; set; }
        public string? receive_id { get; set; }
        public string? rids { get; set; }
        public string? ids { get; set; }
        public string? update_time { get; set; }
        public string? create_time { get; set; }
        public string? create_time_dis { get; set; }
        public string? total { get; set; }
        public string? read { get; set; }
        public AuditInfo? user { get; set; }
        public OrderInfo? order { get; set; }
    }
}
