/*
 * Lets the signed-in user change the password. The button named btnSave posts OldPwd as opassword
 * and NewPwd as password to setUserPassword, and reports the outcome in a message box. On
 * construction it also loads the user record into MyInfo and HeadImgUrl, which the password save
 * does not read.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace PelroLor.ViewModels
{
    internal class UserSetPwdViewModel : BindableBase
    {
        private UserInfo myInfo;
        /// <summary> 
        /// 我的信息
        /// </summary>
        public UserInfo MyInfo
        {
            get { return myInfo; }
            set { SetProperty(ref myInfo, value); }
        }

        private string headimgurl;
        /// <summary>
        /// 头像
        /// </summary>
        public string HeadImgUrl
        {
            get { return headimgurl; }
            set { SetProperty(ref headimgurl, value); }
        }

        /// <summary>
        /// 错误
        /// </summary>
        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }


        /// <summary>
        /// Bound to the view's current-password field and sent as opassword; NewPwd is sent as
        /// password.
        /// </summary>
        private string oldPwd;
        public string OldPwd
        {
            get { return oldPwd; }
            set { SetProperty(ref oldPwd, value); }
        }

        private string newPwd;
        public string NewPwd
        {
            get { return newPwd; }
            set { SetProperty(ref newPwd, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }

        public class TmpUser
        {
            public UserInfo user { get; set; }

        }

        /// <summary>
        /// Queues the profile load through FunctionHelp.InvokeAsyncMethod and binds MyCmd to OnCmd.
        /// </summary>
        public UserSetPwdViewModel()
        {           
            FunctionHelp.InvokeAsyncMethod(() => GetInfo());          
            MyCmd = new DelegateCommand<object>(OnCmd);
        }

        /// <summary>
        /// Fills MyInfo from the user info endpoint and mirrors its headimgurl into HeadImgUrl so
        /// the avatar binding updates.
        /// </summary>
        public async Task<string> GetInfo()
        {
            ErrMsg = "";
            HttpValid.Init();
            var url = "/api/user/info";
            var timeOut = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, "", timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var str = JsonConvert.SerializeObject(res.data);
                    TmpUser userinfo = JsonConvert.DeserializeObject<TmpUser>(str);
                    MyInfo = userinfo.user;
                    HeadImgUrl = MyInfo.headimgurl;
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取失败！" + ex.Message);

            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return "";
            }
            return "";
        }

        /// <summary>
        /// Only a sender whose Name property reads btnSave triggers a save; any other sender is
        /// ignored.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter cmdPara = (ExCommandParameter)cmdParams;
            string cmdName = string.Empty;
            foreach (var prop in cmdPara.Sender.GetType().GetProperties())
            {
                if (prop.Name == "Name")
                {
                    cmdName = prop.GetValue(cmdPara.Sender).ToString();
                    break;
                }
            }

            if (cmdName == "btnSave")
            {

                // SavePwd is synchronous, so the second preventSec call happens only after the
                // request and its message box call return.
                FunctionHelp.preventSec(cmdPara.Sender, false);
                SavePwd();
                FunctionHelp.preventSec(cmdPara.Sender, true);
            }


        }

        /// <summary>
        /// Sends the old and new passwords in one post. An accepted response shows a fixed success
        /// text. An exception shows a failure text followed by the exception message, so the box
        /// states why the request failed.
        /// </summary>
        public void SavePwd()
        {
            //init 初始化 
            HttpValid.Init();
            var url = "/api/user/setUserPassword";
            var timeOut = 30;
            var parm = FunctionHelp.f_get_postbody(new string[] { "opassword", "password" }, new string[] { OldPwd, NewPwd });
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, parm, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    res.msg = "密码修改成功！";
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("密码修改失败！" + ex.Message);
            }
            FunctionHelp.ShowMsgBox(res.msg, 2);


        }



    }
}
