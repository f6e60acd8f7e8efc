/*
 * View model for a WPF window that lists HengJ records with filter fields, paging, a search button
 * and an Excel export. The constructor sets filter defaults and the previous calendar month as the
 * date range, starts loading the AuditInfo list behind Factorys in the background, and wires the
 * commands. OnCmd tells the buttons apart by the sender's Name: search resets to page 1 and asks
 * the OrderHJ view to refresh its grid, while export asks for a file name, fetches every record
 * through MultiSearch(-1) and hands them to dealdown. MultiSearch posts to the server and unwraps
 * the paged reply into OrderHJh or BillAll, and GetUserS fetches AuditInfo lists the same way.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism;
using Microsoft.Win32;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace PelroLor.ViewModels
{
    class OrderHJViewModel : BindableBase
    {
        //文字提示
        string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        //按钮操作
        int loading;
        public int Loading
        {
            get { return loading; }
            set { SetProperty(ref loading, value); }
        }
        //页面对象
        public Window myPage;
        //命令入参
        public ObservableCollection<ComboList> FTps { get; set; }
        string ftype, startTime, endTime, myType = "", status, desId;
        public string FType
        {
            get { return ftype; }
            set { SetProperty(ref ftype, value); }
        }
        public string StartTime
        {
            get { return startTime; }
            set { SetProperty(ref startTime, value); }
        }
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
        public string Status
        {
            get { return status; }
            set { SetProperty(ref status, value); }
        }
        public string DesId
        {
            get { return desId; }
            set { SetProperty(ref desId, value); }
        }
        DesInfo[] desInfoAll;
        public DesInfo[] DesInfoAll
        {
            get { return desInfoAll; }
            set { SetProperty(ref desInfoAll, value); }
        }
        string clinicId;
        public string ClinicId
        {
            get { return clinicId; }
            set { SetProperty(ref clinicId, value); }
        }
        AuditInfo[] clinics;
        public AuditInfo[] Clinics
        {
            get { return clinics; }
            set { SetProperty(ref clinics, value); }
        }
        string factoryId;

        public string FactoryId
        {
            get { return factoryId; }
            set { SetProperty(ref factoryId, value); }
        }
        AuditInfo[] yyRys;
        public AuditInfo[] YyRys
        {
            get { return yyRys; }
            set { SetProperty(ref yyRys, value); }
        }
        string yyId;
        public string YyId
        {
            get { return yyId; }
            set { SetProperty(ref yyId, value); }
        }
        AuditInfo[] factorys;
        public AuditInfo[] Factorys
        {
            get { return factorys; }
            set { SetProperty(ref factorys, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }

        HengJ[] orderHJh;
        public HengJ[] OrderHJh
        {
            get { return orderHJh; }
            set { SetProperty(ref orderHJh, value); }
        }
        HengJ[] billAll;
        public HengJ[] BillAll
        {
            get { return billAll; }
            set { SetProperty(ref billAll, value); }
        }
        int type;//1销售2门店
        public int Type
        {
            get { return type; }
            set { SetProperty(ref type, value); }
        }
        public OrderHJViewModel()
        {
            PageSize = 12;
            PageCur = 1;
            ClinicId = "0";
            FactoryId = "0";
            YyId = "0";
            desId = "0";
            Status = "0";
            MyType = "";
            // Example: run on day 15 of month 3, AddMonths(-1) lands in month 2, and the literal
            // "01" in the format pins StartTime to day 1 of month 2 at 00:00.
            DateTime curentTime = DateTime.Now;
            curentTime = curentTime.AddMonths(-1);
            StartTime = curentTime.ToString("yyyy-MM-01 00:00");
            // The start string is parsed back so the end date is counted from day 1; adding one
            // month and then subtracting one day gives the last day of month 2 (28 or 29), shown
            // as 23:59.
            curentTime = Convert.ToDateTime(StartTime);
            curentTime = curentTime.AddMonths(1);
            curentTime = curentTime.AddDays(-1);
            EndTime = curentTime.ToString("yyyy-MM-dd 23:59");
            FType = "";
            // The user list loads asynchronously so the constructor returns without waiting for
            // the request.
            FunctionHelp.InvokeAsyncMethod<string>(GetFactoryAsync);
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
            
        }
        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }
        public int PageSize {  get; set; }
        public int PageCur { get; set; }
        private async void OnCmd(object cmdParams)
        {
            // The sender is read by reflection, so any control with a Name property works; if none
            // is found, name stays empty and no branch runs.
            ExCommandParameter p = (ExCommandParameter)cmdParams;
            string name = string.Empty;
            foreach (var item in p.Sender.GetType().GetProperties())
            {
                if (item.Name == "Name")
                {
                    name = item.GetValue(p.Sender).ToString();
                    break;
                }
            }
            if (name == "btnSearch")
            {
                // Search starts again at page 1 so a new query never opens on a page left over
                // from the previous one.
                PageCur = 1;
                (myPage as OrderHJ).DgRefresh(1);
            }
            else if (name == "btnExport")
            {
                string fName = FunctionHelp.DownGet("恒久数据.xlsx");
                // An empty file name ends the export before the wait indicator is shown.
                if (fName == "") return;
                FunctionHelp.showWait(myPage, "");
                // BillAll is cleared first so that a failed fetch leaves it null instead of
                // holding the previous export's rows.
                BillAll = null;
                // Passing -1 makes MultiSearch store -1 in PageCur, which switches it to fill
                // BillAll with all records; it then puts PageCur back to 1.
                MultiSearch(-1);
                dealdown(fName);
            }
        }

        public int MultiSearch(int pageCur)
        {
            // A pageCur of 0 keeps the current page, and a current page of 0 becomes 1. For
            // example, MultiSearch(3) moves to page 3, and a later MultiSearch(0) stays on 3.
            if(pageCur != 0)PageCur = pageCur;
            if (PageCur == 0) PageCur = 1;
            int iTotal = 0;
            ErrMsg = "";
            HttpValid.InitD();
            string link = "/list/test_ppp";
            int timeout = 600;
            // Each name in p lines up with the value at the same index in v when the post body is
            // built.
            string[] p = new string[]{"page","size","id","username"};
            string[] v = new string[] { "2", "8", "1", ""};
            
            string post_str = FunctionHelp.f_get_postbody(p, v);
            Result result = null;
            try
            {
                result = HttpValid.HttpPostD(link, LoginInfo.CurrentUser.post_token, post_str, timeout);
                if(result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    // result.data is serialized and read back as PageList, and its data again as
                    // HengJ[]; this round trip turns the loosely typed reply into typed objects.
                    string str1 = JsonConvert.SerializeObject(result.data);
                    PageList ret = JsonConvert.DeserializeObject<PageList>(str1);
                    string str2 = JsonConvert.SerializeObject(ret.data);
                    // In export mode the total is not read, so the method returns 0; only paged
                    // searches report ret.total.
                    if (PageCur == -1)
                    {
                        BillAll = JsonConvert.DeserializeObject<HengJ[]>(str2);
                        PageCur = 1;
                    }
                    else
                    {
                        OrderHJh = JsonConvert.DeserializeObject<HengJ[]>(str2);
                        iTotal = ret.total;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception becomes an error Result so that the check below reports it like a
                // server failure.
                result = Result.Error("获取失败！" + ex.Message);
            }
            // A code of 0 means failure: the message is stored, shown in a message box, and 0 is
            // returned as the total.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return 0;
            }
            return iTotal;

        }
        #region 导出excel
        private void dealdown(string fName)
        {
            // name holds the column headers and value the matching field paths, in the same order;
            // by default both list the HengJ fields.
            string name = "id,HName,DName,PName,InputDate,AcceptDate,FactureNo"; // HengJ 的字段，同列表的列
            string value = "id,HName,DName,PName,InputDate,AcceptDate,FactureNo";
            string rows = "";
            // When Type is 1, Chinese headers are used, and dotted paths such as
            // singleProject.title reach into nested objects of each record; rows is passed on to
            // Export unchanged.
            if (Type == 1)
            {
                name = "订单号,患者姓名,医生,产品,牙位,数量,订单类型,设计费,设计师,创建时间";
                value = "order,patient_name,doctor_name,singleProject.title,singleProject.tooth,singleProject.num,type,singleProject.design_price,design.name,create_time";
                rows = "6,8";
            }
            //下载导出
            if (FunctionHelp.Export(BillAll, fName, name, value, rows))
            {
                FunctionHelp.hideWait(myPage, "导出成功！");
            }
            else
            {
                FunctionHelp.hideWait(myPage, "导出失败！");
            }
            loading = 0;
        }
        #endregion

        #region 获取门店和加工厂数据  
        /// <summary>
        /// This wraps the synchronous GetFactory in a Task&lt;string&gt; to match what
        /// FunctionHelp.InvokeAsyncMethod&lt;string&gt; takes; the returned empty string carries no
        /// data.
        /// </summary>
        public async Task<string> GetFactoryAsync()
        {
            GetFactory("");
            return "";
        }
        /// <summary>
        /// The current Type is sent as the user type; at construction Type is still 0, so "0" is
        /// sent.
        /// </summary>
        public void GetFactory(string keywords)
        {
            //下拉门店列表
            Factorys = GetUserS(keywords, Type.ToString());
        }

        /// <summary>
        /// This requests only the first page of 20 matches and returns null when the request fails
        /// or throws. A failure sets ErrMsg without a message box, unlike MultiSearch.
        /// </summary>
        public AuditInfo[] GetUserS(string keywords, string type)
        {
            if (keywords == null) keywords = "";
            ErrMsg = "";
            HttpValid.Init();
            string link = "/pc/user/getUserList";
            string[] p = new string[] { "type", "keywords", "page", "size", "key_type", "user_type" };
            string[] v = new string[] { type, keywords, "1", "20", "2","0"};
            string post_str = FunctionHelp.f_get_postbody(p, v);
            // HttpValid.Init and HttpPost are used here with a 30-second timeout, while
            // MultiSearch uses InitD and HttpPostD with 600.
            int timeout = 30;
            AuditInfo[] res = null;
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(link, LoginInfo.CurrentUser.post_token, post_str, timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    string str1 = JsonConvert.SerializeObject(result.data);
                    PageList ret = JsonConvert.DeserializeObject<PageList>(str1);
                    string str2 = JsonConvert.SerializeObject(ret.data);
                    res = JsonConvert.DeserializeObject<AuditInfo[]>(str2);
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取列表失败！" + ex.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
            }
            return res;
        }
        #endregion
    }
}
