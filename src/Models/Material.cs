/*
 * One material line with tooth position, goods name, jt plat and model; GoodsNum is an int that
 * defaults to 0.
 */
using System.Runtime.Intrinsics.Arm;

namespace PelroLor.Models
{
    public class Material
    {
        public string? id { get; set; }
        public string? proid { get; set; }
        public string? Pos { get; set; }
        public string? GoodsName { get; set; }
        public string? JtPlat { get; set; }
        public string? JtModel { get; set; }
        public string? chi_type { get; set; }
        public string? is_compensate { get; set; }
        public string? top_cate { get; set; }
        /// <summary>
        /// 1绝对排除牙齿
        /// </summary>
        public string? exclude { get; set; }
        public int GoodsNum { get; set; }
        public string? uniid { get; set; }
        public string? bat { get; set; }
        /// <summary>
        /// rep_id is the only member with an initializer, so a new Material has rep_id "0" rather
        /// than null, while every other string starts null.
        /// </summary>
        public string? rep_id { get; set; } = "0";

    }
}
