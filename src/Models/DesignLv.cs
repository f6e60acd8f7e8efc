/*
 * Level entry whose sort and rates are strings; ordering by sort as text puts "10" before "9"
 * unless the value is parsed first.
 */
namespace PelroLor.Models
{
    internal class DesignLv
    {
        public string? title { get; set; }
        public string? type { get; set; }
        public string? level { get; set; }
        public string? desc  { get; set; }
        public string? sort  { get; set; }
        public string? rates  { get; set; }
        public string? id  { get; set; }
    }
}
