/*
 * Shows and edits the signed-in user's profile. GetInfo loads the record into MyInfo and
 * HeadImgUrl. The button named btnSave posts the editable text fields, and any other button opens
 * a file dialog, uploads the picked image and saves its returned path as the avatar. MyInfo is the
 * shared state: the text save reads its fields and the upload writes headimgurl into it before
 * saving, so both saves rely on GetInfo having filled it first.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace PelroLor.ViewModels
{
    internal class UserSetInfoViewModel : BindableBase
    {
        private UserInfo myInfo;
        /// <summary> 
        /// 我的信息
        /// </summary>
        public UserInfo MyInfo
        {
            get { return myInfo; }
            set { SetProperty(ref myInfo, value); }
        }

        private string headimgurl;
        /// <summary>
        /// 头像
        /// </summary>
        public string HeadImgUrl
        {
            get { return headimgurl; }
            set { SetProperty(ref headimgurl, value); }
        }

        /// <summary>
        /// 错误
        /// </summary>
        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        private string userType;
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }

        public class TmpUser
        {
            public UserInfo user { get; set; }

        }

        /// <summary>
        /// UserType is read from LoginInfo.CurrentUser at once, while the profile arrives later
        /// through GetInfo.
        /// </summary>
        public UserSetInfoViewModel()
        {
            UserType=LoginInfo.CurrentUser.UserType;
    
            FunctionHelp.InvokeAsyncMethod(() => GetInfo());
     
            MyCmd = new DelegateCommand<object>(OnCmd);
        }

        /// <summary>
        /// Loads the user record into MyInfo. HeadImgUrl is then set as its own property so the
        /// avatar binding gets a change notification from this view model.
        /// </summary>
        public async Task<string> GetInfo()
        {
            ErrMsg = "";
            HttpValid.Init();
            var url = "/api/user/info";
            var timeOut = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, "", timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var str = JsonConvert.SerializeObject(res.data);
                    TmpUser userinfo = JsonConvert.DeserializeObject<TmpUser>(str);
                    MyInfo = userinfo.user;
                    HeadImgUrl = MyInfo.headimgurl;
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取失败！" + ex.Message);

            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return "";
            }
            return "";
        }

        /// <summary>
        /// Any sender whose Name is not btnSave, including one with no Name property at all, goes
        /// to UpFile.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter cmdPara = (ExCommandParameter)cmdParams;
            string cmdName = string.Empty;
            foreach (var prop in cmdPara.Sender.GetType().GetProperties())
            {
                if (prop.Name == "Name")
                {
                    cmdName = prop.GetValue(cmdPara.Sender).ToString();
                    break;
                }
            }

            if (cmdName == "btnSave")
            {

                FunctionHelp.preventSec(cmdPara.Sender, false);
           
                // Passing 0 selects the text-field save, which reports its outcome in a message
                // box.
                SaveInfo(0);
                FunctionHelp.preventSec(cmdPara.Sender, true);
            }
            else
            {
                UpFile();
            }

        }
        /// <summary>
        /// Returns at once if the dialog is cancelled. Otherwise it uploads the file and, when the
        /// reply is non-empty, stores the returned path as the avatar and saves it.
        /// </summary>
        public void UpFile()
        {
            string fileName = string.Empty;
            OpenFileDialog dialog = new OpenFileDialog();
            var _dlg = dialog.ShowDialog();
            if (_dlg != true) return;

            fileName = dialog.FileName;

            var url = "/api/common/upload";
            var timeOut = 30;
            // Groups uploads by day in a folder named user/ followed by the current date in
            // yyyy-MM-dd form.
            string serverPath = "user/" + DateTime.Now.ToString("yyyy-MM-dd");

            var _extName = System.IO.Path.GetExtension(fileName).ToLower();

            // Names the stored file with a fresh GUID with hyphens removed, plus the lower-cased
            // extension. For example, Face.PNG is stored as 32 hex digits followed by .png.
            var _parm = "?serverPath=" + serverPath + "&name=" + Guid.NewGuid().ToString().Replace("-", "") + _extName;

            try
            {
                HttpValid.InitUpload();
                var _res = HttpValid.HttpUpload(url + _parm, fileName, "filename", timeOut);
                // An empty reply changes nothing, so MyInfo and HeadImgUrl keep the previous
                // avatar.
                if (_res != "")
                {
                    // Reads the reply as a Result and round-trips its data into a File record,
                    // whose filepath becomes the new avatar path.
                    var _json = JsonConvert.DeserializeObject<Result>(_res);
                    var _file = JsonConvert.DeserializeObject<Models.File>(JsonConvert.SerializeObject(_json.data));
                    MyInfo.headimgurl = _file.filepath;
                    HeadImgUrl = MyInfo.headimgurl;
                    // Passing 1 selects the avatar-only save, which posts just headimgurl and
                    // shows no message.
                    SaveInfo(1);
                }
            }
            catch (Exception ex)
            {
                Result.Error("上传失败！" + ex.Message);
            }
        }

        /// <summary>
        /// With isImg 0 it posts nick_name, mobile, name, address, customer and desc from MyInfo.
        /// Any other value posts only headimgurl. The request goes to the user update endpoint with
        /// the current post_token.
        /// </summary>
        public void SaveInfo(int isImg)
        {
            //init 初始化 
            HttpValid.Init();
            var url = "/api/user/update";
            var timeOut = 30;
            string[] fields, vals;
            if (isImg == 0)
            {
                fields = new string[] { "nick_name","mobile","name","address","customer","desc" };
                vals = new string[] { MyInfo.nick_name, MyInfo.mobile, MyInfo.name,MyInfo.address, MyInfo.customer,MyInfo.desc };
            }
            else
            {
                fields = new string[] { "headimgurl" };
                vals = new string[] { MyInfo.headimgurl };
            }
            var parm = FunctionHelp.f_get_postbody(fields, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, parm, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    res.msg = "保存成功！";
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("保存失败！" + ex.Message);
            }
            // Only the text save shows its result, so an avatar upload finishes without a message
            // box.
            if (isImg == 0)
            {
                FunctionHelp.ShowMsgBox(res.msg, 2);
            }

        }



    }
}
