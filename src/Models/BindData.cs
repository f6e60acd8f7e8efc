/*
 * Internal parameter bag of nullable strings only, so ids such as oid, client_id, receive_id and
 * send_id are compared and sent as text, never as numbers.
 */
namespace PelroLor.Models
{
    internal class BindData
    {
        public string? mark { get; set; }
        public string? oid { get; set; }
        public string? type { get; set; }
        public string? ids { get; set; }
        public string? client_id { get; set; }
        public string? receive_id { get; set; }
        public string? send_id { get; set; }
        public string? read { get; set; }
        public string? id { get; set; }
        public string? patient_name { get; set; }
        public string? order { get; set; }
        public string? range { get; set; }
    }
}
