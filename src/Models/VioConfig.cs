/*
 * Holds six string values for one configuration entry, with no logic or validation.
 */
namespace PelroLor.Models
{
    public class VioConfig
    {
        public string name { get; set; }
        public string des { get; set; }
        public string amount { get; set; }
        public string content { get; set; }
        public string resaon { get; set; }
        public string result { get; set; }
    }
}
