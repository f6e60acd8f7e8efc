/*
 * Shows one order's detail in a WPF window and lets the user edit its two material lists, Jt0Mate
 * and Jt1Mate, and move the order through its workflow. RefPage builds an OrderDetailViewModel,
 * makes it the DataContext, and starts RecoverSet. RecoverSet waits for the view model to stop
 * loading, then writes the tooth positions into four text boxes through drawJt. Edit handlers open
 * selection dialogs, merge the results into the view model's arrays, and then call RefJtB to
 * rebuild the jtB0/jtB1 "AB"/"CD" groups, ListBind to rebind the lists, and drawJt to refresh the
 * text. Workflow buttons (return, audit, grap, make, revoke) call view model methods; on success
 * with a PatientS host, that host is refreshed and this window and "PopCropPg" are closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;


namespace PelroLor.Views
{
    /// <summary>
    /// OrderDetailC.xaml 的交互逻辑
    /// </summary>
    public partial class OrderDetailC : Window
    {
        public string OId;
        public string JtValue { get; set; }
        public string LgValue { get; set; }
        public string PassFlag;
        public string OrderId;
        public object MainWin;
        /// <summary>
        /// Starts at 1 and is set to 0 by RecoverSet when the loaded user info has a non-empty
        /// audit_desc.
        /// </summary>
        private int readed = 1;
        private int batDeal;//1:表示批量处理中
        public string DetailType = "1";
        /// <summary>
        /// Screenshot state: 0 at start, 1 once RecoverSet has opened the crop window for the
        /// current auditor, 2 after GoAudit has saved the screenshot. GoAudit asks for a screenshot
        /// only while this is 1.
        /// </summary>
        private int crop = 0;
        /// <summary>
        /// Declared but not assigned anywhere in the code shown here.
        /// </summary>
        private string? []? seted1;
        private string? []? seted0;
        private string audit = "1";
        private string beginBtn;
        private string endBtn;
        private Result myres;
        private Canvas mycanvas;
        public Window myPageW;//当前页面window
        /// <summary>
        /// View model bound as DataContext. RefPage creates it and Page_UnLoaded may set it to
        /// null, so several handlers check it before use.
        /// </summary>
        OrderDetailViewModel myvm;
        public int num;
        Tooth[] myTooth;
        Hashtable myLines;
        Hashtable myLgs;
        Hashtable myLge;
        /// <summary>
        /// Holds exactly two keys, "AB" and "CD", each a list of distinct position strings in
        /// first-seen order. RecoverSet takes it from the view model and RefJtB rebuilds it.
        /// </summary>
        Dictionary<string, ArrayList> jtB1;
        Dictionary<string, ArrayList> jtB0;
        int selTooth;
        int manualSet;

        /// <summary>
        /// Unloaded is hooked before InitializeComponent, and RefPage runs here, so the view model
        /// exists before the window is shown.
        /// </summary>
        public OrderDetailC(string _OId, string _DetailType, object _MainWin)
        {
            this.Unloaded += Page_UnLoaded;
            InitializeComponent();
            MainWin = _MainWin;
            this.OId = _OId;
            this.DetailType= _DetailType;
            RefPage();
            // Pressing the left button anywhere on the grid starts DragMove, so the window can be
            // dragged by its content.
            this.grid.MouseLeftButtonDown += delegate { DragMove(); };
        }

        //复制项目
        void copyProj(Models.Material mydemand)
        {
            // Stays "0" on the SelSys path because only SelMaterial reports a chi_type.
            string chi_type = "0";
            bool? myres = null;
            string[]? selMaterial = null;
            string toothes;
            string goods_name;
            string copy_check = "0";
            // JtValue "1" uses SelSys, which also returns a plat and a model. Any other value uses
            // SelMaterial and leaves those slots blank. The array layout is id, name, plat, model,
            // empty.
            if (this.JtValue == "1")
            {
                SelSys selsys = new SelSys(myvm.OrderSave, mydemand, 0);
                selsys.Owner = this.myPageW;
                myres = selsys.ShowDialog();
                selMaterial = new string[] { selsys.goods_id, selsys.goods_name, selsys.goods_plat, selsys.goods_model, "" };
                toothes = selsys.toothes;
                goods_name = selsys.goods_name;
                copy_check = selsys.chi_copy.ToString();
                selsys.Close();

            }
            else
            {
                // Only this branch stops early when OrderSave is missing.
                if (myvm.OrderSave == null) return;
                SelMaterial selmaterial = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                selmaterial.Owner = this.myPageW;
                myres = selmaterial.ShowDialog();
                selMaterial = new string[] { selmaterial.goods_id, selmaterial.goods_name, "", "", "" };
                toothes = selmaterial.toothes;
                goods_name = selmaterial.goods_name;
                chi_type = selmaterial.chi_type;
                copy_check = selmaterial.chi_copy.ToString();
                selmaterial.Close();
            }
            // A cancelled or closed dialog (null or false) leaves the list untouched.
            if ((!myres.GetValueOrDefault())) return;
            // chi_copy "1" adds a new entry through SetMat. The chi_type is then written to the
            // last element of Jt0Mate.
            if (copy_check == "1")
            {
                myvm.SetMat(toothes, goods_name, 1, this.JtValue, selMaterial[0], selMaterial[1],
                       selMaterial[2], selMaterial[3]);
                myvm.Jt0Mate[myvm.Jt0Mate.Length - 1].chi_type = chi_type;
            }
            else
            {
                // Otherwise the chosen item is edited in place. The caller's ListBind makes the
                // change visible.
                mydemand.id = selMaterial[0];
                mydemand.GoodsName = selMaterial[1];
                mydemand.Pos = toothes;
                mydemand.chi_type = chi_type;
                mydemand.JtPlat = selMaterial[2];
                mydemand.JtModel = selMaterial[3];
            }
        }
        //新增项目
        private List<Models.Material[]> addProj()
        {
            // Mode 2 opens SelProject with no existing arrays. Either result array may be null
            // when nothing was picked.
            SelProject selpro = new SelProject(null,null, 2, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid,myvm.OrderSave.clinic_id);
            selpro.Owner = myPageW;
            selpro.ShowDialog();
            // Returns only the new picks (index 0 for jt0, 1 for jt1) so addProject can describe
            // them. The view model receives the merged arrays.
            var rss = new List<Models.Material[]>();
            rss.Add(selpro.Jt0Mate);
            rss.Add(selpro.Jt1Mate);
            selpro.Close();
            if (selpro.Jt0Mate != null)
            {

                myvm.Jt0Mate = ImTools.ArrayTools.Append(myvm.Jt0Mate, selpro.Jt0Mate);
            }
            if (selpro.Jt1Mate != null)
            {
                myvm.Jt1Mate = ImTools.ArrayTools.Append(myvm.Jt1Mate, selpro.Jt1Mate);

            }
            // Regroups all positions and publishes display strings: index 0 is the AB list and
            // index 1 the CD list, joined by commas.
            this.RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
            if (jtB0 != null)
                myvm.JtB0Dis = new List<string>() { PelroLor.Utils.FunctionHelp.ArrToStr(this.jtB0["AB"], ","), PelroLor.Utils.FunctionHelp.ArrToStr(this.jtB0["CD"], ",") };
            if (jtB1 != null)
                myvm.JtB1Dis = new List<string>() { PelroLor.Utils.FunctionHelp.ArrToStr(this.jtB1["AB"], ","), PelroLor.Utils.FunctionHelp.ArrToStr(this.jtB1["CD"], ",") };
            return rss;
        }
        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Any exception during teardown is swallowed.
            try
            {
                if (myvm==null) return;
                // OpenWin 1 marks an unload to outlive once: the flag is reset and the view model
                // kept. Any other value clears the view model's data, hides the audit buttons and
                // drops the reference.
                if (myvm.OpenWin == 1)
                {
                    myvm.OpenWin = 0;
                }
                else
                {
                    this.myvm.Loading = 0;
                    this.myvm.RecoverFlag = 1;
                    this.myvm.OrderUpdate = null;
                    this.myvm.MyFactory = null;
                    this.myvm.MyDesInfo = null;
                    this.myvm.MyUserInfo = null;
                    this.myvm.OrderSave = null;
                    this.auditBtns.Visibility = Visibility.Hidden;
                    myvm = null;
                }
            }
            catch
            {
              
            }
        }
        //刷新窗口
        public void RefPage()
        {
            // myPageW is the window hosting MainWin. It serves as dialog owner and as the
            // rectangle to center on.
            myPageW = FunctionHelp.GetWindow((DependencyObject)this.MainWin);
            // Builds a fresh view model on every call. OrderId is passed as it stands; the
            // constructor never sets it.
            this.myvm = new OrderDetailViewModel(this.OId, this.DetailType, OrderId);
            this.myvm.myPageM = this.MainWin;
            this.myvm.myPage = this;
            this.DataContext = this.myvm;
            myvm.Loading = 0;
            // RecoverSet is async void, so RefPage returns before the text boxes are filled.
            RecoverSet();
     
        }
   
        //绘制矫托
        private void drawJt(string jtValue, string pre)
        {
            // Leaves JtValue set to the last value drawn, which later copyProj calls read.
            this.JtValue = jtValue;
            if (myvm == null) return;
            // RecoverFlag is 2 while the boxes are written and 0 afterwards, so it also ends any
            // wait on value 1.
            myvm.RecoverFlag = 2;
            // JtValue "1" copies JtB1Dis as it is into the Zzwz boxes. Otherwise JtB0Dis goes
            // through FunctionHelp.lgDis into the Xfwz boxes. Both lists need at least two
            // entries.
            if (this.JtValue == "1")
            {
                if (pre == "AB")
                {
                    this.txtZzwzAB.Text = myvm.JtB1Dis[0];
                }
                else if (pre == "CD")
                {
                    this.txtZzwzCD.Text = myvm.JtB1Dis[1];
                }
            }
            else
            {
                if (pre == "AB")
                {
                    this.txtXfwzAB.Text = FunctionHelp.lgDis(myvm.JtB0Dis[0],"");
                }
                else if (pre == "CD")
                {
                    this.txtXfwzCD.Text = FunctionHelp.lgDis(myvm.JtB0Dis[1],"");
                }
            }
            myvm.RecoverFlag = 0;
        }

        private async void RecoverSet()
        {
            //在此有多线程同步问题，采用超时方式解决
            await Task.Yield();
            // Polls every 100 ms up to 50 times (about 5 s) while RecoverFlag is 1. After the
            // timeout it goes on regardless.
            int i = 0;
            while (myvm != null && myvm.RecoverFlag == 1&&i<50)
            {
                await Task.Delay(100);
                i++;
            }
            if(myvm==null) return;
            // Without user info the load is treated as failed: the view model's ErrMsg is shown,
            // and both the crop window and this one are closed on the dispatcher.
            if(myvm.MyUserInfo==null)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    PelroLor.Utils.FunctionHelp.ShowAlert(myvm.ErrMsg, 2);
                    PelroLor.Utils.FunctionHelp.CloseOpen("PopCropPg");
                    this.Close();
                });
                return;
            }

            if (!string.IsNullOrEmpty(myvm.MyUserInfo.audit_desc))
            {
                readed = 0;
            }
            
            //反显矫托内容
            jtB1 = myvm.jtB1;
            jtB0 = myvm.jtB0;
            // jt0 is drawn before jt1, so JtValue ends as "1".
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");
            // Address line built from the user's address and the order's express code. A null code
            // is shown as empty text.
            if (myvm.MyUserInfo != null)
                myvm.AddrDh = "地址:" + myvm.MyUserInfo.address + ";\r\n快递单号:" + (myvm.OrderUpdate.ex_code == null ? "" : myvm.OrderUpdate.ex_code);
            else
                this.btnAddr.Visibility = Visibility.Hidden;
            if (myvm.OrderUpdate.status == "2")
            {
                this.txt_audit_msg.Background = System.Windows.Media.Brushes.White;
            }
            // Only for the order's own auditor and only when the status is "4" and fid is "12":
            // the positions are sent to the crop window and crop becomes 1.
            if (myvm.OrderUpdate.audit_id == LoginInfo.CurrentUser.id && myvm.OrderUpdate.status == "4" && myvm.OrderUpdate.fid == "12")
            {
                // Joins AB and CD with a comma only when CD has text. For example "A1" and "C2"
                // give "A1,C2"; "A1" and "" give "A1".
                string topDesign0 = this.txtZzwzAB.Text.Trim() + (this.txtZzwzCD.Text.Trim() == "" ? "" : "," + this.txtZzwzCD.Text.Trim());
                string topDesign1 = this.txtXfwzAB.Text.Trim() + (this.txtXfwzCD.Text.Trim() == "" ? "" : "," + this.txtXfwzCD.Text.Trim());
                // The line for the Zzwz positions is left out when they are empty; the Xfwz line
                // is always present.
                PelroLor.Utils.FunctionHelp.ShowCrop("患者：" + myvm.OrderUpdate.patient_name, (topDesign0 == "" ? "" : ("种植牙位：" + FunctionHelp.getReg(topDesign0) + "\r\n")) + "修复牙位：" + FunctionHelp.getReg(topDesign1), this.OId, "0",myvm.OrderUpdate.has_check);
                crop = 1;
            }

        }

        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            //查询客户下拉框
            string clinic_code = ((ComboBox)sender).Text.Trim();
            ((ComboBox)sender).IsDropDownOpen = true;
            this.myvm.GetClinic(clinic_code);
        }
 
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            // Copies the radio button's Tag into OrderSave.status. Nothing happens when the tag,
            // the view model or OrderSave is missing.
            if (((RadioButton)sender).Tag != null && myvm != null && myvm.OrderSave != null)
                myvm.OrderSave.status = ((RadioButton)sender).Tag.ToString();
        }

        private void GoChat(object sender, RoutedEventArgs e)
        {
            Window _MainWin = myPageW ;
            try
            {
                // Finds the main window: a Chat host gives its MainWin cast to MainM, a PatientS
                // host gives its MainWin, and a MainM is used as is. The order id is passed to
                // MainMViewModel.
                if (myPageW is Chat)
                {
                    _MainWin = (MainM)(myPageW as Chat).MainWin;
                }
                if(myPageW is PatientS)
                {
                    _MainWin = (myPageW as PatientS).MainWin;
                }
                if (myPageW is MainM) _MainWin = (MainM)myPageW;
                if (_MainWin is MainM)
                {
                    ((_MainWin as MainM).DataContext as MainMViewModel).OId= this.OId;
                }
            }
            catch(Exception ex)
            {
                // A failed cast is swallowed, and _MainWin keeps the last value it reached.
                string str = ex.Message;
            }

             
            // Any open chat window is closed before a new one is created for this order.
            FunctionHelp.CloseOpen("ChatPg");
            var o = new Chat(this.OId, myvm.OrderUpdate.is_testr, myvm.OrderUpdate.is_return, _MainWin);
            // PatientOpen is 2 while the chat is shown and set back to 1 after this window closes.
            if (_MainWin is MainM)
                (_MainWin as MainM).PatientOpen = 2;
            FunctionHelp.showInfo2(o, _MainWin);//在此弹出后自动抛出
            FunctionHelp.CloseOpen("PopCropPg");
            this.Close();
            if (_MainWin is MainM)
                (_MainWin as MainM).PatientOpen = 1;
        }

        private void PrintGrid(object sender, RoutedEventArgs e)
        {   
            try
            {
                // Closes any open print window, then opens a new one for this order. Errors are
                // ignored.
                FunctionHelp.CloseOpen("OrderPrintPg");
                FunctionHelp.showInfo2(new OrderPrint2(myvm.OId, 1), myPageW);
            }
            catch
            {
            }
        }

        private void ListBind()
        {
            // Clearing ItemsSource first matters because the arrays may be the same references
            // with items edited in place. Assigning the same array again would not be seen as a
            // change.
            this.listJt.ItemsSource = null;
            this.listJt.ItemsSource = myvm.Jt1Mate;

            this.listMt.ItemsSource = null;
            this.listMt.ItemsSource = myvm.Jt0Mate;
        }

        //刷新材料重绘
        private void refProject0(SelMaterial mywin, Models.Material mydemand)
        {
            // The dialog is modal. Its properties are read after Close, once the user's choice is
            // final.
            var res = mywin.ShowDialog();
            mywin.Close();
            if (res.GetValueOrDefault())
            {
                string goods_name = mywin.goods_name;
                string goods_id = mywin.goods_id;
                int num = FunctionHelp.ComputeNum(mywin.toothes, "");
                string chi_type = mywin.chi_type;
                // A chi_type of "1" is refined by the goods name: a "-" after the first character
                // gives "2". For example "AB-3" has its dash at index 2, giving "2", while "-AB"
                // has it at index 0 and stays "1".
                if (chi_type == "1")
                {
                    if (mywin.goods_name.IndexOf("-") > 0)
                    {
                        chi_type = "2";
                    }
                    else
                    {
                        chi_type = "1";
                    }
                }

                // No item means a new entry. An empty tooth selection adds nothing. Otherwise
                // setProject with proid "0" returns the new proid, and the item is appended with
                // its count from ComputeNum.
                if (mydemand == null)
                {
                    if (mywin.toothes == "") return;//空值不处理
                    string proid = myvm.setProject("0", "0", goods_id, num.ToString(), mywin.toothes, chi_type, "", "");
                    int goodsnum = FunctionHelp.ComputeNum(mywin.toothes, "");


                    myvm.Jt0Mate = ImTools.ArrayTools.Append(myvm.Jt0Mate, new Models.Material { id=goods_id,proid = proid, chi_type=chi_type, Pos = mywin.toothes, GoodsName = mywin.goods_name, GoodsNum = goodsnum, JtPlat = "", JtModel = "", exclude = "", is_compensate = "0" });
                }
                else
                {
                    // An empty selection removes the item locally; setProject is still called with
                    // the empty teeth string.
                    if (mywin.toothes == "")
                    {
                        myvm.Jt0Mate = ImTools.ArrayTools.Remove(myvm.Jt0Mate, mydemand);
                    }
                    else
                    {
                        // The item is found by name and position rather than by reference.
                        // GoodsNum is recounted with its exclude list, while num sent to
                        // setProject ignores exclusions.
                        Models.Material it = ImTools.ArrayTools.FindFirst(myvm.Jt0Mate, item => item.GoodsName == mydemand.GoodsName &&
                                                                    item.Pos == mydemand.Pos);
                        if (it != null)
                        {
                            it.Pos = mywin.toothes;
                            it.GoodsName = mywin.goods_name;
                            it.GoodsNum = FunctionHelp.ComputeNum(it.Pos, it.exclude);
                            it.id = mywin.goods_id;
                            it.chi_type = chi_type;
                        }
                    }
                    myvm.setProject("0", mydemand.proid, goods_id, num.ToString(), mywin.toothes, chi_type, "", "");
                }
                this.ListBind();
            }
        }
        //编辑项目
        private void editProject0(object sender, RoutedEventArgs e)
        {
            // Only UserType "9" may edit. The row's item is found by walking from the menu's
            // owning button up to the ListBoxItem and reading its DataContext.
            if (myvm.UserType != "9") return; 
            string _tag = ((MenuItem)sender).Tag.ToString();
            Button? mybtn = (Button?)FunctionHelp.GetParentFromMenu(sender);
            if (mybtn == null) return;
            var currobj = (ListBoxItem?)ControlsSearchHelper.GetParentObject<ListBoxItem>(mybtn, "");
            Models.Material mydemand = (Models.Material)currobj.DataContext;
            if (_tag == "4")//变更材料
            {
                SelMaterial selmaterial = new SelMaterial(this.myvm.OrderSave, mydemand, 0, 0);
                // The dialog's owner is the window that contains the menu item.
                selmaterial.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender, "");
                refProject0(selmaterial, mydemand);
            }
            else if (_tag == "9")//删除项目
            {
                myvm.Jt0Mate = ImTools.ArrayTools.Remove(myvm.Jt0Mate, mydemand);
                this.ListBind();
            }
            else if (_tag == "7")//复制项目
            {
                copyProj(mydemand);
                this.ListBind();
            }
            else if (_tag == "3")//新增项目
            {
                addProj();
                this.ListBind();
            }
        }
        //刷新材料重绘
        private void refProject1(SelSys mywin, Models.Material mydemand)
        {
            // Same flow as refProject0 for Jt1Mate, except plat and model are stored and sent, and
            // chi_type is always "0".
            var res = mywin.ShowDialog();
            mywin.Close();
            if (res.GetValueOrDefault())
            {
                string goods_name = mywin.goods_name;
                string goods_id = mywin.goods_id;
                string goods_plat = mywin.goods_plat;
                string goods_model = mywin.goods_model;
                int num = FunctionHelp.ComputeNum(mywin.toothes, "");
                if (mydemand == null)
                {
                    if (mywin.toothes == "") return;//空值不处理
                    string proid = myvm.setProject("1", "0", goods_id, num.ToString(), mywin.toothes, "0", goods_plat, goods_model);
                    int goodsnum = FunctionHelp.ComputeNum(mywin.toothes, "");
                    myvm.Jt1Mate = ImTools.ArrayTools.Append(myvm.Jt1Mate, new Models.Material { id = goods_id, chi_type = "0",proid=proid, Pos = mywin.toothes, GoodsName = mywin.goods_name, GoodsNum = goodsnum, JtPlat = goods_plat, JtModel = goods_model, exclude = "", is_compensate = "0" });
                }
                else
                {
                    if (mywin.toothes == "")
                    {
                        myvm.Jt1Mate = ImTools.ArrayTools.Remove(myvm.Jt1Mate, mydemand);
                    }
                    else
                    {
                        // Again matched by name and position; plat and model are updated along
                        // with the goods.
                        Models.Material it = ImTools.ArrayTools.FindFirst(myvm.Jt1Mate, item => item.GoodsName == mydemand.GoodsName &&
                                                                    item.Pos == mydemand.Pos);
                        it.Pos = mywin.toothes;
                        it.GoodsName = mywin.goods_name;
                        it.GoodsNum = FunctionHelp.ComputeNum(it.Pos, it.exclude);
                        it.JtPlat = goods_plat;
                        it.JtModel = goods_model;
                        it.id = mywin.goods_id;
                       
                    }
                    myvm.setProject("1", mydemand.proid, goods_id, num.ToString(), mywin.toothes, "0", goods_plat, goods_model);
                }
                this.ListBind();
            }
        }
        //编辑项目
        private void editProject1(object sender, RoutedEventArgs e)
        {
            // Same dispatch as editProject0 for the Jt1 list; this list has no "3" action.
            if (myvm.UserType != "9") return;
            string _tag = ((MenuItem)sender).Tag.ToString();
            Button? mybtn = (Button?)FunctionHelp.GetParentFromMenu(sender);
            if (mybtn == null) return;
            var currobj = (ListBoxItem?)ControlsSearchHelper.GetParentObject<ListBoxItem>(mybtn, "");
            Models.Material mydemand = (Models.Material)currobj.DataContext;
            if (_tag == "4")//变更材料
            {
                SelSys selmaterial = new SelSys(this.myvm.OrderSave, mydemand, 1);
                selmaterial.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender, "");
                refProject1(selmaterial, mydemand);
            }
            else if (_tag == "9")//删除项目
            {
                myvm.Jt1Mate = ImTools.ArrayTools.Remove(myvm.Jt1Mate, mydemand);
                this.ListBind();
            }
            else if (_tag == "7")//复制项目
            {
                copyProj(mydemand);
                this.ListBind();
            }
        }
        private void GoReturn(object sender, RoutedEventArgs e)
        {
            //症例退回
            var myres = FunctionHelp.ShowPrompt("请录入退回说明:", "", this);
            // A null msg means the prompt was cancelled. Blank text is refused with an alert.
            if (myres.msg == null) return;
            if (myres.data.ToString() == "")
            {
                FunctionHelp.ShowAlert("请录入退回说明", 2);
                return;
            }
            // When HandleBack fails the window stays open. On success only a PatientS host is
            // refreshed, and only then does this window close.
            if (!myvm.HandleBack(myres.data.ToString())) return;
            if (myPageW is PatientS)
            {
                ((PatientS)myPageW).DgRefresh(0);
                ((PatientS)myPageW).OpenerRefresh();
                FunctionHelp.CloseOpen("PopCropPg");
                this.Close();
            }
        }

        private void PopDistribute_Click(object sender, RoutedEventArgs e)
        {
            this.PopDistribute.IsOpen = true;
        }

        private void OnEditMsg(object sender, RoutedEventArgs e)
        {
            // Toggles EditMsg: "1" becomes "0" with full opacity, and any other value becomes "1"
            // at opacity 0.3.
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
        //编列单元
        public void RefJtB(Models.Material[]? jt0Mate, Models.Material[]? jt1Mate)
        {
             // Both maps are always replaced, so a null array simply leaves its groups empty.
             jtB1 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
             jtB0 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
             if (jt1Mate != null)
             {
                //标芯
                foreach (var it in jt1Mate)
               { 
                    var ss = FunctionHelp.f_split(it.Pos, ",");
                    foreach (string str in ss)
                    {
                        // A position whose first character is 'A' or 'B' goes to "AB", and any
                        // other goes to "CD". For example "A1,B3,C2" gives AB [A1, B3] and CD
                        // [C2]. A repeat in a later item is kept only once.
                        var pre = "AB".IndexOf(str.Substring(0, 1)) == -1 ? "CD" : "AB";
                        if (!jtB1[pre].Contains(str))
                        {
                            jtB1[pre].Add(str);
                        }
                    }
               }
             }
                //托膜
             if (jt0Mate != null)
             {
                foreach (var it in jt0Mate)
                {
                    var ss = FunctionHelp.f_split(it.Pos, ",");
                    foreach (string str in ss)
                    {
                        var pre = "AB".IndexOf(str.Substring(0, 1)) == -1 ? "CD" : "AB";
                        if (!jtB0[pre].Contains(str))
                        {
                            jtB0[pre].Add(str);
                        }
                    }
                }              
            }
        }
        private void OnEdit(object sender, RoutedEventArgs e)
        {
            // The button name without "btnEdit" selects the list. For example "btnEdit1" gives "1"
            // and SelProject mode 3; anything else gives mode 4.
            string editSys=((Button)sender).Name.Replace("btnEdit","");
            this.JtValue = editSys;
            string UpInfor = "";
            List<Material[]> MaterArry =null;
            // Current arrays are copied into OrderSave first, so the dialog starts from what the
            // lists show.
            myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
            myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
            SelProject selpro = new SelProject(myvm.OrderSave.jt0Mate, myvm.OrderSave.jt1Mate, this.JtValue == "1" ? 3 : 4, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id);
            selpro.Owner = this.myPageW;
            selpro.ShowDialog();
            MaterArry = new List<Material[]> { selpro.Jt0Mate, selpro.Jt1Mate };
            UpInfor = selpro.UpInfor;
            selpro.Close();
            // Both arrays are replaced by whatever the dialog holds after closing, whatever the
            // user chose.
            myvm.Jt0Mate = MaterArry[0];
            myvm.Jt1Mate = MaterArry[1];
            this.RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
            if (jtB0 != null)
                myvm.JtB0Dis = new List<string>() { PelroLor.Utils.FunctionHelp.ArrToStr(this.jtB0["AB"], ","), PelroLor.Utils.FunctionHelp.ArrToStr(this.jtB0["CD"], ",") };
            if (jtB1 != null)
                myvm.JtB1Dis = new List<string>() { PelroLor.Utils.FunctionHelp.ArrToStr(this.jtB1["AB"], ","), PelroLor.Utils.FunctionHelp.ArrToStr(this.jtB1["CD"], ",")};
            myvm.OrderSave.jt0Mate = MaterArry[0];
            myvm.OrderSave.jt1Mate = MaterArry[1];
            this.ListBind();
            //在此数据回写
            if (UpInfor != "")
            {
                if (!myvm.editOrderPlate(UpInfor)) return;
                this.drawJt("0", "AB");
                this.drawJt("0", "CD");
                this.drawJt("1", "AB");
                this.drawJt("1", "CD");
            }
        }
        private void refProj()
        {
            // Empties the groups and temporary arrays and draws the blank state. It then reloads
            // through GetDetail and draws again from the reloaded data.
            myvm.jtB1 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            myvm.jtB0 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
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
        private void OnExit(object sender, RoutedEventArgs e)
        {
            CloseDeal();
        }
        public void CloseDeal()
        {
            // Closes the crop window first, then this one.
            FunctionHelp.CloseOpen("PopCropPg");
            this.Close();
        }

        private void hideDel(object sender, MouseEventArgs e)
        {
            // On hover the last Button inside the element is shown at 22 px and hidden again at
            // width 0, but only when there is more than one button.
            List<Button?> tb=   ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");
            if (tb.Count > 1)
            {
                tb[tb.Count - 1].Width = 0;
            }
        }

        private void showDel(object sender, MouseEventArgs e)
        {
            List<Button?> tb = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");
            if (tb.Count > 1)
            {
                tb[tb.Count - 1].Width = 22;
            }
            
        }

        private void addReturn(object sender, RoutedEventArgs e)
        {
            try
            {
                // A Chat host is closed and its main window becomes the owner of OrderReturn. This
                // window closes even when showing fails.
                Window _MainWin = myPageW;
                if (myPageW is Chat)
                {
                    _MainWin = (MainM)(myPageW as Chat).MainWin;
                    myPageW.Close();
                }
                FunctionHelp.showInfo2(new OrderReturn(this.OId, _MainWin), _MainWin);
            }
            catch (Exception ex)
            {
            }
            FunctionHelp.CloseOpen("PopCropPg");
            this.Close();
        }

        private void PopComm_Click(object sender, RoutedEventArgs e)
        {
            this.PopComm.IsOpen = true;
        }

        private void GoPunish(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("PunishPg");
            // Closes any open punish window and opens a new one with the order's illegal_design.
            FunctionHelp.showInfo2(new Punish(myvm.OId, myvm.OrderSave.illegal_design, "0"), this.myPageW);
        }
        private void OpenContext(object sender, RoutedEventArgs e)
        {
            Button? mybtn = (Button) sender;
            if (mybtn == null) return;
            // A click opens the button's context menu, anchored to the button.
            mybtn.ContextMenu.PlacementTarget = mybtn;
            mybtn.ContextMenu.IsOpen = true;
        }
        private void addProject(object sender, RoutedEventArgs e)
        {
           var mys= this.addProj();
            var sb = new StringBuilder();
            Models.Material[]? rs = null;
            // Builds a summary from the first item of each new array as "name/pos", with no
            // separator. For example "X/A1" and "Y/C2" give "X/A1Y/C2".
            if (mys[0] != null)
            {
                this.myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
                rs = mys[0];
                if (rs.Length>0)
                {
                    sb.Append(rs[0].GoodsName + "/" + rs[0].Pos);
                }
            }
            if (mys[1] != null)
            {
                this.myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
                rs = mys[1];
                if (rs.Length > 0)
                {
                    sb.Append(rs[0].GoodsName + "/" + rs[0].Pos);
                }
            }
            int action = 0;
            // Nothing new means nothing is saved. If the save fails the lists are still rebound
            // but the text boxes are not redrawn.
            if (sb.ToString() != "")
                if (!myvm.editOrderPlate("添加新项：" + sb.ToString()))
                {
                    action = 1;
                }
            this.ListBind();
            if (action == 1) return;
            this.drawJt("0", "AB");
            this.drawJt("0", "CD");
            this.drawJt("1", "AB");
            this.drawJt("1", "CD");
        }

        private void onMsg(object sender, RoutedEventArgs e)
        {
            PelroLor.Utils.FunctionHelp.ShowMsgBox("保存成功！", 1);
        }

        private void GoRaw(object sender, RoutedEventArgs e)
        {
            // ActivateOpen returns true when a raw-data window is already open, and then no second
            // one is created.
            if (PelroLor.Utils.FunctionHelp.ActivateOpen("PopRawPg")) return;
            FunctionHelp.showInfo2(new PopRaw(this.OId,myvm.OrderUpdate.hj_id), myPageW);
        }
        private void GoAudit(object sender, RoutedEventArgs e)
        {
            // While crop is 1, UpPict must return something other than ",", which is taken to mean
            // no screenshot. After SaveCrop, crop becomes 2, so a retry after SaveFileDs fails
            // skips the upload.
            if (crop == 1)
            {
                string msg = PelroLor.Utils.FunctionHelp.UpPict(myvm.OId);
                if (msg == ",")
                {
                    FunctionHelp.ShowAlert("请先截图！", 2);
                    return;
                }
                if (!myvm.SaveCrop(msg)) return;
                crop = 2;
            }
            if (!myvm.SaveFileDs()) return;
            if (myPageW is PatientS)
            {
                ((PatientS)myPageW).DgRefresh(0);
                ((PatientS)myPageW).OpenerRefresh();
                FunctionHelp.CloseOpen("PopCropPg");
                this.Close();
            }
        }

        private void GoGrap(object sender, RoutedEventArgs e)
        {
            // Tag "2" requires a reason, prompted with the current audit_msg as default. Other
            // tags pass the existing audit_msg. Grap's result is not checked before closing.
            string chk_status = ((Button)sender).Tag.ToString();
            string grap_msg = myvm.OrderUpdate.audit_msg;
            if (chk_status == "2")
            {   //不通过要求录入原因
                var msgRes = FunctionHelp.ShowPrompt("请录入不通过原因:", grap_msg, this);
                if (String.IsNullOrEmpty(msgRes.msg))
                {
                    FunctionHelp.ShowMsgBox("请先录入不通过原因！", 2); return;
                }
                else
                {
                    grap_msg = msgRes.data.ToString();
                }
            }
            myvm.Grap(chk_status, grap_msg);
            if (myPageW is PatientS)
            {
                ((PatientS)myPageW).DgRefresh(0);
                ((PatientS)myPageW).OpenerRefresh();
                FunctionHelp.CloseOpen("PopCropPg");
                this.Close();
            }
        }
        private void GoMake(object sender, RoutedEventArgs e)
        {
            //录入单号
            var myres = FunctionHelp.ShowPrompt("请录入快递单号:", "", this);
            // Cancelling the prompt stops. Otherwise the entered text is saved as the express
            // number.
            if (myres.msg == null) return;
            if (!myvm.SaveMake(myres.data.ToString())) return;
            if (myPageW is PatientS)
            {
                ((PatientS)myPageW).DgRefresh(0);
                ((PatientS)myPageW).OpenerRefresh();
                FunctionHelp.CloseOpen("PopCropPg");
                this.Close();
            }
        }
        private void GoRevoke(object sender, RoutedEventArgs e)
        {
            // preventSec is called with false before the confirm and with true again when the user
            // declines or Revoke fails. On success the window closes whatever the host.
            FunctionHelp.preventSec(sender, false);
            if (FunctionHelp.showConfirm("确定需召回此订单吗？", this) == true && myvm.Revoke())
            {
                if (myPageW is PatientS)
                {
                    ((PatientS)myPageW).DgRefresh(0);
                    ((PatientS)myPageW).OpenerRefresh();
                  
                }
                FunctionHelp.CloseOpen("PopCropPg");
                this.Close();
            }
            else
            {
                FunctionHelp.preventSec(sender, true);
            }
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            //设置window的显示位置
            FunctionHelp.SetCenter(this);
        }

        private void PopDemand_Click(object sender, RoutedEventArgs e)
        {
            this.PopDemand.IsOpen = true;
        }

        private void PopParam_Click(object sender, RoutedEventArgs e)
        {
            this.PopParam.IsOpen = true;
        }

        private void PopAddr_Click(object sender, RoutedEventArgs e)
        {
            this.PopAddr.IsOpen = true;
        }

        private void PopParam2_Click(object sender, RoutedEventArgs e)
        {
            this.PopParam2.IsOpen = true;
        }

        public void showRight(string repId)
        {
            // Widens the window to 1600, the grid to 1580 and the side panel to 780, then centers
            // on the host. For example a host at Left 100 and Width 1920 with ActualWidth 1600
            // gives x = 160 + 100 = 260.
            var aaa = 1300 + 300;
            this.Width = aaa;
            this.grid.Width = aaa - 20;
            this.myBorder.Width = aaa;
            this.myRepeat.Width = 780;
            System.Drawing.Rectangle rect = FunctionHelp.GetWindowRectangle(myPageW);
            double x = (rect.Width - this.ActualWidth) / 2 + rect.Left;
            double y = (rect.Height - this.ActualHeight) / 2 + rect.Top;
            this.Left = x;
            this.Top = y;
            // Only the Content of OrderDDetail is placed in the panel; that object is not shown as
            // a window.
            var page = new OrderDDetail(repId, "1", this, myPageW, "1");
            this.myRepeat.Content = page.Content;
        }
        public void closeRepeat()
        {
            // Shrinks back to 800 wide, hides the panel, drops its content and centers again.
            var aaa = 800;
            this.Width = aaa;
            this.grid.Width = aaa - 20;
            this.myBorder.Width = aaa;
            this.myRepeat.Width = 0;
            this.myRepeat.Content = null;
            System.Drawing.Rectangle rect = FunctionHelp.GetWindowRectangle(myPageW);
            double x = (rect.Width - this.ActualWidth) / 2 + rect.Left;
            double y = (rect.Height - this.ActualHeight) / 2 + rect.Top;
            this.Left = x;
            this.Top = y;
        }
        private void showRaw(object sender, RoutedEventArgs e)
        {
            string repId=((Button)sender).Tag.ToString();
            // A Tag of "0" means there is nothing to show.
            if (repId != "0") showRight(repId);
        }

        private void OnAddM(object sender, RoutedEventArgs e)
        {
            // Opens OrderAddM with the current order data, then closes the crop window and this
            // one.
            FunctionHelp.CloseOpen("OrderAddMPg");
            FunctionHelp.showInfo2(new OrderAddM(this.myvm.OrderUpdate, this.myvm.OrderSave), myPageW);
            FunctionHelp.CloseOpen("PopCropPg");
            this.Close();
        }

        private void addTest(object sender, RoutedEventArgs e)
        {
            try
            {
                Window _MainWin = myPageW;
                // Like addReturn, but the Chat host's MainWin is cast to Main and OrderBack is
                // opened.
                if (myPageW is Chat)
                {
                    _MainWin = (Main)(myPageW as Chat).MainWin;
                    myPageW.Close();
                }
                FunctionHelp.showInfo2(new OrderBack(this.OId, _MainWin), _MainWin);
            }
            catch (Exception ex)
            {
            }
            this.CloseDeal();
        }

        private void FetchData(object sender, RoutedEventArgs e)
        {
            if (myvm == null) return;
            FunctionHelp.CloseOpen("FetchDataPg");
            var page = new FetchData(myvm.OrderUpdate.patient_name, myvm.FileKs);
            // The owner is the sender when it is a window, otherwise the window that contains the
            // sender.
            if (sender is Window)
            {
                page.Owner = (Window)sender;
            }
            else
            {
                page.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender, "");
            }
            
            
            page.ShowDialog();
            if (!String.IsNullOrEmpty(page.RetMsg))
            {
                // RetMsg is split on ";": the first part becomes PlatType and the second is saved
                // with SaveKs. Fewer than two parts changes nothing.
                var mys = FunctionHelp.f_split(page.RetMsg, ";");
                if (mys.Count > 1)
                {
                    myvm.PlatType = mys[0].ToString();
                    myvm.SaveKs(mys[1].ToString());
                    myvm.FileKs = page.Files;
                }
            }
            page.Close();
            page = null;
        }
    }
}
