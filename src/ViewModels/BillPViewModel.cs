/*
 * Backs a window that lists punishment slips. It holds filter fields bound to the view (designer
 * id, start and end time, page number and size) and loads two things from the server by HTTP POST:
 * the designer list and punishment records. The constructor sets defaults and starts loading the
 * designer list. GetPunish fills PunishInfo with one page, or fills BillAll with every record when
 * the page is -1. The search button resets to page 1 and asks the view to refresh. The export
 * button fetches all records in the background and writes them to an xlsx file at a path the user
 * picks, and request errors end up in ErrMsg.
 */
using PelroLor.Models;
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using PelroLor.Utils;
using KVDictionary = System.Collections.Generic.Dictionary<string, string>;

namespace PelroLor.ViewModels
{
    class BillPViewModel : BindableBase
    {
        /// <summary>
        /// 选中过的值，与下拉多选控件关联
        /// </summary>
        public ArrayList mySelVal = new ArrayList();  

        /// <summary>
        /// 患者姓名
        /// </summary>
        private string patient_name;
        /// <summary>
        /// 患者姓名
        /// </summary>
        public string Patient_name
        {
            get => patient_name;
            set
            {
                // SetProperty stores the value and raises PropertyChanged only when it differs
                // from the current one, which is what lets bound controls refresh.
                SetProperty(ref patient_name, value);
            }
        }

        /// <summary>
        /// 客户类型：doctor医生 | user设计师
        /// </summary>
        private string userType;
        /// <summary>
        /// 客户类型：doctor医生 | user设计师
        /// </summary>
        public string UserType
        {
            get => userType;
            set
            {
                SetProperty(ref userType, value);
            }
        }

        /// <summary>
        /// 订单id
        /// </summary>
        public string OId { get; set; }
        /// <summary>
        /// 返工订单
        /// </summary>
        public string IsReturn { set; get; }
        /// <summary>
        /// 页码
        /// </summary>
        public int PageCur { set; get; }
        /// <summary>
        /// 页面大小
        /// </summary>
        public int PageSize { set; get; }
        /// <summary>
        /// 搜索文字
        /// </summary>
        public string keywords { set; get; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { set; get; }

        /// <summary>
        /// 处罚单列表
        /// </summary>
        private Punish[] punishInfo;

        /// <summary>
        /// 处罚单列表
        /// </summary>
        public Punish[] PunishInfo
        {
            // Holds the single page most recently loaded by GetPunish with a page number other
            // than -1.
            get
            {
                return punishInfo;
            }
            set
            {
                SetProperty(ref punishInfo, value);
            }
        }

        /// <summary>
        /// 全部处罚单
        /// </summary>
        private Punish[] billAll;
        /// <summary>
        /// 全部处罚单
        /// </summary>
        public Punish[] BillAll
        {
            get
            {
                return billAll;
            }
            set
            {
                // OnCmd sets this to null before an export, then polls it until it becomes
                // non-null, so that it knows the full list has arrived.
                SetProperty(ref billAll, value);
            }
        }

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
        /// 设计师id
        /// </summary>
        private string desId;
        /// <summary>
        /// 设计师id
        /// </summary>
        public string DesId
        {
            // "0" means no designer is selected. GetPunish still sends it as sid, and OnCmd then
            // leaves the designer name off the export file name.
            get => desId;
            set
            {
                SetProperty(ref desId, value);
            }
        }


        /// <summary>
        /// 所有设计师列表
        /// </summary>
        private DesInfo[] desInfoAll;
        /// <summary>
        /// 所有设计师列表
        /// </summary>
        public DesInfo[] DesInfoAll
        {
            get
            {
                return desInfoAll;
            }
            set
            {
                // Filled by GetDesigner. The export looks up the selected designer's name here by
                // id.
                SetProperty(ref desInfoAll, value);
            }
        }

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
                // Cleared at the start of each request and set to the server message when the
                // response code is 0.
                SetProperty(ref errMsg, value);
            }
        }

        /// <summary>
        /// 窗口
        /// </summary>
        public Window myPage = null;

        /// <summary>
        /// 弹窗回调
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }

        // 我的参数
        private string selCheck = "";
        /// <summary>
        /// 我的参数
        /// </summary>
        public string SelCheck
        {
            get => selCheck;
            set
            {
                SetProperty(ref selCheck, value);
            }
        }

        /// <summary>
        /// 标题
        /// </summary>
        private string myTitle = "";
        /// <summary>
        /// 标题
        /// </summary>
        public string MyTitle
        {
            get => myTitle;
            set
            {
                SetProperty(ref myTitle, value);
            }
        }

        /// <summary>
        /// 返回键退出页面
        /// </summary>
        public DelegateCommand<object> MyEscape { get; set; }
        private void OnEscape(object cmdParams)
        {
            // myPage is assigned from outside this class and must be set before this command or
            // the search button runs.
            myPage.Close();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public BillPViewModel()
        {
            PageSize = 10;
            PageCur = 1;
            // Defaults to the no-designer value described on DesId.
            DesId = "0";
            // Empty strings rather than null keep the Length checks in the export file name
            // working. With both times empty, the name comes out as "处罚单(至).xlsx".
            StartTime = "";
            EndTime = "";
            UserType = LoginInfo.CurrentUser.UserType;

            // Hands GetDesignerAsync to FunctionHelp.InvokeAsyncMethod to load the designer list.
            // The commands below are created without waiting for the list.
            FunctionHelp.InvokeAsyncMethod<string>(GetDesignerAsync);

            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }

        /// <summary>
        /// 获取设计师
        /// </summary>
        public async Task<string> GetDesignerAsync()
        {
            // Runs the request directly; the returned empty string carries no data.
            GetDesigner("");
            return "";
        }
        public void GetDesigner(string keywords)
        {
            Result result = null;
            ErrMsg = "";
            HttpValid.Init();
            string url = ("/pc/audit/getDesignerPageList");
            int time = 30;
            // Asks for page 1 with up to 2000 designers whose name matches keywords. The
            // constructor passes an empty string.
            string body = FunctionHelp.f_get_postbody(
                new string[] { "page", "size", "name" },
                new string[] { "1", "2000", keywords }
                );

            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, time);
                if (result != null)
                {
                    // Only a code that CheckOnLine accepts updates DesInfoAll; otherwise the
                    // previous list stays.
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        // The untyped data is serialized back to JSON and read as a PageList, and
                        // its data is read the same way as DesInfo[].
                        string strs = JsonConvert.SerializeObject(result.data);
                        PageList infoList = JsonConvert.DeserializeObject<PageList>(strs);
                        int total = infoList.total;
                        strs = JsonConvert.SerializeObject(infoList.data);
                        DesInfoAll = JsonConvert.DeserializeObject<DesInfo[]>(strs);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception becomes an error Result whose message starts with a fixed prefix,
                // so it is handled by the code check below.
                result = Result.Error("获取设计师列表失败！" + e.Message);
            }

            // 错误信息
            if (result.code == 0)
            {
                // When the response code is 0, the server message is copied into ErrMsg for the
                // view.
                ErrMsg = result.msg;
                return;
            }
        }        

        /// <summary>
        /// 页面跳转
        /// </summary>
        /// <param name="cmdParams"></param>
        private async void OnCmd(object cmdParams)
        {
            // The action is chosen by the sender control's Name property, which is read by
            // reflection; a sender with no Name leaves name empty.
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
            // Names other than btnSearch and btnExport do nothing.
            switch (name)
            {
                case "btnSearch":
                    // 刷新列表
                    PageCur = 1;
                    (myPage as Views.BillP).DgRefresh(1);
                    break;
                case "btnExport":
                    // Cleared so that the wait loop below only stops for the newly fetched list.
                    BillAll = null;
                    // GetPunish(-1, 0) asks for page 1 with a size of 100000 and stores the result
                    // in BillAll. The type is 0. It runs on a pool thread while the user picks a
                    // file.
                    Task fetch = Task.Run(async () =>
                    {
                        GetPunish(-1, 0);
                    });
                    // A time of at least 10 characters contributes its first 10 characters; a
                    // shorter one contributes nothing.
                    string fileName = "处罚单(" + (startTime.Length < 10 ? "" : startTime.Substring(0,10)) + "至" + (endTime.Length >= 10 ? endTime.Substring(0, 10) : "")+ ").xlsx";
                    if (desId != "0")
                    {
                        // Prefixes the name of the first designer in desInfoAll whose id equals
                        // desId.
                        fileName = desInfoAll.FindFirst(item => item.id == desId).name + "-" + fileName;
                    }
                    // DownGet returns the target path. An empty result ends the command without
                    // exporting, while the background fetch still runs and fills BillAll.
                    string tag = FunctionHelp.DownGet(fileName);
                    if(tag == "")
                    {
                        return;
                    }               

                    // Yields back to the caller's context until BillAll is filled or the fetch
                    // task ends, so the window stays responsive while it waits.
                    while (BillAll == null && !fetch.IsCompleted)
                    {
                        await Task.Yield();
                    }
                    // The task can finish without filling BillAll, for example when the request
                    // throws or the code is not accepted.
                    if (BillAll == null)
                    {
                        FunctionHelp.ShowMsgBox("导出失败！", 2);
                        return;
                    }
                    // Captions and Punish property names are paired by position in these comma
                    // lists. Export receives both, along with "4".
                    string col = "订单号,设计师,审核员,处罚金额,时间";
                    string bodys = "order,designer_name,admin_name,money,create_time";
                    if (FunctionHelp.Export(BillAll, tag, col, bodys, "4"))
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
        /// 获取处罚列表
        /// </summary>
        /// <returns></returns>
        public int GetPunish(int pageCur, int ltype)
        {
            // A page of 0 keeps the current PageCur; any other value, including -1 for a full
            // fetch, replaces it.
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            ErrMsg = "";
            // 初始化账户信息
            HttpValid.Init();
            string url = "";
            url = ("/admin/punish/getPunishLsit");
            int time = 30;
            int total = 0;
            // With PageCur -1 the body asks for page 1 with a size of 100000. Otherwise it sends
            // PageCur and PageSize; for example, PageCur 3 with PageSize 10 sends page "3" and
            // size "10".
            string body = FunctionHelp.f_get_postbody(
                new string[] { "page", "size", "sid", "start_time", "end_time", "type" },
                new string[] { (PageCur == -1 ? 1 : PageCur).ToString(), (PageCur == -1 ? 100000 : PageSize).ToString(), DesId, StartTime, EndTime, ltype.ToString() }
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
                        total = infoList.total;
                        strs = JsonConvert.SerializeObject(infoList.data);
                        // A full fetch goes to BillAll for export; a normal page goes to
                        // PunishInfo for the grid.
                        if (PageCur == -1)
                        {
                            BillAll = JsonConvert.DeserializeObject<Punish[]>(strs);
                        }
                        else
                        {
                            PunishInfo = JsonConvert.DeserializeObject<Punish[]>(strs);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = Result.Error("获取处罚列表失败！" + e.Message);
                total = 0;
                // On an exception this returns 0 at once, before the ErrMsg step.
                return total;
            }

            // 错误信息
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                // When the response code is 0, it returns 0 and the server message appears in
                // ErrMsg.
                return 0;
            }

            // The server's total record count, used for paging. It is 0 when CheckOnLine rejected
            // the code.
            return total;
        }
    }
}
