/*
 * Drives a paged, filtered list of punishment records. Users of type "9" get a designer list
 * through GetDesigner and may filter by any designer; every other user has DesId set to their own
 * id. GetPunish builds the request from PageCur, PageSize, DesId, StartTime, EndTime and a type
 * argument, stores the rows in PunishInfo, and returns the server's total for paging. OnCmd
 * handles the search and detail buttons by calling back into the owning PunishS window held in
 * myPage.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Punish = PelroLor.Models.Punish;

namespace PelroLor.ViewModels
{
    internal class PunishSViewModel : BindableBase
    {
        private string patient_name;
        private string userType;
        /// <summary>
        /// The owning window. The caller must set it, since OnEscape closes it and OnCmd casts it
        /// to PunishS to refresh the grid or open a detail.
        /// </summary>
        public Window myPage;
        public string Patient_name
        {
            get { return patient_name; }
            set { SetProperty(ref patient_name, value); }
        }
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }

        public string OId { get; set; }
        public string IsReturn { get; set; }
        public int PageCur { get; set; }
        public int PageSize { get; set; }
        public string keywords { get; set; }
        public string Status { get; set; }
        private Punish[] punishInfo;
        public Punish[] PunishInfo
        {
            get { return punishInfo; }
            set { SetProperty(ref punishInfo, value); }
        }
        private string startTime;
        public string StartTime
        {
            get { return startTime; }
            set { SetProperty(ref startTime, value); }
        }
        private string endTime;
        public string EndTime
        {
            get { return endTime; }
            set { SetProperty(ref endTime, value); }
        }
        private string desId;
        public string DesId
        {
            get { return desId; }
            set { SetProperty(ref desId, value); }
        }
        private DesInfo[] desInfoAll;
        public DesInfo[] DesInfoAll
        {
            get { return desInfoAll; }
            set { SetProperty(ref desInfoAll, value); }
        }
        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        public DelegateCommand<object> MyCmd { get; set; }

        public ArrayList mySelVal = new ArrayList();
        private string selCheck = "";
        public string SelCheck
        {
            get { return selCheck; }
            set { SetProperty(ref selCheck, value); }
        }
        private string myTitle = "";
        public string MyTitle
        {
            get { return myTitle; }
            set { SetProperty(ref myTitle, value); }
        }
        public PunishSViewModel()
        {
            PageSize = 10;
            PageCur = 1;
            // DesId "0" and empty dates form the starting filter. For users not of type "9", DesId
            // is replaced below.
            DesId = "0";
            StartTime = "";
            EndTime = "";
            UserType = LoginInfo.CurrentUser.UserType;
            // Only user type "9" loads every designer for the filter. Other users send their own
            // id as sid in GetPunish.
            if (UserType == "9")
            {
                FunctionHelp.InvokeAsyncMethod<string>(GetDesignerAsync);
            }
            else
                DesId = LoginInfo.CurrentUser.id.ToString();
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);

        }
        /// <summary>
        /// Runs GetDesigner with an empty name, wrapped so InvokeAsyncMethod can start it.
        /// </summary>
        public async Task<string> GetDesignerAsync()
        {
            GetDesigner("");
            return "";
        }
        /// <summary>
        /// Loads page 1 with up to 2000 designers into DesInfoAll, sending keywords as "name". It
        /// shares ErrMsg with GetPunish, so each call clears the other's message.
        /// </summary>
        public void GetDesigner(string keywords)
        {
            Result res = null;
            ErrMsg = "";
            HttpValid.Init();
            string port = "/pc/audit/getDesignerPageList";
            int timeout = 30;
            string[] key = new string[] { "page", "size", "name" };
            string[] value = new string[] { "1", "2000", keywords };
            string myBody = FunctionHelp.f_get_postbody(key, value);
            try
            {
                res = HttpValid.HttpPost(port, LoginInfo.CurrentUser.post_token, myBody, timeout);
                if (res != null)
                {//若在线 重新加载数据
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string s = JsonConvert.SerializeObject(res.data);
                        // The payload is a page wrapper. Only its data array is kept here; the
                        // total is read but not stored.
                        PageList pageList = JsonConvert.DeserializeObject<PageList>(s);
                        int total = pageList.total;
                        s = JsonConvert.SerializeObject(pageList.data);
                        DesInfoAll = JsonConvert.DeserializeObject<DesInfo[]>(s);
                    }
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取设计师列表失败！" + ex.Message);
            }
            // Code 0 is failure and only sets ErrMsg; no message box is shown.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
            }
        }
        void OnEscape(object cmdParams)
        {
            myPage.Close();

        }
        public DelegateCommand<object> MyEscape { get; set; }
        /// <summary>
        /// Dispatches on the sender's Name property, read by reflection. An unrecognised name does
        /// nothing.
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
            // Search resets to page 1 and lets the view reload. btnUpdate passes "0" and the
            // command parameter to the view's OpenPunishD.
            if (cmdName == "btnSearch") { PageCur = 1; (myPage as Views.PunishS).DgRefresh(1); }//搜索  
            else if (cmdName == "btnUpdate") { PageCur = 1; (myPage as Views.PunishS).OpenPunishD("0", parameter.Parameter.ToString()); }

        }


        /// <summary>
        /// Requests one page of punishments and returns the total the server reports, or 0 on
        /// failure. A pageCur of 0 keeps the current PageCur, and ltype is sent as "type".
        /// </summary>
        public int GetPunish(int pageCur, int ltype)
        {

            if (pageCur != 0) PageCur = pageCur;
            ErrMsg = "";
            HttpValid.Init();
            string port = "/api/designer/getPunishLsit";
            // User type "9" reads from the admin endpoint; all other users read from the designer
            // endpoint.
            if (UserType == "9") port = "/admin/punish/getPunishLsit";
            int timeout = 30;
            int total = 0;
            string[] key = new string[] { "page", "size", "sid", "start_time", "end_time", "type" };
            // A PageCur of -1 asks for everything in one request: page 1 with size 100000.
            // Otherwise, for example, PageCur 3 with PageSize 10 sends page=3 and size=10.
            string[] value = { (PageCur == -1 ? 1 : PageCur).ToString(), (PageCur == -1 ? 100000 : PageSize).ToString(), DesId, StartTime, EndTime, ltype.ToString() };
            string myBody = FunctionHelp.f_get_postbody(key, value);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(port, LoginInfo.CurrentUser.post_token, myBody, timeout);
                if (res != null)
                {//若在线 重新加载数据
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string s = JsonConvert.SerializeObject(res.data);
                        PageList pageList = JsonConvert.DeserializeObject<PageList>(s);
                        total = pageList.total;
                        s = JsonConvert.SerializeObject(pageList.data);
                        // PunishInfo is replaced only on an online response. On failure it keeps
                        // the previous rows.
                        PunishInfo = JsonConvert.DeserializeObject<Punish[]>(s);
                    }
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取处罚列表失败！" + ex.Message);
                // Returns before the code check, so an exception shows no alert and leaves ErrMsg
                // empty.
                return 0;
            }
            if (res.code == 0)
            {
                // Unlike GetDesigner, a failed list load both raises an alert and fills ErrMsg.
                FunctionHelp.ShowAlert(res.msg);
                ErrMsg = res.msg;
                return 0;

            }
            return total;





        }

    }
}
