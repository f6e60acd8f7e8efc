/*
 * One project or tooth line in an order, shared by OrderDet, OrderInfo and OrderSubmit. Flags such
 * as is_compensate and exclude, counts such as num, and prices are all strings.
 */
namespace PelroLor.Models
{
    public class Project
    {
        public string? id { get; set; }
        public string? pid { get; set; }
        public string? tooth { get; set; }
        public string? num { get; set; }
        public string? type { get; set; }
        public string? chi_type { get; set; }

        /// <summary>
        /// 0不参与统计,1参与统计
        /// </summary>
        public string? is_compensate { get; set; }
        public string? top_type { get; set; }
        public string? top_cate { get; set; }
        public string? top_str { get; set; }
        public string? title { get; set; }
        /// <summary>
        /// 终端
        /// </summary>
        public string? system_zz { get; set; }
        /// <summary>
        /// 型号
        /// </summary>
        public string? system_xh { get; set; }
        /// <summary>
        /// 1绝对排除牙齿
        /// </summary>
        public string? exclude { get; set; }
        /// <summary>
        /// create_price, design_price, price and total are text, so adding them without conversion
        /// concatenates: "12.5" plus "3" gives "12.53".
        /// </summary>
        public string? create_price { get; set; }
        public string? design_price { get; set; }
        public string? price { get; set; }
        public string? total { get; set; }
        public string? prpro_typesice { get; set; }

    }
}
