/*
 * Lists the operators for the current token and removes selected ones. GetRel loads MyRels from
 * the getOperater endpoint at construction and after every accepted change. The button named
 * btnDel posts SelIds to the delete endpoint after a non-empty check and a confirmation. SelIds is
 * the shared state: the view fills it and it is sent as a single id value.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;

namespace PelroLor.ViewModels
{
    internal class UserSetPayViewModel : BindableBase
    {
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
        /// Whatever string the view writes here reaches the server unchanged as the id field.
        /// </summary>
        private string selIds;
        public string SelIds
        {
            get { return selIds; }
            set { SetProperty(ref selIds, value); }
        }

        private RelPay[] myRels;
        public RelPay[] MyRels
        {
            get { return myRels; }
            set { SetProperty(ref myRels, value); }
        }


        public DelegateCommand<object> MyCmd { get; set; }

        public class TmpUser
        {
            public UserInfo user { get; set; }

        }

        public UserSetPayViewModel()
        {
            MyCmd = new DelegateCommand<object>(OnCmd);
            FunctionHelp.InvokeAsyncMethod(() => GetRel());
        }


        public ArrayList mySelVal = new ArrayList();

        /// <summary>
        /// Posts with a null body. Here the data is a bare RelPay array rather than the paged
        /// wrapper the wallet log uses.
        /// </summary>
        public async Task<string> GetRel()
        {
            ErrMsg = "";
            HttpValid.Init();
            var url = "/api/Business/getOperater";
            var timeOut = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, null, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var str = JsonConvert.SerializeObject(res.data);
                    MyRels = JsonConvert.DeserializeObject<RelPay[]>(str);

                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取列表失败！" + ex.Message);

            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return "";
            }
            return "";
        }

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

            // An empty SelIds shows a message and returns, and a declined confirmation also
            // returns before any request is made.
            if (cmdName == "btnDel")
            {
                if (string.IsNullOrEmpty(SelIds))
                {
                    FunctionHelp.ShowMsgBox("请先选择需移除的业务关系!", 2);
                    return;
                }
                var _conf = FunctionHelp.showConfirm("确定要移除所选吗?", cmdPara.Sender);
                if (_conf == false) return;
                SaveRel(0);
            }
        }
        /// <summary>
        /// Add equal to 1 selects the addOperater endpoint and the add success text; any other
        /// value deletes. After an accepted response GetRel reloads the list, and because GetRel
        /// has no await, the reload finishes before the alert.
        /// </summary>
        public void SaveRel( int Add)
        {
            //init 初始化 
            HttpValid.Init();

            var url = "/api/Business/delOperater";
            if (Add == 1)
            {
                url = "/api/Business/addOperater";
            }
            var timeOut = 30;
            var parm = FunctionHelp.f_get_postbody(new string[] { "id" }, new string[] { SelIds });
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, parm, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    if (Add == 1)
                    {
                        res.msg = "添加成功！";
                    }
                    else
                    {
                        res.msg = "删除成功！";
                    }
                    GetRel();

                }
            }
            catch (Exception ex)
            {
                res = Result.Error("提交失败！" + ex.Message);
            }
            // No alert is shown only when HttpPost returned null without an exception.
            if (res != null)
            {
                FunctionHelp.ShowAlert(res.msg, 2);
            }

        }


    }
}
