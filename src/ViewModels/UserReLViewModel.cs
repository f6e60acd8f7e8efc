/*
 * Lists users of one type, fixed at construction, twelve per page with keyword search; the type
 * sets the search prompt and is sent as the type value of each list request. GetClinic posts to a
 * second endpoint and fills Clinics or Ywys depending on whether yy_id is "0". When exactly one
 * entry comes back, GetClinic selects it by writing its index, id and name. The search command
 * resets to page 1 and asks the UserReL window in myPage to reload, so myPage must be set before
 * commands fire.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using PelroLor.Utils;
using PelroLor.Models;
using PelroLor.Views;

namespace PelroLor.ViewModels
{    
    internal class UserReLViewModel : BindableBase
    {
        private string errMsg;
        public Window myPage;
        public string keywords { get; set; }
        private string proid;
        private int  clinic_idx;
        private string clinicName;
        private string clinicId;
        private AuditInfo[] clinics;
        private int ywy_idx;
        private string ywyName;
        private string ywyId;
        private AuditInfo[] ywys;
        private UserInfo[] users;
        /// <summary>
        /// Type code that GetUsers sends as the type query value; set only by the constructor.
        /// </summary>
        private int myType;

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
        public int MyType
        {
            get { return myType; }
            set { SetProperty(ref myType, value); }
        }

        /// <summary>
        /// Paging and selection defaults are set before GetUsers(0), which builds its URL from
        /// them.
        /// </summary>
        public UserReLViewModel(int type)
        {
            MyType = type;
            PageSize = 12;
            PageCur = 1;
            ClinicIdx = -1;
            ClinicId = "0";
            // A type with no case, such as 3, leaves MyTitle as the empty string it started with.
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
            // Loads the first page while keywords is still null, so the request ends with an empty
            // keywords=.
            GetUsers(0);
            this.MyCmd = new DelegateCommand<object>(OnCmd);
            this.MyEscape = new DelegateCommand<object>(OnEscape);
        }
        private void OnEscape(object cmdParams)
        {
            this.myPage.Close();
        }

        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }
        public int PageSize { get; set; }
        public int PageCur { get; set; }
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
            // Any other sender name does nothing.
            if (name == "btnSearch")//刷新
            {
                PageCur = 1;
                keywords = excmdParams.Parameter.ToString();
                ((UserReL)myPage).DgRefresh(1);
            }            
        }
        
        
        
        /// <summary>
        /// A zero argument keeps PageCur, and a PageCur of 0 becomes 1.
        /// </summary>
        public int GetUsers(int pageCur)
        {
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
            // For example, PageSize 12, page 1, type 1 and keywords "li" give
            // /admin/user/index?size=12&page=1&type=1&keywords=li.
            string url = "/admin/user/index?size=" + PageSize.ToString() + "&page=" + PageCur.ToString() + "&type=" +MyType.ToString()+ "&keywords=" + keywords;
            int timeOut = 30;
            int rows = 0;
            Result result = null;
            try
            {
                result = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeOut);
                // Users is cleared once the request returns, so a rejected code leaves an empty
                // grid rather than stale rows.
                Users = new UserInfo[] { };
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    string strUserInfo = JsonConvert.SerializeObject(result.data);
                    PageList pageData = JsonConvert.DeserializeObject<PageList>(strUserInfo);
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
            return rows;
        }
        public void GetClinic(string keywords,string yy_id)
        {
            // A null keyword is posted as an empty value.
            if (keywords == null) keywords = "";            
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/get_user_list";
            int timeOut = 30;
            // type is always posted as "4", whatever MyType holds.
            string postbody = FunctionHelp.f_get_postbody(new string[] { "type","yy_id", "keywords" }, new string[] { "4",yy_id, keywords });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postbody,timeOut);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string strInfo = JsonConvert.SerializeObject(result.data);
                        PageList pageData = JsonConvert.DeserializeObject<PageList>(strInfo);
                        strInfo = JsonConvert.SerializeObject(pageData.data);
                        // yy_id "0" fills Clinics; any other value fills Ywys.
                        if (yy_id == "0")
                        {
                            Clinics = JsonConvert.DeserializeObject<AuditInfo[]>(strInfo);
                        }
                        else
                        {
                            Ywys = JsonConvert.DeserializeObject<AuditInfo[]>(strInfo);
                        }
                    }                    
                    // This selection runs even when CheckOnLine rejects the code, so it works on
                    // whichever list is already loaded.
                    if (yy_id == "0")
                    {
                        if (Clinics != null && Clinics.Length == 1)
                        {
                            // ClinicIdx is set first because the next two lines index through the
                            // clinic_idx field that it writes; with a single clinic, index 0 and
                            // that clinic's id and name are copied.
                            this.ClinicIdx = 0;
                            this.ClinicId = Clinics[clinic_idx].id;
                            ClinicName = Clinics[clinic_idx].name;
                        }
                        else
                        {
                            // With zero or several clinics the index becomes -1, and ClinicId and
                            // ClinicName keep their earlier values.
                            ClinicIdx = -1;
                        }
                    }
                    else
                    {
                        // Same single-entry rule as for clinics, applied to Ywys and the ywy
                        // fields.
                        if (Ywys != null && Ywys.Length == 1)
                        {
                            this.YwyIdx = 0;
                            this.YwyId = Ywys[ywy_idx].id;
                            YwyName = Ywys[ywy_idx].name;
                        }
                        else
                        {
                            YwyIdx = -1;
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                result = Result.Error("获取诊所失败！" + ex.Message);
            }
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
            }
        }

        /// <summary>
        /// Paged payload shape: total rows, last page number and this page's users.
        /// </summary>
        private class UserRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public UserInfo[] data { get; set; }
        }

    }
}
