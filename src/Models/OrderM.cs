namespace PelroLor.Models
{
    /// <summary>
    /// total and last_page are ints and default to 0 when absent. data may be null.
    /// </summary>
    public class OrderM
    {
        /// <summary>
        /// 总页数
        /// </summary>
        public int total { get; set; }

        /// <summary>
        /// 最大页
        /// </summary>
        public int last_page { get; set; }

        /// <summary>
        /// 订单列表
        /// </summary>
        public OrderInfo[]? data { get; set; }
    }
}
