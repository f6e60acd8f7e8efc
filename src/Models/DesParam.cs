namespace PelroLor.Models
{
    /// <summary>
    /// Each parameter is a nullable string, so a value missing from the source stays null rather
    /// than taking a default.
    /// </summary>
    public class DesParam
    {
        /// <summary>
        /// Only id, title, uid and desc lack a summary. The fields after them each carry one
        /// per-product setting as their summaries name.
        /// </summary>
        public string? id { get; set; }
        public string? title { get; set; }
        public string? uid { get; set; }
        public string? desc { get; set; }
        /// <summary>
        /// 调改钛
        /// </summary>
        public string? tdt { get; set; }
        /// <summary>
        /// 种植全颌
        /// </summary>
        public string? zz_qy { get; set; }
        /// <summary>
        /// 种植半颌
        /// </summary>
        public string? zz_hy { get; set; }
        /// <summary>
        /// 二期种植全颌
        /// </summary>
        public string? ewzz_qy { get; set; }
        /// <summary>
        /// 二期种植半颌
        /// </summary>
        public string? ewzz_hy { get; set; }
        /// <summary>
        /// 全颌纯钛正畸支抗钉
        /// </summary>
        public string? cz_qy { get; set; }
        /// <summary>
        /// 半颌纯钛正畸支抗钉
        /// </summary>
        public string? cz_hy { get; set; }
        /// <summary>
        /// 半颌纯钛钯金正畸支抗钉
        /// </summary>
        public string? czbc_qy { get; set; }
        /// <summary>
        /// 半颌纯钛钯金正畸支抗钉
        /// </summary>
        public string? czbc_hy { get; set; }
        /// <summary>
        /// 矫托-口底架
        /// </summary>
        public string? jt_kd  { get; set; }
        /// <summary>
        /// 矫托-背架
        /// </summary>
        public string? jt_bj  { get; set; }
        /// <summary>
        /// 矫托-悬底架
        /// </summary>
        public string? jt_xd { get; set; }
        /// <summary>
        /// 定位板
        /// </summary>
        public string? db_bj  { get; set; }
    }
}
