/*
 * Product whose create_price, design_price, sale_price and day are strings, so arithmetic on them
 * needs parsing first; it carries both cate_id and cate_title, which nothing here keeps in step.
 */
namespace PelroLor.Models
{
    public class Product
    {
        public string? id { get; set; }
        public string? uid { get; set; }
        /// <summary>
        /// 所属分类
        /// </summary>
        public string? cate_id { get; set; }
        public string? title { get; set; }
        public string? cate_title { get; set; }
        public string? desc { get; set; }
        /// <summary>
        /// 产品类型
        /// </summary>
        public string? type { get; set; }
        public string? create_price { get; set; }
        public string? design_price { get; set; }
        public string? sale_price { get; set; }
        public string? day { get; set; }
        public string? company { get; set; }
    }
}
