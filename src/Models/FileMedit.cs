/*
 * A download url and file name together with the File array items.
 */
namespace PelroLor.Models
{
    public class FileMedit
    {
        public string url { get; set; }
        public string downloadFileName { get; set; }
        public File[] items { get; set; }
    }
}
