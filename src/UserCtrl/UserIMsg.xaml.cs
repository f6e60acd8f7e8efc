/*
 * A conversation-list entry that exposes the peer's name, company, project, last message title and
 * time, unread count and related ids as dependency properties. ShowMsg follows the same click path
 * as the other user entries: it guards the sender with preventSec, finds the hosting Window,
 * computes OId from OffId and the current user id, raises InitMsg, and then sets MsgNum to "0". On
 * Loaded, Time is replaced by the short label that ShowTime produces.
 */
using PelroLor.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// UserIMsg.xaml 的交互逻辑
    /// </summary>
    public partial class UserIMsg : UserControl
    {
        public UserIMsg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This property is not used by ShowMsg, which computes its own local OId from OffId
        /// instead of reading this one.
        /// </summary>
        public static readonly DependencyProperty OIdProperty =
    DependencyProperty.Register("OId", typeof(string), typeof(UserIMsg));


        public string OId
        {
            get { return (string)GetValue(OIdProperty); }
            set { SetValue(OIdProperty, value); }
        }

        public static readonly DependencyProperty IsReturnProperty =
  DependencyProperty.Register("IsReturn", typeof(string), typeof(UserIMsg));


        public string IsReturn
        {
            get { return (string)GetValue(IsReturnProperty); }
            set { SetValue(IsReturnProperty, value); }
        }

        public static readonly DependencyProperty ProjectProperty =
 DependencyProperty.Register("Project", typeof(string), typeof(UserIMsg));


        public string Project
        {
            get { return (string)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        public static readonly DependencyProperty FullNameProperty =
DependencyProperty.Register("FullName", typeof(string), typeof(UserIMsg));

        public string FullName
        {
            get { return (string)GetValue(FullNameProperty); }
            set { SetValue(FullNameProperty, value); }
        }

        public static readonly DependencyProperty CompanyProperty =
 DependencyProperty.Register("Company", typeof(string), typeof(UserIMsg));


        public string Company
        {
            get { return (string)GetValue(CompanyProperty); }
            set { SetValue(CompanyProperty, value); }
        }


        public static readonly DependencyProperty OffIdProperty =
    DependencyProperty.Register("OffId", typeof(int), typeof(UserIMsg));


        public int OffId
        {
            get { return (int)GetValue(OffIdProperty); }
            set { SetValue(OffIdProperty, value); }
        }
        public static readonly DependencyProperty TimeProperty =
      DependencyProperty.Register("Time", typeof(string), typeof(UserIMsg));

        public string Time
        {
            get { return (string)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }
        public static readonly DependencyProperty TitleProperty =
     DependencyProperty.Register("Title", typeof(string), typeof(UserIMsg));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty ImageProperty =
DependencyProperty.Register("Image", typeof(ImageSource), typeof(UserIMsg));

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public static readonly DependencyProperty IsActiveProperty =
DependencyProperty.Register("IsActive", typeof(bool), typeof(UserIMsg));


        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// MsgNum is kept as a string, and ShowMsg resets it to "0" once InitMsg has been raised.
        /// </summary>
        public static readonly DependencyProperty MsgNumProperty =
DependencyProperty.Register("MsgNum", typeof(string), typeof(UserIMsg));


        public string MsgNum
        {
            get { return (string)GetValue(MsgNumProperty); }
            set { SetValue(MsgNumProperty, value); }
        }



        private void ShowMsg(object sender, RoutedEventArgs e)
        {
            // This is the same guarded sequence as the other entries: preventSec(false) runs
            // first, and preventSec(true) runs on each exit.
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

                // int.Parse on the current user's id throws if the id is non-numeric.
                string OId = FunctionHelp.GetOId(OffId, int.Parse(LoginInfo.CurrentUser.id));
                if (InitMsg != null)
                {
                    InitMsg(OId, FullName);
                }
                // The count is cleared only after a hosting Window was found and the event was
                // raised, not on the early-return path.
                this.MsgNum = "0";
                FunctionHelp.preventSec(sender, true);
            });
        }

        public event InitMsgDelegate InitMsg;
        public delegate void InitMsgDelegate(string OId, string username);

        /// <summary>
        /// 时间转换
        /// </summary>
        /// <param name="_time"></param>
        /// <returns></returns>
        private string ShowTime(string _time)
        {
            // ShowTime expects a stamp laid out as yyyy-MM-dd HH:mm:ss and compares its first ten
            // characters with today's and yesterday's dates in the same format. A match with today
            // yields the HH:mm:ss part at index 11, a match with yesterday yields 昨天, and any
            // other date yields a weekday name.
            string _t = "";
            try
            {
                if (_time.Substring(0, 10) == System.DateTime.Now.ToString("yyyy-MM-dd"))
                {
                    _t = _time.Substring(11, 8);
                }
            else if(_time.Substring(0, 10) == System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"))
                {
                    _t = "昨天";
                }else
                {
                    // DateTime.Parse reads the ten-character date using the current culture; a
                    // value it cannot read throws and falls through to the catch.
                    DateTime time = DateTime.Parse(_time.Substring(0, 10));
                    // DayOfWeek.ToString gives the English enum name whatever the culture, so
                    // matching those names maps every weekday to its Chinese label.
                    switch (time.DayOfWeek.ToString())
                    {
                        case "Monday":
                            _t = "星期一";
                            break;
                        case "Tuesday":
                            _t = "星期二";
                            break;
                        case "Wednesday":
                            _t = "星期三";
                            break;
                        case "Thursday":
                            _t = "星期四";
                            break;
                        case "Friday":
                            _t = "星期五";
                            break;
                        case "Saturday":
                            _t = "星期六";
                            break;
                        case "Sunday":
                            _t = "星期日";
                            break;


                    }
                }
                if (_t.IndexOf("-")==0) {
                    _t += _t.Substring(2);
                }                
            }
            catch {
                // A null or short input makes Substring throw. For null, or for a value of eleven
                // characters or fewer, this guard leaves _t empty, so the method returns "". A
                // longer stamp falls back to its five characters from index 11, which is the HH:mm
                // part.
                if (!string.IsNullOrEmpty(_time) && _time.Length > 11) 
                {
                    _t += _time.Substring(11, 5);
                }                   
            }
 
            return _t;
        }


        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Time is overwritten with its label, so once the control has loaded the property no
            // longer holds the full stamp.
            Time = ShowTime(Time);
        }
    }
}
