/*
 * Runs an order-audit page. On construction it loads the auditor list and a set of reminder
 * counters from the server. It then fetches paged order lists filtered by status, type, return,
 * urgency, keyword, staff, clinic or auditor, and turns button clicks from the page into server
 * calls that change an order's state. Results land in bindable properties (OrderSh, OrderJd,
 * Auditors, the MsgNum counters, ErrMsg), so the view follows through change notification. The
 * view model reaches back to its page through myPage, which is cast to OrderAudit for refresh,
 * selection, context and messaging calls; SetMsg skips those calls while myPage is null, and the
 * other paths cast it directly.
 */
using Prism.Commands;
using Prism.Mvvm;

using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Newtonsoft.Json;

using PelroLor.Views;
using PelroLor.Models;
using PelroLor.Utils;
using System.IO;
using ImTools;
using File = System.IO.File;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// BindableBase's SetProperty stores the value and raises PropertyChanged only when it differs
    /// from the current one, so writing an equal value causes no view update.
    /// </summary>
    class OrderAuditViewModel : BindableBase
    {
        private UserInfo[] auditors;
        /// <summary>
        /// OrderJd holds the list that GetJd requests with status=1, and OrderSh holds the page
        /// that GetOrder requests. setOrder moves an entry from the first array into the second.
        /// </summary>
        private OrderInfo[] orderJd, orderSh;
        private string _SelId;
        private string _filter, _filterB;
        /// <summary>
        /// For each of these, the value "9" means no filter: the matching query parameter is left
        /// out of the order-list URLs.
        /// </summary>
        private string _type, _is_return, _is_urgent;

        private int needRef;
        /// <summary>
        /// These are filled from the tips endpoint by SetMsg. MsgNum345, MsgNum67 and MsgNum112 are
        /// sums that SetMsg keeps in step with their parts.
        /// </summary>
        private int msgNum1, msgNum2, msgNum3, msgNum4, msgNum5,msgNum345, msgNum6, msgNum7, msgNum67, msgNum8, msgNum9, msgNum10, msgNum11, msgNum12, msgNum112;

        private string errMsg;
        private int showBanner;
        public Page myPage;
        private System.Drawing.Brush mybrush;
        private string mybrushA;
        public UserInfo[] Auditors
        {
            get => auditors;
            set => SetProperty(ref auditors, value);
        }
        public OrderInfo[] OrderJd
        {
            get => orderJd;
            set => SetProperty(ref orderJd, value);
        }
        public OrderInfo[] OrderSh
        {
            get => orderSh;
            set => SetProperty(ref orderSh, value);
        }
        /// <summary>
        /// Sent as sid when keytype is "4" and as fid when keytype is "5"; GetOrder ignores it
        /// otherwise.
        /// </summary>
        public string filterId { get; set; }
        public string SelId
        {
            get => _SelId;
            set => SetProperty(ref _SelId, value);
        }

        /// <summary>
        /// Sent as the status of the order list. ShowInfor also reads it to pick the detail mode,
        /// OnCmd sends "10" to the punishment page, and "3" on page 1 makes GetOrder load the
        /// OrderJd list too.
        /// </summary>
        public string filter { 
            get => _filter;
            set
            {
                SetProperty(ref _filter, value);
            }
        }
        public string filterB {
            get => _filterB; 
            set => SetProperty(ref _filterB, value);
        }
        public string type {
            get => _type;
            set => SetProperty(ref _type, value);
        }
        public string is_return {
            get => _is_return;
            set => SetProperty(ref _is_return, value);
        }
        public string is_urgent {
            get => _is_urgent;
            set => SetProperty(ref _is_urgent, value);
        }

        /// <summary>
        /// keywords goes into both list URLs unchanged. OnCmd resets keytype to "0" on every
        /// command and sets it from the search button's Tag.
        /// </summary>
        public string keywords { get; set; }
        public string keytype { get; set; }
        public int NeedRef
        {
            get => needRef;
            set => SetProperty(ref needRef, value);
        }
        public int MsgNum1
        {
            get => msgNum1;
            set => SetProperty(ref msgNum1, value);
        }
        public int MsgNum2
        {
            get => msgNum2;
            set => SetProperty(ref msgNum2, value);
        }
        public int MsgNum3
        {
            get => msgNum3;
            set => SetProperty(ref msgNum3, value);
        }
        public int MsgNum4 {
            get => msgNum4;
            set => SetProperty(ref msgNum4, value);
        }
        public int MsgNum5 {
            get => msgNum5;
            set => SetProperty(ref msgNum5, value);
        }
        public int MsgNum345
        {
            get => msgNum345;
            set => SetProperty(ref msgNum345, value);
        }
        public int MsgNum6
        {
            get => msgNum6;
            set => SetProperty(ref msgNum6, value);
        }
        public int MsgNum7
        {
            get => msgNum7;
            set => SetProperty(ref msgNum7, value);
        }
        public int MsgNum67 {
            get => msgNum67;
            set => SetProperty(ref msgNum67, value);
        }
        public int MsgNum8
        {
            get => msgNum8;
            set => SetProperty(ref msgNum8, value);
        }
        public int MsgNum9
        {
            get => msgNum9;
            set => SetProperty(ref msgNum9, value);
        }
        public int MsgNum10
        {
            get => msgNum10;
            set => SetProperty(ref msgNum10, value);
        }
        public int MsgNum11
        {
            get => msgNum11;
            set => SetProperty(ref msgNum11, value);
        }
        public int MsgNum12
        {
            get => msgNum12;
            set => SetProperty(ref msgNum12, value);
        }
        public int MsgNum112
        {
            get => msgNum112;
            set => SetProperty(ref msgNum112, value);
        }

        public string OId { get; set; }
        public string IsReturn { get; set; }
        /// <summary>
        /// GetJd resets PageSize to 10 before building its URL. GetOrder turns a PageCur of 0 into
        /// 1.
        /// </summary>
        public int PageSize { get; set; }
        public int PageCur { get; set; }
        public string ErrMsg
        {
            get => errMsg;
            set => SetProperty(ref errMsg, value);
        }
        public int ShowBanner
        {
            get => showBanner;
            set => SetProperty(ref showBanner, value);
        }
        /// <summary>
        /// Bound to the page's buttons; OnCmd tells them apart by the sender's Name property.
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }
        public ICommand MouseDouble { get; set; }
        public System.Drawing.Brush MyBrush
        {
            get => mybrush;
            set
            {
                SetProperty(ref mybrush, value);
            }
        }
        public string MyBrushA
        {
            get => mybrushA;
            set
            {
                SetProperty(ref mybrushA, value);
            }
        }        
        public LoginInfo userInfo { get; set; }

        /// <summary>
        /// The defaults match the sentinels GetOrder checks: "9" leaves type, is_return and
        /// is_urgent out of the query, SelId "0" leaves out audit_id, keytype "0" selects the
        /// keyword form of the URL, and filter "3" is the first status requested.
        /// </summary>
        public OrderAuditViewModel()
        {
            MyBrush = System.Drawing.Brushes.Green;
            MyBrushA = "Green";

            ShowBanner = 1;
            PageSize = 10;
            filter = "3";
            keywords = "";
            keytype = "0";
            NeedRef = 0;
            SelId = "0";
            type = "9";
            is_return = "9";
            is_urgent = "9";
            MyCmd = new DelegateCommand<object>(OnCmd);
            userInfo = LoginInfo.CurrentUser;
            // GetAlertMsg can reach SetMsg before myPage is assigned; in that case SetMsg updates
            // the counters and returns before touching the page.
            FunctionHelp.InvokeAsyncMethod<string>(GetAlertMsg);
            FunctionHelp.InvokeAsyncMethod<string>(GetShr);
        }
        /// <summary>
        /// Posts type=2 to the auditor-list endpoint. On an online result code it builds Auditors
        /// from the current user first, followed by the returned users, appended to whatever the
        /// array already holds.
        /// </summary>
        private async Task<String> GetShr()
        {
            ErrMsg = "";
            HttpValid.Init();
            string _url = "/pc/audit/getAuditList";
            int _limittime = 30;

            string[] _pbmc = { "type" };
            string[] _pbnr = { "2" };

            string _body = FunctionHelp.f_get_postbody(_pbmc, _pbnr);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(_url, LoginInfo.CurrentUser.post_token, _body, _limittime);
                if (res!= null && FunctionHelp.CheckOnLine(res.code))
                {
                    try
                    {
                        // res.data is re-serialized and then deserialized to convert the loosely
                        // typed payload into UserInfo[].
                        var mydata = JsonConvert.DeserializeObject<UserInfo[]>(JsonConvert.SerializeObject(res.data));
                        UserInfo newinfo = new UserInfo();
                        newinfo.id = LoginInfo.CurrentUser.id;
                        newinfo.name = LoginInfo.CurrentUser.name;
                        // Append returns a new array rather than changing the old one, so each
                        // step is assigned back to raise change notification.
                        Auditors = Auditors.Append<UserInfo>(newinfo);
                        Auditors = Auditors.Append<UserInfo>(mydata);
                    }
                    catch(Exception e1)
                    {
                        errMsg = e1.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                // A thrown request becomes a Result carrying the message, so the exception does
                // not escape the async method and the code check below can still run.
                res = Result.Error("获取审核人员列表失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return "";
            }
            return "";
        }
        
        /// <summary>
        /// Closes any page registered as PunishDPg before opening a PunishD for the selected OId,
        /// attached to myPage.
        /// </summary>
        public void GoPunish()
        {
            FunctionHelp.CloseOpen("PunishDPg");          
            FunctionHelp.showInfo2(new PunishD(OId, "0"), myPage);
        }
        /// <summary>
        /// Closes the chat, image preview and three order-detail pages, then opens the detail for
        /// OId in a mode chosen from filter. It then asks the window's MainViewModel to refresh the
        /// alert count for that order before showing the page.
        /// </summary>
        public void ShowInfor(string IsReturn,string TestR)
        {
            FunctionHelp.CloseOpen("ChatPg");
            FunctionHelp.CloseOpen("ImagePrevPg");
            FunctionHelp.CloseOpen("OrderDetailPg");
            FunctionHelp.CloseOpen("OrderTDetailPg");
            FunctionHelp.CloseOpen("OrderRDetailPg");

            // Detail mode follows filter: "6" gives "2", "7" gives "3", and any other value, for
            // example "3", keeps "1".
            string pd = "1";
            if (filter == "6")
                pd = "2";
            if (filter == "7")
                pd = "3";

            var rr=FunctionHelp.showOrderDRT(OId,pd, "0", myPage, IsReturn, TestR);
            var win = FunctionHelp.GetWindow(myPage);
            if(win!=null)
            {
                (win.DataContext as MainViewModel).RefAlertNum(OId);
            }
            FunctionHelp.showInfo(rr, myPage, null);
        }  
        /// <summary>
        /// Posts an empty start_time to the tips endpoint. It passes the twelve counts to SetMsg in
        /// this order: audit_num, wt_dsh_num, dw_sh_num, dw_sjs_num, dw_jgc_num, djd_sjs_num,
        /// djd_jgc_num, take_num, return_num, rework_num, ds_failed_num, ds_audit_num.
        /// </summary>
        public async Task<String> GetAlertMsg()
        {
            ErrMsg = "";
            HttpValid.Init();
            string _url = "/pc/index/getTips";
            int _limittime = 30;

            string[] _pbmc = { "start_time" };
            string[] _pbnr = { "" };

            string _body = FunctionHelp.f_get_postbody(_pbmc, _pbnr);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(_url, LoginInfo.CurrentUser.post_token, _body, _limittime);
                if (res!= null && FunctionHelp.CheckOnLine(res.code))
                {
                    var mydata = JsonConvert.DeserializeObject<AlertNum>(JsonConvert.SerializeObject(res.data));
                    SetMsg(mydata.audit_num, mydata.wt_dsh_num, mydata.dw_sh_num, mydata.dw_sjs_num, mydata.dw_jgc_num, mydata.djd_sjs_num, mydata.djd_jgc_num,
                        mydata.take_num, mydata.return_num, mydata.rework_num, mydata.ds_failed_num, mydata.ds_audit_num);
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取提醒信息失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
            }
            return "";
        }
        /// <summary>
        /// Stores the twelve counts and three sums, then drives the page: it reloads the page's
        /// data when counter 1 or 8 changed, and enables or disables the check state depending on
        /// whether counter 8 is positive.
        /// </summary>
        public void SetMsg(int _msgNum1, int _msgNum2, int _msgNum3, int _msgNum4, int _msgNum5,
            int _msgNum6, int _msgNum7,int _msgNum8, int _msgNum9, int _msgNum10,
            int _msgNum11, int _msgNum12)
        {
            int badJd = 0;
            // This comparison has to run before the assignments below overwrite MsgNum1 and
            // MsgNum8. For example, stored MsgNum1=4 and new value 5 set badJd to 1 even if every
            // other count is unchanged.
            if (MsgNum1!=_msgNum1 || MsgNum8!=_msgNum8) //自动刷新绑定时用
            {
                badJd = 1;
            }
            MsgNum1 = _msgNum1;
            MsgNum2 = _msgNum2;
            MsgNum3 = _msgNum3;
            MsgNum4 = _msgNum4;
            MsgNum5 = _msgNum5;
            // For example, counts 3, 4 and 5 of 1, 2 and 0 give MsgNum345 = 3.
            MsgNum345 = _msgNum3 + _msgNum4 + _msgNum5;

            MsgNum6 = _msgNum6;
            MsgNum7 = _msgNum7;
            MsgNum67 = _msgNum6 + _msgNum7;

            MsgNum8 = _msgNum8;
            MsgNum9 = _msgNum9;
            MsgNum10 = _msgNum10;
            MsgNum11 = _msgNum11;
            MsgNum12 = _msgNum12;
            MsgNum112 = _msgNum11 +_msgNum12; 

            // The counters above are always updated; only the page calls below depend on a page
            // being attached.
            if (myPage == null)
                return;
            if (badJd == 1)
            {
                ((myPage as OrderAudit)).DealBack(2);//获取新的数据显示
            }

            // Uses the value just stored, so a counter 8 of 0 calls DisCheck and any positive
            // count calls EnCheck.
            if(MsgNum8>0)
            {
                ((myPage as OrderAudit)).EnCheck();//全选预审中的
            }
            else
            {
                ((myPage as OrderAudit)).DisCheck();
            }

        }
        /// <summary>
        /// Finds the sender's Name by reflection and switches on it. Cases that break fall through
        /// to DealBack(1) at the end to refresh the page, and cases that return skip that refresh.
        /// </summary>
        private void OnCmd(object cmdParams)//点击按钮时触发
        {
            ExCommandParameter parameter = (ExCommandParameter)cmdParams;
            String cmd = string.Empty;
            // When the sender has no Name property, cmd stays empty, no case matches, and only the
            // closing DealBack(1) runs.
            foreach (PropertyInfo prop in parameter.Sender.GetType().GetProperties())
            {
                if (prop.Name == "Name")
                {
                    cmd = prop.GetValue(parameter.Sender).ToString();
                    break;
                }
            }
            keytype = "0";
            switch (cmd)
            {
                case "btnSearch1":
                case "btnSearch2":
                case "btnSearch3":
                    // A Tag of "1", "2" or "3" picks the patient name, clinic name or doctor name
                    // prompt; any other tag keeps the bare prompt but is still used as key_type.
                    keytype = ((parameter.Sender as Button).Tag).ToString();
                    string tips = "请输入";
                    switch (keytype)
                    {
                        case "1":
                            tips += "病人姓名：";
                            break;
                        case "2":
                            tips += "诊所名称：";
                            break;
                        case "3":
                            tips += "医生姓名：";
                            break;
                        default:
                            break;
                    }
                    var rr= FunctionHelp.ShowPrompt(tips, "",parameter.Sender);
                    // A result code of 0 returns without changing keywords and without refreshing
                    // the page.
                    if (rr.code == 0)
                        return;
                    keywords = rr.data.ToString();
                    break;
                case "btnAudit1":
                    OId = parameter.Parameter.ToString();
                    // A button labelled "处理" hands itself to the page's OpenContext and stops
                    // there, without opening details or refreshing.
                    var ss= (parameter.Sender as Button).Content.ToString();
                    if(ss=="处理")
                    {
                        (myPage as OrderAudit).OpenContext(parameter.Sender as Button);
                        return;
                    }
                    if (filter == "10")//惩罚记录
                    {
                        GoPunish();
                        return;
                    }
                    // The row's OrderInfo comes from the button's DataContext and supplies
                    // is_return and is_testr for the detail page.
                    OrderInfo sob= ((parameter.Sender as Button).DataContext as OrderInfo);
                    
                    if (!string.IsNullOrEmpty(OId))
                    {
                        ShowInfor(sob.is_return, sob.is_testr);
                    }
                    return;
                case "btnAudit2":
                    OId = parameter.Parameter.ToString();
                    var ss1= (parameter.Sender as Button).Content.ToString();
                    // Only the "接单" label triggers setOrder. The case returns in every branch, so
                    // the page is not refreshed here; setOrder changes the two lists locally
                    // instead.
                    if(ss1=="接单")
                    {
                        setOrder();
                    }
                    return;
                // The ask and delete cases do not assign OId, so SaveStatus posts whatever id an
                // earlier command stored.
                case "btnask":
                    SaveStatus("ask");
                    break;
                case "btndel":
                    SaveStatus("del");
                    break;
                case "btnrevert":
                    OId = parameter.Parameter.ToString();
                    // Only an explicit true proceeds. A false or null answer skips the request and
                    // falls through to the page refresh.
                    bool? isChe = FunctionHelp.showConfirm("确定要取消吗?",parameter.Sender);
                    string myst = "revert";
                    if (isChe == true)
                    {
                        var wtypek = (parameter.Sender as Button).Content.ToString();
                        var _ssob = (parameter.Sender as Button).DataContext as OrderInfo;

                        // The button label selects the action: "取消待问" gives cancelAsk, "取消删除"
                        // gives cancelDel, and any other label gives revert.
                        switch (wtypek)
                        {
                            case "取消待问":
                                myst = "cancelAsk";
                                break;
                            case "取消删除":
                                myst = "cancelDel";                                
                                break;
                            default:
                                myst = "revert";
                                break;
                        }
                        SaveStatus(myst);
                        // After any cancel other than cancel-delete, the order's detail reopens
                        // with IsReturn "0".
                        if (wtypek != "取消删除")
                        {
                            ShowInfor("0", _ssob.is_testr);
                        }
                    }
                    break;
                // Closes OrderPrintPg and opens a print page for the clicked id; returning here
                // skips the list refresh.
                case "btnjgd":
                    FunctionHelp.CloseOpen("OrderPrintPg");
                    FunctionHelp.showInfo2(new OrderPrint(parameter.Parameter.ToString(),0), myPage);
                    return;
            }
            (myPage as OrderAudit).DealBack(1);
        }

        /// <summary>
        /// 保存状态
        /// </summary>
        /// <param name="mystatus"></param>
        private void SaveStatus(string mystatus)
        {
            // Maps the status word to an endpoint, then posts id=OId. After the request it
            // refreshes the page with DealBack(1) and shows res.msg in a message box.
            ErrMsg = "";
            HttpValid.Init();
            string _url = "";
            switch (mystatus)
            {
                case "ask":
                    _url = "/pc/order/askOthers";
                    break;
                case "del":
                    _url = "/api/order/delete";
                    break;
                case "stop":
                    _url = "/pc/audit/setStop";
                    break;
                case "revert":
                    _url = "/pc/audit/revert";
                    break;
                case "cancelAsk":
                    _url = "/pc/order/cancelAsk";
                    break;
                case "cancelDel":
                    _url = "/pc/audit/revertDel";
                    break;
            }
            int _limittime = 30;

            string[] _pbmc = { "id" };
            string[] _pbnr = { OId};

            string _body = FunctionHelp.f_get_postbody(_pbmc, _pbnr);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(_url, LoginInfo.CurrentUser.post_token, _body, _limittime);
                if (res!= null && FunctionHelp.CheckOnLine(res.code))
                {
                    // On an online result code, the server's message is replaced by the fixed
                    // success text shown in the box below.
                    res.msg = "操作成功！";
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("保存状态失败！" + ex.Message);
            }
            (myPage as OrderAudit).DealBack(1);

            FunctionHelp.ShowMsgBox(res.msg, 1);
        }

        /// <summary>
        /// 接单
        /// </summary>
        private async Task<String> DealJd()
        {
            // Posts id=OId with type=1 to the set-order endpoint. On an online result code it sets
            // the success text, decrements MsgNum8 locally and calls SendMain with an empty
            // string.
            ErrMsg = "";
            HttpValid.Init();
            string _url = "/pc/audit/setOrder";
            int _limittime = 30;

            string[] _pbmc = { "id","type" };
            string[] _pbnr = { OId,"1" };

            string _body = FunctionHelp.f_get_postbody(_pbmc, _pbnr);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(_url, LoginInfo.CurrentUser.post_token, _body, _limittime);
                if (res!= null && FunctionHelp.CheckOnLine(res.code))
                {
                    res.msg = "接单成功！";
                    // Goes through the property, so the bound counter updates at once; SetMsg is
                    // not called, so EnCheck and DisCheck are not rerun.
                    MsgNum8--;
                    (myPage as OrderAudit).SendMain("");
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("接单失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                OrderSh = OrderSh.RemoveAt(0);//已处理的删除

                (myPage as OrderAudit).SendMain(res.msg);
            }
            return "";
        }
        /// <summary>
        /// Moves the order from OrderJd into OrderSh before the server confirms. It stamps the
        /// current user as auditor, sets status "2" with its display name, and puts it at the front
        /// of OrderSh. DealJd then sends the request, even when OrderJd was empty.
        /// </summary>
        private void setOrder()
        {
            if (OrderJd != null && OrderJd.Length>0)
            {
                var mob = OrderJd.FindFirst(item=>item.id==OId);
                // Remove returns a new array without mob, and the assignment raises change
                // notification for OrderJd.
                OrderJd = OrderJd.Remove(mob);//删除
                mob.audit_id = LoginInfo.CurrentUser.id;
                mob.auditor = new DesInfo() { id=LoginInfo.CurrentUser.id,name= LoginInfo.CurrentUser.name };
                mob.status = "2";
                mob.status_name = "审核中";
                var newOr = new[] { mob };

                    // This check keeps one order from appearing twice in OrderSh when it is
                    // already on the page, for example after a second click.
                    if(OrderSh.FindFirst(item => item.id == OId)==null)
                        OrderSh = newOr.Append(OrderSh);
            }
            FunctionHelp.InvokeAsyncMethod<string>(DealJd);
        }

        /// <summary>
        /// 获取接单数据
        /// </summary>
        /// <returns>返回数据总数</returns>
        public int GetJd()
        {
            // Requests status=1 with sid=0. For example, with empty keywords, keytype "0" and
            // PageCur 1, the base query is
            // keywords=&key_type=0&size=10&page=1&sid=0&status=1&start_time=&end_time=. Returns
            // the server's total, or 0 on any failure.
            PageSize = 10;
            ErrMsg = "";
            HttpValid.Init();
            string _url = "/pc/audit/getOrderList?keywords=" + keywords + "&key_type=" + keytype +"&size=" + PageSize + "&page=" + PageCur+ "&sid=0&status=1&start_time=&end_time=";
            if(type!="9")
            {
                _url += "&type=" + type;
            }
            if(is_return!="9")
            {
                _url += "&is_return=" + is_return;
            }
            if (is_urgent != "9")
            {
                _url += "&is_urgent=" + is_urgent;
            }
            int _limittime = 30;
            int _total = 0;
            Result res = null;
            try
            {
                res = HttpValid.HttpGet(_url, LoginInfo.CurrentUser.post_token, _limittime);
                // Cleared once the request returns, so a non-online result leaves an empty list
                // rather than the previous one.
                OrderJd = new OrderInfo[] { };
                if (res!= null && FunctionHelp.CheckOnLine(res.code))
                {
                    var mydata = JsonConvert.DeserializeObject<OrderM>(JsonConvert.SerializeObject(res.data));
                    _total = mydata.total;
                    OrderJd = mydata.data;
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取接单列表失败！" + ex.Message);
                return 0;
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return 0;
            }
            return _total;
        }
        /// <summary>
        /// 获取的状态
        /// </summary>
        /// <param name="pageCur">如果是0，就是下一页</param>
        /// <returns></returns>
        public int GetOrder(int pageCur)
        {
            if (pageCur!=0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0)
            {
                PageCur = 1;
            }
            ErrMsg = "";
            string _url = "/pc/audit/getOrderList?keywords=" + keywords + "&key_type=" + keytype + "&size=" + PageSize + "&page=" + PageCur + "&sid=0&status=" + filter + "&start_time=&end_time=";
            // Keytypes "4" and "5" replace the whole URL, dropping keywords and key_type. For
            // example, keytype "5" with filterId "12" sends fid=12 together with size, page and
            // status.
            if(keytype=="4")//员工
            {
                _url = "/pc/audit/getOrderList?size=" + PageSize + "&page=" + PageCur + "&sid=" + filterId + "&status=" + filter + "&start_time=&end_time=";
            }
            if (keytype == "5")//诊所
            {
                _url = "/pc/audit/getOrderList?size=" + PageSize + "&page=" + PageCur + "&fid=" + filterId + "&status=" + filter + "&start_time=&end_time=";
            }

            if (type != "9")
            {
                _url += "&type=" + type;
            }
            if (is_return != "9")
            {
                _url += "&is_return=" + is_return;
            }
            if (is_urgent != "9")
            {
                _url += "&is_urgent=" + is_urgent;
            }
            // Any SelId other than "0" limits the list to that auditor's orders.
            if (SelId != "0")
            {
                _url += "&audit_id=" + SelId;
            }
            int _limittime = 30;
            int _total = 0;
            Result res = null;
            try
            {
                _total = 0;
                OrderSh = new OrderInfo[] { };
                // When GetCache returns a nonempty string for "AuditOrder", that JSON is parsed as
                // the Result in place of a server request, and the Cache\AuditOrder.config file is
                // deleted if present.
                var mycache1 = FunctionHelp.GetCache("AuditOrder");
                if (mycache1 != "")
                {
                    res = JsonConvert.DeserializeObject<Result>(mycache1);
                    if (File.Exists("Cache\\AuditOrder.config"))
                    {
                        File.Delete("Cache\\AuditOrder.config");
                    }
                }
                else
                {
                    // Init runs only on the network branch; the cached branch makes no HTTP call.
                    HttpValid.Init();                   
                    res = HttpValid.HttpGet(_url, LoginInfo.CurrentUser.post_token, _limittime);
                }
                if ( res!= null && FunctionHelp.CheckOnLine(res.code))
                {
                    var mydata = JsonConvert.DeserializeObject<OrderM>(JsonConvert.SerializeObject(res.data));
                    _total = mydata.total;
                    OrderSh = mydata.data;
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取订单列表失败！" + ex.Message);
                return 0;
            }
            // On a result code of 0, the message is shown through ErrMsg and logged together with
            // the URL that was built.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                FunctionHelp.Log("GetOrder", _url + "/" + ErrMsg);
                return 0;
            }
            // OrderJd is loaded only for status "3" on the first page and emptied otherwise. For
            // example, filter "3" with PageCur 2 leaves OrderJd empty.
            if (filter == "3" && PageCur==1)
            {
                GetJd();
            }
            else
            {
                OrderJd = new OrderInfo[] { };
            }

            return _total;
        }
    }
}
