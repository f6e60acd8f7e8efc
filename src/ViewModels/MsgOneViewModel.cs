/*
 * View model behind a one-to-one chat window. It finds the conversation partner, loads the message
 * history and polls it step by step, sends text, emoji and uploaded files, retracts messages, and
 * pages through a recent-conversation list and user lists. Commands from the view arrive as
 * ExCommandParameter objects, and OnCmd routes them by the sender's Name. Sends go through OnSend,
 * which shows a placeholder ChatInfo with id "0" in MessagesNew before DealSend posts it and swaps
 * the placeholder for the server's copy. GetMessage fetches history from the last server time kept
 * in startTime, and the clock offset startend gives locally created messages server-aligned
 * timestamps. Each HttpValid request is preceded by HttpValid.Init, and mywin must be set to the
 * hosting window before commands that look up controls or call Views.MsgOne run.
 */
using ImTools;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// State lives in bindable properties raised through SetProperty so the view refreshes. Arrays
    /// such as MessagesNew are reassigned with new arrays rather than resized, because reassigning
    /// the property is what raises the change notification.
    /// </summary>
    class MsgOneViewModel : BindableBase
    {
		/// <summary>
		/// Type code of the message being sent. GetSendVal sets it from the part after the comma,
		/// and DealSend forces any value outside 0 to 5 back to "0".
		/// </summary>
		private string msg_type = "0";
        /// <summary>
        /// Text or file path of the pending send. GetSendVal fills it, and DealSend or SmsSend read
        /// it when they run, so they use whatever was stored last.
        /// </summary>
        private string sendVal;
        private string errMsgOne;
        /// <summary>
        /// Cleared at the start of most fetches and sends. It is set to the server's msg when a
        /// request returns code 0, or to a prefixed exception message.
        /// </summary>
        public string ErrMsgOne
        {
            get { return errMsgOne; }
            set { SetProperty(ref errMsgOne, value); }
        }

        /// <summary>
        /// Filled with twenty emoji image URLs by InitFace.
        /// </summary>
        private ObservableCollection<string> faceInfor;
        public ObservableCollection<string> FaceInfor
        {
            get { return faceInfor; }
            set { SetProperty(ref faceInfor, value); }
        }

        private int first = 1;
        /// <summary>
        /// Page number sent to getUserList by GetOthers. btnSearch resets it to 1 on the user tabs
        /// and OnScroll advances it.
        /// </summary>
        private int curPageO;
        public int CurPageO
        {
            get { return curPageO; }
            set { SetProperty(ref curPageO, value); }
        }
        /// <summary>
        /// Page of the recent list. Page 1 replaces RecentMsgOne, and later pages are merged in by
        /// RefMsgOne.
        /// </summary>
        private int curPageR;
        public int CurPageR
        {
            get { return curPageR; }
            set { SetProperty(ref curPageR, value); }
        }
        /// <summary>
        /// Total unread count as text, recomputed by ComputeMsgNum after each recent-list load.
        /// </summary>
        private string msgmNum;
        public string MsgNum
        {
            get { return msgmNum; }
            set { SetProperty(ref msgmNum, value); }
        }
        /// <summary>
        /// Set to 1 while OnScroll loads another page, and back to 0 when it finishes.
        /// </summary>
        private int busy;
        public int Busy
        {
            get { return busy; }
            set { SetProperty(ref busy, value); }
        }
        int PageSize = 10;
        int PageCur = 1;
        /// <summary>
        /// Sent as start_time with getList, and reset to empty by InitMsgOne.
        /// </summary>
        public String startRecent { get; set; }
        /// <summary>
        /// Server time from the last history response. It is sent back as start_time so GetMessage
        /// asks only for what came after; empty means load from the start.
        /// </summary>
        public String startTime { get; set; }
        /// <summary>
        /// Milliseconds by which the server clock is ahead of the local clock. It is fixed by the
        /// first GetMessage that finds it at 0.
        /// </summary>
        public Double startend { get; set; }
        /// <summary>
        /// Sent as the history request's type: "0" for the first load, switched to "1" once a load
        /// succeeds.
        /// </summary>
        public string MsgOneType { get; set; }

        /// <summary>
        /// Conversation key sent as ids to getHistoryList. It is expected to hold the current
        /// user's id and the partner's, joined by a comma, as the Replace calls in initVM assume.
        /// </summary>
        private string mId;
        public string MId
        {
            get { return mId; }
            set { SetProperty(ref mId, value); }
        }
        private int downing;
        public int Downing
        {
            get { return downing; }
            set { SetProperty(ref downing, value); }
        }
        private string userType;
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }
        /// <summary>
        /// Partner id, sent as id to sendMsg. GetRecent treats "0" as no partner to pin.
        /// </summary>
        private string toUserId;
        public string ToUserId
        {
            get { return toUserId; }
            set { SetProperty(ref toUserId, value); }
        }
        private string fullName;
        public string FullName
        {
            get { return fullName; }
            set { SetProperty(ref fullName, value); }
        }

        /// <summary>
        /// Filled by GetAudit, with the current user removed.
        /// </summary>
        private AuditInfo[] auditors;
        public AuditInfo[] Auditors
        {
            get { return auditors; }
            set { SetProperty(ref auditors, value); }
        }
		
		/// <summary>
		/// Collects pages from GetOthers; btnSearch empties it before a new search.
		/// </summary>
		private AuditInfo[] others;
        public AuditInfo[] Others
        {
            get { return others; }
            set { SetProperty(ref others, value); }
        }
		
        /// <summary>
        /// Recent conversations. Each read field is treated as an unread count held as text, and
        /// ComputeMsgNum sums these.
        /// </summary>
        private MsgInfo[] recentMsgOne;

        public MsgInfo[] RecentMsgOne
        {
            get { return recentMsgOne; }
            set { SetProperty(ref recentMsgOne, value); }
        }

        /// <summary>
        /// Bound by the view: MyCmd runs OnCmd, MyScroll runs OnScroll, SendFile runs UpFile and
        /// MyEscape runs OnEscape.
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyScroll { get; set; }
        public DelegateCommand<object> SendFile { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }

        private int tabIndex;
        public int TabIndex
        {
            get { return tabIndex; }
            set { SetProperty(ref tabIndex, value); }
        }

        /// <summary>
        /// Messages shown in the window, in order of arrival. A locally sent message stays here
        /// with id "0" until the server returns its real id.
        /// </summary>
        private ChatInfo[] messagesNew;
        public ChatInfo[] MessagesNew
        {
            get { return messagesNew; }
            set { SetProperty(ref messagesNew, value); }
        }

        /// <summary>
        /// Hosting window, assigned from outside before use. Control lookups and the callbacks to
        /// Views.MsgOne all go through it.
        /// </summary>
        public Window mywin;
        ListBox myList;
		/// <summary>
		/// Set to 1 while GetMessage runs, so a second call returns at once instead of fetching the
		/// same range twice.
		/// </summary>
		int deal;
        /// <summary>
        /// With no full name, GetDuty looks up the partner; otherwise the given key and name are
        /// used directly. GetDuty contains no await, so its request completes before the
        /// constructor returns.
        /// </summary>
        public MsgOneViewModel(string _mId,string _FullName)
        {
            TabIndex = 0;
            Busy = 0;
            MsgNum = "0";
            UserType = LoginInfo.CurrentUser.user_type;
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyScroll = new DelegateCommand<object>(OnScroll);
            SendFile = new DelegateCommand<object>(UpFile);
            MyEscape = new DelegateCommand<object>(OnEscape);
            FunctionHelp.InvokeAsyncMethod(InitFace);
            if (string.IsNullOrEmpty(_FullName))
            {
                GetDuty();
            }
            else
            {
                initVM(_mId, _FullName);
            }
        }
        /// <summary>
        /// Builds 20 URLs in four groups of five: j rises at i = 0, 5, 10 and 15, so the names run
        /// em10 to em14, then em20 to em24, up to em44. For i = 7, j is 2 and i % 5 is 2, which
        /// gives em22.png. The base URL is UploadUri from AutoUpdater.config in the application
        /// directory.
        /// </summary>
        private async Task<string> InitFace()
        {
            Config config = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
            this.FaceInfor = new ObservableCollection<string>();
            int j = 0;
            for (int i = 0; i < 20; i++)
            {
                if (i % 5 == 0)
                {
                    j = j + 1;
                }
                this.FaceInfor.Add(config.UploadUri + "/webadv/emotion/em" + j.ToString() + (i % 5).ToString() + ".png");
            }
            return "";
        }
        /// <summary>
        /// Posts to getDuty with no body. If the reply names a user, it builds the conversation key
        /// from that user's id and the current user's id and opens the chat through initVM. A reply
        /// without nick_name leaves the view model without a partner. A failure is kept only in the
        /// local result, and the method always returns an empty string.
        /// </summary>
        public async Task<string> GetDuty()
        {
            //重新初始化，解决http调用异常问题
            HttpValid.Init();

            string uri = "/pc/msg/getDuty";
            int timeout = 30;

            Result result = null;
            try
            {
                result = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, null, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        // result.data is serialised and read back so the loose JSON object is
                        // mapped onto CommonMsg; the other requests repeat this round trip for
                        // their own types.
                        CommonMsg tmp = JsonConvert.DeserializeObject<CommonMsg>(JsonConvert.SerializeObject(result.data));
                        if (!string.IsNullOrEmpty(tmp.nick_name))
                        {
                            // Both ids must be integer strings; otherwise int.Parse throws, and
                            // the catch below absorbs it.
                            string _mId = FunctionHelp.GetOId(int.Parse(tmp.id), int.Parse(LoginInfo.CurrentUser.id));
                            string _FullName = tmp.nick_name;
                            initVM(_mId, _FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取值班审核员失败！" + ex.Message);
            }

            return "";
        }
        /// <summary>
        /// Sets the conversation key and partner name, derives the partner id, and starts loading
        /// the history.
        /// </summary>
        public void initVM(string _mId, string _FullName)
        {
            this.MId = _mId;
            this.FullName = _FullName;
            // Removes the current user's id together with its comma on either side. For MId
            // "12,34" and current id 34, ",34" is stripped and ToUserId becomes "12"; with current
            // id 12, "12," is stripped and it becomes "34".
            this.ToUserId = _mId.Replace("," + LoginInfo.CurrentUser.id, "").Replace(LoginInfo.CurrentUser.id + ",", "");

            //初始MsgOne
            FunctionHelp.InvokeAsyncMethod(InitMsgOne);
        }
        /// <summary>
        /// Resets the paging state so the next GetMessage is a full first load: startTime is
        /// emptied, MsgOneType is set to "0", startend is set to 0 so the clock offset is measured
        /// again, and the message list is emptied.
        /// </summary>
        public async Task<string> InitMsgOne()
        {
            startTime = "";
            startRecent = "";
            startend = 0;
            MsgOneType = "0";
            MessagesNew = new ChatInfo[] { };
            FunctionHelp.InvokeAsyncMethod(GetMessage);
            return "";
        }
        /// <summary>
        /// Maps the tab to the user type sent as getUserList's type: tab 1 gives "0", tab 2 gives
        /// "1" and tab 3 gives "2". Tab 0, the recent list, maps to nothing, so no request is made.
        /// </summary>
        private void OnFilter(string keywords)
        {
            string utype = "";
            switch (TabIndex)
            {
                case 1: utype = "0"; break;
                case 2: utype = "1"; break;
                case 3: utype = "2"; break;
            }
            if (utype != "")
                GetOthers(utype, "1", keywords);
        }
        /// <summary>
        /// Loads one page of 20 recent conversations from getList. Returns "203" when the result
        /// code is 203; otherwise it returns ErrMsgOne, which holds the server's msg when the code
        /// is 0.
        /// </summary>
        public async Task<string> GetRecent()
        {
            ErrMsgOne = "";
            //重新初始化，解决http调用异常问题
            HttpValid.Init();

            string uri = "/pc/msg/getList";
            int timeout = 30;
            string body = FunctionHelp.f_get_postbody(new string[] { "page", "size", "start_time" }, new string[] { CurPageR.ToString(), "20", this.startRecent });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, body, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        // The reply's data is a page object, and that object's own data field
                        // holds the MsgInfo array.
                        MsgInfo[] tmp = JsonConvert.DeserializeObject<MsgInfo[]>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(JsonConvert.SerializeObject(result.data)).data));
                        //压入值班员信息
                        if (this.ToUserId != "0")
                        {
                            MsgInfo tmpDuty = tmp.FindFirst(item => item.user.id == this.ToUserId);
                            if (tmpDuty == null)
                            {
                                AuditInfo auditInfo = new AuditInfo();
                                auditInfo.id = this.ToUserId;
                                auditInfo.nick_name = this.FullName;
                                auditInfo.headimgurl = "../Images/Users/photo.png";
                                MsgInfo info = new MsgInfo();
                                info.id = "0";
                                info.create_time = result.time;
                                info.content = "";
                                info.read = "0";
                                info.user = auditInfo;
                                tmp = new MsgInfo[] { info }.Append<MsgInfo>(tmp);
                            }
                            else
                            {
                                tmpDuty.read = "0";
                            }
                        }
                        // Page 1 replaces the list. Later pages are merged, so entries already
                        // shown are updated rather than duplicated.
                        if (CurPageR == 1)
                        {
                            this.RecentMsgOne = tmp;
                        }
                        else
                        {
                            RefMsgOne(tmp);
                        }
                        ComputeMsgNum();
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取人员列表失败！" + ex.Message);
            }

            // A code of 0 is treated as a failure and its msg is shown. A code of 203 is passed up
            // as the string "203" for the caller to act on.
            if (result.code == 0)
            {
                ErrMsgOne = result.msg;
                return ErrMsgOne;
            }
            else
            {
                return result.code == 203 ? "203" : ErrMsgOne;
            }
        }
        /// <summary>
        /// Sums the read fields as unread counts, skipping "0" and empty values. Reads of "0", "3",
        /// "" and "2" give MsgNum "5". A non-numeric value makes int.Parse throw.
        /// </summary>
        public void ComputeMsgNum()
        {
            int total = 0;
            for (int i = 0; i < this.RecentMsgOne.Length; i++)
            {
                if (this.RecentMsgOne[i].read == "0")
                {
                    continue;
                }
                else
                {
                    if (!string.IsNullOrEmpty(this.RecentMsgOne[i].read))
                        total = total + int.Parse(this.RecentMsgOne[i].read);
                }
            }
            this.MsgNum = total.ToString();
        }
        /// <summary>
        /// Merges a later page into RecentMsgOne by id. Known entries take the new time, display
        /// time and content, while unknown ones are collected and placed in front. The entry for
        /// the open conversation, whose ids equals MId, keeps an unread count of "0" in both
        /// arrays.
        /// </summary>
        private void RefMsgOne(MsgInfo[] tmpMsgOneI)
        {
            MsgInfo[] tmpMore = new MsgInfo[] { };
            for (int i = 0; i < tmpMsgOneI.Length; i++)
            {
                MsgInfo tmpMsgOne = this.RecentMsgOne.FindFirst(item => item.id == tmpMsgOneI[i].id);
                if (tmpMsgOne == null)
                {
                    tmpMore = tmpMore.Append<MsgInfo>(tmpMsgOneI[i]);
                }
                else
                {
                    tmpMsgOne.create_time = tmpMsgOneI[i].create_time;
                    tmpMsgOne.create_time_dis = tmpMsgOneI[i].create_time_dis;
                    tmpMsgOne.content = tmpMsgOneI[i].content;
                    if (tmpMsgOne.ids == this.MId)
                    {
                        tmpMsgOne.read = "0";
                        tmpMsgOneI[i].read = "0";
                    }
                    else
                    {
                        tmpMsgOne.read = tmpMsgOneI[i].read;
                    }
                }
            }
            // Entries with unread messages (sort key "1") come before read ones (key "0"), then
            // each group is ordered by create_time, newest first. Times are compared as strings,
            // which matches time order only for fixed-width formats such as yyyy-MM-dd HH:mm:ss.
            if (tmpMore.Length != 0)
            {
                this.RecentMsgOne = tmpMore.Append<MsgInfo>(this.RecentMsgOne).OrderByDescending(a => a.read == "0" ? "0" : "1").ThenByDescending(d => d.create_time).ToArray();
            }
            else
            {
                this.RecentMsgOne = this.RecentMsgOne.OrderByDescending(o => o.read == "0" ? "0" : "1").ThenByDescending(p => p.create_time).ToArray();
            }
        }

        /// <summary>
        /// Fetches up to 200 users in one request with the fixed type "9", then removes the current
        /// user so the list never offers a chat with oneself. It returns values by the same rules
        /// as GetRecent.
        /// </summary>
        public async Task<string> GetAudit()
        {
            ErrMsgOne = "";
            //重新初始化，解决http调用异常问题
            HttpValid.Init();

            string uri = "/pc/user/getUserList";
            int timeout = 30;
            string body = FunctionHelp.f_get_postbody(new string[] { "type", "user_type", "is_reset", "page", "size" }, new string[] { "9", "0", "2", "1", "200" });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, body, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string n = JsonConvert.SerializeObject(result.data);

                        n = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(n).data);

                        Auditors = JsonConvert.DeserializeObject<AuditInfo[]>(n);
                        // FindFirst gives the first match or null, so a list without the current
                        // user is left unchanged.
                        AuditInfo self = this.Auditors.FindFirst(item => item.id == LoginInfo.CurrentUser.id);
                        if (self != null)
                        {
                            this.Auditors = this.Auditors.Remove<AuditInfo>(self);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取审核员列表失败！" + ex.Message);
            }

            if (result.code == 0)
            {
                ErrMsgOne = result.msg;
                return ErrMsgOne;
            }
            else
            {
                return result.code == 203 ? "203" : ErrMsgOne;
            }
        }
		
		/// <summary>
		/// Fetches one page of 20 users of the given type, filtered by key_type and keywords, and
		/// appends it to Others so each scroll adds a page. It returns values by the same rules as
		/// GetRecent.
		/// </summary>
		public async Task<string> GetOthers(string utype,string key_type,string keywords)
        {
            ErrMsgOne = "";
            //重新初始化，解决http调用异常问题
            HttpValid.Init();

            string uri = "/pc/user/getUserList";
            int timeout = 30;
            string body = FunctionHelp.f_get_postbody(new string[] { "type", "user_type", "is_reset", "page", "size", "key_type", "keywords" }, new string[] { utype, "0", "2", this.CurPageO.ToString(), "20", key_type, keywords });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, body, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string n = JsonConvert.SerializeObject(result.data);
                        n = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(n).data);
                        AuditInfo[] tmp = JsonConvert.DeserializeObject<AuditInfo[]>(n);
						Others = this.Others.Append<AuditInfo>(tmp);
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取人员列表失败！" + ex.Message);
            }

            if (result.code == 0)
            {
                ErrMsgOne = result.msg;
                return ErrMsgOne;
            }
            else
            {
                return result.code == 203 ? "203" : ErrMsgOne;
            }
        }
        /// <summary>
        /// An empty parameter opens a file dialog. Any other parameter is a bitmap, which is saved
        /// to clip.png in the application directory and uploaded under a random name. Cancelling
        /// the dialog returns without uploading.
        /// </summary>
        public void UpFile(object cmdParams)
        {
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            string path = string.Empty;
            string fileEx = "";
            string fileName = "";
            if (exc.Parameter.ToString() == "")
            {
                var openFileD = new OpenFileDialog();
                if (openFileD.ShowDialog().GetValueOrDefault())
                {
                    path = openFileD.FileName;
                    fileEx = Path.GetExtension(path).ToLower();
                    // Commas are dropped because the sent value has the form "path,type", and
                    // GetSendVal splits it on commas.
                    fileName = openFileD.SafeFileName.Replace(",", "");
                }
                else
                {
                    return;
                }
            }
            else
            {
                path = AppDomain.CurrentDomain.BaseDirectory + "clip.png";
                System.Drawing.Image bitmapImg = (System.Drawing.Bitmap)exc.Parameter;
                bitmapImg.Save(path);
                fileEx = ".png";
                // A GUID with its dashes removed is 32 hexadecimal characters, so the name is
                // those characters plus ".png".
                fileName = System.Guid.NewGuid().ToString().Replace("-", "") + fileEx;
            }
            // Queued onto the window's dispatcher, so it runs on the UI thread after the command
            // handler returns. OnSend reaches window controls, and WPF allows that only on the UI
            // thread.
            mywin.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                string uri = "/api/common/upload";
                int timeout = 30;
                // Uploads are stored under MsgOne/ followed by the current date in yyyy-MM-dd
                // form.
                string path1 = "MsgOne/" + DateTime.Now.ToString("yyyy-MM-dd");
                string arg = "?serverPath=" + path1 + "&name=" + fileName;
                try
                {
                    string result = FunctionHelp.UpFile(uri + arg, path, "filename", timeout, exc.Sender);
                    if (result != "")
                    {
                        PelroLor.Models.File file = JsonConvert.DeserializeObject<PelroLor.Models.File>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<Result>(result).data));
                        // The lower-cased extension picks the message type appended after the
                        // comma: 1 for images, 2 for audio, 3 for video and 4 for anything else.
                        // For photo.JPG, the extension .jpg gives "<filepath>,1".
                        if (fileEx == ".bmp" || fileEx == ".jpg" || fileEx == ".png" || fileEx == ".jpeg" || fileEx == ".gif")
                        {
                            OnSend(exc.Sender, file.filepath + ",1");
                        }
                        else if (fileEx == ".mp3" || fileEx == ".wav" || fileEx == ".wma")
                        {
                            OnSend(exc.Sender, file.filepath + ",2");
                        }
                        else if (fileEx == ".avi" || fileEx == ".mp4" || fileEx == ".flv" || fileEx == ".wmv")
                        {
                            OnSend(exc.Sender, file.filepath + ",3");
                        }
                        else
                        {
                            OnSend(exc.Sender, file.filepath + ",4");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Result.Error("上传失败！" + ex.Message);
                }
            }));
        }
        /// <summary>
        /// Attaches a handler to the ScrollViewer inside the current tab's list, named List0, List1
        /// and so on. The Tag "1" marks a viewer already hooked, so repeated calls add no second
        /// handler. When the scroll reaches the bottom, the command found through the list's Tag
        /// property runs with a null argument.
        /// </summary>
        public void CheckLoaded()
        {
            ScrollViewer scrollViewer;
            object mylst = mywin.FindName("List" + TabIndex.ToString());
            if (mylst != null)
            {
                scrollViewer = FunctionHelp.FindChildOfType<ScrollViewer>((DependencyObject)mylst);
                if (scrollViewer != null && scrollViewer.Tag == null)
                {
                    scrollViewer.Tag = "1";
                    scrollViewer.ScrollChanged += new ScrollChangedEventHandler((a, b) =>
                    {
                        // Reaching ScrollableHeight means the end of the list; the command runs
                        // again on every further scroll event raised while the list stays at the
                        // end.
                        if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight)
                        {
                            ICommand command = FunctionHelp.GetAtEndCommand((DependencyObject)mylst, (mylst as ListBox).Tag as DependencyProperty);
                            if (command != null)
                            {
                                command.Execute(null);
                            }
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Acts only on a null parameter. The search text is read here on the UI thread, because
        /// WPF controls cannot be read from the worker thread; the current tab's page is then
        /// advanced and fetched. GetRecent and GetOthers contain no await, so they finish on the
        /// worker before Busy is cleared.
        /// </summary>
        private void OnScroll(object cmdParams)
        {
            if ((ExCommandParameter)cmdParams == null)
            {
                Busy = 1;
                TextBox txtKeywords = mywin.GetChildObject<TextBox>("txtSearch");
                string keywords = txtKeywords.Text.Trim();
                Task.Run(async () =>
                {
                    if (TabIndex == 0)
                    {
                        CurPageR++;
                        GetRecent();
                    }
                    else
                    {
                        CurPageO++;
                        OnFilter(keywords);
                    }
                    Busy = 0;
                });
            }
        }

        /// <summary>
        /// A null parameter sends the content of the text box. Otherwise the sender's Name
        /// property, read through reflection, picks the action, and any name not listed is treated
        /// as a download whose parameter is the file URL.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            if (exc == null)
            {
                OnSend(null, null);
                return;
            }
            string cmd = string.Empty;
            foreach (PropertyInfo tmp in exc.Sender.GetType().GetProperties())
            {
                if (tmp.Name == "Name")
                {
                    cmd = tmp.GetValue(exc.Sender).ToString();
                    break;
                }
            }
            switch (cmd)
            {
                case "btnSend": OnSend(exc.Sender, exc.Parameter); break;
                case "btnDel0": 
                case "btnDel1":
                case "btnDel2":
                case "btnDel3":
                case "btnDel4":
                    // Asks for confirmation first. Only an explicit yes continues; a dialog closed
                    // without an answer counts as no.
                    if (FunctionHelp.showConfirm("确定要撤回该消息吗?", exc.Sender).GetValueOrDefault() == true)
                    {
                        RetractMsgOne(exc.Sender, exc.Parameter);
                    }
                    break;
                case "btnPlay":
                    // Playback is queued on the window's dispatcher, and only when the window is a
                    // Views.MsgOne.
                    if ((object)this.mywin is Views.MsgOne)
                    {
                        (this.mywin as Views.MsgOne).Dispatcher.BeginInvoke((Action)(() =>
                        {
                            FunctionHelp.PlayAudio(exc.Parameter.ToString());
                        }));
                    }
                    break;
                case "btnSearch":
                    // A new search starts from an empty list and page 1 of the current tab.
                    // OnFilter then does nothing on tab 0.
                    this.Others = new AuditInfo[] { };
                    if (this.TabIndex == 0)
                        this.CurPageR = 1;
                    else
                        this.CurPageO = 1;
                    OnFilter(exc.Parameter.ToString());
                    break;
                default: OnDown(exc.Sender, exc.Parameter); break;
            }
        }
        /// <summary>
        /// Posts the message id to retractMsg. On success it removes that message from MessagesNew
        /// and refreshes the window's alert from the new last message. Any failure sets ErrMsgOne
        /// and leaves the list as it was.
        /// </summary>
        public void RetractMsgOne(DependencyObject sender, object myParams)
        {
            //重新初始化，解决http调用异常问题
            HttpValid.Init();
			
			string uri = "/pc/Msg/retractMsg";
            int timeout = 30;
            string msgId = myParams.ToString();
            string body = FunctionHelp.f_get_postbody(new string[] { "id" }, new string[] { msgId });
            try
            {
                Result result = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, body, timeout);
                if (!FunctionHelp.CheckOnLine(result.code))
                {
                    ErrMsgOne = "标记失败!" + result.msg;
                    return;
                }
                MessagesNew = MessagesNew.Remove<ChatInfo>(MessagesNew.FindFirst(item => item.id == msgId));
                dealDel();
            }
            catch (Exception ex)
            {
                ErrMsgOne = "标记失败!"+ ex.Message;
            }
        }
        /// <summary>
        /// Passes the last message's content and display time to the window's RefAlertMsg. An empty
        /// list changes nothing.
        /// </summary>
        private void dealDel() {
            if (this.MessagesNew.Length != 0) {
                ChatInfo last = this.MessagesNew[this.MessagesNew.Length - 1];
                (this.mywin as PelroLor.Views.MsgOne).RefAlertMsg(last.content, last.create_time_dis);
            }
        }
        /// <summary>
        /// Takes the part after the last slash as the file name, so "a/b/c.pdf" gives "c.pdf". It
        /// asks FunctionHelp.DownGet for a local path and downloads only when that path is not
        /// empty.
        /// </summary>
        public void OnDown(DependencyObject sender, object myParams)
        {
            string src = myParams.ToString();
            string strFile = src.Substring(src.LastIndexOf("/") + 1);
            try
            {
                string filePath = FunctionHelp.DownGet(strFile);
                if (filePath != "")
                {
                    FunctionHelp.DownFile(src, filePath, sender, null);
                }
            }
            catch (Exception ex)
            {
                ErrMsgOne = "下载失败!" + ex.Message;
            }
        }

        /// <summary>
        /// Sends a message with request type "1" and msg_type "0". On the first call the text box
        /// is read and cleared, and an empty box is replaced by a default text. Like OnSend, it
        /// shows a placeholder with id "0" first and then swaps in the server's id and time.
        /// </summary>
        public async Task<string> SmsSend(bool first = true)
        {
            if (first && !GetSendVal(null))
            {
                sendVal = "请您尽快上线处理！";
            }
            ChatInfo send = new ChatInfo();
            send.id = "0";
            send.isSend = true;
            send.content =sendVal;
            send.read = "0";
            send.msg_type = this.msg_type;
            send.headimgurl=LoginInfo.CurrentUser.headimgurl;
            DateTime dt = DateTime.Now;
            // Adds the server clock offset. With startend at 5000, a message composed at local
            // time 10:01:00 is stamped 10:01:05.
            dt=dt.AddMilliseconds(this.startend);
            send.create_time = dt.ToString("yyyy-MM-dd HH:mm:ss");
            // Characters 11 to 18 of yyyy-MM-dd HH:mm:ss are the HH:mm:ss part.
            send.create_time_dis = send.create_time.Substring(11, 8);
            MessagesNew = MessagesNew.Append<ChatInfo>(send);

            //重新初始化，解决http调用异常问题
            HttpValid.Init();

            string uri = "/pc/msg/sendMsg";
            int timeout = 30;
            // Carriage returns and line feeds are sent as the two-character texts backslash-r and
            // backslash-n.
            string body = FunctionHelp.f_get_postbody(new string[] { "id", "msg_type", "content","type" }, new string[] { this.ToUserId, "0", sendVal.Replace("\r", "\\r").Replace("\n", "\\n"),"1" });
            Result result = null;
            try
            {
                // The first placeholder that still has id "0" is taken as the message this request
                // confirms.
                ChatInfo send1 = MessagesNew.FindFirst(item => item.id == "0");
                result = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, body, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        ChatInfo tmp = JsonConvert.DeserializeObject<ChatInfo>(JsonConvert.SerializeObject(result.data));
                        if (send1 != null)
                        {
                            // The message is removed and appended again, so a new array is
                            // assigned and the confirmed message sits at the end with its server
                            // id and formatted time.
                            this.MessagesNew = this.MessagesNew.Remove<ChatInfo>(send1);
                            send1.id = tmp.id;
                            send1.create_time = tmp.create_time;
                            this.ShowTime(send1);
                            tmp.create_time_dis = send1.create_time_dis;
                            this.MessagesNew = this.MessagesNew.Append<ChatInfo>(send1);
                        }
                        else
                        {
                            tmp.create_time_dis = DateTime.Now.ToString("HH:mm:ss");
                        }
                        // Fetches the history again from startTime, so messages that arrived in
                        // the meantime appear.
                        FunctionHelp.InvokeAsyncMethod(GetMessage);
                        (this.mywin as PelroLor.Views.MsgOne).RefAlertMsg(sendVal, tmp.create_time_dis);
                    }
                }
                else
                {
                    result = Result.Error("发送失败！" + result.msg);
                }
                //增加短信发送失败重发一次
                if (send1 != null && result.code == 0)
                {
                    MessagesNew = MessagesNew.Remove<ChatInfo>(send1);
                    if (first) return await SmsSend(false);
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("发送失败！" + ex.Message);
            }

            // Always returns an empty string, so a failure shows only through ErrMsgOne.
            if (result.code == 0)
            {
                ErrMsgOne = result.msg;
                return "";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Sends the parameter as an image message (type 1) and closes the PopFace popup.
        /// </summary>
        public void FaceSend(object cmdParams)
        {
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            OnSend(exc.Sender, exc.Parameter.ToString() + ",1");
            mywin.GetControlObject<System.Windows.Controls.Primitives.Popup>("PopFace").IsOpen = false;
        }
        /// <summary>
        /// Posts the pending sendVal with msg_type, after forcing any value outside 0 to 5 to "0",
        /// and confirms the placeholder the same way SmsSend does.
        /// </summary>
        private async Task<string> DealSend()
        {
            if (!FunctionHelp.Contain(this.msg_type, "0,1,2,3,4,5", ","))
            {
                this.msg_type = "0";
            }
            //重新初始化，解决http调用异常问题
            HttpValid.Init();

            string uri = "/pc/msg/sendMsg";
            int timeout = 30;
            string body = FunctionHelp.f_get_postbody(new string[] { "id", "msg_type", "content" }, new string[] { this.ToUserId, this.msg_type, sendVal.Replace("\r", "\\r").Replace("\n", "\\n") });
            Result result = null;

            try
            {
                ChatInfo send = MessagesNew.FindFirst(item => item.id == "0");
                result = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, body, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        ChatInfo tmp = JsonConvert.DeserializeObject<ChatInfo>(JsonConvert.SerializeObject(result.data));
                        if (send != null)
                        {
                            //移除临时消息，加入新的消息
                            this.MessagesNew = this.MessagesNew.Remove<ChatInfo>(send);
                            send.id = tmp.id;
                            send.create_time = tmp.create_time;
                            this.ShowTime(send);
                            tmp.create_time_dis = send.create_time_dis;
                            this.MessagesNew = this.MessagesNew.Append<ChatInfo>(send);
                        }
                        else
                        {
                            tmp.create_time_dis = DateTime.Now.ToString("HH:mm:ss");
                        }
                        FunctionHelp.InvokeAsyncMethod(GetMessage);
                        (this.mywin as PelroLor.Views.MsgOne).RefAlertMsg(sendVal, tmp.create_time_dis);
                    }
                }
                else
                {
                    result = Result.Error("发送失败！" + result.msg);
                }
                //增加短信发送失败自循环
                if (send != null && result.code == 0)
                {
                    MessagesNew = MessagesNew.Remove<ChatInfo>(send);
                    DealSend();
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("发送失败！" + ex.Message);
            }

            if (result.code == 0)
            {
                ErrMsgOne = result.msg;
                return "";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Resets the error, text and type, then reads what to send. It shows the message at once
        /// as a placeholder with id "0", stamped with server-aligned time, and hands the request to
        /// DealSend. An empty value is never sent.
        /// </summary>
        private void OnSend(DependencyObject sender, object myParams)
        {
            this.ErrMsgOne = "";
            this.sendVal = "";
            this.msg_type = "0";
            if (!GetSendVal(myParams))
            {
                return;
            }
            ChatInfo send = new ChatInfo();
            send.id = "0";
            send.isSend = true;
            send.content =this.sendVal;
            send.read = "0";
            send.msg_type = this.msg_type;
            send.headimgurl = LoginInfo.CurrentUser.headimgurl;
            DateTime dt = DateTime.Now;
            dt = dt.AddMilliseconds(this.startend);
            send.create_time = dt.ToString("yyyy-MM-dd HH:mm:ss");
            send.create_time_dis = send.create_time.Substring(11, 8);
            this.MessagesNew = this.MessagesNew.Append<ChatInfo>(send);
            FunctionHelp.InvokeAsyncMethod(DealSend);
        }
        /// <summary>
        /// An empty parameter takes the text box content and clears the box. Any other parameter
        /// has the form "value,type" and is split on commas, so "files/x.png,1" gives sendVal
        /// "files/x.png" and msg_type "1". Returns false when the value is empty.
        /// </summary>
        private bool GetSendVal(object myParams)
        {
            RichTextBox txtVal = null;
            txtVal = mywin.GetControlObject<RichTextBox>("txtVal");
            if (myParams == null || myParams.ToString() == "")
            {
                this.sendVal = GetRich(txtVal);
                SetRich(txtVal, "");
            }
            else
            {
                this.sendVal = myParams.ToString();
                this.msg_type = FunctionHelp.f_split(this.sendVal, ",")[1].ToString();
                this.sendVal = FunctionHelp.f_split(this.sendVal, ",")[0].ToString();
            }
            if (this.sendVal == "")
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Returns the text of the whole document. WPF ends a paragraph's text with \r\n, which is
        /// removed, so "hi" is returned rather than "hi\r\n".
        /// </summary>
        public string GetRich(RichTextBox TextBox)
        {
            string content = new TextRange(TextBox.Document.ContentStart, TextBox.Document.ContentEnd).Text;
            if (content != "" && content.Substring(content.Length - 2, 2) == "\r\n")
            {
                content = content.Substring(0, content.Length - 2);
            }
            return content;
        }
        /// <summary>
        /// Skips the update when the text is unchanged. Otherwise it replaces all blocks with one
        /// paragraph, or with no block at all when the text is empty.
        /// </summary>
        public void SetRich(RichTextBox richtxtbox, string txt)
        {
            if (GetRich(richtxtbox) == txt)
                return;
            Run str = new Run(txt);
            Paragraph para = new Paragraph();
            para.Inlines.Add(str);
            richtxtbox.Document.Blocks.Clear();
            if (txt != "")
                richtxtbox.Document.Blocks.Add(para);
        }

        private void OnEscape(object cmdParams)
        {
            (this.mywin as PelroLor.Views.MsgOne).Close();
        }
        /// <summary>
        /// Builds the display time from a create_time in yyyy-MM-dd HH:mm:ss form. Today's messages
        /// show only HH:mm:ss, yesterday's get the literal prefix shown below, and older ones are
        /// prefixed with MM-dd and a space, taken as the six characters from index 5. If slicing
        /// fails, the catch appends HH:mm instead.
        /// </summary>
        private void ShowTime(ChatInfo tmpMsgOne)
        {
            try
            {
                if (tmpMsgOne.create_time.Substring(0, 10) == DateTime.Now.ToString("yyyy-MM-dd"))
                {
                    tmpMsgOne.create_time_dis = "";
                }
                else if (tmpMsgOne.create_time.Substring(0, 10) == DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"))
                {
                    tmpMsgOne.create_time_dis = "昨天";
                }
                else
                {
                    tmpMsgOne.create_time_dis = tmpMsgOne.create_time.Substring(5, 6);
                }
                tmpMsgOne.create_time_dis = tmpMsgOne.create_time_dis + tmpMsgOne.create_time.Substring(11, 8);
            }
            catch
            {
                tmpMsgOne.create_time_dis = tmpMsgOne.create_time_dis + tmpMsgOne.create_time.Substring(11, 5);
            }
        }
        /// <summary>
        /// Fetches the history for MId from startTime onward and merges it into MessagesNew; the
        /// deal flag makes overlapping calls return at once. On success the server time becomes the
        /// next startTime, the first response fixes startend, and MsgOneType moves from "0" to "1".
        /// </summary>
        public async Task<string> GetMessage()
        {
            if (deal == 1)
            {
                return "";
            }
            deal = 1;
            ErrMsgOne = "";
            int nums = 0;int isdel = 0;
            DateTime now=DateTime.Now;
            //重新初始化，解决http调用异常问题
            HttpValid.Init();

            string uri = "/pc/Msg/getHistoryList";
            int timeout = 30;
            string body = FunctionHelp.f_get_postbody(new string[] { "ids", "start_time","end_time","type" }, new string[] { this.MId,this.startTime,"",this.MsgOneType });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, body, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        ChatMessage tmpMessage=JsonConvert.DeserializeObject<ChatMessage>(JsonConvert.SerializeObject(result.data));
                        this.startTime = tmpMessage.time;
                        if (this.startend == 0)
                        {
                            // The offset is the server time minus the local time at the request. A
                            // server time of 10:00:05 against a local 10:00:00 gives 5000.
                            this.startend=(DateTime.Parse(this.startTime)-now).TotalMilliseconds;
                        }
                        Messages[] tmpMessages1 = tmpMessage.msgList;
                        foreach (Messages tmp1 in tmpMessages1)
                        {
                            // Status "2" marks a retracted message: a copy already shown is
                            // removed, one not yet shown is skipped, and the alert is refreshed
                            // after the loop.
                            if (tmp1.status == "2")
                            {
                                if (isdel == 0)
                                    isdel = 1;
                            }
                            if (this.MessagesNew.FindFirst(item => item.id == tmp1.id) != null)
                            {
                                if (tmp1.status == "2")
                                {
                                    MessagesNew = MessagesNew.Remove<ChatInfo>(MessagesNew.FindFirst(item => item.id == tmp1.id));
                                }
                            }
                            else {
                                if (tmp1.status != "2")
                                {
                                    nums++;
                                    ChatInfo item = new ChatInfo();
                                    item.id = tmp1.id;
                                    item.content = tmp1.content;
                                    item.msg_type = tmp1.msg_type;
                                    item.headimgurl = tmp1.send_avatar;
                                    item.total = tmp1.total == null ? "0" : tmp1.total;
                                    item.ids = tmp1.ids;
                                    item.send_id = tmp1.send_id;
                                    // Messages sent by the current user are drawn on the sending
                                    // side.
                                    if (item.send_id == LoginInfo.CurrentUser.id)
                                    {
                                        item.isSend = true;
                                    }
                                    else
                                    {
                                        item.isSend = false;
                                    }
                                    item.create_time = tmp1.create_time;
                                    this.ShowTime(item);
                                    // Messages in the open conversation count as read.
                                    if (item.ids == this.MId)
                                    {
                                        item.read ="0";
                                    }
                                    else
                                    {
                                        item.read = tmp1.read == null ? "0" : tmp1.read;
                                    }
                                    this.MessagesNew = this.MessagesNew.Append<ChatInfo>(item);
                                }
                            }
                        }
                        if (this.MsgOneType == "0")
                        {
                            this.MsgOneType = "1";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取信息列表失败！" + ex.Message);
            }
            // The guard is released even after a failed request, so later calls can fetch again.
            deal = 0;
            this.first = 0;
            if (isdel == 1) {
                dealDel();
            }
            if (result.code == 0)
            {
                ErrMsgOne = result.msg;
                return "";
            }
            else
            {
                return "";
            }
        }
    }
}
