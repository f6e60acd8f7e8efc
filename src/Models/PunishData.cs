/*
 * Named penalty entry whose content is a nested PunishCont, possibly null.
 */
namespace PelroLor.Models
{
    public class PunishData
    {
        public string? id { get; set; }
        public string? title { get; set; }
        public string? name { get; set; }
        public PunishCont? content { get; set; }
    }
}
