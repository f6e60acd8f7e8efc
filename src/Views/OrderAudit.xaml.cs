/*
 * Code-behind for a WPF page that lists orders in a paged DataGrid and lets the user narrow the
 * list with tab buttons, popups, prompts and radio buttons. Every filter handler writes its choice
 * into fields of the shared OrderAuditViewModel and then calls DealBack. DealBack sets NeedRef and
 * runs ResetChatInfor, which guards against re-entry, reloads the grid through DgRefresh and, when
 * NeedRef is 1, also reloads alert messages. DgLoadRow turns each loaded OrderInfo into display
 * captions, colours and tooltips. A one-minute DispatcherTimer calls OnCheck, which keeps a
 * two-minute reminder about pending orders in AlertDt until MsgNum8 falls to zero.
 */
using PelroLor.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text.Json;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using PelroLor.Utils;
using System.Windows.Media.Effects;
using System.Threading;
using PelroLor.ViewModels;
using System.Collections;
using Newtonsoft.Json.Linq;
using TextBlock = System.Windows.Controls.TextBlock;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using PelroLor.UserCtrl;
using System.Windows.Controls.Primitives;
using System.Net.NetworkInformation;
using System.Windows.Input.StylusPlugIns;
using System.Text.Json.Nodes;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderAudit.xaml 的交互逻辑
    /// </summary>
    public partial class OrderAudit : Page, IBasePage
    {
        /// <summary>
        /// Shared with XAML bindings as the DataContext; the handlers below change its filter
        /// fields before asking for a refresh.
        /// </summary>
        OrderAuditViewModel myvm = null;

        public OrderAudit()
        {
            // The view model is built and set as DataContext before InitializeComponent, so
            // bindings resolve against it when the XAML loads; myPage gives the view model a
            // reference back to this page.
            myvm = new OrderAuditViewModel();
            myvm.myPage = this;
            DataContext = myvm;
            InitializeComponent();
            
            // The pager's ReadData event is routed to DgRefresh, which receives the page number as
            // an int.
            GridPaging.ReadData += new DP.DgRefDelegate(DgRefresh);
            // Setting IsEnabled to true starts the timer here, so OnCheck ticks every minute from
            // construction on while Checking is still 0.
            CheckTimer.IsEnabled = true;
            CheckTimer.Tick += new EventHandler(OnCheck);
            CheckTimer.Interval = TimeSpan.FromMinutes(1);
            Checking = 0;
        }
        /// <summary>
        /// Re-entry guard for ResetChatInfor: 1 while a refresh is running.
        /// </summary>
        int isRef = 0;
        /// <summary>
        /// Total record count returned by GetOrder, handed to the pager.
        /// </summary>
        int total = 0;
        /// <summary>
        /// The filter button currently drawn as selected. DealSel restores its look before
        /// highlighting the next one, and OnCheck reads its name.
        /// </summary>
        private Button lastStatusBtn
        {
            get; set;
        }

        /// <summary>
        /// 1 after EnCheck has armed the reminder, 0 otherwise; DisCheck only stops the timer when
        /// this is 1.
        /// </summary>
        private int Checking { get; set; }
        private DispatcherTimer CheckTimer = new DispatcherTimer();
        public void EnCheck()
        {
            if (Checking == 0)
            {
                Checking = 1;
                CheckTimer.Start();
            }
        }
        /// <summary>
        /// Empty means no reminder is scheduled; otherwise it holds a "yyyy-MM-dd HH:mm:ss" due
        /// time that OnCheck parses back.
        /// </summary>
        private string AlertDt = "";
        /// <summary>
        /// Returns true, and disarms the reminder, only when there are no pending orders (MsgNum8
        /// is 0) and EnCheck had armed it. It also clears AlertDt and calls myvm.GetJd. A true
        /// result tells OnCheck to skip the rest of the tick.
        /// </summary>
        public bool DisCheck()
        {
            if (myvm.MsgNum8 == 0 && Checking == 1)
            {
                Checking = 0;
                CheckTimer.Stop();
                AlertDt = "";
                myvm.GetJd();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Can be called from any thread; BeginInvoke queues the work on the page's dispatcher. An
        /// empty errInfor means success and asks the main window to refresh; any other text reloads
        /// this list and shows the text in a message box.
        /// </summary>
        public void SendMain(string errInfor)
        {
            //主线程
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                if (errInfor == "")
                {
                    // If the page is not hosted in a window, Mywin is null and the success path
                    // does nothing. The casts expect a Main window whose DataContext is a
                    // MainViewModel.
                    Window Mywin = FunctionHelp.GetWindow(this);
                    if (Mywin != null)
                    {
                        ((Mywin.DataContext as MainViewModel)).RefLeft = 1; //临近页面刷新
                        (Mywin as Main).ResetChatInfor();
                    }
                }
                else
                {
                    DealBack(1);
                    FunctionHelp.ShowMsgBox(errInfor, 2);
                }
            }));
        }

        /// <summary>
        /// Example with ticks one minute apart: at 10:00 MsgNum8 is 3 and AlertDt is empty, so it
        /// becomes 10:02. The 10:01 tick is not due. At 10:02 the compare gives &lt;= 0 and the
        /// confirm box appears. Accepting switches to the btnPop3 tab and activates the window;
        /// declining pushes the due time to 10:04.
        /// </summary>
        public void OnCheck(object sender, EventArgs e)
        {
            if (DisCheck())
            {
                return;
            }
            if (myvm.MsgNum8> 0)
            {
                if (AlertDt == "")
                {
                    // Stored with seconds precision, so DateTime.Parse below reads back the same
                    // instant to the second.
                    AlertDt = DateTime.Now.AddMinutes(2).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    // Because the timer ticks once a minute, the prompt appears at the first tick
                    // at or after the due time, not exactly at it.
                    if (DateTime.Compare(DateTime.Parse(AlertDt), DateTime.Now) <= 0)
                    {
                        //打开提示；
                        if(FunctionHelp.showConfirmRed("您有"+ myvm.MsgNum8.ToString()+"个新订单需处理！", new string[]{ "立即接受" , "稍后提醒"},this) == true)
                        {
                            // Jumps only when another tab is already selected. With no selection
                            // yet (null), or btnPop3 already selected, the list is left as is.
                            if (lastStatusBtn != null && lastStatusBtn.Name != "btnPop3")
                            {
                                //直接跳到待审核项目下
                                DataFilt(btnPop3, null);
                            }
                            // Clearing AlertDt means the next tick with pending orders schedules a
                            // new reminder two minutes out.
                            AlertDt = "";
                            //激活自己
                            Window Mywin = FunctionHelp.GetWindow(this);
                            Mywin.Activate();
                        }
                        else
                            AlertDt = DateTime.Now.AddMinutes(2).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }

            }
            else
            {
                // No pending orders: drop any scheduled reminder so a later batch waits the full
                // two minutes again.
                AlertDt = "";
            }
        }
        /// <summary>
        /// Does work only when NeedRef is non-zero and no refresh is already in progress. NeedRef 1
        /// (from DealBack(1)) reloads the grid and then calls GetAlertMsg. NeedRef 2 (from
        /// Rd_Click) reloads the grid only. Afterwards NeedRef returns to 0 and the isRef guard is
        /// released.
        /// </summary>
        public void ResetChatInfor()
        {
            if (isRef == 1)
                return;
            if (myvm.NeedRef == 0)
                return;
            isRef = 1;
            // The pager is redrawn from the view model's PageSize and PageCur, which the filter
            // handlers reset, not from this 0 argument.
            DgRefresh(0);
            if (myvm.NeedRef==1)
            myvm.GetAlertMsg();  
            myvm.NeedRef = 0;
             isRef = 0;
        }

        /// <summary>
        /// GetOrder loads the rows for the requested page and returns the total count, which drives
        /// the pager. Any exception is swallowed, so a failed load leaves the grid and pager as
        /// they were.
        /// </summary>
        public void DgRefresh(int pageCur)
        {
            try
            {
                total = myvm.GetOrder(pageCur);
                if (myvm.OrderSh != null && GridPaging != null)
                {
                    this.GridPaging.ShowPages(total, myvm.PageSize, myvm.PageCur);
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Navigation parameter hook. Only strings starting with "nobaanel" are acted on, and the
        /// rest of the string is the suffix of a tab button name. Example: "nobaanel2" selects
        /// btnPop2 through DataFilt and then opens Pop2. "nobaanel5" does the same with Pop5. Other
        /// strings are ignored.
        /// </summary>
        public void SetExtraData(Object ExtraData)
        {
            if (ExtraData.ToString().IndexOf("nobaanel") == 0)
            {
                string navname = ExtraData.ToString().Replace("nobaanel", "");
                // Searches the btnUniform container for a Button with that name; a suffix with no
                // matching button yields null, which DataFilt then dereferences.
                Button nabtn = ControlsSearchHelper.GetChildObject<Button>(btnUniform, "btnPop" + navname);
                DataFilt(nabtn, null);
                if (navname == "2")
                    Pop2.IsOpen = true;
                if (navname == "5")
                    Pop5.IsOpen = true;
            }
        }

        /// <summary>
        /// Resets the view model to tab 0, page 1, 10 rows per page, with no auditor and key type
        /// 0. It then highlights btnPop0 through DealSel, which changes only the look, and runs a
        /// keyword search. Unlike DataFilt, it leaves type, is_return and is_urgent as they were.
        /// </summary>
        public void GotobtnPop0(string _params)
        { 
            myvm.filter = "0";
            myvm.SelId = "0";
            myvm.keytype = "0";
            myvm.PageSize = 10;
            myvm.PageCur = 1;

            Button nabtn = ControlsSearchHelper.GetChildObject<Button>(btnUniform, "btnPop0");
            DealSel(nabtn);
            DgSearch(_params);
        }

        /// <summary>
        /// Sets the keywords and asks for a full refresh, including alert messages.
        /// </summary>
        public void DgSearch(string keywords)
        {
            myvm.keywords = keywords;
            DealBack(1); 
        }

        /// <summary>
        /// Handles only the visual selection; the filter itself is set elsewhere. Restoring the
        /// previous button means text colour #333333 and image tab90, and selecting the new one
        /// means white text and tab91. Buttons whose names contain "_" are items inside a popup;
        /// their tab is found through the label named by swapping "btn" for "txt" in the part
        /// before "_".
        /// </summary>
        void DealSel(object sender)
        {
            try
            {
                Grid myparent;
                Image myimg;
              
                // On the first call nothing has been selected yet, so btnPop3 is assumed to be the
                // selected tab and is restored.
                if (lastStatusBtn == null)
                    lastStatusBtn = ControlsSearchHelper.GetChildObject<Button>(btnUniform, "btnPop3");
                // Previous selection was a popup item. For example, "btnPop2_1" splits to
                // "btnPop2" and maps to label "txtPop2". The label is greyed, then lastStatusBtn
                // is replaced by the first Button in the label's Grid, so the image reset below
                // hits the tab, not the popup item.
                if (lastStatusBtn.Name.IndexOf("_") >= 0)
                {
                    Label lasttextBlock = ControlsSearchHelper.GetChildObject<Label>(btnUniform, FunctionHelp.f_split(lastStatusBtn.Name, "_")[0].ToString().Replace("btn", "txt"));
                    lasttextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333"));
                    myparent = ControlsSearchHelper.GetParentObject<Grid>(lasttextBlock, "");
                    lastStatusBtn = ControlsSearchHelper.GetChildObject<Button>(myparent, "");
                }
                else
                {
                    // Plain tab: its optional txt label and its own foreground go back to grey.
                    TextBlock lastText = ControlsSearchHelper.GetChildObject<TextBlock>(btnUniform, FunctionHelp.f_split(lastStatusBtn.Name, "_")[0].ToString().Replace("btn", "txt"));
                    if (lastText != null)
                        lastText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333"));

                    lastStatusBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333"));
                }
                // Second restore pass on the tab, now resolved in either branch: the tab's Grid
                // image goes back to tab90 and its text goes back to grey.
                if (lastStatusBtn != null)
                {
                    myparent = ControlsSearchHelper.GetParentObject<Grid>(lastStatusBtn, "");
                    if (myparent != null)
                    {
                        myimg = (Image)ControlsSearchHelper.GetChildObject<Image>(myparent, "");
                        if (myimg != null)
                            myimg.Source = new BitmapImage(new Uri("../Images/tab90.png", UriKind.Relative));

                        //恢复原来的显示
                        TextBlock lastText = ControlsSearchHelper.GetChildObject<TextBlock>(btnUniform, FunctionHelp.f_split(lastStatusBtn.Name, "_")[0]
                            .ToString().Replace("btn", "txt"));
                        if (lastText != null)
                            lastText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333")); 
                        lastStatusBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#333333"));
                    }
                }
                // A sender that is not a Button leaves lastStatusBtn null, so nothing is
                // highlighted and the next call falls back to btnPop3.
                lastStatusBtn = sender as Button;
                if (lastStatusBtn != null)
                {
                    string bname = lastStatusBtn.Name;
                    // Substring tests on the name: any name containing "2_", "5_", "9_" or "17_"
                    // is treated as a popup item.
                    if (bname.IndexOf("2_") >= 0 || bname.IndexOf("5_") >= 0 || bname.IndexOf("9_") >= 0 || bname.IndexOf("17_") >= 0)
                    {
                        string tstbox= FunctionHelp.f_split(bname, "_")[0].ToString();
                        tstbox = tstbox.Replace("btn", "txt");
                        Label newText = ControlsSearchHelper.GetChildObject<Label>(btnUniform,tstbox );
                        newText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                        // The tab's label takes the chosen item's Content, so the tab shows which
                        // option is active.
                        newText.Content = lastStatusBtn.Content;
                        lastStatusBtn.Name = bname;
                        //变背景，覆盖图标 显示不同的文字
                        myparent = ControlsSearchHelper.GetParentObject<Grid>(newText, "");
                        if (myparent != null)
                        {
                            myimg = (Image)ControlsSearchHelper.GetChildObject<Image>(myparent, "");
                            if (myimg != null)
                                myimg.Source = new BitmapImage(new Uri("../Images/tab91.png", UriKind.Relative));
                        }
                        // All three option popups are closed once an item is chosen.
                        Pop2.IsOpen = false;
                        Pop5.IsOpen = false;
                        Pop17.IsOpen = false;
                    }
                    else
                    {
                        // Plain tab: its own Grid image switches to tab91. The txt label turns
                        // white if it exists; otherwise the button's own text turns white.
                        myparent = ControlsSearchHelper.GetParentObject<Grid>(lastStatusBtn, "");
                        if (myparent != null)
                        {
                            myimg = (Image)ControlsSearchHelper.GetChildObject<Image>(myparent, "");
                            if (myimg != null)
                                myimg.Source = new BitmapImage(new Uri("../Images/tab91.png", UriKind.Relative));
                        }
                        TextBlock lastText = ControlsSearchHelper.GetChildObject<TextBlock>(btnUniform, FunctionHelp.f_split(lastStatusBtn.Name, "_")[0].ToString().Replace("btn", "txt"));
                        if (lastText != null)
                            lastText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                        else
                            lastStatusBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    }
                }
            }
            catch (Exception e1)
            {
                // Failures in the visual lookup, such as a label that is not found, are shown to
                // the user rather than thrown.
                MessageBox.Show(e1.Message);
            }
        }
        /// <summary>
        /// The filter code comes from the button name: "btnPop3" gives "3", and "btnPop2_1" gives
        /// "2-1". Keyword, key type, type/return/urgent flags ("9" in each), auditor and page are
        /// reset. The list is reloaded before the selection is redrawn.
        /// </summary>
        private void DataFilt(object sender, RoutedEventArgs e)
        {
            myvm.filter = (sender as Button).Name.Replace("btnPop", "").Replace("_", "-").ToString();
            try
            {
                myvm.keytype = "0";
                myvm.keywords = "";
                myvm.type = "9";
                myvm.is_return = "9";
                myvm.is_urgent = "9";
                myvm.SelId = "0";
                myvm.PageCur = 1;
                DealBack(1);
                DealSel(sender);
            }
            catch (Exception e1)
            { }
        }

        private void Pop2_Click(object sender, RoutedEventArgs e)
        {
            DealSel(sender);
            Pop2.IsOpen = true;
        }

        private void Pop3_Click(object sender, RoutedEventArgs e)
        {
            DealSel(sender);
            Pop3.IsOpen = true;
        }
        private void Pop5_Click(object sender, RoutedEventArgs e)
        {
            DealSel(sender);
            Pop5.IsOpen = true;
        }
        /// <summary>
        /// The button's Tag (1–3) picks the field to search and the prompt text; any other tag
        /// keeps only the bare prompt prefix. A result code of 0 means the prompt was cancelled and
        /// nothing changes. Otherwise the entered text becomes the keyword, with key type equal to
        /// the tag, starting at page 1.
        /// </summary>
        private void Cell_Click(object sender, RoutedEventArgs e)
        { 
            string sitem = ((sender as Button).Tag).ToString();
            string placetext = "请输入";
            string defaultAn = "";
            switch (sitem)
            {
                case "1":
                    placetext += "病人姓名：";
                    break;
                case "2":
                    placetext += "诊所名称：";
                    break;
                case "3":
                    placetext += "医生姓名：";
                    break;
              }
            Result myrt = FunctionHelp.ShowPrompt(placetext, defaultAn, this);
            if (myrt.code == 0)
                return;

            myvm.keywords = myrt.data.ToString();
            myvm.keytype = sitem;
            myvm.PageCur = 1;
            DealBack(1);
        }
        /// <summary>
        /// Opens a filter dialog for the kind named by the Tag. The first element of the returned
        /// ArrayList is stored as filterId. Tag "1" maps to key type "4", and any other tag maps to
        /// "5". PageCur is not reset here, unlike Cell_Click.
        /// </summary>
        private void Cell4_Click(object sender, RoutedEventArgs e)
        {
            string sitem = ((sender as Button).Tag).ToString();
            string placetext = "";
            switch (sitem)
            {
                case "1":
                    placetext = "设计师：";
                    break;
                case "2":
                    placetext = "加工厂：";
                    break;

            }
            Result myrt = FunctionHelp.ShowFilter(sitem, placetext, "", "", "", this);
            if (myrt.code == 0)
                return;

            ArrayList myrb = (ArrayList)myrt.data;
            myvm.filterId = myrb[0].ToString();
            myvm.keytype = sitem == "1" ? "4" : "5";
            DealBack(1);
        }
        /// <summary>
        /// Runs as each grid row loads and writes display fields back onto the bound OrderInfo.
        /// Because these writes persist on the object, appended status suffixes are guarded with
        /// EndsWith so a reloaded row does not get them twice. Later blocks override earlier ones:
        /// the status 10/11 block runs last.
        /// </summary>
        private void DgLoadRow(object sender, DataGridRowEventArgs e)
        {
            DataGridRow dr = e.Row;
            if (dr == null)
                return;
            OrderInfo myOrder = (OrderInfo)dr.Item;
            if (myOrder == null)
                return;
            // Parses status as an integer only when fid is set and not "0"; a "预览" caption is set
            // when the status is above 2.
            if (!(string.IsNullOrEmpty(myOrder.fid)) && myOrder.fid != "0" && int.Parse(myOrder.status) > 2)
                myOrder.jgd_btn = "预览";
            if (myOrder.user!=null && !(string.IsNullOrWhiteSpace(myOrder.user.nick_name)))
                {
                myOrder.user.company = myOrder.user.nick_name;
            }
            if (myOrder.design != null && !(string.IsNullOrWhiteSpace(myOrder.design.nick_name)))
            {
                int nlen = myOrder.design.nick_name.Length;
                // Shortens the designer's nick name to at most 4 characters, for example a
                // 6-character name keeps its first 4. The object itself is changed.
                myOrder.design.nick_name = myOrder.design.nick_name.Substring(0, nlen > 4 ? 4 : nlen);
            }
            // Clears any colour left from an earlier load of this row so the rules below start
            // from the default.
            dr.ClearValue(Control.ForegroundProperty);
            dr.ToolTip = " 送件日期:" +  myOrder.send_time;
            // Example: is_urgent "1", is_return "0", type "1" gives "急-正做(全)", followed by
            // whatever GetTestName returns for the test flags.
            myOrder.pro_types = (myOrder.is_urgent == "1" ? "急-" : "") +
               (myOrder.is_return == "0" ? "正做" : "返工") +
               (myOrder.type == "1" ? "(全)" : "(设)")+
                FunctionHelp.GetTestName(myOrder.is_test, myOrder.is_testr,"-");
            // is_ask values 1, 2 and 3 mark an order waiting on a question. Each hides the audit
            // button, offers "取消待问", adds the matching suffix to the status name and colours the
            // row green.
            if(myOrder.is_ask == "1")
            {
                myOrder.audit_btn = ""; myOrder.cancel_btn = "取消待问";
                if (!(myOrder.status_name ?? "").EndsWith("-审核待问"))
                    myOrder.status_name = myOrder.status_name + "-审核待问";
                dr.Foreground = Brushes.Green;
            }
            if (myOrder.is_ask == "2")
            {
                myOrder.audit_btn = ""; myOrder.cancel_btn = "取消待问";
                if (!(myOrder.status_name ?? "").EndsWith("-设计待问"))
                    myOrder.status_name = myOrder.status_name + "-设计待问";
                dr.Foreground = Brushes.Green;
            }
            if (myOrder.is_ask == "3")
            {
                myOrder.audit_btn = ""; myOrder.cancel_btn = "取消待问";
                if (!(myOrder.status_name ?? "").EndsWith("-工厂待问"))
                    myOrder.status_name = myOrder.status_name + "-工厂待问";
                dr.Foreground = Brushes.Green;
            }
            // Status 2 with no open question shows "审核", in red when the current user is the
            // assigned auditor and blue otherwise. An empty audit_id then overrides this, even in
            // a question state, with "接单" in purple.
            if (myOrder.status == "2")
            {
               if(myOrder.is_ask == "0")
            {
                    myOrder.audit_btn = "审核";
                    if(myOrder.audit_id == LoginInfo.CurrentUser.id)
                        dr.Foreground = Brushes.Red;
                    else
                        dr.Foreground = Brushes.Blue;
                }
                if (string.IsNullOrEmpty(myOrder.audit_id))
                {
                    myOrder.audit_btn = "接单";
                    dr.Foreground = Brushes.Purple;
                }

            }
            else
            if (myOrder.status == "1")
            {
                // Status 1 always offers "接单"; only rows already assigned to the current user turn
                // purple.
                if (!string.IsNullOrEmpty(myOrder.audit_id) && myOrder.audit_id == LoginInfo.CurrentUser.id)
                {
                    myOrder.audit_btn = "接单"; 
                   dr.Foreground = Brushes.Purple;
                }
                else
                { myOrder.audit_btn = "接单"; }
            }
            else
            {
                // Any other status shows "详情", except while a question is open. Status 13 and -1
                // also get their own cancel captions.
                if(myOrder.status == "13")
                { myOrder.cancel_btn = "取消暂停"; }
                if (myOrder.status == "-1")
                { myOrder.cancel_btn = "取消删除"; }
                if(myOrder.cancel_btn != "取消待问")
                {  myOrder.audit_btn = "详情"; }

            }
            // Status 10 or 11 replaces the button with "处理". The tooltip shows return_design for
            // 10 and return_factory for 11, in place of the send date.
            if (myOrder.status == "10" || myOrder.status == "11")
            {
                myOrder.audit_btn = "处理";
                dr.ToolTip = "原因:" +(myOrder.status == "10"?myOrder.return_design:myOrder.return_factory);
            }
        }
        private void Pop17_Click(object sender, RoutedEventArgs e)
        {
            Pop17.IsOpen = true;
        }
        private void PopA_Click(object sender, RoutedEventArgs e)
        {
            PopA.IsOpen = true;
        }
        /// <summary>
        /// Radio name format is "btnPopA_" followed by two characters. The first picks the field (1
        /// type, 2 is_return, 3 is_urgent) and the second is its value. Example: "btnPopA_21" sets
        /// is_return to "1".
        /// </summary>
        private void TypeFilt(object sender, RoutedEventArgs e)
        {
            PopA.IsOpen = false;
            RadioButton btn = sender as RadioButton;
            if (btn == null)
            {
                return;
            }
            string stype = btn.Name.ToString().Replace("btnPopA_", "");
            string stype1 = stype.Substring(0, 1);
            string stype2 = stype.Substring(1, 1);
            switch (stype1)
            {
                case "1":
                    myvm.type = stype2;
                    break;
                case "2":
                    myvm.is_return = stype2;
                    break;
                case "3":
                    myvm.is_urgent = stype2;
                    break;
            }
            DealBack(1);
        }
        private void PopB_Click(object sender, RoutedEventArgs e)
        {
            PopB.IsOpen = true;
        }
        /// <summary>
        /// The auditor popup opens only when the view model has at least one auditor.
        /// </summary>
        private void PopC_Click(object sender, RoutedEventArgs e)
        {
            if (myvm.Auditors == null || myvm.Auditors.Length == 0)
                return;
            PopC.IsOpen = true;
        }
        /// <summary>
        /// The radio's Tag becomes both filterB and the main filter.
        /// </summary>
        private void TypeFiltB(object sender, RoutedEventArgs e)
        {
            PopB.IsOpen = false;
            RadioButton btn = sender as RadioButton;
            if (btn == null)
            {
                return;
            }
            myvm.filterB = ((sender as RadioButton).Tag).ToString();
            myvm.filter = ((sender as RadioButton).Tag).ToString();
            DealBack(1);
        }
        /// <summary>
        /// Suppresses the row action after a double-click on a button inside a row. The Button call
        /// sets this to 0. The following call from the grid sees 0, restores 1 and marks the event
        /// handled.
        /// </summary>
        private int doubleGid = 1;
        private void dgDataSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(sender is Button)
            {
                doubleGid = 0;
                return;
            }
            if (doubleGid == 0)
            {
                doubleGid = 1;
                e.Handled = true;
                return;
            }
            // Hit-tests the click point and walks up the visual tree until it reaches the
            // enclosing DataGridRow.
            Point pt = e.GetPosition(dgDataSource);
            DependencyObject obj = dgDataSource.InputHitTest(pt) as DependencyObject;
            while (obj != null)
            {
                if (obj is DataGridRow)
                {
                    OrderInfo selRow = (OrderInfo)(((obj as DataGridRow).DataContext));
                    if (selRow == null)
                        break;
                    // The order id and return flag are stored even for unassigned rows, but
                    // details are shown only when audit_id is set.
                    myvm.OId = selRow.id;
                    myvm.IsReturn = selRow.is_return;
                    if (string.IsNullOrEmpty(selRow.audit_id))
                        break;
                    myvm.ShowInfor(selRow.is_return, selRow.is_testr);  
                    break;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
        }
        /// <summary>
        /// Records the foreground brush of the clicked row, as text, in the grid's Tag.
        /// </summary>
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            ////说明选中了列表，记录下状态
            Point pt = e.GetPosition(dgDataSource);
            DependencyObject obj = dgDataSource.InputHitTest(pt) as DependencyObject;
            while (obj != null)
            {
                if (obj is DataGridRow)
                {
                    var crr = (obj as DataGridRow).Foreground;
                    dgDataSource.Tag = crr.ToString();
                    break;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
        }
        /// <summary>
        /// PlacementTarget anchors the menu to the button before it is opened from code.
        /// </summary>
        public void OpenContext(Button mybtn)
        {
            mybtn.ContextMenu.PlacementTarget = mybtn;
            mybtn.ContextMenu.IsOpen = true;
        }
        /// <summary>
        /// Marking the event handled stops the menu from opening on its own, so menus open only
        /// through OpenContext.
        /// </summary>
        private void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// A non-zero NeedRef already set is kept, so the first request's mode wins. DealBack(0)
        /// while NeedRef is 0 does nothing.
        /// </summary>
        public void DealBack(int NeedRef)
        {
            if (myvm.NeedRef == 0)
                myvm.NeedRef = NeedRef;
            if (myvm.NeedRef != 0)
                ResetChatInfor();
        }
        /// <summary>
        /// The menu item's Tag gives the target page and the owning button's Tag gives goname. If a
        /// PopAudit window is already open, ActivateOpen returns true and no new one is created.
        /// Designer and factory ids fall back to "0" when those objects are missing, and a page
        /// name of "0" is replaced by the row's status. Exceptions are caught and discarded.
        /// </summary>
        private void HandleBack(object sender, RoutedEventArgs e)
        {
            string pagename = ((sender as MenuItem).Tag).ToString();
            var theButton = FunctionHelp.GetParentFromMenu(sender);
            if (theButton != null)
            {
                string goname = ((theButton as Button).Tag).ToString();
                try
                {
                    OrderInfo myRow = (theButton as FrameworkElement).DataContext as OrderInfo;
                    if (myRow == null)
                        return;
                    if (FunctionHelp.ActivateOpen("PopAuditPg"))
                        return;
                    string opType = "1";
                    string sid = "0"; if (myRow.design != null)
                        sid = myRow.sid;
                    string fid = "0";
                    if (myRow.factory != null)
                        fid = myRow.fid;
                    if (pagename == "0")
                        pagename = myRow.status;
                    FunctionHelp.showInfo2(new PopAudit
                        (goname, 
                        null, "0", fid, sid, pagename, myRow.user.id,
                        "0", myRow.type, opType, 0,"1"), this);
                }
                catch (Exception e1)
                {
                    string messg = e1.Message;
                }
            }
        }
        /// <summary>
        /// Filters by the auditor id in the radio's Tag, back on page 1. DealBack(2) reloads the
        /// list without reloading alert messages.
        /// </summary>
        private void Rd_Click(object sender, RoutedEventArgs e)
        {
            myvm.SelId = ((object)(((FrameworkElement)(sender as RadioButton)).Tag)).ToString();
            myvm.PageCur = 1;
            DealBack(2);
            PopC.IsOpen = false;
        }
        /// <summary>
        /// With NeedRef at 0, ResetChatInfor returns at once, so the explicit DgRefresh is what
        /// loads the first page; with NeedRef set, the list is fetched twice.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            ResetChatInfor(); 
            DgRefresh(0);
        }
    }
}
