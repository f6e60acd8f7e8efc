namespace PelroLor.Models
{
    /// <summary>
    /// 柱状图数据对比模型
    /// </summary>
    public class CompareItemModel
    {
        /// <summary>
        /// 表头（横坐标尺寸）
        /// </summary>
        public string? Header { get; set; }

        /// <summary>
        /// 计划值
        /// </summary>
        public double PlanValue { get; set; }

        /// <summary>
        /// 实际值
        /// </summary>
        public double FinishedValue { get; set; }
    }
}
