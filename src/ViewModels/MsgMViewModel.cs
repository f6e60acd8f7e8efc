/*
 * Drives a WPF chat window for one-to-one messaging: it lists recent conversations and loads the
 * chat history with one counterpart. It can also fetch user lists and send text, emoji, clipboard
 * images and files, all through HTTP posts made with the current login token. The constructor
 * starts loading the recent list and the emoji set, then either asks the server for a counterpart
 * or uses the one it is given; initVM derives ToUserId and starts the history load. Sending is
 * optimistic: a placeholder message with id "0" is appended at once, the post then gives it the
 * server id and time, and GetMessage is rerun to merge new history. GetMessage keeps startTime as
 * an incremental cursor and uses deal to keep fetches from overlapping. Window lookups all go
 * through mywin, which has to be assigned before any command runs.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// Holds the conversation state shared by every request method: MId and ToUserId pick the
    /// conversation, RecentMsgM and MessagesNew hold the two lists, and CurPageR and CurPageO are
    /// the page cursors.
    /// </summary>
    internal class MsgMViewModel : BindableBase
    {
        private string errMsgM;
        private ObservableCollection<string> faceInfor;
        private int curPageO;
        private int curPageR;
        private string msgmNum;
        private string userType;
        /// <summary>
        /// Set to 1 while OnScroll starts loading another page and back to 0 after.
        /// </summary>
        private int busy;
        private string oId;
        private string mId;
        private int downing;
        private string toUserId;
        private string fullName;
        private AuditInfo[] auditors;
        private AuditInfo[] others;
        /// <summary>
        /// Recent-conversation list. Page 1 replaces it and later pages are merged into it by
        /// RefMsgM.
        /// </summary>
        private MsgInfo[] recentMsgM;
        private int tabIndex;
        /// <summary>
        /// Chat history of the open conversation. Entries still waiting for a send response carry
        /// id "0".
        /// </summary>
        private ChatInfo[] messagesNew;
        /// <summary>
        /// Used for FindName, dispatcher calls and casts to MsgM, so it must be set before commands
        /// or sends run.
        /// </summary>
        public Window mywin;
        private ListBox myList;
        /// <summary>
        /// Reentrancy flag for GetMessage: 1 while a history request is running, so a second call
        /// returns at once.
        /// </summary>
        private int deal;
        /// <summary>
        /// Text of the message being sent. GetSendVal fills it, and SmsSend and DealSend read it.
        /// </summary>
        private string sendVal;
        public string ErrMsgM { get => errMsgM; set => SetProperty(ref errMsgM, value); }
        public ObservableCollection<string> FaceInfor { get => faceInfor; set => SetProperty(ref faceInfor, value); }
        public int CurPageO { get => curPageO; set => SetProperty(ref curPageO, value); }
        public int CurPageR { get => curPageR; set => SetProperty(ref curPageR, value); }
        public string MsgMNum { get => msgmNum; set => SetProperty(ref msgmNum, value); }
        public string UserType { get => userType; set => SetProperty(ref userType, value); }
        public int Busy { get => busy; set => SetProperty(ref busy, value); }
        /// <summary>
        /// Sent as start_time to the recent-list endpoint; the constructor sets it to an empty
        /// string.
        /// </summary>
        public string startRecent { get; set; }
        /// <summary>
        /// History cursor. GetMessage replaces it with the server time from each successful
        /// response and sends it back as start_time next time.
        /// </summary>
        public string startTime { get; set; }
        /// <summary>
        /// Milliseconds by which server time leads local time. It is computed once per conversation
        /// and added to DateTime.Now when stamping placeholders.
        /// </summary>
        public double startend { get; set; }
        /// <summary>
        /// Sent as type in the history request. InitMsgM sets it to "0" and GetMessage switches it
        /// to "1" after the first successful load.
        /// </summary>
        public string MsgMType { get; set; }
        public string OId { get => oId; set => SetProperty(ref oId, value); }
        public string MId { get => mId; set => SetProperty(ref mId, value); }
        public int Downing { get => downing; set => SetProperty(ref downing, value); }
        public string ToUserId { get => toUserId; set => SetProperty(ref toUserId, value); }
        public string FullName { get => fullName; set => SetProperty(ref fullName, value); }
        public AuditInfo[] Auditors { get => auditors; set => SetProperty(ref auditors, value); }
        public AuditInfo[] Others { get => others; set => SetProperty(ref others, value); }
        public MsgInfo[] RecentMsgM { get => recentMsgM; set => SetProperty(ref recentMsgM, value); }
        public int TabIndex { get => tabIndex; set => SetProperty(ref tabIndex, value); }
        public ChatInfo[] MessagesNew { get => messagesNew; set => SetProperty(ref messagesNew, value); }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyScroll { get; set; }
        public DelegateCommand<object> SendFile { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }
        /// <summary>
        /// Kind of message being sent, taken from the ",n" suffix parsed in GetSendVal. UpFile uses
        /// 1 for images, 2 for audio, 3 for video and 4 for other files.
        /// </summary>
        private string msg_type = "0";
        private int first = 1;
        private int PageSize = 10;
        private int PageCur = 1;


        /// <summary>
        /// Takes the conversation ids (_MId) and the counterpart's display name. An empty name
        /// makes the server choose the counterpart through GetDuty.
        /// </summary>
        public MsgMViewModel(string _MId, string _FullName)
        {
            TabIndex = 0;
            Busy = 0;
            MsgMNum = "0";
            startRecent = "";
            CurPageR = 1;
            ToUserId = "0";
            // Read from LoginInfo.CurrentUser, so a login must have completed before the view
            // model is built.
            UserType = LoginInfo.CurrentUser.user_type;
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyScroll = new DelegateCommand<object>(OnScroll);
            SendFile = new DelegateCommand<object>(UpFile);
            MyEscape = new DelegateCommand<object>(OnEscape);
            // The recent list and the emoji URLs load through InvokeAsyncMethod; the constructor
            // does not wait for them before choosing the conversation below.
            FunctionHelp.InvokeAsyncMethod<string>(GetRecent);
            FunctionHelp.InvokeAsyncMethod<string>(InitFace);
            if (string.IsNullOrEmpty(_FullName))
            {
                GetDuty();
            }
            else
            {
                this.initVM(_MId, _FullName);
            }
        }
        //初始化客服表情
        private async Task<string> InitFace()
        {
            // Builds 20 emoji URLs from the UploadUri in AutoUpdater.config. j goes up at i = 0,
            // 5, 10 and 15, so it runs from 1 to 4, and i % 5 gives the digit after it. For
            // example i = 0 gives em10.png, i = 7 gives em22.png and i = 19 gives em44.png.
            Config tmpC = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
            FaceInfor = new ObservableCollection<string>();
            int j = 0;
            for (int i = 0; i < 20; i++)
            {
                if (i % 5 == 0)
                {
                    j += 1;
                }
                FaceInfor.Add(tmpC.UploadUri + "/webadv/emotion/em" + j + (i % 5) + ".png");
            }
            return "";
        }
        /// <summary>
        /// 获取值班审核员
        /// </summary>
        public async Task<string> GetDuty()
        {
            // Posts without a body to ask for a counterpart. When one comes back with a nick name,
            // its id and the current user's id are passed to FunctionHelp.GetOId to form MId, and
            // initVM opens that conversation.
            HttpValid.Init();
            string url = "/pc/msg/getDuty";
            int timeout = 30;
            Result myRes = null;
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, null, timeout);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    var tmpUserinfo = JsonConvert.DeserializeObject<CommonMsg>(JsonConvert.SerializeObject(myRes.data));
                    if (!string.IsNullOrEmpty(tmpUserinfo.nick_name))
                    {
                        // int.Parse throws on a non-numeric id, and the catch below takes it; the
                        // method returns an empty string whether or not a counterpart was found.
                        string _MId = FunctionHelp.GetOId(int.Parse(tmpUserinfo.id), int.Parse(LoginInfo.CurrentUser.id));
                        string _FullName = tmpUserinfo.nick_name;
                        this.initVM(_MId, _FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("获取值班审核员失败！" + ex.Message);
            }
            return "";
        }
        public void initVM(string _MId, string _FullName)
        {
            MId = _MId;
            FullName = _FullName;
            // Strips the current user's id out of the comma-joined MId to leave the counterpart's
            // id. With MId "12,34" and current id "34", ",34" is removed to leave "12"; with
            // current id "12", the second Replace removes "12," to leave "34".
            ToUserId = _MId.Replace("," + LoginInfo.CurrentUser.id, "").Replace(LoginInfo.CurrentUser.id + ",", "");
            FunctionHelp.InvokeAsyncMethod<string>(InitMsgM);
        }
        public async Task<string> InitMsgM()
        {
            // Clearing the cursor, the clock offset and the list makes the following GetMessage
            // load the conversation from scratch and measure the offset again.
            startTime = "";
            startend = 0;
            MsgMType = "0";
            MessagesNew = new ChatInfo[] { };
            FunctionHelp.InvokeAsyncMethod<string>(GetMessage);
            return "";
        }
        private void OnFilter(string keywords)
        {
            // Resets to the first page and starts GetRecent without awaiting it. The loop then
            // filters the array RecentMsgM holds at that moment, dropping entries with no nick
            // name or one that does not contain keywords; empty keywords keep every named entry,
            // since IndexOf("") is 0.
            CurPageR = 1;
            GetRecent();
            foreach (MsgInfo tmpMsgM in RecentMsgM)
            {
                if (tmpMsgM.user.nick_name == null || tmpMsgM.user.nick_name.IndexOf(keywords) < 0)
                {
                    RecentMsgM = RecentMsgM.Remove(tmpMsgM);
                }
            }
        }
        /// <summary>
        /// 获取留言
        /// </summary>
        public async Task<string> GetRecent()
        {
            ErrMsgM = "";
            HttpValid.Init();
            string url = "/pc/msg/getList";
            int timeout = 30;
            // Requests page CurPageR with 20 entries, starting from startRecent.
            string postBody = FunctionHelp.f_get_postbody(new string[] { "page", "size", "start_time" },
                new string[] { this.CurPageR + "", "20", startRecent });
            Result myRes = null;
            try
            {
                // The data field is serialized and parsed again, first as a PageList and then its
                // data as MsgInfo[], to turn the loosely typed payload into typed objects.
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeout);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    string strRecentList = JsonConvert.SerializeObject(myRes.data);
                    string t1 = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(strRecentList).data);
                    var tmpMsgMI = JsonConvert.DeserializeObject<MsgInfo[]>(t1);
                    foreach (MsgInfo tmpMsg in tmpMsgMI)
                    {
                        //主页只显示非图片和文字提示
                        tmpMsg.content = tmpMsg.content.IndexOf("http") >= 0 ? "非文字资料" : tmpMsg.content;
                    }
                    // When a counterpart is open but not in the returned page, a synthetic entry
                    // (id "0", server time, default avatar) is put at the front so the open
                    // conversation always shows. When it is present, its read count is set to "0"
                    // because it is being viewed.
                    if (ToUserId != "0")
                    {
                        MsgInfo ars = tmpMsgMI.FindFirst(item => item.user.id == ToUserId);
                        if (ars == null)
                        {
                            AuditInfo tmpUser = new AuditInfo()
                            {
                                id = ToUserId,
                                nick_name = FullName,
                                headimgurl = "../Images/Users/photo.png"
                            };
                            MsgInfo tmpMsg = new MsgInfo()
                            {
                                id = "0",
                                create_time = myRes.time,
                                content = "",
                                read = "0",
                                user = tmpUser
                            };
                            tmpMsgMI = new MsgInfo[] { tmpMsg }.Append(tmpMsgMI);
                        } else
                        {
                            ars.read = "0";
                        }
                    }
                    // The first page replaces the list; later pages are merged so existing rows
                    // are updated rather than duplicated.
                    if (CurPageR == 1)
                    {
                        RecentMsgM = tmpMsgMI;
                    }
                    else
                    {
                        RefMsgM(tmpMsgMI);
                    }
                    ComputeMsgMNum();
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("获取人员列表失败！" + ex.Message);
            }
            // Returns "203" for server code 203 and the cleared ErrMsgM for any other non-zero
            // code. On code 0 the server message is stored in ErrMsgM and returned.
            if (myRes.code != 0)
            {
                return myRes.code == 203 ? "203" : ErrMsgM;
            }
            ErrMsgM = myRes.msg;
            return ErrMsgM;
        }
        public void ComputeMsgMNum()
        {
            // Adds up the read fields as unread counts, skipping "0" and empty values. For example
            // reads "0", "3", "" and "2" give MsgMNum "5"; a non-numeric value makes int.Parse
            // throw.
            int i = 0;
            for (int j = 0; j < RecentMsgM.Length; j++)
            {
                if (RecentMsgM[j].read == "0")
                {
                    continue;
                }
                if (!String.IsNullOrEmpty(RecentMsgM[j].read))
                {
                    i += int.Parse(RecentMsgM[j].read);
                }
            }
            MsgMNum = i.ToString();
        }
        private void RefMsgM(MsgInfo[] tmpMsgMI)
        {
            // Merges a later page into RecentMsgM by id. Known entries are updated in place,
            // unknown ones are collected, and the result is re-sorted.
            MsgInfo[] tmpMsgMI2 = new MsgInfo[] { };
            for (int i = 0; i < tmpMsgMI.Length; i++)
            {
                MsgInfo ref_msg = RecentMsgM.FindFirst(item => item.id == tmpMsgMI[i].id);
                if (ref_msg == null)
                {
                    tmpMsgMI2 = tmpMsgMI2.Append<MsgInfo>(tmpMsgMI[i]);
                    continue;
                }
                ref_msg.create_time = tmpMsgMI[i].create_time;
                ref_msg.create_time_dis = tmpMsgMI[i].create_time_dis;
                ref_msg.content = tmpMsgMI[i].content;
                // An entry whose ids equal the open conversation's MId is forced to read "0",
                // since its messages are on screen.
                if (ref_msg.ids == MId)
                {
                    ref_msg.read = "0";
                    tmpMsgMI[i].read = "0";
                }
                else
                {
                    ref_msg.read = tmpMsgMI[i].read;
                }
            }
            if (tmpMsgMI2.Length > 0)
            {
                // The sort key is "1" for entries with unread messages and "0" otherwise, so
                // descending order puts unread conversations first. Within each group the newest
                // create_time comes first, compared as strings.
                RecentMsgM = tmpMsgMI2.Append<MsgInfo>(RecentMsgM).OrderByDescending(a => a.read == "0" ? "0" : "1")
                    .ThenByDescending(d => d.create_time).ToArray();
                return;
            }
            RecentMsgM = RecentMsgM.OrderByDescending(o => o.read == "0" ? "0" : "1").
                ThenByDescending(p => p.create_time).ToArray();
        }
        /// <summary>
        /// 获取审核员
        /// </summary>
        public async Task<string> GetAudit()
        {
            ErrMsgM = "";
            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int timeout = 30;
            // Fetches a single page of up to 200 users with fixed filter values, then removes the
            // current user from Auditors.
            string postBody = FunctionHelp.f_get_postbody(new string[] { "type", "user_type", "is_reset", "page", "size" },
                new string[] { "9", "0", "2", "1", "200" });
            Result myRes = null;
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeout);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    string strAuditors = JsonConvert.SerializeObject(myRes.data);
                    strAuditors = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(strAuditors).data);
                    Auditors = JsonConvert.DeserializeObject<AuditInfo[]>(strAuditors);
                    var tmpAudi = Auditors.FindFirst(item => item.id == LoginInfo.CurrentUser.id);
                    if (tmpAudi != null)
                    {
                        Auditors = Auditors.Remove(tmpAudi);
                    }
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("获取审核员列表失败！" + ex.Message);
            }
            if (myRes.code != 0)
            {
                return myRes.code == 203 ? "203" : ErrMsgM;
            }
            ErrMsgM = myRes.msg;
            return ErrMsgM;
        }
        public async Task<string> GetOthers(string utype, string key_type, string keywords)
        {
            ErrMsgM = "";
            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int timeout = 30;
            // Requests page CurPageO with 20 entries using the caller's filters, and appends the
            // results to Others. The btnSearch branch of OnCmd empties Others before a new search.
            string postBody = FunctionHelp.f_get_postbody(new string[] { "type", "user_type", "is_reset", "page", "size", "key_type", "keywords" },
                new string[] { utype, "0", "2", CurPageO.ToString(), "20", key_type, keywords });
            Result myRes = null;
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeout);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    string strRecentList = JsonConvert.SerializeObject(myRes.data);
                    string t1 = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(strRecentList).data);
                    var tmpMsgMI = JsonConvert.DeserializeObject<AuditInfo[]>(t1);
                    Others = Others.Append<AuditInfo>(tmpMsgMI);
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("获取人员列表失败！" + ex.Message);
            }
            if (myRes.code != 0)
            {
                return myRes.code == 203 ? "203" : ErrMsgM;
            }
            ErrMsgM = myRes.msg;
            return ErrMsgM;
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="cmdParams"></param>
        public void UpFile(object cmdParams)
        {
            // cmdParams must be an ExCommandParameter. An empty Parameter opens a file dialog;
            // otherwise the Parameter has to be a System.Drawing.Bitmap, such as a pasted
            // clipboard image.
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            string path = string.Empty;
            string fileEx = "";
            string fileName = "";
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            if (exc.Parameter.ToString() == "")
            {
                if (openFileDialog.ShowDialog() != true)
                {
                    return;
                }
                path = openFileDialog.FileName;
                fileEx = System.IO.Path.GetExtension(path).ToLower(); //获取文件的扩展名 
                // Commas are stripped from the name because the file path is later sent as
                // "path,type" and GetSendVal splits that value on commas.
                fileName = openFileDialog.SafeFileName.Replace(",", "");
            }
            else
            {
                // The bitmap is written to clip.png in the application folder, overwriting any
                // earlier one, and uploaded under a 32-character GUID name.
                path = AppDomain.CurrentDomain.BaseDirectory + "clip.png";
                System.Drawing.Bitmap bitmap = (System.Drawing.Bitmap)exc.Parameter;
                bitmap.Save(path);
                fileEx = ".png";
                fileName = Guid.NewGuid().ToString().Replace("-", "") + fileEx;
            }
            // The upload runs through the window's dispatcher, so it happens on the UI thread once
            // the current work there is done.
            mywin.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                string url = "/api/common/upload";
                int timeout = 30;
                // Files go into a server folder named after today's date.
                string serverPath = "MsgM/" + System.DateTime.Now.ToString("yyyy-MM-dd");
                string tempParam = "?serverPath=" + serverPath + "&name=" + fileName;
                try
                {
                    // An empty result means nothing is sent. Otherwise the response is parsed as a
                    // Result whose data holds a File with the stored filepath.
                    string result = FunctionHelp.UpFile(url + tempParam, path, "filename", timeout, exc.Sender);
                    if (result != "")
                    {
                        File resFile = JsonConvert.DeserializeObject<File>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<Result>(result).data));
                        // The lower-cased extension chooses the type suffix; for example
                        // "song.MP3" gives ".mp3" and is sent as "filepath,2". Unlisted extensions
                        // get 4.
                        if (fileEx == ".bmp" || fileEx == ".jpg" || fileEx == ".png" || fileEx == ".jpeg" || fileEx == ".gif")
                        {
                            OnSend(exc.Sender, resFile.filepath + ",1");
                        }
                        else if (fileEx == ".mp3" || fileEx == ".wav" || fileEx == ".wma")
                        {
                            OnSend(exc.Sender, resFile.filepath + ",2");
                        }
                        else if (fileEx == ".avi" || fileEx == ".mp4" || fileEx == ".flv" || fileEx == ".wmv")
                        {
                            OnSend(exc.Sender, resFile.filepath + ",3");
                        }
                        else
                        {
                            OnSend(exc.Sender, resFile.filepath + ",4");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Result result = Result.Error("上传失败！" + ex.Message);
                }
            }));
        }
        public void CheckLoaded()
        {

            // Finds the list of the current tab by name, such as "List0" for TabIndex 0.
            object mylst = mywin.FindName("List" + TabIndex);
            if (mylst != null)
            {
                ScrollViewer scrollViewer = FunctionHelp.FindChildOfType<ScrollViewer>(mylst as DependencyObject);
                // The ScrollViewer's Tag marks that the handler is already attached, so repeated
                // calls do not add it twice.
                if (scrollViewer != null && scrollViewer.Tag == null)
                {
                    scrollViewer.Tag = "1";
                    scrollViewer.ScrollChanged += (object sender2, ScrollChangedEventArgs e2) =>
                    {
                        // Fires whenever the view is at the bottom. That includes every scroll
                        // change when the content fits without scrolling, since both offset and
                        // ScrollableHeight are then 0.
                        if (scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight)
                        {
                            // The command to run is found through the DependencyProperty stored in
                            // the ListBox's Tag. Running it with null is the load-more signal that
                            // OnScroll expects.
                            ICommand tmpCMD = FunctionHelp.GetAtEndCommand((mylst as DependencyObject), ((mylst as ListBox).Tag as DependencyProperty));
                            if (tmpCMD != null)
                            {
                                tmpCMD.Execute(null);
                            }
                        }
                    };
                }
            }
        }
        private void OnScroll(object cmdParams)
        {
            //获取更多纪录
            if (cmdParams == null)
            {
                // Only a null parameter, as sent by the scroll-end handler, loads more. The paging
                // work runs on a background task.
                Busy = 1;
                Task.Run(async () =>
                {
                    if (TabIndex == 0)
                    {
                        CurPageR++;
                        // Tab 0 advances the recent-list page and merges it in through GetRecent.
                        GetRecent();
                    }
                    else
                    {
                        // Other tabs advance CurPageO and re-run the filter with the search box
                        // text; OnFilter itself sets CurPageR back to 1.
                        CurPageO++;
                        TextBox txtS = ControlsSearchHelper.GetChildObject<TextBox>(mywin, "txtSearch");
                        OnFilter(txtS.Text.Trim());
                    }
                    Busy = 0;
                });
            }
        }
        private void OnCmd(object cmdParams)
        {
            // A null parameter means a plain send of the text box contents.
            ExCommandParameter exc = (ExCommandParameter)cmdParams;

            if (exc == null)
            {
                OnSend(null, null);
                return;
            }
            string senderName = string.Empty;
            // The sender's Name is read by reflection, so any control type with a Name property
            // can route here. A sender without one leaves the name empty and falls through to the
            // default branch.
            foreach (PropertyInfo prop in exc.Sender.GetType().GetProperties())
            {
                if (prop.Name == "Name")
                {                    
                    senderName = prop.GetValue(exc.Sender).ToString();
                    break;
                }
            }
            switch (senderName)
            {
                case "btnSend":
                    OnSend(exc.Sender, exc.Parameter);
                    break;
                // All five delete buttons share one path: confirm, then retract the message whose
                // id is in Parameter.
                case "btnDel0":
                case "btnDel1":
                case "btnDel2":
                case "btnDel3":
                case "btnDel4":
                    if (FunctionHelp.showConfirm("确定要撤回该消息吗?", exc.Sender) == true)
                    {
                        RetractMsgM(exc.Sender, exc.Parameter);
                    }
                    break;
                case "btnPlay":
                    // Audio plays through the MsgM window's dispatcher, so nothing plays if mywin
                    // is another window type.
                    if (mywin is MsgM)
                    { 
                        (this.mywin as MsgM).Dispatcher.BeginInvoke(new Action(() =>
                        {
                            FunctionHelp.PlayAudio(exc.Parameter.ToString());
                        }));
                    }
                    break;
                case "btnSearch":
                    // Clears the user list and resets the page of the active tab before filtering
                    // with the given keywords.
                    Others = new AuditInfo[] { };
                    if (TabIndex == 0){
                        CurPageR = 1;
                    }
                    else
                    {
                        CurPageO = 1;
                    }
                    OnFilter(exc.Parameter.ToString());
                    break;
                default:
                    // Any other sender is treated as a download, with Parameter holding the file
                    // path.
                    OnDown(exc.Sender, exc.Parameter);
                    break;
            }
        }
        //撤回消息
        public void RetractMsgM(DependencyObject sender, object myParams)
        {
            // Posts the message id to retract. On failure ErrMsgM gets the server message; on
            // success the message with that id leaves MessagesNew and the window alert is
            // refreshed.
            HttpValid.Init();
            string url = "/pc/Msg/retractMsgM";
            int timeout = 30;
            string[] bodyn = { "id" };
            string[] bodyv = { myParams.ToString() };
            string postBody = FunctionHelp.f_get_postbody(bodyn, bodyv);
            try
            {
                Result myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeout);
                if (!FunctionHelp.CheckOnLine(myRes.code))
                {
                    this.ErrMsgM = "标记失败!" + myRes.msg;
                    return;
                }
                MessagesNew = MessagesNew.Remove(MessagesNew.FindFirst(item => item.id == bodyv[0]));
                dealDel();
            }
            catch (Exception ex)
            {
                this.ErrMsgM = "标记失败!" + ex.Message;
            }
        }
        private void dealDel()
        {
            // Passes the content and display time of the last remaining message to the MsgM
            // window's alert. Nothing happens when the list is empty.
            if (MessagesNew.Length > 0)
            {
                var tmpItem = MessagesNew[MessagesNew.Length - 1];
                (mywin as MsgM).RefAlertMsgM(tmpItem.content, tmpItem.create_time_dis);
            }
        }
        /// <summary>
        /// 下载文件
        /// </summary>
        public void OnDown(DependencyObject sender, object myParams)
        {
            // The local file name is the part after the last "/", for example "files/abc.png"
            // gives "abc.png". A path with no "/" keeps the whole string, since LastIndexOf gives
            // -1 and adding 1 gives 0.
            string filepath = myParams.ToString();
            string fileName = filepath.Substring(filepath.LastIndexOf("/") + 1);
            try
            {
                // DownGet returns the target path; an empty result skips the download.
                string filepathnew = FunctionHelp.DownGet(fileName);
                if (filepathnew != "")
                {
                    FunctionHelp.DownFile(filepath, filepathnew, sender, null);
                }
            }
            catch (Exception ex)
            {
                this.ErrMsgM = "下载失败!" + ex.Message;
            }

        }
        /// <summary>
        /// With first true the text box is read; if it is empty a fixed reminder text is sent
        /// instead. With first false the text box is not read and sendVal from the earlier call is
        /// reused.
        /// </summary>
        public async Task<string> SmsSend(bool first = true)
        {
            if (first && !this.GetSendVal(null))
            {
                this.sendVal = "请您尽快上线处理！";
            }
            // The placeholder is stamped with local time plus startend, so it lines up with server
            // times. If the server runs 2000 ms ahead, the stamp is 2 seconds later than the local
            // clock.
            ChatInfo tmpChatM = new ChatInfo()
            {
                id = "0",
                isSend = true,
                content = this.sendVal,
                read = "0",
                create_time = DateTime.Now.AddMilliseconds(startend).ToString("yyyy-MM-dd HH:mm:ss"),
                msg_type = msg_type,
                headimgurl = LoginInfo.CurrentUser.headimgurl
            };
            // Characters 11 to 18 of "yyyy-MM-dd HH:mm:ss" are the "HH:mm:ss" part.
            tmpChatM.create_time_dis = tmpChatM.create_time.Substring(11, 8);
            MessagesNew = MessagesNew.Append<ChatInfo>(tmpChatM);
            HttpValid.Init();
            string url = "/pc/msg/sendMsg";
            int timeout = 30;
            string[] bodyn = { "id", "msg_type", "content", "type" };
            // Line breaks are escaped as literal \r and \n before being put in the post body. This
            // request always sends msg_type "0" and adds type "1".
            string[] bodyv = { this.ToUserId, "0", this.sendVal.Replace("\r", "\\r").Replace("\n", "\\n"), "1" };
            string postBody = FunctionHelp.f_get_postbody(bodyn, bodyv);
            Result myRes = null;
            try
            {
                // The first placeholder (id "0") is picked before the post; on success it takes
                // the server id and time and moves to the end of the list.
                ChatInfo tmpChatM2 = MessagesNew.FindFirst(item => item.id == "0");
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeout);
                if (myRes != null)
                {
                    if (FunctionHelp.CheckOnLine(myRes.code))
                    {
                        tmpChatM = JsonConvert.DeserializeObject<ChatInfo>(JsonConvert.SerializeObject(myRes.data));
                        if (tmpChatM2 != null)
                        {
                            MessagesNew = MessagesNew.Remove<ChatInfo>(tmpChatM2);
                            tmpChatM2.id = tmpChatM.id;
                            tmpChatM2.create_time = tmpChatM.create_time;
                            // ShowTime rebuilds the display label from the server time, and the
                            // same label is used for the window alert.
                            ShowTime(tmpChatM2);
                            tmpChatM.create_time_dis = tmpChatM2.create_time_dis;
                            MessagesNew = MessagesNew.Append<ChatInfo>(tmpChatM2);
                        }
                        else
                        {
                            tmpChatM.create_time_dis = DateTime.Now.ToString("HH:mm:ss");
                        }
                        // Reloading history brings in any replies. The placeholder now carries the
                        // server id, so the reload does not add it again.
                        FunctionHelp.InvokeAsyncMethod<string>(GetMessage);
                        (mywin as MsgM).RefAlertMsgM(this.sendVal, tmpChatM.create_time_dis);
                    }
                }
                else
                {
                    myRes = Result.Error("发送失败！" + myRes.msg);
                }
                if (tmpChatM2 != null && myRes.code == 0)
                {
                    MessagesNew = MessagesNew.Remove(tmpChatM2);
                    if (first) return await SmsSend(false);
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("发送失败！" + ex.Message);
            }
            if (myRes.code != 0)
            {
                return "";
            }
            this.ErrMsgM = myRes.msg;
            return "";
        }
        public void FaceSend(object cmdParams)   
        {
            // Sends the clicked emoji URL as an image (suffix ",1") and then closes the PopFace
            // popup.
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            this.OnSend(exc.Sender, exc.Parameter.ToString() + ",1");
            Popup pp = FunctionHelp.GetControlObject<Popup>(this.mywin, "PopFace");
            pp.IsOpen = false;
        }
        private async Task<String> DealSend()
        {
            // msg_type is reset to "0" unless FunctionHelp.Contain accepts it against the list
            // "0,1,2,3,4,5".
            if(!FunctionHelp.Contain(msg_type, "0,1,2,3,4,5", ","))
            {
                msg_type = "0";
            }
            HttpValid.Init();
            string url = "/pc/msg/sendMsg";
            int timeout = 30;
            string[] bodyn = { "id", "msg_type", "content" };
            // Works like SmsSend but posts the parsed msg_type and no type field.
            string[] bodyv = { this.ToUserId, msg_type, this.sendVal.Replace("\r", "\\r").Replace("\n", "\\n") };
            string postBody = FunctionHelp.f_get_postbody(bodyn, bodyv);
            Result myRes = null;
            try
            {
                ChatInfo tmpChatM2 = MessagesNew.FindFirst(item => item.id == "0");
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeout);
                if (myRes != null)
                {
                    if (FunctionHelp.CheckOnLine(myRes.code))
                    {
                        // On success the placeholder takes the server id and time, is re-labelled
                        // by ShowTime and is moved to the end of MessagesNew.
                        ChatInfo tmpChatM = JsonConvert.DeserializeObject<ChatInfo>(JsonConvert.SerializeObject(myRes.data));
                        if (tmpChatM2 != null)
                        {
                            MessagesNew = MessagesNew.Remove<ChatInfo>(tmpChatM2);
                            tmpChatM2.id = tmpChatM.id;
                            tmpChatM2.create_time = tmpChatM.create_time;
                            ShowTime(tmpChatM2);
                            tmpChatM.create_time_dis = tmpChatM2.create_time_dis;
                            MessagesNew = MessagesNew.Append<ChatInfo>(tmpChatM2);
                        }
                        else
                        {
                            tmpChatM.create_time_dis = DateTime.Now.ToString("HH:mm:ss");
                        }
                        FunctionHelp.InvokeAsyncMethod<string>(GetMessage);
                        (mywin as MsgM).RefAlertMsgM(this.sendVal, tmpChatM.create_time_dis);
                    }
                }
                else
                {
                    myRes = Result.Error("发送失败！" + myRes.msg);
                }
                if (tmpChatM2 != null && myRes.code == 0)
                {
                    MessagesNew = MessagesNew.Remove(tmpChatM2);
                    DealSend();
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("发送失败！" + ex.Message);
            }
            if (myRes.code != 0)
            {
                return "";
            }
            this.ErrMsgM = myRes.msg;
            return "";
        }
        private  void OnSend(DependencyObject sender, object myParams)
        {
            // The send state is reset first so that values from the last send do not carry over.
            // An empty message is dropped before anything is shown.
            ErrMsgM = "";            
            sendVal = "";
            msg_type = "0";
            if (!this.GetSendVal(myParams))
            {
                return;
            }

            ChatInfo tmpChatM = new ChatInfo()
            {
                id = "0",
                isSend = true,
                content = this.sendVal,
                read = "0",
                create_time = DateTime.Now.AddMilliseconds(startend).ToString("yyyy-MM-dd HH:mm:ss"),
                msg_type = msg_type,
                headimgurl = LoginInfo.CurrentUser.headimgurl
            };
            // The placeholder appears right away with its "HH:mm:ss" label; DealSend then posts it
            // in the background.
            tmpChatM.create_time_dis = tmpChatM.create_time.Substring(11, 8);
            
            MessagesNew = MessagesNew.Append<ChatInfo>(tmpChatM);
            FunctionHelp.InvokeAsyncMethod<string>(DealSend);
        }
        private bool GetSendVal(object myParams)
        {
            RichTextBox txtB = null;
            // With no parameter the text comes from the rich text box "txtVal", which is then
            // cleared. A parameter is read as "value,type" instead.
            txtB = FunctionHelp.GetControlObject<RichTextBox>(this.mywin, "txtVal");
            if (myParams == null || myParams.ToString() == "")
            {
                this.sendVal = GetRich(txtB);
                SetRich(txtB, "");
            }
            else
            {
                sendVal = myParams.ToString();
                // Part 1 of the split becomes msg_type and part 0 the content, so "files/a.png,1"
                // sends "files/a.png" as type "1".
                msg_type = FunctionHelp.f_split(sendVal, ",")[1].ToString(); 
                sendVal = FunctionHelp.f_split(sendVal, ",")[0].ToString();
            }

            if (this.sendVal == "")
            {
                return false;
            }
            return true;
        }
        public string GetRich(RichTextBox TextBox)
        {
            // TextRange.Text ends each paragraph with "\r\n", so the trailing pair is trimmed.
            // Typing "hi" gives "hi\r\n" and returns "hi".
            TextRange txt = new TextRange(TextBox.Document.ContentStart, TextBox.Document.ContentEnd); ;
            string val = txt.Text;
            if (val != "" && val.Substring(val.Length - 2, 2) == "\r\n")
            {
                val = val.Substring(0, val.Length - 2);
            }
            return val;
        }
        public void SetRich(RichTextBox richtxtbox, string txt)
        {

            // Returns early when the box already holds the text. Otherwise the blocks are cleared,
            // and a paragraph is added only for non-empty text, so "" leaves an empty document.
            if (GetRich(richtxtbox) == txt)
                return;
            Run txtNet = new Run(txt);
            Paragraph paragraph = new Paragraph();
            paragraph.Inlines.Add(txtNet);
            richtxtbox.Document.Blocks.Clear();
            if (txt != "")
            {
                richtxtbox.Document.Blocks.Add(paragraph);
            }
        }
        private void OnEscape(object cmdParams)
        {
            (mywin as MsgM).Close();
        }
        private void ShowTime(ChatInfo tmpMsgM)
        {
            try
            {
                // Builds create_time_dis from a "yyyy-MM-dd HH:mm:ss" create_time. Today gives
                // only "HH:mm:ss" and yesterday gives "昨天" before the time. Older dates give
                // characters 5 to 10, "MM-dd " with its trailing space, followed by the time.
                string strTime = tmpMsgM.create_time.Substring(0, 10);
                // Today and yesterday are judged by the local clock, without the startend offset.
                if (strTime == DateTime.Now.ToString("yyyy-MM-dd"))
                {
                    tmpMsgM.create_time_dis = "";
                }
                else
                {
                    strTime = tmpMsgM.create_time.Substring(0, 10);
                    if (strTime == DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"))
                    {
                        tmpMsgM.create_time_dis = "昨天";
                    }
                    else
                    {
                        tmpMsgM.create_time_dis = tmpMsgM.create_time.Substring(5, 6);
                    }
                    tmpMsgM.create_time = tmpMsgM.create_time;
                }
                tmpMsgM.create_time_dis = tmpMsgM.create_time_dis + tmpMsgM.create_time.Substring(11, 8);
            }
            catch
            {
                // If the string is too short for these substrings, the label falls back to
                // appending only "HH:mm".
                tmpMsgM.create_time_dis = tmpMsgM.create_time_dis + tmpMsgM.create_time.Substring(11, 5);
            }

        }
        /// <summary>
        /// 获取聊天记录
        /// </summary>
        public async Task<string> GetMessage()
        {
            // Only one history request runs at a time. A call made while deal is 1 returns an
            // empty string without fetching.
            if (deal == 1)
            {
                return "";
            }
            deal = 1;
            ErrMsgM = "";
            int i = 0;
            int k = 0;
            DateTime dt = DateTime.Now;
            HttpValid.Init();
            string url = "/pc/Msg/getHistoryList";
            int timeout = 30;
            string[] bodyn = { "ids", "start_time", "end_time", "type" };
            // Asks for the history of MId after the startTime cursor; the cursor is empty on the
            // first load.
            string[] bodyv = { MId, startTime, "", MsgMType };
            string postBody = FunctionHelp.f_get_postbody(bodyn, bodyv);            
            Result myRes = null;
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeout);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    ChatMessage tmpChatMI2 = JsonConvert.DeserializeObject<ChatMessage>(JsonConvert.SerializeObject(myRes.data));
                    // The server time becomes the cursor for the next incremental fetch.
                    startTime = tmpChatMI2.time;
                    if (startend == 0)
                    {
                        // Measured once per conversation: server time minus the local time taken
                        // before the request. A server time 2 seconds ahead gives 2000.
                        startend = (DateTime.Parse(startTime) - dt).TotalMilliseconds;
                    }
                    foreach (Messages tmp in tmpChatMI2.msgList)
                    {
                        ChatInfo tmpChatM = null;
                        // k records that the response held at least one status "2" message, which
                        // sends the alert through dealDel after the loop.
                        if (tmp.status == "2" && k == 0)
                        {
                            k = 1;
                        }
                        
                        // Messages already listed are matched by id and skipped. A listed message
                        // that now has status "2" is removed instead.
                        if (MessagesNew.FindFirst(item => item.id == tmp.id) != null)
                        {
                            if (tmp.status == "2")
                            {
                                tmpChatM = MessagesNew.FindFirst(item => item.id == tmp.id);
                                if (tmpChatM != null)
                                {
                                    MessagesNew = MessagesNew.Remove(tmpChatM);
                                }
                            }
                            continue;
                        }
                        // A status "2" message that is not in the list is not added.
                        if (tmp.status == "2")
                        {
                            continue;
                        }
                        i++;                        
                        tmpChatM = new ChatInfo
                        {
                            id = tmp.id,
                            content = tmp.content,
                            msg_type = tmp.msg_type,
                            headimgurl = tmp.send_avatar,
                            total = tmp.total == null ? "0" : tmp.total,
                            ids = tmp.ids,
                            send_id = tmp.send_id
                        };
                        // A message from the current user's id is shown as sent by them.
                        if (tmpChatM.send_id == LoginInfo.CurrentUser.id)
                        {
                            tmpChatM.isSend = true;
                        }
                        else
                        {
                            tmpChatM.isSend = false;
                        }
                        tmpChatM.create_time = tmp.create_time;
                        ShowTime(tmpChatM);
                        // Messages of the open conversation count as read; others take the server
                        // read value, with "0" when it is null.
                        if (tmpChatM.ids == MId)
                        {
                            tmpChatM.read = "0";
                        } else
                        {
                            tmpChatM.read = tmp.read == null ? "0" : tmp.read;
                        }
                        MessagesNew = MessagesNew.Append<ChatInfo>(tmpChatM);
                    }
                    // After the first successful load, later requests are sent with type "1".
                    if (this.MsgMType == "0")
                    {
                        this.MsgMType = "1";
                    }
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("获取信息列表失败！" + ex.Message);
            }
            // deal is cleared after the catch, so a failed request does not block later fetches.
            deal = 0;
            first = 0;
            if(k==1)
            {
                dealDel();
            }
            if (myRes.code != 0)
            {
                return "";
            }
            this.ErrMsgM = myRes.msg;
            return "";
        }
    }
}
