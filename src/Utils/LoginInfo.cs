namespace PelroLor.Utils
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public class LoginInfo
    {
        public static LoginInfo CurrentUser { get; set; } = new LoginInfo();

        public string id { get; set; }
        public string name { get; set; }
        public string nick_name { get; set; }
        public string type { get; set; }
        public string user_type { get; set; }
        public string UserType { get; set; }
        public string headimgurl { get; set; }
        public string is_show { get; set; }
        public string is_independent { get; set; }
        public string audio { get; set; }
        public string log_time { get; set; }
        public string log_name { get; set; }
        public string yy_id { get; set; }
        public string post_token { get; set; }
        public string company { get; set; }
        public string puid { get; set; }
    }
}
