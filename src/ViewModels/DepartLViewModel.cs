/*
 * Manages one department in a department-maintenance window. On construction it loads the
 * department list synchronously and starts the operator-list request through InvokeAsyncMethod. It
 * keeps the fields of the department shown in the form and sends add, edit or delete requests
 * built from those fields. Button commands are routed by the sender's Name property. After a
 * successful add, edit or delete, GetPars builds the semicolon-separated chain of ancestor ids,
 * and that chain goes to the owning DepartL window's Deal with code 1, 2 or 0. myPage must be
 * assigned to a DepartL before any command runs.
 */
using PelroLor.Utils;
using PelroLor.Models;
using PelroLor.Views;
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls;
using Prism.Mvvm;
using Newtonsoft.Json;
using Prism.Commands;
using ImTools;

namespace PelroLor.ViewModels
{
    class DepartLViewModel : BindableBase
    {
        #region 属性
        /// <summary>
        /// Each request method clears this first; GetDepartment and GetAUserList put the server's
        /// message here when the result code is 0.
        /// </summary>
        private string errMsg = "";
        public string ErrMsg
        {
            get { return errMsg; }
            set
            {
                SetProperty(ref errMsg, value);
            }
        }
        
        /// <summary>
        /// Assigned by the owning window. OnEscape calls Close on it, and the add, edit and delete
        /// paths cast it to DepartL to call Deal.
        /// </summary>
        public Window myPage;
        /// <summary>
        /// 标题
        /// </summary>
        private string myTitle = "";
        public string MyTitle
        {
            get { return myTitle; }
            set
            {
                SetProperty(ref myTitle, value);
            }
        }
        /// <summary>
        /// Id of the department treated as the tree root. It stays "0" unless GetDepartment finds a
        /// department led by the current user. GetPars stops climbing here, and initEdit resets PId
        /// to this value.
        /// </summary>
        private string rootId = "0";
        public string RootId
        {
            get { return rootId; }
            set
            {
                SetProperty(ref rootId, value);
            }
        }
        /// <summary>
        /// 操作员列表
        /// </summary>
        private UserInfo[] aUsers;
        public UserInfo[] AUsers
        {
            get { return aUsers; }
            set
            {
                SetProperty(ref aUsers, value);
            }
        }

        /// <summary>
        /// 部门编号
        /// </summary>
        private string id = "0";
        /// <summary>
        /// "0" means no existing department is in the form: btnSave then adds instead of editing,
        /// and btnDel refuses to run.
        /// </summary>
        public string Id
        {
            get { return id; }
            set
            {
                SetProperty(ref id, value);
            }
        }
        /// <summary>
        /// 所属父部门编号
        /// </summary>
        private string pid = "0";
        public string PId
        {
            get { return pid; }
            set
            {
                SetProperty(ref pid, value);
            }
        }
        /// <summary>
        /// 部门生效状态
        /// </summary>
        private string depStatus = "1";
        public string DepStatus
        {
            get { return depStatus; }
            set
            {
                SetProperty(ref depStatus, value);
            }
        }
        /// <summary>
        /// 部门名称
        /// </summary>
        private string depTitle = "";
        public string DepTitle
        {
            get { return depTitle; }
            set
            {
                SetProperty(ref depTitle, value);
            }
        }

        /// <summary>
        /// Mirrors the Tag of the btnRem button, "3" or "2"; SelImg is built from it once, in the
        /// constructor.
        /// </summary>
        private string selTag;
        public string SelTag
        {
            get { return selTag; }
            set
            {
                SetProperty(ref selTag, value);
            }
        }

        private string selImg;
        public string SelImg
        {
            get { return selImg; }
            set
            {
                SetProperty(ref selImg, value);
            }
        }
        /// <summary>
        /// 所属父部门
        /// </summary>
        private string parTitle = "";
        public string ParTitle
        {
            get { return parTitle; }
            set
            {
                SetProperty(ref parTitle, value);
            }
        }
        /// <summary>
        /// 部门第一负责人操作员编号
        /// </summary>
        private string leader_id;
        public string Leader_Id
        {
            get { return leader_id; }
            set
            {
                SetProperty(ref leader_id, value);
            }
        }
        /// <summary>
        /// 部门第一负责人操作员名称
        /// </summary>
        private string leader_name;
        public string Leader_Name
        {
            get { return leader_name; }
            set
            {
                SetProperty(ref leader_name, value);
            }
        }
        /// <summary>
        /// 备注
        /// </summary>
        private string remark = "";
        public string Remark
        {
            get { return remark; }
            set
            {
                SetProperty(ref remark, value);
            }
        }
        /// <summary>
        /// 子部门列表
        /// </summary>
        private Depart[] deptS;
        public Depart[] DeptS
        {
            get { return deptS; }
            set
            {
                SetProperty(ref deptS, value);
            }
        }


        /// <summary>
        /// Reset to "0" after a successful add or edit.
        /// </summary>
        private string isEdit = "0";
        public string IsEdit
        {
            get { return isEdit; }
            set
            {
                 SetProperty(ref isEdit, value);
            }
        }
        /// <summary>
        /// Ancestor chain produced by GetPars. UpdateDepartment passes the value held here as the
        /// earlier chain and a freshly computed chain as the current one.
        /// </summary>
        public string ParIds { get; set; }
        #endregion

        #region 命令
        public DelegateCommand<object> MyEscape { get; set; }
        public DelegateCommand<object> MyCmd { get; set; }
        #endregion

        #region 初始化
        public DepartLViewModel()
        {

            SelTag = "3";
            SelImg = "/Images/Pwd" + SelTag + ".png";
			// MyTitle starts as the company name. GetDepartment runs synchronously right after, so
			// a department led by the current user can replace that title and set RootId before
			// the operator list is requested.
			MyTitle = LoginInfo.CurrentUser.company;
            //首先获取部门列表
            GetDepartment();
            //获取操作员列表
            FunctionHelp.InvokeAsyncMethod<string>(GetAUserList);
            
            //命令
            this.MyCmd = new DelegateCommand<object>(this.OnCmd);
            this.MyEscape = new DelegateCommand<object>(this.OnEscape);
        }

        private void OnEscape(object cmdParams)
        {
           myPage.Close();
        }

        private void OnCmd(object cmdParams)
        {
            // Looks up a public property called Name on the sender through reflection; a sender
            // without one leaves cmdName empty, and the switch falls to default.
            ExCommandParameter parm = (ExCommandParameter)cmdParams;
            string cmdName = string.Empty;
            foreach (PropertyInfo cInfo in parm.Sender.GetType().GetProperties())
            {
                if (cInfo.Name == "Name")
                {
                    cmdName = cInfo.GetValue(parm.Sender, null).ToString();
                    break;
                }
            }

            switch (cmdName)
            {
                case "btnDel":
                    // An empty title or an Id of "0" counts as no department selected.
                    if (DepTitle == "" || Id == "0")
                    {
                        FunctionHelp.ShowAlert("请先选择需要删除的部门！",2);
                        return;
                    }
                    //删除时，必须确认
                    if (FunctionHelp.showConfirm("确定要删除该部门吗?", parm.Sender) == true)
                        DelDepartment();
                    break;
                case "btnSave":
                    // AddDepartment and UpdateDepartment contain no await, so their whole body,
                    // including the request and its message box, runs before the call returns;
                    // only then is preventSec called with true.
                    FunctionHelp.preventSec(parm.Sender, false);
                    if(Id=="0")
                        AddDepartment();
                    else
                        UpdateDepartment();
                    FunctionHelp.preventSec(parm.Sender, true);
                    break;
                case "btnRem":
                    Button a = (Button)parm.Sender;
                    ImageBrush img = new ImageBrush();
                    // Any Tag other than "3" becomes "3", so the button alternates 3 → 2 → 3.
                    // SelTag follows the new Tag, and the background brush is rebuilt from it.
                    a.Tag = a.Tag.ToString() == "3" ? "2" : "3";
                    SelTag = a.Tag.ToString();
                    img.ImageSource = new BitmapImage(new Uri(@"Images/pwd" + a.Tag + ".png", UriKind.Relative));
                    ((Button)parm.Sender).Background = img;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 添加部门
        /// </summary>
        /// <returns></returns>
        public async Task<string> AddDepartment()
        {
            ErrMsg = "";
            HttpValid.Init();
            // Sends the parent, title, leader and remark from the form. No id is sent; on success
            // the new id is read back from req.data.
            string url = "/api/department/add";
            int timeout = 30;
            string[] paramKeys = { "pid", "title", "leader_id", "remark"};
            string[] paramVals = { PId, DepTitle, Leader_Id, Remark};
            string posBody = FunctionHelp.f_get_postbody(paramKeys, paramVals);
            Result req = null;
            try
            {
                req = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, posBody, timeout);
                if (req != null && FunctionHelp.CheckOnLine(req.code))
                {
                    IsEdit = "0";
                    //刷新列表,刷新部门树
                    Id = req.data.ToString();
                    ParIds = GetPars();
                    (myPage as DepartL).Deal(1, ParIds, ParIds);
                    initEdit(1);
                    FunctionHelp.ShowMsgBox("添加成功！", 2);
                }
            }
            catch (Exception ex)
            {
                req = Result.Error("保存失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(req.msg, 2);
            }
            return "";
        }

        /// <summary>
        /// 修改部门
        /// </summary>
        /// <returns></returns>
        public async Task<string> UpdateDepartment()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/department/edit";
            int timeout = 30;
            string[] paramKeys = { "id", "pid", "title", "leader_id", "remark", "status" };
            // Unlike the add request, the edit sends Id and DepStatus, which defaults to "1".
            string[] paramVals = { Id, PId, DepTitle, Leader_Id, Remark, DepStatus };
            string posBody = FunctionHelp.f_get_postbody(paramKeys, paramVals);
            Result req = null;
            try
            {
                req = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, posBody, timeout);
                if (req != null && FunctionHelp.CheckOnLine(req.code))
                {
                    // The form stays filled after an edit, unlike after an add or delete. Deal
                    // receives code 2 with the stored ParIds as the earlier chain and GetPars()
                    // for the current PId, so the window gets both the old and the new position.
                    IsEdit = "0";
                    //刷新列表，TreeView需要刷新
                    (myPage as DepartL).Deal(2, ParIds, GetPars());
                    FunctionHelp.ShowMsgBox("修改成功！", 2);
                }
            }
            catch (Exception ex)
            {
                req = Result.Error("修改失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(req.msg, 2);
            }
           return "";
        }

        /// <summary>
        /// 删除部门
        /// </summary>
        /// <returns></returns>
        public async Task<string> DelDepartment()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/department/del";
            int timeout = 30;
            string[] paramKeys = { "id"};
            string[] paramVals = { Id};
            string posBody = FunctionHelp.f_get_postbody(paramKeys, paramVals);
            Result req = null;
            try
            {
                req = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, posBody, timeout);
                if (req != null && FunctionHelp.CheckOnLine(req.code))
                {
                    //刷新列表
                    ParIds = GetPars();

                    (myPage as DepartL).Deal(0, ParIds, ParIds);
                    // GetPars above runs while PId still holds the deleted department's parent, so
                    // the chain passed to Deal with code 0 is that parent's. Only after that does
                    // initEdit(1) reset the form to the root.
                    initEdit(1);
                    FunctionHelp.ShowMsgBox("删除成功！", 2);
                }
            }
            catch (Exception ex)
            {
                req = Result.Error("删除失败！" + ex.Message);
            }
            // A result with code 0, from the server or built in the catch block, has its message
            // shown.
            if (req.code == 0)
            {
                FunctionHelp.ShowMsgBox(req.msg, 2);
            }
            return "";
        }
        #endregion

        /// <summary>
        /// 将左边的子窗口初始化
        /// </summary>
        public void initEdit(int isadd)
        {
            // Id and DepTitle are cleared on every call. With isadd 1 the leader and remark are
            // cleared as well; any other value keeps them. PId and ParTitle are pointed back at
            // the root, so a save made without selecting a department adds a child of the root.
            Id = "0";
            DepTitle = "";
            if (isadd == 1)
            {
               
                Leader_Id = "0";
                Leader_Name = "";
                Remark = "";
            }
            //初始化
            PId = rootId;
            ParTitle = MyTitle;
        }

        private class DepartmentRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public Depart[] data { get; set; }
        }

        public int GetDepartment()
        {

            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/department/getList";
            int timeout = 30;

            Result req = null;
            try
            {
                req = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, null, timeout);
                if (req != null)
                {
                    if (FunctionHelp.CheckOnLine(req.code))
                    {
                        // req.data is re-serialized and parsed directly as a Depart array, so this
                        // endpoint's data is read as a bare array rather than a paged wrapper.
                        string body = Newtonsoft.Json.JsonConvert.SerializeObject(req.data);
                        DeptS = Newtonsoft.Json.JsonConvert.DeserializeObject <Depart[]>(body);
                        // The first department whose leader_id equals the current user's id
                        // becomes the root. For example, a user leading department "7" titled
                        // "Sales" gets RootId "7" and MyTitle "Sales". With no match, RootId stays
                        // "0" and the title stays the company name.
                        Depart dep = DeptS.FindFirst(item => item.leader_id == LoginInfo.CurrentUser.id);
                        if (dep != null)
                        {
                            MyTitle = dep.title;
                            RootId = dep.id;
                        }
                        
                    }
                }
                else
                {
                    req = Result.Error("获取部门列表失败！");
                }
            }
            catch (Exception ex)
            {
                req = Result.Error("获取部门列表失败！" + ex.Message);
                // Every path returns 0; the outcome reaches callers through DeptS, MyTitle, RootId
                // and ErrMsg.
                return 0;
            }
            if (req.code == 0)
            {
                ErrMsg = req.msg;
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Walks from PId up through DeptS toward RootId and prepends each parent that is not the
        /// root, so it relies on DeptS from GetDepartment. Example with RootId "1", department 5
        /// under 3 and 3 under 1, and PId "5": result starts as "5", department 5's pid gives
        /// "3;5", department 3's pid is the root so nothing is added, and the loop ends at "1",
        /// returning "3;5". When PId equals RootId the result is "". An id missing from DeptS stops
        /// the walk and returns the chain gathered so far.
        /// </summary>
        public string GetPars()
        {
            //向上递归查找父部门
            string tmpPId = PId;
            string result = tmpPId;
            if (tmpPId == RootId)
            {
                result = "";
            }
            while (tmpPId != RootId)
            {
                var item = DeptS.FindFirst(item => item.id == tmpPId);
                if (item != null)
                {
                    //先判断是否在根节点下
                    if (item.pid != rootId)
                    {
                        result = item.pid + ";" + result;
                    }
                    tmpPId = item.pid;
                }
                else
                    break;
            }
            return result;
        }

        //所有操作员关系
        private class UserRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public UserInfo[] data { get; set; }
        }
        /// <summary>
        /// 获取操作员列表
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetAUserList()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/department/getOperaterList";
            int timeout = 30;
            string[] paramKeys = { "yy_id", "page", "size", "keyword" };
            // Asks for page 1 of size 1000 with an empty keyword. Only that single page of up to
            // 1000 operators is requested.
            string[] paramVals = { LoginInfo.CurrentUser.yy_id, "1", "1000", "" };

            string posBody = FunctionHelp.f_get_postbody(paramKeys, paramVals);

            UserRes jo;

            Result req = null;
            try
            {
                req = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, posBody, timeout);
                if (req != null && FunctionHelp.CheckOnLine(req.code))
                {
                    // The response is parsed as UserRes and only its data array is kept; total and
                    // last_page are not read.
                    jo = JsonConvert.DeserializeObject<UserRes> (JsonConvert.SerializeObject(req.data));
                    AUsers = jo.data;
                }
            }
            catch (Exception ex)
            {
                req = Result.Error("获取列表失败！" + ex.Message);
            }
            if (req.code == 0)
            {
                ErrMsg = req.msg;
                return "";
            }
            return "";
        }
    }
}
