/*
 * Drives a WPF login window through Prism change-notifying properties and one command dispatcher.
 * The constructor merges the base AutoUpdater.config with any override files in the UpReplace
 * folder, restores the last remembered login name and password, and starts a background prefetch
 * of messages and orders for the previously logged-in user. OnCmd routes button clicks by the
 * sender's Name to the login, remember/show-password, agreement, password-change, registration and
 * SMS handlers. A successful OnSubmit fills LoginInfo.CurrentUser, may persist credentials through
 * f_config_rem, and hands over to enterMain. The field cachenum is shared between the prefetch
 * calls and enterMain: the calls count it down, and enterMain waits while it is still positive
 * before closing the login window.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Reflection;
using System.Collections;
using System.Runtime.CompilerServices;
using File = System.IO.File;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// Holds login, registration and password-change state as bindable properties; mywin must be
    /// set to the login window before any handler that looks up controls in it, casts it to LoginM
    /// or closes it.
    /// </summary>
    internal class LoginViewModel : BindableBase
    {
        private string selTag;
        private string selImg;
        private string selTag2;
        private string selImg2;
        private string errMsg;
        private string errShow;
        private string serverA;
        private string serverB;
        private string postUri;
        private string uploadUri;
        private string Company;
        private string ServerC;
        private string ServerD;
        private string ServerE;
        private string Audio;

        private int isM;

        public int IsM
        {
            get { return isM; }
            set { SetProperty(ref isM, value); }
        }

        /// <summary>
        /// Reset to 0 after a registration that did not fail; the constructor writes the field
        /// directly, so that first assignment raises no change notification.
        /// </summary>
        private int isSign;

        public int IsSign
        {
            get { return isSign; }
            set { SetProperty(ref isSign, value); }
        }

        private string signCode;

        public string SignCode
        {
            get { return signCode; }
            set { SetProperty(ref signCode, value); }
        }

        private string signName;

        public string SignName
        {
            get { return signName; }
            set { SetProperty(ref signName, value); }
        }

        private string signDocName;

        public string SignDocName
        {
            get { return signDocName; }
            set { SetProperty(ref signDocName, value); }
        }

        private string signDocPhone;

        public string SignDocPhone
        {
            get { return signDocPhone; }
            set { SetProperty(ref signDocPhone, value); }
        }

        private string signAddr;

        public string SignAddr
        {
            get { return signAddr; }
            set { SetProperty(ref signAddr, value); }
        }


        private string smsCode;

        public string SmsCode
        {
            get { return smsCode; }
            set { SetProperty(ref smsCode, value); }
        }

        private string signMobile;

        public string SignMobile
        {
            get { return signMobile; }
            set { SetProperty(ref signMobile, value); }
        }

        private string signCompany;

        public string SignCompany
        {
            get { return signCompany; }
            set { SetProperty(ref signCompany, value); }
        }

        private string signPwd;

        public string SignPwd
        {
            get { return signPwd; }
            set { SetProperty(ref signPwd, value); }
        }

        private string myTitle;

        public string MyTitle
        {
            get { return myTitle; }
            set { SetProperty(ref myTitle, value); }
        }
        private string subTitle;

        public string SubTitle
        {
            get { return subTitle; }
            set { SetProperty(ref subTitle, value); }
        }

        private string myLogName;

        public string MyLogName
        {
            get { return myLogName; }
            set { SetProperty(ref myLogName, value); }
        }
        private string myLogPwd;

        public string MyLogPwd
        {
            get { return myLogPwd; }
            set { SetProperty(ref myLogPwd, value); }
        }

        private string userType;

        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }


        public string ServerA
        {
            get { return serverA; }
            set { SetProperty(ref serverA, value); }
        }

        public string ServerB
        {
            get { return serverB; }
            set { SetProperty(ref serverB, value); }
        }

        public string UploadUri
        {
            get { return uploadUri; }
            set { SetProperty(ref uploadUri, value); }
        }

        public string PostUri
        {
            get { return postUri; }
            set { SetProperty(ref postUri, value); }
        }

        /// <summary>
        /// Becomes "1" when a login used the initial password, in place of opening the main window;
        /// starts at "0".
        /// </summary>
        private string setShow;
        public string SetShow
        {
            get { return setShow; }
            set { SetProperty(ref setShow, value); }
        }

        /// <summary>
        /// In OnSavePwd, NewPwd must equal OldPwd, which acts as the repeated entry; the server is
        /// sent the fixed initial password as the old one.
        /// </summary>
        private string newPwd;
        public string NewPwd
        {
            get { return newPwd; }
            set { SetProperty(ref newPwd, value); }
        }
        private string oldPwd;
        public string OldPwd
        {
            get { return oldPwd; }
            set { SetProperty(ref oldPwd, value); }
        }

        /// <summary>
        /// "2" means remember the password and "3" means do not; the value is also the number in
        /// the Pwd image path, and f_config_rem and OnSavePwd check it before storing credentials.
        /// </summary>
        public string SelTag
        {
            get { return selTag; }
            set { SetProperty(ref selTag, value); }
        }

        /// <summary>
        /// "2" means the user agreement is accepted; OnSubmit refuses to log in for any other
        /// value.
        /// </summary>
        public string SelTag2
        {
            get { return selTag2; }
            set { SetProperty(ref selTag2, value); }
        }

        public string SelImg
        {
            get { return selImg; }
            set { SetProperty(ref selImg, value); }
        }

        public string SelImg2
        {
            get { return selImg2; }
            set { SetProperty(ref selImg2, value); }
        }

        public string ErrMsg { get => errMsg; set => SetProperty(ref errMsg, value); }
        /// <summary>
        /// "1" shows the error message after a failed login; DealErr's timer sets it back to "0"
        /// five seconds later.
        /// </summary>
        public string ErrShow { get => errShow; set => SetProperty(ref errShow, value); }
        public Prism.Commands.DelegateCommand<object> MyCmd { get; set; }
        public Prism.Commands.DelegateCommand<object> MyEnter { get; set; }
        public Prism.Commands.DelegateCommand<object> MySet { get; set; }
        /// <summary>
        /// The merged configuration; f_config_rem replaces it by reloading the base file from disk.
        /// </summary>
        public Config config;

        /// <summary>
        /// Loads and merges configuration, restores the remembered login, sets default UI state and
        /// wires the commands, in that order; a configuration error stops construction early,
        /// before the commands exist.
        /// </summary>
        public LoginViewModel()
        {
            // j counts the override files applied, and the finally block uses it to decide whether
            // the merged result is written back.
            Config config1 = null;
            int j = 0;
            try
            {
                //检则并更新配置文件
                config = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");

                // Override files are read in a chain: UpReplace\AutoUpdater.config first, then
                // AutoUpdater1.config, AutoUpdater2.config and so on, until LoadConfig returns
                // null. With two files present the loop runs twice, j ends at 2, and values from
                // the later file win.
                if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\UpReplace\\AutoUpdater.config"))
                {
                    config1 = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\UpReplace\\AutoUpdater.config");
                    while (config1 != null)
                    {
                        // Only non-null fields are copied, so an override file can change any
                        // subset of settings and leave the rest from earlier files.
                        if (config1.ServerA != null)
                        {
                            config.ServerA = config1.ServerA;
                        }
                        if (config1.ServerB != null)
                        {
                            config.ServerB = config1.ServerB;
                        }
                        if (config1.PostUri != null)
                        {
                            config.PostUri = config1.PostUri;
                        }
                        if (config1.UploadUri != null)
                        {
                            config.UploadUri = config1.UploadUri;
                        }
                        if (config1.UserType != null)
                        {
                            config.UserType = config1.UserType;
                        }
                        if (config1.CurVersion != null)
                        {
                            config.CurVersion = config1.CurVersion;
                        }
                        if (config1.Company != null)
                        {
                            config.Company = config1.Company;
                        }
                        if (config1.ServerC != null)
                        {
                            config.ServerC = config1.ServerC;
                        }
                        if (config1.ServerD != null)
                        {
                            config.ServerD = config1.ServerD;
                        }
                        if (config1.ServerE != null)
                        {
                            config.ServerE = config1.ServerE;
                        }
                        if (config1.Audio != null)
                        {
                            config.Audio = config1.Audio;
                        }
                        j++;
                        config1 = null;
                        // After j is incremented the next numbered file name is built, so the
                        // first numbered file read is AutoUpdater1.config.
                        config1 = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\UpReplace\\AutoUpdater" + j + ".config");
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while loading shows an alert and leaves the constructor; the
                // finally block still runs before the return.
                FunctionHelp.ShowAlert("请注意！配置文件有误！", 2);
                return;
            }
            finally
            {
                // The base file is rewritten only when at least one override file was applied, so
                // the merged values persist for later loads.
                if (j > 0)
                {
                    config.SaveConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
                }
            }

            SetShow = "0";
            MyTitle = "示例口腔数字化平台";

            try
            {
                // Remembered names and passwords are comma-separated lists kept in parallel; the
                // last entry of each is taken, for example "a,b" yields "b".
                MyLogName = config.PostLogName.Split(",")[config.PostLogName.Split(",").Length - 1];
                MyLogPwd = config.PostLogPwd.Split(",")[config.PostLogPwd.Split(",").Length - 1];


                // Entries of ten or more characters are treated as encrypted and decrypted with
                // the same key and IV that f_config_rem encrypts with; shorter entries are used as
                // stored.
                if (MyLogPwd.Length >= 10)
                {
                    MyLogPwd = MyEncrypt.Decrypt(MyLogPwd, "REPLACE_WITH_24CHAR_KEY!", "IV_PLCHD");
                }

                ServerA = config.ServerA;
                ServerB = config.ServerB;
                PostUri = config.PostUri;
                UploadUri = config.UploadUri;

                // Remembering is switched off ("3") only when no passwords are stored at all;
                // otherwise it defaults to on ("2").
                SelTag = (config.PostLogPwd == "" ? "3" : "2");
            }
            catch (Exception ex)
            {
                FunctionHelp.ShowAlert("请注意！配置文件有误！" + ex.Message, 2);
                return;
            }

            SelImg = "/Images/Pwd" + SelTag + ".png";

            //协议选中
            SelTag2 = "2";
            SelImg2 = "/Images/Pwd" + SelTag2 + ".png";

            //发生错误
            ErrShow = "0";
            ErrMsg = "";

            //用户注册
            SignMobile = "";
            SignCode = "";
            SignName = "";
            SignCompany = "";
            SmsCode = "";
            isSign = 0;

            MyCmd = new Prism.Commands.DelegateCommand<object>(OnCmd);
            MyEnter = new Prism.Commands.DelegateCommand<object>(OnEnter);

            // The prefetch starts only after the commands are created, so the window is usable
            // while it runs.
            FunctionHelp.InvokeAsyncMethod(GetCaches);
        }

        /// <summary>
        /// Number of prefetch requests still expected. GetMessages and GetOrder each decrement it
        /// in their finally blocks and cache results only while it is positive, and enterMain waits
        /// while it is above zero. For a type "9" user it starts at 3, and the three calls bring it
        /// to 0; otherwise it stays 0, so the single GetMessages call takes it to -1 and caches
        /// nothing.
        /// </summary>
        public int cachenum;

        /// <summary>
        /// Prefetches data for the user stored under the LastUser cache key, using that user's
        /// saved token, and only when the cached log_name matches the name restored from
        /// configuration; an empty cache or a different name returns at once.
        /// </summary>
        private async Task<string> GetCaches()
        {
            //从本地缓存文件读取
            string result = FunctionHelp.GetCache("LastUser");
            if (result == "")
            {
                return "";
            }

            LoginInfo myinfor = JsonConvert.DeserializeObject<LoginInfo>(result);

            if (MyLogName != myinfor.log_name)
            {
                return "";
            }

            // For type "9" the calls run in the order message type "2", order list, then message
            // type "1", which is the three requests that cachenum was set to expect.
            if (myinfor.UserType == "9" || UserType == "9")
            {
                cachenum = 3;
                UserType = "9";
                await GetMessages(myinfor.post_token, myinfor.id, "2");
                await GetOrder(myinfor.post_token);
            }
            await GetMessages(myinfor.post_token, myinfor.id, "1");
            return "";
        }

        /// <summary>
        /// Fetches the first ten orders with status 3 through a synchronous HttpGet and caches a
        /// code-1 result under AuditOrder while cachenum is positive. Every path returns 0; a
        /// code-0 result copies its message into ErrMsg.
        /// </summary>
        public async Task<int> GetOrder(string token)
        {
            ErrMsg = "";
            HttpValid.Init();
            var posturi = "/pc/audit/getOrderList?keywords=&key_type=&size=10&page=1&sid=0&status=3&start_time=&end_time=";
            int outtime = 30;
            int cnt = 0;
            Result result = null;

            try
            {
                cnt = 0;
                result = HttpValid.HttpGet(posturi, token, outtime);
                if (result != null && result.code == 1)
                {
                    if (cachenum > 0)
                    {
                        FunctionHelp.SetCache("AuditOrder", result);
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取订单列表失败！" + ex.Message);
                return 0;
            }
            finally
            {
                // Runs even when the catch block returns early, so each call decrements cachenum
                // exactly once.
                cachenum--;
            }

            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return 0;
            }
            return cnt;
        }

        /// <summary>
        /// Fetches chat messages of the given type and caches a code-1 result under "Chat" plus the
        /// type, the same Chat1/Chat2 files OnSubmit deletes when the user changes. It returns 0 on
        /// every path.
        /// </summary>
        private async Task<int> GetMessages(string token, string uid, string msgtype)
        {
            int cnt = 0;
            ErrMsg = "";
            HttpValid.Init();
            int outtime = 30;
            var posturi = "/api/process/UP_ChatS";

            string[] Key = { "page", "size", "type", "start_time", "uid", "only_num" };
            // Keys and values pair by position: type "1" asks for page size 10 and any other type
            // for 1000, and only_num is "1" only while UserType is "9".
            string[] Value = { "1", msgtype == "1" ? "10" : "1000", msgtype, "", uid, UserType == "9" ? "1" : "0" };
            string postBody = FunctionHelp.f_get_postbody(Key, Value);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(posturi, token, postBody, outtime);
                if (result != null && result.code == 1)
                {
                    if (cachenum > 0)
                    {
                        FunctionHelp.SetCache("Chat" + msgtype, result);
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取信息列表失败！" + ex.Message);
            }
            finally
            {
                cachenum--;
            }

            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return cnt;
            }
            return cnt;
        }

        /// <summary>
        /// Requests an SMS verification code for the number in SignName after checking its format,
        /// using the current user's token.
        /// </summary>
        private void OnGetSms(DependencyObject sender, object myParams)
        {
            if (!FunctionHelp.IsMobilePhone(SignName))
            {
                FunctionHelp.ShowAlert("联系手机号格式不对,请重新输入!", 2);
                return;
            }

            ErrMsg = "";
            HttpValid.Init();
            var posturi = "/api/sms/sendCode";
            int outtime = 30;

            string[] Key = { "type", "mobile" };
            string[] Value = { "0", SignName };
            string postBody = FunctionHelp.f_get_postbody(Key, Value);
            Result result = null;

            try
            {
                result = HttpValid.HttpPost(posturi, LoginInfo.CurrentUser.post_token, postBody, outtime);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    FunctionHelp.ShowAlert("短信验证码已发送到您的手机，请核查！", 2);
                }
                (mywin as LoginM).SmsInter();
            }
            catch (Exception ex)
            {
                result = Result.Error("获取短信验证码失败！" + ex.Message);
                FunctionHelp.ShowAlert(result.msg, 2);
            }
        }

        /// <summary>
        /// Validates the registration fields and posts them. The sender is disabled first and
        /// re-enabled on every exit: after each failed check, and in the finally block after the
        /// request.
        /// </summary>
        private void OnSaveSign(DependencyObject sender, object myParams)
        {
            FunctionHelp.preventSec(sender, false);

            // Trim is called on each field, so these checks expect the fields to be non-null; the
            // constructor sets SignName, SignCode, SignCompany and SmsCode to empty strings for
            // that reason.
            if (!FunctionHelp.IsMobilePhone(SignName.Trim()))
            {
                FunctionHelp.ShowAlert("手机号格式不对,请重新输入!", 2);
                FunctionHelp.preventSec(sender, true);
                return;
            }
            if (string.IsNullOrEmpty(SignCode.Trim()))
            {
                FunctionHelp.ShowAlert("请联系业务员索取业务号!", 2);
                FunctionHelp.preventSec(sender, true);
                return;
            }
            if (string.IsNullOrEmpty(SignCompany.Trim()))
            {
                FunctionHelp.ShowAlert("诊所名称不能为空!", 2);
                FunctionHelp.preventSec(sender, true);
                return;
            }
            if (string.IsNullOrEmpty(SmsCode.Trim()))
            {
                FunctionHelp.ShowAlert("短信验证码不能为空!", 2);
                FunctionHelp.preventSec(sender, true);
                return;
            }


            ErrMsg = "";
            HttpValid.Init();
            var posturi = "/api/login/reg";
            int outtime = 30;
            string[] Key = { "username", "password", "address", "company", "invitation_code", "code", "name" };
            // Values map to keys by position: SignName is sent as username, SignMobile as
            // password, SignAddr as address, SignCompany as company, SignCode as invitation_code,
            // SmsCode as code and SignDocName as name.
            string[] Value = { SignName, SignMobile, SignAddr, SignCompany, SignCode, SmsCode, SignDocName };
            string postBody = FunctionHelp.f_get_postbody(Key, Value);
            Result result = null;

            try
            {
                result = HttpValid.HttpPost(posturi, "", postBody, outtime);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    // Alerts go through the application dispatcher so they reach the UI thread.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        FunctionHelp.ShowAlert("注册成功！", 2);
                    }));
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取信息列表失败！" + ex.Message);
            }
            finally
            {
                cachenum--;

                FunctionHelp.preventSec(sender, true);
            }

            // A code-0 result, including one built from a caught exception, shows the failure
            // alert with the server or exception message and keeps IsSign unchanged.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    FunctionHelp.ShowAlert("注册失败！" + ErrMsg, 2);
                }));
                return;

            }

            IsSign = 0;
        }

        /// <summary>
        /// Sets a new password in place of the initial one: it rejects the initial password itself
        /// and a mismatched repeat, then sends the fixed initial password as the old one, using the
        /// token from the login that just succeeded.
        /// </summary>
        private void OnSavePwd(DependencyObject sender, object myParams)
        {
            if (NewPwd == "111111")
            {
                FunctionHelp.ShowMsgBox("密码不能为初始密码，请先设置！", 2);
                return;
            }
            if (NewPwd != OldPwd)
            {
                FunctionHelp.ShowMsgBox("两次密码不相同，请再次设置！", 2);
                return;
            }

            HttpValid.Init();
            var posturi = "/api/user/setUserPassword";
            int outtime = 30;
            string[] Key = { "opassword", "password" };
            string[] Value = { "111111", NewPwd };
            string postBody = FunctionHelp.f_get_postbody(Key, Value);
            Result result = null;

            try
            {
                result = HttpValid.HttpPost(posturi, LoginInfo.CurrentUser.post_token, postBody, outtime);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    // When remembering is on, the stored credentials for the name typed at login
                    // are replaced with the new password before the main window opens.
                    if (SelTag == "2")
                    {
                        f_config_rem(InitLogName, NewPwd);
                    }

                    enterMain();
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("密码修改失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(result.msg, 2);
            }
        }

        /// <summary>
        /// Dispatches every button command by the sender's Name, found by reflection over its
        /// public properties. A sender without a Name property leaves senderName empty, and unknown
        /// names fall through the switch with no effect.
        /// </summary>
        private void OnCmd(object cmdParams)
        {

            ExCommandParameter myExCommandParam = (ExCommandParameter)cmdParams;
            //从命令参数的Sender属性中获取名称。
            string senderName = string.Empty;
            PropertyInfo[] senderProperties = myExCommandParam.Sender.GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in senderProperties)
            {
                if (propertyInfo.Name == "Name")
                {
                    senderName = propertyInfo.GetValue(myExCommandParam.Sender).ToString();
                    break;
                }
            }

            switch (senderName)
            {
                case "btnSubmit":
                    OnSubmit(myExCommandParam.Sender, myExCommandParam.Parameter);
                    break;

                case "btnM":
                case "btnN":
                case "btnM2":
                    OnObjs(myExCommandParam.Sender, myExCommandParam.Parameter);
                    break;

                case "btnRem":
                    OnObj(myExCommandParam.Sender);
                    break;

                case "btnAgree":
                    // Writes the field directly, so only the SelImg2 assignment below raises a
                    // change notification; the value flips between "3" and "2" on each click.
                    selTag2 = (selTag2 == "3" ? "2" : "3");
                    SelImg2 = "/Images/Pwd" + SelTag2 + ".png";
                    break;

                case "btnSavePwd":
                    OnSavePwd(myExCommandParam.Sender, myExCommandParam.Parameter);
                    break;

                case "btnSaveSign":
                    OnSaveSign(myExCommandParam.Sender, myExCommandParam.Parameter);
                    break;

                case "btnGetSms":
                    OnGetSms(myExCommandParam.Sender, myExCommandParam.Parameter);
                    break;
            }
        }


        /// <summary>
        /// The Enter key submits a login with the sender set to null and the controls named
        /// txtUserName and txtPwd.
        /// </summary>
        private void OnEnter(object cmdParams)
        {
            OnSubmit(null, "txtUserName,txtPwd");
        }

        /// <summary>
        /// The user name typed at the last login attempt; OnSavePwd uses it to store the new
        /// password.
        /// </summary>
        private string InitLogName { get; set; }
        /// <summary>
        /// Shows a remembered name and looks up its password at the same index in the parallel
        /// list. For names "a,b" and passwords "x,y", initPwd("b") finds index 1 and shows "y". A
        /// name that is not found, or that has no password at its index, leaves the password empty
        /// and turns remembering off.
        /// </summary>
        public void initPwd(string PostLogName)
        {
            ArrayList PostLogNameArray = FunctionHelp.f_split(config.PostLogName, ",");
            ArrayList PostLogPwdArray = FunctionHelp.f_split(config.PostLogPwd, ",");

            MyLogName = PostLogName;
            MyLogPwd = "";
            int idx2 = FunctionHelp.checkIdx(PostLogName, PostLogNameArray);
            if (idx2 >= 0 && PostLogPwdArray.Count > idx2)
            {

                //密码加密存储
                if (PostLogPwdArray[idx2].ToString().Length >= 10)
                {
                    MyLogPwd = MyEncrypt.Decrypt(PostLogPwdArray[idx2].ToString(), "REPLACE_WITH_24CHAR_KEY!", "IV_PLCHD");
                }
                else
                {
                    MyLogPwd = PostLogPwdArray[idx2].ToString() ;
                }
            }
            SelTag = (MyLogPwd == "" ? "3" : "2");
            SelImg = "/Images/Pwd" + SelTag + ".png"; 
        }

        /// <summary>
        /// Rewrites the remembered-credential lists in the base config file and saves it. The file
        /// is reloaded first, so the edit starts from what is on disk rather than from the
        /// in-memory config.
        /// </summary>
        private void f_config_rem(string PostLogName, string PostLogPwd)
        {

            //检则并更新配置文件
            config = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");


            ArrayList PostLogNameArray = FunctionHelp.f_split(config.PostLogName, ",");
            ArrayList PostLogPwdArray = FunctionHelp.f_split(config.PostLogPwd, ",");

            int idx2 = FunctionHelp.checkIdx(PostLogName, PostLogNameArray);
            // With remembering on, any existing entry for the name is removed together with the
            // password at the same index, then the name is added again and its encrypted password
            // appended; the constructor and initPwd pair the two lists by index.
            if (SelTag == "2")
            {
                if (idx2 >= 0)
                {
                    PostLogNameArray.RemoveAt(idx2);
                    if (PostLogPwdArray.Count > idx2)
                    {
                        PostLogPwdArray.RemoveAt(idx2);
                    }
                }

                PostLogNameArray = FunctionHelp.AddAList(1, PostLogName, PostLogNameArray);
                //密码采用加密
                PostLogPwdArray.Add(MyEncrypt.Encrypt(PostLogPwd, "REPLACE_WITH_24CHAR_KEY!", "IV_PLCHD"));

                config.PostLogName = FunctionHelp.ArrToStr(PostLogNameArray, ",");
                config.PostLogPwd = FunctionHelp.ArrToStr(PostLogPwdArray, ",");
            }
            else
            {
                // With remembering off, the name and its password are removed only when the name
                // is present; otherwise the lists are left unchanged, although the file is still
                // saved.
                if (idx2 >= 0)
                {
                    if (PostLogNameArray.Count > idx2)
                        PostLogNameArray.RemoveAt(idx2);
                    if (PostLogPwdArray.Count > idx2)
                        PostLogPwdArray.RemoveAt(idx2);

                    config.PostLogName = FunctionHelp.ArrToStr(PostLogNameArray, ",");
                    config.PostLogPwd = FunctionHelp.ArrToStr(PostLogPwdArray, ",");
                }
            }
            config.SaveConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
        }


        /// <summary>
        /// Logs in with the user name and password read from the controls named in myParams, a
        /// comma-separated pair such as "txtUserName,txtPwd". On success it fills
        /// LoginInfo.CurrentUser, updates caches and configuration, then either opens the main
        /// window or requests a password change.
        /// </summary>
        private async void OnSubmit(DependencyObject sender, object myParams)
        {
            FunctionHelp.preventSec(sender, false);

            // The agreement check runs before any request and re-enables the sender it just
            // disabled.
            if (SelTag2 != "2")
            {
                FunctionHelp.ShowMsgBox("请先接受《用户协议》及《隐私政策》", 2);
                FunctionHelp.preventSec(sender, true);
                return;
            }


            ErrMsg = "";
            HttpValid.Init();
            var posturi = "/pc/user/login";
            int outtime = 30;
            string[] Key = { "username", "password" };
            ArrayList LoginValue = FunctionHelp.f_split(myParams.ToString(), ",");
            //获取登录参数的值
            var uname = FunctionHelp.GetControlObject<TextBox>(mywin, LoginValue[0].ToString()).Text;
            var pwd = FunctionHelp.GetControlObject<TextBox>(mywin, LoginValue[1].ToString()).Text;

            InitLogName = uname;
            string[] Value = { uname, pwd };
            string postBody = FunctionHelp.f_get_postbody(Key, Value);
            Result result = null;

            try
            {
                result = HttpValid.HttpPost(posturi, "", postBody, outtime);
                if (result != null)
                {
                    //判断是否已登陆
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        // result.data is serialized and read back as a Token so the loosely typed
                        // payload becomes the model; token.user is converted the same way below.
                        Token token = JsonConvert.DeserializeObject<Token>(JsonConvert.SerializeObject(result.data));

                        //登陆密码存储
                        if (SelTag == "2")
                        {
                            f_config_rem(uname, pwd);
                        }
                        PelroLor.Models.UserInfo userinfo = JsonConvert.DeserializeObject<PelroLor.Models.UserInfo>(JsonConvert.SerializeObject(token.user)); ;
                        LoginInfo.CurrentUser.id = userinfo.id;
                        LoginInfo.CurrentUser.name = userinfo.name;
                        LoginInfo.CurrentUser.nick_name = userinfo.nick_name;
                        LoginInfo.CurrentUser.type = userinfo.type;
                        LoginInfo.CurrentUser.headimgurl = userinfo.headimgurl;
                        LoginInfo.CurrentUser.is_show = userinfo.is_show;
                        LoginInfo.CurrentUser.is_independent = userinfo.is_independent;

                        LoginInfo.CurrentUser.audio = config.Audio;
                        LoginInfo.CurrentUser.log_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                        // A type "4" user whose user_type is "0" gets its own id as yy_id;
                        // enterMain compares the two to choose MainG.
                        if (userinfo.type == "4" && userinfo.user_type == "0")
                        {
                            LoginInfo.CurrentUser.yy_id = userinfo.id;
                        }
                        else
                        {
                            LoginInfo.CurrentUser.yy_id = userinfo.yy_id;
                        }


                        LoginInfo.CurrentUser.post_token = token.token;
                        // When the server's type differs from UserType, it is saved to the config
                        // unless it is "9". The field userType is then set directly, so UserType
                        // changes without a notification.
                        if (userinfo.type != UserType)
                        {
                            if (userinfo.type != "9")
                            {
                                config.UserType = userinfo.type;
                                config.SaveConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
                            }
                            userType = userinfo.type;
                        }

                        //初始化一些文件夹
                        if (UserType == "0")
                        {
                            var currentrDir = @"D:\示例扫描件";
                            if (!Directory.Exists(@"D:\"))
                            {
                                currentrDir = @"C:\示例扫描件";
                            }
                            if (!Directory.Exists(@currentrDir))
                            {
                                Directory.CreateDirectory(@currentrDir);
                            }
                        }

                        //存储全局数据
                        LoginInfo.CurrentUser.UserType = UserType;
                        LoginInfo.CurrentUser.user_type = userinfo.type;
                        LoginInfo.CurrentUser.company = userinfo.company;
                        LoginInfo.CurrentUser.puid = userinfo.puid;
                        // log_name records the bound MyLogName, which GetCaches later compares
                        // against the name restored at startup.
                        LoginInfo.CurrentUser.log_name = MyLogName;

                        string cacheInfo = FunctionHelp.GetCache("LastUser");
                        if (cacheInfo != "")
                        {
                            LoginInfo user_last = JsonConvert.DeserializeObject<LoginInfo>(cacheInfo);
                            // When a different user id logs in, the previous user's cached chats
                            // and orders are deleted so the prefetch never shows another user's
                            // data.
                            if (user_last.id != LoginInfo.CurrentUser.id)
                            {
                                //切换用户，删除上一个用户信息
                                if (File.Exists("Cache\\Chat1.config"))
                                {
                                    File.Delete("Cache\\Chat1.config");
                                }
                                if (File.Exists("Cache\\Chat2.config"))
                                {
                                    File.Delete("Cache\\Chat2.config");
                                }
                                if (File.Exists("Cache\\AuditOrder.config"))
                                {
                                    File.Delete("Cache\\AuditOrder.config");
                                }
                            }
                        }
                        // Saved after the comparison above so that the next startup's GetCaches
                        // sees this user.
                        FunctionHelp.SetCache("LastUser", LoginInfo.CurrentUser);

                    }
                    else
                    {
                        // Strips the standard WebException prefix so only the server's own text
                        // follows the failure message.
                        result = Result.Error("登录失败！" + result.msg.Replace("The remote server returned an error:", ""));
                    }
                }
                else
                {
                    result = Result.Error("登录失败！请检查网络！");
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("登录失败！" + ex.Message);
            }
            // Every failure, whether from the server, from a null result or from an exception,
            // ends here: the message is shown and logged, the error banner gets a five-second
            // timer, and the sender is re-enabled. Errors from this step are ignored.
            if (result.code == 0)
            {
                ErrShow = "1";
                ErrMsg = result.msg;

                FunctionHelp.Log("Log", ErrMsg);
                try
                {
                    DealErr();
                    FunctionHelp.preventSec(sender, true);
                }
                catch
                {

                }
                return;
            }

            // After login the is_reset flag is cleared with the new token; a failure is only
            // logged and does not stop entry.
            posturi = "/pc/user/update";
            Key = new string[] { "is_reset" };
            Value = new string[] { "0" };
            postBody = FunctionHelp.f_get_postbody(Key, Value);
            try
            {
                result = HttpValid.HttpPost(posturi, LoginInfo.CurrentUser.post_token, postBody, outtime);
            }
            catch (Exception ex)
            {
                result = Result.Error("设计用户状态失败！" + ex.Message);
                FunctionHelp.Log("LogUpstatus", ex.Message);
            }

            // Logging in with the initial password shows the change-password prompt in place of
            // the main window.
            if (pwd == "111111")
            {
                FunctionHelp.ShowMsgBox("密码不能为初始密码，请先设置！", 2);
                SetShow = "1";
            }
            else
            {
                enterMain();
            }
        }

        //进入主界面
        public async void enterMain()
        {
            FunctionHelp.widthR = 0;
            if (UserType == "9")
            {
                PelroLor.Views.Main w = new PelroLor.Views.Main();
                w.Show();
                w.Activate();
            }
            else if (UserType == "4" && LoginInfo.CurrentUser.yy_id == LoginInfo.CurrentUser.id)
            {
                PelroLor.Views.MainG w = new PelroLor.Views.MainG();
                w.Show();
                w.Activate();
            }
            else
            {
                PelroLor.Views.MainM w = new PelroLor.Views.MainM();
                w.Show();
                w.Activate();
            }
            int loopcs = 0;
            while (cachenum > 0 && loopcs < 5)
            {
                loopcs++;
                await Task.Delay(1000);
            }
            mywin.Close();
            FunctionHelp.DefaultW = null;//登录窗已关，后续提示框重新取首个窗口
        }

        /// <summary>
        /// Set to the login window; handlers use it to find controls, call LoginM.SmsInter and
        /// close it at the end.
        /// </summary>
        public Window mywin;



        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Each failed login creates and starts a new five-second one-shot timer that hides the
        /// error banner.
        /// </summary>
        private void DealErr()
        {
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            ErrShow = "0";
            dispatcherTimer.Stop();
        }

        /// <summary>
        /// Toggles the show-password button through OnObj, then restyles the text box named by the
        /// parameter. Because OnObj runs first, the Tag read here is already the toggled value: "1"
        /// selects the searchPwdbox style and anything else searchTextbox. A missing style leaves
        /// the box unchanged.
        /// </summary>
        private void OnObjs(DependencyObject sender, object myParams)
        {
            OnObj(sender);
            TextBox usnObj = FunctionHelp.GetControlObject<TextBox>(FunctionHelp.GetWindow(sender), myParams.ToString());
            string lineC = ((Button)sender).Tag.ToString() == "1" ? "searchPwdbox" : "searchTextbox";
            var value = System.Windows.Application.Current.TryFindResource(lineC) as Style;
            if (value != null)
            {
                usnObj.Style = value;
            }
        }

        /// <summary>
        /// Toggles a button by its Uid and updates its background image from the new Tag; buttons
        /// with any other Uid are left unchanged.
        /// </summary>
        private void OnObj(object sender)
        {
            Button btnObj = (Button)sender;
            ImageBrush imageBrush = new ImageBrush();
            switch (btnObj.Uid)
            {
                case "Rem":
                    // Flips remembering between "3" and "2" and mirrors it into SelTag, then
                    // rewrites the stored entry for the current name with an empty password
                    // through f_config_rem.
                    btnObj.Tag = (btnObj.Tag.ToString() == "3" ? "2" : "3");
                    SelTag = btnObj.Tag.ToString();
                    imageBrush.ImageSource = new BitmapImage(new Uri("Images/pwd" + btnObj.Tag?.ToString() + ".png", UriKind.Relative)); ;
                    ((Button)sender).Background = imageBrush;
                    //清除登录缓存
                    f_config_rem(MyLogName, "");
                    break;
                case "pwdShow":
                case "pwdShow2":
                    // The show-password buttons flip their Tag between "1" and "0", and OnObjs
                    // reads that value to pick the text box style.
                    btnObj.Tag = (btnObj.Tag.ToString() == "1" ? "0" : "1");

                    imageBrush.ImageSource = new BitmapImage(new Uri("Images/pwd" + btnObj.Tag?.ToString() + ".png", UriKind.Relative)); ;
                    ((Button)sender).Background = imageBrush;
                    break;
            }
        }

    }
}
