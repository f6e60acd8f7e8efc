/*
 * Penalty level with key, resaon, result, content, amount and add as nullable strings; amount is
 * text, not a number.
 */
namespace PelroLor.Models
{
    public class PunishLv
    {
        public string? name { get; set; }
        public string? key { get; set; }
        public string? resaon { get; set; }
        public string? result { get; set; }
        public string? content { get; set; }
        public string? amount { get; set; }
        public string? add { get; set; }
    }
}
