/*
 * Product entry whose design_price, create_price, sale_price and day are strings, so any totals
 * need parsing first; none of the members has an initializer, so all of them start null.
 */
namespace PelroLor.Models
{
    public class Goods
    {
        public string id { get; set; }
        public string title { get; set; }
        public string desc { get; set; }
        public string design_price { get; set; }
        public string create_price { get; set; }
        public string sale_price { get; set; }
        public string day { get; set; }
        public string cate_id { get; set; }
        public string type { get; set; }
        public string uid { get; set; }
        public string hj_code { get; set; }
        public string is_edit { get; set; }
        public string delete_time { get; set; }
    }
}
