/*
 * Pages through a doctor list with keyword search and lets the user add or delete doctors. OnCmd
 * dispatches button presses by the sender's Name. SaveDoctor and DelDoctor post to the server and
 * then ask the window to refresh its grid, and GetDoctor loads a page into Docs. Paging and
 * keywords are shared properties that GetDoctor reads.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PelroLor.ViewModels
{
    class DoctorLViewModel : BindableBase
    {
        private string patient_name;
        public string Patient_name
        {
            get { return patient_name; }
            set { SetProperty(ref patient_name, value); }
        }
        public string OId { get; set; }
        public string IsReturn { get; set; }
        /// <summary>
        /// The constructor does not set this, so it starts at 0 until btnSearch or GetDoctor
        /// assigns it.
        /// </summary>
        public int PageCur { get; set; }

        public int PageSize { get; set; }

        public string keywords { get; set; }
        public string Status { get; set; }
        public OrderInfo[] orderInfo { get; set; }

        private DocInfo[] docs;
        public DocInfo[] Docs { get => docs; set => SetProperty(ref docs, value); }

        private string errMsg;

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        /// <summary>
        /// Cast to DoctorL after saves, deletes and searches, so it must hold that window before
        /// those run.
        /// </summary>
        public Window myPage;
        public DelegateCommand<object> MyCmd { get; set; }

        public ArrayList mySelVal = new ArrayList();
        private string selCheck = "";
        public string SelCheck
        {
            get { return selCheck; }
            set
            {
                SetProperty(ref selCheck, value);
            }
        }

        private string myTitle = "";
        public string MyTitle
        {
            get { return myTitle; }
            set
            {
                SetProperty(ref myTitle, value);
            }
        }



        public DelegateCommand<object> MyEscape { get; set; }
        /// <summary>
        /// Only the page size and commands are set up here; unlike the dictionary lists, nothing is
        /// loaded at construction.
        /// </summary>
        public DoctorLViewModel()
        {
            PageSize = 10;
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }
        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }
        /// <summary>
        /// Reads the sender's Name by reflection and dispatches on it; a control with no matching
        /// name does nothing.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            var args = (ExCommandParameter)cmdParams;
            string controlName = string.Empty;
            var props = args.Sender.GetType().GetProperties();
            foreach (var itemProp in props)
            {
                if (itemProp.Name == "Name")
                {
                    controlName = itemProp.GetValue(args.Sender).ToString();
                    break;
                }
            }
            switch (controlName)
            {
                case "btnSearch":
                    PageCur = 1;
                    this.keywords = args.Parameter.ToString();
                    (this.myPage as DoctorL).DgRefresh(1);
                    break;
                case "btnDel":
                    // Only a true result from the dialog deletes. args.Parameter carries the id of
                    // the doctor to delete.
                    if (FunctionHelp.showConfirm("确定要删除该记录吗?", args.Sender) == true)
                    {
                        DelDoctor(args.Parameter.ToString());
                    }
                    break;
            }
        }

        /// <summary>
        /// Has no await, so the whole body runs on the caller's thread before the returned Task
        /// completes. The current user's id is sent as pid.
        /// </summary>
        public async Task<string> SaveDoctor(string name,string phone)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/doctor/add";
            int timeout = 30;

            string[] keys = { "pid", "name", "phone" };
            string[] vals = { LoginInfo.CurrentUser.id.ToString(), name,phone };
            string reqbody = FunctionHelp.f_get_postbody(keys, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, reqbody, timeout);
                // Only success and exceptions show a message; a non-success code shows nothing.
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    FunctionHelp.ShowMsgBox("添加成功！", 1);
                }

            }
            catch (Exception ex)
            {
                res = Result.Error("保存失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(res.msg, 1);
            }
            (this.myPage as DoctorL).DgRefresh(1);
            return "";
        }
        /// <summary>
        /// Works like SaveDoctor, but posts only the id; the grid refresh runs whether or not the
        /// delete succeeded.
        /// </summary>
        public async Task<string> DelDoctor(string id)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/doctor/del";
            int timeout = 30;

            string[] keys = { "id"};
            string[] vals = { id };
            string reqbody = FunctionHelp.f_get_postbody(keys, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, reqbody, timeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    FunctionHelp.ShowMsgBox("删除成功！", 1);
                }

            }
            catch (Exception ex)
            {
                res = Result.Error("删除失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(res.msg, 1);
            }
            (this.myPage as DoctorL).DgRefresh(1);
            return "";
        }

        /// <summary>
        /// Matches the JSON shape of the list response so res.data can be read back into typed
        /// fields.
        /// </summary>
        private class DoctorRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public DocInfo[] data { get; set; }
        }
        /// <summary>
        /// A nonzero pageCur replaces PageCur. There is no raise of 0 to 1 here, so page=0 is sent
        /// if nothing has set PageCur. It returns obj.total, or 0 on failure.
        /// </summary>
        public int GetDoctor(int pageCur)
        {
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }

            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/doctor/list?keyword=" + keywords + "&size=" + PageSize + "&page=" + PageCur;
            int timeout = 30;
            int totalCount = 0;
            Result res = null;
            try
            {
                res = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeout);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var str = Newtonsoft.Json.JsonConvert.SerializeObject(res.data);
                    var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<DoctorRes>(str);
                    totalCount = obj.total;
                    // Docs is replaced only on an accepted response; otherwise the previous rows
                    // stay.
                    Docs = obj.data;
                }

            }
            catch (Exception ex)
            {
                res = Result.Error("获取医生列表失败！" + ex.Message);
                return 0;
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return 0;
            }
            return totalCount;
        }
    }
}
