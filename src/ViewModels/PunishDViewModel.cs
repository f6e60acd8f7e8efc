/*
 * Backs a punishment detail window. It loads one punishment record from the server when
 * constructed, exposes the record's fields as bindable strings, and can delete the record. The
 * constructor picks the lookup key from Id and OId, and GetPunish fills the properties from the
 * response. DelPunish posts Id back to delete the record. OnEscape and a successful DelPunish
 * close the owning window through myPageW, which the caller must assign first.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;

namespace PelroLor.ViewModels
{
    internal class PunishDViewModel : BindableBase
    {
        private string errMsg;
        private string userType;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }
        /// <summary>
        /// The owning window. Nothing in this class assigns it, so whoever creates the view model
        /// must set it before OnEscape or a successful DelPunish calls Close on it.
        /// </summary>
        public PunishD myPageW;
        public PunishDViewModel(string _oId, string _Id)
        {
            OId = _oId;
            Id = _Id;
            UserType = LoginInfo.CurrentUser.UserType;
            // GetPunish contains no await, so its request finishes and the bound properties are
            // filled before the constructor continues. The returned Task is not kept.
            GetPunish();
            MyEscape = new DelegateCommand<object>(OnEscape);
        }
        public DelegateCommand<object> MyEscape { get; set; }
        void OnEscape(object cmdParams)
        {
            myPageW.Close();
        }
        private string illegaldesign;
        public string illegal_design
        {
            get { return illegaldesign; }
            set { SetProperty(ref illegaldesign, value); }
        }
        private string createtime;
        public string create_time
        {
            get { return createtime; }
            set { SetProperty(ref createtime, value); }
        }
        private string designernick_name;
        public string designer_nick_name
        {
            get { return designernick_name; }
            set { SetProperty(ref designernick_name, value); }
        }
        private string pResaon;
        public string PResaon
        {
            get { return pResaon; }
            set { SetProperty(ref pResaon, value); }
        }
        private string pResult;
        public string PResult
        {
            get { return pResult; }
            set { SetProperty(ref pResult, value); }
        }
        private string pContent;
        public string PContent
        {
            get { return pContent; }
            set { SetProperty(ref pContent, value); }
        }
        private string pAmount;
        public string PAmount
        {
            get { return pAmount; }
            set { SetProperty(ref pAmount, value); }
        }
        private string pDes;
        public string PDes
        {
            get { return pDes; }
            set { SetProperty(ref pDes, value); }
        }
        private string oId;
        public string OId
        {
            get { return oId; }
            set { SetProperty(ref oId, value); }
        }
        private string id;
        public string Id
        {
            get { return id; }
            set { SetProperty(ref id, value); }
        }
        private string imgs;
        public string Imgs
        {
            get { return imgs; }
            set { SetProperty(ref imgs, value); }
        }
        private string poses;
        public string Poses
        {
            get { return poses; }
            set { SetProperty(ref poses, value); }
        }
        /// <summary>
        /// Deletes the record identified by Id. A response code of 0 shows the server's message and
        /// leaves the window open. Any other code shows a success box and closes myPageW. The
        /// returned string is empty on every path.
        /// </summary>
        public async Task<string> DelPunish()
        {
            ErrMsg = "";
            HttpValid.Init();
            string port = "/pc/designer/delPunish";
            int timeout = 30;
            string[] k = new string[] { "id" };
            string[] v = new string[] { Id };
            string body = FunctionHelp.f_get_postbody(k, v);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(port, LoginInfo.CurrentUser.post_token, body, timeout);
            }
            catch (Exception ex)
            {
                // A thrown request becomes an error Result carrying the exception text, so the
                // code check below still runs.
                res = Result.Error("删除失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                FunctionHelp.ShowMsgBox(res.msg);
            }
            else
            {
                FunctionHelp.ShowMsgBox("删除成功！");
                myPageW.Close();
            }
            return "";
        }
        /// <summary>
        /// Fetches one punishment and copies its fields into the bound properties, replacing
        /// whatever they held.
        /// </summary>
        private async Task<string> GetPunish()
        {
            ErrMsg = "";
            HttpValid.Init();
            string port = "/pc/designer/getPunishDetail";//getPunishDetail
            int timeout = 30;
            string[] k = new string[] { "oid" };
            string[] v = new string[1];
            // Id "0" means no record id is known, so the lookup falls back to the order id under
            // the key "oid"; otherwise the key becomes "id". For example, Id "0" with OId "15"
            // posts oid=15, while Id "7" posts id=7 and ignores OId.
            if (Id != "0")
            {
                k[0] = "id";
                v[0] = Id;
            }
            else v[0] = OId;
            string body = FunctionHelp.f_get_postbody(k, v);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(port, LoginInfo.CurrentUser.post_token, body, timeout);
                if (res != null)
                {//若在线 重新加载数据
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        // res.data is serialized and parsed again to turn the loosely typed
                        // payload into a Violation.
                        Violation ginfo = JsonConvert.DeserializeObject<Violation>(JsonConvert.SerializeObject(res.data));
                        if (ginfo != null)
                        {
                            PResaon = ginfo.cause;
                            PResult = ginfo.result;
                            PContent = ginfo.content;
                            PAmount = ginfo.money;
                            illegal_design = ginfo.type;
                            designer_nick_name = ginfo.designer_nick_name;
                            create_time = ginfo.create_time;
                            // Id is replaced by the id the server returns, so a record found by
                            // oid gets its own id for a later DelPunish.
                            Id = ginfo.id;
                            // Both strings are reset first, so a record without images shows empty
                            // values rather than those of an earlier load.
                            Poses = "";
                            Imgs = "";
                            if (ginfo.imgs != null)
                            {
                                foreach (VioImg img in ginfo.imgs)
                                {
                                    // A comma goes before every entry after the first, and both
                                    // strings grow together so their positions match. Images (path
                                    // a, id 3) and (path b, id 4) give Poses "a,b" and Imgs "3,4".
                                    if (Poses != "")
                                    {
                                        Poses += ",";
                                        Imgs += ",";
                                    }
                                    Poses += img.filepath;
                                    Imgs += img.id;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取失败！" + ex.Message);
            }
            // Code 0 marks failure. Its message goes to ErrMsg for the view to show; no message
            // box is raised here.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
            }
            return "";
        }
    }
}
