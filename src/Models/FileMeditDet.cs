/*
 * Internal pairing of a name with its File array.
 */
namespace PelroLor.Models
{
    internal class FileMeditDet
    {
        public string name { get; set; }
        public File[] files { get; set; }

    }
}
