/*
 * Internal record with PascalCase names; InputDate and AcceptDate are strings, so comparing dates
 * needs parsing first.
 */
namespace PelroLor.Models
{
    internal class HengJ
    {
        public string id { get; set; }
        public string HName { get; set; }
        public string DName { get; set; }
        public string PName { get; set; }
        public string InputDate { get; set; }
        public string AcceptDate { get; set; }
        public string FactureNo { get; set; }
    }
}
