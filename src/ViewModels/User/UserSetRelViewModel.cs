/*
 * Lists the relations of the current user's business from /api/Business/getOperater and lets the
 * user remove selected ones. The constructor wires MyCmd and starts GetRel; a successful load
 * replaces MyRels and clears both SelIds and mySelVal. OnCmd reacts only to btnDel, requiring a
 * non-empty SelIds and a confirmation before calling SaveRel(0). SaveRel posts SelIds as "id" to
 * /api/Business/delOperater, or addOperater when Add is 1, and restarts the load. Requests use the
 * current user's post_token with a 30 second timeout.
 */
using System.Reflection;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections;
using System;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows;
using System.Security.Policy;
using System.Threading.Tasks;
using static PelroLor.ViewModels.UserSetRClinicViewModel;

namespace PelroLor.ViewModels
{
    internal class UserSetRelViewModel : BindableBase
    {
        private string errMsg;
        private string commonMsg;
        private string selIds;
        private RelPay[] myRels;
        public string ErrMsg
        {
            get { return errMsg; }
            set
            {
                SetProperty<string>(ref errMsg, value, "ErrMsg");
            }
        }
        public string CommonMsg
        {
            get { return commonMsg; }
            set
            {
                SetProperty<string>(ref commonMsg, value, "CommonMsg");
            }
        }
        public string SelIds
        {
            get { return selIds; }
            set
            {
                SetProperty<string>(ref selIds, value, "SelIds");
            }
        }
        public RelPay[] MyRels
        {
            get { return myRels; }
            set
            {
                SetProperty<RelPay[]>(ref myRels, value, "MyRels");
            }
        }
        public DelegateCommand<object> MyCmd { get; set; }
        /// <summary>
        /// Checked rows for the view; emptied together with SelIds on every successful reload.
        /// </summary>
        public System.Collections.ArrayList mySelVal = new System.Collections.ArrayList();
        public UserSetRelViewModel()
        {
            MyCmd = new DelegateCommand<object>(OnCmd);
            FunctionHelp.InvokeAsyncMethod<string>(GetRel);
        }
        /// <summary>
        /// 获取运营列表
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetRel()
        {
            // Reset before the request so an old error is not shown next to fresh data.
            ErrMsg = "";
            HttpValid.Init();
            string reqServiceUrl2 = "/api/Business/getOperater";
            int serviceTimeoutS2 = 30;
            Result result = null;
            try
            {
                // Posted with a null body; only the current user's post_token accompanies the
                // request.
                result = HttpValid.HttpPost(reqServiceUrl2, LoginInfo.CurrentUser.post_token,null, serviceTimeoutS2);
                // Replacement of MyRels happens only when a response exists and
                // FunctionHelp.CheckOnLine accepts its code.
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    // data is serialized and parsed again because its runtime type is not
                    // RelPay[].
                    string getDataStr2 = JsonConvert.SerializeObject(result.data);
                    MyRels = JsonConvert.DeserializeObject<RelPay[]>(getDataStr2);
                    //列表重载，勾选随之清空
                    SelIds = "";
                    mySelVal.Clear();
                }
            }
            catch (Exception ex)
            {
                // Failures are turned into an error Result carrying the exception message.
                result = Result.Error("获取列表失败！" + ex.Message);
            }
            // Code 0 means failure here and its msg is shown through ErrMsg; the return value is
            // empty either way.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }
        private void OnCmd(object cmdParams)
        {
            // The action is chosen by the Name property of the sending control, read by
            // reflection.
            ExCommandParameter p = (ExCommandParameter)cmdParams;
            string btnName = string.Empty;
            var q = p.Sender.GetType().GetProperties();
            foreach (PropertyInfo d in q)
            {
                if (d.Name == "Name")
                {
                    btnName = d.GetValue(p.Sender).ToString();
                    break;
                }
            }
            if (btnName == "btnDel")
            {
                if(string.IsNullOrEmpty(SelIds))
                {
                    FunctionHelp.ShowMsgBox("请先选择需移除的业务关系!", 2);
                    return;
                }
                // A false answer from the dialog aborts the removal.
                if (FunctionHelp.showConfirm("确定要移除所选吗?", (DependencyObject)p.Sender) == false)
                {
                    return;
                }
                SaveRel(0);
            }
        }

        /// <summary>
        /// 新增或者移除运营关系
        /// </summary>
        public void SaveRel(int Add)
        {
            HttpValid.Init();
            string reqServiceUrl2 = "/api/Business/delOperater";
            // Add equal to 1 selects the add endpoint; everything else deletes.
            if (Add==1)
            {
                reqServiceUrl2 = "/api/Business/addOperater";
            }
            int serviceTimeoutS2 = 30;
            // SelIds is sent unchanged under the key "id".
            string f_get_bodystr = FunctionHelp.f_get_postbody(new string[] { "id" }, new string[] { SelIds});
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(reqServiceUrl2, LoginInfo.CurrentUser.post_token, f_get_bodystr, serviceTimeoutS2);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    if (Add==1)
                    {
                        result.msg = "添加成功！";
                    }else
                    {
                        result.msg = "删除成功！";
                    }
                    // Restarts the load without awaiting it, so the alert below may appear before
                    // the list refreshes.
                    GetRel();
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("提交失败！" + ex.Message);
            }
            // No alert appears only when HttpPost returned null without throwing.
            if (result != null)
            {
                FunctionHelp.ShowAlert(result.msg, 2);
            }
        }
        /// <summary>
        /// Wrapper matching a response whose data holds a single user object.
        /// </summary>
        public class TmpUser
        {
            public UserInfo user { get; set; }
        }
    }
}
