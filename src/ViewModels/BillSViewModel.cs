/*
 * Backs a billing-order window that fills account filter lists and pages or exports order records
 * from the server. The constructor sets default filters and the previous calendar month, then
 * loads the account list matching Type. MultiSearch is the main query: a page number puts results
 * in BillSh, and -1 switches it into export mode and hands the response to a file download.
 * MultiSearch2 and dealdown form a second export route through BillAll and a spreadsheet writer.
 * Every request carries LoginInfo.CurrentUser.post_token, and a result code of 0 is treated as
 * failure, which sets ErrMsg. myPage must be assigned by the owning window before any command or
 * export runs.
 */
using ImTools;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Reflection;


using System.Threading.Tasks;
using System.Windows.Controls;
using PelroLor.Models;
using PelroLor.Utils;
using Newtonsoft.Json;
using System.Windows;
using PelroLor.Views;
using Prism.Mvvm;
using System.Reflection.Metadata;

namespace PelroLor.ViewModels
{
    class BillSViewModel : BindableBase
    {
        //失败信息
        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        private int loading;
        public int Loading
        {
            get { return loading; }
            set { SetProperty(ref loading, value); }
        }
        /// <summary>
        /// 当前页面
        /// </summary>
        public Window myPage;                       
        /// <summary>
        /// Account-type filter used only when Type is 2; holds one of the FTps values, and empty
        /// means all types.
        /// </summary>
        private string ftype;
        //起始时间
        private string startTime;
        //结束时间
        private string endTime;
        //状态
        private string status;
        //设计师
        private string desId;
        //设计师列表
        private DesInfo[] desInfoAll;
        //牙医账户
        private string clinicId;
        //牙医账户列表
        private AuditInfo[] clinics;
        //加工厂账户
        private string factoryId;
        //运营公司账户人员列表
        private AuditInfo[] yyRys;
        //运营公司账户id
        private string yyId;
        //加工厂账户列表
        private AuditInfo[] factorys;
        //分页列表
        private OrderInfo[] billSh;
        /// <summary>
        /// Full result set for the second export route; MultiSearch2 fills it when PageCur is -1,
        /// and dealdown writes it to a file.
        /// </summary>
        private OrderInfo[] billAll;
        private string myType = "";
        public string FType { get => ftype; set => SetProperty(ref ftype, value); }
        public string StartTime { get => startTime; set => SetProperty(ref startTime, value); }
        public string EndTime { get => endTime; set => SetProperty(ref endTime, value); }
        public string MyType { get => myType; set => SetProperty(ref myType, value); }
        public string Status { get => status; set => SetProperty(ref status, value); }
        public string DesId { get => desId; set => SetProperty(ref desId, value); }
        public DesInfo[] DesInfoAll { get => desInfoAll; set => SetProperty(ref desInfoAll, value); }
        public string ClinicId { get => clinicId; set => SetProperty(ref clinicId, value); }
        public AuditInfo[] Clinics { get => clinics; set => SetProperty(ref clinics, value); }
        public string FactoryId { get => factoryId; set => SetProperty(ref factoryId, value); }
        public AuditInfo[] YyRys { get => yyRys; set => SetProperty(ref yyRys, value); }
        public string YyId { get => yyId; set => SetProperty(ref yyId, value); }
        public AuditInfo[] Factorys { get => factorys; set => SetProperty(ref factorys, value); }
        public OrderInfo[] BillSh { get => billSh; set => SetProperty(ref billSh, value); }
        public OrderInfo[] BillAll { get => billAll; set => SetProperty(ref billAll, value); }
        /// <summary>
        /// 当前类型
        /// </summary>
        private int type;
        /// <summary>
        /// Chooses which filter the queries send: 0 uses ClinicId, 1 uses DesId, 2 uses FactoryId
        /// and FType, and 4 sends FactoryId as yy_id plus YyId as op_id.
        /// </summary>
        public int Type { get => type; set => SetProperty(ref type, value); }
        
        /// <summary>
        /// Choices for FType; the empty value means all, and MultiSearch then sends no f_type at
        /// all.
        /// </summary>
        public ObservableCollection<ComboList> FTps { get; set; }
        /// <summary>
        /// 命令
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }
        /// <summary>
        /// 返回键
        /// </summary>
        public DelegateCommand<object> MyEscape { get; set; }
        /// <summary>
        /// _type is fixed for the lifetime of the model and decides which filter list gets loaded
        /// and which query parameters are sent.
        /// </summary>
        public BillSViewModel(int _type)
        {
            Type = _type;
            PageSize = 12;
            //当前页数
            PageCur = 1;
            // "0" means nothing is selected; the queries and the export file name compare against
            // this string.
            ClinicId = "0";
            FactoryId = "0";
            YyId = "0";
            desId = "0";
            Status = "0";
            MyType = "";
            // Defaults to the whole previous month. For any day in month M, start is day 1 of M−1
            // at 00:00; adding one month to that start and subtracting one day gives the last day
            // of M−1, so month lengths of 28 to 31 come out right.
            DateTime currTime = DateTime.Now;
            currTime = currTime.AddMonths(-1);
            StartTime = currTime.ToString("yyyy-MM-01 00:00");
            currTime = Convert.ToDateTime(StartTime);
            currTime = currTime.AddMonths(1);
            currTime = currTime.AddDays(-1);
            EndTime = currTime.ToString("yyyy-MM-dd 23:59");
            //搜索工厂账户
            FType = "";//账户类型
            FTps = new ObservableCollection<ComboList>
            {
                new ComboList{value ="",label="全部"},
                new ComboList{value ="2",label="我委托"},
                new ComboList{value ="1",label="我加工"},
                new ComboList{value ="3",label="我委托且我加工"}
            };
            //获取加工厂
            if (Type == 2||Type==4)
            {
                // Types 2 and 4 both use the factory list, and GetFactory passes Type itself as
                // the account type. Type 3 loads no list at all.
                FunctionHelp.InvokeAsyncMethod(GetFactoryAsync);
            }
            //获取牙医账户
            if (Type == 0)
            {
                FunctionHelp.InvokeAsyncMethod(GetClinicAsync);
            }
            //获取设计师
            if (Type == 1)
            {
                FunctionHelp.InvokeAsyncMethod(GetDesignerAsync);
            }
            // Both commands expect an ExCommandParameter whose Sender exposes a Name property.
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }
        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnEscape(object cmdParams)
        {
            // Uses the window reference that the view assigns; the model never sets myPage itself.
            myPage.Close();
        }
        /// <summary>
        /// 每页数据总数
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 当前页码
        /// </summary>
        public int PageCur { get; set; }
        /// <summary>
        /// 按钮实现
        /// </summary>
        /// <param name="cmdParams"></param>
        private async void OnCmd(object cmdParams)
        {
            // The sender's Name property is read through reflection, so any control with a Name
            // property can drive the switch below.
            var pa = (ExCommandParameter)cmdParams;
            string cmdname = String.Empty;
            //判断当前是什么按钮
            foreach (PropertyInfo pinfo in pa.Sender.GetType().GetProperties())
            {
                if (pinfo.Name == "Name")
                {
                    cmdname = pinfo.GetValue(pa.Sender).ToString();
                    break;
                }
            }
            switch (cmdname)
            {
                //搜索按钮
                case "btnSearch":
                    
                    // The view's DgRefresh reloads the grid from page 1 after the search.
                    PageCur = 1;
                    
                    ((BillS)myPage).DgRefresh(1);
                    break;
                //导出
                case "btnExport":
                    // Clears any previous BillAll, then runs MultiSearch in export mode (-1),
                    // which downloads rather than pages.
                    BillAll = null;
                    MultiSearch(-1);
                    break;
            }
        }
        /// <summary>
        /// Export variant that sends a GET request with every filter key present, using "0" for
        /// unused keys, plus is_export=1. A pageCur of 0 keeps the current page, and any stored 0
        /// becomes 1.
        /// </summary>
        public int MultiSearch2(int pageCur)
        {
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0)
            {
                PageCur = 1;
            }
            var total = 0;
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/test/testExport";
            int timeout = 600;
            string[] strParams = { "page", "size", "type", "start_time", "end_time" };
            //页码、分页条数、
            url += "?page=" + (PageCur == -1 ? 1 : PageCur);
            url += "&size=" + (PageCur == -1 ? 100000 : PageSize);
            // Type 4 is sent to the server as type 2; its operating-company id goes in yy_id
            // instead.
            url += "&type=" + (Type == 4 ? 2 : Type);
            url += "&start_time=" + StartTime;
            url += "&end_time=" + EndTime;
            switch (Type)
            {
                case 0:
                    url += "&uid=" + clinicId + "&sid=0&fid=0&f_type=0&yy_id=0&op_id=0&is_export=1";
                    break;
                case 1:
                    url += "&uid=0&sid=" + DesId + "&fid=0&f_type=0&yy_id=0&op_id=0&is_export=1";
                    break;
                case 2:
                    url += "&sid=0&uid=0&fid=" + FactoryId + "&f_type=" + (FType != "" ? FType : "0") + "&yy_id=0&op_id=0&is_export=1";
                    break;
                case 4:
                    // op_id is "0" unless a staff member is selected; an empty or "0" YyId both
                    // count as none.
                    url += "&sid=0&uid=0&fid=0&f_type=0&yy_id=" + FactoryId + "&op_id=" + (!string.IsNullOrEmpty(YyId) && YyId != "0" ? YyId : "0") + "&is_export=1";
                    break;
            }
            
            Result res = null;
            try
            {
                
                res = HttpValid.HttpGet(url,LoginInfo.CurrentUser.post_token, timeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    // res.data is untyped, so it is serialized and parsed as PageList, then
                    // PageList.data is serialized again and parsed as OrderInfo[].
                    string js = JsonConvert.SerializeObject(res.data);
                    var resPage = JsonConvert.DeserializeObject<PageList>(js);
                    js = JsonConvert.SerializeObject(resPage.data);
                    // In export mode the rows go to BillAll and PageCur is reset to 1, so the next
                    // paged query does not run in export mode. The returned total stays 0.
                    if (PageCur == -1)
                    {
                        BillAll = JsonConvert.DeserializeObject<OrderInfo[]>(js);
                        PageCur = 1;
                    }
                    else
                    {
                        BillSh = JsonConvert.DeserializeObject<OrderInfo[]>(js);
                        total = resPage.total;
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取失败！" + e.Message);
            }
            // Covers both a server failure and an exception caught above: the message is shown in
            // a box and 0 is returned as the total.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return 0;
            }
            return total;
        }
        /// <summary>
        /// Writes BillAll to fName. title and path are comma lists matched by position, so each
        /// header labels the property path at the same index.
        /// </summary>
        private void dealdown(string fName)
        {
            //设计师列表
            string title = "订单号,患者姓名,医生,门诊名称,产品,牙位,数量,订单类型,设计费,设计师,加工厂,创建时间";
            string path = "order,patient_name,doctor_name,company,singleProject.title,singleProject.tooth,singleProject.num,type,singleProject.design_price,design.name,factory.name,create_time";
            string numFm = "7,9";
            if (Type == 1)
            {
                // Type 1 drops the company and factory.name columns. Each column after company
                // moves one place left, which is why numFm changes from 7,9 to 6,8. Counted from
                // one, both pairs land on the num and design_price paths.
                title = "订单号,患者姓名,医生,产品,牙位,数量,订单类型,设计费,设计师,创建时间";
                path = "order,patient_name,doctor_name,singleProject.title,singleProject.tooth,singleProject.num,type,singleProject.design_price,design.name,create_time";
                numFm = "6,8";
            }
            if (FunctionHelp.Export(BillAll, fName, title, path, numFm))
            {
                FunctionHelp.hideWait(myPage, "导出成功！");
            }
            else
            {
                FunctionHelp.hideWait(myPage, "导出失败！");
            }
            // Sets the backing field directly, so no change notification is raised for Loading.
            loading = 0;
        }
        //未加载分页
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
            var total = 0;
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/order/datalist";
            int timeout = 600;
            string[] strParams = { "page", "size", "type", "start_time", "end_time" };
            // Export mode asks for page 1 with a size of 100000 and sends type "3" whatever Type
            // is. Paged mode sends Type, with 4 mapped to 2.
            string[] strVals = new string[] { (PageCur == -1 ? 1 : PageCur).ToString(), (PageCur == -1 ? 100000 : PageSize).ToString(), (PageCur == -1 ? "3" : (Type == 4 ? 2 : Type).ToString()), StartTime, EndTime };
            switch (Type)
            {
                case 0:
                    // Append returns a new array; keys and values are appended together so that
                    // index i in strParams still matches index i in strVals.
                    strParams = strParams.Append("uid");
                    strVals = strVals.Append(clinicId);
                    break;
                case 1:
                    strParams = strParams.Append("sid");
                    strVals = strVals.Append(DesId);
                    break;
                case 2:
                    strParams = strParams.Append("fid");
                    strVals = strVals.Append(FactoryId);
                    // f_type is only sent when an account type is chosen. An empty FType leaves
                    // the key out, unlike MultiSearch2, which sends "0".
                    if (FType != "")
                    {
                        strParams = strParams.Append("f_type");
                        strVals = strVals.Append(FType);
                    }
                    break;
                case 4:
                    strParams = strParams.Append("yy_id");
                    strVals = strVals.Append(FactoryId);
                    // op_id is added only for a real staff selection, so the server filters by
                    // operating company alone otherwise.
                    if (!string.IsNullOrEmpty(YyId)&&YyId!="0")
                    {
                        strParams = strParams.Append("op_id");
                        strVals = strVals.Append(YyId);
                    }
                    break;
            }
            string sParas = FunctionHelp.f_get_postbody(strParams, strVals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url,LoginInfo.CurrentUser.post_token, sParas, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string js = JsonConvert.SerializeObject(res.data);
                        // In export mode the data is not parsed as a page list; its serialized
                        // JSON goes straight to the download.
                        if (this.PageCur == -1)
                        {
                            // Takes the first 10 characters (the yyyy-MM-dd part) of each bound.
                            // The length checks keep a shorter or edited string from throwing;
                            // such a string contributes nothing to the name.
                            string saveName = "账单(" + (startTime.Length >= 10 ? startTime.Substring(0, 10) : "") + "至" + (endTime.Length >= 10 ? endTime.Substring(0, 10) : "") + ").xlsx";
                            switch (Type)
                            {
                                case 0:
                                    if (ClinicId != "0")
                                    {
                                        // Uses the selected entry from the list loaded at
                                        // construction to put its company in front of the file
                                        // name.
                                        saveName = ImTools.ArrayTools.FindFirst(Clinics, item => item.id == ClinicId).company + "-" + saveName;
                                    }
                                    break;
                                case 1:
                                    if (desId!="0")
                                    {
                                        saveName = ImTools.ArrayTools.FindFirst(desInfoAll, item => item.id == desId).name + "-" + saveName;
                                    }
                                    break;
                                case 2:
                                    if (FactoryId != "0")
                                    {
                                        saveName = ImTools.ArrayTools.FindFirst(Factorys, item => item.id == FactoryId).company + "-" + saveName;
                                    }
                                    break;
                                case 4:
                                    if (FactoryId != "0")
                                    {
                                        saveName = ImTools.ArrayTools.FindFirst(Factorys, item => item.id == FactoryId).company + "-" + saveName;
                                    }
                                    if (YyId!="0")
                                    {
                                        // Runs after the factory prefix, so the staff name ends up
                                        // leftmost: staff-company-bill name.
                                        saveName = ImTools.ArrayTools.FindFirst(YyRys, item => item.id == YyId).name + "-" + saveName;
                                    }
                                    break;
                            }
                            //uri js去空
                            string fName = FunctionHelp.DownGet(saveName);
                            // DownGet supplies the target file name; the download is skipped when
                            // it returns an empty string.
                            if (fName!="")
                            {
                                FunctionHelp.DownFile(js.Replace("\"", ""), fName, myPage, myPage);
                            }
                            // Returns to normal paging so the next search does not stay in export
                            // mode.
                            PageCur = 1;
                        }
                        else
                        {
                            // Same two-step conversion as in MultiSearch2: the page wrapper first,
                            // then its data as OrderInfo[].
                            PageList resPage = JsonConvert.DeserializeObject<PageList>(js);
                            js = JsonConvert.SerializeObject(resPage.data);
                            BillSh = JsonConvert.DeserializeObject<OrderInfo[]>(js);
                            total = resPage.total;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取失败！" + e.Message);
            }

            if (res.code == 0)
            {
                ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return 0;
            }
            return total;
        }
        /// <summary>
        /// Contains no await, so GetFactory runs to completion synchronously before the returned
        /// task completes.
        /// </summary>
        public async Task<string> GetFactoryAsync()
        {
            GetFactory("");
            return "";
        }
        public async Task<string> GetDesignerAsync()
        {
            GetDesigner("");
            return "";
        }
        /// <summary>
        /// Loads up to 2000 designers whose name matches keywords into DesInfoAll. On failure it
        /// only sets ErrMsg and shows no message box.
        /// </summary>
        public void GetDesigner(string keywords)
        {
           
            Result res = null;
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/audit/getDesignerPageList";
            string[] strParams = { "page", "size", "name" };
            string[] strVals = new string[] { "1", "2000", keywords };
            int timeout = 30;

            string sParas = FunctionHelp.f_get_postbody(strParams, strVals);
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, sParas, timeout);
                if (res != null&&FunctionHelp.CheckOnLine(res.code))
                {
                    string js = JsonConvert.SerializeObject(res.data);
                    PageList resPage = JsonConvert.DeserializeObject<PageList>(js);
                    js = JsonConvert.SerializeObject(resPage.data);
                    DesInfoAll = JsonConvert.DeserializeObject<DesInfo[]>(js);
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取设计师列表失败！" + e.Message);
            }

            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return ;
            }
        }
        public async Task<string> GetClinicAsync()
        {
            GetClinic("");
            return "";
        }
        /// <summary>
        /// Type is passed as the account type, so Type 2 and Type 4 request different account lists
        /// into the same Factorys property.
        /// </summary>
        public void GetFactory(string keywords)
        {
            Factorys = GetUserS(keywords, Type.ToString());
        }
        public void GetClinic(string keywords)
        {
            Clinics = GetUserS(keywords, "0");
        }
        //获取账户列表
        public AuditInfo[] GetUserS(string keywords, string type)
        {
            if (keywords == null)
            {
                keywords = "";
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/user/getUserList";
            string[] strParams = { "type", "keywords", "page", "size", "key_type", "user_type" };
            string[] strVals = new string[] { type, keywords, "1", "20", "2", "0" };
            string sParas = FunctionHelp.f_get_postbody(strParams, strVals);
            int timeout = 30;
            AuditInfo[] audiList = null;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, sParas, timeout);
                if (res != null&&FunctionHelp.CheckOnLine(res.code))
                {
                    string js = JsonConvert.SerializeObject(res.data);
                    var resPage = JsonConvert.DeserializeObject<PageList>(js);
                    js = JsonConvert.SerializeObject(resPage.data);
                    audiList = JsonConvert.DeserializeObject<AuditInfo[]>(js);
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取列表失败！" + e.Message);
            }

            if (res.code == 0)
            {
                ErrMsg = res.msg;
            }
            return audiList;
        }
        //获取运营公司人员
        public void GetYyRy(string keywords)
        {
            YyId = "0";
            yyRys = null;
            if (FactoryId == "0")
            {
                return;
            }
            if (keywords == null)
            {
                keywords = "";
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/get_user_list";
            string[] strParams = { "type", "keywords", "yy_id" };
            string[] strVals = new string[] { "4", keywords, FactoryId };
            string sParas = FunctionHelp.f_get_postbody(strParams, strVals);
            int timeout = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url,LoginInfo.CurrentUser.post_token, sParas, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string js = JsonConvert.SerializeObject(res.data);
                        YyRys = JsonConvert.DeserializeObject<AuditInfo[]>(js);
                    }
                    // A single returned staff member is selected automatically; any other count
                    // leaves the selection at "0".
                    if (YyRys != null && YyRys.Length == 1)
                    {
                        YyId = YyRys[0].id;
                    }
                    else { YyId = "0"; }
                }

            }
            catch (Exception e)
            {
                res = Result.Error("获取运营公司人员失败！" + e.Message);
            }

            if (res.code == 0)
            {
                ErrMsg = res.msg;
            }
        }
    }
}
