/*
 * Main window of the client. It builds its view model and a one-second DispatcherTimer, then opens
 * a WebSocket to the ServerB address in AutoUpdater.config. Incoming socket text is handled off
 * the UI thread. The first message carrying "data" binds this client, and later messages are
 * matched by substring to a tip type and passed to ResponseMsg. ResponseMsg refreshes view-model
 * data, windows or popups. When no socket was created, the timer polls ResponseMsg every ten
 * seconds instead. Buttons, tabs and labels open child windows chosen by the tag and by
 * myvm.UserType. OnClosing sets closeing so the Closed handler does not reconnect.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PelroLor.Views
{
    /// <summary>
    /// mainm.xaml 的交互逻辑
    /// </summary>
    public partial class MainM : Window
    {
        
        /// <summary>
        /// Client id assigned by the server. Empty means not yet bound. WebSocket_Closed clears it
        /// so that the next message containing "data" after reconnecting triggers a new bind.
        /// </summary>
        public string BindId = "";
        /// <summary>
        /// Set to 2 by a chat_tips message when GetAlertMsg returns "1". ResetChatInfor acts only
        /// while it is 2 and puts it back to 0.
        /// </summary>
        public int RefLeft = 0;
        public int PatientOpen = 0;
        /// <summary>
        /// Set to 1 in OnClosing. While it is 1, WebSocket_Closed does not reopen the socket, so
        /// closing the window does not trigger a reconnect loop.
        /// </summary>
        int closeing = 0;
        /// <summary>
        /// Toggled between 0 and 1 by PopRoom_Click. room_tips messages call CheckConsult only
        /// while it is 1.
        /// </summary>
        int ShowConsult = 0;
        /// <summary>
        /// Stays null when ServerB is empty or the config load throws. OnGarbageCollection uses the
        /// null check to choose between socket mode and ten-second polling.
        /// </summary>
        public WebSocket4Net.WebSocket webSocket;
        /// <summary>
        /// Cached chat window used by ResetChatInfor. resetChatW sets it back to null so the next
        /// refresh searches the open windows again.
        /// </summary>
        Chat ChatW;
        MainMViewModel myvm;
        /// <summary>
        /// Shape of every incoming JSON message: a type string and a BindData payload. The same
        /// class is used for the bind reply and for tip messages.
        /// </summary>
        class BindInfor
        {
            public PelroLor.Models.BindData data { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// Tab button currently drawn as selected. It is null until the first ChangeTab, which then
        /// treats the button named "Tab0" as the previous tab.
        /// </summary>
        private Button LastTag;
        /// <summary>
        /// Busy flag per tip type. A value of 1 means a ResponseMsg for that type is running, and
        /// later messages of the same type wait for it to finish.
        /// </summary>
        Dictionary<string, int> ListMsg = new Dictionary<string, int>();
        string lastOid = "";
        System.Timers.Timer t = new System.Timers.Timer();
        /// <summary>
        /// The view model is created and given this window before it becomes the DataContext. The
        /// timer's Tick handler is attached by EventsRegistion right after Start, and the first
        /// tick comes one second later.
        /// </summary>
        public MainM()
        {
            InitializeComponent();
            this.Unloaded += OnUnLoaded;
            Application.Current.Activated += Current_Activated;
            this.myvm = new MainMViewModel();
            this.myvm.mywin = this;
            this.DataContext = this.myvm;
            GCTimer.Interval = TimeSpan.FromSeconds(1.0);
            GCTimer.Start();
            EventsRegistion();
            try
            {
                 // The config file is read from the application's base directory. If reading
                 // fails, the catch below leaves webSocket null and the timer falls back to
                 // polling.
                 Config SrvCfg = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
                if (SrvCfg.ServerB != "")
                {
                    webSocket = new WebSocket4Net.WebSocket(SrvCfg.ServerB);
                    // MessageReceived is attached before the socket is opened, so the server's
                    // first message, which carries the client id, reaches the bind step.
                    webSocket.MessageReceived += WebSocket_MessageReceived;
                    ConnectWebSocket();
                    webSocket.Closed += WebSocket_Closed;
                }
            }
            catch (Exception ex)
            {
                // The exception text is read but not shown. Construction continues with whatever
                // socket state was reached.
                var info = ex.Message;
            }
        }
        /// <summary>
        /// 将该函数在需要的类中注册即可
        /// </summary>
        public void EventsRegistion()
        {
            GCTimer.Tick += OnGarbageCollection;
        }

        /// <summary>
        /// When this window unloads, every other window is closed except those whose names contain
        /// LoginPg or ReadWebPg.
        /// </summary>
        void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            CloseAll("",sender);
        }

        /// <summary>
        /// Closes every window except sender, any window whose Name contains except (when except is
        /// non-empty), and login or web-reader windows. For example, except "SPatPg" keeps the
        /// patient list open. Any exception from one window is swallowed so the loop goes on to the
        /// rest.
        /// </summary>
        void CloseAll(string except,object sender)
        {
            foreach (var win in Application.Current.Windows.OfType<Window>())
            {
                if (win != (Window)sender)
                {
                    try
                    {
                        if (except != "" && win.Name.IndexOf(except) >= 0)
                        {
                            continue;
                        }
                        if (win.Name.IndexOf("LoginPg") >= 0 || win.Name.IndexOf("ReadWebPg") >= 0)
                        {
                            continue;
                        }
                        win.Close();
                    }
                    catch
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Calls Open only when the socket is not already open. WebSocket_Closed uses this to
        /// reconnect.
        /// </summary>
        private void ConnectWebSocket()
        {
            if (webSocket.State == WebSocket4Net.WebSocketState.Open)
                return;
            webSocket.Open();
        }

        /// <summary>
        /// Text is dropped without notice if the socket is not open at that moment.
        /// </summary>
        private void SendMessage(string message)
        {
            if (webSocket.State == WebSocket4Net.WebSocketState.Open)
            {
                webSocket.Send(message);
            }
        }


        /// <summary>
        /// Reconnects automatically unless the window is closing. The cleared BindId makes the next
        /// message with "data" trigger a new bind.
        /// </summary>
        private void WebSocket_Closed(object sender, EventArgs e)
        {
            if (closeing == 0)
            {
                BindId = ""; // 新连接重新绑定
                ConnectWebSocket();
            }

        }
        /// <summary>
        /// enterDate is fixed when the window is created. Once the date string for today differs
        /// from it, the day has changed. For UserType values other than "1", CloseMain("1") runs
        /// first. The window is then closed and the application shut down. Called from ping
        /// messages and from every timer tick.
        /// </summary>
        void CheckOtherDay()
        {
            if (enterDate != DateTime.Now.ToString("yyyy-MM-dd"))
            {
                if (myvm.UserType != "1")
                {
                    myvm.CloseMain("1");
                }
                // Queued on the dispatcher at SystemIdle because this method can run on a
                // thread-pool thread from the socket handler.
                Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new ThreadStart(delegate
                {
                   this.Close();
                    Application.Current.Shutdown();
                    return;
                }));
             }
        }

        /// <summary>
        /// The handler hands the work to Task.Run and returns without awaiting it. Messages are
        /// classified by IndexOf on the raw text with "&gt; 0" rather than "&gt;= 0". This works
        /// because JSON text starts with "{", so a key is never at position 0. The steps run in
        /// this order: bind, ping, tips.
        /// </summary>
        private async void WebSocket_MessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            Task.Run(async () =>
            {

                // Bind step, taken only while unbound. client_id from the payload is stored and
                // sent back through SendMsg. If parsing fails, the exception is swallowed, BindId
                // stays empty, and the next message with "data" tries again.
                if (BindId == "" && e.Message.IndexOf("data") > 0)
                {
                    try
                    {
                        BindInfor Msg = JsonConvert.DeserializeObject<BindInfor>(e.Message);
                        BindId = Msg.data.client_id;
                        SendMsg();
                    }
                    catch (Exception ex)
                    {

                    }
                }
                // Ping messages only run the day-change check and then stop. A bind message that
                // also contains "ping" is bound first and then stops here.
                if (e.Message.IndexOf("ping") > 0)
                {
                    CheckOtherDay();
                    return;
                }
                try
                {
                    // Only these seven type names lead to tip handling. Any other message, apart
                    // from bind and ping, is ignored.
                    if (e.Message.IndexOf("order_tips") > 0 || e.Message.IndexOf("chat_tips") > 0 || e.Message.IndexOf("msg_tips") > 0 || e.Message.IndexOf("chat_del") > 0 || e.Message.IndexOf("call_tips") > 0 || e.Message.IndexOf("version_tips") > 0 || e.Message.IndexOf("room_tips") > 0)
                    {
                        BindInfor myInfor = JsonConvert.DeserializeObject<BindInfor>(e.Message);

                        // If a mark is present, it is echoed back with the message type through
                        // RepMsg before the tip is handled. A message without data throws here,
                        // and the outer catch drops it.
                        if (myInfor.data.mark != null)
                        {
                            RepMsg(myInfor.type, myInfor.data.mark);
                        }

                        // The type is picked by the first matching substring in this order. For
                        // example, a message containing both "chat_tips" and "order_tips" is
                        // handled as chat_tips.
                        string TipsType = "";
                        if (e.Message.IndexOf("chat_tips") > 0)
                        {
                            TipsType = "chat_tips";
                        }
                        else if (e.Message.IndexOf("msg_tips") > 0)
                        {
                            TipsType = "msg_tips";
                        }
                        else if (e.Message.IndexOf("chat_del") > 0)
                        {
                            TipsType = "chat_del";
                        }
                        else if (e.Message.IndexOf("order_tips") > 0)
                        {
                            TipsType = "order_tips";


                        }
                        else if (e.Message.IndexOf("call_tips") > 0)
                        {
                            TipsType = "call_tips";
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
                                // Chat and message tips can name recipients. When ids is present,
                                // it is split on commas, and the tip is ignored unless the current
                                // user's id is in the list. For example, ids "5,8" with user id
                                // "7" returns here.
                                if (myInfor.data != null && myInfor.data.ids != null && !FunctionHelp.f_split(myInfor.data.ids, ",").Contains(LoginInfo.CurrentUser.id))
                                {
                                    return;
                                }
                            }
                            if (!ListMsg.ContainsKey(TipsType))
                            {
                                ListMsg.Add(TipsType, 0);
                            }

                            // If another message of the same type is still being handled, this one
                            // waits up to ten one-second delays and then proceeds anyway.
                            // ResponseMsg catches its own exceptions, so the flag is reset to 0
                            // once it returns.
                            int ii = 0;
                            while (ListMsg[TipsType] == 1 && ii < 10)
                            {
                                ii++;
                                await Task.Delay(1000);
                            }
                            ListMsg[TipsType] = 1;
                            await ResponseMsg(TipsType, myInfor.data);
                            ListMsg[TipsType] = 0;
                        }



                    }
                }
                catch (Exception ex)
                {

                }
            }
          );
        }

        /// <summary>
        /// Carries out one tip type. It is called from the socket handler with the parsed payload,
        /// and from the polling timer with built payloads. Any exception is caught at the end and
        /// only its message is read.
        /// </summary>
        async Task ResponseMsg(string TipsType, BindData bData)
        {
            try
            {
                if (TipsType == "order_tips")
                {
                    await myvm.GetAlertOrder();
                }
                else if (TipsType == "chat_tips")
                {
                    // An order value of "1" means the chat tip concerns orders, so messages are
                    // cleared and the order alerts reloaded. Otherwise the alert for this oid is
                    // fetched, and a result of "1" marks the open chat for reload through
                    // ResetChatInfor.
                    if (bData.order != null && bData.order == "1")
                    {
                        myvm.ClearMsg();
                        myvm.GetAlertOrder();
                    }
                    else
                    {
                        string res = await myvm.GetAlertMsg(bData.oid);
                        if (res == "1")
                        {
                            RefLeft = 2;
                            ResetChatInfor();
                        }
                    }


                } else if (TipsType == "msg_tips")
                {
                    // Runs on the UI dispatcher because it looks up and updates windows. If the
                    // MsgMPg window is open, its conversation is refreshed for the oid built from
                    // send_id and receive_id parsed as integers. Otherwise the recent list is
                    // reloaded, but only when read is non-empty.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Window win = FunctionHelp.FindWin("MsgMPg");
                        if (win != null)
                        {
                            string oid = FunctionHelp.GetOId(int.Parse(bData.send_id), int.Parse(bData.receive_id));
                            (win as MsgM).ResetMsgInfor(oid);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(bData.read))
                            {
                                myvm.GetRecent();
                            }
                        }
                    }));

                }
                else if (TipsType == "chat_del")
                {
                    await myvm.DelMsg(bData.oid);
                }
                else if (TipsType == "call_tips")
                {
                    // Popup text is built from the patient name and the order value. Showing the
                    // popup, SetCall with the record id, and reloading orders all run on the UI
                    // thread.
                    StringBuilder myInfor = new StringBuilder();
                    myInfor.Append("患者[");
                    myInfor.Append(bData.patient_name);
                    myInfor.Append("]的订单");
                    myInfor.Append(bData.order);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FunctionHelp.ShowPopM("召回通知", myInfor.ToString(), this);
                        myvm.SetCall(bData.id);
                        myvm.GetAlertOrder();
                    }));
                }
                else if (TipsType == "version_tips")
                {
                    // version_tips payload. Full-width commas and colons are first replaced with
                    // ASCII ones, then range is split on commas. For example, "1,08:00-17:00"
                    // gives ["1", "08:00-17:00"]. Every branch that matches ends in
                    // CheckOnLine(-1) run synchronously on the UI thread.
                    ArrayList ret = FunctionHelp.f_split(bData.range.Replace("，", ",").Replace("：", ":"), ",");
                    if (ret.Count > 1)
                    {
                        // With a third non-empty field, only that field is checked, and it must
                        // equal the current user's id. UserType and time are not checked in this
                        // case.
                        if (ret.Count > 2 && ret[2].ToString() != "")
                        {
                            if (LoginInfo.CurrentUser.id == ret[2].ToString())
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    FunctionHelp.CheckOnLine(-1);
                                }));
                            }
                        }
                        else
                        {
                            if (ret[1].ToString() != "")
                            {
                                // The time field is split on "-" into start and end, for example
                                // ["08:00", "17:00"]. The first 11 characters of log_time are
                                // prefixed to each bound and parsed with DateTime.Parse.
                                ArrayList times = FunctionHelp.f_split(ret[1].ToString(), "-");
                                string iDay = LoginInfo.CurrentUser.log_time.Substring(0, 11);

                                // Nothing happens when the start-to-login difference is negative
                                // or the login-to-end difference is positive. Only the else branch
                                // can go on to the UserType check.
                                if (FunctionHelp.GetTimeDiff("", DateTime.Parse(iDay + times[0].ToString()), DateTime.Parse(LoginInfo.CurrentUser.log_time)) < 0 || FunctionHelp.GetTimeDiff("", DateTime.Parse(LoginInfo.CurrentUser.log_time), DateTime.Parse(iDay + times[1].ToString())) > 0)
                                {
                                }
                                else
                                {
                                    if (ret[0].ToString() == myvm.UserType)
                                    {
                                        // Even when the UserType matches, a user whose log_name is
                                        // "sh000" is never affected.
                                        if (LoginInfo.CurrentUser.log_name != "sh000")
                                        {
                                            Dispatcher.Invoke(new Action(() =>
                                            {
                                                FunctionHelp.CheckOnLine(-1);
                                            }));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (ret[0].ToString() == myvm.UserType)
                                {
                                    if (LoginInfo.CurrentUser.log_name != "sh000")
                                    {
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            FunctionHelp.CheckOnLine(-1);
                                        }));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A single field starting with "V" is compared with CurVersion from the
                        // config after every "V" is removed. Any other single field is compared
                        // with UserType.
                        if (bData.range.StartsWith("V"))
                        {
                            Config SrvCfg = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
                            if (bData.range.Replace("V", "") == SrvCfg.CurVersion)
                            {
                                if (LoginInfo.CurrentUser.log_name != "sh000")
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        FunctionHelp.CheckOnLine(-1);
                                    }));
                                }
                            }
                        }
                        else
                        {
                            if (ret[0].ToString() == myvm.UserType)
                            {
                                if (LoginInfo.CurrentUser.log_name != "sh000")
                                {
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        FunctionHelp.CheckOnLine(-1);
                                    }));
                                }
                            }
                        }
                    }
                }
                else if (TipsType == "room_tips")
                {
                    // Consultation rooms are rechecked only while the popup toggle is on.
                    if (ShowConsult == 1)
                    {
                        await myvm.CheckConsult();
                    }
                }
            }
            catch (Exception ex)
            {
                var info = ex.Message;
            }
        }

        public void SetMsgNum(string num)
        {
            myvm.MsgMNum = num;
        }
        /// <summary>
        /// Clearing the cache and setting OId back to "0" makes ResetChatInfor search the open
        /// windows for a chat again.
        /// </summary>
        public void resetChatW()
        {
            ChatW = null;
            myvm.OId = "0";
        }

        /// <summary>
        /// Bind request holding the login token, type "bind_id" and the id received from the
        /// server. The body is built by f_get_postbody, and any send failure is swallowed.
        /// </summary>
        private void SendMsg()
        {
            string[] keys = { "token", "type", "client_id" };
            string[] vals = { LoginInfo.CurrentUser.post_token, "bind_id", BindId };
            string postDataStr = FunctionHelp.f_get_postbody(keys, vals);
            try
            {
                webSocket.Send(postDataStr);
            }
            catch (Exception ex)
            {
            }
        }

        public void RefMsg()
        {
            myvm.GetAlertOrder();
        }

        /// <summary>
        /// Elapsed handler of the five-minute timer created in OnLoad. It runs on a timer thread,
        /// not on the UI thread.
        /// </summary>
        public void RefMsgTime(object source, System.Timers.ElapsedEventArgs e)
        {
            myvm.GetAlertOrder();
        }

        /// <summary>
        /// Reply to a message that carried a mark. It sends the token, the original message type
        /// and the mark, and any send failure is swallowed.
        /// </summary>
        void RepMsg(string type, string Data)
        {
            string[] keys = { "token", "type", "mark" };
            string[] vals = { LoginInfo.CurrentUser.post_token, type, Data };
            string postDataStr = FunctionHelp.f_get_postbody(keys, vals);
            try
            {
                webSocket.Send(postDataStr);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// The flag is set first so that the Closed event raised by webSocket.Close below does not
        /// reopen the socket. UserType "9" calls CloseMain("1"). The Chat and Msg folders are
        /// deleted, and Cancel is set to false so the close goes ahead.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            closeing = 1;
            if (myvm.UserType == "9")
            {
                myvm.CloseMain("1");
            }
            FunctionHelp.f_del_dir2("Chat");
            FunctionHelp.f_del_dir2("Msg");
            if (webSocket != null)
            {
                if (webSocket.State == WebSocket4Net.WebSocketState.Open)
                {
                    webSocket.Close();
                }
            }
            e.Cancel = false;
        }
        /// <summary>
        /// Works only after a chat tip has set RefLeft to 2. At SystemIdle priority it resets
        /// RefLeft and finds a window named ChatPg or ChatMiniPg if none is cached. With no chat
        /// window open, the alert list is refreshed with "0". Otherwise the chat's messages are
        /// reloaded and the unread total recomputed.
        /// </summary>
        public void ResetChatInfor()
        {
            if (RefLeft != 2)
            {
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new ThreadStart(delegate
            {
                RefLeft = 0;
                if (ChatW == null)
                {
                    var win = Application.Current.Windows.OfType<Window>().Where(w => w.Name.Equals("ChatPg") || w.Name.Equals("ChatMiniPg")).FirstOrDefault();
                    if (win == null)
                    {
                        myvm.GetAlertMsg("0");
                        return;
                    }
                    ChatW = win as Chat;
                }
                if (ChatW != null)
                {
                    (ChatW.DataContext as ChatViewModel).GetMessage();
                    myvm.ComputeMsgNum(0);
                }
            }));
        }
        /// <summary>
        /// A DispatcherTimer, so OnGarbageCollection runs on the UI thread.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer GCTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Date at window creation in yyyy-MM-dd form, used by CheckOtherDay to detect that the day
        /// has changed.
        /// </summary>
        string enterDate = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// 垃圾回收
        /// </summary>
        void OnGarbageCollection(object sender, EventArgs e)
        {
            CheckOtherDay();
            PelroLor.Utils.ClearMemory.FlushMemory();
            if (webSocket != null)
            {
                GCTimer.Interval = TimeSpan.FromHours(1.0);
            }
            else
            {
                GCTimer.Interval = TimeSpan.FromSeconds(10.0);
                ResponseMsg("order_tips", null);
                ResponseMsg("chat_tips", new BindData { oid = myvm.OId });
                ResponseMsg("user_tips", null);
                ResponseMsg("chat_del", new BindData());
            }
        }
        /// <summary>
        /// Finds the first UserMsg child whose OId matches. It zeroes its unread count, replaces
        /// its title only when title is non-empty, recomputes the total and stops. When no item
        /// matches, nothing changes.
        /// </summary>
        public void RefAlertMsg(string oid,string title)
        {
            List<UserMsg> msgs = ControlsSearchHelper.GetChildObjects<UserMsg>(this, "");
            foreach (UserMsg item in msgs)
            {
                if (item.OId == oid)
                {
                    item.MsgNum = "0";
                    if (title != "")
                    {
                        item.Title = title;
                    }

                    myvm.ComputeMsgNum(0);
                    return;
                }
            }
        }

        private void window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) // 鼠标左键按下,拖动
            {
                base.DragMove();
            }
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Tab switch. Clicking the tab that is already selected does nothing for tags "1" and "3".
        /// For tag "2", it also does nothing unless the UserSetPg window is open, in which case
        /// that window is reopened.
        /// </summary>
        private void ChangeTab(object sender, RoutedEventArgs e)
        {
            var Tag = (sender as Button);
            if (LastTag == null)
            {
                LastTag = ControlsSearchHelper.GetChildObject<Button>(this, "Tab0");
            }
            string OldTag = LastTag.Tag.ToString();
            //如果是患者详细界面不允许切换
            if (LastTag == Tag)
            {
                int RetVal = 0;
                switch (OldTag)
                {
                    case "1":
                        RetVal = 1;
                        break;
                    case "2":
                        if (!FunctionHelp.IsOpen("UserSetPg"))
                        {
                            RetVal = 1;
                        }
                        break;
                    case "3":
                        RetVal = 1;
                        break;
                }
                if (RetVal == 1)
                {
                    return;
                }
            }
            ImageBrush b = new ImageBrush();
            // The old tab gets its unselected image and the new one its selected image. For
            // example, moving from tag "2" sets mtab20.jpg on the old button, then mtab21.jpg on
            // the new one.
            b.ImageSource = new BitmapImage(new Uri("Images/mtab" + LastTag.Tag.ToString() + "0.jpg", UriKind.Relative));
            LastTag.Background = b;
            string NewTag = Tag.Tag.ToString();
            if (NewTag != "3")
            {
                // Tabs other than "3" close the other windows first. Tab "1" keeps SPatPg open so
                // it can be refreshed instead of reopened.
                CloseAll(NewTag == "1" ? "SPatPg" : "", this);
            }
            switch (NewTag)
            {
                case "3":
                    string U_UI = GetUDis();
                    // The page URL is ServerA, then "/", then the name chosen by GetUDis, then
                    // ".html". For example, UserType "1" gives ServerA + "/design.html".
                    string URL = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config").ServerA + "/" + U_UI + ".html";
                    FunctionHelp.CloseOpen("ReadWebPg");
                    FunctionHelp.showInfo2(new ReadWeb(4, URL), this);
                    break;
                case "1":
                    Window winMD = FunctionHelp.FindWin("SPatPg");
                    if (winMD != null)
                    {
                        (winMD as PatientS).Refresh("0");
                    }
                    else
                    {
                        FunctionHelp.showInfo2(new PatientS("0", this), this);
                    }
                    break;
                case "2":
                    FunctionHelp.CloseOpen("UserSetPg");
                    FunctionHelp.showInfo2(new UserSet(), this);
                    break;
            }
            LastTag = Tag;
            b = new ImageBrush();
            b.ImageSource = new BitmapImage(new Uri("Images/mtab" + LastTag.Tag.ToString() + "1.jpg", UriKind.Relative));
            LastTag.Background = b;
        }
        /// <summary>
        /// Maps UserType to a page name. UserType "0" and "3" share "clinic". Any other value
        /// returns "", which produces ServerA + "/.html".
        /// </summary>
        private string GetUDis()
        {
            string U_UI = "";
            switch (myvm.UserType)
            {
                case "9":
                    U_UI = "audit";
                    break;
                case "0":
                    U_UI = "clinic";
                    break;
                case "1":
                    U_UI = "design";
                    break;
                case "2":
                    U_UI = "factory";
                    break;
                case "3":
                    U_UI = "clinic";
                    break;
                case "4":
                    U_UI = "company";
                    break;
            }
            return U_UI;
        }

        /// <summary>
        /// Shows the patient picker as a modal dialog. After a true result, only UserType "0" or
        /// "3" build an OrderReturn window from the picker's RetMsg before it is passed to
        /// showInfo2.
        /// </summary>
        private void SelPatient()
        {
            SelPatient Cpg = new SelPatient();
            Cpg.Owner = this;
            var val = Cpg.ShowDialog();
            Cpg.Close();
            if (val == true)
            {
                Window win = null;
                if (myvm.UserType == "0" || myvm.UserType == "3")
                {
                    win = new OrderReturn(Cpg.RetMsg, this);
                }
                FunctionHelp.showInfo2(win, this);
            }
            Cpg = null;
        }
        /// <summary>
        /// Shared router for buttons, labels and circle blocks. SPatPg is looked up before
        /// CloseAll, which keeps it open. For each Tag and UserType pair, an open PatientS list is
        /// refreshed with a filter string, or a new one is opened with it. For example, Tag "3"
        /// with UserType "2" uses "6". Some pairs close SPatPg and open a different window instead.
        /// Types that are not listed only trigger CloseAll.
        /// </summary>
        private void GoUrlD(string Tag)
        {
            Window WinPs = FunctionHelp.FindWin("SPatPg");
            CloseAll("SPatPg", this);
            switch (Tag)
            {
                case "0":
                    if (myvm.UserType == "0" || myvm.UserType == "3" || myvm.UserType == "4")
                    {
                        if (WinPs != null)
                        {
                            FunctionHelp.CloseOpen("SPatPg");
                        }
                        FunctionHelp.CloseOpen("OrderAddPg");
                        FunctionHelp.showInfo2(new OrderAdd(1, 0), this);
                    }
                    if (myvm.UserType == "1")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("3");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("3", this), this);
                        }
                    }
                    if (myvm.UserType == "2")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("5");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("5", this), this);
                        }
                    }
                    break;
                case "1":
                    if (myvm.UserType == "0" || myvm.UserType == "3" || myvm.UserType == "4")
                    {
                        if (WinPs != null)
                        {
                            FunctionHelp.CloseOpen("SPatPg");
                        }
                        SelPatient();
                    }
                    if (myvm.UserType == "1")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("4");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("4", this), this);
                        }
                    }
                    if (myvm.UserType == "2")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("7");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("7", this), this);
                        }
                    }
                    break;
                case "2":
                    if (myvm.UserType == "0" || myvm.UserType == "3" || myvm.UserType == "4")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("20");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("20", this), this);
                        }
                    }
                    if (myvm.UserType == "1")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("20");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("20", this), this);
                        }
                    }
                    if (myvm.UserType == "2")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("20");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("20", this), this);
                        }
                    }
                    break;
                case "3":
                    if (myvm.UserType == "0" || myvm.UserType == "3" || myvm.UserType == "4")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("1,2");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("1,2", this), this);
                        }
                    }
                    if (myvm.UserType == "1")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("7");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("7", this), this);
                        }
                    }
                    if (myvm.UserType == "2")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("6");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("6", this), this);
                        }
                    }
                    break;
                case "4":
                    if (myvm.UserType == "0" || myvm.UserType == "3" || myvm.UserType == "4")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("3,4,5,6,7,9");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("3,4,5,6,7,9", this), this);
                        }
                    }
                    if (myvm.UserType == "1")
                    {
                        if (WinPs != null)
                        {
                            FunctionHelp.CloseOpen("SPatPg");
                        }
                        FunctionHelp.CloseOpen("PunishSPg");
                        FunctionHelp.showInfo2(new PunishS(), this);
                    }
                    if (myvm.UserType == "2")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("21");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("21", this), this);
                        }
                    }
                    break;
                // Tag "5" is handled only for UserType "1".
                case "5":
                    if (myvm.UserType == "1")
                    {
                        if (WinPs != null)
                        {
                            (WinPs as PatientS).Refresh("2");
                        }
                        else
                        {
                            FunctionHelp.showInfo2(new PatientS("2", this), this);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The button's Tag selects the route. GoUrl1 and OnGrab do the same for a Label and a
        /// CircleTextBlock.
        /// </summary>
        private void GoUrl(object sender, RoutedEventArgs e)
        {
            string Tag = (sender as Button).Tag.ToString();
            GoUrlD(Tag);
        }

        private void OnMinus(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Runs whenever the application becomes active. While FunctionHelp.CipIng is 1, only the
        /// PopCropPg window is brought forward. Otherwise DoAct runs.
        /// </summary>
        private void Current_Activated(object sender, EventArgs e)
        {
            if (FunctionHelp.CipIng == 1)
            {
                FunctionHelp.ActivateOpen("PopCropPg");
            }
            else
            {
                DoAct();
            }

        }
        /// <summary>
        /// Activates the open windows through ActivateOpen(null) and stops this window's taskbar
        /// flashing.
        /// </summary>
        void DoAct()
        {
            FunctionHelp.ActivateOpen(null);
            PelroLor.Utils.TaskBarAlert.StopFlashingWindow(this);
        }
        /// <summary>
        /// Closes the other windows, then opens one window chosen by Tag and UserType. Each pair
        /// first closes any window with the same name, so only one copy exists. Tag "3" applies
        /// only to UserType "2".
        /// </summary>
        private void ReadInfo(object sender, RoutedEventArgs e)
        {
            CloseAll("", this);
            string Tag = (sender as Button).Tag.ToString();
            switch (Tag)
            {
                case "0":
                    if (myvm.UserType == "0" || myvm.UserType == "3")
                    {
                        FunctionHelp.CloseOpen("ReadWebPg");
                        FunctionHelp.showInfo2(new ReadWeb(1, ""), this);
                    }
                    if (myvm.UserType == "1")
                    {
                        FunctionHelp.CloseOpen("ReadWebPg");
                        FunctionHelp.showInfo2(new ReadWeb(2, ""), this);
                    }
                    if (myvm.UserType == "2")
                    {
                        FunctionHelp.CloseOpen("OrderAddPg");
                        FunctionHelp.showInfo2(new OrderAdd(2, 0), this);
                    }
                    if (myvm.UserType == "4")
                    {
                        FunctionHelp.CloseOpen("DepartLPg");
                        FunctionHelp.showInfo2(new DepartL(), this);
                    }
                    break;
                case "1":
                    if (myvm.UserType == "0" || myvm.UserType == "3")
                    {
                        FunctionHelp.CloseOpen("DoctorPg");
                        FunctionHelp.showInfo2(new DoctorL(), this);
                    }
                    if (myvm.UserType == "1")
                    {
                        FunctionHelp.CloseOpen("ReadWebPg");
                        FunctionHelp.showInfo2(new ReadWeb(3, ""), this);
                    }
                    if (myvm.UserType == "2")
                    {
                        FunctionHelp.CloseOpen("ProductLPg");
                        FunctionHelp.showInfo2(new ProductL("0", LoginInfo.CurrentUser.company), this);
                    }
                    if (myvm.UserType == "4")
                    {
                        FunctionHelp.CloseOpen("OperatorLPg");
                        FunctionHelp.showInfo2(new OperatorL(), this);
                    }
                    break;
                case "3":
                    if (myvm.UserType == "2")
                    {
                        FunctionHelp.CloseOpen("UserLPg");
                        FunctionHelp.showInfo2(new UserL(), this);
                    }
                    break;
            }
        }

        private void OnSel(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from lists inside the tabs. Only events raised by the
            // TabControl itself are handled.
            if (e.OriginalSource != sender) return; // 列表内的选择不换页
            TabControl tc = sender as TabControl;
            int isLoaded = 0;
            // TabIndex is one-based. For example, SelectedIndex 0 stores 1. CheckLoaded is queued
            // only when the tab really changed, and at Loaded priority it runs after queued layout
            // and render work.
            if (myvm.TabIndex != tc.SelectedIndex + 1)
            {
                myvm.TabIndex = tc.SelectedIndex + 1;
                isLoaded = 1;
            }
            myvm.SelChange(tc.SelectedIndex);
            if (isLoaded == 1)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    myvm.CheckLoaded();
                }));
            }
        }
        private void OnShowMsg(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("MsgPg");
            FunctionHelp.showInfo2(new MsgM("", "", this), this);

        }

        /// <summary>
        /// Runs at SystemIdle on the UI thread. It finds the UserIMsg whose OffId text equals
        /// toUserId and zeroes its count. A title containing "http" is shown as the fixed text
        /// "非文字资料", and the time is updated when non-empty. If no item is found, the recent list is
        /// reloaded instead.
        /// </summary>
        public void RefAlertMsgM(string toUserId, string title,string time)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new ThreadStart(delegate
            {
                List<UserIMsg> msgs = ControlsSearchHelper.GetChildObjects<UserIMsg>(this, "");
                UserIMsg item = msgs.Find((UserIMsg item) => { return item.OffId.ToString() == toUserId; });
                if (item != null)
                {
                    item.MsgNum = "0";
                    if (title != "")
                    {
                        item.Title = title.IndexOf("http") >= 0 ? "非文字资料" : title;
                    }                     
                    if (time != "")
                    {
                        item.Time = time;
                    }
                }
                else
                {
                    myvm.GetRecent();
                }
            }));
        }
        private void OnShowMsg2(object sender, MouseButtonEventArgs e)
        {
            OnShowMsg(null, null);

        }
        /// <summary>
        /// Runs its setup only while FunctionHelp.widthR is 0. It stores size ratios against a 440
        /// by 730 layout, so an ActualWidth of 880 gives widthR 2.00.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (FunctionHelp.widthR == 0)
            {
                FunctionHelp.widthR = ((float)Math.Round((double)(this.ActualWidth / 440.00), 2));
                FunctionHelp.heightR = ((float)Math.Round((double)(this.ActualHeight / 730.00), 2));
                FunctionHelp.leftM = -30;
                double screenHeight = SystemParameters.PrimaryScreenHeight;
                double myHeight = this.ActualHeight;
                // The window is shrunk when taller than the screen, but Top is computed from the
                // original height. For example, a screen 700 high and a window 730 high gives Top
                // -15, and the check below moves it to 0.
                if (screenHeight < myHeight)
                {
                    this.Height = screenHeight - 10 - SystemParameters.CaptionHeight;
                }
                this.Top = (screenHeight - myHeight) / 2;
                // The window is placed against the right edge of the primary screen.
                this.Left = SystemParameters.PrimaryScreenWidth - this.ActualWidth;

                if (this.Top < 10)
                {
                    this.Top = 0;
                }
                // Reloads order alerts every five minutes on a timer thread. For UserType "1" or
                // "2", a one-shot timer also calls theout after 300 ms.
                System.Timers.Timer timer = new System.Timers.Timer(5 * 60 * 1000);
                timer.Elapsed += RefMsgTime;
                timer.AutoReset = true;
                timer.Enabled = true;
                if (myvm.UserType == "1" || myvm.UserType == "2")
                {
                    System.Timers.Timer timerM = new System.Timers.Timer(300);
                    timerM.Elapsed += theout;
                    timerM.AutoReset = false;
                    timerM.Enabled = true;
                }
            }
            // Runs on every load, so the first tab's list is filled even when the one-time setup
            // is skipped.
            myvm.CheckLoaded(); // 首个标签的列表
        }

        /// <summary>
        /// Runs on a timer thread, so the UI work is marshalled with Dispatcher.Invoke. Only
        /// UserType "1" acts. Declining the prompt calls Rest_Deal(true). Accepting it shows the
        /// notice text with the value 50 passed to ShowMsgBox.
        /// </summary>
        public void theout(object source, System.Timers.ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (myvm.UserType == "1")
                {
                    var RetVal = FunctionHelp.showConfirm("设计师现在开始接单吗？", this);
                    if (RetVal == false)
                    {
                        Rest_Deal(true);
                   }
                   else
                   {
                        FunctionHelp.ShowMsgBox("设计师须知\n1、医生备注信息与加工厂常规要求信息冲突时以加工厂常规要求为准；\n2、如有沟通信息存在时，请按沟通信息为准。", 50);
                    }
                }
            }));
        }
        private void Rest_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked;
            Rest_Deal(isChecked);
        }
        /// <summary>
        /// Reads the current status text before changing it and returns 1 if it was "接单中". A value
        /// of false sets "接单中" and CloseMain("0"), while true or null sets "离开中" and
        /// CloseMain("1"). For example, calling it with true while the text is "接单中" switches to
        /// "离开中" and returns 1. The toggle is set to checkedVal so calls from code, such as theout,
        /// keep the button in step.
        /// </summary>
        public int Rest_Deal(bool? checkedVal)
        {
            var wTB = ControlsSearchHelper.GetChildObject<TextBlock>(this, "txtStatus");
            bool IsOn = wTB.Text == "接单中" ? true : false;
            var wL = ControlsSearchHelper.GetChildObject<System.Windows.Controls.Primitives.ToggleButton>(this, "btnRest");
            if (checkedVal == false)
            {
                wTB.Text = "接单中";
                wTB.Margin = new Thickness(0, 0, 10, 0);
                myvm.CloseMain("0");
            }
            else
            {
                wTB.Text = "离开中";
                wTB.Margin = new Thickness(10, 0, 0, 0);
                myvm.CloseMain("1");
            }
            wL.IsChecked = checkedVal;
            return IsOn ? 1 : 0;
        }

        private void GoUrl1(object sender, MouseButtonEventArgs e)
        {
            string Tag = (sender as Label).Tag.ToString();
            GoUrlD(Tag);
        }

        private void OnClear(object sender, MouseButtonEventArgs e)
        {
            myvm.OnClear();
        }

        /// <summary>
        /// Each click opens the popup and flips ShowConsult between 0 and 1. CheckConsult is called
        /// without awaiting, whichever state results.
        /// </summary>
        private void PopRoom_Click(object sender, RoutedEventArgs e)
        {
            PopRoom.IsOpen = true;
            ShowConsult = ShowConsult == 1 ? 0 : 1;
            myvm.CheckConsult();
        }
        private void OnGrab(object sender, MouseButtonEventArgs e)
        {
            string Tag = (sender as CircleTextBlock).Tag.ToString();
            GoUrlD(Tag);
        }
    }
}
