/*
 * A user entry that can open a one-to-one message window or ask its host to act on this user.
 * ShowMsg guards the sender with preventSec, finds the hosting Window and calls
 * FunctionHelp.CloseOpen with "MsgPg". Then, unless OffId is the logged-in user, it shows a new
 * MsgOne built from the computed OId, FullName and that Window through showInfo2. OnOff instead
 * raises SetOff with OffId for whatever handler the host has attached.
 */
using PelroLor.Utils;
using PelroLor.Views;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// UserImg.xaml 的交互逻辑
    /// </summary>
    public partial class UserImg : UserControl
    {
        public UserImg()
        {
            InitializeComponent();
        }

  


        public static readonly DependencyProperty OffIdProperty =
    DependencyProperty.Register("OffId", typeof(int), typeof(UserImg));

        public int OffId
        {
            get { return (int)GetValue(OffIdProperty); }
            set { SetValue(OffIdProperty, value); }
        }

        public static readonly DependencyProperty EventedProperty =
   DependencyProperty.Register("Evented", typeof(int), typeof(UserImg));

        public int Evented
        {
            get { return (int)GetValue(EventedProperty); }
            set { SetValue(EventedProperty, value); }
        }

        public static readonly DependencyProperty IsShowProperty =
   DependencyProperty.Register("IsShow", typeof(int), typeof(UserImg));
        public int IsShow
        {
            get { return (int)GetValue(IsShowProperty); }
            set { SetValue(IsShowProperty, value); }
        }


        public static readonly DependencyProperty ImageProperty =
     DependencyProperty.Register("Image", typeof(ImageSource), typeof(UserImg));
        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public static readonly DependencyProperty FullNameProperty =
   DependencyProperty.Register("FullName", typeof(string), typeof(UserImg));

        public string FullName
        {
            get { return (string)GetValue(FullNameProperty); }
            set { SetValue(FullNameProperty, value); }
        }

        public static readonly DependencyProperty IsActiveProperty =
DependencyProperty.Register("IsActive", typeof(bool), typeof(UserImg));


        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }


        private void ShowMsg(object sender, RoutedEventArgs e)
        {
            // preventSec(sender, false) here is balanced by preventSec(sender, true) on each of
            // the three exit paths below.
            FunctionHelp.preventSec(sender, false);
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)async delegate ()
            {
                Window window = ControlsSearchHelper.GetParentObject<Window>(this, "");
                if (window == null)
                {

                    for (int i = 0; window == null && i < 10; i++)
                    {
                        Task.Delay(1000);
                    }
                    if (window == null)
                    {
                        FunctionHelp.preventSec(sender, true);
                        return;
                    }
                }
                // CloseOpen runs before the self check, so it still happens when the user clicks
                // their own entry.
                FunctionHelp.CloseOpen("MsgPg");


              
                string OId = FunctionHelp.GetOId(OffId, int.Parse(LoginInfo.CurrentUser.id));
                // Clicking the entry for the logged-in user opens nothing, but preventSec is still
                // released before the return.
                if (OffId == int.Parse(LoginInfo.CurrentUser.id))
                {
                    FunctionHelp.preventSec(sender, true);
                    return;
                }
                // MsgOne is given the computed OId, the entry's FullName and the hosting Window,
                // and showInfo2 receives that same Window.
                FunctionHelp.showInfo2(new MsgOne(OId, FullName, window), window);

                FunctionHelp.preventSec(sender, true);
            });
        }
        /// <summary>
        /// SetOff carries only the user id, and raising it does nothing when no handler is
        /// subscribed.
        /// </summary>
        public event SetOffDelegate SetOff;
        public delegate void SetOffDelegate(int userId);

        private void OnOff(object sender, RoutedEventArgs e)
        {
   
            if(SetOff != null)
            {
                SetOff(OffId);
            }

            // Marking the routed event as handled stops it from bubbling to ancestor elements
            // after SetOff has run.
            e.Handled = true;
        }
    }
}
