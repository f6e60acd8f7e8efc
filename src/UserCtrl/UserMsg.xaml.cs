/*
 * Shows one message entry as bindable properties and turns a click on it into opening that order's
 * pages in the host window. Each click handler disables the clicked control and then queues an
 * async delegate on the dispatcher. The delegate finds the enclosing Window, ListBoxItem and Page
 * through ControlsSearchHelper.GetParentObject. If the page's OrderLeftViewModel already holds
 * this OId, the open pages are only re-activated. Otherwise the unread count is passed to the view
 * model, MsgNum is reset to "0", the new OId is recorded, the named pages are closed, and a fresh
 * detail or chat view is shown.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using PelroLor.Utils;
using System.Windows.Media.Animation;
using PelroLor.ViewModels;
using PelroLor.Views;
using System.Threading;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// UserMsg.xaml 的交互逻辑
    /// </summary>
    public partial class UserMsg : UserControl
    {
        /// <summary>
        /// Each property below is registered with UserMsg as owner and no metadata, so XAML
        /// bindings can target it. Its default is null, or false for the bool IsActive.
        /// </summary>
        public static readonly DependencyProperty OIdProperty =
DependencyProperty.Register("OId", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty IsReturnProperty =
DependencyProperty.Register("IsReturn", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty IsTestrProperty =
DependencyProperty.Register("IsTestr", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty FullNameProperty =
DependencyProperty.Register("FullName", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty CompanyProperty =
DependencyProperty.Register("Company", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty PatientNameProperty =
DependencyProperty.Register("PatientName", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty OrderIdProperty =
DependencyProperty.Register("OrderId", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty ProTypesProperty =
DependencyProperty.Register("ProTypes", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty TimeProperty =
DependencyProperty.Register("Time", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty TitleProperty =
DependencyProperty.Register("Title", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty ImageProperty =
DependencyProperty.Register("Image", typeof(ImageSource), typeof(UserMsg));
        public static readonly DependencyProperty IsActiveProperty =
DependencyProperty.Register("IsActive", typeof(bool), typeof(UserMsg));
        public static readonly DependencyProperty BtnFColorProperty =
DependencyProperty.Register("BtnFColor", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty BtnBColorProperty =
DependencyProperty.Register("BtnBColor", typeof(string), typeof(UserMsg));
        public static readonly DependencyProperty MsgNumProperty =
DependencyProperty.Register("MsgNum", typeof(string), typeof(UserMsg));
        public UserMsg()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 租单好
        /// </summary>
        public string OId
        {
            // Both click handlers compare this with OrderLeftViewModel.OId to choose between
            // re-activating the open pages and rebuilding them for a new order.
            get { return (string)GetValue(OIdProperty); }
            set { SetValue(OIdProperty, value); }
        }
        /// <summary>
        /// 退货标示
        /// </summary>
        public string IsReturn
        {
            // Compared with "1" to choose the return-order detail view. Any other value, including
            // null, selects the ordinary view. It is passed unchanged to Chat.
            get { return (string)GetValue(IsReturnProperty); }
            set { SetValue(IsReturnProperty, value); }
        }
        /// <summary>
        /// 测试单标示
        /// </summary>
        public string IsTestr
        {
            // Not tested here; it is only passed through to the Chat view.
            get { return (string)GetValue(IsTestrProperty); }
            set { SetValue(IsTestrProperty, value); }
        }
        /// <summary>
        /// 姓名
        /// </summary>
        public string FullName
        {
            get { return (string)GetValue(FullNameProperty); }
            set { SetValue(FullNameProperty, value); }
        }
        /// <summary>
        /// 公司名
        /// </summary>
        public string Company
        {
            get { return (string)GetValue(CompanyProperty); }
            set { SetValue(CompanyProperty, value); }
        }
        /// <summary>
        /// 患者
        /// </summary>
        public string PatientName
        {
            get { return (string)GetValue(PatientNameProperty); }
            set { SetValue(PatientNameProperty, value); }
        }
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderId
        {
            // Only the detail views built for user type "9" receive this value; the other views
            // get OId alone.
            get { return (string)GetValue(OrderIdProperty); }
            set { SetValue(OrderIdProperty, value); }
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
        /// 时间
        /// </summary>
        public string Time
        {
            get { return (string)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }


        /// <summary>
        /// 订单标题
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        /// <summary>
        /// 头像
        /// </summary>
        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
        /// <summary>
        /// 选择和未选择
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
        /// <summary>
        /// 按钮背景色
        /// </summary>
        public string BtnFColor
        {
            get { return (string)GetValue(BtnFColorProperty); }
            set { SetValue(BtnFColorProperty, value); }
        }
        /// <summary>
        /// 选择按钮背景色
        /// </summary>
        public string BtnBColor
        {
            get { return (string)GetValue(BtnBColorProperty); }
            set { SetValue(BtnBColorProperty, value); }
        }
        ///<summary>
        /// 未读信息条数
        /// </summary>
        public string MsgNum
        {
            // Stored as text but read with Int32.Parse when a different order is selected. It must
            // hold a plain integer such as "3" at that point, or the parse throws.
            get { return (string)GetValue(MsgNumProperty); }
            set { SetValue(MsgNumProperty, value); }
        }

        /// <summary>
        /// Handles a mouse press on the project-type child. The sender is cast to UserProType, so
        /// this handler has to be attached to that control. The sender stays disabled while the
        /// queued work runs, and every return path inside the delegate re-enables it.
        /// </summary>
        private void ShowOrder(object sender, MouseButtonEventArgs e)
        {
            (sender as UserProType).IsEnabled = false;
            //右边窗体
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(async delegate
            {
                // Background priority lets pending input and layout finish first. The delegate
                // runs on the UI thread, which the tree lookups and page changes need, and the
                // dispatcher regains control at each await.
                Window mywin = ControlsSearchHelper.GetParentObject<Window>(this, "");
                // mywin is not looked up again inside this loop. When no parent window was found,
                // the loop pauses ten times for one second each before the null check below
                // abandons the click.
                for (int ab = 0; mywin == null && ab < 10; ab++)
                {
                    //当前用户没有给窗体联系上，等1S
                    await Task.Delay(1000);
                }
                if (mywin == null)
                {
                    (sender as UserProType).IsEnabled = true;
                    return;
                }
                //选择自动切换
                var bbb = ControlsSearchHelper.GetParentObject<ListBoxItem>(this, "");
                // Selects the list item that contains this entry, so the list selection follows
                // the clicked message.
                if (bbb != null)
                {
                    bbb.IsSelected = true;
                }
                //先切换窗口
                Page currentPage = ControlsSearchHelper.GetParentObject<Page>(this, "");
                // Without an enclosing Page, the view-model bookkeeping is skipped, but the new
                // detail view is still opened below.
                if (currentPage != null)
                {
                    // Clicking the entry that is already current only brings the three pages
                    // forward. Their state and the unread count stay untouched.
                    OrderLeftViewModel o = currentPage.DataContext as OrderLeftViewModel;
                    //如果是重新切换的话，不刷新
                    if (o.OId == this.OId)
                    {
                        (sender as UserProType).IsEnabled = true;
                        //只是切换选择项
                        FunctionHelp.ActivateOpen("OrderDetailPg");
                        FunctionHelp.ActivateOpen("OrderRDetailPg");
                        FunctionHelp.ActivateOpen("ChatPg");
                        (sender as UserProType).IsEnabled = true;
                        return;
                    }
                    //消息减对应条数
                    o.ComputeMsgNum(Int32.Parse(this.MsgNum));
                    // The old count must be handed to ComputeMsgNum before this reset; swapping
                    // the two lines would pass 0. For example, MsgNum "4" sends 4 and then shows
                    // "0".
                    this.MsgNum = "0";//当前订单已读
                    // Records the new current order, so a second click on the same entry takes the
                    // re-activate path above.
                    o.SetOId(this.OId);
                }
                //打开新页
                //从左边选择状态订单到righttag框被选择
                FunctionHelp.CloseOpen("OrderDetailPg");
                // The pages of the previous order are closed by name before the new view is
                // created, including both chat pages.
                FunctionHelp.CloseOpen("OrderRDetailPg");
                FunctionHelp.CloseOpen("ChatPg");
                FunctionHelp.CloseOpen("ChatMiniPg");
                object a;
                // User type "9" gets OrderDetail or OrderRDetail, which also take OrderId. Every
                // other type gets the C variants without it. IsReturn "1" picks the R variant, so
                // type "9" with IsReturn "1" builds OrderRDetail(OId, "1", OrderId, mywin).
                if (LoginInfo.CurrentUser.user_type == "9")
                {
                    if (this.IsReturn == "1")
                    {
                        a = new OrderRDetail(this.OId, "1", this.OrderId, mywin);
                    }
                    else
                    {
                        a = new OrderDetail(this.OId, "1", this.OrderId, mywin);
                    }
                }
                else
                {
                    if (this.IsReturn == "1")
                    {
                        a = new OrderRDetailC(this.OId, "1", mywin);
                    }
                    else
                    {
                        a = new OrderDetailC(this.OId, "1", mywin);
                    }
                }
                // The detail view is shown with the parent window as its second argument.
                FunctionHelp.showInfo2(a, mywin);
                (sender as UserProType).IsEnabled = true;
                return;
            }));
            e.Handled = true;
        }

        /// <summary>
        /// Handles the message button. It repeats ShowOrder's lookup and selection steps, but it
        /// also closes OrderTDetailPg, treats a missing Page differently, and ends by opening a
        /// Chat view.
        /// </summary>
        private void ShowMsg(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            //右边窗体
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
                    return;
                }
                //选择自动切换
                var bbb = ControlsSearchHelper.GetParentObject<ListBoxItem>(this, "");
                if (bbb != null)
                {
                    bbb.IsSelected = true;
                }
                //先切换窗口
                Page currentPage = ControlsSearchHelper.GetParentObject<Page>(this, "");
                // Without an enclosing Page, the entry is marked read and the main window's
                // MainMViewModel receives RefAlertMsg with this OId and two empty strings. The
                // cast expects the window's DataContext to be that view model.
                if (currentPage == null)
                {
                    ////这个值是防止没有右边窗体的时候直接点击
                    this.MsgNum = "0";
                    (mywin.DataContext as MainMViewModel).RefAlertMsg(this.OId, "", "");
                }
                else
                {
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
                    //消息减对应条数
                    o.ComputeMsgNum(Int32.Parse(this.MsgNum));
                    // Same ordering as in ShowOrder: the count is consumed before the reset.
                    this.MsgNum = "0";//当前订单已读
                    o.SetOId(this.OId);
                }

                //打开新页
                //从左边选择状态订单到righttag框被选择
                FunctionHelp.CloseOpen("OrderDetailPg");
                FunctionHelp.CloseOpen("OrderRDetailPg");
                FunctionHelp.CloseOpen("OrderTDetailPg");
                FunctionHelp.CloseOpen("ChatPg");
                FunctionHelp.CloseOpen("ChatMiniPg");
                // Chat receives IsTestr and IsReturn unchanged, together with the parent window.
                object a = new Chat(this.OId, this.IsTestr, this.IsReturn, mywin);
                // Unlike ShowOrder, the chat view is shown with this control, not mywin, as the
                // second argument.
                FunctionHelp.showInfo2(a, this);
                return;
            }));
            (sender as Button).IsEnabled = true;
        }
    }
}
