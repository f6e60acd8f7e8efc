/*
 * Internal position with jt0 and jt1 values held as strings.
 */
namespace PelroLor.Models
{
    internal class Tooth
    {
        public string? pos { get; set; }
        public string? jt0 { get; set; }
        public string? jt1 { get; set; }
    }
}
