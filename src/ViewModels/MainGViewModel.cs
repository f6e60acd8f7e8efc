/*
 * View model for the main window. The constructor fills the bound properties with defaults and the
 * current login, then hands MsgInit and GetUser to FunctionHelp.InvokeAsyncMethod. MsgInit loads
 * the scrolling tip text that matches the user type. GetUser loads one page of operators into
 * User1. CheckLoaded needs mywin to be set, and it attaches a one-time bottom-of-scroll handler to
 * the current tab's list. CloseMain posts an is_reset flag to the server.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelroLor.ViewModels
{
    internal class MainGViewModel : BindableBase
    {
        #region 界面属性集----------------------------------
        /// <summary>
        /// CheckLoaded uses TabIndex to find the list control by name as "List" + TabIndex, so 1
        /// looks up "List1".
        /// </summary>
        int tabIndex;
        public int TabIndex
        {
            get { return tabIndex; }
            set { SetProperty(ref tabIndex, value); }
        }
        string msgTips;
        public string MsgTips
        {
            get { return msgTips; }
            set { SetProperty(ref msgTips, value); }
        }
        public DelegateCommand<object> MyCmd { get; set; }
        /// <summary>
        /// MsgInit compares UserType as a string code: "1" and "2" pick their own tips, and any
        /// other value falls to the default tips.
        /// </summary>
        string userType;        
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }
        /// <summary>
        /// GetUser sends OperatorType as the user_type query value; the constructor sets it to "4".
        /// </summary>
        string operatorType;
        public string OperatorType
        {
            get { return operatorType; }
            set { SetProperty(ref operatorType, value); }
        }        
        UserInfo[] user1;
        public UserInfo[] User1
        {
            get { return user1; }
            set { SetProperty(ref user1, value); }
        }
        int busy;
        public int Busy
        {
            get { return busy; }
            set { SetProperty(ref busy, value); }
        }
        int exitCode;
        public int ExitCode
        {
            get { return exitCode; }
            set { SetProperty(ref exitCode, value); }
        }
        string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        /// <summary>
        /// CurPage is sent as the page query value in GetUser, starting at 1.
        /// </summary>
        int curPage;
        public int CurPage
        {
            get { return curPage; }
            set { SetProperty(ref curPage, value); }
        }
        public string MyName { get; set; }
        #endregion
        /// <summary>
        /// CheckLoaded calls FindName on this window, so it must be assigned before that call.
        /// </summary>
        public Window mywin;
        
        public MainGViewModel() {         
            MyCmd = new DelegateCommand<object>(OnCmd);
            User1 = null;
            OperatorType = "4";
            TabIndex = 1;
            CurPage = 1;
            // LoginInfo.CurrentUser must already be set, because its UserType, name and post_token
            // are read here and in every request.
            UserType = LoginInfo.CurrentUser.UserType;
            MyName = "欢迎您！" + LoginInfo.CurrentUser.name;
            // Both loaders read UserType, OperatorType and CurPage, so those properties are
            // assigned before these calls.
            FunctionHelp.InvokeAsyncMethod<string>(MsgInit);     
            FunctionHelp.InvokeAsyncMethod<string>(GetUser);
        }
        //获取消息提示
        public async Task<string> MsgInit()
        {            
            // Clearing first means a failed request leaves empty tips rather than the previous
            // text.
            MsgTips = "";
            HttpValid.Init();
            string url = "/api/index/index";
            int timeout = 30;
            string[] strkeys = { "type" };
            string[] strvalues = { "2" };
            string strBody = FunctionHelp.f_get_postbody(strkeys, strvalues);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, strBody, timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    // Serializing result.data and deserializing it again turns the loosely typed
                    // payload into an AlertNum.
                    AlertNum mydata = JsonConvert.DeserializeObject<AlertNum>(JsonConvert.SerializeObject(result.data));
                    switch (this.UserType)
                    {
                        case "1":   //设计师
                            MsgTips = mydata.designer_tips;
                            break;
                        case "2":   //工厂
                            MsgTips = mydata.factory_tips;
                            break;
                        default:    //运营
                            MsgTips = mydata.tips;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error result is kept only in the local variable, so callers get "" whether
                // or not the request worked.
                result = Result.Error("获取滚动消息失败！" + ex.Message);
            }
            return "";
        }
        class UserRes 
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public UserInfo[] data { get; set; }
        }
        //获取操作员
        public async Task<string> GetUser()
        {
            // Resetting to an empty array means a failed request shows no rows rather than the
            // previous page.
            User1 = new UserInfo[0];
            ErrMsg = "";
            int pagesize = 20;    //每页数量
            HttpValid.Init();
            // For example, OperatorType "4" and CurPage 1 give
            // "/api/operater/getList?user_type=4&size=20&page=1".
            string url = "/api/operater/getList?user_type=" + this.OperatorType + "&size=" + pagesize.ToString() + "&page=" + this.CurPage.ToString();
            int timeout = 30;
            int total = 0;
            Result result = null;
            try
            {
                result = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    UserRes mydata = JsonConvert.DeserializeObject<UserRes>(JsonConvert.SerializeObject(result.data));
                    total = mydata.total;
                    // The page replaces User1 as a whole; rows are not appended.
                    User1 = mydata.data;
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取操作员列表失败！" + ex.Message);
                // On an exception the method returns "0" and ErrMsg stays empty.
                return "0";
            }
            // A code of 0 puts the server message in ErrMsg and returns "0". Otherwise the total
            // is returned as text, and it stays 0 unless the data was parsed.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "0";
            }
            return total.ToString();
        }
        //页面绑定事件
        public void CheckLoaded()
        {            
            DependencyObject mylst = mywin.FindName("List" + TabIndex.ToString()) as DependencyObject;
            if (mylst != null)
            {
                ScrollViewer? CurScrollViewer = FunctionHelp.FindChildOfType<ScrollViewer>(mylst);
                if (CurScrollViewer != null)
                {                    
                    // The Tag marks a ScrollViewer that already has the handler, so repeated
                    // CheckLoaded calls do not add it twice.
                    if (CurScrollViewer.Tag==null)
                    {
                        CurScrollViewer.Tag = "1";
                        CurScrollViewer.ScrollChanged += (a, b) =>
                        {
                            // The handler fires once the offset reaches the scrollable height, for
                            // example offset 400 with ScrollableHeight 400. Any scroll change
                            // while at the bottom runs it again.
                            if (CurScrollViewer.VerticalOffset >= CurScrollViewer.ScrollableHeight)
                            {
                                // The list's Tag is expected to hold a DependencyProperty, which
                                // GetAtEndCommand uses to fetch the command from the list.
                                ICommand command = FunctionHelp.GetAtEndCommand(mylst, (mylst as ListBox)!.Tag as DependencyProperty);
                                if (command != null)
                                {
                                    command.Execute(null);
                                }
                            }
                        };
                    }                    
                }
            }
        }
        //关闭窗口
        public void CloseMain(string isrest)
        {
            HttpValid.Init();
            string url = "/pc/user/update";
            int timeout = 30;
            string[] strkeys = { "is_reset" };
            // isrest is passed through unchanged as the is_reset form value.
            string[] strvalues = { isrest };
            string strBody = FunctionHelp.f_get_postbody(strkeys, strvalues);
            try
            {
                // The response is not examined, and the error result in the catch is discarded.
                HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, strBody, timeout);
            }
            catch (Exception ex)
            {
                Result.Error("设计用户状态失败！" + ex.Message);
            }
        }
       
        private void OnCmd(object cmdParams)
        {
            // A null parameter casts to null and returns early.
            ExCommandParameter? eob = (ExCommandParameter)cmdParams;
            if (eob == null) return;
            string strName = string.Empty;
            // Reflection looks for a property named Name on the sender and keeps its text in
            // strName.
            foreach (PropertyInfo o in eob.Sender.GetType().GetProperties())
            {
                if (o.Name == "Name")
                {
                    strName = o.GetValue(eob.Sender).ToString();
                    break;
                }
            }
        }
    }
}
