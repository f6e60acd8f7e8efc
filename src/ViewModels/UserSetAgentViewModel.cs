/*
 * Backs a view where the signed-in user picks a proxy. On construction it loads the user's current
 * proxy id and a user list requested with type 9, and exposes both as bindable properties. When
 * MyCmd fires from the button named btnSave, it posts the chosen ProxyId back. Every request goes
 * through HttpValid with the current user's post_token and a 30-second timeout. Responses that
 * pass FunctionHelp.CheckOnLine update the bound properties, and failures surface through ErrMsg
 * or a message box.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace PelroLor.ViewModels
{
    internal class UserSetAgentViewModel : BindableBase
    {
        /// <summary>
        /// Cleared at the start of each load and set from res.msg when a load ends with res.code
        /// equal to 0.
        /// </summary>
        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        /// <summary>
        /// 公共提示信息
        /// </summary>
        private string commonMsg;
        public string CommonMsg
        {
            get { return commonMsg; }
            set { SetProperty(ref commonMsg, value); }
        }

        /// <summary>
        /// Starts as "0" in the constructor, so a save made before the user has any proxy sends "0"
        /// as proxy_id.
        /// </summary>
        private string proxyId;
        public string ProxyId
        {
            get { return proxyId; }
            set { SetProperty(ref proxyId, value); }
        }


        private AuditInfo[] auditors;
        public AuditInfo[] Auditors
        {
            get { return auditors; }
            set { SetProperty(ref auditors, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }

        /// <summary>
        /// Unwraps the info response, whose data carries the user record under a property named
        /// user.
        /// </summary>
        public class TmpUser
        {
            public UserInfo user { get; set; }

        }

        /// <summary>
        /// Starts the info and auditor loads through FunctionHelp.InvokeAsyncMethod and wires MyCmd
        /// to OnCmd, which the view calls with an ExCommandParameter.
        /// </summary>
        public UserSetAgentViewModel()
        {
            ProxyId = "0";
            FunctionHelp.InvokeAsyncMethod(() => GetInfo());

            MyCmd = new DelegateCommand<object>(OnCmd);
            FunctionHelp.InvokeAsyncMethod(() => GetInfo());
            FunctionHelp.InvokeAsyncMethod(() => GetAudit());

        }

        /// <summary>
        /// The body contains no await, so the request completes before the returned task does, and
        /// the result is always an empty string.
        /// </summary>
        private async Task<string> GetAudit()
        {
            ErrMsg = "";
            HttpValid.Init();
            var url = "/pc/user/getUserList";
            var timeOut = 30;
            Result res = null;
            var parm = FunctionHelp.f_get_postbody(new string[] { "type" }, new string[] { "9"});
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, parm, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    // The data is a paged wrapper. Round-tripping it through JSON text binds it to
                    // PageList, and then binds that page's data to AuditInfo[] for Auditors.
                    var str = JsonConvert.SerializeObject(res.data);
                    str = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(str).data);
                    Auditors = JsonConvert.DeserializeObject<AuditInfo[]>(str);
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取审核员列表失败！" + ex.Message);
            }
            // A load ending with code 0 shows its message in ErrMsg; either branch returns an
            // empty string.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return "";
            }
            return "";
        }

        /// <summary>
        /// Posts an empty body to the user info endpoint and copies user.proxy.id into ProxyId.
        /// When proxy is null, ProxyId keeps its earlier value, which is "0" on the first load.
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

                    var _dis = userinfo.user.proxy;
                    if (_dis != null)
                    {
                        ProxyId = _dis.id;
                    }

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
        /// Finds the command name by reading, through reflection, whichever public property of the
        /// sender is called Name, so any control type works. A sender without such a property
        /// leaves cmdName empty and nothing runs.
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

                // SaveProxy runs synchronously between the two preventSec calls, so the second
                // call is made only after SaveProxy returns.
                FunctionHelp.preventSec(cmdPara.Sender, false);
                SaveProxy();
                FunctionHelp.preventSec(cmdPara.Sender, true);
            }


        }

        /// <summary>
        /// Posts proxy_id=ProxyId to the user update endpoint. An accepted response has its message
        /// replaced by a fixed success text. An exception becomes a failure text with the exception
        /// message appended. Either outcome is shown with FunctionHelp.ShowMsgBox.
        /// </summary>
        public void SaveProxy()
        {
            //init 初始化 
            HttpValid.Init();
            var url = "/api/user/update";
            var timeOut = 30;
            var parm = FunctionHelp.f_get_postbody(new string[] { "proxy_id" }, new string[] { ProxyId });
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, parm, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    res.msg = "指定成功！";
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("指定失败！" + ex.Message);
            }
            FunctionHelp.ShowMsgBox(res.msg, 2);


        }



    }
}
