/*
 * Backs an order search window: it holds the filter values that the window binds to, loads the
 * option lists for those filters, and runs a paged order query against the server. The constructor
 * sets the default filters and starts five loaders for factories, clinics, designers, statuses and
 * categories. Each loader posts form data with the logged-in user's token and unpacks the reply
 * into a bound array. A search button press goes through OnCmd to the OrderS window's DgRefresh,
 * and MultiSearch returns the total for paging. Every server call clears ErrMsg first and puts the
 * server's or the exception's message back into it on failure.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using static Newtonsoft.Json.JsonSerializer;

namespace PelroLor.ViewModels
{
    class OrderSViewModel : BindableBase
    {
        string myType = "";
        string toothes="";
        public OrderSViewModel()
        {
            // Each loader is handed to FunctionHelp.InvokeAsyncMethod. The loader bodies contain
            // no await, so each one runs to completion inside its own call once it is invoked.
            FunctionHelp.InvokeAsyncMethod<String>(GetFactoryAsync);
            FunctionHelp.InvokeAsyncMethod<String>(GetClinicAsync);
            FunctionHelp.InvokeAsyncMethod<String>(GetDesignerAsync);
            FunctionHelp.InvokeAsyncMethod<String>(GetStatus);
            FunctionHelp.InvokeAsyncMethod<String>(GetCategory);
            // These defaults are the first filter values sent by MultiSearch. The "0" ids line up
            // with the "0" placeholder entries that GetCategory and GetStatus add to their lists.
            this.PageSize = 12;
            this.PageCur = 1;
            this.ClinicId = "0";
            this.FactoryId = "0";
            // This writes the backing field directly rather than the DesId property, so no change
            // notification is raised for it.
            this.desId = "0";
            this.Status = "0";
            this.IsReturn = "";
            this.MyType = "";
            this.ProCate = "0";
            DateTime dt1 = DateTime.Now;
            dt1 = dt1.AddMonths(-1);
            // In the format string the literal "01" replaces the day, so a run on the 15th of any
            // month gives the 1st of the previous month at 00:00. EndTime stays empty.
            this.StartTime = dt1.ToString("yyyy-MM-01 00:00");
            this.EndTime = "";
            xmV = new ArrayList();
            xmT = new ArrayList();
            // An empty value marks the "全部" choice. MultiSearch leaves is_return out of the
            // request entirely when IsReturn is empty.
            ReturnType = new ObservableCollection<ComboList>
            {
                new ComboList { value="0",label="正常件"},new ComboList { value = "1", label = "返工件"},new ComboList { value = "", label = "全部" }
            };
            // As with ReturnType, the empty value stands for "全部" and makes MultiSearch omit the
            // type parameter.
            TypeS = new ObservableCollection<ComboList>
            {
                new ComboList { value="1",label="全流程"},new ComboList { value = "2", label = "仅设计"},new ComboList { value = "", label = "全部" }
            };

            this.MyCmd = new DelegateCommand<object>(OnCmd);
            this.MyEscape = new DelegateCommand<object>(this.OnEscape);


        }
        private string keyWord;
        public string KeyWord
        {
            get { return keyWord; }
            set { SetProperty(ref keyWord, value); }
        }

        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        private ArrayList xmv;

        public ArrayList xmV
        {
            get { return xmv; }
            set { SetProperty(ref xmv, value); }
        }

        private ArrayList xmt;

        public ArrayList xmT
        {
            get { return xmt; }
            set { SetProperty(ref xmt, value); }
        }

        private string pids;

        /// <summary>
        /// Sent as the "pid" field of the order search.
        /// </summary>
        public string PIds
        {
            get { return pids; }
            set { SetProperty(ref pids, value); }
        }
        /// <summary>
        /// Top-level categories, with a placeholder entry (id "0", empty title) added in front by
        /// GetCategory.
        /// </summary>
        private CateGory[] myCat0;

        public CateGory[] MyCat0
        {
            get { return myCat0; }
            set { SetProperty(ref myCat0, value); }
        }

        string pro_cate;
        public string ProCate
        {
            get { return pro_cate; }
            set { SetProperty(ref pro_cate, value); }
        }
        /// <summary>
        /// The window that OnEscape closes and that OnCmd casts to OrderS. It must be assigned
        /// before either command runs.
        /// </summary>
        public Window myPage;
        string isReturn;
        public string IsReturn
        {
            get { return isReturn; }
            set { SetProperty(ref isReturn, value); }
        }
        string startTime;
        public string StartTime
        {
            get { return startTime; }
            set { SetProperty(ref startTime, value); }
        }
        string endTime;
        public string EndTime
        {
            get { return endTime; }
            set { SetProperty(ref endTime, value); }
        }
        public string MyType
        {
            get { return myType; }
            set { SetProperty(ref myType, value); }
        }
        /// <summary>
        /// Sent as the "tooth" field of the order search.
        /// </summary>
        public string Toothes
        {
            get { return toothes; }
            set { SetProperty(ref toothes, value); }
        }

        private string status;
        public string Status
        {
            get { return status; }
            set { SetProperty(ref status, value); }
        }

        private string desId;
        public string DesId
        {
            get { return desId; }
            set { SetProperty(ref desId, value); }
        }
        private DesInfo[] desInfoAll;
        public DesInfo[] DesInfoAll
        {
            get { return desInfoAll; }
            set { SetProperty(ref desInfoAll, value); }
        }

        public ObservableCollection<ComboList> ReturnType { get; set; }
        public ObservableCollection<ComboList> TypeS { get; set; }

        private string clinicId;
        public string ClinicId
        {
            get { return clinicId; }
            set { SetProperty(ref clinicId, value); }
        }
        private AuditInfo[] clinics;
        public AuditInfo[] Clinics
        {
            get { return clinics; }
            set { SetProperty(ref clinics, value); }
        }

        private string factoryId;
        public string FactoryId
        {
            get { return factoryId; }
            set { SetProperty(ref factoryId, value); }
        }
        private AuditInfo[] factorys;
        public AuditInfo[] Factorys
        {
            get { return factorys; }
            set { SetProperty(ref factorys, value); }
        }
        private DictData[] myStatus;
        public DictData[] MyStatus
        {
            get { return myStatus; }
            set { SetProperty(ref myStatus, value); }
        }
        private OrderInfo[] orderSh;
        public OrderInfo[] OrderSh
        {
            get { return orderSh; }
            set { SetProperty(ref orderSh, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }

        public DelegateCommand<object> MyEscape { get; set; }

        private void OnEscape(Object obj)
        {
            // This throws if myPage was never assigned.
            this.myPage.Close();
        }
        public int PageSize { get; set; }
        public int PageCur { get; set; }
        /// <summary>
        /// The parameter must be an ExCommandParameter. The control's name is found by reflecting
        /// over its public properties for one called "Name", so any sender without such a property
        /// leaves btnName empty and nothing happens.
        /// </summary>
        private void OnCmd(Object cmdParams)
        {
            ExCommandParameter e = (ExCommandParameter)cmdParams;
            string btnName = string.Empty;
            foreach (PropertyInfo propertyInfo in e.Sender.GetType().GetProperties())
            {
                if (propertyInfo.Name == "Name")
                {
                    btnName = propertyInfo.GetValue(e.Sender).ToString();
                    break;
                }
            }
            // Only the search button acts: it resets paging to the first page and asks the OrderS
            // window to reload its grid from page 1.
            if (btnName == "btnSearch")
            {
                PageCur = 1;
                (this.myPage as OrderS).DgRefresh(1);
            }
        }
        #region 查询
        /// <summary>
        /// Posts every filter to the order list endpoint, stores the returned rows in OrderSh, and
        /// returns the server's total, or 0 on error. A nonzero pageCur replaces PageCur. With 0
        /// the current page is reused, so MultiSearch(0) while PageCur is 3 fetches page 3, and a
        /// PageCur of 0 becomes 1.
        /// </summary>
        public int MultiSearch(int pageCur)
        {
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0)
            {
                PageCur = 1;
            }
            int total = 0;
            ErrMsg = "";

            HttpValid.Init();
            string PX_API = "/api/search/getOrderList";
            int timeout = 30;
            // p and v are parallel arrays matched by index. Any new field must be added at the
            // same position in both, or names and values will be paired wrongly.
            string[] p = { "page", "size", "keywords", "status", "tooth", "uid", "sid", "fid", "start_time", "end_time", "pro_cate", "pid" };
            string[] v = { PageCur.ToString(), PageSize.ToString(), KeyWord, Status, Toothes, ClinicId, DesId, FactoryId, StartTime, EndTime, ProCate, PIds };
            // The type and is_return fields are appended only when they hold a value, so the "全部"
            // choices send neither field.
            if (!String.IsNullOrEmpty(MyType))
            {
                p = ArrayTools.Append(p, "type");
                v = ArrayTools.Append(v, MyType);
            }
            if (!String.IsNullOrEmpty(IsReturn))
            {
                p = ArrayTools.Append(p, "is_return");
                v = ArrayTools.Append(v, IsReturn);
            }
            string postData = FunctionHelp.f_get_postbody(p, v);

            Result result = null;
            try
            {
                result = HttpValid.HttpPost(PX_API, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code) == true)
                    {
                        // result.data is serialized back to JSON and read as a PageList, and its
                        // data is then round-tripped again into OrderInfo[], which turns the
                        // loosely typed payload into typed objects.
                        string str = JsonConvert.SerializeObject(result.data);
                        var pageData = JsonConvert.DeserializeObject<PageList>(str);
                        str = JsonConvert.SerializeObject(pageData.data);
                        this.OrderSh = JsonConvert.DeserializeObject<OrderInfo[]>(str);
                        total = pageData.total;
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取加工厂失败！" + ex.Message);
            }
            // A code of 0 also covers the exception path, because the catch replaces result with
            // an error Result.
            if (result.code == 0)
            {//表示有误
                ErrMsg = result.msg;
                return 0;
            }
            return total;
        }
        #endregion

        #region 获取工厂列表
        /// <summary>
        /// The body has no await, so the factory list is fully loaded before the returned task
        /// completes.
        /// </summary>
        public async Task<string> GetFactoryAsync()
        {
            GetFactory(string.Empty);
            return "";
        }
        /// <summary>
        /// Asks the user list endpoint for type "2" entries, first page of 20, and fills Factorys.
        /// A null keyword is sent as an empty string.
        /// </summary>
        public void GetFactory(string keywords)
        {
            if (keywords == null)
            {
                keywords = "";
            }
            ErrMsg = "";

            HttpValid.Init();
            string PX_API = "/pc/user/getUserList";
            string[] p = { "type", "keywords", "page", "size", "key_type" };
            string[] v = { "2", keywords, "1", "20", "2" };
            string postData = FunctionHelp.f_get_postbody(p, v);
            int timeout = 30;

            Result result = null;
            try
            {
                result = HttpValid.HttpPost(PX_API, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code) == true)
                    {
                        string str = Newtonsoft.Json.JsonConvert.SerializeObject(result.data);
                        var pageData = Newtonsoft.Json.JsonConvert.DeserializeObject<PageList>(str);
                        str = Newtonsoft.Json.JsonConvert.SerializeObject(pageData.data);
                        this.Factorys = Newtonsoft.Json.JsonConvert.DeserializeObject<AuditInfo[]>(str);
                    }
                    // If exactly one factory comes back, it is preselected; otherwise the
                    // selection resets to "0". This check runs even when CheckOnLine rejected the
                    // reply, in which case it looks at whatever Factorys already held.
                    if (this.Factorys != null && this.Factorys.Length == 1)
                    {
                        // These assignments write the backing field, so a bound control is not
                        // told that FactoryId changed.
                        factoryId = factorys[0].id;
                    }
                    else
                    {
                        this.factoryId = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取加工厂失败！" + ex.Message);
            }
            if (result.code == 0)
            {//表示有误
                this.ErrMsg = result.msg;
            }
        }

        #endregion
        #region 获取类型
        /// <summary>
        /// Loads the categories whose pid is "0" into MyCat0.
        /// </summary>
        private async Task<string> GetCategory()
        {
            ErrMsg = "";

            HttpValid.Init();
            string PX_API = "/pc/goods/getCateList";
            string[] p0 = { "pid" };
            string[] v0 = { "0" };
            string postData = FunctionHelp.f_get_postbody(p0, v0);
            int timeout = 30;
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(PX_API, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code) == true)
                    {
                        string str = JsonConvert.SerializeObject(result.data);
                        // The placeholder with id "0" gives the list a blank first entry that
                        // matches the constructor's ProCate default of "0". The server's
                        // categories follow it in their returned order.
                        CateGory[] als = new[] { new CateGory { id = "0", title = "" } };
                        MyCat0 = ArrayTools.Append(als, JsonConvert.DeserializeObject<CateGory[]>(str));
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取类型失败！" + ex.Message);
            }
            if (result.code == 0)
            {//表示有误
                ErrMsg = result.msg;
            }

            return "";
        }
        #endregion

        #region 获取订单状态
        /// <summary>
        /// Reads the order status dictionary through Common.GetDictData rather than a direct post.
        /// When that returns null, MyStatus keeps its previous value.
        /// </summary>
        private async Task<string> GetStatus()
        {
            DictData[] ds = Common.GetDictData("sys_order_status");
            if (ds == null) return "";
            // Adds a "全部" entry with value "0" at the end, matching the constructor's Status
            // default of "0".
            ds = ArrayTools.Append(ds, new DictData { label = "全部", status = "1", value = "0" });
            MyStatus = ds;
            return "";
        }
        #endregion

        #region 获取设计师列表
        public async Task<string> GetDesignerAsync()
        {
            GetDesigner("");
            return "";
        }
        /// <summary>
        /// Requests a single page of up to 2000 designers filtered by name and stores them in
        /// DesInfoAll. Unlike the factory and clinic loaders, it does not preselect a designer when
        /// only one is returned.
        /// </summary>
        public void GetDesigner(string keywords)
        {
            Result result = null;
            ErrMsg = "";

            HttpValid.Init();
            string PX_API = "/pc/audit/getDesignerPageList";
            string[] p = { "page", "size", "name" };
            string[] v = { "1", "2000", keywords };
            string postData = FunctionHelp.f_get_postbody(p, v);
            int timeout = 30;


            try
            {
                result = HttpValid.HttpPost(PX_API, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code) == true)
                    {
                        string str = JsonConvert.SerializeObject(result.data);
                        var pageData = JsonConvert.DeserializeObject<PageList>(str);
                        var total = pageData.total;
                        str = JsonConvert.SerializeObject(pageData.data);
                        DesInfoAll = JsonConvert.DeserializeObject<DesInfo[]>(str);
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取设计师列表失败！" + ex.Message);
            }
            if (result.code == 0)
            {//表示有误
                ErrMsg = result.msg;
                return;
            }
        }
        #endregion

        #region 获取诊所列表
        public async Task<string> GetClinicAsync()
        {
            GetClinic(string.Empty);
            return "";
        }
        /// <summary>
        /// Same request as GetFactory but with type "0", filling Clinics. Here the id is set
        /// through the ClinicId property, so bound controls are notified.
        /// </summary>
        public void GetClinic(string keywords)
        {
            if (keywords == null)
            {
                keywords = "";
            }
            ErrMsg = "";

            HttpValid.Init();
            string PX_API = "/pc/user/getUserList";
            string[] p = { "type", "keywords", "page", "size", "key_type" };
            string[] v = { "0", keywords, "1", "20", "2" };
            string postData = FunctionHelp.f_get_postbody(p, v);
            int timeout = 30;
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(PX_API, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code) == true)
                    {
                        string str = JsonConvert.SerializeObject(result.data);
                        var pageData = JsonConvert.DeserializeObject<PageList>(str);
                        str = JsonConvert.SerializeObject(pageData.data);
                        this.Clinics = JsonConvert.DeserializeObject<AuditInfo[]>(str);
                    }
                    // A single returned clinic is preselected; any other count resets ClinicId to
                    // "0". As in GetFactory, this check runs whether or not CheckOnLine accepted
                    // the reply.
                    if (this.Clinics != null && this.Clinics.Length == 1)
                    {
                        ClinicId = Clinics[0].id;
                    }
                    else
                    {
                        this.ClinicId = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取诊所失败！" + ex.Message);
            }
            if (result.code == 0)
            {//表示有误
                ErrMsg = result.msg;
            }
        }



        #endregion
    }
}
