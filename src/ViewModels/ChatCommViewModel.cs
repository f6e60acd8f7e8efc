/*
 * Manages a paged list of ChatCm records in a window: it lists them, searches by keyword, edits or
 * adds one, and deletes one through the admin chat endpoints. Mypro holds the record being edited
 * and IsEdit switches the edit area between "0" and "1". The constructor loads page 1 at once.
 * Commands name the pressed button and call the ChatComm view's DgRefresh to reload the grid.
 * myPage must be assigned by the view before any command runs.
 */
using Prism.Commands;
using PelroLor.Views;
using System;
using System.Reflection;
using PelroLor.Utils;
using System.Windows.Controls;
using Prism.Mvvm;
using Newtonsoft.Json;
using PelroLor.Models;
using System.Windows;
using ImTools;

namespace PelroLor.ViewModels
{
    class ChatCommViewModel : BindableBase
    {
        private string errMsg;
        /// <summary>
        /// Search text taken from the search button's parameter and sent by GetComm. A null value
        /// concatenates as an empty string in the URL.
        /// </summary>
        public string keywords { get; set; }
        //失败信息
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        private string isEdit = "0";
        public string IsEdit { get => isEdit; set => SetProperty(ref isEdit, value); }
        /// <summary>
        /// 当前页面
        /// </summary>
        public Window myPage;
        private ChatCm mypro;
        public ChatCm Mypro { get => mypro; set => SetProperty(ref mypro, value); }
        private ChatCm[] comm;
        public ChatCm[] Comm { get => comm; set => SetProperty(ref comm, value); }
        private PunishCont desConts;
        public PunishCont DesConts { get => desConts; set => SetProperty(ref desConts, value); }

        /// <summary>
        /// 命令
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }
        /// <summary>
        /// 返回键
        /// </summary>
        public DelegateCommand<object> MyEscape { get; set; }
        /// <summary>
        /// Resets the existing instance in place. If Mypro still references a row taken from Comm
        /// by btnUpdate, that row object receives the reset values.
        /// </summary>
        public void InitMypro()
        {
            if (Mypro == null)
            {
                Mypro = new ChatCm();
            }
            Mypro.id = "0";
            Mypro.content = "";
            Mypro.sort = "10";
        }
        public ChatCommViewModel()
        {
            // Eight rows per page; GetComm(0) keeps PageCur at 1 for the first load.
            PageSize = 8;
            //当前页数
            PageCur = 1;
            InitMypro();
            GetComm(0);
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }
        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }
        /// <summary>
        /// 每页数据总数
        /// </summary>
        public int PageSize { get; set; }


        /// <summary>
        /// 当前页码
        /// </summary>
        public int PageCur { get; set; }

        /// <summary>
        /// 按钮实现
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnCmd(object cmdParams)
        {
            // Same dispatch scheme as the billing view: the sender's Name property is read through
            // reflection.
            var pa = (ExCommandParameter)cmdParams;
            string cmdname = String.Empty;
            //判断当前是什么按钮
            foreach (PropertyInfo pinfo in pa.Sender.GetType().GetProperties())
            {
                if (pinfo.Name == "Name")
                {
                    cmdname = pinfo.GetValue(pa.Sender).ToString();
                    break;
                }
            }
            switch (cmdname)
            {
                case "btnSearch":
                    PageCur = 1;
                    keywords = pa.Parameter.ToString();
                    ((ChatComm)myPage).DgRefresh(1);
                    break;
                case "btnUpdate":
                    // Mypro becomes the grid row object itself, so edits in the form change that
                    // row directly until the next reload.
                    var btnU = (Button)(pa.Sender as Button);
                    object logicItemU = ((FrameworkElement)btnU).DataContext;
                    Mypro = (ChatCm)logicItemU;
                    IsEdit = "1";
                    break;
                case "btnDel":
                    var btn = (Button)(pa.Sender as Button);
                    object logicItem = ((FrameworkElement)btn).DataContext;
                    Mypro = (ChatCm)logicItem;
                    // Returns on cancel before anything is removed locally or on the server.
                    if (FunctionHelp.showConfirmRed("确定删除吗？", null, pa.Sender) == false)
                    {
                        return;
                    }
                    // Removes the row from the local array first. DelComm then reloads the list
                    // itself on success, and the view refreshes again afterwards.
                    Comm = Comm.Remove(Mypro);
                    DelComm(pa.Parameter.ToString());
                    ((ChatComm)myPage).DgRefresh(1);
                    break;
                //保存
                case "btnSave":
                    // Called with false before the request and with true after it on both paths,
                    // so the button state is always restored.
                    FunctionHelp.preventSec(pa.Sender, false);
                    if (SetComm() == false)
                    {
                        FunctionHelp.preventSec(pa.Sender, true);
                        return;
                    }
                    FunctionHelp.preventSec(pa.Sender, true);
                    ((ChatComm)myPage).DgRefresh(0);
                    IsEdit = "0";
                    
                    break;
            }
        }

        //提交
        public bool SetComm()
        {
            if (keywords == null)
            {
                keywords = "";
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/chat/addCommon";
            string[] strParams = { "id", "content", "type", "use_type", "sort" };
            string[] strVals = new string[] { Mypro.id, Mypro.content, Mypro.type, Mypro.use_type, Mypro.sort };
            string sParas = FunctionHelp.f_get_postbody(strParams, strVals);
            int timeout = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, sParas, timeout);
            }
            catch (Exception e)
            {
                res = Result.Error("提交失败！" + e.Message);
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return false;
            }
            FunctionHelp.ShowMsgBox("提交成功!", 2);
            return true;
        }
        //删除
        public bool DelComm(string delId)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/chat/delCommon";
            string[] strParams = { "id" };
            string[] strVals = new string[] { delId };
            string sParas = FunctionHelp.f_get_postbody(strParams, strVals);
            int timeout = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, sParas, timeout);
            }
            catch (Exception e)
            {
                res = Result.Error("删除失败！" + e.Message);
            }
            if (res.code == 0)
            {
                FunctionHelp.ShowMsgBox(res.msg, 2);
            }
            else
            {
                FunctionHelp.ShowMsgBox("删除成功！", 2);
                GetComm(0);
            }
            return true;
        }
        //获取表单
        public int GetComm(int pageCur)
        {
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0)
            {
                PageCur = 1;
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/chat/getCommonList?size=" + PageSize.ToString() + "&page=" + PageCur.ToString() + "&keywords=" + keywords;
            int timeout = 30;
            int total = 0;
            Result res = null;
            try
            {
                res = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeout);
                // Emptied before parsing, so a rejected response leaves an empty grid rather than
                // the previous page.
                Comm = new ChatCm[0];
                if (res != null&&FunctionHelp.CheckOnLine(res.code))
                {
                    string js = JsonConvert.SerializeObject(res.data);
                    PageList resPage = JsonConvert.DeserializeObject<PageList>(js);
                    total = resPage.total;
                    js = JsonConvert.SerializeObject(resPage.data);
                    Comm = JsonConvert.DeserializeObject<ChatCm[]>(js);
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取列表失败！" + e.Message);
                // Returns at once, so an exception leaves ErrMsg empty and shows no message.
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
