/*
 * Backs a WPF list-and-edit window for one kind of user account, picked by the integer given to
 * the constructor and sent as "type" on list and save requests. Every request goes through
 * HttpValid with the current login's post token. The constructor fills the combo lists and
 * category or dictionary data, starts loading parameter lists through a helper, and wires two
 * Prism commands. OnCmd routes each button click by the sender control's Name to search, edit,
 * password reset, delete, save or image upload, then calls back into the owning UserCL window to
 * refresh its grid. Shared fields carry the selected row from the edit step into the later save,
 * reset, status and image calls.
 */
using ImTools;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// 诊所 设计师 加工厂
    /// </summary>
    class UserCLViewModel : BindableBase
    {
        private string errMsg;
        /// <summary>
        /// Owning window. OnEscape closes it, and OnCmd and UpFile cast it to UserCL, so it must be
        /// set to a UserCL before any command runs.
        /// </summary>
        public Window myPage;
        /// <summary>
        /// Search text put into the list URL by GetUsers. Only the search button sets it, from the
        /// command parameter; a null value is appended as an empty string.
        /// </summary>
        public string keywords { get; set; }
        /// <summary>
        /// Id of the record being edited. "0" marks a new record, so SetUser posts to the add
        /// endpoint and UpFile skips the immediate SaveImg call. SaveImg, SetStatus, SetUser,
        /// InitPwd and DelUser all send it as "id".
        /// </summary>
        private string proid;

        /// <summary>
        /// Position of the selected entry in Clinics. The constructor and GetClinic set it to -1
        /// when there is no selection.
        /// </summary>
        private int clinic_idx;
        private string clinicName;
        private string clinicId;
        /// <summary>
        /// Options loaded by GetClinic for either the bind_id or the yy_id field, depending on
        /// Mypro.user_type.
        /// </summary>
        private AuditInfo[] clinics;

        private UserInfo mypro;

        private int ywy_idx;
        private string ywyName;
        private string ywyId;
        public string ErrMsg { get => errMsg; set => SetProperty(ref errMsg, value); }
        public string MyTitle { get => myTitle; set => SetProperty(ref myTitle, value); }
        public string IsEdit { get => isEdit; set => SetProperty(ref isEdit, value); }
        public string ProId { get => proid; set => SetProperty(ref proid, value); }

        public int ClinicIdx { get => clinic_idx; set => SetProperty(ref clinic_idx, value); }
        public string ClinicName { get => clinicName; set => SetProperty(ref clinicName, value); }
        public string ClinicId { get => clinicId; set => SetProperty(ref clinicId, value); }
        public AuditInfo[] Clinics { get => clinics; set => SetProperty(ref clinics, value); }

        public UserInfo Mypro { get => mypro; set => SetProperty(ref mypro, value); }

        public int YwyIdx { get => ywy_idx; set => SetProperty(ref ywy_idx, value); }
        public string YwyName { get => ywyName; set => SetProperty(ref ywyName, value); }
        public string YwyId { get => ywyId; set => SetProperty(ref ywyId, value); }
        #region 页面元素

        private string statusDis;
        public string StatusDis { get => statusDis; set => SetProperty(ref statusDis, value); }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }




        private UserInfo[] users;
        public UserInfo[] Users { get => users; set => SetProperty(ref users, value); }

        public CateGory[] MyCat0 { get; set; }
        private int myType;
        public int MyType { get => myType; set => SetProperty(ref myType, value); }


        public ObservableCollection<ComboList> YesNo { get; set; }
        public ObservableCollection<ComboList> UType { get; set; }
        public ObservableCollection<ComboList> LevelDis { get; set; }
        public ObservableCollection<ComboList> IsReset { get; set; }
        public ParamGZ myParams;
        public ParamGZ MyParams { get => myParams; set => SetProperty(ref myParams, value); }
        /// <summary>
        /// Resets the edit form to a new record. It creates Mypro only when it is null. On an
        /// existing object it overwrites just the listed fields with "" or "0", so fields such as
        /// name or mobile keep their last values.
        /// </summary>
        public void InitMypro()
        {
            if (Mypro == null) Mypro = new UserInfo();
            ProId = ("0");
            Mypro.excel = ("");
            Mypro.headimgurl = ("");
            Mypro.is_reset = ("0");
            Mypro.is_tryout = ("0");
            Mypro.param_guan = ("0");
            Mypro.param_zz = ("0");
            Mypro.user_type = ("0");
        }
        private Dictionary<string, object> items;
        public Dictionary<string, object> Items { get => items; set => SetProperty(ref items, value); }
        private Dictionary<string, object> items2;
        public Dictionary<string, object> Items2 { get => items2; set => SetProperty(ref items2, value); }
        #endregion
        private string myTitle = "";
        private string isEdit = "0";
        /// <summary>
        /// Order matters: MyType is set before initCombo, which reads it to choose between
        /// dictionary data and categories. InitMypro runs first so Mypro exists before any binding
        /// reads it. Types 0, 1, 2 and 4 get a search hint; any other type leaves MyTitle as "".
        /// </summary>
        public UserCLViewModel(int type)
        {
            MyType = type;
            PageSize = 12;
            PageCur = 1;
            ClinicIdx = -1;
            ClinicId = ("0");
            InitMypro();
            initCombo();
            switch (type)
            {
                case 0:
                    MyTitle = "请输入诊所名称";
                    break;
                case 1:
                    MyTitle = "请输入设计师姓名";
                    break;
                case 2:
                    MyTitle = "请输入加工厂名称";
                    break;
                case 4:
                    MyTitle = "请输入运营公司名称";
                    break;
            }
            // Starts the parameter fetch through the helper instead of awaiting it here, so
            // MyParams may still be null while the window first binds.
            FunctionHelp.InvokeAsyncMethod(this.GetParams);
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }
        /// <summary>
        /// 获取商品分类
        /// </summary>
        private void GetCategory()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/goods/getCateList";
            int timeOut = 30;
            string[] pNames = new string[] { "pid" };
            string[] pValues = new string[] { "0" };
            string postBody = FunctionHelp.f_get_postbody(pNames, pValues);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    // The response data is turned back into JSON and then deserialized, so it
                    // becomes a typed CateGory array whatever object shape HttpPost produced.
                    var temp = JsonConvert.SerializeObject(res.data);
                    MyCat0 = JsonConvert.DeserializeObject<CateGory[]>(temp);
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取类型失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                return;
            }
        }
        /// <summary>
        /// 下拉值
        /// </summary>
        private void initCombo()
        {
            this.YesNo = new ObservableCollection<ComboList>
             {
             new ComboList {value="0",label="否"},
          new ComboList {value="1",label="是"},
           };
            this.UType = new ObservableCollection<ComboList>
             {
             new ComboList {value="4",label="业务员"},
             new ComboList {value="0",label="运营公司"},
            new ComboList {value="1",label="市场总监"},
            new ComboList {value="2",label="大区经理"},
            new ComboList {value="3",label="区域经理"}
             };
            this.LevelDis = new ObservableCollection<ComboList>
             {
             new ComboList {value="0",label="测试设计师"},
          new ComboList {value="1",label="普通设计师"},
          new ComboList {value="2",label="铜牌设计师"},
          new ComboList {value="3",label="银牌设计师"},
          new ComboList {value="4",label="黄金设计师"},
          new ComboList {value="5",label="白金设计师"},
          new ComboList {value="6",label="钻石设计师"}
           };
            this.IsReset = new ObservableCollection<ComboList>
             {
             new ComboList {value="0",label="接单"},
          new ComboList {value="1",label="休息"},
          new ComboList {value="2",label="强制休息"},
           };

            if (MyType == 0)
            {
                DictData[] dics = Common.GetDictData("ks_set");
                Items2 = new Dictionary<string, object>();
                foreach (DictData dic in dics)
                {
                    Items2.Add(dic.value, dic.label);
                }
            }
            else
            {
                // A synchronous network call made from inside the constructor. Items stays empty
                // when the call fails.
                GetCategory();
                Items = new Dictionary<string, object>();
                if (MyCat0 != null)
                {
                    foreach (CateGory cat in MyCat0)
                    {
                        Items.Add(cat.id, cat.title);
                    }
                }
            }
        }

        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }
        #region 分页
        public int PageSize { get; set; }
        public int PageCur { get; set; }


        #endregion
        /// <summary>
        /// The handler shared by every button. It reads the sender's Name through reflection, so
        /// any control with a Name property can drive it. A null parameter is treated as a search
        /// that keeps the current keywords.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter ep = (ExCommandParameter)cmdParams;
            string controlName = string.Empty;
            if (ep == null)
            {
                controlName = "btnSearch";//默认

            }
            else
            {
                foreach (PropertyInfo p in ep.Sender.GetType().GetProperties())
                {
                    if (p.Name == "Name")
                    {
                        controlName = p.GetValue(ep.Sender).ToString();
                        break;
                    }
                }
            }
            switch (controlName)
            {
                //查询
                case "btnSearch":
                    {
                        // Search always restarts from page 1 before the grid is refreshed.
                        this.PageCur = 1;
                        if (ep != null)
                        {
                            keywords = ep.Parameter.ToString();
                        }
                        ((UserCL)myPage).DgRefresh(1);
                        break;
                    }
                case "btnUpdate":
                    {
                        // The clicked row's DataContext is taken as the UserInfo to edit. Mypro
                        // must be set before GetClinic, which reads Mypro.user_type to pick the
                        // list type.
                        dynamic Data = ((Button)(ep.Sender as Button)).DataContext;
                        //获取数据
                        Mypro = (UserInfo)Data;
                        ((UserCL)myPage).initSels();
                        ProId = (Mypro.id);
                        // Writes the backing field directly. GetClinic then reads it through
                        // ClinicId, keeps it across the Clinics reload, and uses it to find the
                        // matching index. Example: user_type "4" with yy_id "7" makes GetClinic
                        // look for id "7" in the type-4 list.
                        clinicId = (Mypro.user_type == "4")? Mypro.yy_id : Mypro.bind_id;
                        // The label shows the action the button will take: status "1" gives the
                        // disable text, and any other status gives the enable text.
                        StatusDis = (Mypro.status == "1") ? "禁 用" : "启 用";
                        
                        GetClinic("");
                        IsEdit = "1";
                        break;
                    }
                case "btnPwd":
                    {
                        bool? isOk = FunctionHelp.showConfirmRed("确定将密码重置为 111111 吗？", null, ep.Sender);
                        // Only an explicit false cancels. A null result from the dialog still goes
                        // on to reset the password of the record in proid.
                        if (isOk == false) return;
                        InitPwd();
                        break;
                    }
                case "btnDel":
                    {
                        // Loads the row into Mypro and proid before asking, so the delete request
                        // sends this row's id.
                        dynamic Data = ((Button)(ep.Sender as Button)).DataContext;
                        //获取数据
                        Mypro = (UserInfo)Data;

                        ProId = (Mypro.id);
                        bool? isOk = FunctionHelp.showConfirmRed("确定删除吗？", null, ep.Sender);
                        if (isOk == false) return;

                        DelUser();
                        ((UserCL)myPage).DgRefresh(1);
                        break;
                    }
                case "btnSave":
                    {
                        // preventSec is called with false before the save and with true on both
                        // the failure and success paths, so the two calls always come in pairs.
                        FunctionHelp.preventSec(ep.Sender, false);
                        if (SetUser() == false)
                        {
                            FunctionHelp.preventSec(ep.Sender, true);
                            return;
                        }
                        FunctionHelp.preventSec(ep.Sender, true);
                        //刷新
                        ((UserCL)myPage).DgRefresh(0);
                        IsEdit = "0";
                        break;
                    }
                case "btnUpImg":
                    {
                        UpFile();
                        break;
                    }


            }
        }
        /// <summary>
        /// 上传图片 psd文件
        /// </summary>
        public void UpFile()
        {
            string filePath = string.Empty;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }
            filePath = openFileDialog.FileName;
            string strServepath = "";
            string url = "/api/common/upload";
            int timeOut = 30;
            strServepath = "user/" + DateTime.Now.ToString("yyyy-MM-dd");
            string ext = System.IO.Path.GetExtension(filePath).ToLower();
            // Guid.ToString() gives 36 characters with hyphens; removing them leaves 32 hex
            // characters.
            string pNames = "?serverPath=" + strServepath + "&name=" + Guid.NewGuid().ToString().Replace("-", "") + ext;
            try
            {
                HttpValid.InitUpload();
                var strReturn = HttpValid.HttpUpload(url + pNames,
                    filePath, "filename", timeOut);
                if (strReturn != "")
                {
                    // Parses the raw response as a Result, then turns its data back into JSON to
                    // read it as the File model that holds filepath.
                    File tmp = JsonConvert.DeserializeObject<File>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<Result>(strReturn).data));
                    this.Mypro.headimgurl = tmp.filepath;
                    ((UserCL)myPage).SetIMg(tmp.filepath);
                    // An existing record gets the new image saved at once. A new record ("0") only
                    // keeps it in Mypro.headimgurl, which SetUser later sends.
                    if (ProId != "0")
                        SaveImg(tmp.filepath);
                }
            }
            catch (Exception ex)
            {
                // An upload failure is caught here, and nothing is shown to the user.
                Result res = Result.Error("上传失败！" + ex.Message);
            }
            return;
        }

        /// <summary>
        /// Posts just the id and headimgurl to the edit endpoint, so only the image field of the
        /// existing record is changed.
        /// </summary>
        public void SaveImg(string _url)
        {

            HttpValid.Init();
            string url = "/admin/user/edit";
            int timeOut = 30;
            string[] pNames = new string[] { "id", "headimgurl" };
            string[] pValues = new string[] { proid, _url };
            string postBody = FunctionHelp.f_get_postbody(pNames, pValues);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    res.msg = "保存成功！";
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("保存失败！" + ex.Message);
            }
            return;
        }
        /// <summary>
        /// Flips the record between status "1" and "0": "1" becomes "0", and any other value,
        /// including null, becomes "1". Mypro.status and the button label change only after the
        /// request succeeds, so a failure leaves the form showing the old state.
        /// </summary>
        public bool SetStatus()
        {
            string status = Mypro.status == "1" ? "0" : "1";
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/disable";
            string[] pNames = new string[] { "id", "status" };
            string[] pValues = new string[] { proid, status };
            string postBody = FunctionHelp.f_get_postbody(pNames, pValues);
            int timeOut = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
            }
            catch (Exception ex)
            {
                res = Result.Error("提交失败！" + ex.Message);
            }
            // A result code of 0 counts as failure: its message goes into ErrMsg and a message
            // box, and the method returns false.
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return false;
            }
            FunctionHelp.ShowMsgBox("提交成功!", 2);
            Mypro.status= status;
            StatusDis = Mypro.status == "1" ? "禁 用" : "启 用";
            return true;
        }
        /// <summary>
        /// 添加修改诊所设计师
        /// </summary>
        /// <returns></returns>
        public bool SetUser()
        {
            if (keywords == null) keywords = "";
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/edit";
            if (proid == "0") url = "/admin/user/add";
            // pNames and pValues are matched by position, and each holds 24 entries. A new field
            // needs an entry at the same index in both arrays.
            string[] pNames = new string[] { "id", "username", "name", "nick_name", "mobile", "type",
                "company", "is_tryout", "excel", "level", "address", "is_reset" ,"desc", "sort",
                "is_show" , "plat_marks", "audit_desc", "headimgurl", "param_zz", "param_guan","bind_id","yy_id","user_type","scan_platform"
            };
            string[] pValues = new string[] { proid, Mypro.username,Mypro.name, Mypro.nick_name, Mypro.mobile, MyType.ToString(),
            Mypro.company,Mypro.is_tryout,Mypro.excel,Mypro.level,Mypro.address,Mypro.is_reset,Mypro.desc,Mypro.sort
            ,Mypro.is_show,Mypro.plat_marks,Mypro.audit_desc,Mypro.headimgurl,Mypro.param_zz,Mypro.param_guan,(Mypro.user_type == "4") ? "0": clinicId,(Mypro.user_type == "4") ? clinicId : "0",Mypro.user_type,Mypro.scan_platform};
            string postBody = FunctionHelp.f_get_postbody(pNames, pValues);
            int timeOut = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
            }
            catch (Exception ex)
            {

                res = Result.Error("提交失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return false;
            }
            FunctionHelp.ShowMsgBox("提交成功!", 2);
            return true;
        }

        /// <summary>
        /// Posts a fixed password for the record in proid. The value must match the text of the
        /// confirmation prompt in OnCmd. It returns false and shows the server message when the
        /// code is 0.
        /// </summary>
        public bool InitPwd()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/reset_psd";
            string[] pNames = new string[] { "id", "password"};
            string[] pValues = new string[] { proid, "111111" };
            string postBody = FunctionHelp.f_get_postbody(pNames, pValues);
            int timeOut = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
            }
            catch (Exception ex)
            {
                res = Result.Error("重置失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return false;
            }
            FunctionHelp.ShowMsgBox("重置成功!", 2);
            return true;
        }
        /// <summary>
        /// Deletes the record whose id is in proid. The caller refreshes the grid afterwards
        /// whether or not this returns true.
        /// </summary>
        public bool DelUser()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/del";
            string[] pNames = new string[] { "id" };
            string[] pValues = new string[] { proid };
            string postBody = FunctionHelp.f_get_postbody(pNames, pValues);
            int timeOut = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
            }
            catch (Exception ex)
            {
                res = Result.Error("删除失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return false;
            }
            FunctionHelp.ShowMsgBox("删除成功!", 2);
            return true;
        }

        /// <summary>
        /// 获取诊所设计师
        /// </summary>
        /// <param name="pageCur">页码</param>
        /// <returns></returns>
        public int GetUsers(int pageCur = 0)
        {
            if (pageCur != 0)
                PageCur = pageCur;
            if (PageCur == 0) PageCur = 1;

            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/index?size=" + PageSize + "&page=" + PageCur + "&type=" + MyType + "&keywords=" + keywords;
            int timeOut = 30;
            int tCount = 0;
            Result res = null;
            try
            {
                res = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeOut);
                // Users is cleared before the response is checked, so a failed load leaves an
                // empty grid instead of the previous page.
                Users = new UserInfo[] { };
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var strData = JsonConvert.SerializeObject(res.data);
                    // The paged payload is read as a PageList for its total, and its data is
                    // reserialized to get the UserInfo rows.
                    PageList pl = JsonConvert.DeserializeObject<PageList>(strData);
                    tCount = pl.total;
                    strData = JsonConvert.SerializeObject(pl.data);
                    Users = JsonConvert.DeserializeObject<UserInfo[]>(strData);
                }

            }
            catch (Exception ex)
            {
                res = Result.Error("获取列表失败！" + ex.Message);
                return 0;
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                return 0;
            }
            return tCount;
        }

        /// <summary>
        /// 投诉 理赔 弹窗 后台基础数据
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetParams()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/article/getParam";
            int timeOut = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, null, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var temp = JsonConvert.SerializeObject(res.data);
                    MyParams = JsonConvert.DeserializeObject<ParamGZ>(temp);
                    if (MyParams.guan != null)
                        MyParams.guan = new ComboList[] { new ComboList() { value = "0", label = "" } }.Append(MyParams.guan);
                    if (MyParams.zz != null)
                        MyParams.zz = new ComboList[] { new ComboList() { value = "0", label = "" } }.Append(MyParams.zz);
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取参数失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
            }
            return "";
        }
        /// <summary>
        /// 获取诊所 运营公司
        /// </summary>
        /// <param name="_keywords"></param>
        public void GetClinic(string _keywords)
        {
            if (_keywords == null) _keywords = "";
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/get_user_list";
            string[] pNames = new string[] { "type", "keywords", "user_type" };
            string[] pValues = new string[] { (Mypro.user_type == "4")?"4":"2",_keywords, "0" };
            string postBody = FunctionHelp.f_get_postbody(pNames, pValues);
            int timeOut = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        var temp = JsonConvert.SerializeObject(res.data);
                        // Setting Clinics can make a bound selector reset ClinicId, so the id is
                        // saved before and restored after to keep the record's current link.
                        string _clinicId = ClinicId;
                        Clinics = JsonConvert.DeserializeObject<AuditInfo[]>(temp);
                        ClinicId = _clinicId;
                    }
                    if (Clinics != null)
                    {
                        if (Clinics.Length == 1)
                        {
                            ClinicIdx = 0;
                            ClinicId = Clinics[ClinicIdx].id;
                            ClinicName = Clinics[ClinicIdx].name;
                        }
                        else
                        {
                            // With zero or several options, the index moves only when an option's
                            // id equals ClinicId. Otherwise ClinicIdx keeps its earlier value.
                            AuditInfo _opts = Clinics.FindFirst(item => item.id == ClinicId);
                            if (_opts != null)
                            {
                                ClinicIdx = Clinics.IndexOf(_opts);
                            }
                        }
                    }
                    else
                    {
                        ClinicIdx = -1;
                    }


                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取运营公司失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
            }
        }

        /// <summary>
        /// 目录数据
        /// </summary>
        private class UserRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public UserInfo[] data { get; set; }
        }
    }
}
