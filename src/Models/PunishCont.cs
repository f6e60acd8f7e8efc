/*
 * An id plus dynamic data whose members are bound only at run time.
 */
namespace PelroLor.Models
{
    public class PunishCont
    {
        public string? id { get; set; }
        public dynamic? data { get; set; }

    }
}
