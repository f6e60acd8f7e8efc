/*
 * Drives the user settings window, a menu of buttons whose clicks navigate the UserSetFrame inside
 * mywin to a page under ../Views/. OnCmd reads the clicked button's Name and rewrites the page
 * parameter of btnRelCompany according to UserType. It then hands off to OnTagB, which moves the
 * "1" Tag marker from the previous button to the clicked one before UrlDirect navigates. mywin
 * must be assigned before any command runs, since the escape command closes it and every control
 * lookup searches it.
 */
using System.Reflection;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;

using System.Windows.Controls;
using System.Windows;


namespace PelroLor.ViewModels
{
    internal class UserSetViewModel : BindableBase
    {
        private int order_num;
        private string userType;
        private UserInfo myInfo;
        private string isShow;
        private string workPlatUrl;
        private AlertNum resultOld;
        private string errMsg;
        private AuditInfo[] auditors;
        /// <summary>
        /// Window hosting the menu and the frame; the constructor does not set it, so it must be
        /// assigned from outside.
        /// </summary>
        public Window mywin;
        private Frame UserSetObj;
        private Frame rightObj;
        public DelegateCommand<object> MyCmd { get; set; }
        /// <summary>
        /// 设置菜单当前选定对象
        /// </summary>
        public Button lastMenu { get; set; }
        /// <summary>
        /// 当前选定的设置类型对象
        /// </summary>
        public Button lastB { get; set; }
        public int AuditNum { get; set; }
        public int OrderNum
        {
            get { return order_num; }
            set
            {
                SetProperty<int>(ref order_num, value, "OrderNum");
            }
        }
        public string UserType
        {
            get { return userType; }
            set
            {
                SetProperty<string>(ref userType, value, "UserType");
            }
        }
        public UserInfo MyInfo
        {
            get { return myInfo; }
            set
            {
                SetProperty<UserInfo>(ref myInfo, value, "MyInfo");
            }
        }
        public string IsShow
        {
            get { return isShow; }
            set
            {
                SetProperty<string>(ref isShow, value, "IsShow");
            }
        }
        public string WorkPlatUrl
        {
            get { return workPlatUrl; }
            set
            {
                SetProperty<string>(ref workPlatUrl, value, "WorkPlatUrl");
            }
        }
        public string ErrMsg
        {
            get { return errMsg; }
            set
            {
                SetProperty<string>(ref errMsg, value, "ErrMsg");
            }
        }
        public AuditInfo[] Auditors
        {
            get { return auditors; }
            set
            {
                SetProperty<AuditInfo[]>(ref auditors, value, "Auditors");
            }
        }
        public DelegateCommand<object> MyEscape { get; set; }
        public UserSetViewModel()
        {
            IsShow = "1";
            UserType = LoginInfo.CurrentUser.UserType;
            MyCmd = new DelegateCommand<object>(OnCmd);
            IsShow = LoginInfo.CurrentUser.is_show;
            MyEscape = new DelegateCommand<object>(OnEscape);
        }
        /// <summary>
        /// Bound to the escape command; closes the settings window.
        /// </summary>
        private void OnEscape(object cmdParams)
        {
            mywin.Close();
        }
        private void OnCmd(object cmdParams)
        {
            // The command parameter carries the clicked control as Sender and the target page as
            // Parameter.
            ExCommandParameter p = (ExCommandParameter)cmdParams;
            string btnName = string.Empty;
            var q = p.Sender.GetType().GetProperties();
            foreach (PropertyInfo d in q)
            {
                if (d.Name == "Name")
                {
                    btnName = d.GetValue(p.Sender).ToString();
                    break;
                }
            }
            if (btnName == "btnRelCompany")
            {
                object newParams = p.Parameter;
                // Example: with UserType "2" a parameter "UserSetRel.xaml" becomes
                // "UserSetPay.xaml"; with "4" it becomes "UserSetRClinic.xaml"; other types keep
                // it. Replace changes every "Rel" in the string.
                if (UserType=="2")
                {
                    newParams = newParams.ToString().Replace("Rel", "Pay");
                }
                if (UserType=="4")
                {
                    newParams = newParams.ToString().Replace("Rel", "RClinic");
                }
                // The rewritten parameter is used only for btnRelCompany; other buttons pass
                // theirs unchanged below.
                OnTagB((DependencyObject)p.Sender, newParams);
                return;
            }
            OnTagB((DependencyObject)p.Sender, p.Parameter);
        }
        /// <summary>
        /// 选中不同设置菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="myParams"></param>
        private void OnTagB(DependencyObject sender, object myParams)
        {
            // On the first click no button is marked yet, so btnInfor is taken as the previously
            // selected one and unmarked.
            if (lastB == null)
            {
                lastB = FunctionHelp.GetControlObject<Button>(mywin, "btnInfor");
            }
            // Tag "0" or "1" marks the selected menu button; after these steps only the clicked
            // one holds "1".
            lastB.Tag = "0";
            lastB = (Button)sender;
            lastB.Tag = "1";
            UrlDirect(myParams);
        }
        /// <summary>
        /// 链接跳转导页面
        /// </summary>
        /// <param name="myParams"></param>
        public void UrlDirect(object myParams)
        {
            // A button without a parameter only changes the highlight and does not navigate.
            if (myParams == null || myParams.ToString() == "")
            {
                return;
            }
            // The frame is looked up in mywin by name on each navigation.
            Frame myframe = FunctionHelp.GetControlObject<Frame>(mywin, "UserSetFrame");
            string[] myarr = new string[] { "" };
            // The one-element string array goes along as the extra data argument of
            // Frame.Navigate.
            myframe.Navigate(new Uri("../Views/" + myParams.ToString(), UriKind.Relative), myarr);
        }
        /// <summary>
        /// Wrapper with a single user property.
        /// </summary>
        public class TmpUser
        {
            public UserInfo user { get; set; }
        }
    }
}
