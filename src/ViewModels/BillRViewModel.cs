/*
 * Backs a window of clinic rework bills. Bound filter fields (clinic id, start and end time, page)
 * drive MultiSearch, which loads one page of rework orders into BillRh, or every order into
 * BillAll when the page is -1. The constructor sets the date range to the whole previous calendar
 * month and loads the clinic list through GetClinic and GetUserS. Search resets to page 1 and asks
 * the view to refresh. Export runs MultiSearch(-1) in the background and waits for BillAll. It
 * then turns each order with several products into one row per product, sorts the rows by creation
 * time, and writes an xlsx file.
 */
using PelroLor.Models;
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using PelroLor.Utils;

namespace PelroLor.ViewModels
{
    class BillRViewModel : BindableBase
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        private string errMsg;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrMsg
        {
            get => errMsg;
            set
            {
                // SetProperty raises PropertyChanged only when the value changes, so the bound
                // controls see updates.
                SetProperty(ref errMsg, value);
            }
        }

        /// <summary>
        /// 窗口
        /// </summary>
        public Window myPage = null;

        /// <summary>
        /// 开始时间
        /// </summary>
        private string startTime;
        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime
        {
            get => startTime;
            set
            {
                SetProperty(ref startTime, value);
            }
        }

        /// <summary>
        /// 结束时间
        /// </summary>
        private string endTime;
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime
        {
            get => endTime;
            set
            {
                SetProperty(ref endTime, value);
            }
        }


        /// <summary>
        /// 门诊id
        /// </summary>
        private string clinicId;
        /// <summary>
        /// 门诊id
        /// </summary>
        public string ClinicId
        {
            get => clinicId;
            set
            {
                // "0" means all clinics. It is sent as uid, and the export file name then gets no
                // clinic prefix.
                SetProperty(ref clinicId, value);
            }
        }

        /// <summary>
        /// 门诊列表
        /// </summary>
        private AuditInfo[] clinics;
        /// <summary>
        /// 门诊列表
        /// </summary>
        public AuditInfo[] Clinics
        {
            get
            {
                return clinics;
            }
            set
            {
                // Filled by GetClinic. The export looks up the selected clinic's company name
                // here.
                SetProperty(ref clinics, value);
            }
        }

        /// <summary>
        /// 门诊返工列表
        /// </summary>
        private OrderInfo[] billRh;
        /// <summary>
        /// 门诊返工列表
        /// </summary>
        public OrderInfo[] BillRh
        {
            get
            {
                return billRh;
            }
            set
            {
                // One page of rework orders for the grid, filled by MultiSearch with a page number
                // other than -1.
                SetProperty(ref billRh, value);
            }
        }

        /// <summary>
        /// 全部返工列表
        /// </summary>
        private OrderInfo[] billAll;
        /// <summary>
        /// 全部返工列表
        /// </summary>
        public OrderInfo[] BillAll
        {
            get
            {
                return billAll;
            }
            set
            {
                // Set to null before an export; OnCmd polls it and then expands it in place into
                // one row per product.
                SetProperty(ref billAll, value);
            }
        }

        /// <summary>
        /// 跳转页面
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }

        /// <summary>
        /// 返回键页面
        /// </summary>
        public DelegateCommand<object> MyEscape { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public BillRViewModel()
        {
            // Twelve rows per page for normal searches; a full fetch ignores this and asks for
            // 100000.
            PageSize = 12;
            PageCur = 1;
            // Defaults to the all-clinics value described on ClinicId.
            ClinicId = "0";
            var time = DateTime.Now;
            time = time.AddMonths(-1);
            // Going back one month and formatting with a fixed day 01 gives midnight on the first
            // day of the previous month.
            StartTime = time.ToString("yyyy-MM-01 00:00");
            // Parsing the start back, adding a month and subtracting a day lands on the last day
            // of that same month, whatever its length. That day is then formatted with 23:59.
            time = Convert.ToDateTime(StartTime);
            time = time.AddMonths(1);
            time = time.AddDays(-1);
            EndTime = time.ToString("yyyy-MM-dd 23:59");

            // Passes GetClinicAsync to FunctionHelp.InvokeAsyncMethod to fill Clinics.
            FunctionHelp.InvokeAsyncMethod<string>(GetClinicAsync);

            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }

        /// <summary>
        /// 返回键退出页面
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnEscape(object cmdParams)
        {
            // myPage must be set from outside before this command runs.
            myPage.Close();
        }

        /// <summary>
        /// 页面大小
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 页码
        /// </summary>
        public int PageCur { get; set; }

        /// <summary>
        /// 页面跳转
        /// </summary>
        /// <param name="cmdParams"></param>
        private async void OnCmd(object cmdParams)
        {
            // The action is chosen by the sender control's Name property, which is read by
            // reflection.
            ExCommandParameter _Pars = (ExCommandParameter)cmdParams;
            string name = string.Empty;
            foreach (PropertyInfo prop in _Pars.Sender.GetType().GetProperties())
            {
                if (prop.Name == "Name")
                {
                    name = prop.GetValue(_Pars.Sender).ToString();
                    break;
                }
            }
            switch (name)
            {
                case "btnSearch":
                    // 刷新列表
                    PageCur = 1;
                    (myPage as Views.BillR).DgRefresh(1);
                    break;
                case "btnExport":
                    // Cleared so that the wait loop only ends on data from this export.
                    BillAll = null;
                    var exportTask = Task.Run(async () =>
                    {
                        // MultiSearch(-1) switches to the full-list endpoint and stores the result
                        // in BillAll.
                        MultiSearch(-1);
                    });
                    // A time of at least 10 characters contributes its first 10 characters; a
                    // shorter one contributes nothing.
                    string fileName = "返工账单(" + (startTime.Length < 10 ? "" : startTime.Substring(0,10)) + "至" + (endTime.Length >= 10 ? endTime.Substring(0, 10) : "")+ ").xlsx";
                    if (ClinicId != "0")
                    {
                        // Prefixes the company of the first clinic in clinics whose id matches
                        // ClinicId.
                        fileName = clinics.FindFirst(item => item.id == ClinicId).company + "-" + fileName;
                    }
                    // An empty path from DownGet ends the command without exporting.
                    string tag = FunctionHelp.DownGet(fileName);
                    if (tag == "")
                    {
                        return;
                    }               

                    // Yields until BillAll is filled or the task ends, so the window keeps
                    // responding.
                    while (BillAll == null && !exportTask.IsCompleted)
                    {
                        await Task.Yield();
                    }
                    if (BillAll == null)
                    {
                        // No message is shown here; MultiSearch shows a message box itself when
                        // the response code is 0.
                        return;
                    }

                    // foreach keeps walking the array it started with, so rows appended to BillAll
                    // inside the loop are not visited again.
                    foreach (var item in BillAll)
                    {
                        // "1" becomes the full-process label and any other value the design-only
                        // label. Rows added below are built after this, so they carry the label
                        // too.
                        item.type = item.type == "1" ? "全流程" : "仅设计";
                        var tempItem = new OrderInfo[] { };
                        if (item.project != null && item.project.Length != 0)
                        {
                            OrderInfo tempItem2 = null;
                            // An order with three products keeps the first one here. Objects built
                            // from it by cloneObjectFn receive the second and third, which gives
                            // three rows.
                            item.singleProject = item.project[0];
                            for (int i = 1; i < item.project.Length; i++)
                            {
                                tempItem2 = (OrderInfo)FunctionHelp.cloneObjectFn<OrderInfo>(item);
                                tempItem2.singleProject = item.project[i];
                                tempItem = tempItem.Append(tempItem2);
                            }
                        }
                        if (tempItem.Length != 0)
                        {
                            BillAll = BillAll.Append(tempItem);
                        }
                        // After each order's rows are appended, the array is re-sorted by
                        // create_time, so an order's extra rows sit next to rows with the same
                        // time.
                        BillAll = BillAll.OrderBy(i => i.create_time).ToArray();
                    }
                    
                    // Captions and property paths are paired by position. Paths such as
                    // singleProject.title reach into the product chosen for each row.
                    string col = "订单号,患者姓名,医生,门诊名称,产品,牙位,数量,订单类型,创建时间";
                    string bodys = "order,patient_name,doctor_name,company,singleProject.title,singleProject.tooth,singleProject.num,type,create_time";
                    if (FunctionHelp.Export(BillAll, tag, col, bodys, "7"))
                    {
                        FunctionHelp.ShowMsgBox("导出成功！", 2);
                    }
                    else
                    {
                        FunctionHelp.ShowMsgBox("导出失败！", 2);
                    }
                    break;
                default: break;
            }
        }


        /// <summary>
        ///  搜索返工列表
        /// </summary>
        /// <param name="pageCur"></param>
        public int MultiSearch(int pageCur)
        {
            // A page of 0 keeps the current PageCur, and a PageCur still at 0 falls back to 1.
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
            // 初始化账户信息
            HttpValid.Init();
            string url = ("/admin/order/get_return_bill");
            // A page of -1 uses a different endpoint that returns the full list for export.
            if (PageCur == -1)
            {
                url = "/admin/order/return_list";
            }
            int time = 30;
            // With -1 the body asks for page 1, size 100000 and type 1. Otherwise it sends, for
            // example, page 2, size 12 and type 2 when PageCur is 2.
            string body = FunctionHelp.f_get_postbody(
                new string[] { "page", "size", "type", "start_time", "end_time", "uid" },
                new string[] { (PageCur == -1 ? 1 : PageCur).ToString(), (PageCur == -1 ? 100000 : PageSize).ToString(), (PageCur == -1 ? 1 : 2).ToString(), StartTime, EndTime, clinicId }
                );
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, time);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string strs = JsonConvert.SerializeObject(result.data);
                        PageList infoList = JsonConvert.DeserializeObject<PageList>(strs);
                        strs = JsonConvert.SerializeObject(infoList.data);
                        // A full fetch fills BillAll and puts PageCur back to 1, leaving total at
                        // 0. A page fetch fills BillRh and reports the server total.
                        if (PageCur == -1)
                        {
                            BillAll = JsonConvert.DeserializeObject<OrderInfo[]>(strs);
                            PageCur = 1;
                        }
                        else
                        {
                            BillRh = JsonConvert.DeserializeObject<OrderInfo[]>(strs);
                            total = infoList.total;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception becomes an error Result with a fixed message prefix and goes
                // through the code check below.
                result = Result.Error("获取失败！" + e.Message);
            }

            // 错误信息
            if (result.code == 0)
            {
                // When the response code is 0, the message goes into ErrMsg, is shown in a message
                // box, and the method returns 0.
                ErrMsg = result.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return 0;
            }

            return total;
        }


        public async Task<string> GetClinicAsync()
        {
            // Runs the request directly; the empty string carries no data.
            GetClinic("");
            return "";
        }

        /// <summary>
        /// 搜索门诊
        /// </summary>
        /// <returns></returns>
        public void GetClinic(string keywords)
        {
            // Type "0" selects the user list used here as clinics.
            Clinics = GetUserS(keywords, "0");
        }

        /// <summary>
        /// 获取用户列表
        /// </summary>
        /// <returns></returns>
        public AuditInfo[] GetUserS(string keywords, string type)
        {
            // A null keyword is treated as an empty one before the request body is built.
            if(keywords == null)
            {
                keywords = "";
            }
            ErrMsg = "";
            // 初始化账户信息
            HttpValid.Init();
            string url = ("/pc/user/getUserList");
            // Asks for page 1 with at most 20 users of the given type whose details match
            // keywords, so Clinics never holds more than 20 entries.
            string body = FunctionHelp.f_get_postbody(
                new string[] { "type", "keywords", "page", "size", "key_type", "user_type" },
                new string[] { type, keywords, "1", "20", "2", "0" }
                );
            int time = 30;
            AuditInfo[] tempList = null;
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, time);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string strs = JsonConvert.SerializeObject(result.data);
                        PageList infoList = JsonConvert.DeserializeObject<PageList>(strs);
                        strs = JsonConvert.SerializeObject(infoList.data);
                        tempList = JsonConvert.DeserializeObject<AuditInfo[]>(strs);
                    }
                }
            }
            catch (Exception e)
            {
                result = Result.Error("获取列表失败！" + e.Message);
            }

            // 错误信息
            if (result.code == 0)
            {
                ErrMsg = result.msg;
            }
            // Returns null when the request throws or CheckOnLine rejects the code. In that case
            // GetClinic sets Clinics to null.
            return tempList;
        }
    }
}
