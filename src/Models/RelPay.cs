/*
 * Payment link with uid, op_id, yy_id and fid as string ids, plus money and time. Its four nested
 * parties are each an AuditInfo, and each may be null whether or not the matching id string is
 * set.
 */
namespace PelroLor.Models
{
    public class RelPay
    {
        public string? id { get; set; }
        public string? uid { get; set; }
        public string? op_id { get; set; }
        public string? yy_id { get; set; }
        public string? fid { get; set; }
        public string? money { get; set; }
        public string? create_time { get; set; }
        /// <summary>
        /// 	诊所
        /// </summary>
        public AuditInfo? clinic { get; set; }
        /// <summary>
        /// 	工厂
        /// </summary>
        public AuditInfo? factory { get; set; }
        /// <summary>
        /// 	操作员
        /// </summary>
        public AuditInfo? operater { get; set; }
        /// <summary>
        /// 	接待对象
        /// </summary>
        public AuditInfo? yy_user { get; set; }

    }
}
