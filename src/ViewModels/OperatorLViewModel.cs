/*
 * Loads the department led by the signed-in user, lists that department's users, and lets the
 * window remove a member after confirmation, all through token-authenticated posts to the
 * department API. The constructor first runs GetDepartment, which fills RootId and Members. It
 * then runs GetUsers, which reads those values, so the two calls must stay in that order. A delete
 * command rewrites Members and sends it with UpdateBelong, which reloads Users when the server
 * accepts. Failures surface through ErrMsg or a message box.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using PelroLor.Models;
using System.Windows;
using static PelroLor.Utils.FunctionHelp;
using PelroLor.Utils;
using Newtonsoft.Json;
using System.Reflection;
using ImTools;

namespace PelroLor.ViewModels
{
    class OperatorLViewModel : Prism.Mvvm.BindableBase
    {
        private string errMsg;
        public string ErrMsg {
            get { return errMsg; } 
            set { SetProperty(ref errMsg, value); }
        }
        String myTitle = "";
        public String MyTitle{
            set { SetProperty(ref myTitle, value); } 
            get { return myTitle; }

        }
        /// <summary>
        /// Stays "0" until GetDepartment finds a department whose leader_id matches the current
        /// user; GetUsers and UpdateBelong fall back to it whenever Id is "0".
        /// </summary>
        String rootId = "0";
        public String RootId
        {
            set { SetProperty(ref rootId, value); }
            get { return rootId; }

        }
        /// <summary>
        /// Nothing here assigns Id, so while it stays "0" every request targets RootId instead.
        /// </summary>
        String id = "0";
        public String Id
        {
            set { SetProperty(ref id, value); }
            get { return id; }

        }
        /// <summary>
        /// Member list of the department in RootId, sent back as the member field in UpdateBelong.
        /// </summary>
        String members = "";
        public String Members
        {
            set { SetProperty(ref members, value); }
            get { return members; }

        }
        private Depart[] deptS;
        public Depart[] DeptS {
            get { return deptS; }
            set { SetProperty(ref deptS, value); }
        }
        private UserInfo[] users;
        public UserInfo[] Users {
            get { return users; }
            set { SetProperty(ref users, value); }
        }

    public Prism.Commands.DelegateCommand<object> MyCmd { get; set; }
    public Prism.Commands.DelegateCommand<object> MyEscape { get; set; }

        /// <summary>
        /// OnEscape calls Close on this window, so the owner must assign it before the escape
        /// command can run.
        /// </summary>
        public System.Windows.Window myPage;
        private class UserRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public UserInfo[] data { get; set; }
        }

        /// <summary>
        /// GetDepartment has to finish before GetUsers starts, because GetUsers builds its request
        /// id from RootId.
        /// </summary>
        public OperatorLViewModel()
        {
            this.GetDepartment();
            FunctionHelp.InvokeAsyncMethod(() =>
            {
                return this.GetUsers();
            });
            this.MyCmd = new Prism.Commands.DelegateCommand<object>(this.OnCmd);
            this.MyEscape = new Prism.Commands.DelegateCommand<object>(this.OnEscape);
        }

        private void OnEscape(Object cmdParams)
        {
            myPage.Close();
        }
        /// <summary>
        /// The parameter must be an ExCommandParameter, or the cast throws; its Sender names the
        /// clicked control, and its Parameter carries the value passed to Emerge.
        /// </summary>
        void OnCmd(Object cmdParams)
        {
            ExCommandParameter ecpPar = (ExCommandParameter)cmdParams;
            string cmd = string.Empty;
            // Reads the sender's Name through reflection; if the sender has no Name property, cmd
            // stays empty and no branch runs.
            foreach (PropertyInfo info in ecpPar.Sender.GetType().GetProperties())
            {
                if (info.Name == "Name")
                {
                    cmd = info.GetValue(ecpPar.Sender).ToString();
                    break;
                }
            }
            if (cmd == "btnDel")
            {
                if (FunctionHelp.showConfirm("确定要移出该操作员吗?", ecpPar.Sender) == true)
                {
                    // Emerge rebuilds Members from the clicked parameter with "," as the
                    // separator; UpdateBelong then posts the new list.
                    Members = FunctionHelp.Emerge(ecpPar.Parameter.ToString(), Members, ",", 0);
                    this.UpdateBelong();
                }
            }
        }
        /// <summary>
        /// Returns 0 on every path, so callers learn about failure only through ErrMsg.
        /// </summary>
        public int GetDepartment()//获取部门列表
        {
            ErrMsg = "";
            HttpValid.Init();
            string strApi = "/api/department/getList";
            int iTimeOut = 30;
            Result result = null;
            try
            {
                {
                    result = HttpValid.HttpPost(strApi, LoginInfo.CurrentUser.post_token, null, iTimeOut);
                    if (result != null)
                    {
                        if (FunctionHelp.CheckOnLine(result.code) == true)
                        {
                            string strTemp = JsonConvert.SerializeObject(result.data);
                            this.DeptS = JsonConvert.DeserializeObject<Depart[]>(strTemp);
                            // FindFirst yields null when the current user leads no department, and
                            // MyTitle, RootId and Members then keep "", "0" and "".
                            Depart dpTemp = this.DeptS.FindFirst(item => item.leader_id == LoginInfo.CurrentUser.id);
                            if(dpTemp != null)
                            {
                                MyTitle = dpTemp.title;
                                RootId = dpTemp.id;
                                Members = dpTemp.member;
                            }
                        }
                    }
                    else
                    {
                        result = Result.Error("获取部门列表失败！");
                    }
                }
            }
            catch (Exception exp)
            {
                // Returns before the code check, so an exception leaves ErrMsg empty.
                result = Result.Error("获取部门列表失败！" + exp.Message);
                return 0;
            }
            // A code of 0 counts as failure, and the server's msg is copied into ErrMsg for the
            // view.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return 0;
            }
            return 0;
        }
        public async Task<String> UpdateBelong()//更改成员归属
        {
            ErrMsg = "";
            HttpValid.Init();
            string strApi = "/api/department/edit";
            int iTimeOut = 30;
            // Posts the same target id that GetUsers uses, together with the whole current Members
            // string.
            string postBody = FunctionHelp.f_get_postbody(new string[] { "id", "member" }, new string[] { this.Id=="0"?this.rootId:this.Id, Members });
            Result result = null;
            try
            {
                {
                    result = HttpValid.HttpPost(strApi, LoginInfo.CurrentUser.post_token, postBody, iTimeOut);
                    if (result != null)
                    {
                        if (FunctionHelp.CheckOnLine(result.code) == true)
                        {
                            // The users list is refreshed only after the server accepts the edit;
                            // a failed post leaves the displayed users unchanged.
                            this.GetUsers();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Unlike the two loaders, this method shows errors in a message box rather than in
                // ErrMsg.
                result = Result.Error("提交失败！" + exp.Message);
                FunctionHelp.ShowMsgBox(result.msg, 2);
            }
            return "";
        }
        public async Task<String> GetUsers()//获取成员列表
        {
            ErrMsg = "";
            HttpValid.Init();
            string strApi = "/api/department/getUserList";
            int iTimeOut = 30;
            // Same id choice as UpdateBelong: Id unless it is "0", otherwise the RootId set by
            // GetDepartment.
            string postBody = FunctionHelp.f_get_postbody(new string[] { "id" }, new string[] { this.Id=="0"?this.rootId:this.Id });
            Result result = null;
            try
            {
                {
                    result = HttpValid.HttpPost(strApi, LoginInfo.CurrentUser.post_token, postBody, iTimeOut);
                    if (result != null)
                    {
                        if (FunctionHelp.CheckOnLine(result.code) == true)
                        {
                            // result.data arrives untyped, so it is serialized back to JSON and
                            // deserialized as UserInfo[] to get typed rows.
                            string strTemp = JsonConvert.SerializeObject(result.data);
                            this.Users = JsonConvert.DeserializeObject<UserInfo[]>(strTemp);
                        }
                    }
                    else
                    {
                        result = Result.Error("获取部门列表失败！");
                    }
                }
            }
            catch (Exception exp)
            {
                result = Result.Error("获取部门列表失败！" + exp.Message);
                return "";
            }
            // As in GetDepartment, a code of 0 fills ErrMsg, and every path returns an empty
            // string.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }
    }
}
