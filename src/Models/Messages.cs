/*
 * Message with sender fields; nested details arrive as a ChatInfo in user, while send_avatar and
 * send_name also carry sender data at the top level, and any of them may be null.
 */
namespace PelroLor.Models
{
    public class Messages
    {
        public string? id { get; set; }
        public string? send_id { get; set; }
        public string? msg_type { get; set; }
        public string? status { get; set; }
        public string? content { get; set; }
        
        public string? project { get; set; }
        public string? oid { get; set; }
        public string? create_time { get; set; }
        public string? total { get; set; }
        public string? read { get; set; }
        public ChatInfo? user { get; set; }
        public string? ids { get; set; }
        public string? send_avatar { get; set; }
        public string? send_name { get; set; }
    }
}
