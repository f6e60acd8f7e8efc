/*
 * Backs the form for adding or editing one punishment. The constructor starts GetViolation, which
 * loads the configured violation types into MyWgpd. When Id is not "0", the constructor also loads
 * the existing record through GetPunish. The form fields are bound strings: SetPunish posts them
 * as a new record keyed by OId, and EditPunish posts them as a change to record Id. Id "0" marks a
 * new record throughout, deciding both whether GetPunish runs and whether GetViolation fills the
 * form with defaults.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static PelroLor.Utils.FunctionHelp;

namespace PelroLor.ViewModels
{
    internal class PunishViewModel : BindableBase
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
        /// Comma-separated image file paths, in the same order as Imgs.
        /// </summary>
        private string poses;
        public string Poses
        {
            get { return poses; }
            set { SetProperty(ref poses, value); }
        }
        /// <summary>
        /// Comma-separated image ids in the same order as Poses. SetPunish and EditPunish send this
        /// string as "imgs".
        /// </summary>
        private string imgs;
        public string Imgs
        {
            get { return imgs; }
            set { SetProperty(ref imgs, value); }
        }
        private string illegaldesign;
        public string illegal_design
        {
            get { return illegaldesign; }
            set { SetProperty(ref illegaldesign, value); }
        
        }
        /// <summary>
        /// Violation types read from configuration. The first entry supplies the defaults for a new
        /// record.
        /// </summary>
        private VioConfig[] myWgpd;
        public VioConfig[] MyWgpd
        {
            get { return myWgpd; }
            set { SetProperty(ref myWgpd, value); }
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
      
        public PunishViewModel(string _oId, string _illegal_design, string _id)
        {
          
            OId = _oId;
            Id = _id;
            illegal_design = _illegal_design;
            UserType = LoginInfo.CurrentUser.UserType;
            // GetViolation writes defaults only when Id is "0", and GetPunish runs only when it is
            // not. The defaults and a loaded record therefore never fill the form in the same
            // construction.
            FunctionHelp.InvokeAsyncMethod<string>(GetViolation);
         
            if (Id != "0") GetPunish();
        }
        /// <summary>
        /// Loads record Id, posted as "id", into the form fields. The server's cause, money and
        /// type go to PResaon, PAmount and illegal_design. SetPunish and EditPunish send these same
        /// fields back under the same keys, so a loaded record round-trips unchanged.
        /// </summary>
        private async Task<string> GetPunish()
        {
            ErrMsg = "";
            HttpValid.Init();
            string port = "/pc/designer/getPunishDetail";//getPunishDetail
            int timeout = 30;
            string[] k = new string[] { "id" };
            string[] v = new string[1];
            v[0] = Id;
            string body = FunctionHelp.f_get_postbody(k, v);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(port, LoginInfo.CurrentUser.post_token, body, timeout);
                if (res != null)
                {//若在线 重新加载数据
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        Violation ginfo = JsonConvert.DeserializeObject<Violation>(JsonConvert.SerializeObject(res.data));
                        if (ginfo != null)
                        {
                            PResaon = ginfo.cause;
                            PResult = ginfo.result;
                            PContent = ginfo.content;
                            PAmount = ginfo.money;
                            illegal_design = ginfo.type;
                            Poses = "";
                            Imgs = "";
                            if (ginfo.imgs != null)
                            {
                                foreach (VioImg img in ginfo.imgs)
                                {
                                    // A comma goes before each entry after the first. Images (a,
                                    // 3) and (b, 4) give Poses "a,b" and Imgs "3,4".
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
            // Code 0 marks failure and only sets ErrMsg; no message box is shown.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
            }
            return "";
        }

        //设计师违规处罚添加
        public bool SetPunish()
        {
            ErrMsg = "";
            HttpValid.Init();
            string port = "/pc/designer/setPunish";
            int timeout = 30;
            string[] k = new string[] { "oid", "cause", "result", "content", "money", "type", "imgs" };
            string[] v = new string[7];
            v[0] = OId;
            v[1] = PResaon;
            v[2] = PResult;
            v[3] = PContent;
            v[4] = PAmount;          
            v[5] = illegal_design;
            v[6] = Imgs;
            string body = FunctionHelp.f_get_postbody(k, v);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(port, LoginInfo.CurrentUser.post_token, body, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        // The success text is written into res.msg, but this method does not show
                        // it.
                        res.msg = "保存成功！";
                    }
                    else { FunctionHelp.ShowMsgBox(res.msg); return false; }
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("保存失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(res.msg);
                return false;
            }
            // A null response skips both branches above and reaches this check, returning false
            // without any message.
            if (res == null)
            {
                return false;
            }
            return true;
        }
        //设计师违规处罚修改
        public bool EditPunish()
        {
            ErrMsg = "";
            HttpValid.Init();
            string port = "/pc/designer/editPunish";
            int timeout = 30;
            string[] k = new string[] { "id", "cause", "result", "content", "money", "type", "imgs" };
            string[] v = new string[7];
            v[0] = Id;
            v[1] = PResaon;
            v[2] = PResult;
            v[3] = PContent;
            v[4] = PAmount;         
            v[5] = illegal_design;//type
            v[6] = Imgs;
            string body = FunctionHelp.f_get_postbody(k, v);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(port, LoginInfo.CurrentUser.post_token, body, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        res.msg = "保存成功！";
                    }
                    else { FunctionHelp.ShowMsgBox(res.msg); return false; }
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("保存失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(res.msg);
                return false;
            }
            if (res == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Fetches the "designer_violation" configuration, whose data is a page wrapper around a
        /// VioConfig array.
        /// </summary>
        private async Task<string> GetViolation()
        {
            ErrMsg = "";
            HttpValid.Init();
            string port = "/api/index/getCofig";
            int timeout = 30;
            string[] k = new string[] { "name" };
            string[] v = new string[1];
            v[0] = "designer_violation";
            string body = FunctionHelp.f_get_postbody(k, v);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(port, LoginInfo.CurrentUser.post_token, body, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string s = JsonConvert.SerializeObject(res.data);
                        PageList pageList = JsonConvert.DeserializeObject<PageList>(s);
                        s = JsonConvert.SerializeObject(pageList.data);
                        MyWgpd = JsonConvert.DeserializeObject<VioConfig[]>(s);
                        // Defaults are copied from the first type only for a new record (Id "0").
                        // The config fields resaon, amount and name map to PResaon, PAmount and
                        // illegal_design. An empty array makes the index throw, and the catch
                        // below turns that into an error result.
                        if (MyWgpd != null && Id == "0")
                        {
                            PResaon = MyWgpd[0].resaon;
                            PResult = MyWgpd[0].result;
                            PContent = MyWgpd[0].content;
                            PAmount = MyWgpd[0].amount;
                            illegal_design = MyWgpd[0].name;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取失败！" + ex.Message);
            }
            // Code 0 sets ErrMsg only; no message box is shown.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
            }
            return "";
        }

      
    }
}
