/*
 * Full detail of one order: top-level nullable strings for patient, doctor and status, one File
 * array per file kind, and nested objects for the factory, design, users, parameters, logs and
 * return history. No nested member has an initializer, so each defaults to null and must be
 * checked before its fields are read.
 */
namespace PelroLor.Models
{
    public class OrderDet
    {

        public string? id { get; set; }
        public string? uid { get; set; }
        public string? hj_id { get; set; }
        public string? order { get; set; }
        public string? type { get; set; }
        public string? patient_sex { get; set; }
        public string? patient_name { get; set; }
        public string? patient_age { get; set; }
        public string? send_time { get; set; }
        public string? company { get; set; }
        /// <summary>
        /// The is_* flags are strings, not bools, so tests against them are text comparisons.
        /// </summary>
        public string? is_mark { get; set; }
        public string? is_ask { get; set; }
        public string? is_repeat { get; set; }
        public string? is_urgent { get; set; }
        public string? is_delegated { get; set; }
        public string? color { get; set; }
        public string? marks { get; set; }
        public string? fid { get; set; }
        public string? audit_id { get; set; }
        public string? pro_types { get; set; }
        public Factory? factory { get; set; }
        public string? doctor_name { get; set; }
        public string? doctor_phone { get; set; }
        public string? status { get; set; }
        public string? status_name { get; set; }
        public string? audit_msg { get; set; }
        /// <summary>
        /// Six File arrays, one per kind; OrderRet repeats the first five but not file_pro.
        /// </summary>
        public File[]? file_cbct { get; set; }
        public File[]? file_ks { get; set; }
        public File[]? file_bs { get; set; }
        public File[]? file_qt { get; set; }
        public File[]? file_ds { get; set; }
        public File[]? file_pro { get; set; }
        public string? sid { get; set; }
        public string? illegal_design { get; set; }
        public DesInfo? design { get; set; }
        public Project[]? project { get; set; }
        /// <summary>
        /// operater and user share the UserInfo type, while auditer below uses AuditInfo; names and
        /// types differ from OrderInfo, so keep each as written.
        /// </summary>
        public UserInfo? operater { get; set; }
        public UserInfo? user { get; set; }
        /// <summary>
        /// param_guan and param_zz are single CommonMsg objects, unlike ParamGZ, whose guan and zz
        /// are ComboList arrays.
        /// </summary>
        public CommonMsg? param_guan { get; set; }
        public CommonMsg? param_zz { get; set; }
        public AuditInfo? auditer { get; set; }
        public LogType? log { get; set; }
        public string? ex_code { get; set; }
        public string? box_code { get; set; }
        public string? has_check { get; set; }
        public string? f_marks { get; set; }
        public DesParam? factory_param { get; set; }
        /// <summary>
        /// return_list holds OrderRet entries that carry files and a reason, while return_order
        /// holds the lighter OrderReturn entries with counters and text.
        /// </summary>
        public OrderRet[]? return_list { get; set; }
        public OrderReturn[]? return_order { get; set; }
        /// <summary>
        /// 试戴记录列表（后端返回 test_order，与 return_order 结构相同）
        /// </summary>
        public OrderReturn[]? test_order { get; set; }
        /// <summary>
        /// 拆分记录列表（后端返回 split_order，与 return_order 结构相同）
        /// </summary>
        public OrderReturn[]? split_order { get; set; }
        public string? is_return { get; set; }
        public string? is_test { get; set; }
        public string? is_testr { get; set; }
        public string? test_mark { get; set; }
        public string? nopic_mark { get; set; }
        public string? return_raw { get; set; }
        public string? detail_type { get; set; }
        public string? return_design { get; set; }
        public string? return_factory { get; set; }
        public string? return_admin { get; set; }
        public string? return_work { get; set; }
        /// <summary>
        /// 订单创建时间（后端返回 create_time）
        /// </summary>
        public string? create_time { get; set; }

    }
}
