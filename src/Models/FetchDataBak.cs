/*
 * A patient, doctor and hospital record with a File array; its strings are declared non-nullable
 * but start null.
 */
namespace PelroLor.Models
{
    public class FetchDataBak
    {
        public string Id { get; set; }
        public string patient { get; set; }
        public string changeOn { get; set; }
        public string doctor { get; set; }
        public string hospital { get; set; }

        public File[] myFiles { get; set; }
    }
}
