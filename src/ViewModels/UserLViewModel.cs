/*
 * Lists accounts from getOperaterList for a yy_id taken from the logged-in user, ten per page with
 * a keyword filter, and adds or deletes single accounts through POST calls. Commands are routed by
 * the sender's Name property, and a null parameter counts as a search. Reloading is handed to the
 * window in myPage, which is cast to UserL or to SelOperator depending on which button fired.
 * SaveUser and DelUser report their outcome through message boxes and ErrMsg, and GetUser returns
 * the row count.
 */
using System;
using System.Threading.Tasks;
using Prism.Mvvm;
using PelroLor.Utils;
using PelroLor.Models;
using Prism.Commands;
using System.Windows;
using System.Collections;
using Newtonsoft.Json;
using PelroLor.Views;
using System.Windows.Controls;
using System.Reflection;

namespace PelroLor.ViewModels
{
    internal class UserLViewModel : BindableBase
    {
        private string patient_name;
        private UserInfo[] userS;
        private string errMsg;
        public Window myPage;
        public string Patient_name
        {
            get { return patient_name; }
            set { SetProperty(ref patient_name, value); }
        }
        public string OId { get; set; }
        public string IsReturn { get; set; }
        public int PageCur { get; set; }
        public int PageSize { get; set; }
        public string keywords { get; set; }
        public string Status { get; set; }
        public OrderInfo[] orderInfo { get; set; }
        public UserInfo[] UserS
        {
            get { return userS; }
            set { SetProperty(ref userS, value); }
        }
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        public DelegateCommand<object> MyCmd { get; set; }
        public ArrayList mySelVal = new ArrayList();
        private string selCheck = "";
        private string myTitle = "";
        public string SelCheck
        {
            get { return selCheck; }
            set { SetProperty(ref selCheck, value); }
        }
        public string MyTitle
        {
            get { return myTitle; }
            set { SetProperty(ref myTitle, value); }
        }
        public DelegateCommand<object> MyEscape { get; set; }
        
        public UserLViewModel()
        {
            // PageCur starts at 0; the search command sets it to 1 before it asks the window to
            // reload.
            this.PageSize = 10;            
            this.MyCmd = new DelegateCommand<object>(new Action<object>(this.OnCmd));
            this.MyEscape = new DelegateCommand<object>(new Action<object>(this.OnEscape));
        }
        private void OnEscape(object cmdParams)
        {
            this.myPage.Close();
        }
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter excmdParams = (ExCommandParameter)cmdParams;
            string name = string.Empty;
            // A null parameter counts as a plain search, which reloads with the current keywords.
            if (excmdParams == null)
            {
                name = "btnSearch";
            }
            else
            {
                foreach (var prop in excmdParams.Sender.GetType().GetProperties())
                {
                    if (prop.Name == "Name")
                    {
                        name = prop.GetValue(excmdParams.Sender).ToString();
                        break;
                    }
                }
            }
            if (name == "btnSearch")//查询
            {
                this.PageCur = 1;
                // With no parameter, keywords keeps its previous value.
                if (excmdParams != null)
                {
                    this.keywords = excmdParams.Parameter.ToString();
                }
                ((UserL)myPage).DgRefresh(0);
                return;
            }
            // The same search, for the case where myPage is a SelOperator window; the wrong cast
            // throws InvalidCastException.
            if (name == "btnSearch2")//查询
            {
                this.PageCur = 1;
                this.keywords = excmdParams.Parameter.ToString();
                ((SelOperator)myPage).DgRefresh(0);
                return;
            }
            if (name == "btnDel")//删除
            {
                // Only an explicit true deletes; false or null does nothing.
                bool? bgo = FunctionHelp.showConfirm("确定要删除该记录吗?", excmdParams.Sender);
                if (bgo == true)
                {
                    // DelUser is not awaited, but it contains no await, so its request and refresh
                    // finish before this call returns.
                    DelUser(excmdParams.Parameter.ToString());
                }
            }
        }
        /// <param name="name">名称</param>
        /// <param name="username">账号</param> 
        /// <param name="password">密码</param>
        /// <returns></returns>
        public async Task<string> SaveUser(string name, string username, string password)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/department/addUser";
            int timeOut = 30;
            // Keys and values pair by position: name, username, password.
            string postbody = FunctionHelp.f_get_postbody(
                new string[] { "name", "username", "password" },
                new string[] { name, username, password });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postbody,timeOut);
                // Success is announced only when a response comes back and CheckOnLine accepts its
                // code.
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    FunctionHelp.ShowMsgBox("添加成功！", 1);
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("添加失败！" + ex.Message);
                // An exception shows its message here, and the code check below then decides
                // whether the alert also appears.
                FunctionHelp.ShowMsgBox(result.msg, 1);
            }
            if (result.code == 0)
            {
                FunctionHelp.ShowAlert(result.msg, 2);
                this.ErrMsg = result.msg;
                return "";
            }
            // Returns an empty string on every path, so the outcome is visible only through the
            // dialogs and ErrMsg.
            return "";
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<string> DelUser(string id)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/operater/del";
            int timeOut = 30;
            string postbody = FunctionHelp.f_get_postbody(
                new string[] {"id" }, new string[] { id });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postbody, timeOut);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    FunctionHelp.ShowMsgBox("删除成功！", 1);                    
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("删除失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(result.msg, 1);
            }
            if (result.code == 0)
            {
                FunctionHelp.ShowAlert(result.msg, 2);
                this.ErrMsg = result.msg;
            }
            ((UserL)myPage).DgRefresh(1);
            return "";
        }
        /// <summary>
        /// 用户类
        /// </summary>
        private class UserRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public UserInfo[] data { get; set; }
        }
        /// <summary>
        /// 获取用户列表
        /// </summary>
        /// <param name="pageCur"></param>
        /// <returns></returns>
        public int GetUser(int pageCur)
        {
            // A zero argument keeps the current page, with no fallback from 0 to 1 as the other
            // list methods have.
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/department/getOperaterList";
            
            int timeOut = 30;
            // Sends the user's yy_id, except that a user whose UserType is "2" sends its own id
            // instead.
            string yy_id = LoginInfo.CurrentUser.yy_id;
            if (LoginInfo.CurrentUser.UserType == "2")
            {
                yy_id = LoginInfo.CurrentUser.id;
            }
            // Keys pair by position with the values; this endpoint takes the singular key keyword.
            string postbody = FunctionHelp.f_get_postbody(
                new string[] { "yy_id", "page", "size","keyword" },
                new string[] { yy_id, this.PageCur.ToString(), this.PageSize.ToString(),this.keywords});
            int rows = 0;
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postbody, timeOut);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    string strUser = JsonConvert.SerializeObject(result.data);                    
                    // The data is read straight into UserRes, so total and the row array come from
                    // a single deserialisation.
                    UserRes obj = JsonConvert.DeserializeObject<UserRes>(strUser);
                    rows = obj.total;
                    UserS = obj.data;
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取操作员列表失败！" + ex.Message);
                // An exception returns 0 without an alert and without setting ErrMsg.
                return 0;
            }
            if (result.code == 0)
            {
                FunctionHelp.ShowAlert(result.msg, 2);
                this.ErrMsg = result.msg;
                return 0;
            }
            return rows;
        }
    }
}
