namespace PelroLor.Models
{

    /// <summary>
    /// 字典数据实体类
    /// </summary>
    public class DicD
    {
        /// <summary>
        /// 字典id
        /// </summary>
        public string? id { get; set; }
        /// <summary>
        /// The status and sort values below are strings. Sorting by sort compares text, so "10"
        /// orders before "2" unless parsed.
        /// </summary>
        public string? type { get; set; }
        /// <summary>
        /// 是否默认1是0否
        /// </summary>
        public string? status { get; set; }
        /// <summary>
        /// 字典排序
        /// </summary>
        public string? sort { get; set; }
        /// <summary>
        /// 样式属性（其他样式扩展）
        /// </summary>
        public string? @class { get; set; }
        /// <summary>
        /// The @ prefix on the preceding property lets the keyword class serve as a property name.
        /// At runtime the property is named class.
        /// </summary>
        public string? did { get; set; }
        /// <summary>
        /// 字典标签
        /// </summary>
        public string? label { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string? desc { get; set; }
        /// <summary>
        /// 字典键值
        /// </summary>
        public string? value { get; set; }
    }
}
