/*
 * OrderReturn and OrderTest share id, create_time, order and the int counters cs and self, which
 * default to 0; only OrderReturn adds txt and is_readed.
 */
namespace PelroLor.Models
{
    public class OrderReturn
    {
        public string? id { get; set; }
        public string? create_time { get; set; }
        public string? order { get; set; }
        public int cs { get; set; }
        public int self { get; set; }
        public string? txt { get; set; }
        public string? is_readed { get; set; }

    }

    public class OrderTest
    {
        public string? id { get; set; }
        public string? create_time { get; set; }
        public string? order { get; set; }
        public int cs { get; set; }
        public int self { get; set; }
    }
}
