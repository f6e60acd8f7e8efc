/*
 * Holds one snapshot of reminder counters, banner texts and tip strings in a single flat object.
 * Every counter is a non-nullable int, so a counter that is never set stays 0 rather than null,
 * and callers cannot tell a missing count from a zero one.
 */
namespace PelroLor.Models
{
    /// <summary>
    /// 用于承载全局提醒数量信息
    /// 字段名需与服务端 JSON 保持一致
    /// </summary>
    public class AlertNum
    {
        public int audit_num { get; set; }
        public int audit_idle { get; set; }
        public int order_num { get; set; }
        public int wt_dsh_num { get; set; }
        public int wt_shz_num { get; set; }
        public int dw_sh_num { get; set; }
        public int dw_sjs_num { get; set; }
        public int dw_jgc_num { get; set; }
        public int ds_failed_num { get; set; }
        public int ds_audit_num { get; set; }
        public int djd_sjs_num { get; set; }
        public int djd_jgc_num { get; set; }
        public int cs_sh_num { get; set; }
        public int zl_stay_num { get; set; }
        public int msg_num { get; set; }
        public int rework_num { get; set; }
        public int return_num { get; set; }
        public int take_num { get; set; }
        public int zl_take_num { get; set; }
        public int clinic_make_num { get; set; }
        public int clinic_audit_num { get; set; }

        /// <summary>
        /// 自定义轮播文字（数组）
        /// </summary>
        public string[] banner { get; set; }
        /// <summary>
        /// The tip strings and banner have no initializer, so they are null until set; check them
        /// before use, for example before reading banner.Length.
        /// </summary>
        public string tips { get; set; }
        public string designer_tips { get; set; }
        public string factory_tips { get; set; }

        /// <summary>
        /// audit through grab form a second set of counters, separate from the *_num ones above,
        /// and also default to 0.
        /// </summary>
        public int audit { get; set; }
        public int make { get; set; }
        public int ask { get; set; }
        public int waiting { get; set; }
        public int doing { get; set; }
        public int finish { get; set; }
        public int pending { get; set; }
        public int check { get; set; }
        public int grab { get; set; }
    }
}
