/*
 * Room entry keyed by id and linked to an order by oid and to a user by uid; token and ids are
 * plain strings, and every member stays null until assigned.
 */
namespace PelroLor.Models
{
    /// <summary>
    /// 聊天室模型
    /// </summary>
    public class Room
    {
        public string? id { get; set; }
        public string? room { get; set; }
        public string? oid { get; set; }
        public string? uid { get; set; }
        public string? name { get; set; }
        public string? ids { get; set; }
        public string? token { get; set; }
        public string? create_time { get; set; }
        /// <summary>
        /// 客户端传此字段前端自加
        /// </summary>
        public string? is_room { get; set; }
    }
}
