/*
 * Page that lists recent messages and auditors from its view model and hooks events on child user
 * controls that appear only after layout. beginOnce starts a one-shot 100 ms timer. Its handler,
 * back on the dispatcher, searches the visual tree for UserImg controls, or for UserIMsg controls
 * when the flag is 2. While none exist yet it retries, and both kinds share one counter capped at
 * 30. Non-self UserImg controls get SetOff wired to mark that user offline, and UserIMsg controls
 * get InitMsg wired to open a conversation. The remaining methods update titles, times and unread
 * badges on matching child controls, or reload the recent list.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using WebSocket4Net;
using ImTools;

namespace PelroLor.Views
{
    public partial class OrderLeft : Page, IBasePage
    {
        public string MsgUser { get; set; }
        /// <summary>
        /// Becomes 1 the first time a UserImg named "本人" is seen and stays 1 afterwards; theout
        /// uses it to tell that the current user's own entry once existed.
        /// </summary>
        int hasbr = 0;
        OrderLeftViewModel myvm;

        public OrderLeft()
        {
            myvm = new OrderLeftViewModel();
            myvm.myPage = this;
            this.DataContext = myvm;
            InitializeComponent();
        }

        /// <summary>
        /// Shared by both retry paths and never reset here, so after 30 empty passes in total
        /// neither handler schedules another retry.
        /// </summary>
        public int beginOnceNum = 0;
        public void beginOnce(int flag)
        {
            // Each call creates a new timer; with AutoReset false it fires once, on a thread-pool
            // thread, which is why the handlers marshal back to the Dispatcher.
            System.Timers.Timer myt = new System.Timers.Timer();
            myt.Interval = 100;
            if (flag == 2)
            {
                myt.Elapsed += new System.Timers.ElapsedEventHandler(theout2);
            }
            else
            {
                myt.Elapsed += new System.Timers.ElapsedEventHandler(theout);
            }
            
            myt.AutoReset = false;
            myt.Enabled = true;
        }

        UserImg.SetOffDelegate? mybind;
        public void theout(object source, System.Timers.ElapsedEventArgs e)
        {
            if (mybind == null)
            {
                // The delegate is created once and reused, and the Evented flag on each control
                // keeps it from being added to the same control twice.
                mybind = new UserImg.SetOffDelegate(SetOff);
            }
            // ContextIdle priority runs the search after pending layout and render work, when
            // generated child controls are more likely to exist.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(async () =>
            {
                List<UserImg> imgb = ControlsSearchHelper.GetChildObjects<UserImg>(this, "");
                // Stays 1 unless this pass finds the current user's own "本人" control.
                int p_A = 1;
                try
                {
                    if (beginOnceNum < 30)
                    {
                        if (imgb.Count == 0)
                        {
                            beginOnceNum++;
                            beginOnce(1);
                            return;
                        }
                    }

                    foreach (UserImg itemimg in imgb)
                    {
                        if (itemimg.FullName != "本人")
                        {
                            if (itemimg.Evented != 1)
                            {
                                itemimg.Evented = 1;
                                itemimg.SetOff += mybind;
                            }
                        }

                        if (itemimg.FullName == "本人")
                        {
                            if (hasbr == 0)
                            {
                                hasbr = 1;
                            }
                            if (hasbr == 1)
                            {
                                p_A = 0;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                }

                // Reached only when the own control was seen on an earlier pass but is missing
                // now. If the current user's id is still among myvm.Auditors nothing happens.
                // Otherwise the main window's Rest_Deal(true) runs, and an alert is shown when it
                // returns 1.
                if (p_A == 1 && hasbr == 1)
                {
                    if (myvm.Auditors.FindFirst(item => item.id == LoginInfo.CurrentUser.id) != null)
                    {
                        return;
                    }

                    if ((FunctionHelp.GetWindow(this) as Main).Rest_Deal(true) == 1)
                    {
                        FunctionHelp.ShowAlert("注意！您已强制下线！", 5);
                    }
                }
            }));
        }

        UserIMsg.InitMsgDelegate? mybind2;
        public void theout2(object source, System.Timers.ElapsedEventArgs e)
        {
            if (mybind2 == null)
            {
                mybind2 = new UserIMsg.InitMsgDelegate(InitMsgM);
            }
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(async () =>
            {
                List<UserIMsg> imgb = ControlsSearchHelper.GetChildObjects<UserIMsg>(this, "");
                try
                {
                    if (beginOnceNum < 30)
                    {
                        if (imgb.Count == 0)
                        {
                            beginOnceNum++;
                            beginOnce(2);
                            return;
                        }
                    }

                    foreach (UserIMsg itemimg in imgb)
                    {
                        itemimg.InitMsg += mybind2;
                    }
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                }
            }));
        }

        void InitMsgM(string _mid, string _username)
        {
            // Removes the current user's id, with its comma on either side, from the pair in _mid.
            // For example, "12,34" becomes "12" when the current id is 34, and "34" when it is 12.
            // The remaining id is kept in MsgUser for RefAlertMsg.
            MsgUser = _mid.Replace("," + LoginInfo.CurrentUser.id, "").Replace(LoginInfo.CurrentUser.id + ",", "");
            MsgInfo mf = myvm.RecentMsg.ToArray().FindFirst(item => item.user.id == MsgUser);
            if (mf == null)
            {
                return;
            }
            // The conversation's unread count is subtracted from the total badge before it is
            // zeroed; a non-numeric read value would make int.Parse throw.
            if (!string.IsNullOrEmpty(mf.read))
            {
                myvm.MsgNum = myvm.MsgNum - int.Parse(mf.read);
            }
            mf.read = "0";

            FunctionHelp.CloseOpen("MsgPg");
            FunctionHelp.showInfo2(new MsgOne(_mid, _username, this), this);
        }

        /// <summary>
        /// Resets the recent list to its first page, reloads it, and returns "0" in every case.
        /// </summary>
        public string ResetMsgInfor()
        {
            myvm.CurPageR = 1;
            myvm.GetRecent();
            return "0";
        }

        public void RefAlertMsg(string title, string time)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                List<UserIMsg> imgb2 = ControlsSearchHelper.GetChildObjects<UserIMsg>(this, "");
                // Matches the UserIMsg for the conversation last opened through InitMsgM by
                // comparing its OffId with MsgUser.
                UserIMsg findChild = imgb2.Find(item => { return item.OffId.ToString() == MsgUser; });
                if (findChild != null)
                {
                    findChild.MsgNum = "0";
                    if (title != "")
                    {
                        // Titles that contain "http" are shown as a fixed label instead of the raw
                        // text, and empty title or time arguments keep the existing values.
                        findChild.Title = title.IndexOf("http") >= 0 ? "非文字资料" : title;
                    }
                    if (time != "")
                    {
                        findChild.Time = time;
                    }
                }
                else
                {
                    // When no visible control matches, the recent list is reloaded from page 1 so
                    // the conversation appears.
                    myvm.CurPageR = 1;
                    myvm.GetRecent();
                }
            }));
        }

        void SetOff(int userid)
        {
            myvm.SetOffLine(userid);
        }

        public void SetExtraData(object ExtraData)
        {

        }

        public void ScrollFirst()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Layout is updated first so the item container exists before scrolling to it.
                List1.UpdateLayout();
                List1.ScrollIntoView(List1.Items[0]);
            }));
        }

        public void RefAlertMsg(string oid, string title, string time)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
            {
                List<UserMsg> imgb2 = ControlsSearchHelper.GetChildObjects<UserMsg>(this, "");
                // This overload matches UserMsg controls by order id and, unlike the other
                // overload, reloads nothing when no match is found.
                UserMsg findChild = imgb2.Find(item => { return item.OId == oid; });
                if (findChild != null)
                {
                    findChild.MsgNum = "0";
                    if (title != "")
                    {
                        findChild.Title = title.IndexOf("http") >= 0 ? "非文字资料" : title;
                    }
                    if (time != "")
                    {
                        findChild.Time = time;
                    }
                }
            }));
        }

        void OnMsg(object sender, MouseButtonEventArgs e)
        {
            FunctionHelp.CloseOpen("MsgPg");
            FunctionHelp.showInfo2(new MsgOne("", "", FunctionHelp.GetWindow(this) as Window), this);
        }

        void ClearTxt(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Text = "";
        }

        private void OnTabChange(object sender, SelectionChangedEventArgs e)
        {
            // Switching tabs empties Others.
            myvm.Others = new AuditInfo[] { };
        }

        private void OnClear(object sender, MouseButtonEventArgs e)
        {
            if (FunctionHelp.showConfirm("确定要一键清除吗?", this) == true)
            {
                // OnClear(1) runs only when the confirmation returns true; a false or null result
                // leaves everything unchanged.
                myvm.OnClear(1);
            }
        }

        //最新消息滚到底（或填不满列表）时取下一页
        private void OnScrollEnd(object sender, ScrollChangedEventArgs e)
        {
            // OriginalSource is the ScrollViewer that raised the event, so its ScrollableHeight is
            // compared with the reported offset.
            if (e.VerticalOffset >= (e.OriginalSource as ScrollViewer).ScrollableHeight)
                myvm.MyCmd.Execute(null);
        }
    }
}
