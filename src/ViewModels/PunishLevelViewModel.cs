/*
 * Edits the list of punishment levels that the server keeps inside one configuration entry.
 * GetLevels reads the configuration index, picks the entry named "designer_violation", and keeps
 * its content in DesConts and its levels in Levels. Button commands change Levels in memory, and
 * SetLevel then writes the whole array back under DesConts.id. GetLevels must therefore have found
 * the entry before any save or delete. Mypro holds the level being added or edited, and IsEdit is
 * a "0"/"1" string flag for the edit form.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;
namespace PelroLor.ViewModels
{
    internal class PunishLevelViewModel : BindableBase
    {
        private string errMsg;
        /// <summary>
        /// Search text taken from the btnSearch parameter; SetLevel turns null into an empty
        /// string.
        /// </summary>
        public string keywords { get; set; }

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        public string IsEdit
        {
            get { return isEdit; }
            set { SetProperty(ref isEdit, value); }
        }
        public Window myPage;
        /// <summary>
        /// Starts as "0". btnUpdate sets it to "1", and a successful btnSave sets it back to "0".
        /// </summary>
        private string isEdit = "0";
        private PunishLv mypro;
        public PunishLv Mypro
        {
            get { return mypro; }
            set { SetProperty(ref mypro, value); }
        }

        private PunishLv[] levels;
        public PunishLv[] Levels
        {
            get { return levels; }
            set { SetProperty(ref levels, value); }
        }
        private PunishCont desConts;
        public PunishCont DesConts
        {
            get { return desConts; }
            set { SetProperty(ref desConts, value); }
        }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }
        /// <summary>
        /// Blanks the fields of Mypro and marks it with add = "1", which btnSave reads as "append
        /// to Levels". An existing Mypro object is reused rather than replaced, and amount starts
        /// at "0".
        /// </summary>
        public void InitMypro()
        {
            if (Mypro == null)
                Mypro = new PunishLv();
            Mypro.add = "1";//新增
            Mypro.name = "";
            Mypro.key = "";
            Mypro.resaon = "";
            Mypro.result = "";
            Mypro.content = "";
            Mypro.amount = "0";

        }
        public PunishLevelViewModel()
        {
            PageSize = 8;
            PageCur = 1;
            InitMypro();
            // Loads the levels at construction. Passing 0 keeps the PageCur of 1 set just above.
            GetLevels(0);
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }
        void OnEscape(object cmdParams)
        {
            myPage.Close();
        }
        public int PageSize { get; set; }
        public int PageCur { get; set; }
        /// <summary>
        /// Dispatches on the sender's Name property, read by reflection. A sender without such a
        /// property, or with an unknown name, leaves the method with nothing done.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            var parameter = (ExCommandParameter)cmdParams;
            var cmdName = string.Empty;
            foreach (var info in parameter.Sender.GetType().GetProperties())
            {
                if (info.Name != "Name") continue;
                cmdName = info.GetValue(parameter.Sender).ToString();
                break;
            }
            if (cmdName == "btnSearch") { PageCur = 1; keywords = parameter.Parameter.ToString(); (myPage as Views.PunishLevel).DgRefresh(1); }
            else if (cmdName == "btnUpdate")
            {
                // Mypro becomes the level bound to the clicked button, so form edits act on that
                // object.
                var ctrl = (parameter.Sender as System.Windows.Controls.Button).DataContext;
                Mypro = (PunishLv)ctrl;
                IsEdit = "1";
            }
            else if (cmdName == "btnDel")
            {
                var ctrl = (parameter.Sender as System.Windows.Controls.Button).DataContext;
                Mypro = (PunishLv)ctrl;
                // Nothing changes if the confirmation is declined.
                if (FunctionHelp.showConfirmRed("确定删除吗？", null, parameter.Sender) == false) return;
                // The level is removed from Levels before the save. The removal stays in memory
                // even when SetLevel fails, and the view refreshes only on success.
                Levels = ImTools.ArrayTools.Remove(Levels, Mypro);
                if (!SetLevel()) return;
                (myPage as Views.PunishLevel).DgRefresh(1);
            }
            else if (cmdName == "btnSave")//保存设置
            {
                // preventSec is called with false before the request and with its default argument
                // afterwards, on both the failure and the success path.
                FunctionHelp.preventSec(parameter.Sender, false);
                // A non-empty add marks a new level from InitMypro. It is appended once, and
                // clearing add keeps a second save from appending it again.
                if (!string.IsNullOrEmpty(Mypro.add))
                {
                    Levels = ImTools.ArrayTools.Append(Levels, Mypro);
                    Mypro.add = "";
                }
                if (!SetLevel()) {FunctionHelp.preventSec(parameter.Sender);return;  }
                FunctionHelp.preventSec(parameter.Sender);
                (myPage as Views.PunishLevel).DgRefresh(0);
                IsEdit = "0";
            }
        }

        /// <summary>
        /// Posts the whole Levels array, serialized, together with DesConts.id to the configuration
        /// edit endpoint. Code 0 shows the server message and returns false; any other code shows a
        /// success box and returns true. DesConts is set only by GetLevels.
        /// </summary>
        public bool SetLevel()
        {
            if (keywords == null) keywords = ""; ErrMsg = ""; HttpValid.Init();
            string port = "/admin/conf/edit";
            string[] k = new string[] { "id", "data" };
            string[] v = new string[2];
            v[0] = DesConts.id;
            v[1] = FunctionHelp.SerializeObject(Levels);
            string body = FunctionHelp.f_get_postbody(k, v);
            int timeout = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(port, LoginInfo.CurrentUser.post_token, body, timeout);
            }
            catch (Exception ex)
            {
                res = Result.Error("提交失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(ErrMsg);
                return false;
            }
            FunctionHelp.ShowMsgBox("提交成功!");

            return true;
        }
        public bool DelLevel() { return true; }

        /// <summary>
        /// A pageCur of 0 keeps the current page, and a PageCur of 0 is raised to 1. With PageSize
        /// 8 and page 2, the request goes to "/admin/conf/index?size=8&amp;page=2".
        /// </summary>
        public int GetLevels(int pageCur)
        {
            if (pageCur != 0) PageCur = pageCur;
            if (PageCur == 0) PageCur = 1;
            ErrMsg = "";
            HttpValid.Init();
            string port = "/admin/conf/index?size=" + PageSize.ToString() + "&page=" + PageCur.ToString();
            int timeout = 30;
            int total = 0;
            Result res = null;
            try
            {
                res = HttpValid.HttpGet(port, LoginInfo.CurrentUser.post_token, timeout);
                // Levels is emptied before parsing, so an offline response or a missing
                // "designer_violation" entry leaves an empty list rather than the previous one.
                Levels = new PunishLv[0];
                if (res != null)
                {//若在线 重新加载数据
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string s = JsonConvert.SerializeObject(res.data);
                        // Of all configuration entries returned, only the first one named
                        // "designer_violation" is used, through ImTools' FindFirst.
                        var hs = ImTools.ArrayTools.FindFirst<PunishData>(JsonConvert.DeserializeObject<PunishData[]>(s), item => item.name == "designer_violation");
                        if (hs != null)
                        {
                            DesConts = hs.content;
                            // DesConts.data is serialized again and parsed as the PunishLv array.
                            s = FunctionHelp.SerializeObject(DesConts.data);
                            Levels = JsonConvert.DeserializeObject<PunishLv[]>(s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception returns at once, so ErrMsg is not set on this path.
                res = Result.Error("获取列表失败！" + ex.Message);
                return 0;
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return 0;
            }
            return total;

        }


    }
}
