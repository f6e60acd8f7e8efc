/*
 * Value and label pairs, which ParamGZ groups into two nullable arrays, guan and zz.
 */
namespace PelroLor.Models
{
    public class ComboList
    {
        public string? value { get; set; }
        public string? label { get; set; }
    }

    public class ParamGZ
    {
        public ComboList[]? guan { get; set; }
        public ComboList[]? zz { get; set; }
    }
}
