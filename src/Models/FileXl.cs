/*
 * One downloadable attachment, holding its type, download URL and file name.
 */
namespace PelroLor.Models
{
    public class FileXl
    {
        public string attachType { get; set; }
        public string downloadURL { get; set; }
        public string filename { get; set; }
        
    }
}
