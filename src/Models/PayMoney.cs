/*
 * Payment row holding an id, creation time and amount as text.
 */
namespace PelroLor.Models
{
    public class PayMoney
    {
        public string? id { get; set; }
        public string? create_time { get; set; }
        public string? money { get; set; }
    }
}
