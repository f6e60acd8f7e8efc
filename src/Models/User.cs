/*
 * Plain data holders for a user record and its nested proxy entry, with no behaviour of their own.
 * Every value except proxy is a string, so callers parse numbers and flags themselves.
 */
namespace PelroLor.Models
{
    public class UserInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string nick_name { get; set; }
        public string username { get; set; }
        public string type { get; set; }
        public string headimgurl { get; set; }
        public string company { get; set; }
        public string puid { get; set; }
        public string bind_id { get; set; }
        public string yy_id { get; set; }
        public string op_name { get; set; }
        public string op_ids { get; set; }
        public string yy_name { get; set; }
        public string mobile { get; set; }
        public string address { get; set; }
        /// <summary>
        /// The only non-string member; it stays null until assigned, so check it before reading its
        /// fields.
        /// </summary>
        public Proxy proxy { get; set; }
        public string excel { get; set; }
        public string customer { get; set; }
        public string desc { get; set; }
        public string audit_desc { get; set; }
        public string plat_marks { get; set; }
        public string is_reset { get; set; }
        public string is_show { get; set; }
        public string is_independent { get; set; }
        public string business_id { get; set; }
        public string scan_platform { get; set; }
        /// <summary>
        /// Kept as text, so ordering by it is lexical unless parsed first; for example "10" sorts
        /// before "9".
        /// </summary>
        public string sort { get; set; }
        public string is_tryout { get; set; }
        public string level { get; set; }
        public string param_zz { get; set; }
        public string param_guan { get; set; }
        public string create_time { get; set; }
        public string user_type { get; set; }
        public string status { get; set; }
    }

    /// <summary>
    /// Repeats the id, name and username members of UserInfo, but as a separate type with only
    /// those three strings.
    /// </summary>
    public class Proxy
    {
        public string id { get; set; }
        public string name { get; set; }
        public string username { get; set; }
    }
}
