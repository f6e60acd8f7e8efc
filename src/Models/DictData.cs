/*
 * A label, status and value triple, all nullable strings.
 */
namespace PelroLor.Models
{
    public class DictData
    {
        public string? label { get; set; }
        public string? status { get; set; }
        public string? value { get; set; }
    }
}
