/*
 * Internal message row that keeps its fields as nullable strings, like Messages and MsgInfo, but
 * nests the related record as order, typed ChatInfo.
 */
namespace PelroLor.Models
{
    /// <summary>
    /// 消息列表返回：每条消息携带 order 对象（与 MsgInfo/Messages 类似但不带 user 节点）
    /// </summary>
    internal class MessageList
    {
        public string? id { get; set; }
        public string? send_id { get; set; }
        public string? msg_type { get; set; }
        public string? status { get; set; }
        public string? content { get; set; }
        public string? oid { get; set; }
        public string? mark { get; set; }
        public string? create_time { get; set; }
        public string? total { get; set; }
        public string? audit_handle { get; set; }
        public string? read { get; set; }
        /// <summary>
        /// order is null when absent, so read order?.patient_name rather than order.patient_name.
        /// </summary>
        public ChatInfo? order { get; set; }
    }
}
