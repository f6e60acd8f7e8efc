/*
 * Drives the application's main window: it sizes itself to the screen work area, loads the order
 * page into its frame with a left/right page pair picked by the view model's user type, and opens
 * a WebSocket whose address comes from the updater config. Socket messages are handled off the UI
 * thread and matched by substring. The first message that carries data supplies a client id, which
 * is sent back to bind the connection. Tip messages are queued one tip type at a time and then
 * sent to view-model refresh calls. A dispatcher timer first records screen scale ratios once
 * layout exists, then works hourly. Closing stops reconnection, prunes cache folders and may
 * cancel itself while upload images remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using WebSocket4Net;

namespace PelroLor.Views
{
/// <summary>
/// Main.xaml 的交互逻辑
/// </summary>
public partial class Main : Window
{
        /// <summary>
        /// Starts at one second so the first tick runs after layout has produced real sizes;
        /// OnGarbageCollection then stretches it to one hour.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer GCTimer;
        public LoginInfo? userInfo { get; set; }
        public Main()
        {
            GCTimer = new System.Windows.Threading.DispatcherTimer();
            BindId = "";
            // Date string captured once at startup; CheckOtherDay compares it with today's string
            // and shuts the app down when they differ.
            enterDate = DateTime.Now.ToString("yyyy-MM-dd");
            dt = new System.Windows.Media.Animation.DoubleAnimation();
            InitializeComponent();

            this.Unloaded += OnUnLoaded;

            // A logoff or system shutdown calls CloseMain with "1", the same value OnClosing and
            // the away branch of Rest_Deal pass.
            Application.Current.SessionEnding += Current_SessionEnding;
            Application.Current.Activated += Current_Activated;
            myvm = new MainViewModel();
            this.DataContext = myvm;
            this.Top = 0.0D;
            this.Left = 0.0D;
            // The window sits at the origin and is 14 units wider and taller than the work area.
            this.Width = System.Windows.SystemParameters.WorkArea.Width + 14;
            this.Height = System.Windows.SystemParameters.WorkArea.Height + 14;
            // Passed as navigation extra data and handed to the loaded page by
            // Frame_LoadCompleted; slot 0 names the left and right page files, slot 1 the two
            // names "leftme,rightme". An unmatched user type leaves slot 0 empty.
            string[] pageInfo = { "", "" };
            switch (myvm.UserType)
            {
                case "9":
                    pageInfo[0] = "Orderleft.xaml,OrderAudit.xaml";
                    break;
                case "0":
                    pageInfo[0] = "Orderleft.xaml,OrderClinic.xaml";
                    break;
                case "1":
                    pageInfo[0] = "Orderleft.xaml,OrderDesign.xaml";
                    break;
                case "2":
                    pageInfo[0] = "Orderleft.xaml,OrderFactory.xaml";
                    break;


            }
            pageInfo[1] = "leftme,rightme";
            this.mainFrame.Navigate(new Uri("../Views/Order.xaml", UriKind.Relative), pageInfo);

            GCTimer.Interval = TimeSpan.FromSeconds(1);
            GCTimer.Start();
            // Attaching the tick handler after Start is fine, because the first tick comes only
            // after the one-second interval.
            EventsRegistion();
            try
            {
                // If loading the config or creating the socket throws, the window keeps running
                // with webSocket left null and no live updates.
                Config c = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
                webSocket = new WebSocket4Net.WebSocket(c.ServerB);
                webSocket.MessageReceived += WebSocket_MessageReceived;
                webSocket.Closed += WebSocket_Closed;
                ConnectWebSocket();
            }
            catch (Exception ex)
            {
                string error = ex.Message;
            }
        }
        private string enterDate;
        private void Current_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            myvm.CloseMain("1");
        }
        /// <summary>
        /// When this window unloads, every other open window is closed except those whose Name
        /// contains "LoginPg". Each close sits in its own try, so one failure does not stop the
        /// rest.
        /// </summary>
        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            var windows = Application.Current.Windows.OfType<Window>();

            foreach (var item in windows)
            {
                if (!item.Equals((Window)sender))
                {
                    try
                    {
                        if (item.Name.IndexOf("LoginPg") < 0)
                        {
                            item.Close();
                        }
                    }
                    catch
                    {

                    }

                }

            }
        }
        /// <summary>
        /// Public hook for refreshing alert orders; the result of GetAlertOrder is not awaited
        /// here.
        /// </summary>
        public void RefMsg()
        {
            myvm.GetAlertOrder();
        }
        /// <summary>
        /// closing becomes 1 once OnClosing runs and stops WebSocket_Closed from reconnecting;
        /// closnum counts close attempts for the upload guard in OnClosing.
        /// </summary>
        int closing = 0, closnum = 0;
        public WebSocket webSocket;
        /// <summary>
        /// Empty means the connection is not yet bound; the first message containing "data" fills
        /// it and triggers SendMsg.
        /// </summary>
        public string BindId;

        /// <summary>
        /// Returns early when already open; an exception from Open is dropped, and the next Closed
        /// event or call tries again.
        /// </summary>
        private void ConnectWebSocket()
        {
            if (webSocket.State == WebSocketState.Open)
            {
                return;
            }

            try
            {
                webSocket.Open();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        /// <summary>
        /// Messages are silently dropped while the socket is not open.
        /// </summary>
        private void SendMessage(string message)
        {
            if (webSocket.State == WebSocketState.Open)
            {
                webSocket.Send(message);
            }
        }
        /// <summary>
        /// Per tip type busy flag: 1 while ResponseMsg runs for that type, 0 otherwise, so messages
        /// of one type are handled roughly one at a time.
        /// </summary>
        private Dictionary<string, int> ListMsg = new Dictionary<string, int>();
        private int dispatchCs = 0;
        /// <summary>
        /// Unless the window is closing, a dropped connection clears BindId so the next data
        /// message re-binds, then reopens at once.
        /// </summary>
        private void WebSocket_Closed(object sender, EventArgs e)
        {
            if (closing == 0)
            {
                BindId = ""; // 新连接重新绑定
                ConnectWebSocket();
            }
        }
        /// <summary>
        /// Date strings in yyyy-MM-dd form differ as soon as a tick or ping arrives after midnight.
        /// Close and Shutdown are queued on the dispatcher because this also runs from thread-pool
        /// work started by the socket handler.
        /// </summary>
        private void CheckOtherDay()
        {
            if (enterDate != DateTime.Now.ToString("yyyy-MM-dd"))
            {
                myvm.CloseMain("1");
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                           new System.Threading.ThreadStart(delegate
                           {
                               this.Close();
                               System.Windows.Application.Current.Shutdown();
                           }
                           ));
            }
        }

        /// <summary>
        /// All work moves onto Task.Run, so the socket's receive thread returns immediately and
        /// several messages can be processed at once.
        /// </summary>
        private async void WebSocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            Task.Run(async () =>
            {
                // Binding happens only while BindId is empty; IndexOf > 0 ignores a match at
                // position 0, which a JSON text starting with "{" never has. A parse failure
                // leaves BindId empty, so a later message can try again.
                if (BindId == "" && e.Message.IndexOf("data") > 0)
                {
                    try
                    {
                        BindInfor myInfor = Newtonsoft.Json.JsonConvert.DeserializeObject<BindInfor>(e.Message);
                        BindId = myInfor.data.client_id;
                        SendMsg();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // Any message containing "ping" past the first character counts as a heartbeat: it
                // only runs the date check and ends processing.
                if (e.Message.IndexOf("ping") > 0)
                {
                    CheckOtherDay();
                    return;
                }
                try
                {
                    // A message qualifies when it contains any of these tip names; its JSON is
                    // then read into BindInfor.
                    if (e.Message.IndexOf("order_tips") > 0 || e.Message.IndexOf("chat_tips") > 0 || e.Message.IndexOf("msg_tips") > 0 || e.Message.IndexOf("user_tips") > 0 || e.Message.IndexOf("audit_tips") > 0 || e.Message.IndexOf("version_tips") > 0 || e.Message.IndexOf("chat_del") > 0 || e.Message.IndexOf("chat_mark") > 0 || e.Message.IndexOf("room_tips") > 0)
                    {
                        BindInfor? myInfor = Newtonsoft.Json.JsonConvert.DeserializeObject<BindInfor>(e.Message);
                        // When the payload has a mark, the message type and mark are sent straight
                        // back through RepMsg before any other handling.
                        if (myInfor.data.mark != null)
                        {
                            RepMsg(myInfor.type, myInfor.data.mark);
                        }
                        string TipsType = "";
                        // The order of this chain decides the type when several names appear; for
                        // example, text holding both "chat_tips" and "msg_tips" is handled as
                        // chat_tips.
                        if (e.Message.IndexOf("chat_tips") > 0)
                        {
                            TipsType = "chat_tips";
                        }
                        else if (e.Message.IndexOf("msg_tips") > 0)
                        {
                            TipsType = "msg_tips";
                        }
                        else if (e.Message.IndexOf("order_tips") > 0)
                        {
                            TipsType = "order_tips";
                        }
                        else if (e.Message.IndexOf("user_tips") > 0)
                        {
                            TipsType = "user_tips";
                        }
                        else if (e.Message.IndexOf("audit_tips") > 0)
                        {
                            TipsType = "audit_tips";
                        }
                        else if (e.Message.IndexOf("chat_del") > 0)
                        {
                            TipsType = "chat_del";
                        }
                        else if (e.Message.IndexOf("chat_mark") > 0)
                        {
                            TipsType = "chat_mark";
                        }
                        else if (e.Message.IndexOf("version_tips") > 0)
                        {
                            TipsType = "version_tips";
                        }
                        else if (e.Message.IndexOf("room_tips") > 0)
                        {
                            TipsType = "room_tips";
                        }

                        if (TipsType != "")
                        {
                            if (TipsType == "chat_tips" || TipsType == "msg_tips")
                            {

                                // Chat and message tips that list ids are dropped unless the
                                // current user's id is among the comma-separated values; a tip
                                // without ids goes to everyone.
                                if (myInfor?.data != null)
                                {
                                    if (myInfor.data.ids!=null)
                                    {
                                        if (!FunctionHelp.f_split(myInfor.data.ids,",").Contains(LoginInfo.CurrentUser.id))
                                    {
                                        return;
                                    }

                                    }

                                }

                            }

                            // If a handler of the same type is busy, this polls once a second up
                            // to 10 times and then proceeds anyway. Example: a 3-second busy
                            // handler delays this one about 3 seconds, while a 15-second one lets
                            // both run after 10 seconds.
                            if (!ListMsg.ContainsKey(TipsType))
                            {
                                ListMsg.Add(TipsType, 0);
                            }
                            int cs = 0;
                            while (ListMsg[TipsType] == 1 && cs < 10)
                            {
                                cs = cs + 1;
                                await Task.Delay(1000 * 1);
                            }
                            ListMsg[TipsType] = 1;
                            // ResponseMsg catches its own exceptions, so the flag below is reset
                            // even when handling fails.
                            await ResponseMsg(TipsType, myInfor.data);
                            ListMsg[TipsType] = 0;
                        }


                    }
                }
                catch (Exception ex)
                {
                }
            });

        }

        /// <summary>
        /// Matches the message JSON: a top-level type string plus a data object.
        /// </summary>
        private class BindInfor
        {
            public BindData data { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// Runs on a thread-pool thread; steps that touch windows go through the Dispatcher. Any
        /// exception from a view-model call is swallowed.
        /// </summary>
        private async Task ResponseMsg(string TipsType, BindData bData)
        {
            try
            {
            switch (TipsType)
            {
                case "chat_del":
                    await this.myvm.DelMsg(bData.oid);
                    break;

                case "chat_mark":
                    await this.myvm.ChatMark(bData.oid, bData.type);
                    break;

                case "audit_tips":
                    await this.myvm.GetDuty();
                    break;

                case "chat_tips":
                    // An order value of "1" clears messages. Otherwise, when GetAlertMsg returns
                    // "1" for the oid, RefLeft 2 makes ResetChatInfor refresh the open chat
                    // window.
                    if (bData.order != null && bData.order == "1")
                    {
                        this.myvm.ClearMsg();
                    }
                    else
                    {
                        string res = await this.myvm.GetAlertMsg(bData.oid);
                        if (res == "1")
                        {
                            this.myvm.RefLeft = 2;
                            this.ResetChatInfor();
                        }
                    }

                    break;

                case "order_tips":
                    await this.myvm.GetAlertOrder();
                    break;

                case "msg_tips":

                    // On the UI thread: an open "MsgPg" window is refreshed for the conversation
                    // id built from the sender and receiver ids. Without one, the unread count is
                    // updated from read when it is present.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Window? win = FunctionHelp.FindWin("MsgPg");
                        if (win != null)
                        {
                            string oId = FunctionHelp.GetOId(int.Parse(bData.send_id), int.Parse(bData.receive_id));
                            (win as MsgOne).ResetMsgInfor(oId);
                            return;
                        }
                        if (!string.IsNullOrEmpty(bData.read))
                        {
                            this.SetMsgNum(int.Parse(bData.read));
                        }
                    }));
                    break;

                case "user_tips":
                    // A "203" result from GetUserList shows a notice that the account has logged
                    // in elsewhere and a restart is needed, then closes the window and shuts down.
                    string userRes = await this.myvm.GetUserList();
                    if (userRes == "203")
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                           new System.Threading.ThreadStart(delegate
                           {
                               FunctionHelp.ShowMsgBox("系统发现此帐号在其它地方登录！需要重启！", 5);
                               this.Close();
                               try
                               {
                                   if (Application.Current != null)
                                   {
                                       Application.Current.Shutdown();
                                   }
                               }
                               catch
                               {
                               }
                           }
                           ));
                    }
                    break;

                case "version_tips":

                    // Full-width commas and colons are normalised first. arr[0] is compared with
                    // the user type, arr[1] is a start-end time pair split on "-", and arr[2] is a
                    // user id.
                    ArrayList arr = FunctionHelp.f_split(bData.range.Replace("，", ",").Replace("：", ":"), ",");
                    if (arr.Count > 1)
                    {
                        // A non-empty id in arr[2] limits the notice to that user, and the time
                        // pair is then not checked.
                        if (arr.Count > 2 && arr[2].ToString() != "")
                        {
                            if (LoginInfo.CurrentUser.id != arr[2].ToString())
                            {
                                break;
                            }
                        }
                        else
                        {
                            if (arr[1].ToString() != "")
                            {
                                // Each time is appended to the first 11 characters of log_time to
                                // build a full date-time. The notice continues only if both
                                // GetTimeDiff tests place the login between the two bounds as the
                                // code reads them; otherwise it breaks.
                                ArrayList uRange = FunctionHelp.f_split(arr[1].ToString(), "-");
                                string vDate = LoginInfo.CurrentUser.log_time.Substring(0, 11);
                                if (!(FunctionHelp.GetTimeDiff("", DateTime.Parse(vDate + uRange[0].ToString()), DateTime.Parse(LoginInfo.CurrentUser.log_time)) >= 0 && FunctionHelp.GetTimeDiff("", DateTime.Parse(LoginInfo.CurrentUser.log_time), DateTime.Parse(vDate + uRange[1].ToString())) <= 0))
                                {
                                    break;
                                }
                            }
                           
                        } 
                    }
                    else
                    {
                        // A single-element range starting with "V" targets a version: clients
                        // whose updater CurVersion equals it, except the demouser login, run
                        // CheckOnLine on the UI thread. Every "V" range ends here, matching or
                        // not.
                        if (bData.range.StartsWith("V"))
                        {
                            Config c = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
                            if (bData.range.Replace("V", "") == c.CurVersion && LoginInfo.CurrentUser.log_name != "demouser")
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        FunctionHelp.CheckOnLine();
                                    })); //用主线程执行
                            }
                            break;
                        }
                    }

                    // Every path that reaches here, including a single element without "V", still
                    // needs arr[0] to equal the user type and a login other than demouser.
                    if (arr[0].ToString() != myvm.UserType || LoginInfo.CurrentUser.log_name == "demouser")
                    {
                        break;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        FunctionHelp.CheckOnLine();
                    })); //用主线程执行

                    break;
                case "room_tips":
                    // Consult rooms are rechecked only while the consult section is expanded.
                    if (myvm.ShowConsult == 1)
                    {
                        await this.myvm.CheckConsult();
                    }
                    break;
            }
            }
            catch (Exception)
            {
            }
        }
        public void SetMsgNum(int num)
        {
            myvm.GetAlertMsg2(num);
        }
        /// <summary>
        /// Binds this client to the session token by sending token, the type "bind_id" and the
        /// client id; the send is tried whatever the socket state, and errors are ignored.
        /// </summary>
        private void SendMsg()
        {
            string[] Fields = { "token", "type", "client_id" };
            string[] corFields = { LoginInfo.CurrentUser.post_token, "bind_id", BindId };
            string body = FunctionHelp.f_get_postbody(Fields, corFields);
            try
            {
                this.webSocket.Send(body);
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Echoes a tip's type and mark back with the session token, built the same way as the bind
        /// message.
        /// </summary>
        private void RepMsg(string type, string Data)
        {
            string[] Fields = { "token", "type", "mark" };
            string[] corFields = { LoginInfo.CurrentUser.post_token, type, Data };
            string body = FunctionHelp.f_get_postbody(Fields, corFields);
            try
            {
                this.webSocket.Send(body);
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// 重写OnClosing
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Set before the socket is closed below, so the Closed event it raises does not
            // reconnect.
            this.closing = 1;
            closnum++;
            myvm.CloseMain("1");
            // Cache folders are pruned on every close attempt, including ones that end up
            // cancelled.
            PelroLor.Utils.FunctionHelp.f_del_dir2("Chat", 0, 30);
            PelroLor.Utils.FunctionHelp.f_del_dir2("Msg", 0, 30);
            PelroLor.Utils.FunctionHelp.f_del_dir2("OrderImg", 0, 30);
            if (webSocket != null && webSocket.State == WebSocketState.Open)
            {
                webSocket.Close();
            }
            string orderUpImgPath = "OrderUpImg";
            // While OrderUpImg still holds files, the first two close attempts are cancelled with
            // an "images are uploading, wait before closing" alert. The second also starts UpPics
            // in the background. Trace: closnum 1 cancels, 2 uploads and cancels, 3 closes.
            if (closnum <= 2 && Directory.Exists(orderUpImgPath) && Directory.GetFiles(orderUpImgPath).Length > 0)
            {
                if (closnum==2)
                {
                    Task task = Task.Run(async () =>
                    {
                        PelroLor.Utils.FunctionHelp.UpPics();
                    });
                }
                
                PelroLor.Utils.FunctionHelp.ShowAlert("牙模图正上传中！请稍侯关闭！", 5000);
                e.Cancel = true;
                return;
            }

            e.Cancel = false;
        }
        MainViewModel myvm;
        /// <summary>
        /// Cached chat window (Chat or ChatMini), found lazily by ResetChatInfor and cleared by
        /// resetChatW.
        /// </summary>
        object ChatW = null;
        private void Frame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                // Removes every back entry so the frame keeps no navigation history; errors are
                // ignored.
                JournalEntry journalEntry = mainFrame.RemoveBackEntry();
                while (journalEntry != null)
                {
                    journalEntry = mainFrame.RemoveBackEntry();
                }
            }
            catch
            {
            }
            // Pages implementing IBasePage receive the extra data passed to Navigate, such as
            // pageInfo from the constructor.
            var page = e.Content as IBasePage;
            if (page != null)
            {
                page.SetExtraData(e.ExtraData);
            }
        }
        public void EventsRegistion()
        {
            this.GCTimer.Tick += new EventHandler(this.OnGarbageCollection);
        }

        /// <summary>
        /// The first branch runs only while the shared widthR is 0 and is the only place the
        /// interval becomes hourly. Later ticks refresh duty, check for a new day and flush memory.
        /// </summary>
        private void OnGarbageCollection(object sender, EventArgs e)
        {
            if (FunctionHelp.widthR == 0)
            {
                // Scale against 1920x1080, rounded to two places; for example, an actual width of
                // 1440 gives 0.75 and a height of 900 gives 0.83.
                FunctionHelp.widthR = (float)Math.Round(this.mainView.ActualWidth / 1920, 2);
                FunctionHelp.heightR = (float)Math.Round(this.mainView.ActualHeight / 1080, 2);
                FunctionHelp.leftM = leftm;
                this.myvm.InitViews(this);
                GCTimer.Interval = TimeSpan.FromHours(1);
                return;
            }

            this.myvm.GetDuty();
            CheckOtherDay();

            ClearMemory.FlushMemory();
        }
        /// <summary>
        /// RefLeft 1 reloads alerts with oid "0". RefLeft 2 refreshes the chat window for the
        /// current OId; both reset RefLeft to 0 first.
        /// </summary>
        public void ResetChatInfor()
        {
            if (myvm.RefLeft == 1)
            {
                myvm.RefLeft = 0;
                myvm.GetAlertMsg("0");
            }
            if (myvm.RefLeft == 2)
            {
                myvm.RefLeft = 0;
                try
                {
                    // Captured before queuing, so the delegate uses this OId even if it changes
                    // before the delegate runs.
                    string lastOid = myvm.myPageLM.OId;
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                           new System.Threading.ThreadStart(delegate
                           {
                               if (ChatW == null)
                               {
                                   // With no cached window, an open ChatPg or ChatMiniPg is looked
                                   // up; if none exists, the current OId is reset to "0".
                                   object tmp = Application.Current.Windows.OfType<Window>().Where(w => w.Name.Equals("ChatPg") || w.Name.Equals("ChatMiniPg")).FirstOrDefault();
                                   if (tmp != null)
                                   {
                                       ChatW = tmp;
                                       myvm.myPageLM.OId = lastOid;
                               }
                                   else
                                   {
                                       myvm.myPageLM.OId = "0";
                                   }

                               }
                               if (ChatW != null)
                               {
                                   if (ChatW is ChatMini)
                                   {
                                       (ChatW as ChatMini).refMsg(lastOid);
                                   }
                                   else
                                   {
                                       (ChatW as Chat).refMsg(lastOid);
                                   }

                               }
                           }
                           ));
                    // Runs right after queuing and may finish before the queued window refresh.
                    myvm.GetAlertMsg(lastOid);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Drops the cached chat window so the next ResetChatInfor searches again; with switching
        /// 0, the left list also resets its OId and reloads through GetMessage1.
        /// </summary>
        public void resetChatW(int switching)
        {
            ChatW = null;
            if (myvm.myPageLM != null && switching == 0)
            {
                myvm.myPageLM.OId = "0";
                myvm.myPageLM.GetMessage1();
            }
        }
        public void resetMark()
        {
            if (myvm.myPageLM != null)
            {
                myvm.myPageLM.GetMessage2();
            }
        }
        /// <summary>
        /// Clearing the search box also closes the chat, crop and order-detail popups.
        /// </summary>
        private void ClearTxt(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
            FunctionHelp.CloseOpen("ChatPg");
            FunctionHelp.CloseOpen("PopCropPg");
            FunctionHelp.CloseOpen("OrderDetailPg");
            FunctionHelp.CloseOpen("OrderRDetailPg");
            FunctionHelp.CloseOpen("OrderTDetailPg");
        }

        /// <summary>
        /// Button Tag "0" opens patient selection and "4" opens OrderAdd(2, 1). Any other tag must
        /// parse as an integer and opens OrderAdd(tag, 0).
        /// </summary>
        private void PopOrder_Click(object sender, RoutedEventArgs e)
        {
            PopOrder.IsOpen = false;
            if (((Button)sender).Tag != null && myvm != null)
            {
                string para = ((Button)sender).Tag.ToString();
                if (para == "0")
                {
                    SelPatient();
                    return;
                }
                OrderAdd? newAdd = null;
                if (para == "4")
                {
                    newAdd = new OrderAdd(2, 1);
                }
                else
                {
                    newAdd = new OrderAdd(Int32.Parse(para), 0);
                }
                FunctionHelp.showInfo(newAdd, this, this);
            }

        }

        /// <summary>
        /// Opens the patient picker modally; only a true dialog result opens OrderReturn with the
        /// picker's RetMsg.
        /// </summary>
        private void SelPatient()
        {
            SelPatient frm = new SelPatient();
            frm.Owner = this;
            var res = frm.ShowDialog();
            frm.Close();
            if (res == true)
            {
                OrderReturn frm2 = new OrderReturn(frm.RetMsg, this);
                FunctionHelp.showInfo2(frm2, this);
            }
            frm = null;
        }


        private void Rest_Click(object sender, RoutedEventArgs e)
        {
            bool? checkedVal = ((ToggleButton)sender).IsChecked;
            Rest_Deal(checkedVal);
        }
        /// <summary>
        /// Returns the state before the change: 1 if the label read "上班中" (on duty), else 0. False
        /// sets on duty and CloseMain("0"); true or null sets away and CloseMain("1"). Example: on
        /// duty, called with true gives away and returns 1.
        /// </summary>
        public int Rest_Deal(bool? checkedVal)
        {
            TextBlock txtStatus = ControlsSearchHelper.GetChildObject<TextBlock>(this, "txtStatus");
            bool upStatus = txtStatus.Text == "上班中" ? true : false;
            if (checkedVal == false)
            {
                txtStatus.Text = "上班中";
                txtStatus.Margin = new Thickness(0, 0, 20, 0);
                myvm.CloseMain("0");
            }
            else
            {
                txtStatus.Text = "离开中";
                txtStatus.Margin = new Thickness(20, 0, 0, 0);
                myvm.CloseMain("1");
            }
            // Keeps the toggle in step when Rest_Deal is called from code rather than by a click.
            ControlsSearchHelper.GetChildObject<ToggleButton>(this, "btnRest").IsChecked = checkedVal;
            return (upStatus) ? 1 : 0;
        }
        /// <summary>
        /// leftm is the FunctionHelp.leftM value while the side menu is collapsed; it becomes 85
        /// while expanded. ishide true means the menu is currently at width 0.
        /// </summary>
        double leftm = 30;
        bool ishide = true;
        System.Windows.Media.Animation.DoubleAnimation dt = new System.Windows.Media.Animation.DoubleAnimation();
        System.Timers.Timer t = new System.Timers.Timer();
        /// <summary>
        /// Toggles the side menu between widths 0 and 150 over 0.1 seconds, after closing the same
        /// popups as ClearTxt. The button icon becomes menu0 while expanding and menu1 while
        /// collapsing.
        /// </summary>
        private void Collaps(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("ChatPg");
            FunctionHelp.CloseOpen("PopCropPg");
            FunctionHelp.CloseOpen("OrderDetailPg");
            FunctionHelp.CloseOpen("OrderRDetailPg");
            FunctionHelp.CloseOpen("OrderTDetailPg");
            if (ishide)
            {
                dt.From = 0;
                dt.To = 150;
                FunctionHelp.leftM = 85;
            }
            else
            {

                dt.From = 150;
                dt.To = 0;
                FunctionHelp.leftM = leftm;

            }
            dt.Duration = TimeSpan.FromSeconds(0.1);

            sideMenu.BeginAnimation(Grid.WidthProperty, dt);
            ImageBrush ib = new ImageBrush(); //定义并实例化ImageBrush
            ib.ImageSource = new BitmapImage(new Uri("Images/menu" + (ishide ? "0" : "1") + ".gif", UriKind.Relative)); //设置图片画刷对象的ImageSource属性，同时指定Image路径
            (sender as Button).Background = ib;
            ishide = !ishide;
        }

        /// <summary>
        /// While FunctionHelp.CipIng is 1, activating the app only brings the crop popup forward;
        /// otherwise DoAct runs.
        /// </summary>
        private void Current_Activated(object? sender, EventArgs e)
        {
            if (FunctionHelp.CipIng == 1)
            {
                PelroLor.Utils.FunctionHelp.ActivateOpen("PopCropPg");
                return;
            }
            DoAct();
        }
        /// <summary>
        /// Brings open windows forward and stops the taskbar flash raised for new alerts.
        /// </summary>
        private void DoAct()
        {
            FunctionHelp.ActivateOpen(null);
            TaskBarAlert.StopFlashingWindow(this);
        }
        public void OnFilter(bool _show)
        {
            if (_show)
            {
                filterFrame.Visibility = Visibility.Visible;
            }
            else
            {
                filterFrame.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Collapses every expanded section other than flag by calling its toggle handler. Each
        /// handler calls OnSwitch again before flipping its own value, and at that point only the
        /// requested section is still expanded.
        /// </summary>
        public void OnSwitch(string flag)
        {
            if (myvm.ShowOrder == 1 && flag != "ShowOrder")
            {
                this.OnShowOrder(null, null);
            }
            if (myvm.ShowTjfx == 1 && flag != "ShowTjfx")
            {
                this.OnShowTjfx(null, null);
            }
            if (myvm.ShowUser == 1 && flag != "ShowUser")
            {
                this.OnShowUser(null, null);
            }
            if (myvm.ShowClinic == 1 && flag != "ShowClinic")
            {
                this.OnShowClinic(null, null);
            }
            if (myvm.ShowFactory == 1 && flag != "ShowFactory")
            {
                this.OnShowFactory(null, null);
            }
            if (myvm.ShowSys == 1 && flag != "ShowSys")
            {
                this.OnShowSys(null, null);
            }
            if (myvm.ShowConsult == 1 && flag != "ShowConsult")
            {
                this.OnShowConsult(null, null);
            }
            if (myvm.ShowBill == 1 && flag != "ShowBill")
            {
                this.OnShowBill(null, null);
            }
        }
        private void OnShowOrder(object sender, RoutedEventArgs e)
        {
            OnSwitch("ShowOrder");
            // Toggles the section; the arrow image is up while it is expanded and down while it is
            // collapsed, the same pattern the other section handlers use.
            myvm.ShowOrder = myvm.ShowOrder == 1 ? 0 : 1;
            string imgurl = myvm.ShowOrder == 1 ? "../Images/arrowu0.png" : "../Images/arrowd0.png";
            ImgOrder.Source = new BitmapImage(new Uri(imgurl, UriKind.RelativeOrAbsolute));
        }
        private void OnShowTjfx(object sender, RoutedEventArgs e)
        {
            OnSwitch("ShowTjfx");
            myvm.ShowTjfx = myvm.ShowTjfx == 1 ? 0 : 1;
            string imgurl = myvm.ShowTjfx == 1 ? "../Images/arrowu0.png" : "../Images/arrowd0.png";
            ImgTjfx.Source = new BitmapImage(new Uri(imgurl, UriKind.RelativeOrAbsolute));
        }
        private void OnShowUser(object sender, RoutedEventArgs e)
        {
            OnSwitch("ShowUser");
            myvm.ShowUser = myvm.ShowUser == 1 ? 0 : 1;
            string imgurl = myvm.ShowUser == 1 ? "../Images/arrowu0.png" : "../Images/arrowd0.png";
            ImgUserS.Source = new BitmapImage(new Uri(imgurl, UriKind.RelativeOrAbsolute));
        }
        private void OnShowFactory(object sender, RoutedEventArgs e)
        {
            OnSwitch("ShowFactory");
            myvm.ShowFactory = myvm.ShowFactory == 1 ? 0 : 1;
            string imgurl = myvm.ShowFactory == 1 ? "../Images/arrowu0.png" : "../Images/arrowd0.png";
            ImgFactory.Source = new BitmapImage(new Uri(imgurl, UriKind.RelativeOrAbsolute));
        }
        private void OnShowClinic(object sender, RoutedEventArgs e)
        {
            OnSwitch("ShowClinic");
            myvm.ShowClinic = myvm.ShowClinic == 1 ? 0 : 1;
            string imgurl = myvm.ShowClinic == 1 ? "../Images/arrowu0.png" : "../Images/arrowd0.png";
            ImgClinic.Source = new BitmapImage(new Uri(imgurl, UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// Closes any open OrderSPg window before opening a new OrderS, so only one exists.
        /// </summary>
        private void OnMulti(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("OrderSPg");
            OrderS frm2 = new OrderS();
            FunctionHelp.showInfo2(frm2, this);
        }
        private void OnShowSys(object sender, RoutedEventArgs e)
        {
            OnSwitch("ShowSys");
            myvm.ShowSys = myvm.ShowSys == 1 ? 0 : 1;
            string imgurl = myvm.ShowSys == 1 ? "../Images/arrowu0.png" : "../Images/arrowd0.png";
            ImgSys.Source = new BitmapImage(new Uri(imgurl, UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// Toggles the consult section without activating RemoteMeetPg or checking consults;
        /// OnSwitch uses OnShowConsult instead.
        /// </summary>
        private void ShowConsult(object sender, RoutedEventArgs e)
        {
            OnSwitch("ShowConsult");
            myvm.ShowConsult = myvm.ShowConsult == 1 ? 0 : 1;
            string imgurl = myvm.ShowConsult == 1 ? "../Images/arrowu0.png" : "../Images/arrowd0.png";
            ImgConsult.Source = new BitmapImage(new Uri(imgurl, UriKind.RelativeOrAbsolute));
        }
        private void OnShowBill(object sender, RoutedEventArgs e)
        {
            OnSwitch("ShowBill");
            myvm.ShowBill = myvm.ShowBill == 1 ? 0 : 1;
            string imgurl = myvm.ShowBill == 1 ? "../Images/arrowu0.png" : "../Images/arrowd0.png";
            ImgBill.Source = new BitmapImage(new Uri(imgurl, UriKind.RelativeOrAbsolute));
        }
        private void OnShowConsult(object sender, RoutedEventArgs e)
        {
            // Brings RemoteMeetPg forward first, and checks consult rooms only when this toggle
            // expands the section.
            FunctionHelp.ActivateOpen("RemoteMeetPg");
            OnSwitch("ShowConsult");
            myvm.ShowConsult = myvm.ShowConsult == 1 ? 0 : 1;
            string imgurl = myvm.ShowConsult == 1 ? "../Images/arrowu0.png" : "../Images/arrowd0.png";
            ImgConsult.Source = new BitmapImage(new Uri(imgurl, UriKind.RelativeOrAbsolute));
            if (myvm.ShowConsult == 1)
            {
                this.myvm.CheckConsult();
            }
        }
}
}
