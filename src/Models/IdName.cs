/*
 * A bare id and name pair, both strings that default to null.
 */
namespace PelroLor.Models
{
    public class IdName
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
