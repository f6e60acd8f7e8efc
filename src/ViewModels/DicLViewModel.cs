/*
 * Lists dictionaries one page at a time, with keyword search, editing, saving and deleting, and
 * opens a second window for a chosen dictionary's data entries. Button presses reach OnCmd, which
 * dispatches on the sender's Name. Mypro holds the dictionary being edited; SetLevel and DelLevel
 * post it to the server, and GetDicS fills DicS from the list endpoint. The form's state moves
 * between Mypro, IsEdit and the paging properties, and the window's grid refresh is called after
 * searches, saves and deletes.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.ViewModels
{
    class DicLViewModel : BindableBase
    {
        private string errMsg;

        /// <summary>
        /// Search text set by btnSearch and appended unchanged to the list URL.
        /// </summary>
        public string keywords { get; set; }
       

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        /// <summary>
        /// Must be set before commands fire, because OnCmd casts it to DicL and also passes it as
        /// the owner for the data window.
        /// </summary>
        public Window myPage;

        /// <summary>
        /// "1" while an existing row is being edited; set back to "0" only after a successful save.
        /// </summary>
        private string isEdit = "0";
        public string IsEdit
        {
            get { return isEdit; }
            set
            {
                SetProperty(ref isEdit, value);
            }
        }

        private DicM mypro;
        private DicM[] dicS;

       

        public DicM Mypro
        {
            get { return mypro; }
            set { SetProperty(ref mypro, value); }
        }
        public DicM[] DicS
        {
            get { return dicS; }
            set
            {
                SetProperty(ref dicS, value);
            }
        }


        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }
        /// <summary>
        /// Resets the current Mypro in place rather than replacing it, so a new dictionary starts
        /// with id "0", status "1" and sort "10".
        /// </summary>
        public void InitMypro()
        {
            if (Mypro == null)
            {
                Mypro = new DicM();
            }
            Mypro.name = "";
            Mypro.type = "";
            Mypro.status = "1";
            Mypro.desc = "";
            Mypro.sort = "10";
            Mypro.id = "0";
        }

        /// <summary>
        /// PageSize 8 must be set before GetDicS(0) runs in the constructor, because the URL uses
        /// it. The first load fetches page 1.
        /// </summary>
        public DicLViewModel()
        {
            PageSize = 8;
            PageCur = 1;
            InitMypro();
            GetDicS(0);
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }
        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }
        public int PageSize { get; set; }
        public int PageCur { get; set; }
        /// <summary>
        /// Reflection reads the sender's Name, so buttons are told apart only by their Name values.
        /// An unknown name falls through the switch and does nothing.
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
                    // A new keyword search always restarts at page 1.
                    PageCur = 1;
                    this.keywords = args.Parameter.ToString();
                    (this.myPage as DicL).DgRefresh(1);
                    break;
                case "btnUpdate":
                    var UpdateButton = args.Sender as Button;
                    var UpdateData = ((FrameworkElement)UpdateButton).DataContext;
                    // The row object itself becomes Mypro, so form edits write straight into that
                    // grid row.
                    this.Mypro = (DicM)UpdateData;
                    IsEdit = "1";
                    break;
                case "btnDel":
                    var DelButton = args.Sender as Button;
                    var DelData = ((FrameworkElement)DelButton).DataContext;
                    this.Mypro = (DicM)DelData;
                    bool? res = FunctionHelp.showConfirmRed("确定删除吗？", null, args.Sender);
                    // Only false cancels; a null or true result from the dialog proceeds.
                    if (res == false) return;
                    // The grid is refreshed after this call whatever DelLevel returns.
                    this.DelLevel(); 
                    (this.myPage as DicL).DgRefresh(1);
                    break;
                case "btnSave":
                    FunctionHelp.preventSec(args.Sender, false);
                    if (this.SetLevel()== false) 
                    {
                        FunctionHelp.preventSec(args.Sender, true);
                        return;
                    }
                    // Called with true both here and on the failure path, so the button state is
                    // reversed on either outcome.
                    FunctionHelp.preventSec(args.Sender, true);
                     (this.myPage as DicL).DgRefresh(0);
                    IsEdit = "0";
                    break;
                // Builds a DicDL window from the id in args.Parameter and the type in the button's
                // Tag. int.Parse throws if the parameter is not an integer.
                case "btnData":
                    var DataButton = args.Sender as Button;
                    var dataType = DataButton.Tag.ToString();
                    FunctionHelp.showInfo2(new DicDL(int.Parse(args.Parameter.ToString()), dataType), this.myPage);
                    break;
            }
        }
  


        /// <summary>
        /// Sends the six Mypro fields to the add endpoint. An exception is wrapped as an error
        /// Result so it follows the same failure branch.
        /// </summary>
        public bool SetLevel()
        {
            if (this.keywords == null) this.keywords = "";
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/dict/add";
            string[] keys = { "id", "name", "type", "status", "sort", "desc" };
            // Each value must sit at the same index as its key in keys.
            string[] vals = { this.Mypro.id, this.Mypro.name, this.Mypro.type, this.Mypro.status, this.Mypro.sort, this.Mypro.desc };
            string reqbody = FunctionHelp.f_get_postbody(keys, vals);
            int timeout = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, reqbody, timeout);
            }
            catch (Exception ex)
            {
                res = Result.Error("提交失败！" + ex.Message);
            }
            // A code of 0 counts as failure and returns false, which leaves IsEdit at "1" so the
            // form stays open.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return false;
            }

            FunctionHelp.ShowMsgBox("提交成功!", 2);
            return true;
        }

        /// <summary>
        /// Posts only Mypro.id to the delete endpoint and shows a success or failure message box.
        /// </summary>
        public bool DelLevel()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/dict/del";
            string[] keys = { "id" };
            string[] vals = { this.Mypro.id };
            string reqbody = FunctionHelp.f_get_postbody(keys, vals);
            int timeout = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, reqbody, timeout);
            }
            catch (Exception ex)
            {
                res = Result.Error("删除失败！" + ex.Message);
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return false;
            }

            FunctionHelp.ShowMsgBox("删除成功!", 2);
            return true;
        }
        /// <summary>
        /// Passing 0 reuses the current PageCur, and a PageCur of 0 is raised to 1. With PageSize
        /// 8, passing 3 requests size=8&amp;page=3.
        /// </summary>
        public int GetDicS(int pageCur)
        {

            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0) PageCur = 1;

            ErrMsg = "";
            HttpValid.Init();
            // No type filter is sent here, unlike the data-entry list.
            string url = "/admin/dict/dictlist?size=" + PageSize+"&page="+ PageCur+"&keywords="+keywords ;
            int timeout = 30;
            int totalPage = 0;
            Result res = null;
            try
            {
                res = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeout);
                // Emptied first, so DicS stays empty unless the response is accepted.
                DicS = new DicM[] { };
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    // A serialize-then-deserialize round trip turns the untyped res.data into
                    // PageList and then into DicM[].
                    var str = JsonConvert.SerializeObject(res.data);
                    var obj = JsonConvert.DeserializeObject<PageList>(str);
                    totalPage = obj.total;
                    str = JsonConvert.SerializeObject(obj.data);
                    DicS = JsonConvert.DeserializeObject<DicM[]>(str);
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取列表失败！" + ex.Message);
                return 0;
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return 0;
            }
            return totalPage;
        }
    }
}
