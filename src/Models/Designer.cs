/*
 * Three nullable DesInfo arrays, any of which may be null.
 */
namespace PelroLor.Models
{
    public class Designer
    {
        public DesInfo[]? design { get; set; }
        public DesInfo[]? design_try  { get; set; }
        public DesInfo[]? design_regular { get; set; }

    }
}
