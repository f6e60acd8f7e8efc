/*
 * A WPF window that shows and edits one order's return record through an OrderBackViewModel set as
 * its DataContext. The constructor stores the order id and owner, then calls RefPage, which builds
 * the view model and starts RecoverSet. RecoverSet waits until the view model's RecoverFlag leaves
 * 1, then fills the position text boxes and contact lines. Tooth positions are held in two
 * dictionaries keyed "AB" and "CD", shared with the view model and rendered by drawJt. Unloading
 * clears the view model's state unless its OpenWin flag asks to keep it once, and
 * showRight/closeRepeat widen or narrow the window to show a second order beside this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using PelroLor.ViewModels;
using PelroLor.Models;
using PelroLor.Utils;
using System.Web;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderBack.xaml 的交互逻辑
    /// </summary>
    public partial class OrderBack : Window
    {
        /// <summary>
        /// Order id given to the constructor; RefPage passes it to the view model and GoPunish
        /// passes it to the Punish view.
        /// </summary>
        public string OId;
        public string OrderId;
        public int num;

        /// <summary>
        /// Owner passed in by the caller; RefPage casts it to DependencyObject to find the host
        /// window, so it must be one.
        /// </summary>
        public object MainWin;
        public string PassFlag;
        /// <summary>
        /// Set to 0 by RecoverSet when the user info carries an audit_desc, and back to 1 when the
        /// clinic demand popup is opened.
        /// </summary>
        private int readed = 1;
        private string hasUped = "0";
        private int switching { get; set; }
        public string JtValue { get; set; }
        public string LgValue { get; set; }
        private int batDeal;
        private string[] seted1, seted0;
        public string DetailType = "1";
        private string audit = "1";
        public string OldMsg;
        private string beginBtn;
        private string endBtn;
        private Result myres;
        private Canvas mycanvas;
        public Window myPageW;
        private OrderBackViewModel myvm;
        private Tooth[] myTooth;
        private Hashtable myLines;
        private Hashtable myLgs;
        private Hashtable myLge;
        /// <summary>
        /// Position lists keyed "AB" and "CD"; the "1" set feeds the Zzwz boxes and the "0" set the
        /// Xfwz boxes through the view model's display strings.
        /// </summary>
        private Dictionary<string, ArrayList> jtB1;
        private Dictionary<string, ArrayList> jtB0;
        private int selTooth;
        private int manualSet;

        public OrderBack(string _OId, object _MainWin)
        {
            this.Unloaded += Page_UnLoaded;
            InitializeComponent();
            this.MainWin = _MainWin;
            switching = 0;
            OId = _OId;
            // OId must be assigned first, because RefPage builds the view model from it.
            RefPage();
            // DragMove only works while the left button is held, which this event guarantees.
            this.grid.MouseLeftButtonDown += delegate
            {
                this.DragMove();
            };
        }

        /// <summary>
        /// Opens SelProject modally (mode 2), then reads its chosen materials into the result:
        /// index 0 holds the "0" set and index 1 the "1" set. New positions are appended to the
        /// existing lists, and the comma-joined display strings are rebuilt as [AB, CD], which
        /// drawJt reads.
        /// </summary>
        private List<Material[]> addProj()
        {
            SelProject sp = new SelProject(null, null, 2, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id);
            sp.Owner = myPageW;
            sp.ShowDialog();
            List<Material[]> jts = new List<Material[]>();
            jts.Add(sp.Jt0Mate);
            jts.Add(sp.Jt1Mate);

            if (jtB0 == null)
            {
                jtB0 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            }
            if (jtB1 == null)
            {
                jtB1 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            }

            if (sp.JtB0 != null)
            {
                jtB0["AB"].AddRange(sp.JtB0["AB"]);
                jtB0["CD"].AddRange(sp.JtB0["CD"]);
            }

            if (sp.JtB1 != null)
            {
                jtB1["AB"].AddRange(sp.JtB1["AB"]);
                jtB1["CD"].AddRange(sp.JtB1["CD"]);
            }

            if (jtB0 != null)
            {
                myvm.JtB0Dis = new List<string> { FunctionHelp.ArrToStr(jtB0["AB"], ","), FunctionHelp.ArrToStr(jtB0["CD"], ",") };
            }
            if (jtB1 != null)
            {
                myvm.JtB1Dis = new List<string> { FunctionHelp.ArrToStr(jtB1["AB"], ","), FunctionHelp.ArrToStr(jtB1["CD"], ",") };
            }
            
            // ShowDialog has returned, so the dialog's results are already read before it is
            // closed.
            sp.Close();
            return jts;
        }

        /// <summary>
        /// When OpenWin is 1 the teardown is skipped once and the flag is reset, so a later unload
        /// clears normally. Otherwise the view model's data is dropped, RecoverFlag is set back to
        /// 1 and DetailType is written back. Any exception here is swallowed.
        /// </summary>
        void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (myvm == null)
                {
                    return;
                }
                if (myvm.OpenWin == 1)
                {
                    myvm.OpenWin = 0;
                    return;
                }
                myvm.Loading = 0;
                myvm.RecoverFlag = 1;
                myvm.OrderUpdate = null;
                myvm.MyFactory = null;
                myvm.MyDesInfo = null;
                myvm.MyUserInfo = null;
                myvm.OrderSave = null;
                myvm.DetailType = DetailType;
                myvm = null;
            }
            catch { }
        }

        /// <summary>
        /// Reuses an existing view model and creates one only when none exists, for example after
        /// Page_UnLoaded has cleared it.
        /// </summary>
        public void RefPage()
        {
            if (myvm == null)
            {
                myvm = new OrderBackViewModel(OId, DetailType);
            }

            myPageW = FunctionHelp.GetWindow((DependencyObject)this.MainWin);
            myvm.myPageW = myPageW;
            myvm.myPageM = MainWin;
            myvm.myPage = this;
            this.DataContext = myvm;
            myvm.Loading = 0;
            // RecoverSet is async void and yields at once, so RefPage returns before any recovery
            // work runs.
            RecoverSet();
        }

        /// <summary>
        /// Copies one view-model display string into one text box. For example, drawJt("1", "CD")
        /// writes JtB1Dis[1] into txtZzwzCD. Any pre other than "AB" or "CD" writes nothing.
        /// RecoverFlag is 2 while the box is set and 0 afterwards, so every call ends with the flag
        /// at 0.
        /// </summary>
        void drawJt(string jtValue, string pre)
        {
            JtValue = jtValue;
            if (myvm == null)
            {
                return;
            }
            myvm.RecoverFlag = 2;
            switch (pre)
            {
                case "AB":
                    if (JtValue == "1")
                    {
                        this.txtZzwzAB.Text = myvm.JtB1Dis[0];
                    }
                    else
                    {
                        this.txtXfwzAB.Text = myvm.JtB0Dis[0];
                    }
                    break;
                case "CD":
                    if (JtValue == "1")
                    {
                        this.txtZzwzCD.Text = myvm.JtB1Dis[1];
                    }
                    else
                    {
                        this.txtXfwzCD.Text = myvm.JtB0Dis[1];
                    }
                    break;
            }
            myvm.RecoverFlag = 0;
        }

        private async void RecoverSet()
        {
            // Yield lets the constructor finish before polling starts.
            await Task.Yield();
            // Polls every 100 ms while RecoverFlag stays 1, for at most 50 rounds (about 5 s).
            // After that it carries on even if the flag is still 1.
            for (int j = 0; myvm != null && myvm.RecoverFlag == 1 && j < 50; j++)
            {
                await Task.Delay(100);
            }
            if (myvm == null)
            {
                return;
            }
            // A missing user info is treated as a failed load: the view model's error message is
            // shown and the window closes.
            if (myvm.MyUserInfo == null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FunctionHelp.ShowAlert(myvm.ErrMsg, 2);
                    this.Close();
                }));
                return;
            }

            try
            {
                // Keeps the first return entry's reason; a null or empty list is ignored by the
                // catch.
                OldMsg = myvm.OrderUpdate.return_list[0].reason;
            }
            catch { }

            if (!string.IsNullOrEmpty(myvm.MyUserInfo.audit_desc))
            {
                readed = 0;
            }

            // Takes the view model's dictionaries so later addProj calls merge into the loaded
            // positions.
            this.jtB1 = myvm.jtB1;
            this.jtB0 = myvm.jtB0;
            // The last of these four calls leaves RecoverFlag at 0.
            this.drawJt("0", "AB");
            this.drawJt("0", "CD");
            this.drawJt("1", "AB");
            this.drawJt("1", "CD");

            if (myvm.MyUserInfo != null)
            {
                // A null express code is shown as an empty string.
                myvm.AddrDh = "地址:" + myvm.MyUserInfo.address + ";\r\n快递单号:" + (myvm.OrderUpdate.ex_code == null ? "" : myvm.OrderUpdate.ex_code);
            }
            else
            {
                btnAddr.Visibility = Visibility.Collapsed;
            }

            if (myvm.MyFactory != null)
            {
                myvm.AddrLx = "联系电话:" + myvm.MyFactory.mobile + ";\r\n客服:" + myvm.MyFactory.customer;
            }
            else
            {
                btnAddl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Copies the clicked RadioButton's Tag into OrderSave.status; nothing happens when the
        /// Tag, the view model or OrderSave is null.
        /// </summary>
        void Status_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as RadioButton).Tag != null)
            {
                if (myvm != null)
                {
                    if (myvm.OrderSave != null)
                    {
                        myvm.OrderSave.status = (sender as RadioButton).Tag.ToString();
                    }
                }
            }
        }
        void ListBind()
        {
            // Clearing ItemsSource first forces the list to rebind even when the same array is
            // assigned again.
            this.listJt.ItemsSource = null;
            this.listJt.ItemsSource = myvm.Jt1Mate;
            this.listMt.ItemsSource = null;
            this.listMt.ItemsSource = myvm.Jt0Mate;
        }

        /// <summary>
        /// Resets the view model's position lists and temporary materials and clears patient_name
        /// before GetDetail reloads the order. The boxes are redrawn both before and after the
        /// reload.
        /// </summary>
        public void refProj()
        {
            myvm.jtB1 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            myvm.jtB0 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            myvm.OrderSaveTmp.jt1Mate = null;
            myvm.OrderSaveTmp.jt0Mate = null;
            this.drawJt("0", "AB");
            this.drawJt("0", "CD");
            this.drawJt("1", "AB");
            this.drawJt("1", "CD");
            myvm.OrderSave.patient_name = null;
            myvm.GetDetail();
            this.drawJt("0", "AB");
            this.drawJt("0", "CD");
            this.drawJt("1", "AB");
            this.drawJt("1", "CD");
        }

        /// <summary>
        /// Rebuilds this window's dictionaries from scratch by splitting each material's
        /// comma-separated Pos. A position whose first letter is A or B goes to "AB", and any other
        /// goes to "CD". For example, Pos "A1,C3,A1" gives AB [A1] and CD [C3], because repeats are
        /// skipped. The view model's display strings are not touched here.
        /// </summary>
        public void RefJtB(Material[] jt0Mate, Material[] jt1Mate)
        {
            jtB1 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            jtB0 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            foreach (var item in jt1Mate)
            {
                foreach (string pp in FunctionHelp.f_split(item.Pos, ","))
                {
                    var type = "AB".IndexOf(pp.Substring(0, 1)) == -1 ? "CD" : "AB";
                    if (!jtB1[type].Contains(pp))
                    {
                        jtB1[type].Add(pp);
                    }
                }
            }
            foreach (var item in jt0Mate)
            {
                foreach (string pp in FunctionHelp.f_split(item.Pos, ","))
                {
                    var type = "AB".IndexOf(pp.Substring(0, 1)) == -1 ? "CD" : "AB";
                    if (!jtB0[type].Contains(pp))
                    {
                        jtB0[type].Add(pp);
                    }
                }
            }
        }

        /// <summary>
        /// SaveOrder returns the saved id. For user type "9", a non-empty id opens that order's
        /// OrderTDetail. The window then closes after roughly a one-second delay.
        /// </summary>
        async void GoConfirm(object sender, RoutedEventArgs e)
        {
            string retId = myvm.SaveOrder(txtAuditMsg.Text);
            if (retId != "" && myvm.UserType == "9")
            {
                FunctionHelp.showInfo2(new OrderTDetail(retId, "1", "0", myPageW), myPageW);
            }
            await Task.Yield();
            await Task.Delay(1000);
            CloseDeal();
        }


        void OnExit(object sender, RoutedEventArgs e)
        {
            CloseDeal();
        }

        /// <summary>
        /// Public so other views can close this window.
        /// </summary>
        public void CloseDeal()
        {
            this.Close();
        }

        private void FetchData(object sender, RoutedEventArgs e)
        {
            if (myvm == null)
            {
                return;
            }
            // Opens a modal dialog for the order's patient and file; its RetMsg becomes the view
            // model's PlatType.
            FetchData myss = new FetchData(myvm.OrderUpdate.patient_name, myvm.OrderUpdate.file_ks);
            myss.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender, "");
            myss.ShowDialog();
            myvm.PlatType = myss.RetMsg;
            myss.Close();
            myss = null;
        }

        /// <summary>
        /// Collapses the last Button found inside the element, only when it holds more than one
        /// button; showDel restores it to width 22.
        /// </summary>
        private void hideDel(object sender, MouseEventArgs e)
        {
            var ls = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");
            if (ls.Count > 1)
            {
                ls[ls.Count - 1].Width = 0;
            }
        }

        private void showDel(object sender, MouseEventArgs e)
        {
            var ls = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");
            if (ls.Count > 1)
            {
                ls[ls.Count - 1].Width = 22;
            }
        }
        /// <summary>
        /// Appends the clicked button's Tag, after a space, to the audit text, mirrors the whole
        /// text into return_work and closes the popup.
        /// </summary>
        void SetMsg(object sender, RoutedEventArgs e)
        {
            this.txtAuditMsg.Text += " " + (sender as Button).Tag.ToString();
            myvm.OrderUpdate.return_work = this.txtAuditMsg.Text;
            this.PopComm.IsOpen = false;
        }
        void GoPunish(object sender, RoutedEventArgs e)
        {
            // CloseOpen is called with the punish page key before a new Punish view is shown for
            // this order.
            FunctionHelp.CloseOpen("PunishPg");
            FunctionHelp.showInfo2(new Punish(OId, myvm.OrderSave.illegal_design, "0"), myPageW);
        }

        private void PopDistribute_Click(object sender, RoutedEventArgs e)
        {
            this.PopDistribute.IsOpen = true;
        }
        private void PopDemand_Click(object sender, RoutedEventArgs e)
        {
            this.PopDemand.IsOpen = true;
        }

        private void PopParam_Click(object sender, RoutedEventArgs e)
        {
            this.PopParam.IsOpen = true;
        }
        private void OnClinicDemand(object sender, RoutedEventArgs e)
        {
            this.readed = 1;
            this.PopClinicDemand.IsOpen = true;
        }

        private void PopComm_Click(object sender, RoutedEventArgs e)
        {
            this.PopComm.IsOpen = true;
        }
        private void OpenContext(object sender, RoutedEventArgs e)
        {
            var ms = (Button)sender;
            if (ms == null)
            {
                return;
            }
            // Anchors the button's context menu to the button so it opens next to it when opened
            // by code.
            ms.ContextMenu.PlacementTarget = ms;
            ms.ContextMenu.IsOpen = true;
        }

        private void PopAddr_Click(object sender, RoutedEventArgs e)
        {
            this.PopAddr.IsOpen = true;
        }


        private void PopParam2_Click(object sender, RoutedEventArgs e)
        {
            this.PopParam2.IsOpen = true;
        }

        private void PopAddl_Click(object sender, RoutedEventArgs e)
        {
            this.PopAddl.IsOpen = true;
        }

        void showRaw(object sender, RoutedEventArgs e)
        {
            // An id of "0" opens no side panel.
            string repId = myvm.OrderUpdate.id;
            if (repId != "0")
            {
                showRight(repId);
            }
        }

        /// <summary>
        /// Widens the window to 1600 (grid 1580, side panel 780) and recentres it on the host
        /// window's rectangle. For example, a host at Left 100 with Width 1920 and ActualWidth 1600
        /// gives Left = 160 + 100 = 260. Only the Content of a new OrderDDetail is embedded, and
        /// this window is passed to it.
        /// </summary>
        public void showRight(string repId)
        {
            double width = 1600;
            this.Width = width;
            this.grid.Width = width - 20;
            this.myBorder.Width = width;
            this.myRepeat.Width = 780;
            var main = FunctionHelp.GetWindowRectangle(myPageW);
            double xl = (main.Width - this.ActualWidth) / 2 + main.Left;
            double xt = (main.Height - this.ActualHeight) / 2 + main.Top;
            this.Left = xl;
            this.Top = xt;
            OrderDDetail dd = new OrderDDetail(repId, "1", this, myPageW, "1");
            this.myRepeat.Content = dd.Content;
        }

        /// <summary>
        /// Reverses showRight: the window goes back to 800 wide, the side panel to width 0 and its
        /// content is dropped, then the window is recentred the same way.
        /// </summary>
        public void closeRepeat()
        {
            double width = 800;
            this.Width = width;
            this.grid.Width = width - 20;
            this.myBorder.Width = width;
            this.myRepeat.Width = 0;
            myRepeat.Content = null;
            var main = FunctionHelp.GetWindowRectangle(myPageW);
            double xl = (main.Width - this.ActualWidth) / 2 + main.Left;
            double xt = (main.Height - this.ActualHeight) / 2 + main.Top;
            this.Left = xl;
            this.Top = xt;
        }
        void OnLoad(object sender, RoutedEventArgs e)
        {
            // For any user type other than "9", the height drops to 730; the catch covers a view
            // model that is already gone.
            try
            {
                if (myvm.UserType != "9")
                {
                    this.Height = 730;
                }
            }
            catch { }
            FunctionHelp.SetCenter(this);
        }
    }

}
