/*
 * Backs a WPF page that pages through a server list of users, searches it by keyword, loads a row
 * into an edit form and deletes rows after a red confirmation prompt. The constructor fills fixed
 * option lists, fetches top-level categories and the first page of users with blocking calls, then
 * starts the parameter fetch through FunctionHelp.InvokeAsyncMethod. Each request clears ErrMsg
 * and calls HttpValid.Init. It then turns the untyped result.data back into JSON and parses it
 * into a typed model, and a result code of 0 puts the server message into ErrMsg. Button clicks
 * reach OnCmd, which picks an action by the sender's Name and calls back into the UserDL view held
 * in myPage.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using PelroLor.Utils;
using PelroLor.Models;
using PelroLor.Views;
using LiveCharts.Wpf;
using LiveCharts;

namespace PelroLor.ViewModels
{    
    /// <summary>
    /// Prism's BindableBase supplies SetProperty, which raises change notification only when the
    /// new value differs from the stored one.
    /// </summary>
    internal class UserDLViewModel : BindableBase
    {
        private string errMsg;
        /// <summary>
        /// Must be set by the owner before any command runs. OnEscape closes it, and OnCmd casts it
        /// to UserDL, so it has to be that view type when search, edit or delete are clicked.
        /// </summary>
        public Window myPage;
        public string keywords { get; set; }
        private string proid;
        private int  clinic_idx;
        private string clinicName;
        private string clinicId;
        private AuditInfo[] clinics;
        private UserInfo mypro;
        private int ywy_idx;
        private string ywyName;
        private string ywyId;
        private string statusDis;
        private AuditInfo[] ywys;
        private UserInfo[] users;
        public ParamGZ myParams;

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        private string myTitle = "";
        public string MyTitle
        {
            get { return myTitle; }
            set { SetProperty(ref myTitle, value); }
        }

        /// <summary>
        /// String flag that starts at "0" and is switched to "1" by OnCmd when a row is loaded for
        /// editing.
        /// </summary>
        private string isEdit = "0";
        public string IsEdit
        {
            get { return isEdit; }
            set { SetProperty(ref isEdit, value); }
        }
        public string ProId
        {
            get { return proid; }
            set { SetProperty(ref proid, value); }
        }
        public int ClinicIdx
        {
            get { return clinic_idx; }
            set { SetProperty(ref clinic_idx, value); }
        }
        public string ClinicName
        {
            get { return clinicName; }
            set { SetProperty(ref clinicName, value); }
        }
        public string ClinicId
        {
            get { return clinicId; }
            set { SetProperty(ref clinicId, value); }
        }
        public AuditInfo[] Clinics
        {
            get { return clinics; }
            set { SetProperty(ref clinics, value); }
        }
        /// <summary>
        /// 编辑用的模型
        /// </summary>
        public UserInfo Mypro
        {
            get { return mypro; }
            set { SetProperty(ref mypro, value); }
        }
        public int YwyIdx
        {
            get { return ywy_idx; }
            set { SetProperty(ref ywy_idx, value); }
        }
        public string YwyName
        {
            get { return ywyName; }
            set { SetProperty(ref ywyName, value); }
        }
        public string YwyId
        {
            get { return ywyId; }
            set { SetProperty(ref ywyId, value); }
        }
        public string StatusDis
        {
            get { return statusDis; }
            set { SetProperty(ref statusDis, value); }
        }
        public AuditInfo[] Ywys
        {
            get { return ywys; }
            set { SetProperty(ref ywys, value); }
        }
        public UserInfo[] Users
        {
            get { return users; }
            set { SetProperty(ref users, value); }
        }
        /// <summary>
        /// 各类参数
        /// </summary>
        public ParamGZ MyParams
        {
            get { return myParams; }
            set { SetProperty(ref myParams, value); }
        }
        /// <summary>
        /// Creates the edit model only when it is absent, so an existing instance keeps every field
        /// not reset here. The param_guan and param_zz defaults of "0" match the blank entry that
        /// GetParams prepends to the guan and zz lists.
        /// </summary>
        public void InitMypro()
        {
            if (Mypro == null)
            {
                Mypro = new UserInfo();
            }
            ProId = "0";
            Mypro.excel = "";
            Mypro.headimgurl = "";
            Mypro.is_reset = "0";
            Mypro.is_tryout = "0";
            Mypro.param_guan = "0";
            Mypro.param_zz = "0";
        }

        /// <summary>
        /// Categories (inside initCombo) and the first user page are fetched synchronously, so
        /// construction waits for both responses. Only GetParams goes through the async helper.
        /// </summary>
        public UserDLViewModel()
        {
            PageSize = 12;
            PageCur = 1;
            ClinicIdx = -1;
            ClinicId = "0";
            MyTitle = "请输入关键字";
            InitMypro();
            initCombo();
            // Passing 0 keeps the PageCur of 1 set above. The first request therefore asks for
            // page 1 with 12 rows and an empty keyword.
            GetUsers(0);
            FunctionHelp.InvokeAsyncMethod<string>(this.GetParams);
            this.MyCmd = new DelegateCommand<object>(OnCmd);
            this.MyEscape = new DelegateCommand<object>(OnEscape);
        }
        /// <summary>
        /// 获取各类参数
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetParams()
        {
            // Clears the previous error so a stale message does not outlive a successful call.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/article/getParam";
            int timeOut = 30;
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, null, timeOut);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    // result.data arrives untyped, so it is serialized back to JSON and parsed as
                    // ParamGZ.
                    string strInfo = JsonConvert.SerializeObject(result.data);
                    MyParams = JsonConvert.DeserializeObject<ParamGZ>(strInfo);
                    if (MyParams.guan != null)
                    {
                        // Puts an entry with value "0" and an empty label in front. For example,
                        // [A, B] becomes [blank, A, B], so the "0" that InitMypro writes has a
                        // matching entry. The zz list below gets the same treatment.
                        MyParams.guan = ImTools.ArrayTools.Append(new ComboList[] { new ComboList { value = "0", label ="" } }, MyParams.guan);
                    }
                    if (MyParams.zz != null)
                    {
                        MyParams.zz = ImTools.ArrayTools.Append(new ComboList[] { new ComboList { value = "0", label = "" } }, MyParams.zz);
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取参数失败！" + ex.Message);
            }
            // Only a code of 0 is treated as failure here. The method returns an empty string in
            // every case, so callers learn nothing from the return value.
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
            }
            return "";
        }
        /// <summary>
        /// 获取一级分类
        /// </summary>
        private void GetCategory()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/goods/getCateList";
            int timeOut = 30;
            // A pid of "0" is the only filter sent with the category request.
            string postbody = FunctionHelp.f_get_postbody(new string[] { "pid" },new string[] { "0" });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postbody, timeOut);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    string strInfo = JsonConvert.SerializeObject(result.data);
                    // MyCat0 stays null when the call fails or the online check rejects the code,
                    // and initCombo checks for that before building Items.
                    MyCat0 = JsonConvert.DeserializeObject<CateGory[]>(strInfo);
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取类型失败！" + ex.Message);
            }
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                return;
            }
        }

        public CateGory[] MyCat0 { get; set; }
        public ObservableCollection<ComboList> YesNo { set; get; }
        public ObservableCollection<ComboList> LevelDis { set; get; }

        public ObservableCollection<ComboList> IsReset { set; get; }
        public ObservableCollection<ComboList> TypeS { set; get; }
        /// <summary>
        /// Fills the fixed value/label option lists, then fetches categories and turns them into
        /// Items. It runs once, from the constructor, before the first user page is loaded.
        /// </summary>
        private void initCombo()
        {
            YesNo = new ObservableCollection<ComboList>()
            {
                new ComboList { value="0",label="否" },
                new ComboList { value="1",label="是" },                
            };

            LevelDis = new ObservableCollection<ComboList>()
            {
                new ComboList { value="0",label="测试设计师" },
                new ComboList { value="1",label="普通设计师" },                
                new ComboList { value="2",label="铜牌设计师" },
                new ComboList { value="3",label="银牌设计师" },
                new ComboList { value="4",label="黄金设计师" },
                new ComboList { value="5",label="白金设计师" },
                new ComboList { value="6",label="钻石设计师" },
            };            

            IsReset = new ObservableCollection<ComboList>()
            {
                new ComboList { value="0",label="接单" },
                new ComboList { value="1",label="休息" },
                new ComboList { value="2",label="强制休息" },
            };


            // The values are not consecutive: "3" has no entry, so there are four options and "4"
            // follows "2".
            TypeS = new ObservableCollection<ComboList>()
            {
                new ComboList { value="0",label="诊所" },
                new ComboList { value="1",label="设计师" },
                new ComboList { value="2",label="加工厂" },
                new ComboList { value="4",label="运营人员" },                
            };

            GetCategory();

            // Items is created before the null check, so it becomes an empty dictionary rather
            // than null when categories could not be loaded.
            Items = new Dictionary<string, object>();
            if (this.MyCat0 == null) return;
            foreach (CateGory category in this.MyCat0)
            {
                // Each entry maps a category id to its title. Dictionary.Add throws
                // ArgumentException if the same id appears twice in MyCat0.
                this.Items.Add(category.id, category.title);
            }
        }

        public Dictionary<string, object>
            Items
        {
            get => this.items;
            set => this.SetProperty<Dictionary<string, object>>(ref this.items, value, "Items");
        }

        private Dictionary<string, object> items;
        private void OnEscape(object cmdParams)
        {
            this.myPage.Close();
        }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }
        public int PageSize { get; set; }
        public int PageCur { get; set; }
        /// <summary>
        /// The parameter must be an ExCommandParameter. The action is chosen by reading the
        /// sender's Name property through reflection, and a sender without one leaves name empty,
        /// so no branch runs.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter excmdParams = (ExCommandParameter)cmdParams;
            string name = string.Empty;
            foreach (var prop in excmdParams.Sender.GetType().GetProperties())
            {
                if (prop.Name == "Name")
                {
                    name = prop.GetValue(excmdParams.Sender).ToString();
                    break;
                }
            }
            if (name == "btnSearch")//刷新
            {
                // A new search always restarts at page 1. The keyword stored here is what GetUsers
                // later appends to its query string.
                PageCur = 1;
                keywords = excmdParams.Parameter.ToString();
                ((UserDL)myPage).DgRefresh(1);
                return;
            }
            if (name == "btnUpdate")//编辑            
            {
                // The clicked button's DataContext is cast to the row's UserInfo. The edit model
                // becomes that same object, not a copy.
                object obj = ((Control)(excmdParams.Sender as Button)).DataContext;
                Mypro = (UserInfo)obj;
                ProId = Mypro.id;
                StatusDis = Mypro.status == "1" ? "禁 用" : "启 用";
                ((UserDL)myPage).initSels();
                // Switches the page into edit mode after initSels has run for the loaded row.
                IsEdit = "1";
                return;
            }
            if (name == "btnDel")//删除
            {
                object obj = ((Control)(excmdParams.Sender as Button)).DataContext;
                Mypro = (UserInfo)obj;
                // ProId has to be set here because DelUser reads the backing field proid for the
                // id it sends.
                ProId = Mypro.id;
                bool? bDel = FunctionHelp.showConfirmRed("确定彻底删除吗？", null, excmdParams.Sender);
                if (bDel == false) return;
                // The grid is reloaded from page 1 whether or not the delete succeeded; DelUser
                // shows its own message box in both cases.
                DelUser();
                ((UserDL)myPage).DgRefresh(1);
            }
        }
        /// <summary>
        /// 删除用户
        /// </summary>
        /// <returns></returns>
        public bool DelUser()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/comfirm_del";
            // Sends the selected user's id as the single "id" form value.
            string postbody = FunctionHelp.f_get_postbody(new string[] { "id" }, new string[] { proid });
            int timeOut = 30;
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postbody, timeOut);                
            }
            catch (Exception ex)
            {
                result = Result.Error("删除失败！" + ex.Message);
            }
            // Only a code of 0 counts as failure; any other code is reported to the user as a
            // successful delete.
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                FunctionHelp.ShowMsgBox(this.ErrMsg,2);
                return false;
            }
            else
            {
                FunctionHelp.ShowMsgBox("删除成功!", 2);
                return true;
            }
        }

        private class UserRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public UserInfo[] data { get; set; }
        }
        /// <summary>
        /// 获取所有用户列表
        /// </summary>
        /// <param name="pageCur"></param>
        /// <returns></returns>
        public int GetUsers(int pageCur)
        {
            // A pageCur of 0 means keep the current page, and a PageCur of 0 falls back to 1. For
            // example, GetUsers(3) requests page 3, and a later GetUsers(0) requests page 3 again.
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0)
            {
                PageCur = 1;
            }
            ErrMsg = "";
            HttpValid.Init();
            // With PageSize 12, page 2 and keyword "abc", the query ends
            // size=12&page=2&keywords=abc. A null keyword adds nothing after "keywords=".
            string url = "/admin/user/get_del_list?size=" + PageSize.ToString() + "&page=" + PageCur.ToString() + "&keywords=" + keywords;
            int timeOut = 30;
            int rows = 0;
            Result result = null;
            try
            {
                result = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeOut);
                // Cleared only after the request returns. A response that fails the online check
                // leaves an empty list, while an exception keeps the previous Users.
                Users = new UserInfo[] { };
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {                    
                    string strUserInfo = JsonConvert.SerializeObject(result.data);
                    PageList pageData = JsonConvert.DeserializeObject<PageList>(strUserInfo);
                    // The row count comes from the wrapper's total, not from the length of the
                    // page just parsed.
                    rows = pageData.total;
                    strUserInfo = JsonConvert.SerializeObject(pageData.data);
                    Users = JsonConvert.DeserializeObject<UserInfo[]>(strUserInfo);
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取列表失败！" + ex.Message);
                return 0;
            }
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                return 0;
            }
            // Returns the total row count across all pages. The result is 0 when the request
            // throws, the code is 0, or the online check rejects the response.
            return rows;
        }
    }
}
