/*
 * Loads operator lists for four user types into User1 to User4 for display. The constructor starts
 * GetUser through InvokeAsyncMethod. GetUser clears all four arrays and then requests each type in
 * turn, assigning each response's rows to the matching property. OnCmd resolves the sender's Name
 * the same way other views do, but has no cases to act on.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using ImTools;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;

namespace PelroLor.ViewModels
{
    class UserYYViewModel : BindableBase
    {
        private string errMsg;
        /// <summary>
        /// 显示错误信息
        /// </summary>
        public string ErrMsg
        {
            get { return errMsg; }
            set => SetProperty(ref errMsg, value);
        }
        private UserInfo[] user1;
        private UserInfo[] user2;
        private UserInfo[] user3;
        private UserInfo[] user4;
        public UserInfo[] User1
        {
            get { return user1; }
            set => SetProperty(ref user1, value);
        }
        public UserInfo[] User2
        {
            get { return user2; }
            set => SetProperty(ref user2, value);
        }
        public UserInfo[] User3
        {
            get { return user3; }
            set => SetProperty(ref user3, value);
        }
        public UserInfo[] User4
        {
            get { return user4; }
            set => SetProperty(ref user4, value);
        }
        public DelegateCommand<object> MyCmd { get; set; }

        public UserYYViewModel()
        {
            FunctionHelp.InvokeAsyncMethod<string>(GetUser);
        }

        #region 方法 Method
        /// <summary>
        /// Requests types 4, 3, 2, 1 in that order, each with size 1000 on page 1, so each list
        /// holds at most the first 1000 rows. Clearing the arrays first means a type whose response
        /// fails the online check ends up empty rather than keeping old rows.
        /// </summary>
        public async Task<string> GetUser()
        {
            int user_type;
            this.User1 =new UserInfo[] { };
            this.User2 = new UserInfo[] { };
            this.User3 = new UserInfo[] { };
            this.User4 = new UserInfo[] { };
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/operater/getList?size=1000&page=1&user_type=";
            var timeOut = 30;
            int list_count = 0;
            Result result = null;
            for(user_type = 4; user_type > 0; user_type--)
            {
                try
                {
                    // The type number is appended to the shared URL, which ends in "user_type=",
                    // for example "...&user_type=4" on the first pass.
                    result = HttpValid.HttpGet(url+user_type.ToString(), LoginInfo.CurrentUser.post_token, timeOut);
                    if (result != null && FunctionHelp.CheckOnLine(result.code))
                    {
                        var resdata = JsonConvert.SerializeObject(result.data);
                        var resarr = JsonConvert.DeserializeObject<UserRes>(resdata);
                        list_count = resarr.total;
                        // The loop counter picks the target property. list_count is overwritten on
                        // each pass, and nothing here reads it.
                        switch (user_type)
                        {
                            case 1: this.User1 = resarr.data; break;
                            case 2: this.User2 = resarr.data; break;
                            case 3: this.User3 = resarr.data; break;
                            case 4: this.User4 = resarr.data; break;
                        }

                    }
                }
                catch (Exception ex) { result = Result.Error("获取操作员列表失败！" + ex.Message); return "0"; }
            }
            return "";
        }


        #endregion
        /// <summary>
        /// Reads the sender's Name through reflection; the switch has no cases, so every command
        /// ends without any effect.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            var cmdPara = (ExCommandParameter)cmdParams;
            string senderName = string.Empty;
            foreach (var property in cmdPara.Sender.GetType().GetProperties())
            {
                if (property.Name == "Name")
                {
                    senderName = property.GetValue(cmdPara.Sender).ToString();
                    break;
                }
            }
            switch (senderName)
            {
            }
        }
        /// <summary>
        /// JSON shape of each list response: total count, last page and the rows assigned to User1
        /// to User4.
        /// </summary>
        class UserRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public UserInfo[] data { get; set; }
        }


    }
}
