/*
 * An order list row with status, flags, people and project data, lighter than OrderDet; its
 * design, user and auditor are all DesInfo, and factory is Factory.
 */
using static System.Net.Mime.MediaTypeNames;

namespace PelroLor.Models
{
    /// <summary>
    /// 订单对象
    /// </summary>
    public class OrderInfo
    {
        public string? id { get; set; }
        public string? status { get; set; }
        public string? is_ask { get; set; }
        public string? is_test { get; set; }
        public string? is_testr { get; set; }
        public string? is_return { get; set; }
        public string? is_repeat { get; set; }
        public string? is_urgent { get; set; }
        public string? is_delegated { get; set; }
        public string? pro_types { get; set; }
        public string? sid { get; set; }
        public string? fid { get; set; }
        public string? company { get; set; }
        public DesInfo? design { get; set; }
        public Factory? factory { get; set; }
        public string? status_name { get; set; }
        public string? order { get; set; }
        public string? doctor_name { get; set; }
        public string? patient_name { get; set; } 
        public string? create_time { get; set; }
        public string? send_time { get; set; }
        public DesInfo? user { get; set; }
        public string? audit_id { get; set; }
        /// <summary>
        /// The member is named auditor here but auditer in OrderDet, and the two use different
        /// types.
        /// </summary>
        public DesInfo? auditor { get; set; }
        /// <summary>
        /// project holds the full Project array and singleProject a separate single Project;
        /// nothing here keeps the two in step.
        /// </summary>
        public Project[]? project { get; set; }
        public Project? singleProject { get; set; }
        /// <summary>
        /// audit_btn, cancel_btn and jgd_btn are strings, not bools.
        /// </summary>
        public string? audit_btn { get; set; }
        public string? cancel_btn { get; set; }
        public string? jgd_btn { get; set; }
        /// <summary>
        /// IsCheck is the only bool and the only PascalCase member; it starts false on every new
        /// instance.
        /// </summary>
        public bool IsCheck { get; set; }
        public string? type { get; set; }
        public string? ds_reason { get; set; }
        public string? illegal_design { get; set; }
        public string? return_design { get; set; }
        public string? return_factory { get; set; }
        public string? return_admin { get; set; }

    }
}
