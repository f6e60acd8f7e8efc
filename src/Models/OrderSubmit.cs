/*
 * Form data for an order: patient and doctor fields, projects, category choice, five File arrays
 * and two Material arrays. No member has an initializer, so anything the form never sets stays
 * null.
 */
namespace PelroLor.Models
{
    /// <summary>
    /// 订单提交数据
    /// </summary>
    public class OrderSubmit
    {
        /// <summary>
        /// 病人姓名
        /// </summary>
        public string? patient_name { get; set; }
        /// <summary>
        /// 病人性别
        /// </summary>
        public string? patient_sex { get; set; }
        /// <summary>
        /// 病人年龄
        /// </summary>
        public string? patient_age { get; set; }
        /// <summary>
        /// 医生姓名
        /// </summary>
        public string? doctor_name { get; set; }
        /// <summary>
        /// 医生电话
        /// </summary>
        public string? doctor_phone { get; set; }
        /// <summary>
        /// type and clinic_id are text like the rest; clinic_id pairs with the clinic_name field
        /// further down.
        /// </summary>
        public string? type { get; set; }
        public string? clinic_id { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string? marks { get; set; }
        /// <summary>
        /// pro_types为A（矫托-悬底架）时：├===┤ 为背板，├═══┤ 为范围
        /// </summary>
        public Project[]? project { get; set; }
        /// <summary>
        /// 有值传的时候为（01[固位体矩阵编码]-下-下半牙
        /// </summary>
        public string? toothes { get; set; }
        /// <summary>
        /// pro_types, status and cate_id are text, so category checks compare strings, not numbers.
        /// </summary>
        public string? pro_types { get; set; }
        public string? status { get; set; }
        public string? cate_name { get; set; }
        public string? cate_id { get; set; }
        /// <summary>
        /// cate_id 为1125（导航切削康复用）时形如：[{"title": "术后及功能性康复","id": "11"}]
        /// </summary>
        public string? cate_gdxf { get; set; }
        /// <summary>
        /// kqFlagHt is camelCase, unlike its snake_case neighbours.
        /// </summary>
        public string? kqFlagHt { get; set; }
        /// <summary>
        /// These five File arrays share their names with OrderDet and OrderRet, in a different
        /// order; file_pro is absent here.
        /// </summary>
        public File[]? file_cbct { get; set; }
        public File[]? file_ds { get; set; }
        public File[]? file_ks { get; set; }
        public File[]? file_bs { get; set; }
        public File[]? file_qt { get; set; }
        public string? color { get; set; }
        /// <summary>
        /// jt0Mate and jt1Mate are separate Material arrays, and each new Material starts with
        /// rep_id "0".
        /// </summary>
        public Material[]? jt0Mate { get; set; }
        public Material[]? jt1Mate { get; set; }
        //返回的
        public string? clinic_name { get; set; }
        public string? factory_name { get; set; }

        /// <summary>
        /// 方案列表详情附带的字段
        /// </summary>
        public string? business_id { get; set; }
        public string? sid { get; set; }
        public string? fid { get; set; }
        /// <summary>
        /// 是否为重复加工的标识，1是0否
        /// </summary>
        public string? is_test { get; set; }
        /// <summary>
        /// is_testr is separate from is_test, so setting one leaves the other unchanged.
        /// </summary>
        public string? is_testr { get; set; }
        public string? is_return { get; set; }
        public string? return_raw { get; set; }
        public string? illegal_design { get; set; }
        public string? box_code { get; set; }

    }
}
