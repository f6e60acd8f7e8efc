/*
 * Shows one order row as bindable properties and opens either its chat or its detail view when a
 * button is clicked. Both handlers queue an async delegate at Background priority that finds the
 * enclosing Window and Page through ControlsSearchHelper. If the page's OrderLeftViewModel already
 * holds this OId, the open pages are re-activated. Otherwise the new OId is recorded, the named
 * pages are closed and a new view is shown. No unread count is tracked and no list item is
 * selected here. ShowOrder brackets its work with FunctionHelp.preventSec, while ShowMsg toggles
 * the button's IsEnabled.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Views;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// UserOrder.xaml 的交互逻辑
    /// </summary>
    public partial class UserOrder : UserControl
    {

        /// <summary>
        /// Each property is registered with UserOrder as owner and no metadata, so each defaults to
        /// null until bound or set.
        /// </summary>
        public static readonly DependencyProperty OIdProperty =
DependencyProperty.Register("OId", typeof(string), typeof(UserOrder));
        public static readonly DependencyProperty UserTypeProperty =
DependencyProperty.Register("UserType", typeof(string), typeof(UserOrder));
        public static readonly DependencyProperty OrderIdProperty =
DependencyProperty.Register("OrderId", typeof(string), typeof(UserOrder));
        public static readonly DependencyProperty IsReturnProperty =
DependencyProperty.Register("IsReturn", typeof(string), typeof(UserOrder));
        public static readonly DependencyProperty IsTestrProperty =
DependencyProperty.Register("IsTestr", typeof(string), typeof(UserOrder));
        public static readonly DependencyProperty PatientNameProperty =
DependencyProperty.Register("PatientName", typeof(string), typeof(UserOrder));
        public static readonly DependencyProperty ProTypesProperty =
DependencyProperty.Register("ProTypes", typeof(string), typeof(UserOrder));
        public static readonly DependencyProperty SendTimeProperty =
DependencyProperty.Register("SendTime", typeof(string), typeof(UserOrder));
        public static readonly DependencyProperty DoctorNameProperty =
DependencyProperty.Register("DoctorName", typeof(string), typeof(UserOrder));
        public static readonly DependencyProperty StatusNameProperty =
DependencyProperty.Register("StatusName", typeof(string), typeof(UserOrder));
        public UserOrder()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 租单好
        /// </summary>
        public string OId
        {
            // Compared with OrderLeftViewModel.OId to decide whether a click only re-activates the
            // open pages or rebuilds them.
            get { return (string)GetValue(OIdProperty); }
            set { SetValue(OIdProperty, value); }
        }
        /// <summary>
        /// 用户类型
        /// </summary>
        public string UserType
        {
            get { return (string)GetValue(UserTypeProperty); }
            set { SetValue(UserTypeProperty, value); }
        }
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderId
        {
            get { return (string)GetValue(OrderIdProperty); }
            set { SetValue(OrderIdProperty, value); }
        }
        /// <summary>
        /// 退货标示
        /// </summary>
        public string IsReturn
        {
            // Passed to Chat and to the showOrderDRT helpers instead of being tested in this file.
            get { return (string)GetValue(IsReturnProperty); }
            set { SetValue(IsReturnProperty, value); }
        }
        /// <summary>
        /// 测试单标示
        /// </summary>
        public string IsTestr
        {
            // Passed through to Chat and to the detail helpers together with IsReturn.
            get { return (string)GetValue(IsTestrProperty); }
            set { SetValue(IsTestrProperty, value); }
        }
        /// <summary>
        /// 患者姓名
        /// </summary>
        public string PatientName
        {
            get { return (string)GetValue(PatientNameProperty); }
            set { SetValue(PatientNameProperty, value); }
        }
        /// <summary>
        /// 项目
        /// </summary>
        public string ProTypes
        {
            get { return (string)GetValue(ProTypesProperty); }
            set { SetValue(ProTypesProperty, value); }
        }
        /// <summary>
        /// 发单时间
        /// </summary>
        public string SendTime
        {
            get { return (string)GetValue(SendTimeProperty); }
            set { SetValue(SendTimeProperty, value); }
        }
        /// <summary>
        /// 医生姓名
        /// </summary>
        public string DoctorName
        {
            get { return (string)GetValue(DoctorNameProperty); }
            set { SetValue(DoctorNameProperty, value); }
        }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string StatusName
        {
            get { return (string)GetValue(StatusNameProperty); }
            set { SetValue(StatusNameProperty, value); }
        }
        //点击联系医生
        //重复点击无效
        private void ShowMsg(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;

            //右边窗体
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(async delegate
            {
                
                // The button is already disabled and the dispatcher work is queued. Everything
                // from here on runs on the UI thread.
                Window mywin = ControlsSearchHelper.GetParentObject<Window>(this, "");
                // mywin is not looked up again inside this loop. With no parent window, the loop
                // pauses ten seconds in total, and the check below then drops the click.
                for (int ab = 0; mywin == null && ab < 10; ab++)
                {
                    //当前用户没有给窗体联系上，等1S
                    await Task.Delay(1000);
                }
                if (mywin == null)
                {
                    return;
                }
                //先切换窗口
                Page currentPage = ControlsSearchHelper.GetParentObject<Page>(this, "");
                // Without an enclosing Page, only the main window's MainMViewModel is notified
                // through RefAlertMsg, and the chat is still opened below.
                if (currentPage == null)
                {
                    ////这个值是防止没有右边窗体的时候直接点击
                    (mywin.DataContext as MainMViewModel).RefAlertMsg(this.OId, "", "");
                }
                else
                {
                    // Clicking the order that is already current keeps its pages and only brings
                    // them forward.
                    OrderLeftViewModel o = currentPage.DataContext as OrderLeftViewModel;
                    //如果是重新切换的话，不刷新
                    if (o.OId == this.OId)
                    {
                        (sender as Button).IsEnabled = true;
                        //只是切换选择项
                        FunctionHelp.ActivateOpen("OrderDetailPg");
                        FunctionHelp.ActivateOpen("OrderRDetailPg");
                        FunctionHelp.ActivateOpen("OrderTDetailPg");
                        FunctionHelp.ActivateOpen("ChatPg");
                        return;
                    }
                    // Records the new current order before the pages are rebuilt, so a repeat
                    // click takes the re-activate path.
                    o.SetOId(this.OId);
                }

                //打开新页
                //从左边选择状态订单到righttag框被选择
                FunctionHelp.CloseOpen("OrderDetailPg");
                // The previous order's pages, including both chat pages, are closed by name before
                // the Chat view is created.
                FunctionHelp.CloseOpen("OrderRDetailPg");
                FunctionHelp.CloseOpen("OrderTDetailPg");
                FunctionHelp.CloseOpen("ChatPg");
                          
                FunctionHelp.CloseOpen("ChatMiniPg");
                object a = new Chat(this.OId, this.IsTestr, this.IsReturn, mywin);
                // The chat view is shown with this control as the second argument, while ShowOrder
                // passes the window.
                FunctionHelp.showInfo2(a, this);
                return;
            }));
            (sender as Button).IsEnabled = true;



            // Marks the routed click handled so that handlers higher in the tree do not also react
            // to it.
            e.Handled = true;
        }

        //点击订单详情
        private void ShowOrder(object sender, RoutedEventArgs e)
        {
            // preventSec is called with false here and with true on every exit path inside the
            // delegate, which brackets the queued work.
            FunctionHelp.preventSec(sender, false);
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(async delegate
            {
                Window mywin = ControlsSearchHelper.GetParentObject<Window>(this, "");
                for (int ab = 0; mywin == null && ab < 10; ab++)
                {
                    //当前用户没有给窗体联系上，等1S
                    await Task.Delay(1000);
                }
                if (mywin == null)
                {
                    FunctionHelp.preventSec(sender, true);
                    return;
                }
                //先切换窗口
                Page currentPage = ControlsSearchHelper.GetParentObject<Page>(this, "");
                if (currentPage == null)
                {
                    ////这个值是防止没有右边窗体的时候直接点击
                    (mywin.DataContext as MainMViewModel).RefAlertMsg(this.OId, "", "");
                }
                else
                {
                    // As in ShowMsg, reselecting the current order only re-activates the open
                    // pages and then returns early.
                    OrderLeftViewModel o = currentPage.DataContext as OrderLeftViewModel;
                    //如果是重新切换的话，不刷新
                    if (o.OId == this.OId)
                    {
                        (sender as Button).IsEnabled = true;
                        //只是切换选择项
                        FunctionHelp.ActivateOpen("OrderDetailPg");
                        FunctionHelp.ActivateOpen("OrderRDetailPg");
                        FunctionHelp.ActivateOpen("OrderTDetailPg");
                        FunctionHelp.ActivateOpen("ChatPg");
                        FunctionHelp.preventSec(sender, true);
                        return;
                    }
                    // Stores this OId as current before the pages are closed and rebuilt.
                    o.SetOId(this.OId);
                }
                //打开新页
                //从左边选择状态订单到righttag框被选择
                FunctionHelp.CloseOpen("OrderDetailPg");
                FunctionHelp.CloseOpen("OrderRDetailPg");
                FunctionHelp.CloseOpen("OrderTDetailPg");
                FunctionHelp.CloseOpen("ChatPg");

                FunctionHelp.CloseOpen("ChatMiniPg");
                object a;
                // User type "9" goes through showOrderDRT, which also receives OrderId. Other
                // types use showOrderDRTC. IsReturn and IsTestr are passed to the helper instead
                // of being tested here, as the message entry control does.
                if (LoginInfo.CurrentUser.user_type == "9")
                {
                    a = FunctionHelp.showOrderDRT(this.OId, "1", this.OrderId, mywin, this.IsReturn, this.IsTestr);
                }
                else
                {
                    a = FunctionHelp.showOrderDRTC(this.OId, "1", mywin, this.IsReturn, this.IsTestr);
                }
                // The view returned by the helper is shown with the parent window as its second
                // argument.
                FunctionHelp.showInfo2(a, mywin);
                FunctionHelp.preventSec(sender, true);
                return;
            }));
        }
    }
}
