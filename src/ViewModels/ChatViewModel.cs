/*
 * Runs one chat conversation, identified by OId, for either the full Chat window or the compact
 * ChatMini window, and IsMini decides which of the two myWindow is cast to. The constructor reads
 * the signed-in user and starts background loads of the history, the quick replies, the related
 * contacts, the emoticon URLs and any existing remote consultation room. Messages are held in the
 * MessagesNew array, which is replaced rather than edited so that bindings refresh. A send first
 * appends a local placeholder, then DealSend posts it and puts the server id in its place.
 * GetMessage pulls newer history from a start-time cursor and uses a busy flag so that a pull
 * waits for, or skips, one that is already running.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using ImTools;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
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
using System.Windows.Threading;
using System.Xml.Linq;
using System.Drawing;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// Bindable state for the chat view. Each public property with a backing field raises change
    /// notification through Prism's SetProperty, while startTime, startend, chatType and desInfo
    /// are plain auto-properties that raise none.
    /// </summary>
    internal class ChatViewModel : BindableBase
    {
        /// <summary>
        /// Emoticon image URLs, filled by InitFace.
        /// </summary>
        private ObservableCollection<string> faceInfor;
        private string orderId;
        private string myHeight;
        private string consultToken;
        private string consultTitle;
        private string atId;
        private string atType;
        private string detailType;
        private string isReturn;
        private string markFlag;
        private string errMsg;
        private string oId;
        private string project;
        private int downing;
        /// <summary>
        /// 0 selects Chat and 1 selects ChatMini. Some methods test for 0 and others test for 1, so
        /// only these two values give matching casts everywhere.
        /// </summary>
        private int isMini;
        private int pageH;
        private string fullName;
        private string company;
        private string patientName;
        private string doctor;
        private ChatInfo[] messagesNew;
        private string userType;
        private string userId;
        private string userName;
        private CommonMsg[] comMsg;
        private DesInfo[] lxrInfor;
        /// <summary>
        /// The hosting window. It is read but never assigned here, so it must be set to a Chat or
        /// ChatMini that matches IsMini before commands or later responses reach the casts below.
        /// </summary>
        public Window myWindow;
        private ListBox myList;
        /// <summary>
        /// Busy flag for GetMessage: 1 while a history request is in progress, 0 otherwise.
        /// </summary>
        private int deal;
        /// <summary>
        /// Text of the message being sent. OnSend sets it and DealSend reads it later, both for the
        /// request body and for the alert preview.
        /// </summary>
        private string sendVal;
        /// <summary>
        /// GUID given to the newest local placeholder; DealSend uses it to find that placeholder
        /// again.
        /// </summary>
        private string sendIds;

        public DesInfo[] desInfo { get; set; }


        public ObservableCollection<string> FaceInfor
        {
            get { return faceInfor; }
            set
            {
                this.SetProperty(ref faceInfor, value);
            }
        }

        public string OrderId
        {
            get { return orderId; }
            set
            {
                this.SetProperty(ref orderId, value);
            }
        }

        /// <summary>
        /// Window height as text: 980 for user type 9 and 680 for every other type.
        /// </summary>
        public string MyHeight
        {
            get { return myHeight; }
            set
            {
                this.SetProperty(ref myHeight, value);
            }
        }

        /// <summary>
        /// Empty until CheckConsult finds a remote consultation room token or CreateConsult creates
        /// one.
        /// </summary>
        public string ConsultToken
        {
            get { return consultToken; }
            set
            {
                this.SetProperty(ref consultToken, value);
            }
        }

        public string ConsultTitle
        {
            get { return consultTitle; }
            set
            {
                this.SetProperty(ref consultTitle, value);
            }
        }

        /// <summary>
        /// Mention target, sent as uid with each message. It is "0", with an empty AtType, when
        /// there is none, and it is reset to that after a successful send.
        /// </summary>
        public string AtId
        {
            get { return atId; }
            set
            {
                this.SetProperty(ref atId, value);
            }
        }

        public string AtType
        {
            get { return atType; }
            set
            {
                this.SetProperty(ref atType, value);
            }
        }

        public string DetailType
        {
            get { return detailType; }
            set
            {
                this.SetProperty(ref detailType, value);
            }
        }

        public string IsReturn
        {
            get { return isReturn; }
            set
            {
                this.SetProperty(ref isReturn, value);
            }
        }

        /// <summary>
        /// Loaded from the server's mark field on the first pull and toggled between "0" and "1" by
        /// Mark.
        /// </summary>
        public string MarkFlag
        {
            get { return markFlag; }
            set
            {
                this.SetProperty(ref markFlag, value);
            }
        }

        /// <summary>
        /// Error text for the view. Most server calls clear it first and fill it with the server
        /// message or the exception text when the call fails.
        /// </summary>
        public string ErrMsg
        {
            get { return errMsg; }
            set
            {
                this.SetProperty(ref errMsg, value);
            }
        }
        /// <summary>
        /// Cursor sent as start_time on each history request. It is empty on the first call and is
        /// reset from the server's reported time after each successful pull.
        /// </summary>
        public string startTime { get; set; }
        /// <summary>
        /// Millisecond offset between the server time and the local clock, captured once on the
        /// first successful pull; local placeholders are stamped with DateTime.Now plus this
        /// offset. Example: a startTime of 10:00:03 against a local begin time of 10:00:00 gives
        /// 3000.
        /// </summary>
        public double startend { get; set; }
        /// <summary>
        /// Sent as type on history requests: "0" for the first pull, switched to "1" after a pull
        /// succeeds.
        /// </summary>
        public string chatType { get; set; }
        public string OId
        {
            get { return oId; }
            set
            {
                this.SetProperty(ref oId, value);
            }
        }

        public string Project
        {
            get { return project; }
            set
            {
                this.SetProperty(ref project, value);
            }
        }

        public int Downing
        {
            get { return downing; }
            set
            {
                this.SetProperty(ref downing, value);
            }
        }

        public int IsMini
        {
            get { return isMini; }
            set
            {
                this.SetProperty(ref isMini, value);
            }
        }

        public int PageH
        {
            get { return pageH; }
            set
            {
                this.SetProperty(ref pageH, value);
            }
        }

        public string FullName
        {
            get { return fullName; }
            set
            {
                this.SetProperty(ref fullName, value);
            }
        }

        public string Company
        {
            get { return company; }
            set
            {
                this.SetProperty(ref company, value);
            }
        }

        public string PatientName
        {
            get { return patientName; }
            set
            {
                this.SetProperty(ref patientName, value);
            }
        }

        public string Doctor
        {
            get { return doctor; }
            set
            {
                this.SetProperty(ref doctor, value);
            }
        }

        /// <summary>
        /// Displayed messages. Changes assign a new array from Append, Remove or sorting instead of
        /// writing elements in place, so SetProperty sees a different reference and raises the
        /// change.
        /// </summary>
        public ChatInfo[] MessagesNew
        {
            get { return messagesNew; }
            set
            {
                this.SetProperty(ref messagesNew, value);
            }
        }
        /// <summary>
        /// Copied from the signed-in user. Type 1 shows senders by type_name and sees FullName
        /// without the company; type 9 gets the taller window.
        /// </summary>
        public string UserType
        {
            get { return userType; }
            set
            {
                this.SetProperty(ref userType, value);
            }
        }

        public string UserId
        {
            get { return userId; }
            set
            {
                this.SetProperty(ref userId, value);
            }
        }

        public string UserName
        {
            get { return userName; }
            set
            {
                this.SetProperty(ref userName, value);
            }
        }


        public CommonMsg[] ComMsg
        {
            get { return comMsg; }
            set
            {
                this.SetProperty(ref comMsg, value);
            }
        }
        public DesInfo[] LxrInfor
        {
            get { return lxrInfor; }
            set
            {
                this.SetProperty(ref lxrInfor, value);
            }
        }
        /// <summary>
        /// Routes most buttons through OnCmd by the sender's Name.
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> SendFile { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }
        /// <summary>
        /// Type code of the message being sent. DealSend accepts only 0 to 5 and sends anything
        /// else as 0. UpFile uses 1 for image extensions, 2 for audio, 3 for video and 4 for other
        /// files, and typed text and quick replies use 0.
        /// </summary>
        string msg_type = "0";
        /// <summary>
        /// Stays 1 until the first GetMessage finishes. While it is 1, the locally cached chat is
        /// loaded, and new messages do not refresh the window's alert preview.
        /// </summary>
        int first = 1;
        int PageSize = 10;
        int PageCur = 1;

        #region 初始化
        /// <summary>
        /// Requires LoginInfo.CurrentUser to be set, because the user's type, id and name are read
        /// from it at once. The history, emoticon and consultation loads are started through
        /// InvokeAsyncMethod, and the commands are assigned between those calls.
        /// </summary>
        public ChatViewModel(string _OId,string _IsReturn)
        {
            OId = _OId;
            IsReturn = _IsReturn;
            AtId = "0";
            AtType = "";
            ConsultToken = "";
            // Default button text; CheckConsult or CreateConsult replace it once a room token is
            // known.
            ConsultTitle = "创建远程会诊";
            UserType = LoginInfo.CurrentUser.user_type;
            UserId = LoginInfo.CurrentUser.id;
            UserName = LoginInfo.CurrentUser.nick_name;
            if (UserType == "9")
            {
                MyHeight = "980";
            }
            else
            {
                MyHeight = "680";
            }
            FunctionHelp.InvokeAsyncMethod<string>(InitMsg);
            MyCmd = new DelegateCommand<object>(OnCmd);
            SendFile = new DelegateCommand<object>(UpFile);
            MyEscape = new DelegateCommand<object>(OnEscape);
            FunctionHelp.InvokeAsyncMethod<string>(InitFace);
            FunctionHelp.InvokeAsyncMethod<string>(CheckConsult);
        }
        /// <summary>
        /// 可以用的
        /// </summary>
        /// <returns></returns>
        public async Task<string> CheckConsult()
        {
            ErrMsg = "";

            LxrInfor = null;
            HttpValid.Init();
            // The room service is reached through an absolute URL built from ServerD in
            // AutoUpdater.config in the program directory, whereas the /pc/ requests here pass
            // relative paths to HttpValid.
            string URL = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config").ServerD + "/api/post/rooms";
            int TimeOut = 30;
            string[] p = { "type", "relId" };
            string[] v = { "order", oId };
            string body = FunctionHelp.f_get_postbody(p, v);
            Result result = null;
            try
            {
                result = await HttpValid.HttpPostCAsync(URL, LoginInfo.CurrentUser.post_token, body, TimeOut);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        Room[] tmps = JsonConvert.DeserializeObject<Room[]>(JsonConvert.SerializeObject(result.data));
                        // Only a single matching room is accepted. Zero rooms, or several, leave
                        // the token empty and the title at its create text.
                        if (tmps.Length == 1)
                        {
                            ConsultToken = tmps[0].token;
                            ConsultTitle = "进入远程会诊";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("可用的远程会诊失败！" + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// 创建会诊
        /// </summary>
        /// <returns></returns>
        public async Task<string> CreateConsult()
        {
            ErrMsg = "";

            LxrInfor = null;
            HttpValid.Init();

            // The config is kept in a variable because both ServerD, for the request, and ServerE,
            // for the meeting window, are read from it.
            Config config = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
            string URL = config.ServerD + "/api/post/room/init";
            int TimeOut = 30;
            string[] p = { "title", "type", "relId", "chairId", "rand" };
            // The rand value comes from GenerateVerifiedNumber and is stored in v[4]. The same
            // v[4] is later passed to the RemoteMeet window, so the window receives exactly the
            // value that was posted.
            string[] v = { PatientName, "order", oId, LoginInfo.CurrentUser.id, FunctionHelp.GenerateVerifiedNumber() };
            string body = FunctionHelp.f_get_postbody(p, v);
            Result result = null;
            try
            {
                result = await HttpValid.HttpPostCAsync(URL, LoginInfo.CurrentUser.post_token, body, TimeOut);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        Token tmps = JsonConvert.DeserializeObject<Token>(JsonConvert.SerializeObject(result.data));
                        if (tmps != null)
                        {
                            ConsultToken = tmps.token;
                            ConsultTitle = "进入远程会诊";

                            // CloseOpen is called with RemoteMeetPg before a new RemoteMeet window
                            // is shown through showInfo2. That window gets the user id, nick name,
                            // ServerE and the returned token.
                            FunctionHelp.CloseOpen("RemoteMeetPg");
                            Token tmp = JsonConvert.DeserializeObject<Token>(JsonConvert.SerializeObject(result.data));
                            FunctionHelp.showInfo2(new RemoteMeet(LoginInfo.CurrentUser.id, LoginInfo.CurrentUser.nick_name, config.ServerE, tmp.token, v[4]), FunctionHelp.GetWindow(myWindow));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("远程会诊创建失败！" + ex.Message);
            }
            // A code of 0 is treated as failure, and its message goes both to ErrMsg and to a
            // message box.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                FunctionHelp.ShowMsgBox(result.msg, 2);
            }
            return "";
        }
        /// <summary>
        /// 初始化表情
        /// </summary>
        /// <returns></returns>
        private async Task<string> InitFace()
        {
            // The method is marked async but awaits nothing, so it runs to completion
            // synchronously when it is called.
            Config config = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
            FaceInfor = new ObservableCollection<string>();
            int inf = 0;
            // Builds 20 URLs in four groups of five: inf goes up at every multiple of 5, and the
            // digit after it is i % 5. So i = 0 gives em10, i = 4 gives em14, i = 5 gives em20 and
            // i = 19 gives em44.
            for (int i = 0; i < 20; i++)
            {
                if (i % 5 == 0)
                {
                    inf++;
                }
                FaceInfor.Add(config.UploadUri + "/webadv/emotion/em" + inf + (i % 5) + ".png");
            }
            return "";
        }
        /// <summary>
        /// 初始化消息
        /// </summary>
        /// <returns></returns>
        public async Task<string> InitMsg()
        {
            // Resets the cursor, the clock offset, the mark flag and the message list before
            // starting the loads, so GetMessage begins with chatType "0", an empty start_time and
            // no messages.
            chatType = "0";
            startTime = "";
            startend = 0;
            MarkFlag = "0";
            MessagesNew = new ChatInfo[] { };
            FunctionHelp.InvokeAsyncMethod<string>(GetMessage);
            FunctionHelp.InvokeAsyncMethod<string>(GetcommonMsg);
            FunctionHelp.InvokeAsyncMethod<string>(GetLxrInfo);
            return "";
        }
        /// <summary>
        /// 上文件
        /// </summary>
        /// <param name="cmdParams"></param>
        public void UpFile(object cmdParams)
        {
            // The parameter is an ExCommandParameter. Its Parameter is an empty string when a file
            // should be picked through a dialog, and a Bitmap otherwise.
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            string path = string.Empty;
            string fileEx = "";
            string fileName = "";
            // An empty parameter opens a file dialog, and cancelling it returns without uploading
            // anything.
            if (exc.Parameter.ToString() == "")
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                if (openFileDialog.ShowDialog() != true)
                {
                    return;
                }
                path = openFileDialog.FileName;
                fileEx = System.IO.Path.GetExtension(path).ToLower();
                // Commas are stripped from the uploaded name. The server path is later joined to
                // its type with a comma, and OnSend splits that string on commas.
                fileName = openFileDialog.SafeFileName.Replace(",", "");
            }
            else
            {
                // A bitmap is saved as clip.png in the program directory, replacing the previous
                // file, and is uploaded under a GUID name without dashes plus .png.
                path = AppDomain.CurrentDomain.BaseDirectory + "clip.png";
                ((Bitmap)exc.Parameter).Save(path);
                fileEx = ".png";
                fileName = Guid.NewGuid().ToString().Replace("-", "") + fileEx;
            }
            Window window = null;
            // IsMini picks the window type; the upload then runs through that window's Dispatcher.
            if (IsMini == 0)
            {
                window = this.myWindow as Chat;
            }
            else
            {
                window = this.myWindow as ChatMini;
            }
            // BeginInvoke queues the upload on the window's UI thread, so UpFile returns before
            // the upload runs, and the synchronous upload then occupies that thread.
            window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
              {
                  string URL = "/api/common/upload";
                  int TimeOut = 30;
                  // Uploads are grouped on the server under chat/ plus today's date in yyyy-MM-dd
                  // form; the path and the name are passed as query parameters.
                  string serverPath = "chat/" + DateTime.Now.ToString("yyyy-MM-dd");
                  string _Params = "?serverPath=" + serverPath + "&name=" + fileName;
                  string result = null;
                  try
                  {
                      // The full window uploads through FunctionHelp.UpFile and passes it the
                      // sender. The mini window calls InitUpload and then HttpValid.HttpUpload.
                      if (IsMini == 0)
                      {
                          result = FunctionHelp.UpFile(URL + _Params, path, "filename", TimeOut, exc.Sender);
                      }
                      else
                      {
                          HttpValid.InitUpload();
                          result = HttpValid.HttpUpload(URL + _Params, path, "filename", TimeOut);
                      }
                      // An empty response sends no message.
                      if (result != "")
                      {
                          Result results = JsonConvert.DeserializeObject<Result>(result);
                          Models.File tmpf = JsonConvert.DeserializeObject<Models.File>(JsonConvert.SerializeObject(results.data));
                          // The lowercased extension chooses the type suffix for OnSend: images 1,
                          // audio 2, video 3 and anything else 4. For example, a .jpeg file is
                          // sent as its server filepath followed by ",1".
                          if (fileEx == ".bmp" || fileEx == ".jpg" || fileEx == ".png" || fileEx == ".jpeg" || fileEx == ".gif")
                          {
                              OnSend(exc.Sender, tmpf.filepath + ",1");
                          }
                          else if (fileEx == ".mp3" || fileEx == ".wav" || fileEx == ".wma")
                          {
                              OnSend(exc.Sender, tmpf.filepath + ",2");
                          }
                          else if (fileEx == ".avi" || fileEx == ".mp4" || fileEx == ".flv" || fileEx == ".wmv")
                          {
                              OnSend(exc.Sender, tmpf.filepath + ",3");
                          }
                          else
                          {
                              OnSend(exc.Sender, tmpf.filepath + ",4");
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
        /// 快捷回复
        /// </summary>
        /// <param name="cmdParams"></param>
        public void CommSend(object cmdParams)
        {
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            // Quick replies go out as type 0, and the PopComm popup is then closed. Only the text
            // before the first comma is sent, because OnSend splits on commas.
            OnSend(exc.Sender, exc.Parameter.ToString() + ",0");
            FunctionHelp.GetControlObject<Popup>(myWindow, "PopComm").IsOpen = false;
        }
        /// <summary>
        /// 发表情
        /// </summary>
        /// <param name="cmdParams"></param>
        public void FaceSend(object cmdParams)
        {
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            // Emoticon URLs from FaceInfor go out as type 1, and the PopFace popup is then closed.
            OnSend(exc.Sender, exc.Parameter.ToString() + ",1");
            FunctionHelp.GetControlObject<Popup>(myWindow, "PopFace").IsOpen = false;
        }

        /// <summary>
        /// 列表关联人
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetLxrInfo()
        {
            ErrMsg = "";

            // The list is cleared first, so it stays null when the call fails.
            LxrInfor = null;
            HttpValid.Init();
            string URL = "/pc/chat/getUserList";
            int TimeOut = 30;
            string[] p = { "oid" };
            string[] v = { oId };
            string body = FunctionHelp.f_get_postbody(p, v);
            Result result = null;
            try
            {
                // Uses the synchronous HttpPost despite the async signature, so the request blocks
                // whichever thread runs this method.
                result = HttpValid.HttpPost(URL, LoginInfo.CurrentUser.post_token, body, TimeOut);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string json = JsonConvert.SerializeObject(result.data);
                        // The server data is serialized and deserialized again to turn it into a
                        // DesInfo array.
                        LxrInfor = JsonConvert.DeserializeObject<DesInfo[]>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("取聊天关系人失败！" + ex.Message);
            }
            // A code of 0 copies the server message into ErrMsg. Both paths return an empty
            // string, as all the Task<string> methods here do.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }
        /// <summary>
        /// 列表获取常用语句
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetcommonMsg()
        {
            ErrMsg = "";

            ComMsg = null;
            HttpValid.Init();
            string URL = "/pc/chat/commonMsg";
            int TimeOut = 30;
            // The request takes no parameters, so the body is built from empty arrays.
            string[] p = new string[] { };
            string[] v = new string[] { };
            string body = FunctionHelp.f_get_postbody(p, v);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(URL, LoginInfo.CurrentUser.post_token, body, TimeOut);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string json = JsonConvert.SerializeObject(result.data);
                        ComMsg = JsonConvert.DeserializeObject<CommonMsg[]>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("取常用失败！" + ex.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }
        private void OnCmd(object cmdParams)
        {
            // A null parameter is a send without button context, so OnSend reads the text box
            // instead.
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            if (exc == null)
            {
                OnSend(null, null);
                return;
            }
            string btnName = string.Empty;

            // The sender's Name is read by reflection, which lets any control with a Name property
            // route here. A sender without one gets an empty name and falls to the default
            // download branch.
            PropertyInfo[] properties = exc.Sender.GetType().GetProperties();
            foreach (PropertyInfo p in properties)
            {
                if (p.Name == "Name")
                {
                    btnName = p.GetValue(exc.Sender).ToString();
                    break;
                }
            }

            switch (btnName)
            {
                case "btnSend":
                    OnSend(exc.Sender, exc.Parameter);
                    break;
                case "btnMark":
                    Mark(exc.Sender, exc.Parameter);
                    break;
                // Five delete buttons share one action. The user must confirm before the message
                // id held in Parameter is retracted.
                case "btnDel0":
                case "btnDel1":
                case "btnDel2":
                case "btnDel3":
                case "btnDel4":
                    if (FunctionHelp.showConfirm("确定要撤回该消息吗?", exc.Sender) == true)
                    {
                        RetractMsg(exc.Sender, exc.Parameter);
                    }
                    break;
                // Audio plays only in the full Chat window, queued on its Dispatcher; in ChatMini
                // this button does nothing.
                case "btnPlay":
                    if (this.myWindow is Chat )
                    {
                        (this.myWindow as Chat).Dispatcher.BeginInvoke(new Action(() =>
                        {
                            FunctionHelp.PlayAudio(exc.Parameter.ToString());
                        }));
                    }
                    break;
                // Any other button name is treated as a download, with Parameter as the file URL.
                default:
                    OnDown(exc.Sender, exc.Parameter);
                    break;

            }

        }

        /// <summary>
        /// Asks the server to retract the message whose id is myParams. On success that message is
        /// removed and the alert preview is refreshed from the new last message; a failure code or
        /// an exception leaves the list unchanged and fills ErrMsg.
        /// </summary>
        public void RetractMsg(DependencyObject sender, object myParams)
        {
            HttpValid.Init();
            string URL = "/pc/chat/retractMsg";
            int TimeOut = 30;
            string[] p = { "id" };
            string[] v = { myParams.ToString() };
            string body = FunctionHelp.f_get_postbody(p, v);
            try
            {
                Result result = HttpValid.HttpPost(URL, LoginInfo.CurrentUser.post_token, body, TimeOut);
                if (!FunctionHelp.CheckOnLine(result.code))
                {
                    ErrMsg = "标记失败!" + result.msg;
                    return;
                }
                // FindFirst returns the first message with a matching id, and Remove builds a new
                // array without it.
                MessagesNew = MessagesNew.Remove(MessagesNew.FindFirst(item => item.id == v[0]));
                dealDel();
            }
            catch (Exception ex)
            {
                ErrMsg = "标记失败!" + ex.Message;
            }
        }

        /// <summary>
        /// Shows the last message's content and display time in the window's alert area. An empty
        /// list leaves the alert as it was. It is called after a retraction and after GetMessage
        /// drops messages with status "2".
        /// </summary>
        private void dealDel()
        {

            if (MessagesNew.Length > 0)
            {
                ChatInfo tmpChat = MessagesNew[MessagesNew.Length - 1];
                if (IsMini == 0)
                {
                    (this.myWindow as Chat).RefAlertMsg(tmpChat.content, tmpChat.create_time_dis);
                }
                else
                {
                    (this.myWindow as ChatMini).RefAlertMsg(tmpChat.content, tmpChat.create_time_dis);
                }
            }
        }
        /// <summary>
        /// Toggles the conversation's mark: a success code flips MarkFlag between "0" and "1". The
        /// window's resetMark is called afterwards whether or not the call succeeded.
        /// </summary>
        private void Mark(DependencyObject sender, object myParams)
        {
            HttpValid.Init();
            string URL = "/pc/chat/setImportantMsg";
            int TimeOut = 30;
            string[] p = { "oid" };
            string[] v = { OId };
            string body = FunctionHelp.f_get_postbody(p, v);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(URL, LoginInfo.CurrentUser.post_token, body, TimeOut);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        MarkFlag = MarkFlag == "1" ? "0" : "1";
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsg = "标记失败!" + ex.Message;
            }
            // This branch tests IsMini == 1, so any value other than 1 casts to Chat here.
            if (IsMini == 1)
            {
                (this.myWindow as ChatMini).resetMark();
            }
            else
            {
                (this.myWindow as Chat).resetMark();
            }
        }
        #endregion
        public void OnDown(DependencyObject sender, object myParams)
        {


            // The text after the last slash is offered as the default save name through DownGet,
            // and an empty result stops the download.
            string tmp = myParams.ToString();
            string tmpStr = tmp.Substring(tmp.LastIndexOf("/") + 1);
            try
            {
                string saveFileName = FunctionHelp.DownGet(tmpStr);
                if (saveFileName != "")
                {
                    // A chosen name without a dot gets .jpg appended. For example, a URL ending in
                    // /files/photo that is saved as photo becomes photo.jpg.
                    FunctionHelp.DownFile(tmp, saveFileName + (saveFileName.IndexOf(".") < 0 ? ".jpg" : ""), sender, null);
                }
            }
            catch (Exception ex)
            {
                ErrMsg = "下载失败!" + ex.Message;
            }
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <returns></returns>
        private async Task<string> DealSend()
        {
            // Keeps msg_type within 0 to 5; any other value is sent as 0.
            if (!FunctionHelp.Contain(msg_type, "0,1,2,3,4,5", ","))
            {
                msg_type = "0";
            }
            HttpValid.Init();
            string URL = "/pc/chat/sendMsg";
            int TimeOut = 30;
            string[] p = { "oid", "msg_type", "content", "uid", "type" };
            // Carriage returns and line feeds are sent as a backslash followed by r or n, not as
            // raw control characters. The mention target goes along as uid and type.
            string[] v = { OId, msg_type, sendVal.Replace("\r", "\\r").Replace("\n", "\\n"), AtId, AtType };
            string body = FunctionHelp.f_get_postbody(p, v);
            Result result = null;
            try
            {
                // The placeholder that OnSend added is looked up by sendIds before posting; the
                // result is null when the placeholder is no longer in the list.
                ChatInfo tmpChatInfo = MessagesNew.FindFirst(item => item.ids == sendIds);
                result = HttpValid.HttpPost(URL, LoginInfo.CurrentUser.post_token, body, TimeOut);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        // On success the placeholder is removed, given the server id and, when one
                        // is supplied, the server create_time. It is then formatted by ShowTime
                        // and appended again, so it ends up at the end of the list with the
                        // server's data.
                        ChatInfo tmp = JsonConvert.DeserializeObject<ChatInfo>(JsonConvert.SerializeObject(result.data));
                        if (tmpChatInfo != null)
                        {
                            MessagesNew = MessagesNew.Remove(tmpChatInfo);
                            tmpChatInfo.id = tmp.id;
                            if (!String.IsNullOrEmpty(tmp.create_time))
                            {
                                tmpChatInfo.create_time = tmp.create_time;
                            }
                            ShowTime(tmpChatInfo);
                            tmp.create_time_dis = tmpChatInfo.create_time_dis;
                            MessagesNew = MessagesNew.Append(tmpChatInfo);
                        }
                        else
                        {
                            // Without a placeholder, the preview time is the local clock shifted
                            // by startend, in HH:mm:ss form.
                            tmp.create_time_dis = DateTime.Now.AddMilliseconds(startend).ToString("HH:mm:ss");
                        }
                        // A history pull follows each successful send; GetMessage's busy flag
                        // makes it wait for, or skip, a pull that is already running.
                        FunctionHelp.InvokeAsyncMethod<string>(GetMessage);
                        if (IsMini == 0)
                        {
                            (this.myWindow as Chat).RefAlertMsg(sendVal, tmp.create_time_dis);
                        }
                        else
                        {
                            (this.myWindow as ChatMini).RefAlertMsg(sendVal, tmp.create_time_dis);
                        }
                        // The mention target is cleared only after a successful send, so a failed
                        // send keeps it for the retry.
                        AtId = "0";
                        AtType = "";
                    }
                }
                else
                {
                    result = Result.Error("发送失败！" + result.msg);
                }

                //如果发送报错
                if (tmpChatInfo != null && (result.code == 0))
                {
                    // On a code of 0 with the placeholder present, the placeholder is removed and
                    // DealSend runs once more without being awaited. That second run finds no
                    // placeholder, so it does not repeat this step, and on success the message
                    // appears through its GetMessage pull.
                    MessagesNew = MessagesNew.Remove(tmpChatInfo);
                    DealSend();
                }
            }
            catch (Exception ex)
            {

                result = Result.Error("发送失败！" + ex.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }
        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="myParams"></param> 
        private void OnSend(DependencyObject sender, object myParams)
        {
            // Resets sendVal and msg_type so that nothing from the previous send carries over.
            ErrMsg = "";
            sendVal = "";
            msg_type = "0";
            RichTextBox rtb = null;
            rtb = FunctionHelp.GetControlObject<RichTextBox>(myWindow, "txtVal");
            // Without a parameter, the text comes from the txtVal rich text box, which is then
            // cleared. With one, Parameter is a "value,type" string split on commas; for example
            // "a.png,1" gives content a.png and type 1.
            if (myParams == null || myParams.ToString() == "")
            {
                sendVal = GetRich(rtb);
                SetRich(rtb, "");
            }
            else
            {
                sendVal = myParams.ToString();
                msg_type = FunctionHelp.f_split(sendVal, ",")[1].ToString();
                sendVal = FunctionHelp.f_split(sendVal, ",")[0].ToString();
            }
            // Empty text sends nothing, so pressing send with an empty box does nothing.
            if (sendVal == "")
            {
                return;
            }
            // A local placeholder with id "0" is appended at once, so the message shows before the
            // server answers. Its time is the local clock shifted by startend, and create_time_dis
            // takes characters 11 to 18, the HH:mm:ss part.
            ChatInfo tmpChat = new ChatInfo() { id = "0", isSend = true, content = sendVal, contentPath = "../images/ref.png", read = "0", msg_type = msg_type, headimgurl = LoginInfo.CurrentUser.headimgurl };
            tmpChat.create_time = DateTime.Now.AddMilliseconds(startend).ToString("yyyy-MM-dd HH:mm:ss");
            tmpChat.create_time_dis = tmpChat.create_time.Substring(11, 8);
            // The new GUID marks this placeholder so that DealSend can find and replace it later.
            sendIds = Guid.NewGuid().ToString();
            tmpChat.ids = sendIds;
            MessagesNew = MessagesNew.Append(tmpChat);
            // The exact text 已知悉 is posted with the conversation id to auditHandle instead of
            // sendMsg. Its placeholder is therefore never replaced through DealSend.
            if (sendVal == "已知悉")
            {
                HttpValid.Init();
                string tmpURL = "/pc/chat/auditHandle";
                int tmpTimeOut = 30;
                string[] tmpp = { "oid" };
                string[] tmpv = { OId };
                string tmpbody = FunctionHelp.f_get_postbody(tmpp, tmpv);
                Result tmpresult = null;
                try
                {
                    tmpresult = HttpValid.HttpPost(tmpURL, LoginInfo.CurrentUser.post_token, tmpbody, tmpTimeOut);
                    if (tmpresult != null)
                    {
                        FunctionHelp.CheckOnLine(tmpresult.code);
                    }
                }
                catch (Exception ex)
                {

                    tmpresult = Result.Error("处理回应失败！" + ex.Message);
                }
            }
            else
            {

                // Other text is posted in the background by DealSend, which reads sendVal,
                // msg_type and sendIds from the fields set above.
                FunctionHelp.InvokeAsyncMethod<string>(DealSend);
            }
        }

        /// <summary>
        /// Returns the plain text of the whole document. WPF's TextRange.Text ends the last
        /// paragraph with \r\n, so one trailing \r\n is dropped, and an empty document gives an
        /// empty string.
        /// </summary>
        public string GetRich(RichTextBox TextBox)
        {
            TextRange textRange = new TextRange(TextBox.Document.ContentStart, TextBox.Document.ContentEnd);
            string richtext = textRange.Text;
            if (richtext != "" && richtext.Substring(richtext.Length - 2, 2) == "\r\n")
            {
                richtext = richtext.Substring(0, richtext.Length - 2);
            }
            return richtext;
        }
        /// <summary>
        /// Replaces the document with one paragraph holding txt. An empty txt leaves no blocks at
        /// all, and text equal to the current content leaves the document as it is, so it is not
        /// rebuilt.
        /// </summary>
        public void SetRich(RichTextBox richtxtbox, string txt)
        {
            if (GetRich(richtxtbox) == txt)
            {
                return;
            }
            Run run = new Run(txt);
            Paragraph paragraph = new Paragraph();
            paragraph.Inlines.Add(run);
            richtxtbox.Document.Blocks.Clear();
            if (txt != "")
            {
                richtxtbox.Document.Blocks.Add(paragraph);
            }
        }

        /// <summary>
        /// Escape closes through the window's own CloseDeal, with the window type chosen by IsMini.
        /// </summary>
        private void OnEscape(object cmdParams)
        {
            if (IsMini == 0)
            {
                (this.myWindow as Chat).CloseDeal();
            }
            else
            {
                (this.myWindow as ChatMini).CloseDeal();
            }
        }
        /// <summary>
        /// Builds create_time_dis from a create_time in yyyy-MM-dd HH:mm:ss form. Today gives just
        /// HH:mm:ss, and yesterday gives 昨天 followed by the time. Older dates give characters 5 to
        /// 10, the MM-dd part with its trailing space, followed by the time.
        /// </summary>
        private void ShowTime(ChatInfo tmpChat)
        {
            try
            {
                if (tmpChat.create_time.Substring(0, 10) == DateTime.Now.ToString("yyyy-MM-dd"))
                {
                    tmpChat.create_time_dis = "";
                }
                else
                {
                    if (tmpChat.create_time.Substring(0, 10) == DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"))
                    {
                        tmpChat.create_time_dis = "昨天";
                    }
                    else
                    {
                        tmpChat.create_time_dis = tmpChat.create_time.Substring(5, 6);
                    }
                    tmpChat.create_time = tmpChat.create_time;
                }
                tmpChat.create_time_dis = tmpChat.create_time_dis + tmpChat.create_time.Substring(11, 8);
            }
            catch
            {
                // When the string does not fit the expected form, the catch appends characters 11
                // to 15, the HH:mm part, to whatever prefix was already set.
                tmpChat.create_time_dis = tmpChat.create_time_dis + tmpChat.create_time.Substring(11, 5);
            }
        }
        /// <summary>
        /// 获取聊天
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetMessage()
        {
            // Waits through up to ten one-second delays for a running pull to finish. If the flag
            // is still set after that, this call returns without sending a request.
            int cs = 0;
            while (deal == 1 && cs < 10)
            {
                cs++;
                await Task.Delay(1000);
            }
            if (deal == 1)
            {
                return "";
            }
            // Marks the pull as running; the flag is cleared again after both request blocks
            // below.
            deal = 1;
            ErrMsg = "";
            int BeginNum = 0;
            // Set when any returned message has status "2", so that the alert preview is refreshed
            // from the last remaining message at the end.
            int Dealed = 0;
            // Local time at the start of the pull, used with the server time to compute startend.
            DateTime begint = DateTime.Now;
            HttpValid.Init();
            string URL = "/pc/chat/getHistoryList";
            int TimeOut = 30;
            string[] p = { "id", "start_time", "end_time", "type" };
            string[] v = { OId, startTime, "", chatType };
            string body = FunctionHelp.f_get_postbody(p, v);
            Result result = null;

            try
            {
                // On the first pull a locally cached chat for OId, if one exists, is used. Its
                // first 19 characters replace the start_time value, and the rest is parsed as a
                // ChatInfo array and appended, so only newer messages need to be requested.
                string tmpC = FunctionHelp.GetChat(OId);
                if (!String.IsNullOrEmpty(tmpC) && first == 1 && tmpC.Length>19)
                {
                    v[1] = tmpC.Substring(0, 19);
                    MessagesNew = MessagesNew.Append(JsonConvert.DeserializeObject<ChatInfo[]>(tmpC.Substring(19)));
                    foreach (ChatInfo item in MessagesNew)
                    {
                        ShowTime(item);
                        // Cached messages are marked read ("0"). For user type 1 they are named by
                        // type_name, and type-1 messages get the placeholder contentPath.
                        if (item.read != "0")
                        {
                            item.read = "0";
                        }
                        if (UserType == "1")
                        {
                            item.name = item.type_name;
                        }
                        if (item.msg_type == "1")
                        {
                            item.contentPath = "../images/ref.png";
                        }
                    }
                    chatType = "0";
                    // The body is rebuilt only after the whole cache block has run. If anything
                    // above throws, the error is ignored and the request keeps the original
                    // start_time.
                    body = FunctionHelp.f_get_postbody(p, v);
                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                result = HttpValid.HttpPost(URL, LoginInfo.CurrentUser.post_token, body, TimeOut);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        // A server time shorter than 15 characters is converted by FormDate,
                        // parsed and moved back two seconds before it becomes the next cursor. A
                        // longer value is used unchanged.
                        if (result.time.Length < 15)
                        {
                            startTime = FunctionHelp.FormDate(result.time);
                            startTime = DateTime.Parse(startTime).AddSeconds(-2).ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            startTime = result.time;
                        }
                        // startend is captured only while it is still 0, which in practice means
                        // once after InitMsg.
                        if (startend == 0)
                        {
                            startend = ((DateTime.Parse(startTime) - begint).TotalMilliseconds);
                        }
                        ChatMessage tmp = JsonConvert.DeserializeObject<ChatMessage>(JsonConvert.SerializeObject(result.data));
                        // Header details are filled only while PatientName is empty, normally from
                        // the first response. Users other than type 1 see the company after the
                        // patient name in FullName.
                        if (string.IsNullOrEmpty(PatientName))
                        {
                            FullName = tmp.patient_name;
                            if (UserType != "1")
                            {
                                FullName = FullName + " " + tmp.company;
                            }
                            PatientName = tmp.patient_name;
                            Doctor = tmp.doctor_name;
                            Company = tmp.company;
                            Project = tmp.pro_types;
                            MarkFlag = tmp.mark;
                            OrderId = tmp.order;

                        }

                        Messages[] messages = tmp.msgList;
                        for (int i = 0; i < messages.Length; i++)
                        {
                            Messages tmp2 = messages[i];
                            if (tmp2.status == "2" && Dealed == 0)
                            {
                                Dealed = 1;
                            }
                            // A message already in the list is changed only when the server
                            // reports status "2", which removes it. Other repeats are ignored, so
                            // an id already in the list is not added again.
                            if (MessagesNew.FindFirst(item => item.id == tmp2.id) != null)
                            {

                                if (tmp2.status == "2")
                                {
                                    MessagesNew = MessagesNew.Remove(MessagesNew.FindFirst(item => item.id == tmp2.id));
                                }
                            }
                            else
                            {

                                // New messages with status "2" are skipped, and they are not
                                // counted in BeginNum.
                                if (tmp2.status != "2")
                                {
                                    BeginNum++;
                                    // The message's user object becomes the ChatInfo and is filled
                                    // with the message fields. isSend is true when the sender is
                                    // the signed-in user, and a null total or project becomes "0"
                                    // or "".
                                    ChatInfo tmpChat = tmp2.user;
                                    if (UserType == "1")
                                    {
                                        tmpChat.name = tmpChat.type_name;
                                    }
                                    tmpChat.id = tmp2.id;
                                    tmpChat.msg_type = tmp2.msg_type;
                                    tmpChat.total = tmp2.total == null ? "0" : tmp2.total;
                                    tmpChat.oid = tmp2.oid;
                                    tmpChat.send_id = tmp2.send_id;
                                    if (tmpChat.send_id == LoginInfo.CurrentUser.id)
                                    {
                                        tmpChat.isSend = true;
                                    }
                                    else
                                    {
                                        tmpChat.isSend = false;
                                    }
                                    tmpChat.project = tmp2.project == null ? "" : tmp2.project;
                                    tmpChat.create_time = tmp2.create_time;
                                    ShowTime(tmpChat);
                                    // Messages of the open conversation are marked read ("0");
                                    // others keep the server's read value, which defaults to "0".
                                    if (tmpChat.oid == OId)
                                    {
                                        tmpChat.read = "0";
                                    }
                                    else
                                    {
                                        tmpChat.read = tmp2.read == null ? "0" : tmp2.read;
                                    }
                                    // The content is split on "http"; more than one piece means
                                    // that it contains a link.
                                    ArrayList tmpList = FunctionHelp.f_split(tmp2.content, "http");
                                    if (tmpList.Count > 1)
                                    {
                                        // Content that contains .htm after its first character
                                        // becomes a single type-5 message.
                                        if (tmp2.content.ToLower().IndexOf(".htm") > 0)
                                        {
                                            tmpChat.content = tmp2.content;
                                            tmpChat.msg_type = "5";
                                            MessagesNew = MessagesNew.Append(tmpChat);
                                        }
                                        else
                                        {
                                            // When checkPic2 accepts the content, each non-empty
                                            // piece becomes its own message with "http" put back
                                            // in front. Pieces are appended as clones because
                                            // tmpChat is reused for every piece.
                                            if (FunctionHelp.checkPic2(tmp2.content))
                                            {
                                                foreach (string item in tmpList)
                                                {
                                                    if (item != "")
                                                    {
                                                        String tmpci = item;
                                                        string tmpc = FunctionHelp.GetFileExt(FunctionHelp.GetFileName2(item));
                                                        // If the extension string, with .jpeg shortened to
                                                        // .jpg, is longer than four characters, everything
                                                        // after its first four characters is split off as a
                                                        // separate type-0 message and cut from the piece.
                                                        // Example: ".jpgok" yields a text message "ok".
                                                        if (tmpc.Replace(".jpeg", ".jpg").Length > 4)
                                                        {
                                                            tmpChat.content = tmpc.Replace(".jpeg", ".jpg").Substring(4);
                                                            tmpChat.msg_type = "0";
                                                            MessagesNew = MessagesNew.Append((ChatInfo)FunctionHelp.cloneObjectFn<ChatInfo>(tmpChat));
                                                            tmpci = tmpci.Replace(tmpChat.content, "");
                                                        }
                                                        tmpChat.content = "http" + tmpci;
                                                        // A piece that is still type 0 becomes type 1, and
                                                        // type-1 pieces get the placeholder contentPath.
                                                        if (tmpChat.msg_type == "0")
                                                        {
                                                            tmpChat.msg_type = "1";
                                                        }
                                                        if (tmpChat.msg_type == "1")
                                                        {
                                                            tmpChat.contentPath = "../images/ref.png";
                                                        }
                                                        MessagesNew = MessagesNew.Append((ChatInfo)FunctionHelp.cloneObjectFn<ChatInfo>(tmpChat));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                tmpChat.content = tmp2.content;
                                                MessagesNew = MessagesNew.Append(tmpChat);
                                            }
                                            
                                        }
                                    }
                                    else
                                    {
                                        tmpChat.content = tmp2.content;
                                        MessagesNew = MessagesNew.Append(tmpChat);
                                    }

                                    // This applies to tmpChat itself, which is the appended item
                                    // in the branches that do not split the content.
                                    if (tmpChat.msg_type == "1")
                                    {
                                        tmpChat.contentPath = "../images/ref.png";
                                    }
                                    // After the first pull, each new message also updates the
                                    // window's alert preview.
                                    if (first == 0)
                                    {
                                        if (IsMini == 1)
                                        {
                                            (this.myWindow as ChatMini).RefAlertMsg(tmpChat.content, tmpChat.create_time_dis);
                                        }
                                        else
                                        {
                                            (this.myWindow as Chat).RefAlertMsg(tmpChat.content, tmpChat.create_time_dis);
                                        }

                                    }
                                }

                            }


                        }

                        // After the first successful pull, later pulls send type "1".
                        if (chatType == "0")
                        {
                            chatType = "1";
                        }

                        // The list is sorted again by create_time as a string, which orders
                        // correctly while every value has the same yyyy-MM-dd HH:mm:ss form.
                        MessagesNew = MessagesNew.OrderBy(i => i.create_time).ToArray();
                        // A notification sound plays when the user's audio setting is not "0", the
                        // last returned message was sent by someone else, and the window is the
                        // full Chat. The sound is queued on that window's Dispatcher.
                        if (LoginInfo.CurrentUser.audio != "0")
                        {
                            if (tmp != null && tmp.msgList.Length > 0)
                            {
                                if (!String.IsNullOrEmpty(tmp.msgList[tmp.msgList.Length - 1].user.send_id))
                                {
                                    if (tmp.msgList[tmp.msgList.Length - 1].user.send_id != LoginInfo.CurrentUser.id)
                                    {
                                        if (this.myWindow is Chat)
                                        {
                                            (this.myWindow as Chat).Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                FunctionHelp.PlayVideo("3");
                                            }));
                                        }

                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取信息列表失败！" + ex.Message);
            }
            // deal is cleared and first is set to 0 even when the request failed, so later pulls
            // can proceed and will show alerts.
            deal = 0;
            if (first == 1)
            {
                first = 0;
            }
            // When any message had status "2", the alert preview is refreshed from the new last
            // message.
            if (Dealed == 1)
            {
                dealDel();
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }
    }
}
