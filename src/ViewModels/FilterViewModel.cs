/*
 * Backs a picker window that lists UserInfo entries in AUsers, filled by one of three HTTP loaders
 * chosen by atype when the object is constructed. The constructor stores the picker kind, title,
 * current value and text, and an extra parameter, then calls RefGet. Each loader follows the same
 * steps: it clears ErrMsg, initialises HttpValid, posts a form body with the current user's
 * post_token, deserializes the response data on success, and copies the message into ErrMsg when
 * the result code is 0. MyEscape closes the window through myPage, which must be assigned before
 * the command runs.
 */
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using PelroLor.Utils;
using PelroLor.Models;
using PelroLor.Views;

namespace PelroLor.ViewModels
{
    class FilterViewModel : BindableBase
    {
        /// <summary>
        /// Backing field for ErrMsg; SetProperty raises a change notification only when the text
        /// actually differs.
        /// </summary>
        private string errMsg;  //输出层信息
        public string ErrMsg
        {
            get
            {
                return errMsg;
            }
            set
            {
                SetProperty(ref errMsg, value);
            }
        }
        public string atype { get; set; }
        public string keywords { get; set; }
        /// <summary>
        /// Never blank after construction, because the constructor turns a blank value into "0".
        /// </summary>
        public string retVal { get; set; }
        public string retTxt { get; set; }
        public string param { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }   //退出
        /// <summary>
        /// Not set by the constructor; OnEscape calls Close on it, so the owner must assign it
        /// before MyEscape can run.
        /// </summary>
        public Filter myPage;        //当前页面
        public string myTitle { get; set; }

        private UserInfo[] aUsers;  //所有用户
        public UserInfo[] AUsers
        {
            get
            {
                return aUsers;
            }
            set
            {
                SetProperty(ref aUsers, value);
            }
        }
        /// <summary>
        /// AUsers is set to an empty array before RefGet, so it is non-null before any loader
        /// assigns it. keywords is copied from the text so that the keyword search sends the
        /// current text.
        /// </summary>
        public FilterViewModel(string _atype, string _title, string _value, string _text,string _param)
        {
            atype = _atype;
            param = _param;
            this.myTitle = _title;
            retTxt = _text;
            // Example: a value of null, "" or "  " becomes "0", so retVal is "0".
            if (string.IsNullOrWhiteSpace(_value))
                _value = "0";
            retVal = _value;
            AUsers = new UserInfo[] { };
            keywords = retTxt;
            RefGet();  //获取列表
            MyEscape = new DelegateCommand<object>(OnEscape);  //退出
        }

        private void OnEscape(object cmdParams)      //退出窗体
        {
            myPage.Close();
        }
        //获取列表
        public void RefGet()
        {
            // Only "1", "2" and "3" start a load; any other atype leaves AUsers as the empty
            // array.
            switch (atype)
            {
                case "1":
                    FunctionHelp.InvokeAsyncMethod(GetAUserList);
                    break;
                case "2":
                    FunctionHelp.InvokeAsyncMethod(GetRelFactory);
                    break;
                case "3":
                    FunctionHelp.InvokeAsyncMethod(GetAllFactory);
                    break;
            }

        }

        /// <summary>
        /// Posts fixed form values that ask for page 1 with size 1000. Every path returns "", so
        /// callers get the outcome only through AUsers and ErrMsg.
        /// </summary>
        public async Task<string> GetAllFactory()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int time_out = 30;
            string[] keys = new string[] { "type", "user_type", "is_reset", "page", "size" };
            string[] values = new string[] { "2", "0", "2", "1", "1000" };
            string body = FunctionHelp.f_get_postbody(keys, values);

            Result rslt = null;
            try
            {
                rslt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, time_out);
                if (rslt != null && FunctionHelp.CheckOnLine(rslt.code))
                {
                    // The payload is unwrapped twice: data is re-serialized and parsed as a
                    // PageList, then that PageList's own data is parsed as the UserInfo array.
                    var res = JsonConvert.SerializeObject(rslt.data);
                    var p = JsonConvert.DeserializeObject<PageList>(res);
                    res = JsonConvert.SerializeObject(p.data);

                    AUsers = JsonConvert.DeserializeObject<UserInfo[]>(res);
                    // Append returns a new array with the extra entry at the end, so AUsers is
                    // assigned again. The entry's id "0" is the same value retVal falls back to
                    // when no value is given.
                    AUsers = AUsers.Append(new UserInfo { id = "0", name = "示例公司", company = "示例公司" });
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a Result here, so the code check below always has an object to
                // read.
                rslt = Result.Error("获取加工厂失败！" + ex.Message);
            }
            if (rslt.code == 0)
            {
                ErrMsg = rslt.msg;
                return "";
            }
            return "";
        }


        public async Task<string> GetRelFactory()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/user/getFactory";
            int time_out = 30;
            string[] keys = new string[] { "id" };
            string[] values = new string[2];
            // The id sent depends on the logged-in user's type: "0" sends the user's own id, "3"
            // sends puid, "9" sends the param given to the constructor, and any other type sends
            // "0".
            switch (LoginInfo.CurrentUser.UserType)
            {
                case "0":
                    values[0] = LoginInfo.CurrentUser.id;
                    break;
                case "3":
                    values[0] = LoginInfo.CurrentUser.puid;
                    break;
                case "9":
                    values[0] = param;
                    break;
                default:
                    values[0] = "0";
                    break;
            }
            string body = FunctionHelp.f_get_postbody(keys, values);

            Result rslt = null;
            try
            {
                rslt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, time_out);
                if (rslt != null && FunctionHelp.CheckOnLine(rslt.code))
                {
                    var res = JsonConvert.SerializeObject(rslt.data);
                    // Unlike the other two loaders, the data here is parsed straight into the
                    // UserInfo array, with no PageList layer.
                    AUsers = JsonConvert.DeserializeObject<UserInfo[]>(res);
                }
            }
            catch (Exception ex)
            {
                rslt = Result.Error("获取加工厂失败！" + ex.Message);
            }
            if (rslt.code == 0)
            {
                ErrMsg = rslt.msg;
                return "";
            }
            return "";
        }
        public async Task<string> GetAUserList()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int time_out = 30;
            string[] keys = new string[] { "type", "keywords" };
            // RefGet calls this method only when atype is "1", so the type sent is always "1". The
            // keywords value is the text passed to the constructor.
            string[] values = new string[] { atype, keywords };
            string body = FunctionHelp.f_get_postbody(keys, values);

            Result rslt = null;
            try
            {
                rslt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, time_out);
                if (rslt != null && FunctionHelp.CheckOnLine(rslt.code))
                {
                    var res = JsonConvert.SerializeObject(rslt.data);
                    var p = JsonConvert.DeserializeObject<PageList>(res);
                    res = JsonConvert.SerializeObject(p.data);
                    AUsers = JsonConvert.DeserializeObject<UserInfo[]>(res);
                }
            }
            catch (Exception ex)
            {
                rslt = Result.Error("获取列表失败！" + ex.Message);
            }
            if (rslt.code == 0)
            {
                ErrMsg = rslt.msg;
                return "";
            }
            return "";
        }
    }

   
    
}
