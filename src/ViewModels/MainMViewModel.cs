/*
 * Backs the main window with bindable state (tabs, the message list, two order lists, alert
 * counters, consultation rooms) and the calls to the server that fill it. The constructor reads
 * the logged-in user from LoginInfo, picks entry labels by user type and starts four loads in the
 * background. Each request goes through HttpValid with the user's post_token and returns a Result;
 * its data is serialized back to JSON and read into model types, and code 0 marks a failure that
 * ends up in ErrMsg. The message list pages through CurPageM and GetMessage. The order lists page
 * through Filter, CurPageO12 and CurPageO14 and GetOrder. MyCmd either loads the next page or
 * dispatches on the sender's Name, and mywin must hold the MainM window before PlayV, RefAlertMsg,
 * ComputeMsgNum or CheckLoaded run.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Xml.Linq;
using ImTools;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using PelroLor.Utils;
using PelroLor.Models;
using PelroLor.Views;
using PelroLor.UserCtrl;
using LiveCharts.Wpf;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using Newtonsoft.Json.Linq;
using System.Security.Policy;
using System.Drawing.Imaging;
using System.Printing;
using System.Drawing.Printing;
using ZXing;
using ZXing.QrCode;
using System.IO;
using Newtonsoft.Json;
using System.Data;
using System.Windows.Documents;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Media.Animation;
using System.Net.Http.Headers;
using System.Threading.Channels;
using PelroLor.ViewModels;
using System.Windows.Resources;
using Microsoft.Win32;
using System.IO.Packaging;
using System.Windows.Xps.Packaging;
using File = System.IO.File;
using Result = PelroLor.Utils.Result;

namespace PelroLor.ViewModels
{
    class MainMViewModel : BindableBase
    {
        /// <summary>
        /// Selected tab: 1 is the message list, 2 the completed orders (Filter "0"), 3 the
        /// in-progress orders (Filter "12") and 4 recent communication, as SelChange and OnCmd
        /// branch on it.
        /// </summary>
        private int tabIndex;
        public int TabIndex
        {
            get { return tabIndex; }
            set { SetProperty(ref tabIndex, value); }
        }

        private string audio;
        public string Audio
        {
            get { return audio; }
            set { SetProperty(ref audio, value); }
        }

        /// <summary>
        /// Sent as start_time to UP_ChatS. GetMessage moves it forward from each response's time,
        /// and ue clears it to an empty string before a full reload.
        /// </summary>
        public string startTime { get; set; }

        private string inDependent;
        public string InDependent
        {
            get { return inDependent; }
            set { SetProperty(ref inDependent, value); }
        }

        /// <summary>
        /// Emptied at the start of CheckConsult and refilled only when the rooms request succeeds,
        /// so it stays empty after a failure.
        /// </summary>
        private Room[] rooms;
        public Room[] Rooms
        {
            get { return rooms; }
            set { SetProperty(ref rooms, value); }
        }

        private AuditInfo[] others;
        public AuditInfo[] Others
        {
            get { return others; }
            set { SetProperty(ref others, value); }
        }

        /// <summary>
        /// Filled only by GetCall from the type "2" message list.
        /// </summary>
        private MsgInfo[] myCall;
        public MsgInfo[] MyCall
        {
            get { return myCall; }
            set { SetProperty(ref myCall, value); }
        }

        /// <summary>
        /// Sum of the unread counts of the recent conversations, kept as a string. GetRecent and
        /// GetCall reset it to "0" before their requests.
        /// </summary>
        private string msgmNum;
        public string MsgMNum
        {
            get { return msgmNum; }
            set { SetProperty(ref msgmNum, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }

        private string userType;
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }

        /// <summary>
        /// Six counter slots whose meaning depends on UserType (see GetAlertOrder). Slots a user
        /// type does not fill stay 0, and slot 0 is compared against LastWaiting to detect new
        /// orders.
        /// </summary>
        private ObservableCollection<int> nums;
        public ObservableCollection<int> Nums
        {
            get { return nums; }
            set { SetProperty(ref nums, value); }
        }

        private string oId;
        public string OId
        {
            get { return oId; }
            set { SetProperty(ref oId, value); }
        }
        /// <summary>
        /// Slot 0 of Nums from the previous poll. -1 means no poll has completed yet, so the first
        /// poll never plays the new-order sound.
        /// </summary>
        public int LastWaiting = -1;

        /// <summary>
        /// Order status sent to the server. "12" selects CurPageO12 and OrderInfo12, and "0"
        /// selects CurPageO14 and OrderInfo0.
        /// </summary>
        private string filter;
        public string Filter
        {
            get { return filter; }
            set { SetProperty(ref filter, value); }
        }

        private MsgInfo[] recentMsg;
        public MsgInfo[] RecentMsg
        {
            get { return recentMsg; }
            set { SetProperty(ref recentMsg, value); }
        }

        /// <summary>
        /// Total unread message count, rebuilt by ComputeMsgNum after every GetMessage.
        /// </summary>
        private int msgNum1;
        public int MsgNum1
        {
            get { return msgNum1; }
            set { SetProperty(ref msgNum1, value); }
        }

        private int msgNum2;
        public int MsgNum2
        {
            get { return msgNum2; }
            set { SetProperty(ref msgNum2, value); }
        }

        /// <summary>
        /// Set to 1 while OnCmd's paging task runs. CheckLoaded does not trigger an automatic
        /// next-page load while it is nonzero.
        /// </summary>
        private int busy;
        public int Busy
        {
            get { return busy; }
            set { SetProperty(ref busy, value); }
        }

        private int exitCode;
        public int ExitCode
        {
            get { return exitCode; }
            set { SetProperty(ref exitCode, value); }
        }

        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        private string msgTips;
        public string MsgTips
        {
            get { return msgTips; }
            set { SetProperty(ref msgTips, value); }
        }

        /// <summary>
        /// Page of the chat list to request. Page 1 merges into or replaces Messages1, and higher
        /// pages are appended to it.
        /// </summary>
        private int curPagem;
        public int CurPageM
        {
            get { return curPagem; }
            set { SetProperty(ref curPagem, value); }
        }

        /// <summary>
        /// Page counter for the in-progress list (Filter "12").
        /// </summary>
        private int curPageo12;
        public int CurPageO12
        {
            get { return curPageo12; }
            set { SetProperty(ref curPageo12, value); }
        }

        /// <summary>
        /// Page counter for the completed list (Filter "0").
        /// </summary>
        private int curPageo14;
        public int CurPageO14
        {
            get { return curPageo14; }
            set { SetProperty(ref curPageo14, value); }
        }

        /// <summary>
        /// Last page returned by GetMessage after sorting. RefMsg merges it into Messages1 and is
        /// not bound to the view.
        /// </summary>
        private ChatInfo[] Messages0;

        /// <summary>
        /// List shown in the message tab. null or empty means the next page-1 result replaces it
        /// instead of being merged.
        /// </summary>
        private ChatInfo[] messages1;
        public ChatInfo[] Messages1
        {
            get { return messages1; }
            set { SetProperty(ref messages1, value); }
        }

        private OrderInfo[] orderInfo12;
        public OrderInfo[] OrderInfo12 // 处理中列表
        {
            get { return orderInfo12; }
            set { SetProperty(ref orderInfo12, value); }
        }

        private OrderInfo[] orderInfo0;
        public OrderInfo[] OrderInfo0 // 已完成列表
        {
            get { return orderInfo0; }
            set { SetProperty(ref orderInfo0, value); }
        }

        private string userId;
        public string UserId
        {
            get { return userId; }
            set { SetProperty(ref userId, value); }
        }

        private string userName;
        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        public String MyName { get; set; }

        public string[] GoNames { get; set; } // GoUrl 按钮/标签名称，按 Tag

        public string[] ReadNames { get; set; } // ReadInfo 按钮名称，按 Tag

        /// <summary>
        /// Must be set to the MainM window. Several methods cast it to MainM or search it for named
        /// controls.
        /// </summary>
        public Window mywin;

        public MainMViewModel()
        {
            // MyCmd is the only command. OnCmd treats a null parameter as a request for the next
            // page and anything else as a button click.
            this.MyCmd = new DelegateCommand<Object>(this.OnCmd);

            // Starting from null lets the first page-1 result from GetMessage be assigned directly
            // instead of going through RefMsg.
            Messages1 = null;

            // Starts on the message tab. All page counters start at 1 because GetMessage and
            // GetOrder send them as-is.
            this.TabIndex = 1;
            this.CurPageM = 1;
            this.CurPageO12 = 1;
            this.CurPageO14 = 1;
            // "0" means no conversation is open. GetAlertMsg and DelMsg both give "0" special
            // handling.
            this.OId = "0";

            this.InDependent = LoginInfo.CurrentUser.is_independent; // 独立开单会诊中心
            this.UserId = LoginInfo.CurrentUser.id;
            this.UserType = LoginInfo.CurrentUser.UserType;
            // 入口名称随帐号类型，同 MainM.GoUrlD / ReadInfo 的分支
            this.GoNames = UserType == "1" ? new[] { "设计待接单", "设计中", "待问", "加工登记中", "处罚", "抢单" }
                : UserType == "2" ? new[] { "工厂待接单", "加工登记中", "待问", "制作中", "其他(21)", "" }
                : new[] { "新增订单", "新增返工单", "待问", "待审核", "制作进度", "" };
            // Read-info button labels depend on user type. Unlike GoNames, user type "4" has its
            // own set here.
            this.ReadNames = UserType == "1" ? new[] { "接单规则", "处罚标准", "", "", "" }
                : UserType == "2" ? new[] { "新增订单", "产品价格", "", "操作员", "" }
                : UserType == "4" ? new[] { "部门", "操作员", "", "", "" }
                : new[] { "下单规则", "医生管理", "", "", "" };
            this.UserName = LoginInfo.CurrentUser.nick_name;

            // "0" mutes PlayV. OnAudio toggles the value between "0" and "1".
            this.Audio = LoginInfo.CurrentUser.audio;

            this.MyName = "欢迎您！" + LoginInfo.CurrentUser.name;

            // Four loads (message list, alert counters, scrolling tips, recent conversations) are
            // handed to FunctionHelp.InvokeAsyncMethod, and the constructor returns without
            // waiting for any of them.
            FunctionHelp.InvokeAsyncMethod<int>(async () =>
            {
                return await GetMessage();
            });
            FunctionHelp.InvokeAsyncMethod<string>(async () =>
            {
                return await GetAlertOrder();
            });
            FunctionHelp.InvokeAsyncMethod<string>(async () =>
            {
				return await MsgInit();
            });
            FunctionHelp.InvokeAsyncMethod<string>(async () =>
            {
                return await GetRecent();
            });
        }

        /// <summary>
        /// Creates a remote consultation room and opens the meeting view. Example: the user enters
        /// a room name, the room is created on ServerD, and the returned token plus the same random
        /// number open RemoteMeet against ServerE.
        /// </summary>
        public async void OnConsult(DependencyObject sender, object myParams) // 创建远程会诊
        {
            this.ErrMsg = "";

            // A prompt result with code 0 means the user cancelled, so nothing is sent.
            var instanceName = FunctionHelp.ShowPrompt("请输入房间名称：", "", sender);
            if (instanceName.code == 0)
                return;

            HttpValid.Init();

            // The server base addresses come from AutoUpdater.config in the application folder,
            // read again on every call.
            Config config = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");

            string url = config.ServerD + "/api/post/room/init";
            int requestTimeout = 30;
            String[] fields = { "title", "type", "relId", "chairId", "rand" };
            // values[4] is passed to RemoteMeet as well, so the random number the server registers
            // for the room is the same one the meeting view receives.
            String[] values = { instanceName.data.ToString(), "order", "", LoginInfo.CurrentUser.id, FunctionHelp.GenerateVerifiedNumber() };
            var requestBody = FunctionHelp.f_get_postbody(fields, values);

            Result res = null;
            try
            {
                // A null Result leaves res null and skips the success branch.
                res = await HttpValid.HttpPostCAsync(url, LoginInfo.CurrentUser.post_token, requestBody, requestTimeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    // Refreshes Rooms without awaiting it. The meeting view opens regardless of
                    // when the refresh finishes.
                    CheckConsult();

                    // Closes any open RemoteMeetPg window first so only one meeting view is shown.
                    FunctionHelp.CloseOpen("RemoteMeetPg");

                    // res.data arrives as an untyped object, so it is serialized to JSON and read
                    // back as Token to get at the token field.
                    Token token = JsonConvert.DeserializeObject<Token>(JsonConvert.SerializeObject(res.data));
                    FunctionHelp.showInfo2(new RemoteMeet(LoginInfo.CurrentUser.id, LoginInfo.CurrentUser.nick_name,
                        config.ServerE, token.token, values[4]), FunctionHelp.GetWindow(this.mywin));
                    // Runs after showInfo2 returns and posts the room-list update notice to the
                    // server.
                    EndConsult();
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a code-0 Result, so the check below shows the message box for
                // both server and network failures.
                res = Result.Error("远程会诊创建失败！" + ex.Message);
            }

            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(res.msg, 2);
            }

            return;
        }

        /// <summary>
        /// Posts the fixed content {"type":"order"} to the room-list update endpoint. The URL is
        /// relative here, unlike the ServerD addresses used by OnConsult and CheckConsult, and any
        /// exception is swallowed.
        /// </summary>
        public void EndConsult() // 发通知
        {
            this.ErrMsg = "";

            HttpValid.Init();

            string url = "/api/room/updateRoomList";
            int requestTimeout = 30;
            String[] fields = { "content" };
            String[] values = { "{\"type\":\"order\"}" };
            var requestBody = FunctionHelp.f_get_postbody(fields, values);

            try
            {
                HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, requestBody, requestTimeout);
            }
            catch (Exception ex)
            {
                Result.Error("发送失败！" + ex.Message);
            }

            return;
        } // EndConsult()

        /// <summary>
        /// Loads the rooms of type "order" with an empty relId into Rooms and always returns an
        /// empty string.
        /// </summary>
        public async Task<string> CheckConsult() // 获取可用会诊房间数据
        {
            this.ErrMsg = "";

            Rooms = new Room[] { };

            HttpValid.Init();

            Config config = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");

            String url = config.ServerD + "/api/post/rooms";
            int requestTimeout = 30;
            String[] fields = { "type", "relId" };
            String[] values = { "order", "" };
            var requestBody = FunctionHelp.f_get_postbody(fields, values);

            Result res = null;
            try
            {
                res = await HttpValid.HttpPostCAsync(url, LoginInfo.CurrentUser.post_token, requestBody, requestTimeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var resStr = JsonConvert.SerializeObject(res.data);
                    // The Rooms setter raises change notification, so a bound view picks up the
                    // new array.
                    Rooms = JsonConvert.DeserializeObject<Room[]>(resStr);
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("可用的远程会诊失败！" + ex.Message);
            }

            if (res.code == 0)
            {
            }

            return "";
        }

        /// <summary>
        /// Loads the scrolling tip text for the current user type. MsgTips is cleared first, so it
        /// stays empty when the request fails.
        /// </summary>
        public async Task<string> MsgInit()
        {
            this.MsgTips = "";

            HttpValid.Init();

            string url = "/api/index/index";
            int requestTimeout = 30;
            String[] fields = { "type" };
            String[] values = { "2" };
            var requestBody = FunctionHelp.f_get_postbody(fields, values);

            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, requestBody, requestTimeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var resStr = JsonConvert.SerializeObject(res.data);
                    AlertNum obj = JsonConvert.DeserializeObject<AlertNum>(resStr);
                    // Designers ("1") get designer_tips, factories ("2") get factory_tips, and
                    // every other user type gets tips.
                    switch (this.UserType)
                    {
                        case "1":
                            this.MsgTips = obj.designer_tips;
                            break;
                        case "2":
                            this.MsgTips = obj.factory_tips;
                            break;
                        default:
                            this.MsgTips = obj.tips;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取滚动消息失败！" + ex.Message);
            }

            return "";
        }

        /// <summary>
        /// Handles an incoming message alert. It returns "1" when the alert belongs to the
        /// conversation already open and "0" otherwise. Example: with OId "35", an alert for "35"
        /// returns "1" silently, while one for "40" plays sound "1" and returns "0". The list
        /// reloads from page 1 in the background either way.
        /// </summary>
        public async Task<string> GetAlertMsg(string _oid)
        {
            string opened = "0";
            try
            {
                this.CurPageM = 1;

                // The reload is started on the thread pool and not awaited, so the sound and the
                // return value do not wait for it.
                Task.Run(() =>
                {
                    GetMessage();
                });

                if (this.OId != _oid)
                {
                    await PlayV("1");
                }
                else
                {
                    // When OId and _oid are both "0", no conversation is open, so the result stays
                    // "0".
                    if (_oid != "0")
                        opened = "1";
                }
            }
            catch (Exception ex)
            {
            }

            return opened;
        }

        /// <summary>
        /// Starts ue on the thread pool for a full reload of the message list and returns without
        /// waiting for it.
        /// </summary>
        public async Task ClearMsg()
        {
            try
            {
                Task.Run(ue);
            }
            catch (Exception ex)
            {
                FunctionHelp.Log("刷新消息列表", ex.Message);
            }

            return;
        }

        /// <summary>
        /// Refreshes the per-tab counters in Nums and plays the new-order sound for designers and
        /// factories when the waiting count grows.
        /// </summary>
        public async Task<string> GetAlertOrder()
        {
            // Nums is replaced with six zeros on every call, so a failed request leaves all badges
            // at 0.
            this.Nums = new ObservableCollection<int>() { 0, 0, 0, 0, 0, 0 };
            this.ErrMsg = "";

            HttpValid.Init();

            string url = "";
            // Only user types "0", "1", "2" and "3" have a counter endpoint. Any other type
            // returns early with all counters at 0.
            switch (this.UserType)
            {
                case "0":
                case "3":
                    url = "/api/clinic/getOrderCount";
                    break;
                case "1":
                    url = "/api/designer/getTips";
                    break;
                case "2":
                    url = "/api/factory/getTips";
                    break;
            }

            if (url == "")
                return "";

            int requestTimeout = 30;

            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, "", requestTimeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var resStr = JsonConvert.SerializeObject(res.data);
                    AlertNum obj = JsonConvert.DeserializeObject<AlertNum>(resStr);
                    if (obj != null)
                    {
                        // Slot mapping: clinics ("0"/"3") fill 2-4 with ask/audit/make; designers
                        // fill 0-3 and 5 with waiting/doing/ask/finish/grab; factories fill 0-3
                        // with waiting/check/ask/pending.
                        switch (this.UserType)
                        {
                            case "0":
                            case "3":
                                this.Nums[2] = obj.ask;
                                this.Nums[3] = obj.audit;
                                this.Nums[4] = obj.make;
                                break;
                            case "1":
                                this.Nums[0] = obj.waiting;
                                this.Nums[1] = obj.doing;
                                this.Nums[2] = obj.ask;
                                this.Nums[3] = obj.finish;
                                this.Nums[5] = obj.grab;
                                break;
                            case "2":
                                this.Nums[0] = obj.waiting;
                                this.Nums[1] = obj.check;
                                this.Nums[2] = obj.ask;
                                this.Nums[3] = obj.pending;
                                break;
                        }
                    }

                    if (FunctionHelp.Contain(this.UserType, "1,2", ","))
                    {
                        // Example: a designer's previous waiting count was 3 and the new one is 5,
                        // so sound "2" plays. A drop from 5 to 4 plays nothing.
                        if (this.LastWaiting != -1)
                        {
                            if (this.Nums[0] > this.LastWaiting) // 有新订单
                            {
                                await PlayV("2");
                            }
                        }
                    }
                    // Stored for every user type after each successful response, so the next poll
                    // compares against the latest value.
                    this.LastWaiting = this.Nums[0];
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取提醒信息失败！" + ex.Message);
            }

            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
            }

            return "";
        }

        /// <summary>
        /// Plays notification sound "1" (message) or "2" (order) unless the user muted audio. Order
        /// sounds call PlayVideo twice in a row.
        /// </summary>
        public async Task PlayV(String videoNum) // "1"：消息提示； "2"：订单提示
        {
            if (LoginInfo.CurrentUser.audio == "0")
                return;

            (this.mywin as MainM).Dispatcher.BeginInvoke(
            new Action(() =>
            {
                // The dispatcher hand-off runs the playback on the MainM window's UI thread,
                // because PlayV is also reached from background polling.
                if (videoNum == "2")
                {
                    FunctionHelp.PlayVideo(videoNum);
                    FunctionHelp.PlayVideo(videoNum);
                }
                else
                    FunctionHelp.PlayVideo(videoNum);
            })
            );
        }

        /// <summary>
        /// Fetches one page of two orders for Filter and appends it to the matching list. It
        /// returns the server's total, or 0 on failure.
        /// </summary>
        public async Task<int> GetOrder()
        {
            this.ErrMsg = "";

            string url = "";
            switch (UserType)
            {
                case "0":
                case "3":
                    // Example: Filter "12" with CurPageO12 = 3 requests page=3&status=12. Any
                    // other filter uses CurPageO14. User types other than "0" to "3" leave url as
                    // an empty string.
                    url = "/api/order/getList?keywords=&size=2&page=" + (this.Filter == "12" ? this.CurPageO12.ToString() : this.CurPageO14.ToString()) + "&status=" + this.Filter;
                    break;
                case "1":
                    url = "/api/designer/getOrderList?keywords=&size=2&page=" + (this.Filter == "12" ? this.CurPageO12.ToString() : this.CurPageO14.ToString()) + "&status=" + this.Filter;
                    break;
                case "2":
                    url = "/api/factory/getOrderList?keywords=&size=2&page=" + (this.Filter == "12" ? this.CurPageO12.ToString() : this.CurPageO14.ToString()) + "&status=" + this.Filter;
                    break;
            }
            int requestTimeout = 30;

            int total = 0;

            Result res = null;
            try
            {
                HttpValid.Init();
                res = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, requestTimeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    OrderM obj = JsonConvert.DeserializeObject<OrderM>(JsonConvert.SerializeObject(res.data));

                    total = obj.total;

                    // Only filters "12" and "0" store their page. A page fetched under any other
                    // filter is discarded.
                    if (this.Filter == "12")
                    {
                        if (this.OrderInfo12 == null)
                            this.OrderInfo12 = obj.data;
                        else
                        {
                            // Pages accumulate, so callers reset the list to an empty array and
                            // the page to 1 before requesting the first page again (see
                            // SelChange).
                            this.OrderInfo12 = this.OrderInfo12.Append(obj.data);
                        }
                    }

                    if (this.Filter == "0")
                    {
                        if (this.OrderInfo0 == null)
                            this.OrderInfo0 = obj.data;
                        else
                        {
                            this.OrderInfo0 = this.OrderInfo0.Append(obj.data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取订单列表失败！" + ex.Message);
                // On an exception ErrMsg is left unchanged and 0 is returned immediately.
                return 0;
            }

            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                return 0;
            }

            return total;
        } // GetOrder()

        /// <summary>
        /// Sets create_time_dis from create_time, which is read as "yyyy-MM-dd HH:mm:ss": today
        /// shows the time, yesterday a fixed label, older days a weekday name.
        /// </summary>
        private void ShowTime(ChatInfo tmpChat)
        {
            try
            {
                // The first 10 characters are the date part and are compared as text with today's
                // date in the same format.
                string s1 = tmpChat.create_time.Substring(0, 10);
                string sToday = DateTime.Now.ToString("yyyy-MM-dd");
                if (s1 == sToday)
                {
                    // Example: a create_time ending in 14:05:09 from today shows as 14:05:09.
                    tmpChat.create_time_dis = tmpChat.create_time.Substring(11, 8);
                }
                else
                {
                    string sYesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                    if (s1 == sYesterday)
                    {
                        tmpChat.create_time_dis = "昨天";
                    }
                    else
                    {
                        // The weekday name is mapped to the Chinese weekday label by comparing
                        // DayOfWeek.ToString() text.
                        var day = DateTime.Parse(tmpChat.create_time.Substring(0, 10));
                        var dayofweek = day.DayOfWeek;
                        switch (dayofweek.ToString())
                        {
                            case "Monday":
                                tmpChat.create_time_dis = "星期一";
                                break;
                            case "Tuesday":
                                tmpChat.create_time_dis = "星期二";
                                break;
                            case "Wednesday":
                                tmpChat.create_time_dis = "星期三";
                                break;
                            case "Thursday":
                                tmpChat.create_time_dis = "星期四";
                                break;
                            case "Friday":
                                tmpChat.create_time_dis = "星期五";
                                break;
                            case "Saturday":
                                tmpChat.create_time_dis = "星期六";
                                break;
                            case "Sunday":
                                tmpChat.create_time_dis = "星期日";
                                break;
                        }
                    }
                }

                if (tmpChat.create_time_dis.IndexOf("-") == 0)
                {
                    tmpChat.create_time_dis += tmpChat.create_time_dis.Substring(2);
                }
            }
            catch
            {
                // If the string is too short or the date does not parse, the hours and minutes
                // (characters 11 to 15) are appended to whatever create_time_dis already holds.
                tmpChat.create_time_dis += tmpChat.create_time.Substring(11, 5);
            }
        }

        /// <summary>
        /// Loads the first three recent conversations into RecentMsg and totals their unread counts
        /// in MsgMNum. It returns "203" on server code 203 and ErrMsg in every other case.
        /// </summary>
        public async Task<string> GetRecent() // 获取最近沟通列表
        {
            this.ErrMsg = "";

            MsgMNum = "0";

            HttpValid.Init();

            string url = "/pc/msg/getList";
            int requestTimeout = 30;
            String[] fields = { "page", "size", "start_time" };
            String[] values = { ("1"), ("3"), "" };
            var requestBody = FunctionHelp.f_get_postbody(fields, values);

            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, requestBody, requestTimeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var resStr = JsonConvert.SerializeObject(res.data);
                    // The list sits in the data field of a PageList wrapper, so it is unwrapped by
                    // a second JSON round trip.
                    resStr = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(resStr).data);
                    RecentMsg = JsonConvert.DeserializeObject<MsgInfo[]>(resStr);

                    var msgNum = 0;
                    foreach (var item in RecentMsg)
                    {
                        // read carries an unread count as text. Empty and "0" add nothing.
                        // Example: read values "2", "0" and "5" give MsgMNum "7".
                        if (!string.IsNullOrEmpty(item.read) && item.read != "0")
                            msgNum += int.Parse(item.read);

                        // Any content containing "http" is shown as the non-text placeholder
                        // instead of the link.
                        item.content = (item.content.IndexOf("http") >= 0) ? "非文字资料" : item.content;
                    }
                    MsgMNum = msgNum.ToString();
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取信息列表失败！" + ex.Message);
            }

            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                return this.ErrMsg;
            }
            else if (res.code == 203) // 需要重新登录
            {
                return "203";
            }

            return this.ErrMsg;
        }

        /// <summary>
        /// Loads one page of chat summaries into the message list and returns how many raw entries
        /// the page held. A cached response under "Chat1" is used once in place of the request.
        /// </summary>
        public async Task<int> GetMessage()
        {
            int n = 0;
            ChatInfo[] myMessages = null;
            this.ErrMsg = "";

            Result res = null;
            try
            {
                // A cached response is consumed once: the cache file is deleted so the next call
                // goes to the server.
                var msg = FunctionHelp.GetCache("Chat1");
                if (msg != "")
                {
                    res = JsonConvert.DeserializeObject<Result>(msg);
                    if (File.Exists("Cache\\Chat1.config"))
                        File.Delete("Cache\\Chat1.config");
                }
                else
                {
                    HttpValid.Init();

                    int requestTimeout = 30;
                    string url = "/api/process/UP_ChatS";
                    String[] fields = { "page", "size", "type", "start_time", "uid", "only_num" };
                    // Requests four entries per page from CurPageM, newer than startTime. only_num
                    // is "1" only for user type "9".
                    String[] values = { this.CurPageM.ToString(), "4", "1", startTime, LoginInfo.CurrentUser.id, (LoginInfo.CurrentUser.UserType == "9" ? "1" : "0") };
                    var requestBody = FunctionHelp.f_get_postbody(fields, values);
                    res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, requestBody, requestTimeout);
                }

                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    if (!string.IsNullOrEmpty(res.time))
                    {
                        // A server time shorter than 15 characters is passed through FormDate and
                        // moved back 2 seconds. Example: a formatted time ending in 10:00:05 is
                        // stored as ending in 10:00:03, so the next poll's start_time overlaps the
                        // last message. Longer values are stored as-is.
                        if (res.time.Length < 15)
                        {
                            this.startTime = FunctionHelp.FormDate(res.time);
                            var lastMsgTime = DateTime.Parse(this.startTime);
                            lastMsgTime = lastMsgTime.AddSeconds(-2);
                            this.startTime = lastMsgTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                            this.startTime = res.time;
                    }

                    var listStr = JsonConvert.SerializeObject(res.data);

                    PageList pageList = JsonConvert.DeserializeObject<PageList>(listStr);

                    var jsonStr = JsonConvert.SerializeObject(pageList.data, Newtonsoft.Json.Formatting.None);

                    MessageList[] messages = JsonConvert.DeserializeObject<MessageList[]>(jsonStr);
                    // An empty page returns 0 at once, before ComputeMsgNum runs and without
                    // touching Messages1.
                    if (messages == null || messages.Length == 0)
                        return 0;

                    n = messages.Length;

                    foreach (var item in messages)
                    {
                        // The display row is the order object nested in each message, with the
                        // message's own fields copied onto it. Entries without an order are
                        // skipped but still counted in n.
                        ChatInfo chatInfo = item.order;
                        if (chatInfo == null)
                        {
                            continue;
                        }

                        chatInfo.create_time = item.create_time;
                        chatInfo.id = item.id;
                        chatInfo.mark = item.mark;
                        chatInfo.oid = item.oid;
                        chatInfo.read = item.read;
                        chatInfo.send_id = item.send_id;
                        chatInfo.total = item.total;
                        chatInfo.status = item.status;
                        if (item.order != null)
                        {
                            chatInfo.is_return = item.order.is_return;
                        }
                        else
                        {
                            chatInfo.is_return = "1";
                        }

                        // Status "2" replaces the text with the recalled-message notice.
                        if (item.status != null && item.status == "2")
                        {
                            //重新赋值
                            item.content = "撤回了一条消息";
                            chatInfo.content = "撤回了一条消息";
                        }
                        else if (string.IsNullOrEmpty(item.content))
                        {
                            item.content = "";
                            chatInfo.content = "";
                        }
                        else
                        {
                            // Only the first line (split on carriage return) is shown. A first
                            // line containing "http" becomes the non-text placeholder.
                            ArrayList tmpArr = FunctionHelp.f_split(item.content, "\r");
                            chatInfo.content = (tmpArr[0].ToString().IndexOf("http") >= 0) ? "非文字资料" : tmpArr[0].ToString(); ;
                        }

                        ShowTime(chatInfo);

                        // Designers ("1") see only the patient name. All other user types also see
                        // the company after a space.
                        chatInfo.full_name = chatInfo.patient_name;
                        if (UserType != "1")
                        {
                            chatInfo.full_name += " " + chatInfo.company;
                        }

                        myMessages = myMessages.Append(chatInfo);;
                    }

                    // Rows sort by read, then create_time, both descending and both compared as
                    // strings.
                    this.Messages0 = myMessages.OrderByDescending(i => i.read).ThenByDescending(i => i.create_time).ToArray();

                    // Page 1 either fills an empty list or merges through RefMsg so existing rows
                    // keep their place. Later pages are appended at the end.
                    if (CurPageM == 1)
                    {
                        if (this.Messages1 == null || this.Messages1.Length == 0)
                            this.Messages1 = Messages0;
                        else
                            RefMsg();
                    }
                    else
                    {
                        this.Messages1 = this.Messages1.Append(Messages0);
                    }
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取信息列表失败！" + ex.Message);
            }

            // Runs after every completed request, failed ones included, so the unread badge is
            // recomputed from the current list.
            ComputeMsgNum(0);

            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                return n;
            }

            return n;
        } // GetMessage()

        /// <summary>
        /// Merges a fresh page-1 result (Messages0) into the displayed list (Messages1). Both
        /// arrays must be non-empty, because their first elements are read without checks.
        /// </summary>
        private void RefMsg()
        {
            // Re-sorted by time alone so that index 0 is the newest entry and the loop below can
            // stop at the first older one.
            this.Messages0 = Messages0.OrderByDescending(a => a.create_time).ToArray();
            string lastCreateTime = Messages1[0].create_time;
            // If the newest times match and the newest entry is not a recall, nothing changed and
            // Messages1 is kept as-is.
            if (lastCreateTime == Messages0[0].create_time && Messages0[0].status != "2") // 无变化
                return;

            ChatInfo[] result = new ChatInfo[] { };
            int n = 0;
            for (int i = 0; i < Messages0.Length; i++)
            {
                // Entries older than the current top of Messages1 are already present, so the scan
                // ends at the first one. Example: with a top time of 10:00:00, entries at 10:05
                // and 10:01 are merged and one at 09:58 stops the loop.
                if (DateTime.Compare(DateTime.Parse(lastCreateTime), DateTime.Parse(Messages0[i].create_time)) > 0)
                    break;

                // Rows are matched by oid. Unmatched entries are collected and later put in front
                // of the list, while matched rows are updated in place.
                var mI = Messages1.FindFirst(item => item.oid == Messages0[i].oid);
                if (mI == null)
                {
                    result = result.Append(Messages0[i]);
                }
                else
                {
                    mI.create_time = Messages0[i].create_time;
                    mI.create_time_dis = Messages0[i].create_time_dis;
                    mI.content = Messages0[i].content;
                    // The row whose id equals OId is the conversation open now, so its unread and
                    // mark counts are forced to "0" in both arrays.
                    if (mI.id == this.OId)
                    {
                        mI.read = "0";
                        mI.mark = "0";

                        Messages0[i].read = "0";
                        Messages0[i].mark = "0";
                    }
                    else
                    {
                        mI.read = Messages0[i].read;
                        mI.mark = Messages0[i].mark;
                    }

                    n = 1;
                }
            }

            // New conversations go in front of the existing list.
            if (result.Length > 0)
                this.Messages1 = result.Append(this.Messages1);

            // A full re-sort by time runs only when an existing row changed, since updated times
            // can move it.
            if (n == 1)
                this.Messages1 = this.Messages1.OrderByDescending(p => p.create_time).ToArray();

            return;
        } // RefMsg()

        /// <summary>
        /// Marks the conversation _oid as open and read, updating its text and time label when
        /// non-empty values are given. If no row in Messages1 has that oid, the list is reloaded
        /// instead of updating the window.
        /// </summary>
        public async Task<string> RefAlertMsg(string _oid, string _title, string _time)
        {
            int n = 0;

            this.OId = _oid;

            try
            {
                if (this.Messages1 != null)
                {
                    for (int i = 0; i < this.Messages1.Length; i++)
                    {
                        if (this.Messages1[i].oid == _oid)
                        {
                            this.Messages1[i].read = "0";
                            if (_title != "")
                                this.Messages1[i].content = _title;
                            if (_time != "")
                                this.Messages1[i].create_time_dis = _time;
                            n = 1;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrMsg = ex.Message;
            }

            if (n == 0) // 没找到
            {
                // Started without awaiting, so this method returns before the reload finishes.
                GetMessage();
            }
            else
                (this.mywin as MainM).RefAlertMsg(_oid, _title);

            return "";
        }

        /// <summary>
        /// Reloads the list for the newly selected tab. Tabs 2 and 3 start again from page 1 with
        /// an empty list. The message tab (1) is left untouched.
        /// </summary>
        public void SelChange(int SelectedIndex)
        {
            if (this.TabIndex == 1)
                return;

            switch (this.TabIndex)
            {
                case 2:
                    this.Filter = "0";
                    this.OrderInfo0 = new OrderInfo[] { };
                    this.CurPageO14 = 1;

                    // Not awaited. The list fills in when the request completes.
                    GetOrder();

                    break;
                case 3:
                    this.Filter = "12";
                    this.OrderInfo12 = new OrderInfo[] { };
                    this.CurPageO12 = 1;

                    GetOrder();

                    break;
                case 4: //  沟通
                    GetRecent();
                    break;
                default:
                    // Tabs other than 1 to 4 fetch with whatever Filter is currently set.
                    GetOrder();
                    break;
            }
        }

        /// <summary>
        /// Opens conversation _oid from page 1, marks it read through RefAlertMsg and recounts the
        /// unread total.
        /// </summary>
        public void RefAlertNum(String _oid)
        {
            this.CurPageM = 1;

            this.OId = _oid;

            RefAlertMsg(_oid, "", "");

            ComputeMsgNum(0);
        }

        /// <summary>
        /// Recomputes MsgNum1 as the sum of unread counts. On tab 1 the sum starts at -delNum so a
        /// caller can leave out counts it is about to remove. Example: delNum 2 with unread counts
        /// 3 and 1 gives 2.
        /// </summary>
        public void ComputeMsgNum(int delNum)
        {
            this.MsgNum1 = 0;
            if (this.TabIndex == 1)
            {
                this.MsgNum1 = -delNum;
            }

            string myName = "List1";
            try
            {

                // Counts shown by the List1 UserMsg controls take priority. The Messages1 read
                // values are used only when no such control is found.
                List<UserMsg> childObjects = ControlsSearchHelper.GetChildObjects<UserMsg>(mywin, myName);

                if (childObjects.Count == 0)
                {
                    if (this.Messages1 != null)
                    {
                        foreach (ChatInfo item in this.Messages1)
                        {
                            if (item.read != "0")
                                this.MsgNum1 += int.Parse(item.read);
                        }
                    }
                }
                else
                {
                    foreach (UserMsg item in childObjects)
                    {
                        if (item.MsgNum != "0")
                            this.MsgNum1 += int.Parse(item.MsgNum);
                    }
                }
            }
            catch
            {
                // Any exception while searching or parsing falls back to summing the Messages1
                // read values.
                if (this.Messages1 != null)
                {
                    foreach (ChatInfo item in this.Messages1)
                    {
                        if (item.read != "0")
                            this.MsgNum1 += int.Parse(item.read);
                    }
                }

            }
        }

        /// <summary>
        /// Adds infinite scroll to the list of the current tab: at the bottom it runs the command
        /// found through the list's Tag. A list too short to scroll loads its next page at once.
        /// </summary>
        public void CheckLoaded()
        {
            // Lists are found by name as "List" followed by the tab number, e.g. List3 on tab 3.
            var mylst = (this.mywin as Window).FindName("List" + this.TabIndex.ToString());
            if (mylst != null)
            {
                ScrollViewer scrollViewer = FunctionHelp.FindChildOfType<ScrollViewer>(mylst as DependencyObject);
                // The ScrollViewer's Tag marks that the handler is already attached, so repeated
                // calls do not stack handlers.
                if (scrollViewer != null && (scrollViewer as FrameworkElement).Tag == null)
                {
                    (scrollViewer as FrameworkElement).Tag = "1";
                    scrollViewer.ScrollChanged += (a, b) =>
                    {
                        if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight)
                        {
                            // The list's Tag holds the dependency property that carries its at-end
                            // command. A null command means nothing is loaded.
                            var x = FunctionHelp.GetAtEndCommand(mylst as DependencyObject, (mylst as ListBox).Tag as DependencyProperty);
                            if (x != null)
                            {
                                x.Execute(null);
                            }
                        }
                    };
                }
                //两条记录填不满列表时不会滚动，直接取下一页
                if (scrollViewer != null && scrollViewer.ScrollableHeight == 0 && (mylst as ListBox).Items.Count > 0 && this.Busy == 0)
                    FunctionHelp.GetAtEndCommand(mylst as DependencyObject, (mylst as ListBox).Tag as DependencyProperty)?.Execute(null);
            }
        }

        /// <summary>
        /// Loads the first three entries of the type "2" message list into MyCall. Return values
        /// follow GetRecent: "203" for code 203, otherwise ErrMsg.
        /// </summary>
        public async Task<string> GetCall()
        {
            this.ErrMsg = "";

            MsgMNum = "0";

            HttpValid.Init();

            string url = "/pc/msg/getList";
            int requestTimeout = 30;
            String[] fields = { "page", "size", "start_time", "type" };
            String[] values = { ("1"), ("3"), "", "2" };
            var requestBody = FunctionHelp.f_get_postbody(fields, values);

            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, requestBody, requestTimeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var resStr = JsonConvert.SerializeObject(res.data);
                    resStr = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(resStr).data);
                    MyCall = JsonConvert.DeserializeObject<MsgInfo[]>(resStr);
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取信息列表失败！" + ex.Message);
            }

            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                return this.ErrMsg;
            }
            else if (res.code == 203) // 需要重新登录
            {
                return "203";
            }

            return this.ErrMsg;
        }

        /// <summary>
        /// Confirms the recall with the given id. Failures show an alert, and the result is always
        /// an empty string.
        /// </summary>
        public async Task<string> SetCall(string id)
        {
            string result = "";

            HttpValid.Init();

            string url = "/api/recall/confirmRecall";
            int requestTimeout = 30;
            String[] fields = { "id" };
            String[] values = { (id) };
            var requestBody = FunctionHelp.f_get_postbody(fields, values);

            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, requestBody, requestTimeout);
            }
            catch (Exception ex)
            {
                res = Result.Error("回应召回信息失败！" + ex.Message);
            }

            if (res.code == 0)
            {
                FunctionHelp.ShowAlert(res.msg, 2);
            }

            return result;
        }

        /// <summary>
        /// Sends is_reset to the user update endpoint synchronously. Exceptions are caught and the
        /// result is dropped.
        /// </summary>
        public void CloseMain(String isrest)
        {
            HttpValid.Init();

            string url = "/pc/user/update";
            int requestTimeout = 30;
            String[] fields = { "is_reset" };
            String[] values = { (isrest) };
            var requestBody = FunctionHelp.f_get_postbody(fields, values);

            try
            {
                HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, requestBody, requestTimeout);
            }
            catch (Exception ex)
            {
                Result.Error("设计用户状态失败！" + ex.Message);
            }
        }

        /// <summary>
        /// Removes the entry for _oid from the message list (matched by oid) and from both order
        /// lists (matched by id). "0", null and empty are ignored.
        /// </summary>
        public async Task<string> DelMsg(string _oid)
        {
            if (_oid == "0")
                return "";

            if (string.IsNullOrEmpty(_oid))
                return "";

            try
            {
                object obj = null;
                if (this.Messages1 != null)
                {
                    obj = this.Messages1.FindFirst(item => item.oid == _oid);
                    if (obj != null)
                    {
                        // Remove returns a new array, so the property setter fires and bound views
                        // refresh.
                        this.Messages1 = this.Messages1.Remove((ChatInfo)obj);
                    }
                }

                if (this.OrderInfo0 != null)
                {
                    obj = this.OrderInfo0.FindFirst(item => item.id == _oid);
                    if (obj != null)
                    {
                        this.OrderInfo0 = this.OrderInfo0.Remove((OrderInfo)obj);
                    }
                }

                if (this.OrderInfo12 != null)
                {
                    obj = this.OrderInfo12.FindFirst(item => item.id == _oid);
                    if (obj != null)
                    {
                        this.OrderInfo12 = this.OrderInfo12.Remove((OrderInfo)obj);
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrMsg = ex.Message;
            }

            return "";
        }

        private void OnCmd(Object cmdParams)
        {
            // A null command parameter stays null through the cast and selects the paging branch
            // below.
            ExCommandParameter plist = (ExCommandParameter)cmdParams;
            
            if (plist == null)
            {
                // Busy stays 1 until the task below reaches its end, which holds back
                // CheckLoaded's automatic load.
                this.Busy = 1;
                Task.Run(async () =>
                {
                    if (this.TabIndex == 1)
                    {
                        // Tab 1 advances the chat page. Tabs 2 and 3 advance their own counter and
                        // set the matching Filter before GetOrder runs.
                        this.CurPageM++;
                        GetMessage();
                    }
                    else
                    {
                        switch (this.TabIndex)
                        {
                            case 2:
                                this.CurPageO14++;
                                this.Filter = "0";
                                break;
                            case 3:
                                this.CurPageO12++;
                                this.Filter = "12";
                                break;
                        }

                        GetOrder();
                    }

                    this.Busy = 0;
                });

                return;
            }

            string btnName = string.Empty;
            // The button is identified by reading its Name property through reflection. Senders
            // without one leave btnName empty and match no case.
            foreach (var property in plist.Sender.GetType().GetProperties())
            {
                if (property.Name == "Name")
                {
                    btnName = (property.GetValue(plist.Sender)).ToString();
                    break;
                }
            }

            switch (btnName)
            {
                case "btnAudio":
                    OnAudio(plist.Sender, plist.Parameter);
                    break;
                case "btnConsult1":
                    OnConsult(plist.Sender, plist.Parameter);
                    break;
            }
        }

        /// <summary>
        /// Toggles the sound between "1" and "0". Example: "1" becomes "0" and PlayV stops playing.
        /// The value is written to LoginInfo so PlayV sees it at once, and saved to
        /// AutoUpdater.config.
        /// </summary>
        private void OnAudio(DependencyObject sender, object myParams)
        {
            this.Audio = (this.Audio == "1" ? "0" : "1");
            LoginInfo.CurrentUser.audio = this.Audio;

            Config config = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
            config.Audio = this.Audio;
            config.SaveConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
        }

        /// <summary>
        /// Asks the server to clear read state, then reloads the message list from page 1. Setting
        /// Messages1 to null makes the first page replace the list instead of merging into it.
        /// </summary>
        public void OnClear()
        {
            this.ErrMsg = "";

            HttpValid.Init();

            string url = "/api/chat/clearRead";
            int requestTimeout = 30;

            try
            {
                HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, "", requestTimeout);
            }
            catch (Exception ex)
            {
                Result.Error("清除失败！" + ex.Message);
            }

            CurPageM = 1;
            MsgNum1 = 0;
            Messages1 = null;
            GetMessage();
        }

        /// <summary>
        /// Full reload: the list and count are cleared and startTime is emptied, so GetMessage
        /// sends an empty start_time.
        /// </summary>
        private async Task ue()
        {
            this.Messages1 = null;
            this.MsgNum1 = 0;
            this.startTime = "";

            GetMessage();
        }

    }
}
