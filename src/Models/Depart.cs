/*
 * Department node linked to its parent by pid; leader_id holds only the id, while leader can carry
 * the full UserInfo object.
 */
namespace PelroLor.Models
{
    internal class Depart
    {
        public string? id  { get; set; }
        public string? title { get; set; }
        public string? pid  { get; set; }
        public string? leader_id { get; set; }
        public UserInfo? leader  { get; set; }
        public string? remark  { get; set; }
        public string? member { get; set; }
    }
}
