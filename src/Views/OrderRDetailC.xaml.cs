/*
 * Shows one order's detail in a window and lets users edit its two material lists, Jt0Mate and
 * Jt1Mate. The constructor runs RefPage, which builds the OrderRDetailViewModel and starts
 * RecoverSet without awaiting it. RecoverSet waits for the view model to finish loading, then
 * fills four position text boxes through drawJt. Context-menu handlers open SelMaterial, SelSys or
 * SelProject dialogs and write the results back into the view model; ListBind then refreshes the
 * lists, and RefJtB regroups positions into "AB" and "CD" sets. Buttons for return, audit, make
 * and revoke call view-model methods, and when the opener is PatientS they refresh it and close
 * this window.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using ImTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderRDetailC.xaml 的交互逻辑
    /// </summary>
    public partial class OrderRDetailC : Window
    {
        /// <summary>
        /// Order id given to the view model and to every child window opened from here.
        /// </summary>
        public string OId;
        public string OrderId;
        /// <summary>
        /// Group selector: "1" picks the SelSys dialog and the Zzwz text boxes, while any other
        /// value picks SelMaterial and the Xfwz boxes. drawJt and OnEdit overwrite it.
        /// </summary>
        public string JtValue { get; set; }
        public string LgValue { get; set; }
        public string DetailType = "1";
        string audit = "1";
        /// <summary>
        /// Element that opened this window; RefPage resolves the window that contains it into
        /// myPageW.
        /// </summary>
        public object MainWin = null;
        /// <summary>
        /// Owner for dialogs; its runtime type (PatientS, Chat, MainM) decides how the audit, chat
        /// and return actions refresh or close things.
        /// </summary>
        public Window myPageW;
        public string PassFlag = "0";
        OrderRDetailViewModel myvm;
        public int num;
        Tooth[] myTooth;
        Hashtable myLines;
        Hashtable myLgs;
        Hashtable myLge;
        /// <summary>
        /// Position sets keyed "AB" and "CD", rebuilt by RefJtB or copied from the view model in
        /// RecoverSet.
        /// </summary>
        Dictionary<string, ArrayList> jtB1;
        Dictionary<string, ArrayList> jtB0;
        int batDeal = 0;
        private string[] seted1;
        private string[] seted0;
        string beginBtn;
        string endBtn;

        /// <summary>
        /// Set to 0 in RecoverSet when the loaded user info carries a non-empty audit_desc.
        /// </summary>
        int readed = 1;  //默认已读
        Result myres = null;
        int selTooth = 0;
        int manualSet = 0; //是否手工选择
        Canvas mycanvas;

        /// <summary>
        /// The Unloaded handler is attached before InitializeComponent, and RefPage runs inside the
        /// constructor, so myvm and DataContext exist before the window is shown.
        /// </summary>
        public OrderRDetailC(string _OId, string _DetailType, object _MainWin)
        {
            this.Unloaded += new RoutedEventHandler(Page_UnLoaded);
            InitializeComponent();
            MainWin = _MainWin;
            OId = _OId;
            DetailType = _DetailType;
            RefPage();
            // A left-button press anywhere on grid starts DragMove, so the window can be dragged
            // by its body.
            grid.MouseLeftButtonDown += (o, e) =>
            {
                DragMove();
            };
        }

        /// <summary>
        /// Lets the user pick a replacement or batch copy for one material. It reads every result
        /// field from the dialog before Close. If the dialog is not confirmed, nothing changes.
        /// With batch_copy "1" the choice goes to myvm.SetMat and mydemand is left untouched;
        /// otherwise mydemand is overwritten in place.
        /// </summary>
        private void copyProj(Material mydemand)
        {
            string chi_type = "0";
            bool? showdialog = null;
            string[] selMaterRet = null;
            string toothes;
            string goods_name;
            string batch_copy = "0";
            if (JtValue == "1")
            {
                SelSys seleSys = new SelSys(myvm.OrderSave, mydemand, 0);

                seleSys.Owner = myPageW;
                showdialog = seleSys.ShowDialog();
                selMaterRet = new string[] { seleSys.goods_id, seleSys.goods_name, seleSys.goods_plat, seleSys.goods_model, "" };
                toothes = seleSys.toothes;
                goods_name = seleSys.goods_name;
                batch_copy = seleSys.chi_copy.ToString();
                seleSys.Close();
            }
            else
            {
                // Only the SelMaterial path checks for a missing OrderSave; the SelSys path leaves
                // chi_type at "0".
                if (myvm.OrderSave == null) return;
                SelMaterial selSys = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                selSys.Owner = myPageW;
                showdialog = selSys.ShowDialog();      //显示出的遮罩层会被showDialog覆盖，所以要首先执行
                // SelMaterial has no plat or model, so slots 2 and 3 are empty strings, and a
                // non-batch copy clears JtPlat and JtModel on mydemand.
                selMaterRet = new string[] { selSys.goods_id, selSys.goods_name, "", "", "" };
                toothes = selSys.toothes;
                goods_name = selSys.goods_name;
                chi_type = selSys.chi_type;
                batch_copy = selSys.chi_copy.ToString();
                selSys.Close();
            }
            // Covers both false and null, so a dialog closed without confirming ends the copy.
            if (showdialog != true) return;
            if (batch_copy == "1")
            {
                myvm.SetMat(toothes, goods_name, 1, JtValue, selMaterRet[0], selMaterRet[1], selMaterRet[2], selMaterRet[3]);
                // Stamps chi_type on whatever element is last in Jt0Mate after SetMat returns.
                myvm.Jt0Mate[myvm.Jt0Mate.Length - 1].chi_type = chi_type;
            }
            else
            {
                mydemand.id = selMaterRet[0];
                mydemand.GoodsName = selMaterRet[1];
                mydemand.Pos = toothes;
                mydemand.chi_type = chi_type;
                mydemand.JtPlat = selMaterRet[2];
                mydemand.JtModel = selMaterRet[3];
            }
        }


        /// <summary>
        /// Opens SelProject in mode 2 with no existing materials and appends what it returns to the
        /// view model lists. The returned list holds only the newly picked arrays: index 0 for Jt0
        /// and index 1 for Jt1, and either may be null. addProject relies on that order.
        /// </summary>
        private List<Material[]> addProj()
        {
            SelProject seleSys = new SelProject(null, null, 2, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id);
            seleSys.Owner = myPageW;
            seleSys.ShowDialog();
            List<Material[]> jt = new List<Material[]>();
            jt.Add(seleSys.Jt0Mate);
            jt.Add(seleSys.Jt1Mate);
            seleSys.Close();
            if (seleSys.Jt0Mate != null)
            {
                myvm.Jt0Mate = myvm.Jt0Mate.Append(seleSys.Jt0Mate);
            }
            if (seleSys.Jt1Mate != null)
            {
                myvm.Jt1Mate = myvm.Jt1Mate.Append(seleSys.Jt1Mate);
            }
            // Regroups positions over the merged lists, so the display strings below cover old and
            // new items together.
            RefJtB((Material[])myvm.Jt0Mate, (Material[])myvm.Jt1Mate);
            if (jtB0 != null)
            {
                // Index 0 is the AB set joined with commas and index 1 the CD set; drawJt reads
                // these by the same indexes.
                myvm.JtB0Dis = new List<string> { FunctionHelp.ArrToStr(jtB0["AB"], ","), FunctionHelp.ArrToStr(jtB0["CD"], ",") };
            }
            if (jtB1 != null)
            {
                myvm.JtB1Dis = new List<string> { FunctionHelp.ArrToStr(jtB1["AB"], ","), FunctionHelp.ArrToStr(jtB1["CD"], ",") };
            }
            return jt;
        }
        /// <summary>
        /// If OpenWin is 1, this unload only resets that flag and keeps all state. Otherwise it
        /// clears the view model's order data and drops myvm. After that, drawJt and the RecoverSet
        /// loop return early. Any exception is swallowed.
        /// </summary>
        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (myvm == null) return;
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
                auditBtns.Visibility = Visibility.Collapsed;
                myvm = null;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Order matters: myPageW is resolved first, the view model gets back-references to this
        /// window and to MainWin, and DataContext is set. Only then does RecoverSet start,
        /// fire-and-forget, to wait for loading.
        /// </summary>
        public void RefPage()
        {
            myPageW = FunctionHelp.GetWindow((DependencyObject)MainWin);
            this.myvm = new OrderRDetailViewModel(OId, DetailType, OrderId);
            this.myvm.myPageM = this.MainWin;
            this.myvm.myPage = this;
            this.DataContext = myvm;
            myvm.Loading = 0;      //初始化装载完成
            RecoverSet();
        }

        /// <summary>
        /// Writes one position text box from the view model's display strings. As a side effect it
        /// sets JtValue to jtValue. RecoverFlag is held at 2 while writing and set to 0 afterwards.
        /// Any pre other than "AB" or "CD" writes nothing but still resets the flag.
        /// </summary>
        private void drawJt(string jtValue, string pre)
        {
            JtValue = jtValue;
            if (myvm == null) return;
            myvm.RecoverFlag = 2;

            switch (pre)
            {
                case "AB":
                    if (JtValue == "1")
                    {
                        txtZzwzAB.Text = myvm.JtB1Dis[0];
                    }
                    else
                    {
                        // Non-"1" groups pass through FunctionHelp.lgDis with an empty second
                        // argument; the "1" group shows the joined string as is.
                        txtXfwzAB.Text = FunctionHelp.lgDis(myvm.JtB0Dis[0], "");
                    }
                    break;
                case "CD":
                    if (JtValue == "1")
                    {
                        txtZzwzCD.Text = myvm.JtB1Dis[1];
                    }
                    else
                    {
                        txtXfwzCD.Text = FunctionHelp.lgDis(myvm.JtB0Dis[1], "");
                    }
                    break;

            }
            myvm.RecoverFlag = 0;
        }
        /// <summary>
        /// Task.Yield lets the constructor return first. The loop then polls every 100 ms while
        /// RecoverFlag is 1, at most 50 times (about 5 seconds), and stops early if unload cleared
        /// myvm.
        /// </summary>
        private async void RecoverSet()      //修复两个修改字符串框
        {
            await Task.Yield();
            int i = 0;
            while (myvm != null && myvm.RecoverFlag == 1 && i < 50)
            {
                await Task.Delay(100);
                i++;
            }
            if (myvm == null) return;

            // No user info after the wait means loading failed. The view model's error is shown
            // and the window closed, posted through the dispatcher.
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

            this.jtB1 = myvm.jtB1;
            this.jtB0 = myvm.jtB0;
            // After these four calls JtValue is left at "1", because the last call passes "1".
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");

            if (myvm.MyUserInfo != null)
            {
                // Builds the address and courier-number text; a null ex_code shows as empty. This
                // needs OrderUpdate to be loaded.
                myvm.AddrDh = "地址:" + myvm.MyUserInfo.address + ";\r\n快递单号:" + (myvm.OrderUpdate.ex_code == null ? "" : myvm.OrderUpdate.ex_code);
            }
            else
            {
                btnAddr.Visibility = Visibility.Collapsed;
            }
        }
  
        /// <summary>
        /// Every key release reopens the drop-down and asks the view model to search clinics with
        /// the trimmed text.
        /// </summary>
        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            string k = (sender as ComboBox).Text.Trim();
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(k);
        }

        //改变状态
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as RadioButton).Tag != null)
            {
                // The radio button's Tag holds the status code. Buttons without a Tag, or an order
                // not yet loaded, leave the status alone.
                if (myvm != null && myvm.OrderSave != null) myvm.OrderSave.status = (sender as RadioButton).Tag.ToString();
            }
        }

        //与病人交流
        private void GoChat(object sender, RoutedEventArgs e)
        {
            // Picks the main window as owner: through Chat.MainWin, through PatientS.MainWin, or
            // myPageW itself when it is MainM. It also tells the main view model which order is
            // current. A failed cast is caught and owin stays myPageW.
            Window owin = myPageW;
            try
            {
                if (myPageW is Chat) owin = (MainM)(myPageW as Chat).MainWin;
                if (myPageW is PatientS) owin = (myPageW as PatientS).MainWin;
                if (myPageW is MainM) owin = myPageW;
                if (owin is MainM) ((owin as MainM).DataContext as MainMViewModel).OId = this.OId;
            }
            catch (Exception er)
            {
                string s = er.Message;
            }
            FunctionHelp.CloseOpen("ChatPg");
            Chat pc = new Chat(this.OId, myvm.OrderUpdate.is_testr, myvm.OrderUpdate.is_return, owin);
            // PatientOpen stays 2 across both showing the chat and closing this window, and is set
            // back to 1 only after both.
            if (owin is MainM) (owin as MainM).PatientOpen = 2;      //两个窗口打开需要保留this.Owner为主窗口
            FunctionHelp.showInfo2(pc, owin);
            this.Close();
            if (owin is MainM) (owin as MainM).PatientOpen = 1;
        }

        //订单打印
        private void PrintGrid(object sender, RoutedEventArgs e)
        {
            try
            {
                FunctionHelp.CloseOpen("OrderPrintPg");
                // Opens OrderPrint2 for this order with mode 1; any error is ignored.
                FunctionHelp.showInfo2(new OrderPrint2(myvm.OId, 1), myPageW);
            }
            catch
            {
            }
        }
        //刷新工艺Grid
        private void ListBind()
        {
            // Arrays give no change notice, and assigning the same reference again is ignored by
            // WPF. Clearing to null first makes each list rebuild its items, including edits made
            // in place.
            listJt.ItemsSource = null;
            listJt.ItemsSource = myvm.Jt1Mate;

            listMt.ItemsSource = null;
            listMt.ItemsSource = myvm.Jt0Mate;
        }

        //对大类对应材料进行编辑刷新
        private void refProject0(SelMaterial mywin, Material mydemand)
        {
            // The dialog's fields are still read after Close. toothNum comes from ComputeNum over
            // the chosen teeth with no exclusions.
            bool? showdialog = mywin.ShowDialog();
            mywin.Close();
            if (showdialog == true)
            {
                int toothNum = FunctionHelp.ComputeNum(mywin.toothes, "");
                string chi_type = mywin.chi_type;
                // chi_type "1" becomes "2" when the goods name has a dash after its first
                // character. For example, "X-Y" has its dash at index 1, so it becomes "2"; a dash
                // at index 0 does not count.
                if (chi_type == "1" && mywin.goods_name.IndexOf("-") > 0) chi_type = "2";
                if (mydemand == null)           //添加
                {
                    // Adding with no teeth chosen does nothing. Otherwise setProject is called
                    // with proid "0", and the id it returns is stored on the new Material.
                    if (mywin.toothes == "") return;
                    string proid = myvm.setProject("0", "0", mywin.goods_id, toothNum.ToString(), mywin.toothes, chi_type, "", "");
                    int tn = FunctionHelp.ComputeNum(mywin.toothes, "");
                    myvm.Jt0Mate = myvm.Jt0Mate.Append(new Material() { id = mywin.goods_id, proid = proid, chi_type = chi_type, Pos = mywin.toothes, GoodsName = mywin.goods_name, GoodsNum = tn, JtPlat = "", JtModel = "", exclude = "", is_compensate = "0" });
                }
                else           //修改
                {
                    // In edit mode, clearing all teeth removes the item locally. setProject is
                    // still called below with the old proid.
                    if (mywin.toothes == "")
                    {
                        myvm.Jt0Mate = myvm.Jt0Mate.Remove(mydemand);
                    }
                    else
                    {
                        // The item is found by its old name and position rather than by reference,
                        // and GoodsNum is recomputed with that item's own exclude list.
                        Material m = myvm.Jt0Mate.FindFirst((item) => item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos);
                        if (m != null)
                        {
                            m.Pos = mywin.toothes;
                            m.GoodsName = mywin.goods_name;
                            m.GoodsNum = FunctionHelp.ComputeNum(m.Pos, m.exclude);
                            m.id = mywin.goods_id;
                            m.chi_type = chi_type;
                        }
                    }
                    myvm.setProject("0", mydemand.proid, mywin.goods_id, toothNum.ToString(), mywin.toothes, chi_type, "", "");
                }
                this.ListBind();
            }
        }

        //修改删除硬件
        private void editProject0(object sender, RoutedEventArgs e)
        {
            // Only UserType "9" may edit. The menu item's Tag selects the action: "4" edit, "9"
            // remove, "7" copy, "3" add.
            if (myvm.UserType != "9") return;
            string cz = (sender as MenuItem).Tag.ToString();
            Button mlb = (Button)FunctionHelp.GetParentFromMenu(sender);
            if (mlb == null) return;
            // Walks from the menu to its button, then up to the ListBoxItem, whose DataContext is
            // the Material the menu belongs to.
            Material mydemand = (Material)(ControlsSearchHelper.GetParentObject<ListBoxItem>(mlb, "").DataContext);
            switch (cz)
            {
                case "4":
                    SelMaterial selSys = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                    selSys.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender, "");
                    refProject0(selSys, mydemand);
                    return;
                case "9":
                    // Removes locally only; unlike clearing teeth through the dialog, this path
                    // does not call setProject.
                    myvm.Jt0Mate = myvm.Jt0Mate.Remove(mydemand);
                    ListBind();
                    return;
                case "7":
                    copyProj(mydemand);
                    ListBind();
                    return;
                case "3":
                    // Adds through SelProject; the returned arrays are not used here.
                    List<Material[]> jt = addProj();
                    ListBind();
                    return;
            }
        }
        //对小类对应材料进行编辑刷新
        private void refProject1(SelSys mywin, Material mydemand)
        {
            bool? showdialog = mywin.ShowDialog();
            mywin.Close();
            if (showdialog == true)
            {
                int toothNum = FunctionHelp.ComputeNum(mywin.toothes, "");
                if (mydemand == null)           //添加
                {
                    if (mywin.toothes == "") return;
                    string proid = myvm.setProject("1", "0", mywin.goods_id, toothNum.ToString(), mywin.toothes, "0", mywin.goods_plat, mywin.goods_model);
                    int tn = FunctionHelp.ComputeNum(mywin.toothes, "");
                    myvm.Jt1Mate = myvm.Jt1Mate.Append(new Material() { id = mywin.goods_id, chi_type = "0", proid = proid, Pos = mywin.toothes, GoodsName = mywin.goods_name, GoodsNum = tn, JtPlat = mywin.goods_plat, JtModel = mywin.goods_model, exclude = "", is_compensate = "0" });
                }
                else           //修改
                {
                    if (mywin.toothes == "") //清除
                    {
                        myvm.Jt1Mate = myvm.Jt1Mate.Remove(mydemand);
                    }
                    else
                    {
                        // The same name-and-position lookup as in refProject0, applied to Jt1Mate.
                        Material m = myvm.Jt1Mate.FindFirst((item) => item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos);
                        m.Pos = mywin.toothes;
                        m.GoodsName = mywin.goods_name;
                        m.GoodsNum = FunctionHelp.ComputeNum(m.Pos, m.exclude);
                        m.JtPlat = mywin.goods_plat;
                        m.JtModel = mywin.goods_model;
                        m.id = mywin.goods_id;
                    }
                    myvm.setProject("1", mydemand.proid, mywin.goods_id, toothNum.ToString(), mywin.toothes, "0", mywin.goods_plat, mywin.goods_model);
                }
                this.ListBind();
            }
        }
        //修改删除硬件
        private void editProject1(object sender, RoutedEventArgs e)
        {
            // Same actions as editProject0 except that there is no "3" (add) case for this list.
            if (myvm.UserType != "9") return;
            string cz = (sender as MenuItem).Tag.ToString();
            Button mlb = (Button)FunctionHelp.GetParentFromMenu(sender);
            if (mlb == null) return;
            Material mydemand = (Material)(ControlsSearchHelper.GetParentObject<ListBoxItem>(mlb, "").DataContext);
            switch (cz)
            {
                case "4":
                    SelSys selSys = new SelSys(myvm.OrderSave, mydemand, 1);
                    selSys.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender, "");
                    refProject1(selSys, mydemand);
                    return;
                case "9":
                    myvm.Jt1Mate = myvm.Jt1Mate.Remove(mydemand);
                    ListBind();
                    return;
                case "7":
                    copyProj(mydemand);
                    ListBind();
                    return;
            }
        }

        //退回
        private void GoReturn(object sender, RoutedEventArgs e)
        {
            // A null msg ends without action, and empty text shows an alert. After a successful
            // HandleBack, only a PatientS opener is refreshed and this window closed; otherwise
            // the window stays open.
            Result res = FunctionHelp.ShowPrompt("请录入退回说明:", "", this);
            if (res.msg == null) return;
            if (res.data.ToString() == "")
            {
                FunctionHelp.ShowAlert("请录入退回说明", 2);
                return;
            }
            if (!myvm.HandleBack(res.data.ToString())) return;
            if (myPageW is PatientS)
            {
                ((PatientS)myPageW).DgRefresh(0);
                ((PatientS)myPageW).OpenerRefresh();
                this.Close();
            }
        }

        private void PopDistribute_Click(object sender, RoutedEventArgs e)
        {
            PopDistribute.IsOpen = true;
        }

        private void OnEditMsg(object sender, RoutedEventArgs e)     //保护订单信息不被编辑
        {
            // Toggles EditMsg between "1" and "0". The button is dimmed to 0.3 opacity while it is
            // "1" and restored to full opacity while it is "0".
            if (myvm.EditMsg == "1")
            {
                myvm.EditMsg = "0";
                (sender as Button).Opacity = 1;
            }
            else
            {
                myvm.EditMsg = "1";
                (sender as Button).Opacity = 0.3;
            }
        }

        //获取非空包含工艺的颜色
        public void RefJtB(Material[] jt0Mate, Material[] jt1Mate)
        {
            // Rebuilds both sets from scratch. Each comma-split position goes to "AB" when its
            // first character is A or B, and to "CD" otherwise. Duplicates are skipped and
            // first-seen order is kept. For example, Pos "A1,C3,A1" gives AB [A1] and CD [C3]. A
            // null array leaves both sets empty.
            this.jtB1 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            this.jtB0 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            if (jt1Mate != null)
            {
                foreach (Material ms in jt1Mate)
                {
                    var va1 = FunctionHelp.f_split(ms.Pos, ",");
                    foreach (string v in va1)
                    {
                        string pre = ("AB".IndexOf(v.Substring(0, 1)) == -1) ? "CD" : "AB";

                        if (!jtB1[pre].Contains(v))
                        {
                            jtB1[pre].Add(v);
                        }
                    }
                }
            }
            if (jt0Mate != null)
            {
                foreach (Material ms in jt0Mate)
                {
                    var va0 = FunctionHelp.f_split(ms.Pos, ",");
                    foreach (string v in va0)
                    {
                        string pre = ("AB".IndexOf(v.Substring(0, 1)) == -1) ? "CD" : "AB";
                        if (!jtB0[pre].Contains(v))
                        {
                            jtB0[pre].Add(v);
                        }
                    }
                }
            }
        }
        private void OnEdit(object sender, RoutedEventArgs e)          //修改治疗设计
        {
            // The group comes from the button name: "btnEdit1" yields "1", which opens SelProject
            // in mode 3; anything else opens it in mode 4.
            JtValue = (sender as Button).Name.Replace("btnEdit", "");
            string upInfor = "";
            List<Material[]> jt = null;
            // The current lists are pushed into OrderSave first so the dialog starts from them.
            this.myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
            this.myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
            SelProject seleSys = new SelProject(this.myvm.OrderSave.jt0Mate, this.myvm.OrderSave.jt1Mate, JtValue == "1" ? 3 : 4, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id);
            seleSys.Owner = myPageW;
            seleSys.ShowDialog();
            jt = new List<Material[]> { seleSys.Jt0Mate, seleSys.Jt1Mate };
            upInfor = seleSys.UpInfor;
            seleSys.Close();
            // Whatever the dialog holds replaces both lists, whether or not anything was changed.
            myvm.Jt0Mate = jt[0];
            myvm.Jt1Mate = jt[1];
            RefJtB((Material[])myvm.Jt0Mate, (Material[])myvm.Jt1Mate);
            if (jtB0 != null)
            {
                myvm.JtB0Dis = new List<string> { FunctionHelp.ArrToStr(jtB0["AB"], ","), FunctionHelp.ArrToStr(jtB0["CD"], ",") };
            }
            if (jtB1 != null)
            {
                myvm.JtB1Dis = new List<string> { FunctionHelp.ArrToStr(jtB1["AB"], ","), FunctionHelp.ArrToStr(jtB1["CD"], ",") };
            }
            this.myvm.OrderSave.jt0Mate = jt[0];
            this.myvm.OrderSave.jt1Mate = jt[1];
            ListBind();
            // Only a non-empty change summary is recorded through editOrderPlate. The text boxes
            // are redrawn only when that succeeds.
            if (upInfor != "")
            {
                if (!this.myvm.editOrderPlate(upInfor)) return;
                drawJt("0", "AB");
                drawJt("0", "CD");
                drawJt("1", "AB");
                drawJt("1", "CD");
            }
        }

        private void refProj()
        {
            // Clears the view model's position sets and temporary lists, then redraws. It clears
            // patient_name, reloads the order with GetDetail, and redraws again.
            myvm.jtB1 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            myvm.jtB0 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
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

        private void GoConfirm(object sender, RoutedEventArgs e)   //关闭订单明细窗口
        {
            Close();
        }

        //退出页面
        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
        public void CloseDeal()
        {
            Close();
        }
        private void hideDel(object sender, MouseEventArgs e)
        {
            // Only for elements with at least two buttons: the last button is hidden by setting
            // its width to 0, and showDel restores it to 22.
            List<Button> btns = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");
            if (btns.Count > 1) btns[btns.Count - 1].Width = 0;
        }

        private void showDel(object sender, MouseEventArgs e)
        {
            List<Button> btns = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");
            if (btns.Count > 1) btns[btns.Count - 1].Width = 22;
        }

        private void addReturn(object sender, RoutedEventArgs e)
        {
            try
            {
                // From a Chat opener, the chat's main window becomes the owner and the chat is
                // closed before OrderReturn opens. This window closes even if something fails.
                Window owin = myPageW;
                if (myPageW is Chat)
                {
                    owin = (MainM)(myPageW as Chat).MainWin;
                    myPageW.Close();
                }
                FunctionHelp.showInfo2(new OrderReturn(this.OId, owin), owin);
            }
            catch (Exception er)
            {
                string m = er.Message;
            }
            Close();
        }
        private void PopComm_Click(object sender, RoutedEventArgs e)
        {
            PopComm.IsOpen = true;
        }
        private void GoPunish(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("PunishPg");
            // Passes the order's illegal_design value and "0" to the Punish window.
            FunctionHelp.showInfo2(new Punish(myvm.OId, myvm.OrderSave.illegal_design, "0"), myPageW);
        }
        private void OpenContext(object sender, RoutedEventArgs e)
        {
            Button mb = (Button)sender;
            if (mb == null) return;
            // Opens the button's context menu on a normal click, anchored to the button.
            mb.ContextMenu.PlacementTarget = mb;// 将ContextMenu对象要放置到的UI元素设置为Button对应的UI元素
            mb.ContextMenu.IsOpen = true; // 打开ContextMenu
        }

        private void addProject(object sender, RoutedEventArgs e)
        {
            // addProj returns only the new arrays. The first new item of each group adds
            // "name/pos" to the summary. For example, new X at A1 and Y at C2 give "X/A1Y/C2".
            // OrderSave is synced to the full merged lists.
            List<Material[]> jt = addProj();
            System.Text.StringBuilder c = new System.Text.StringBuilder("");
            Material[] ms = null;
            if (jt[0] != null)
            {
                myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
                ms = jt[0];
                if (ms.Length > 0)
                {
                    c.Append(ms[0].GoodsName + "/" + ms[0].Pos);
                }
            }
            if (jt[1] != null)
            {
                myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
                ms = jt[1];
                if (ms.Length > 0)
                {
                    c.Append(ms[0].GoodsName + "/" + ms[0].Pos);
                }
            }
            ListBind();
            // If nothing was added, the summary is empty, nothing is recorded, and the redraw
            // still runs. A failed record stops before the redraw.
            if (c.ToString() != "" && !myvm.editOrderPlate("添加新项：" + c.ToString())) return;
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");
        }

        //提交成功并返回订单列表
        private void onMsg(object sender, RoutedEventArgs e)
        {
            FunctionHelp.ShowMsgBox("保存成功！", 1);
        }

        private void GoRaw(object sender, RoutedEventArgs e)
        {
            // If ActivateOpen returns true for the raw page, nothing new is opened; otherwise
            // PopRaw opens with the order's hj_id.
            if (FunctionHelp.ActivateOpen("PopRawPg")) return;
            FunctionHelp.showInfo2(new PopRaw(OId, myvm.OrderUpdate.hj_id), myPageW);
        }

        private void GoAudit(object sender, RoutedEventArgs e)     //提交通过
        {
            // Nothing happens unless SaveFileDs succeeds; then only a PatientS opener is refreshed
            // and this window closed.
            if (!myvm.SaveFileDs()) return;
            if (myPageW is PatientS)
            {
                ((PatientS)myPageW).DgRefresh(0);
                ((PatientS)myPageW).OpenerRefresh();
                this.Close();
            }
        }
        private void GoMake(object sender, RoutedEventArgs e)
        {
            // The entered courier number goes to SaveMake even when empty; only a null msg
            // cancels.
            Result res = FunctionHelp.ShowPrompt("请录入快递单号:", "", this);
            if (res.msg == null) return;
            if (!myvm.SaveMake(res.data.ToString())) return;
            if (myPageW is PatientS)
            {
                ((PatientS)myPageW).DgRefresh(0);
                ((PatientS)myPageW).OpenerRefresh();
                this.Close();
            }
        }
        private void GoRevoke(object sender, RoutedEventArgs e)
        {
            // preventSec is called with false before the confirmation and with true again only
            // when it is declined or Revoke fails. A successful revoke closes the window for any
            // opener type.
            FunctionHelp.preventSec(sender, false);
            bool? sc = FunctionHelp.showConfirm("确定需召回此订单吗？", this);
            if (sc == true && myvm.Revoke())
            {
                if (myPageW is PatientS)
                {
                    ((PatientS)myPageW).DgRefresh(0);
                    ((PatientS)myPageW).OpenerRefresh();
                }
                this.Close();
            }
            else
            {
                FunctionHelp.preventSec(sender, true);
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // If the window is taller than the screen, its height is cut to screen height minus 16
            // minus the caption height. Top still uses the earlier ActualHeight, so a negative
            // result is clamped. For example, screen 1080 and window 1200 give Top -60, which
            // becomes 0; a 900 window gets Top 90.
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            double winHeight = this.ActualHeight;
            if (screenHeight < winHeight) this.Height = screenHeight - 16 - SystemParameters.CaptionHeight;
            this.Top = (screenHeight - winHeight) / 2;
            if (this.Top < 10) this.Top = 0;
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
        /// Widens the window to 1600 with a 780-wide right panel, centers it, and shows the content
        /// of a new OrderDDetail for repId inside myRepeat.
        /// </summary>
        public void showRight(string repId)
        {
            double w = 1600;

            this.Width = 1600;
            grid.Width = w - 20;
            myBorder.Width = w;
            myRepeat.Width = 780;
            FunctionHelp.SetCenter(this);

            FunctionHelp.CloseOpen("OrderDetailPg");
            OrderDDetail rep = new OrderDDetail(repId, "1", this, myPageW, "1");
            myRepeat.Content = rep.Content;
        }
        /// <summary>
        /// Restores the 750-wide layout, empties the right panel and recenters the window.
        /// </summary>
        public void closeRepeat()
        {
            this.Width = 750;
            grid.Width = 750 - 20;
            myBorder.Width = 750;
            myRepeat.Width = 0;
            myRepeat.Content = null;
            FunctionHelp.SetCenter(this);
        }

        private void showRaw(object sender, RoutedEventArgs e)
        {
            string repId = (sender as Button).Tag.ToString();
            // Tag "0" opens nothing; any other value is an order id shown in the right panel.
            if (repId != "0") showRight(repId);
        }

        private void addTest(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same flow as addReturn, but the chat's main window is cast to Main and OrderBack
                // is opened; this window closes afterwards either way.
                Window owin = myPageW;
                if (myPageW is Chat)
                {
                    owin = (Main)(myPageW as Chat).MainWin;
                    myPageW.Close();
                }
                FunctionHelp.showInfo2(new OrderBack(this.OId, owin), owin);
            }
            catch (Exception er)
            {
                string m = er.Message;
            }
            CloseDeal();
        }
    }
}
