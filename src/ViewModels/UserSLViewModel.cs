/*
 * Backs a WPF window that lists users in pages and lets them be searched, opened for editing or
 * deleted. The constructor sets paging defaults, resets the edit model, fills fixed combo lists,
 * loads categories and the first page of users, and starts a background fetch of parameter lists.
 * OnCmd routes button clicks by the sender's Name and calls back into the owning UserSL window,
 * held in myPage, to refresh its grid or selections. Each server call clears ErrMsg, calls
 * HttpValid.Init, sends the current user's token, and round-trips result.data through JSON into a
 * typed model. Each call copies result.msg into ErrMsg when the code is 0.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LiveCharts;
using Prism.Mvvm;
using LiveCharts.Wpf;

namespace PelroLor.ViewModels
{
    class UserSLViewModel : BindableBase
    {
        #region 变量
        private string errMsg;
        /// <summary>
        /// Must be set to the UserSL window before any command runs, because OnCmd casts it and
        /// OnEscape closes it, and the constructor never assigns it.
        /// </summary>
        public Window myPage;
        private string proid;
        private int clinic_idx;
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
        private Dictionary<string, object> items;
        /// <summary>
        /// Set only by the search button, so it is null until then, and GetUsers then appends an
        /// empty keywords value to the list URL.
        /// </summary>
        public string keywords { get; set; }
        /// <summary>
        /// 显示错误信息
        /// </summary>
        public string ErrMsg
        {
            get { return errMsg; }
            set => SetProperty(ref errMsg, value);
        }
        private string myTitle = "";
        /// <summary>
        /// 页面标题
        /// </summary>
        public string MyTitle
        {
            get { return myTitle; }
            set => SetProperty(ref myTitle, value);
        }
        /// <summary>
        /// Starts at "0" and becomes "1" when a row's update button is pressed; no code in this
        /// class sets it back.
        /// </summary>
        private string isEdit = "0";
        public string IsEdit
        {
            get { return isEdit; }
            set => SetProperty(ref isEdit, value);
        }
        public string ProId
        {
            get { return proid; }
            set => SetProperty(ref proid, value);
        }
        public int ClinicIdx
        {
            get { return clinic_idx; }
            set => SetProperty(ref clinic_idx, value);
        }
        public string ClinicName
        {
            get { return clinicName; }
            set => SetProperty(ref clinicName, value);
        }
        public string ClinicId
        {
            get { return clinicId; }
            set => SetProperty(ref clinicId, value);
        }
        public AuditInfo[] Clinics
        {
            get { return clinics; }
            set => SetProperty(ref clinics, value);
        }
        public UserInfo Mypro
        {
            get { return mypro; }
            set => SetProperty(ref mypro, value);
        }
        public int YwyIdx
        {
            get { return ywy_idx; }
            set => SetProperty(ref ywy_idx, value);
        }
        public string YwyName
        {
            get { return ywyName; }
            set => SetProperty(ref ywyName, value);
        }
        public string YwyId
        {
            get { return ywyId; }
            set => SetProperty(ref ywyId, value);
        }
        public string StatusDis
        {
            get { return statusDis; }
            set => SetProperty(ref statusDis, value);
        }
        public AuditInfo[] Ywys
        {
            get { return ywys; }
            set => SetProperty(ref ywys, value);
        }
        public UserInfo[] Users
        {
            get { return users; }
            set => SetProperty(ref users, value);
        }
        public ParamGZ MyParams
        {
            get { return myParams; }
            set => SetProperty(ref myParams, value);
        }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }
        public CateGory[] MyCat0 { get; set; }
        public ObservableCollection<ComboList> YesNo { get; set; }
        public ObservableCollection<ComboList> LevelDis { get; set; }
        public ObservableCollection<ComboList> IsReset { get; set; }
        public ObservableCollection<ComboList> TypeS { get; set; }
        public Dictionary<string, object> Items
        {
            get { return items; }
            set => SetProperty(ref items, value);
        }
        /// <summary>
        /// Reuses an existing Mypro instead of replacing it, so fields other than the six reset
        /// here keep their old values; the "0" defaults match the blank first entries GetParams
        /// adds to the guan and zz lists.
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
        #endregion
        public UserSLViewModel()
        {
            // PageSize and PageCur must be set before GetUsers, which builds its URL from them.
            PageSize = 12;
            PageCur = 1;
            ClinicIdx = -1;
            ClinicId = "0";
            MyTitle = "请输入关键字";
            InitMypro();
            initCombo();
            // Passing 0 leaves PageCur at 1, so the first page of 12 loads; the returned total is
            // discarded here.
            GetUsers(0);
            // GetParams is handed to FunctionHelp.InvokeAsyncMethod rather than awaited, so
            // MyParams stays null until it completes and bindings to it must cope with that.
            FunctionHelp.InvokeAsyncMethod<string>(GetParams);
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);

        }
        /// <summary>
        /// Posts with no body and deserializes the data into ParamGZ. It then prepends a value "0"
        /// entry with an empty label to guan and zz, so each combo offers a blank choice. For
        /// example, a guan list of 3 becomes 4, with the blank entry at index 0.
        /// </summary>
        public async Task<string> GetParams()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/article/getParam";
            var timeOut = 30;
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, null, timeOut);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    var res1 = JsonConvert.SerializeObject(result.data);
                    this.MyParams = JsonConvert.DeserializeObject<ParamGZ>(res1);
                    if (this.MyParams.guan != null)
                    {
                        this.MyParams.guan = new ComboList[] { new ComboList() { value = "0", label = "" } }.Append(this.MyParams.guan);
                    }
                    if (this.MyParams.zz != null)
                    {
                        this.MyParams.zz = new ComboList[] { new ComboList() { value = "0", label = "" } }.Append(this.MyParams.zz);
                    }
                }
            }
            catch (Exception ex) { result = Result.Error("获取参数失败！" + ex.Message); }
            // A code of 0 counts as failure, and its message is shown through ErrMsg; other codes
            // leave ErrMsg empty.
            if(result.code == 0)
            {
                this.ErrMsg = result.msg;
            }
            // The string result carries nothing; callers rely only on the MyParams and ErrMsg side
            // effects.
            return "";
        }
        /// <summary>
        /// Runs synchronously and asks only for top-level categories (pid "0"). If the online check
        /// fails, MyCat0 keeps its previous value, which is null on the first call.
        /// </summary>
        private void GetCategory()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/goods/getCateList";
            var timeOut = 30;
            // The two arrays are paired by position into a post body, one name to one value.
            string postbody = FunctionHelp.f_get_postbody(new string[] { "pid" }, new string[] { "0" });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postbody, timeOut);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    var res1 = JsonConvert.SerializeObject(result.data);
                    this.MyCat0 = JsonConvert.DeserializeObject<CateGory[]>(res1);
                }
            }
            catch (Exception ex) { result = Result.Error("获取类型失败！" + ex.Message); }
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                return;
            }
        }


        /// <summary>
        /// The value strings are what the model fields store; the labels are only for display.
        /// TypeS has no value "3".
        /// </summary>
        private void initCombo()
        {
            this.YesNo = new ObservableCollection<ComboList>() {
                new ComboList { value = "0", label = "否" },
                new ComboList { value = "1", label = "是" }
            };
            this.LevelDis = new ObservableCollection<ComboList>() {
                new ComboList { value = "0", label = "测试设计师" },
                new ComboList { value = "1", label = "普通设计师" },
                new ComboList { value = "2", label = "铜牌设计师" },
                new ComboList { value = "3", label = "银牌设计师" },
                new ComboList { value = "4", label = "黄金设计师" },
                new ComboList { value = "5", label = "白金设计师" },
                new ComboList { value = "6", label = "钻石设计师" },

            };
            this.IsReset = new ObservableCollection<ComboList>() { new ComboList { value = "0", label = "接单" }, new ComboList { value = "1", label = "休息" }, new ComboList { value = "2", label = "强制休息" } };

            this.TypeS = new ObservableCollection<ComboList>() { 
                new ComboList { value = "0", label = "诊所" } , 
                new ComboList { value = "1", label = "设计师" }, 
                new ComboList { value = "2", label = "加工厂" },
                new ComboList { value = "4", label = "运营人员" }
            };
            // Categories must load before Items is built from them. A null MyCat0 gives an empty
            // dictionary, and Dictionary.Add throws if two categories share an id.
            GetCategory();
            Items = new Dictionary<string, object>();
            foreach (CateGory p in MyCat0 ?? new CateGory[0])
            {
                this.Items.Add(p.id, p.title);
            }
        }

        private void OnEscape(object cmdParams)
        {
            this.myPage.Close();
        }

        #region 分页
        public int PageSize { get; set; }

        public int PageCur { get; set; }
        #endregion
        #region 方法 Method
        private void OnCmd(object cmdParams)
        {
            // cmdParams must be an ExCommandParameter, or the cast throws.
            var cmdPara = (ExCommandParameter)cmdParams;
            string senderName = string.Empty;
            // The sender is identified by reflecting for a public property named Name. If none is
            // found, senderName stays empty, no case matches, and the click is ignored.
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
                case "btnSearch":
                    // PageCur and keywords are set before the refresh, so the next list request
                    // built by GetUsers starts at page 1 with the new text.
                    this.PageCur = 1;
                    this.keywords = cmdPara.Parameter.ToString();
                    ((UserSL)this.myPage).DgRefresh(1);
                    break;
                case "btnUpdate":
                    // The clicked row's UserInfo comes from the button's DataContext, since the
                    // button sits inside a grid row.
                    var item = (UserInfo)((cmdPara.Sender as Button).DataContext);
                    this.Mypro = item;
                    this.ProId = this.Mypro.id;
                    // A status of "1" gets the first label and every other status the second, so
                    // the text reflects the row's current state.
                    this.StatusDis = this.Mypro.status == "1" ? "禁 用" : "启 用";
                    ((UserSL)this.myPage).initSels();
                    this.IsEdit = "1";
                    break;
                case "btnDel":
                    var item2 = (UserInfo)((cmdPara.Sender as Button).DataContext);
                    this.Mypro = item2;
                    // Mypro and ProId change before the confirmation, so they stay pointed at this
                    // row even if the user cancels.
                    this.ProId = this.Mypro.id;
                    if (FunctionHelp.showConfirmRed("确定彻底删除吗？", null, cmdPara.Sender) == false)
                    {
                        return;
                    }
                    // DelUser reads the proid field set just above. The grid is refreshed whether
                    // the delete succeeds or not.
                    DelUser();
                    ((UserSL)this.myPage).DgRefresh(1);
                    break;
            }
        }

        /// <summary>
        /// Posts the id held in proid. A code of 0 shows the server's message and returns false;
        /// any other code is reported as success and returns true.
        /// </summary>
        public bool DelUser()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/comfirm_del";
            var timeOut = 30;
            string postbody = FunctionHelp.f_get_postbody(new string[] { "id", }, new string[] { proid });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postbody, timeOut);
            }
            catch (Exception ex) { result = Result.Error("删除失败！" + ex.Message); }
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                FunctionHelp.ShowMsgBox(this.ErrMsg, 2);
                return false;
            }
            FunctionHelp.ShowMsgBox("删除成功!", 2);
            return true;
        }

        class UserRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public UserInfo[] data { get; set; }
        }
        /// <summary>
        /// A pageCur of 0 keeps the current page, and a current page of 0 is corrected to 1.
        /// </summary>
        public int GetUsers(int pageCur)
        {
            if (pageCur != 0)
            {
                this.PageCur = pageCur;
            }
            if (this.PageCur == 0)
            {
                this.PageCur = 1;
            }
            ErrMsg = "";
            HttpValid.Init();
            // With PageSize 12, PageCur 3 and keywords "abc", this yields
            // /admin/user/index?size=12&page=3&keywords=abc.
            string url = "/admin/user/index?size=" + this.PageSize + "&page=" + this.PageCur + "&keywords=" + this.keywords;
            var timeOut = 30;
            int list_count = 0;
            // Only used to return 0 from the catch block.
            int page_count = PageSize;
            Result result = null;
            try
            {
                result = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeOut);
                // Users is cleared before parsing, so a response that fails the online check
                // leaves an empty list rather than the previous page.
                this.Users = new UserInfo[] { };
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    var resdata = JsonConvert.SerializeObject(result.data);
                    // The page wrapper's total is the full match count, not the row count of this
                    // page, and becomes the return value.
                    var resarr = JsonConvert.DeserializeObject<PageList>(resdata);
                    list_count = resarr.total;
                    resdata = JsonConvert.SerializeObject(resarr.data);
                    this.Users = JsonConvert.DeserializeObject<UserInfo[]>(resdata);
                }
            }
            catch (Exception ex) { result = Result.Error("获取列表失败！" + ex.Message); page_count = 0; return page_count; }
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                return 0;
            }
            // Returns the total number of matching users, which the window can use to compute page
            // counts; it returns 0 on failure.
            return list_count; 
        }
        #endregion
    }
}
