/*
 * The main window's view model. On construction it reads the logged-in user from
 * LoginInfo.CurrentUser and picks a work-platform page string by user type. It then starts
 * background loads of cached lists and of the on-duty auditor. InitViews must run with the window
 * before any method that uses mywin, the frames, myPage or myPageLM, since those fields stay null
 * until then. Button clicks arrive through MyCmd and are routed by the sender's Name to handlers
 * that move a "1"/"0" Tag highlight and open pages. Most server calls share one shape: paired
 * key/value arrays, the user's post_token, a 30-second timeout, a CheckOnLine test, and an error
 * Result whose code 0 fills ErrMsg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using PelroLor.Utils;
using PelroLor.Views;
using Path = System.IO.Path;
using ZXing.Client.Result;
using System.Runtime.InteropServices;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System.Windows.Shapes;
using Newtonsoft.Json.Linq;
using LiveCharts;
using static ImTools.ArrayTools;
using PelroLor.Models;
using System.Collections;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Data;
using System.Reflection;
using static System.Net.Mime.MediaTypeNames;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// Derives from Prism's BindableBase, so every property below that assigns through SetProperty
    /// raises PropertyChanged only when the new value differs from the stored one.
    /// </summary>
    class MainViewModel : BindableBase
    {
        #region 字段
        //接口返回
        private string tips;

        /// <summary>
        /// Bound from the view. OnCmd casts the parameter straight to ExCommandParameter, so the
        /// binding must supply one whose Sender exposes a Name property.
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }
        /// <summary>
        /// Display flags for the menu sections. The constructor zeroes each of them, and no other
        /// code in this class writes them.
        /// </summary>
        private int showOrder;
        /// <summary>
        /// Holds "1" or "0". OnAudio flips it, and PlayV returns early when the user's stored value
        /// is "0".
        /// </summary>
        private string audio;
        private int showUser;
        private int showClinic;
        private int showFactory;
        private int showSys;
        private int showConsult;
        private int showBill;
        private int showTjfx;
        /// <summary>
        /// String code from the login record. The constructor branches on "9", "0", "1" and "2",
        /// and GetCaches only loads data for "9".
        /// </summary>
        private string userType;
        /// <summary>
        /// Id returned by GetDuty. Comparing it with the current user's id sets DutyOn, and it is
        /// also copied into the left-hand view model.
        /// </summary>
        private string dutyUserId;
        /// <summary>
        /// Set to 1 when GetDuty finds that the current user is the duty auditor, otherwise 0.
        /// </summary>
        private int dutyOn;
        /// <summary>
        /// When this equals "1", the constructor starts GetDuty.
        /// </summary>
        private string is_show;
        /// <summary>
        /// Has the shape "page?left,right|,". It stays null for any user type outside the four
        /// constructor cases.
        /// </summary>
        private string workPlatUrl;
        private int refLeft;

        //获取加载列表、下拉列表类 错误提醒
        private string errMsg;
        private  AuditInfo[] auditors;
        /// <summary>
        /// CheckConsult resets this to an empty array before each request, so a failed request
        /// leaves an empty list rather than stale rooms.
        /// </summary>
        private  Room[] rooms;
        private string userId;
        private string userName;
        private System.Collections.ArrayList mypam = new System.Collections.ArrayList();
        #endregion  
        #region 属性

        /// <summary>
        /// Set by GetDuty to a line naming the duty auditor, or to a "no duty auditor set" line.
        /// OnDuty embeds the current text in its confirmation question.
        /// </summary>
        public string Tips
        {
            get { return tips; }
            set { SetProperty(ref tips, value); }
        }
        public int ShowOrder
        {
            get { return showOrder; }
            set { SetProperty(ref showOrder, value); }
        }
        public string Audio
        {
            get { return audio; }
            set { SetProperty(ref audio, value); }
        }
        public int ShowUser
        {
            get { return showUser; }
            set { SetProperty(ref showUser, value); }
        }
        public int ShowClinic
        {
            get { return showClinic; }
            set { SetProperty(ref showClinic, value); }
        }
        public int ShowFactory
        {
            get { return showFactory; }
            set { SetProperty(ref showFactory, value); }
        }
        public int ShowSys
        {
            get { return showSys; }
            set { SetProperty(ref showSys, value); }
        }

        public int ShowConsult
        {
            get { return showConsult; }
            set { SetProperty(ref showConsult, value); }
        }

        public int ShowBill
        {
            get { return showBill; }
            set { SetProperty(ref showBill, value); }
        }

        public int ShowTjfx
        {
            get { return showTjfx; }
            set { SetProperty(ref showTjfx, value); }
        }
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }
        public string DutyUserId
        {
            get { return dutyUserId; }
            set { SetProperty(ref dutyUserId, value); }
        }
        public int DutyOn
        {
            get { return dutyOn; }
            set { SetProperty(ref dutyOn, value); }
        }
        public string IsShow
        {
            get { return is_show; }
            set { SetProperty(ref is_show, value); }
        }
        public string WorkPlatUrl
        {
            get { return workPlatUrl; }
            set { SetProperty(ref workPlatUrl, value); }
        }
        public int RefLeft
        {
            get { return refLeft; }
            set { SetProperty(ref refLeft, value); }
        }
        //接口返回
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        /// <summary>
        /// A plain auto-property with no change notification, so only a value set before the view
        /// reads it is shown; the constructor is the only writer.
        /// </summary>
        public string MyName { get; set; }
        public AuditInfo[] Auditors
        {
            get { return auditors; }
            set { SetProperty(ref auditors, value); }
        }
        public Room[] Rooms
        {
            get { return rooms; }
            set { SetProperty(ref rooms, value); }
        }
        public string UserId
        {
            get { return userId; }
            set { SetProperty(ref userId, value); }
        }
        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }
        /// <summary>
        /// Bound to the Enter key path. It sends the typed text into the same search as btnSearch.
        /// </summary>
        public DelegateCommand<object> MyEnter { get; set; }
        #endregion

        #region 初始化
        /// <summary>
        /// Must be created after login, because it reads LoginInfo.CurrentUser directly. A missing
        /// user would fail here, before any command or view is wired.
        /// </summary>
        public MainViewModel()
        {
            MyCmd = new DelegateCommand<object>(OnCmd);
            RefLeft = 0;
            this.ShowOrder = 0;
            this.ShowUser = 0;
            this.showTjfx = 0;
            this.ShowClinic = 0;
            this.ShowFactory = 0;
            this.ShowSys = 0;
            this.ShowConsult = 0;
            this.ShowBill = 0;
            this.DutyOn = 0;
            this.UserType = LoginInfo.CurrentUser.UserType;
            this.UserId = LoginInfo.CurrentUser.id;
            this.UserName = LoginInfo.CurrentUser.nick_name;
            this.IsShow = LoginInfo.CurrentUser.is_show;
            this.Audio = LoginInfo.CurrentUser.audio;
            this.MyName ="欢迎您！"+ LoginInfo.CurrentUser.name;
            // An empty watermark means the first GetAlertOrder call sends an empty start_time;
            // every later call sends the time derived from the previous reply.
            startTime = "";

            // Chooses the work-platform string for the user type. Each string uses the same left
            // page and differs only in the right-hand page.
            switch (UserType)
            {
                case "9"://管理员
                    this.WorkPlatUrl = "Order.xaml?Orderleft.xaml,OrderAudit.xaml|,";
                    break;
                case "0"://中心
                    this.WorkPlatUrl = "Order.xaml?Orderleft.xaml,OrderClinic.xaml|,";
                    break;
                case "1"://设计
                    this.WorkPlatUrl = "Order.xaml?Orderleft.xaml,OrderDesign.xaml|,";
                    break;
                case "2"://加工
                    this.WorkPlatUrl = "Order.xaml?Orderleft.xaml,OrderFactory.xaml|,";
                    break;
            }
            //--获取缓存
            FunctionHelp.InvokeAsyncMethod(GetCaches);


            //值班
            if (IsShow == "1")
            {
                // The duty lookup runs only for users whose is_show flag is "1". Otherwise Tips
                // and DutyOn keep their defaults.
                FunctionHelp.InvokeAsyncMethod(GetDuty);
            }
            MyEnter= new DelegateCommand<object>(OnEnter);
        }
        /// <summary>
        /// Passes the right-hand page as the sender, but OnSearch ignores the sender and acts only
        /// on the parameter text.
        /// </summary>
        private void OnEnter(object cmdParams)
        {
            OnSearch(myPage, cmdParams);
        }
        #endregion

        #region 加载附属数据

        //会诊
        public async Task<string> CheckConsult()
        {
            // Clears the previous error first, so a stale message is not shown after a successful
            // reload.
            ErrMsg = "";
            Rooms = new Room[0];
            HttpValid.Init();
            // This endpoint is built as an absolute URL from ServerD in AutoUpdater.config. The
            // other calls in this class pass paths beginning with /pc or /api instead.
            Config myconfig = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + @"\" + "AutoUpdater.config");
            string myurl = myconfig.ServerD + "/api/post/rooms";

            var timeout = 30;
            // Keys and values are paired by position, so this body sends type=order with an empty
            // relId.
            var body = new string[] { "type", "relId" };
            var bodyv = new string[] { "order","" };
            var mypb = FunctionHelp.f_get_postbody(body, bodyv);

            Result myres = null;
            try
            {
                // Uses the awaitable HttpPostCAsync variant; only CheckConsult and OnConsult use
                // it, while the other requests here call the blocking HttpPost.
                myres = await HttpValid.HttpPostCAsync(myurl, LoginInfo.CurrentUser.post_token, mypb, timeout);
                if (myres != null)
                {
                    if (FunctionHelp.CheckOnLine(myres.code))
                    {
                        // Serializing data and deserializing it again turns whatever object the
                        // Result carries into typed Room objects.
                        var rsdata = JsonConvert.SerializeObject(myres.data);
                        Rooms = JsonConvert.DeserializeObject<Room[]>(rsdata);
                    }
                }
            }
            catch (Exception ex)
            {
                // Replaces the result with an error Result so that the code check below sees code
                // 0 when an exception was thrown.
                myres = Result.Error("可用的远程会诊失败！" + ex.Message);
            }
            if (myres.code == 0)
            {
            }
            // Always returns an empty string. Callers read the outcome through Rooms and ErrMsg,
            // not through the return value.
            return "";
        }

        //获取数据字典、加工厂
        private async Task<string> GetCaches()
        {
            // Only administrators (type "9") load the factory list and the order-status
            // dictionary. The two loads are awaited one after the other, factories first.
            if (UserType == "9")
            {
                await GetFactory();
                await GetDictData();
            }
            return "";
        }



        //订单状态
        private async Task<string> GetDictData()
        {
            // This method has no await, so it runs to the end synchronously on whatever thread
            // calls it.
            ErrMsg = "";
            DictData[] myrecords = null;
            HttpValid.Init();
            var myurl = "/pc/index/getDictData";

            var timeout = 30;
            var body = new string[] { "type" };
            // Asks for the dictionary named sys_order_status. The request uses a relative path
            // that HttpValid receives as given.
            var bodyv = new string[] { "sys_order_status" };
            var mypb = FunctionHelp.f_get_postbody(body, bodyv);

            Result myres = null;
            try
            {
                myres = HttpValid.HttpPost(myurl, LoginInfo.CurrentUser.post_token, mypb, timeout);
                if (myres != null)
                {
                    if (FunctionHelp.CheckOnLine(myres.code))
                    {
                        // The reply's data is a page wrapper. Only its inner data list is cached,
                        // under the key "DictStatus".
                        PageList pList = JsonConvert.DeserializeObject<PageList>(JsonConvert.SerializeObject(myres.data));
                        var rsData = JsonConvert.SerializeObject(pList.data);
                        FunctionHelp.SetCache("DictStatus", pList.data);
                    }
                }
            }
            catch (Exception ex)
            {
                myres = Result.Error("获取数据字典失败！" + ex.Message);
            }
            if (myres.code == 0)
            {
                myrecords.Append(new DictData());
                // Shows the server's message, or the exception text stored in the error Result, in
                // the bound error field.
                ErrMsg = myres.msg;
            }
            return "";

        }

        //获取加工厂
        public async Task<string> GetFactory()
        {
            // Like GetDictData, this contains no await, so it completes synchronously within
            // GetCaches.
            ErrMsg = "";

            HttpValid.Init();
            var myurl = "/pc/user/getUserList";

            var timeout = 30;
            var body = new string[] { "type", "user_type", "is_reset", "page", "size" };
            // Sends the values paired with type, user_type, is_reset, page and size. Page 1 with
            // size 1000 means at most the first 1000 records returned are cached.
            var bodyv = new string[] { "2", "0", "2", "1", "1000" };
            var mypb = FunctionHelp.f_get_postbody(body, bodyv);

            Result myres = null;
            try
            {
                myres = HttpValid.HttpPost(myurl, LoginInfo.CurrentUser.post_token, mypb, timeout);
                if (myres != null)
                {
                    if (FunctionHelp.CheckOnLine(myres.code))
                    {
                        PageList pList = JsonConvert.DeserializeObject<PageList>(JsonConvert.SerializeObject(myres.data));

                        var rsData = JsonConvert.SerializeObject(pList.data);
                        // Stores the page's data list under "FactoryAll" so other code can read it
                        // from the cache.
                        FunctionHelp.SetCache("FactoryAll", pList.data);
                    }
                }
            }
            catch (Exception ex)
            {
                myres = Result.Error("获取加工厂失败！" + ex.Message);
            }
            if (myres.code == 0)
            {
                // Puts the error text into ErrMsg and returns the same empty string as the success
                // path.
                ErrMsg = myres.msg;
                return "";
            }
            return "";
        }
        #endregion

        /// <summary>
        /// Looks up runFrame in the window on the first call and keeps it in runObj for later
        /// calls. It then hands the order id and text to the OrderPicUp page hosted in that frame,
        /// which depends on InitViews having set mywin.
        /// </summary>
        public void RunPic(string OId, string _nopicsm)
        {
            if (runObj == null)
            {
                runObj = FunctionHelp.GetControlObject<Frame>(mywin, "runFrame");
            }

            if (runObj != null)
            {
                var parentPage = ControlsSearchHelper.GetChildObject<Page>(runObj, "") as OrderPicUp;

                parentPage.CreatePic(OId, _nopicsm);
            }
        }

        /// <summary>
        /// The window and the page/frame references below are filled by InitViews (runObj lazily by
        /// RunPic) and are null until then.
        /// </summary>
        public Window mywin;
        public Page myPage;
        /// <summary>
        /// DataContext of the page in the right frame. GetAlertOrder treats it as an
        /// OrderAuditViewModel.
        /// </summary>
        object myPageVM;
        /// <summary>
        /// View model of the left page. Every message relay method below does nothing, or only
        /// logs, when this is null.
        /// </summary>
        public OrderLeftViewModel myPageLM;
        Frame mainObj;
        Frame rightObj;
        Frame leftObj;
        Frame runObj;
        /// <summary>
        /// Captures the frames and their hosted pages once. OnSearch reads the right frame's
        /// current Source, but it casts the myPage captured here, which is not refreshed by this
        /// class.
        /// </summary>
        public void InitViews(Window _win)
        {
            mywin = _win;
            mainObj = FunctionHelp.GetControlObject<Frame>(mywin, "mainFrame");

            rightObj = ControlsSearchHelper.GetChildObject<Frame>(mywin, "rightFrame");
            if (rightObj != null)
            {
                myPage = ControlsSearchHelper.GetChildObject<Page>(rightObj, "");
                if (myPage != null)
                {
                    myPageVM = myPage.DataContext;
                }
            }



            leftObj = ControlsSearchHelper.GetChildObject<Frame>(mywin, "leftFrame");
            if (leftObj != null)
            {
                var parentPage = ControlsSearchHelper.GetChildObject<Page>(leftObj, "");

                // A direct cast, so the left page's DataContext must be an OrderLeftViewModel.
                myPageLM = (OrderLeftViewModel)parentPage.DataContext;
            }
        }

        /// <summary>
        /// Poll watermark for GetAlertOrder. It starts empty and is rewritten from the server's
        /// reply time after each successful call.
        /// </summary>
        public string startTime { get; set; }

        #region WebSocket


        /// <summary>
        /// Contains no await. It returns immediately when the stored audio flag is "0"; otherwise
        /// it queues playback on the Main window's dispatcher through BeginInvoke and returns
        /// before the sound plays. Sound "2" is played twice, any other value once.
        /// </summary>
        public async Task PlayV(string videoNum)
        {
            if (LoginInfo.CurrentUser.audio == "0")
            {
                return;
            }
            ((mywin as Main)).Dispatcher.BeginInvoke(new Action(() =>
            {
                //播放提示音
                if (videoNum == "2")
                {
                    FunctionHelp.PlayVideo(videoNum); FunctionHelp.PlayVideo(videoNum);
                }
                else
                {
                    FunctionHelp.PlayVideo(videoNum);
                }
            }));
            
        }

        /// <summary>
        /// Relays message deletion for the given order to the left-hand view model, if InitViews
        /// found one.
        /// </summary>
        public async Task<string> DelMsg(string _oid)
        {

            if (myPageLM != null)
            {
                myPageLM.DelMsg(_oid);
            }
            return "";
        }
        /// <summary>
        /// Relays a chat mark of the given type for the order to the left-hand view model.
        /// </summary>
        public async Task<string> ChatMark(string _oid,string _type)
        {

            if (myPageLM != null)
            {
                myPageLM.ChatMark(_oid, _type);
            }
            return "";
        }
        /// <summary>
        /// Resets the left list to page 1 before refreshing. An empty title means the message
        /// targets this order, so OId is switched to it first; any other title refreshes without
        /// changing the open order.
        /// </summary>
        public async Task<string> RefAlertMsg(string _oid,string _title, string _time)
        {

            if (myPageLM != null)
            {
                myPageLM.CurPage = 1;
                if (_title == "") {
                    
                    myPageLM.OId = _oid;
                }
                myPageLM.RefAlertMsg(_oid, _title, _time);//单独刷新消息
            }
            else
            {
                FunctionHelp.Log("Chat", "myPageLM not find");
            }
            return "";
        }
        /// <summary>
        /// Resets paging to 1 and lets the left view model select the given order through SetOId.
        /// </summary>
        public async Task<string> RefAlertNum(string _oid)
        {
            //订单消息
            if (myPageLM != null)
            {
                myPageLM.CurPage = 1;
                myPageLM.SetOId(_oid);
            }
            return "";
        }
        /// <summary>
        /// Asks the left view model for its recent items and always returns an empty string.
        /// </summary>
        public async Task<string> GetAlertMsg2(int read)
        {
            //订单消息
            if (myPageLM != null)
            {
                myPageLM.GetRecent();//单独刷新消息
            }
            return "";
        }
        /// <summary>
        /// Returns "1" only when _oid is not "0" and matches the order currently open on the left.
        /// Example: with OId "15", an _oid of "15" gives "1" and no sound. An _oid of "20" plays
        /// sound "1" and gives "0", and "0" gives "0" with no sound.
        /// </summary>
        public async Task<string> GetAlertMsg(string _oid)
        {
            string opened = "0";
            //订单消息
            if (myPageLM != null)
            {
                try
                {
                    if (myPageLM.OId != _oid && _oid != "0")
                    {
                        await PlayV("1");
                    }
                    else if (_oid != "0")
                    {
                        opened = "1";
                    }
                    // Runs GetMessage on the thread pool without awaiting it. The try block only
                    // covers starting the task, so exceptions raised inside GetMessage do not
                    // reach this catch.
                    Task task = Task.Run(async () =>
                    {
                        myPageLM.GetMessage();//单独刷新消息
                    });
                }
                catch (Exception er)
                {
                    FunctionHelp.Log("刷新左侧消息", er.Message);
                }
            }
            return opened;
        }
        public async Task ClearMsg()
        {
            //订单消息
            if (myPageLM != null)
            {
                try
                {
                    // Clears the left messages on the thread pool, using the same start-and-forget
                    // pattern as GetAlertMsg.
                    Task task = Task.Run(async () =>
                    {
                        myPageLM.OnClear(0);//单独刷新消息
                    });
                }
                catch (Exception er)
                {
                    FunctionHelp.Log("刷新左侧消息", er.Message);
                }
            }
        }

        /// <summary>
        /// Awaits the left view model's auditor refresh and passes on its text. Any exception is
        /// swallowed, and the caller then gets an empty string.
        /// </summary>
        public async Task<string> GetUserList()
        {
            string retMsg = "";
            //订单消息
            if (myPageLM != null)
            {
                try
                {
                    retMsg = await myPageLM.GetAudit();//单独刷新
                }
                catch (Exception)
                {


                }
            }
            return retMsg;
        }
        #endregion

        #region 审核员相关
        /// <summary>
        /// Sends the current user's id. On success it records the duty auditor, sets Tips and
        /// DutyOn, and pushes the id to the left view model before refreshing its auditor list.
        /// </summary>
        public async Task<string> GetDuty()
        {
            ErrMsg = "";

            HttpValid.Init();
            var myurl = "/pc/audit/getDuty";

            var timeout = 30;
            var body = new string[] { "id" };
            var bodyv = new string[] { LoginInfo.CurrentUser.id };
            var mypb = FunctionHelp.f_get_postbody(body, bodyv);

            Result myres = null;
            try
            {
                myres = HttpValid.HttpPost(myurl, LoginInfo.CurrentUser.post_token, mypb, timeout);
                if (myres != null)
                {
                    if (FunctionHelp.CheckOnLine(myres.code))
                    {
                        var mytem = JsonConvert.DeserializeObject<CommonMsg>(JsonConvert.SerializeObject(myres.data));
                        DutyUserId = mytem.id;
                        Tips = "当前值班审核员为："+mytem.name;
                        // Example: when the current user id is "7" and the server returns id "7",
                        // DutyOn becomes 1; any other returned id gives 0.
                        if (DutyUserId == LoginInfo.CurrentUser.id)
                        {
                            this.DutyOn = 1;
                        }
                        else
                        {
                            this.DutyOn = 0;
                        }
                        if (myPageLM != null)
                        {
                            try
                            {
                                myPageLM.DutyUserId = DutyUserId;
                                // The returned task is not awaited here, and the empty catch only
                                // covers exceptions thrown before that task yields.
                                myPageLM.GetAudit();//刷新审核员数据
                            }
                            catch (Exception)
                            {

                                
                            }
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                myres = Result.Error("获取值班审核员失败！" + ex.Message);
            }
            if (myres.code == 0)
            {
                // A code 0 result, from the server or from a caught exception, is shown as "no
                // duty auditor set".
                Tips = "当前未设置值班审核员";
                ErrMsg = myres.msg;
            }

            return "";
        }
        #endregion

        #region 订单
        /// <summary>
        /// Polls for reminder counts since startTime, then moves the watermark forward from the
        /// server's reply time. It passes the counts to the audit page's view model and plays a
        /// sound when take_num is positive.
        /// </summary>
        public async Task<string> GetAlertOrder()
        {
            ErrMsg = "";

            HttpValid.Init();

            
            var myurl = "/pc/index/getTips";

            var timeout = 30;
            var body = new string[] { "start_time" };
            var bodyv = new string[] { startTime};
            var mypb = FunctionHelp.f_get_postbody(body, bodyv);

            Result myres = null;
            try
            {
                myres = HttpValid.HttpPost(myurl, LoginInfo.CurrentUser.post_token, mypb, timeout);
                if (myres != null)
                {
                    if (FunctionHelp.CheckOnLine(myres.code))
                    {
                        // A reply time shorter than 15 characters goes through FormDate and is
                        // moved back two seconds. Longer values are stored as they are.
                        if (myres.time.Length < 15)
                        {
                            startTime = FunctionHelp.FormDate(myres.time);
                            //提前两秒查
                            DateTime time1 = DateTime.Parse(startTime);
                            // The two-second rewind makes consecutive polls overlap, so items
                            // stamped near the previous boundary are queried again. For example, a
                            // parsed time ending 10:00:05 is stored ending 10:00:03 in yyyy-MM-dd
                            // HH:mm:ss form.
                            time1 = time1.AddSeconds(-2);
                            startTime = time1.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else { 
                            startTime = myres.time;
                        }
                        var mytem = JsonConvert.DeserializeObject<AlertNum>(JsonConvert.SerializeObject(myres.data));
                        if (myPageVM != null)
                        {
                            // If the right page's view model is not an OrderAuditViewModel, the
                            // as-cast yields null. The resulting exception is swallowed, so the
                            // counts are simply not shown.
                            try
                            {
                                (myPageVM as OrderAuditViewModel).NeedRef = 2;
                                (myPageVM as OrderAuditViewModel).SetMsg(mytem.audit_num,mytem.wt_dsh_num,mytem.dw_sh_num,
                                    mytem.dw_sjs_num,mytem.dw_jgc_num,mytem.djd_sjs_num,mytem.djd_jgc_num,
                                    mytem.take_num,mytem.return_num,mytem.rework_num,mytem.ds_failed_num, mytem.ds_audit_num);
                            }
                            catch (Exception)
                            {


                            }
                        }
                        // Sound "2" is the one PlayV plays twice.
                        if (mytem.take_num > 0)
                        {
                            await PlayV("2");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myres = Result.Error("获取提醒信息失败！" + ex.Message);
            }
            if (myres.code == 0)
            {
                ErrMsg = myres.msg;
            }


            return "";
        }
        #endregion

        #region 点击公共相关
        //模拟主菜单的选项跳转，子菜单隐藏
        public Button lastMenu { get; set; }
        public Button lastB { get; set; }

        //关掉当前界面（用于跳转）

        //针对跳转菜单
        private void initClose()
        {
            // Asks FunctionHelp.CloseOpen to close each listed page name before another menu
            // target opens.
            foreach(string jumppg in new List<string> { 
            "OrderSPg", "UserSetPg", "UserCLPg", "UserSLPg", "UserDLPg", "UserReLPg",
            "OrderCxPg","ReturnCxPg","ReturnRepPg","PunishSPg","TDesignPg","TServicePg",
            "TMinePg","PriceSetLPg","DataBoardPg","DicLPg",
            "PunishLevelPg","ChatCommPg","DataBoardPg","BillSPg","BillPPg"})
            {
                FunctionHelp.CloseOpen(jumppg);
            }

        }

        /// <summary>
        /// Every command, including btnSearch and btnAudio, first closes the jump pages listed in
        /// initClose. The Name is then found by reflection, so any sender type with a public Name
        /// property works; without one, myname stays empty and no case runs.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter myparams = (ExCommandParameter)cmdParams;
            this.initClose();
            string myname = string.Empty;
            System.Reflection.PropertyInfo[] properties = myparams.Sender.GetType().GetProperties();
            foreach (var property in properties)
            {
                if (property.Name == "Name")
                {
                    myname = property.GetValue(myparams.Sender).ToString();
                    break;
                }
            }

            switch (myname)
            {
                case "btnSearch"://搜索
                    {
                        this.OnSearch(myparams.Sender, myparams.Parameter);
                    }
                    break;

                #region  订单
                // These names go to OnTagM2, which moves the menu highlight and opens the page
                // matched by name.
                case "btnOrder0":
                case "btnOrder1":
                case "btnOrder2":
                case "btnOrder3":
                case "btnOrder6":
                case "btnOrder7":
                case "btnOrder9_1":
                case "btnProduct1":
                case "btnOrder9_2":
                case "btnProduct2":
                case "btnOrder9_3":
                case "btnProduct3":
                case "btnOrder9_4":
                case "btnOrder9_5":
                case "btnTjfx1":
                case "btnTjfx2":
                case "btnTjfx3":
                case "btnDataBoard":
                case "btnSys1":
                case "btnSys2":
                    {
                        this.OnTagM2(myparams.Sender, myparams.Parameter, myname);
                    }
                    break;
                #endregion
                #region 用户
                case "btnUser1":
                case "btnUser2":
                case "btnUser3":
                case "btnUser4":
                case "btnUser5":
                case "btnUser6":
                case "btnClinic1":
                    {
                        this.OnTagM3(myparams.Sender, myparams.Parameter, myname);
                    }
                    break;
                #endregion
                #region 账单
                case "btnBill1":
                case "btnBill2":
                case "btnBill4":
                case "btnBill0":
                case "btnBill7":
                case "btnBill8":
                    {
                        this.OnTagM4(myparams.Sender, myparams.Parameter, myname);
                    }
                    break;
                #endregion
                #region 工作台按钮
                //模拟菜单按钮
                case "btnWorkPlat":
                    {
                        // Moves the highlight Tag from the previously active button to the
                        // work-platform button and closes the open jump pages. No page is opened
                        // here.
                        if (lastMenu != null)
                        {
                            lastMenu.Tag = "0";
                        }
                        this.initClose();
                        lastMenu = myparams.Sender as Button;
                        lastMenu.Tag = "1";
                    }
                    break;
                //改变消息播放的选择
                case "btnAudio":
                    {
                        this.OnAudio(myparams.Sender, myparams.Parameter);
                    }
                    break;
                //远程会诊
                case "btnConsult1":
                    {
                        this.OnConsult(myparams.Sender, myparams.Parameter);
                    }
                    break;
                //值班待办
                case "btnDuty":
                    {
                        this.OnDuty(myparams.Sender, myparams.Parameter);
                    }
                    break;
                //模拟菜单按钮
                case "funcButton":
                    {
                        // The function buttons share one Name and are told apart by Tag, so each
                        // must carry a non-null Tag.
                        string btnTag = (myparams.Sender as Button).Tag.ToString();
                        switch (btnTag)
                        {
                            case "OrderSet":
                                // Opens the PopOrder popup if the window contains it.
                                Popup myobj = FunctionHelp.GetControlObject<Popup>(mywin, "PopOrder");
                                if (myobj != null)
                                {
                                    myobj.IsOpen = true;
                                }
                                break;
                            case "UserSet":
                                FunctionHelp.showInfo(new UserSet(), myparams.Sender, null);
                                break;
                            case "OrderOver":
                                // Unlike UserSet, this dialog is given the window as its third
                                // argument.
                                FunctionHelp.showInfo(new Views.temp(), myparams.Sender, mywin);
                                break;
                            case "Meeting":
                                FunctionHelp.ActivateOpen("RemoteMeetPg");
                                break;
                        }
                    }
                    break;
                    #endregion
            }
        }
        #region  会诊
        /// <summary>
        /// 远程会诊
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="myParams"></param>
        private async Task OnConsult(DependencyObject sender, object myParams)
        {
            // Clears the error text before prompting for a room name.
            ErrMsg = "";
            Result myres = FunctionHelp.ShowPrompt("请输入房间名称：", "", sender);
            // Cancelling the prompt (code 0) or entering an empty name stops here before any
            // request is made.
            if (myres.code == 0 || myres.data.ToString() == "")
            {
                return;
            }

            //加载远程视频咨询
            HttpValid.Init();
            Config myconfig = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + @"\" + "AutoUpdater.config");
            string myurl = myconfig.ServerD + "/api/post/room/init";

            var timeout = 30;
            var body = new string[] { "title","type", "relId", "chairId","rand" };
            // The same random number is sent to the server and passed to the RemoteMeet window, so
            // both sides use one value for this session.
            string _randNum = FunctionHelp.GenerateVerifiedNumber();
            // Sends the room title, type order, an empty relId and the current user as chairId.
            var bodyv = new string[] { myres.data.ToString(),"order", "", LoginInfo.CurrentUser.id, _randNum };
            var mypb = FunctionHelp.f_get_postbody(body, bodyv);

            Result myres1 = null;
            try
            {
                myres1 = await HttpValid.HttpPostCAsync(myurl, LoginInfo.CurrentUser.post_token, mypb, timeout);
                if (myres1 != null)
                {
                    if (FunctionHelp.CheckOnLine(myres1.code))
                    {
                        // Started without await, so the room list refreshes in the background
                        // while the meeting window opens.
                        CheckConsult();

                        // Closes any RemoteMeetPg already open before a new meeting window is
                        // shown.
                        FunctionHelp.CloseOpen("RemoteMeetPg");
                         Token mch = JsonConvert.DeserializeObject<Token>(JsonConvert.SerializeObject(myres1.data));
                        // The token from the reply and ServerE from the config go to the meeting
                        // window. EndConsult is called as soon as showInfo2 returns.
                        FunctionHelp.showInfo2(new RemoteMeet(LoginInfo.CurrentUser.id, LoginInfo.CurrentUser.nick_name, myconfig.ServerE, mch.token, _randNum), FunctionHelp.GetWindow(mywin));
                        //结束房间
                        EndConsult();
                    }
                }
            }
            catch (Exception ex)
            {
                myres1 = Result.Error("远程会诊创建失败！" + ex.Message);
            }
            // On a code 0 result the message is shown both in ErrMsg and in a message box.
            if (myres1.code == 0)
            {
                ErrMsg = myres1.msg;
                FunctionHelp.ShowMsgBox(myres1.msg, 2);
                return;
            }
        }
        /// <summary>
        /// 结束远程会诊
        /// </summary>
        public void EndConsult()
        {
            // Posts a fixed content string with type order to the room-list endpoint. The reply,
            // including an error Result built from an exception, is not read afterward.
            ErrMsg = "";
            HttpValid.Init();
            var myurl = "/api/room/updateRoomList";

            var timeout = 30;
            var body = new string[] { "content" };
            var bodyv = new string[] { "{\"type\":\"order\"}" };
            var mypb = FunctionHelp.f_get_postbody(body, bodyv);

            Result myres = null;
            try
            {
                myres = HttpValid.HttpPost(myurl, LoginInfo.CurrentUser.post_token, mypb, timeout);
            }
            catch (Exception ex)
            {
                myres = Result.Error("发送失败！" + ex.Message);
            }
        }
        #endregion

        #region 消息提示
        /// <summary>
        /// 消息提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="myParams"></param>
        private void OnAudio(DependencyObject sender, object myParams)
        {
            // Any value other than "1" becomes "1". For example, "0" gives "1", "1" gives "0", and
            // null gives "1". The new value is copied to LoginInfo because PlayV checks that copy,
            // and it is saved to AutoUpdater.config for later sessions.
            Audio = Audio == "1" ? "0" : "1";
            LoginInfo.CurrentUser.audio = Audio;
            Config myconfig = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + @"\" + "AutoUpdater.config");
            myconfig.Audio = Audio;
            myconfig.SaveConfig(AppDomain.CurrentDomain.BaseDirectory + @"\" + "AutoUpdater.config");
        }
        //搜索
        private void OnSearch(DependencyObject sender, object myParams)
        {
            // Does nothing before InitViews has found the right frame. Only when that frame's
            // Source contains "OrderAudit" is the trimmed text passed to the audit page's
            // GotobtnPop0.
            if (rightObj == null)
            {
                return;
            }
            var url = rightObj.Source.ToString();
            if (url.IndexOf("OrderAudit") >= 0)
            {
                ((OrderAudit)myPage).GotobtnPop0(myParams.ToString().Trim());
            }
        }
        #endregion

        #region  退出

        /// <summary>
        /// Posts the given is_reset value to the user update endpoint. The reply is not read
        /// afterward.
        /// </summary>
        public void CloseMain(string isrest)
        {
            ErrMsg = "";
            HttpValid.Init();
            var myurl = "/pc/user/update";

            var timeout = 30;
            var body = new string[] { "is_reset" };
            var bodyv = new string[] { isrest };
            var mypb = FunctionHelp.f_get_postbody(body, bodyv);

            Result myres = null;
            try
            {
                myres = HttpValid.HttpPost(myurl, LoginInfo.CurrentUser.post_token, mypb, timeout);
            }
            catch (Exception ex)
            {
                myres = Result.Error("设计用户状态失败！" + ex.Message);
            }
        }
        #endregion

        #region 值班
        /// <summary>
        /// 设为值班
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="myParams"></param>
        private void OnDuty(DependencyObject sender, object myParams)
        {
             // Only an explicit false cancels; true or a null answer both go on to set the current
             // user as duty auditor.
             bool? isSelect = FunctionHelp.showConfirm("注意！"+Tips+"，设置后，您将成为带班审核员，所有需处理的接单任务或消息将来您处理。确定要成为值班审核员吗?", sender);
            if (isSelect == false)
            {
                return;
            }
            ErrMsg = "";
            HttpValid.Init();
            var myurl = "/pc/audit/setDuty";

            var timeout = 30;
            var body = new string[] { "id" };
            var bodyv = new string[] { LoginInfo.CurrentUser.id };
            var mypb = FunctionHelp.f_get_postbody(body, bodyv);

            Result myres = null;
            try
            {
                // A blocking post with the current user's id. DutyOn, DutyUserId and Tips are not
                // updated here.
                myres = HttpValid.HttpPost(myurl, LoginInfo.CurrentUser.post_token, mypb, timeout);
            }
            catch (Exception ex)
            {
                myres = Result.Error("设置失败！" + ex.Message);
            }
            // A code 0 result shows its message; any other code is reported as success.
            if (myres.code == 0)
            {
                FunctionHelp.ShowMsgBox(myres.msg, 2);
            }
            else
            {
                FunctionHelp.ShowMsgBox("设置成功！", 2);
            }
        }

        #endregion
        #region 模拟菜单按钮
        //账单管理
        private void OnTagM4(DependencyObject sender, object myParams, string btnName)
        {
            // On first use the work-platform button stands in as the previous button, so there is
            // always a Tag to reset. The sender must be a Button.
            if (lastMenu == null)
            {
                lastMenu = FunctionHelp.GetControlObject<Button>(mywin, "btnWorkPlat");
            }
            lastMenu.Tag = "0";
            lastMenu = (Button)sender;
            lastMenu.Tag = "1";
            object myobj = null;
            switch (btnName)
            {
                case "btnBill0":
                    // The button's number is passed through: btnBill0, 1, 2 and 4 open BillS with
                    // 0, 1, 2 and 4.
                    myobj = new BillS(0);
                    break;
                case "btnBill1":
                    myobj = new BillS(1);
                    break;
                case "btnBill2":
                    myobj = new BillS(2);
                    break;
                case "btnBill4":
                    myobj = new BillS(4);
                    break;
                case "btnBill7":
                    myobj = new BillR();
                    break;
                case "btnBill8":
                    myobj = new BillP();
                    break;
            }
            if (myobj != null)
            {
                // Shows the chosen page, then asks the Main window to switch its filter on. This
                // happens only when a page matched.
                FunctionHelp.showInfo2(myobj, mywin);

                (mywin as Main).OnFilter(true);
            }
        }

        //用户管理
        private void OnTagM3(DependencyObject sender, object myParams, string btnName)
        {
            // Same highlight handoff as OnTagM4, applied to the user-management buttons.
            if (lastMenu == null)
            {
                lastMenu = FunctionHelp.GetControlObject<Button>(mywin, "btnWorkPlat");
            }
            lastMenu.Tag = "0";
            lastMenu = (Button)sender;
            lastMenu.Tag = "1";
            object myobj = null;
            switch (btnName)
            {
                case "btnUser1":
                    // btnUser1 to btnUser4 open UserCL with 0, 1, 2 and 4.
                    myobj = new UserCL(0);
                    break;
                case "btnUser2":
                    myobj = new UserCL(1);
                    break;
                case "btnUser3":
                    myobj = new UserCL(2);
                    break;
                case "btnUser4":
                    myobj = new UserCL(4);
                    break;
                case "btnUser5":
                    myobj = new UserSL();
                    break;
                case "btnUser6":
                    myobj = new UserDL();
                    break;
                case "btnClinic1"://诊所
                    // The clinic list is UserReL with (0, 0); the factory buttons in OnTagM2 use
                    // (2, 0) and (2, 1).
                    myobj = new UserReL(0, 0);
                    break;
            }
            if (myobj != null)
            {
                // Shown only when a page matched, followed by the Main window's filter call, as in
                // OnTagM4.
                FunctionHelp.showInfo2(myobj, mywin);

                (mywin as Main).OnFilter(true);
            }
        }

        /// <summary>
        /// Handles the order, product, statistics, system and data-board menu buttons, using the
        /// same highlight handoff as OnTagM4. It opens the page matched by name, and names without
        /// a case only move the highlight.
        /// </summary>
        private void OnTagM2(DependencyObject sender, object myParams, string btnName)
        {
            if (lastMenu == null)
            {
                lastMenu = FunctionHelp.GetControlObject<Button>(mywin, "btnWorkPlat");
            }
            lastMenu.Tag = "0";
            lastMenu = (Button)sender;
            lastMenu.Tag = "1";
            object myobj = null;
            switch (btnName)
            {
                case "btnOrder0":
                    myobj = new OrderHJ();
                    break;
                case "btnOrder1":
                    myobj = new ReturnCx();//退单
                    break;
                case "btnOrder2":
                    myobj = new PunishS();//处罚
                    break;
                case "btnOrder3"://沟通
                    myobj = new ChatComm();
                    break;
                case "btnOrder6":
                case "btnOrder7":
                case "btnOrder9_1":
                case "btnOrder9_2":
                case "btnOrder9_3":
                case "btnOrder9_4":
                case "btnOrder9_5":
                    // Derives the list argument from the button name. For example, btnOrder9_2
                    // loses its "btnOrder" prefix to give "9_2", then the underscore becomes a
                    // hyphen to give "9-2"; btnOrder6 gives "6".
                    myobj = new OrderCx(btnName.Replace("btnOrder","").Replace("_","-"));
                    break;
                case "btnProduct1"://加工
                    myobj = new UserReL(2, 0);
                    break;
                case "btnProduct2":
                    myobj = new UserReL(2, 1);
                    break;
                case "btnProduct3"://价格
                    myobj = new PriceSetL();
                    break;//收费标准

                case "btnSys1":
                    myobj = new DicL();
                    break;
                case "btnSys2":
                    myobj = new PunishLevel();
                    break;
                case "btnDataBoard":
                    {
                        myobj = new DataBoard();
                    }
                    break;
            }
               
            // As in the other menu handlers, the window filter is switched on only after a page is
            // shown.
            if (myobj != null)
            {
                FunctionHelp.showInfo2(myobj, mywin);

                (mywin as Main).OnFilter(true);
            }
        }
        #endregion  分割



        /// <summary>
        /// 外部连接直接跳转
        /// </summary>
        public void UrlDirect(object myParams)
        {
            // Null or empty input returns at once.
            if (myParams == null || myParams.ToString() == "")
            {
                return;
            }
            string[] pmsv = new string[] { "", "", "" };
            var sender = myParams.ToString();
            // A "?" at index 0 does not count, so the text must have a page name before it. For
            // "Order.xaml?Orderleft.xaml,OrderAudit.xaml|,", the page is "Order.xaml", pmsv[0]
            // becomes "Orderleft.xaml,OrderAudit.xaml" and pmsv[1] becomes ",".
            if (sender.IndexOf("?") > 0)
            {
                ArrayList pa = FunctionHelp.f_split(sender, "?");
                myParams = pa[0].ToString();
                ArrayList ab = FunctionHelp.f_split(pa[1].ToString(), "|");
                pmsv[0] = ab[0].ToString();
                // The third slot is filled only when the part after "?" has at least three
                // "|"-separated pieces; missing pieces stay empty strings.
                if (ab.Count > 1)
                {
                    pmsv[1] = ab[1].ToString();
                }
                if (ab.Count > 2)
                {
                    pmsv[2] = ab[2].ToString();
                }
            }
        }


        #endregion
    }
}
