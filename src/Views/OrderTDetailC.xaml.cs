/*
 * A WPF window that shows one order and lets the user edit its two material lists. The constructor
 * stores its arguments and calls RefPage, which creates an OrderTDetailViewModel as DataContext
 * and starts RecoverSet without awaiting it. RecoverSet polls the view model for up to about five
 * seconds, then fills four position text boxes through drawJt. The material menus and buttons open
 * SelMaterial, SelSys or SelProject dialogs, write the results into myvm.Jt0Mate or myvm.Jt1Mate,
 * rebuild the AB/CD position groups with RefJtB, and rebind the two lists with ListBind. Action
 * buttons call a view-model save method, and on success refresh a PatientS owner and close.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using ImTools;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderTDetailC.xaml 的交互逻辑
    /// </summary>
    public partial class OrderTDetailC : Window
    {
        public string OId;
        public string OrderId;
        /// <summary>
        /// Holds "0" or "1"; copyProj uses it to pick SelSys ("1") or SelMaterial (anything else).
        /// drawJt and OnEdit overwrite it, so after the four drawJt calls in RecoverSet it ends as
        /// "1".
        /// </summary>
        public string JtValue { get; set; }
        public string LgValue { get; set; }
        public object MainWin;
        private int batDeal;
        public string PassFlag;
        private int readed = 1;
        public string DetailType = "1";
        private string[] seted1;
        private string[] seted0;
        private string beginBtn;
        private string endBtn;
        private string audit = "1";
        private Result myres;
        private Canvas mycanvas;
        /// <summary>
        /// The window that owns this one, found from MainWin in RefPage. It is used as the dialog
        /// Owner and is checked for type (PatientS, Chat, MainM) to decide what to refresh or
        /// reopen.
        /// </summary>
        public Window myPageW;
        OrderTDetailViewModel myvm;
        Tooth[] myTooth;//存牙齿信息
        public int num;
        Hashtable myLines;
        Hashtable myLgs;
        Hashtable myLge;
        /// <summary>
        /// Position groups built by RefJtB, or copied from the view model in RecoverSet. Each maps
        /// the keys "AB" and "CD" to a list of distinct position strings.
        /// </summary>
        private Dictionary<string, ArrayList> jtB1;
        private Dictionary<string, ArrayList> jtB0;
        private int selTooth;
        private int manualSet;
        /// <summary>
        /// The order of steps matters: MainWin, OId and DetailType must be assigned before RefPage,
        /// which reads them. OrderId has not been assigned at this point, so the view model
        /// receives its default value.
        /// </summary>
        public OrderTDetailC(string _OId, string _DetailType, object _MainWin)
        {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(Page_UnLoaded);
            MainWin = _MainWin;
            OId = _OId;
            DetailType = _DetailType;
            RefPage();
            // Lets the user drag the borderless window by pressing on the grid.
            this.grid.MouseLeftButtonDown += delegate { this.DragMove(); };
        }
        /// <summary>
        /// Edits or duplicates one material entry through a selection dialog. If the dialog is not
        /// confirmed, nothing changes. If its chi_copy is 1, a new entry is added through SetMat.
        /// Otherwise the passed Material is overwritten in place, and the caller rebinds the lists
        /// afterwards.
        /// </summary>
        private void copyProj(Material mydemand)
        {
            string myChi = "0";
            bool? res = null;
            string[] demand = null;
            string toothes;
            string mytitle;
            string mycopy = "0";
            if (JtValue == "1")
            {
                SelSys myjt = new(myvm.OrderSave, mydemand, 0) { Owner = myPageW };
                res = myjt.ShowDialog();
                // The SelSys branch fills all four fields. The SelMaterial branch below leaves
                // platform and model as empty strings and is the only branch that sets myChi.
                demand = new string[] { myjt.goods_id, myjt.goods_name, myjt.goods_plat, myjt.goods_model, "" };
                toothes = myjt.toothes;
                mytitle = myjt.goods_name;
                mycopy = myjt.chi_copy.ToString();
                myjt.Close();
            }
            else
            {
                // Only this branch returns when OrderSave is null; the SelSys branch passes
                // OrderSave to the dialog even when it is null.
                if (myvm.OrderSave == null)
                {
                    return;
                }
                SelMaterial jt0 = new(myvm.OrderSave, mydemand, 0, 0) { Owner = myPageW };
                res = jt0.ShowDialog();
                demand = new string[] { jt0.goods_id, jt0.goods_name, "", "", "" };
                toothes = jt0.toothes!;
                mytitle = jt0.goods_name;
                myChi = jt0.chi_type;
                mycopy = jt0.chi_copy.ToString();
                jt0.Close();
            }
            if (res != true)
            {
                return;
            }

            if (mycopy == "1")
            {
                myvm.SetMat(toothes, mytitle, 1, JtValue, demand[0], demand[1], demand[2], demand[3]);
                // Sets chi_type on the last element of Jt0Mate whichever dialog ran. After the
                // SelSys branch, myChi is still "0".
                myvm.Jt0Mate[^1].chi_type = myChi;
            }
            else
            {
                mydemand.id = demand[0];
                mydemand.GoodsName = demand[1];
                mydemand.Pos = toothes;
                mydemand.chi_type = myChi;
                mydemand.JtPlat = demand[2];
                mydemand.JtModel = demand[3];
            }
        }
        /// <summary>
        /// Opens SelProject in mode 2 and appends whatever it returns to the view-model lists. It
        /// then rebuilds the AB/CD groups and their comma-joined display strings. It returns a
        /// two-element list, index 0 for Jt0Mate and index 1 for Jt1Mate, and either element may be
        /// null when nothing was added.
        /// </summary>
        private List<Material[]> addProj()
        {
            SelProject project = new(null, null, 2, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id) { Owner = myPageW };
            project.ShowDialog();
            List<Material[]> addItem = new();
            // The dialog's arrays are read after ShowDialog returns, and the Close call comes only
            // after they are read.
            addItem.Add(project.Jt0Mate);
            addItem.Add(project.Jt1Mate);
            project.Close();
            if (project.Jt0Mate != null)
            {
                myvm.Jt0Mate = ArrayTools.Append(myvm.Jt0Mate, project.Jt0Mate);
            }
            if (project.Jt1Mate != null)
            {
                myvm.Jt1Mate = ArrayTools.Append(myvm.Jt1Mate, project.Jt1Mate);
            }

            RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
            if (jtB0 != null)
            {
                // JtB0Dis and JtB1Dis always hold the AB string at index 0 and the CD string at
                // index 1; drawJt indexes them that way.
                myvm.JtB0Dis = new List<string> { FunctionHelp.ArrToStr(jtB0["AB"], ","), FunctionHelp.ArrToStr(jtB0["CD"], ",") };
            }
            if (jtB1 != null)
            {
                myvm.JtB1Dis = new List<string> { FunctionHelp.ArrToStr(jtB1["AB"], ","), FunctionHelp.ArrToStr(jtB1["CD"], ",") };
            }
            return addItem;
        }
        /// <summary>
        /// If the view model's OpenWin is 1, this unload is skipped once and OpenWin is reset to 0.
        /// Otherwise the order data is cleared and myvm is set to null, which also ends the polling
        /// loop in RecoverSet. Any exception here is swallowed.
        /// </summary>
        private void Page_UnLoaded(object sender, RoutedEventArgs e)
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
                auditBtns.Visibility = Visibility.Hidden;
                myvm = null;
            }
            catch
            {

            }

        }
        /// <summary>
        /// Builds a fresh view model for OId, DetailType and OrderId and makes it the DataContext.
        /// MainWin must be a DependencyObject for the cast here.
        /// </summary>
        public void RefPage()//刷新页面
        {
            myPageW = FunctionHelp.GetWindow((DependencyObject)MainWin);//窗口对象
            myvm = new OrderTDetailViewModel(OId, DetailType, OrderId) { myPageM = MainWin, myPage = this };
            DataContext = myvm;
            myvm.Loading = 0;
            // Not awaited; RecoverSet yields first, so the constructor returns before it does any
            // work.
            RecoverSet();
        }
        /// <summary>
        /// Writes one position text box from the view model's display strings. JtValue "1" fills
        /// the txtZzwz boxes with the raw string, and any other value fills the txtXfwz boxes
        /// through lgDis. A pre other than "AB" or "CD" writes nothing. RecoverFlag is 2 while the
        /// box is written and 0 afterwards.
        /// </summary>
        private void drawJt(string jtValue, string pre)
        {
            JtValue = jtValue;
            if (myvm == null)
            {
                return;
            }
            myvm.RecoverFlag = 2;
            if (pre == "AB" && JtValue == "1")
            {
                // Requires JtB1Dis (or JtB0Dis below) to hold at least two entries, index 0 for AB
                // and index 1 for CD.
                txtZzwzAB.Text = myvm.JtB1Dis[0];
            }
            else if (pre == "CD" && JtValue == "1")
            {
                txtZzwzCD.Text = myvm.JtB1Dis[1];
            }
            else if (pre == "AB")
            {
                txtXfwzAB.Text = FunctionHelp.lgDis(myvm.JtB0Dis[0], "");
            }
            else if (pre == "CD")
            {
                txtXfwzCD.Text = FunctionHelp.lgDis(myvm.JtB0Dis[1], "");
            }
            myvm.RecoverFlag = 0;

        }
        /// <summary>
        /// Waits while RecoverFlag stays 1, checking every 100 ms for at most 50 checks (about 5
        /// seconds), then fills the window from the loaded data.
        /// </summary>
        private async void RecoverSet()//还原设置
        {
            await Task.Yield();
            int num = 0;
            // Stops early when Unloaded has set myvm to null.
            while (myvm != null && myvm.RecoverFlag == 1 && num < 50)
            {
                await Task.Delay(100);
                num++;
            }
            if (myvm == null)
            {
                return;
            }
            // MyUserInfo still being null after the wait is treated as a load failure: ErrMsg is
            // shown and the window closes on the dispatcher.
            if (myvm.MyUserInfo == null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FunctionHelp.ShowAlert(myvm.ErrMsg, 2);
                    Close();
                }));
                return;
            }
            if (!string.IsNullOrEmpty(myvm.MyUserInfo.audit_desc))
            {
                readed = 0;
            }

            // The dictionaries are shared with the view model, not copied, so later changes
            // through myvm.jtB1 and myvm.jtB0 are visible here until RefJtB replaces them.
            jtB1 = myvm.jtB1;
            jtB0 = myvm.jtB0;
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");

            if (myvm.MyUserInfo != null)
            {
                // Builds the address and courier-number text; a null ex_code gives an empty number
                // rather than the text "null".
                myvm.AddrDh = "地址:" + myvm.MyUserInfo.address + ";\r\n快递单号:" + (myvm.OrderUpdate.ex_code == null ? "" : myvm.OrderUpdate.ex_code);
            }
            else
            {
                btnAddr.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// On every key release, opens the combo box drop-down and asks the view model to look up
        /// clinics using the trimmed text.
        /// </summary>
        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            string newname = (((ComboBox)sender)!).Text!.Trim();
            (((ComboBox)sender)!).IsDropDownOpen = true;
            myvm.GetClinic(newname);
        }
        /// <summary>
        /// Copies the radio button's Tag into OrderSave.status. Nothing happens if the Tag, the
        /// view model or OrderSave is missing.
        /// </summary>
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            if (((RadioButton)sender).Tag != null && myvm != null && myvm.OrderSave != null)
            {
                myvm.OrderSave.status = ((RadioButton)sender).Tag.ToString()!;
            }
        }

        /// <summary>
        /// Switches from this detail window to the chat for the same order. The parent is the main
        /// window when it can be found (through a Chat's or PatientS's MainWin, or myPageW itself),
        /// and otherwise stays myPageW. The main view model's OId is set before the chat opens.
        /// </summary>
        private void GoChat(object sender, RoutedEventArgs e)
        {
            Window par = myPageW;
            try
            {
                if (myPageW is Chat)
                {
                    par = (MainM)((Chat)myPageW).MainWin;
                }
                if (myPageW is PatientS)
                {
                    par = ((PatientS)myPageW).MainWin;
                }
                if (myPageW is MainM)
                {
                    par = (MainM)myPageW;
                }
                if (par is MainM)
                {
                    ((MainMViewModel)(((MainM)par).DataContext)).OId = OId;

                }
            }
            catch (Exception err)
            {
                // The exception message is captured but not used, so a failed cast just leaves par
                // as found so far.
                string msg = err.Message;
            }

            FunctionHelp.CloseOpen("ChatPg");
            Chat chat = new(OId, myvm.OrderUpdate.is_testr!, myvm.OrderUpdate.is_return!, par);
            // PatientOpen is set to 2 while the chat is shown and this window closes, then set
            // back to 1.
            if (par is MainM)
            {
                ((MainM)par).PatientOpen = 2;
            }
            FunctionHelp.showInfo2(chat, par);
            this.Close();
            if (par is MainM)
            {
                ((MainM)par).PatientOpen = 1;
            }

        }
        private void PrintGrid(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes any open print window first, so a print window opened earlier is not left
                // open beside the new one.
                FunctionHelp.CloseOpen("OrderPrintPg");
                FunctionHelp.showInfo2(new OrderPrint2(myvm.OId, 1), myPageW);
            }
            catch
            {

            }

        }
        /// <summary>
        /// ItemsSource is cleared before it is reassigned so the lists re-read their items.
        /// Assigning the same array again would not refresh entries that were edited in place.
        /// </summary>
        private void ListBind()
        {
            listJt.ItemsSource = null;
            listJt.ItemsSource = myvm.Jt1Mate;
            listMt.ItemsSource = null;
            listMt.ItemsSource = myvm.Jt0Mate;
        }
        /// <summary>
        /// Handles the result of a SelMaterial dialog. With mydemand null it adds a new Jt0Mate
        /// entry; otherwise it updates or removes mydemand. The change is sent through setProject
        /// with type "0" and the list is rebound. Nothing happens if the dialog is not confirmed.
        /// </summary>
        private void refProject0(SelMaterial mywin, Material mydemand)
        {
            bool? res = mywin.ShowDialog();
            mywin.Close();
            if (res == true)
            {
                int toothnum = FunctionHelp.ComputeNum(mywin.toothes, "");

                string mychi = mywin.chi_type;
                if (mychi == "1")
                {
                    // A chi_type of 1 becomes "2" when the goods name has a hyphen after its first
                    // character, and stays "1" otherwise. Example: "X-Y" has its hyphen at index
                    // 1, so it gives "2"; "-X" has its hyphen at index 0, so it gives "1".
                    mychi = mywin.goods_name.IndexOf("-") > 0 ? "2" : "1";
                }
                if (mydemand == null)//增加
                {
                    // Adding with no selected positions does nothing; the project "0" passed next
                    // means a new record, and the returned proid is stored on the new entry.
                    if (mywin.toothes == "")
                    {
                        return;
                    }

                    string proid = myvm.setProject("0", "0", mywin.goods_id!, toothnum.ToString(), mywin.toothes!, mychi, "", "");
                    //界面添加
                    int toothnum1 = FunctionHelp.ComputeNum(mywin.toothes!, "");
                    myvm.Jt0Mate = ArrayTools.Append(myvm.Jt0Mate, new Material { id = mywin.goods_id, proid = proid, chi_type = mychi, Pos = mywin.toothes, GoodsName = mywin.goods_name, GoodsNum = toothnum1, JtPlat = "", JtModel = "", exclude = "", is_compensate = "0" });
                }
                else//修改
                {
                    // An edit that leaves no positions removes the entry from the list, but
                    // setProject below is still called with the empty positions and the existing
                    // proid.
                    if (mywin.toothes == "")
                    {
                        myvm.Jt0Mate = ArrayTools.Remove(myvm.Jt0Mate, mydemand);
                    }
                    else
                    {
                        // The entry is found by matching GoodsName and Pos, not by reference, so
                        // with duplicate entries the first match is the one updated. GoodsNum is
                        // recomputed with that entry's own exclude value.
                        Material m0 = ArrayTools.FindFirst(myvm.Jt0Mate, item => item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos!)!;
                        if (m0 != null)
                        {
                            m0.Pos = mywin.toothes;
                            m0.GoodsName = mywin.goods_name;
                            m0.GoodsNum = FunctionHelp.ComputeNum(m0.Pos, m0.exclude);
                            m0.id = mywin.goods_id;
                            m0.chi_type = mychi;
                        }
                    }
                    myvm.setProject("0", mydemand.proid!, mywin.goods_id!, toothnum.ToString(), mywin.toothes!, mychi, "", "");
                }
                ListBind();
            }
            
        }
        /// <summary>
        /// Context-menu handler for the Jt0Mate list, active only when UserType is "9". The
        /// Material is taken from the ListBoxItem that contains the menu's button. The tag selects
        /// the action: 4 edit, 9 delete, 7 copy, 3 add.
        /// </summary>
        private void editProject0(object sender, RoutedEventArgs e)
        {
            if (myvm.UserType != "9")
            {
                return;
            }
            //菜单类型
            string mytag = ((MenuItem)sender).Tag!.ToString()!;
            //获取菜单上下文
            var p = (Button)FunctionHelp.GetParentFromMenu(sender);
            if (p == null)
            {
                return;
            }
            Material mydemand = (Material)((ListBoxItem)ControlsSearchHelper.GetParentObject<ListBoxItem>(p))!.DataContext!;
            if (mytag == "4")//编辑
            {
                SelMaterial jt0 = new(myvm.OrderSave, mydemand, 0, 0) { Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender) };
                refProject0(jt0, mydemand);
            }
            else if (mytag == "9")//删除
            {
                // Delete only changes the local list; no setProject call is made here.
                myvm.Jt0Mate = ArrayTools.Remove(myvm.Jt0Mate, mydemand);
                ListBind();
            }
            else if (mytag == "7")//复制补件
            {
                copyProj(mydemand);
                ListBind();
            }
            else if (mytag == "3")//添加补件
            {
                addProj();
                ListBind();
            }
        }

        /// <summary>
        /// SelSys counterpart of refProject0 for Jt1Mate. chi_type is always "0", and platform and
        /// model come from the dialog. An empty selection on add does nothing, and on edit it
        /// removes the entry.
        /// </summary>
        private void refProject1(SelSys mywin, Material mydemand)
        {
            bool? res = mywin.ShowDialog();
            mywin.Close();
            if (res == true)
            {
                int toothnum = FunctionHelp.ComputeNum(mywin.toothes, "");
                if (mydemand == null)//增加
                {
                    if (mywin.toothes == "")
                    {
                        return;
                    }
                    string proid = myvm.setProject("1", "0", mywin.goods_id!, toothnum.ToString(), mywin.toothes!, "0", mywin.goods_plat!, mywin.goods_model!);
                    //界面添加
                    int toothnum1 = FunctionHelp.ComputeNum(mywin.toothes!, "");
                    myvm.Jt1Mate = ArrayTools.Append(myvm.Jt1Mate, new Material { id = mywin.goods_id, chi_type = "0", proid = proid, Pos = mywin.toothes, GoodsName = mywin.goods_name, GoodsNum = toothnum1, JtPlat = mywin.goods_plat, JtModel = mywin.goods_model, exclude = "", is_compensate = "0" });
                }
                else//修改
                {
                    if (mywin.toothes == "")
                    {
                        myvm.Jt1Mate = ArrayTools.Remove(myvm.Jt1Mate, mydemand);
                    }
                    else
                    {
                        // The entry is matched by GoodsName and Pos, like refProject0, but without
                        // a null check before use.
                        Material m1 = ArrayTools.FindFirst(myvm.Jt1Mate, item => item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos!)!;
                        m1.Pos = mywin.toothes;
                        m1.GoodsName = mywin.goods_name;
                        m1.GoodsNum = FunctionHelp.ComputeNum(m1.Pos, m1.exclude);
                        m1.JtPlat = mywin.goods_plat;
                        m1.JtModel = mywin.goods_model;
                        m1.id = mywin.goods_id;
                    }
                    myvm.setProject("1", mydemand.proid!, mywin.goods_id!, toothnum.ToString(), mywin.toothes!, "0", mywin.goods_plat!, mywin.goods_model!);
                }
                ListBind();
            }
        }
        /// <summary>
        /// Context-menu handler for the Jt1Mate list, active only when UserType is "9". It supports
        /// edit (4), delete (9) and copy (7), but not add.
        /// </summary>
        private void editProject1(object sender, RoutedEventArgs e)
        {
            if (myvm.UserType != "9")
            {
                return;
            }
            string mytag = ((MenuItem)sender).Tag!.ToString()!;
            //获取菜单上下文
            var p = (Button)FunctionHelp.GetParentFromMenu(sender);
            if (p == null)
            {
                return;
            }
            Material mydemand = (Material)((ListBoxItem)ControlsSearchHelper.GetParentObject<ListBoxItem>(p))!.DataContext!;
            if (mytag == "4")
            {
                SelSys jt1 = new(myvm.OrderSave, mydemand, 1) { Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender) };
                refProject1(jt1, mydemand);
            }
            else if (mytag == "9")//删除
            {
                myvm.Jt1Mate = ArrayTools.Remove(myvm.Jt1Mate, mydemand);
                ListBind();
            }
            else if (mytag == "7")//复制补件
            {
                copyProj(mydemand);
                ListBind();
            }
        }
        /// <summary>
        /// Asks for a return note and passes it to HandleBack. A prompt result with a null msg ends
        /// the method silently, and an empty note shows an alert instead. The window refreshes and
        /// closes only when HandleBack succeeds and the owner is PatientS.
        /// </summary>
        private void GoReturn(object sender, RoutedEventArgs e)
        {
            string mystr;
            Result res = FunctionHelp.ShowPrompt("请录入退回说明:", "", this);
            if (res.msg == null)
            {
                return;
            }
            if ((res.data!).ToString() == "")
            {
                FunctionHelp.ShowAlert("请录入退回说明", 2);
                return;
            }
            mystr = res.data.ToString()!;
            if (!myvm.HandleBack(mystr))
            {
                return;
            }
            if (myPageW is PatientS)
            {
                PatientS myPage = (PatientS)myPageW;
                myPage.DgRefresh(0);
                myPage.OpenerRefresh();
                this.Close();
            }
        }
        private void PopDistribute_Click(object sender, RoutedEventArgs e)
        {
            PopDistribute.IsOpen = true;
        }
        /// <summary>
        /// Toggles EditMsg between "1" and "0"; the button is dimmed to 0.3 opacity while EditMsg
        /// is "1".
        /// </summary>
        private void OnEditMsg(object sender, RoutedEventArgs e)
        {
            if (myvm.EditMsg == "1")
            {
                myvm.EditMsg = "0";
                ((Button)sender).Opacity = 1;
            }
            else
            {
                myvm.EditMsg = "1";
                ((Button)sender).Opacity = 0.3;

            }
        }
        /// <summary>
        /// Rebuilds both position groups from scratch. Each Pos is split on commas, and each entry
        /// goes to "AB" if its first character is 'A' or 'B', otherwise to "CD", with duplicates
        /// skipped. Example: Pos values "A3,C5" and "B1,A3" give AB = [A3, B1] and CD = [C5]. A
        /// null array leaves its groups empty.
        /// </summary>
        public void RefJtB(Material[] jt0Mate, Material[] jt1Mate)
        {
            jtB1 = new Dictionary<string, ArrayList> {
                { "AB", new ArrayList()},
                { "CD", new ArrayList() }
            };
            jtB0 = new Dictionary<string, ArrayList> {
                { "AB", new ArrayList() },
                { "CD", new ArrayList() }
            };
            if (jt1Mate != null)
            {
                foreach (Material item in jt1Mate)
                {
                    var ts = FunctionHelp.f_split((item.Pos!), ",");
                    foreach (string t in ts)
                    {
                        // Each split entry must have at least one character, since its first
                        // character is taken. The comparison is case-sensitive, so a lowercase "a"
                        // goes to CD.
                        string pre = "AB".IndexOf(t.Substring(0, 1)) == -1 ? "CD" : "AB";
                        if (!jtB1[pre].Contains(t))
                        {
                            jtB1[pre].Add(t);
                        }
                    }
                }
            }
            if (jt0Mate != null)
            {
                foreach (Material item in jt0Mate)
                {
                    var ts = FunctionHelp.f_split((item.Pos!), ",");
                    foreach (string t in ts)
                    {
                        string pre = "AB".IndexOf(t.Substring(0, 1)) == -1 ? "CD" : "AB";
                        if (!jtB0[pre].Contains(t))
                        {
                            jtB0[pre].Add(t);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Opens SelProject to edit both lists together. Mode 3 is used when the button name ends
        /// in "1", mode 4 otherwise; for example "btnEdit1" minus "btnEdit" gives "1". The lists
        /// are first copied into OrderSave so the dialog starts from the current state. Afterwards
        /// both lists are replaced by the dialog's arrays, which may be null.
        /// </summary>
        private void OnEdit(object sender, RoutedEventArgs e)
        {
            JtValue = (((Button)sender).Name!.Replace("btnEdit", ""))!;
            
            string upsentence = "";
            List<Material[]>? jgs = null;
            myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
            myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
            SelProject pro = new(myvm.OrderSave.jt0Mate, myvm.OrderSave.jt1Mate, JtValue == "1" ? 3 : 4, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id) { Owner = myPageW };
            pro.ShowDialog();
            jgs = new List<Material[]> { pro.Jt0Mate, pro.Jt1Mate };
            upsentence = pro.UpInfor!;
            pro.Close();
            myvm.Jt0Mate = jgs[0];
            myvm.Jt1Mate = jgs[1];

            RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
            if (jtB0 != null)
            {
                myvm.JtB0Dis = new List<string> { FunctionHelp.ArrToStr(jtB0["AB"], ","), FunctionHelp.ArrToStr(jtB0["CD"], ",") };
            }
            if (jtB1 != null)
            {
                myvm.JtB1Dis = new List<string> { FunctionHelp.ArrToStr(jtB1["AB"], ","), FunctionHelp.ArrToStr(jtB1["CD"], ",") };
            }
            myvm.OrderSave.jt0Mate = jgs[0];
            myvm.OrderSave.jt1Mate = jgs[1];
            ListBind();
            // A non-empty UpInfor from the dialog is sent through editOrderPlate. The text boxes
            // are redrawn only if that succeeds; the lists are already rebound either way.
            if (upsentence != "")
            {
                bool delFlag = myvm.editOrderPlate(upsentence);
                if (!delFlag)
                {
                    return;
                }
                drawJt("0", "AB");
                drawJt("0", "CD");
                drawJt("1", "AB");
                drawJt("1", "CD");
            }

        }
        /// <summary>
        /// Resets the view model's position groups and OrderSaveTmp lists, redraws the boxes from
        /// the current display strings, clears patient_name and reloads through GetDetail, then
        /// redraws again from the reloaded data.
        /// </summary>
        private void refProj()
        {
            myvm.jtB1 = new Dictionary<string, ArrayList> {
                { "AB", new ArrayList()},
                { "CD", new ArrayList() }
            };
            myvm.jtB0 = new Dictionary<string, ArrayList> {
                { "AB", new ArrayList() },
                { "CD", new ArrayList() }
            };
            myvm.OrderSaveTmp.jt1Mate = null;
            myvm.OrderSaveTmp.jt0Mate = null;
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");
            myvm.OrderSave.patient_name = null;
            myvm.GetDetail();
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");
        }
        private void GoConfirm(object sender, RoutedEventArgs e)//退出
        {
            Close();
        }
        private void OnExit(object sender, RoutedEventArgs e)//退出
        {
            Close();
        }
        public void CloseDeal()
        {
            Close();
        }
        /// <summary>
        /// Hides the last button inside the hovered element by setting its width to 0. This applies
        /// only when the element contains more than one button, so a lone button is never hidden.
        /// showDel restores the width to 22.
        /// </summary>
        private void hideDel(object sender, MouseEventArgs e)
        {
            List<Button> btns = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender);
            if (btns.Count > 1)
            {
                btns[^1].Width = 0;
            }
        }
        private void showDel(object sender, MouseEventArgs e)
        {
            List<Button> btns = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender);
            if (btns.Count > 1)
            {
                btns[^1].Width = 22;
            }
        }
        /// <summary>
        /// Opens OrderReturn for this order. When the owner is a Chat, that chat is closed and its
        /// MainWin becomes the parent. This window closes even if opening fails, because exceptions
        /// are swallowed.
        /// </summary>
        private void addReturn(object sender, RoutedEventArgs e)
        {
            try
            {
                Window par = myPageW;
                if (myPageW is Chat)
                {
                    par = (MainM)((Chat)myPageW).MainWin;
                    myPageW.Close();
                }
                FunctionHelp.showInfo2(new OrderReturn(OId, par), par);
            }
            catch (Exception)
            {

            }
            Close();
        }
        //通用
        private void PopComm_Click(object sender, RoutedEventArgs e)
        {
            PopComm.IsOpen = true;
        }
        //惩罚按钮
        private void GoPunish(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("PunishPg");
            // Closes any open punish window before opening a new one for this order's
            // illegal_design value.
            FunctionHelp.showInfo2(new Punish(myvm.OId, myvm.OrderSave.illegal_design, "0"), myPageW);
        }
        /// <summary>
        /// Opens the button's context menu anchored to the button on a normal click, so the menu
        /// handlers can later find the button through GetParentFromMenu.
        /// </summary>
        private void OpenContext(object sender, RoutedEventArgs e)
        {
            Button? myBtn = (Button)sender;
            if (myBtn == null)
            {
                return;
            }
            myBtn.ContextMenu.PlacementTarget = myBtn;

            myBtn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Adds projects through addProj and records the change through editOrderPlate. The change
        /// text is built from the first item of each added array as "GoodsName/Pos", with the two
        /// parts joined without a separator. The lists are always rebound. The text boxes are
        /// redrawn unless editOrderPlate fails; they are also redrawn when nothing was added.
        /// </summary>
        private void addProject(object sender, RoutedEventArgs e)
        {
            List<Material[]> addItems = addProj();
            StringBuilder mytitle = new();
            Material[]? demand;

            if (addItems[0] != null)
            {
                // OrderSave's list is synced only for the side that actually received items.
                myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
                demand = addItems[0];
                if (demand.Length != 0)
                {
                    mytitle.Append(demand[0].GoodsName + "/" + demand[0].Pos);
                }
            }
            if (addItems[1] != null)
            {
                myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
                demand = addItems[1];
                if (demand.Length != 0)
                {
                    mytitle.Append(demand[0].GoodsName + "/" + demand[0].Pos);
                }
            }

            int flag = 0;
            if (mytitle.ToString() != "")
            {
                bool delFlag = myvm.editOrderPlate("添加新项：" + mytitle.ToString());
                if (!delFlag)
                {
                    flag = 1;
                }
            }
            ListBind();
            if (flag == 1)
            {
                return;
            }
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");

        }

        private void onMsg(object sender, RoutedEventArgs e)
        {
            FunctionHelp.ShowMsgBox("保存成功！", 1);
        }
        /// <summary>
        /// If a raw-data window is already open, it is activated instead of opening a second one.
        /// </summary>
        private void GoRaw(object sender, RoutedEventArgs e)
        {
            if (FunctionHelp.ActivateOpen("PopRawPg"))
            {
                return;
            }
            FunctionHelp.showInfo2(new PopRaw(OId, myvm.OrderUpdate.hj_id!), myPageW);
        }
        /// <summary>
        /// Runs SaveFileDs; on success with a PatientS owner, refreshes that page and its opener
        /// and closes. On success with any other owner, this window stays open.
        /// </summary>
        private void GoAudit(object sender, RoutedEventArgs e)
        {
            bool auditFlag = myvm.SaveFileDs();
            if (!auditFlag)
            {
                return;
            }
            if (myPageW is PatientS)
            {
                PatientS myPage = (PatientS)myPageW;
                myPage.DgRefresh(0);
                myPage.OpenerRefresh();
                this.Close();
            }
        }
        /// <summary>
        /// Asks for a courier tracking number and passes it to SaveMake. Unlike GoReturn, an empty
        /// entry is not rejected here; only a null msg stops the call.
        /// </summary>
        private void GoMake(object sender, RoutedEventArgs e)
        {
            Result res = FunctionHelp.ShowPrompt("请录入快递单号:", "", this);
            if (res.msg == null)
            {
                return;
            }
            string mystr = (res.data!).ToString()!;
            bool makeFlag = myvm.SaveMake(mystr);
            if (!makeFlag)
            {
                return;
            }
            if (myPageW is PatientS)
            {
                PatientS myPage = (PatientS)myPageW;
                myPage.DgRefresh(0);
                myPage.OpenerRefresh();
                this.Close();
            }

        }

        /// <summary>
        /// The button is passed to preventSec with false before the confirmation, and with true
        /// again if the user declines or Revoke fails. On success this window closes whatever the
        /// owner type, and a PatientS owner is refreshed first.
        /// </summary>
        private void GoRevoke(object sender, RoutedEventArgs e)
        {
            FunctionHelp.preventSec(sender, false);
            if (FunctionHelp.showConfirm("确定需召回此订单吗？", this) != true || !myvm.Revoke())
            {
                FunctionHelp.preventSec(sender, true);
                return;
            }
            if (myPageW is PatientS)
            {
                PatientS myPage = (PatientS)myPageW;
                myPage.DgRefresh(0);
                myPage.OpenerRefresh();

            }
            this.Close();
        }
        /// <summary>
        /// Fits and centres the window vertically. If it is taller than the screen, its height
        /// becomes the screen height minus 16 minus the caption height. Top is computed from the
        /// original ActualHeight and set to 0 when below 10. Example: screen 1080 and window 900
        /// give Top 90; a window of 1200 gives Top -60, which becomes 0.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            double screenH = SystemParameters.PrimaryScreenHeight;
            double thish = this.ActualHeight;
            if (screenH < thish)
            {//大于系统高度
                this.Height = screenH - 16 - System.Windows.SystemParameters.CaptionHeight;
            }
            this.Top = (screenH - thish) / 2;//当前窗口显示在位置
            if (this.Top < 10)
            {
                this.Top = 0;
            }
        }
        private void PopDemand_Click(object sender, RoutedEventArgs e)
        {
            PopDemand.IsOpen = true;
        }
        private void PopParam_Click(object sender, RoutedEventArgs e)
        {
            PopParam.IsOpen = true;
        }
        private void PopAddr_Click(object sender, RoutedEventArgs e)
        {
            PopAddr.IsOpen = true;
        }
        private void PopParam2_Click(object sender, RoutedEventArgs e)
        {
            PopParam2.IsOpen = true;
        }
        /// <summary>
        /// Widens the window to 1600 to show a second order beside this one. The grid becomes 1580
        /// and the right panel 780, and the panel takes the content of a newly built OrderDDetail.
        /// closeRepeat undoes this at width 750.
        /// </summary>
        public void showRight(string repId)
        {
            double pageW = 1600;
            this.Width = 1600;
            grid.Width = pageW - 20;
            myBorder.Width = pageW;
            myRepeat.Width = 780;
            FunctionHelp.SetCenter(this);
            FunctionHelp.CloseOpen("OrderDetailPg");
            OrderDDetail OrderDDetailPg = new(repId, "1", this, myPageW, "1");
            myRepeat.Content = OrderDDetailPg.Content;
        }
        public void closeRepeat()
        {
            double pageW = 750;
            this.Width = pageW;
            grid.Width = pageW - 20;
            myBorder.Width = pageW;
            myRepeat.Width = 0;
            myRepeat.Content = null;
            FunctionHelp.SetCenter(this);
        }
        /// <summary>
        /// A Tag of "0" means there is no related order, so the side panel is left closed.
        /// </summary>
        private void showRaw(object sender, RoutedEventArgs e)
        {
            string rawId = (((Button)sender).Tag)!.ToString()!;
            if (rawId != "0")
            {
                showRight(rawId);
            }

        }
        /// <summary>
        /// Opens OrderBack for this order, then closes this window through CloseDeal even if
        /// opening failed. A Chat owner's MainWin is cast to Main here, not MainM as in addReturn.
        /// </summary>
        private void addTest(object sender, RoutedEventArgs e)
        {
            try
            {

                Window par = myPageW;
                if (myPageW is Chat)
                {
                    par = (Main)((Chat)myPageW).MainWin;
                    myPageW.Close();
                }
                FunctionHelp.showInfo2(new OrderBack(OId, par), par);
            }
            catch (Exception)
            {

            }
            CloseDeal();
        }
    }
}
