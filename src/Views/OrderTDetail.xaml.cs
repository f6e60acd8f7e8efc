/*
 * Shows one order's detail in a WPF window backed by an OrderTDetailViewModel. A user whose
 * UserType is "9" can edit fields by double-click and manage two material arrays, Jt0Mate and
 * Jt1Mate, whose comma-separated tooth positions are grouped under "AB" and "CD" keys. The
 * constructor calls RefPage, which builds the view model and starts RecoverSet; RecoverSet waits
 * while RecoverFlag is 1, then fills the position boxes through drawJt. Material edits go through
 * the SelSys, SelMaterial or SelProject dialogs. After such an edit, the code updates the view
 * model arrays, rebuilds jtB0/jtB1 with RefJtB, rebinds the lists with ListBind and redraws.
 * Closing saves a changed audit message and may upload pictures through RunPic when NeedUp is 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using ImTools;
using Newtonsoft.Json;
using Keyboard = System.Windows.Input.Keyboard;
using TextBox = System.Windows.Controls.TextBox;
using Clipboard = System.Windows.Clipboard;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderTDetail.xaml 的交互逻辑
    /// </summary>
    public partial class OrderTDetail : Window
    {
        /// <summary>
        /// Set to 0 by RecoverSet when the user info has audit_desc text. While it is 0, GoAudit
        /// first shows the audit notes alert; OnClinicDemand sets it back to 1.
        /// </summary>
        private int readed = 1;
        /// <summary>
        /// Order id handed to the view model and to every dialog opened from here.
        /// </summary>
        public string OId;
        public string OrderId;
        /// <summary>
        /// Owner page. It is cast to DependencyObject to find myPageW, and to OrderAudit when the
        /// list is refreshed after edits.
        /// </summary>
        public object MainWin;
        public string PassFlag;
        /// <summary>
        /// Audit message as loaded, or as last saved successfully. saveMsg and the close and audit
        /// paths compare it with txtAuditMsg.Text to decide whether to save.
        /// </summary>
        public string OldMsg;
        /// <summary>
        /// When non-zero, CollectMat skips ListBind after collecting.
        /// </summary>
        private int batDeal = 0;
        /// <summary>
        /// Four-element arrays passed as arguments 0 to 3 of CollectMate for side 1 (seted1) and
        /// side 0 (seted0). When an array is null, CollectMat collects nothing for that side.
        /// </summary>
        private string[] seted1;
        private string[] seted0;
        private string beginBtn;
        private string endBtn;

        public string DetailType = "1";
        /// <summary>
        /// "1" runs the full GoAudit checks. A double-click on the designer or company box sets "0"
        /// so those checks are skipped. GoAudit always resets it to "1" at its end.
        /// </summary>
        private string audit = "1";
        /// <summary>
        /// Becomes "1" when an order with fid "12" has its first processed file on the server. It
        /// is passed to ShowCrop and PopAudit.
        /// </summary>
        private string hasUped="0";
        Result myres;
        private Canvas mycanvas;
        /// <summary>
        /// Window that contains MainWin, used as owner of most dialogs opened here.
        /// </summary>
        public Window myPageW;
        private OrderTDetailViewModel myvm;
        public int num;
        Tooth[] myTooth;

        Hashtable myLines;
        Hashtable myLgs;
        Hashtable myLge;

        /// <summary>
        /// Set to 1 only by GoChat, and handed to MyChat.OnExit when the window closes.
        /// </summary>
        private int switching { get; set; }

        /// <summary>
        /// Positions of the Jt1Mate (jtB1) and Jt0Mate (jtB0) arrays, split by RefJtB into "AB" and
        /// "CD" lists.
        /// </summary>
        Dictionary<string, ArrayList> jtB1;
        Dictionary<string, ArrayList> jtB0;
        /// <summary>
        /// Records which image group a drag began in: 0 for an Up image, 1 for a Down image. Each
        /// drop handler acts only for drags that began in its own group.
        /// </summary>
        private int DownUp=1;
        /// <summary>
        /// "1" selects the Jt1Mate side, which uses SelSys; any other value selects the Jt0Mate
        /// side, which uses SelMaterial. drawJt overwrites it on each call.
        /// </summary>
        public string JtValue { get; set; }
        public string LgValue { get; set; }
        private int selTooth;
        private int manualSet;

        public OrderTDetail(string _OId, string _DetailType, string _chat, object _MainWin)
        {
            MouseDoubleClick += InfoMouseDoubleClick;
            Unloaded += Page_UnLoaded;
            InitializeComponent();
            switching = 0;
            MainWin = _MainWin;
            OId = _OId;
            DetailType = _DetailType;
            OrderId = _chat;
            // DragMove needs the left button held down, which this event guarantees, so pressing
            // anywhere on the grid drags the window.
            grid.MouseLeftButtonDown += (o, e) =>
            {
                DragMove();
            };
            // Runs last, after InitializeComponent and the field assignments, because RefPage
            // reads MainWin, OId, DetailType and OrderId.
            RefPage();
        }
        /// <summary>
        /// Opens the selection dialog for the side in JtValue, preset with mydemand. If chi_copy is
        /// "1", the choice is added as a new entry; otherwise mydemand itself is overwritten. For
        /// side "1", chi_type stays "0"; for side "0", the platform and model slots are empty
        /// strings.
        /// </summary>
        private void copyProj(Material mydemand)
        {
            var chi_type = "0";
            bool? sure = null;
            string[] goods_choose = null;
            string myStr, goods_name;
            string chi_copy = "0";
            if (JtValue == "1")
            {
                var selpg = new SelSys(myvm.OrderSave, mydemand, 0);
                selpg.Owner = myPageW;
                sure = selpg.ShowDialog();
                goods_choose = new[] { selpg.goods_id, selpg.goods_name, selpg.goods_plat, selpg.goods_model, "" };
                myStr = selpg.toothes;
                goods_name = selpg.goods_name;
                chi_copy = selpg.chi_copy.ToString();
                selpg.Close();
            }
            else
            {
                // Only the material side needs OrderSave before opening its dialog; the system
                // side opens even when OrderSave is null.
                if (myvm.OrderSave == null) return;
                var selpg = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                selpg.Owner = myPageW;
                sure = selpg.ShowDialog();
                goods_choose = new[] { selpg.goods_id, selpg.goods_name, "", "", "" };
                myStr = selpg.toothes;
                goods_name = selpg.goods_name;
                chi_type = selpg.chi_type;
                chi_copy = selpg.chi_copy.ToString();
                selpg.Close();
            }

            // A cancelled or closed dialog leaves both arrays and mydemand untouched.
            if (!sure.GetValueOrDefault()) return;

            if (chi_copy == "1")
            {
                // The ^1 index takes the last element of the side's array, which this code treats
                // as the entry SetMat has just added, and sets its chi_type.
                myvm.SetMat(myStr, goods_name, 1, JtValue, goods_choose[0], goods_choose[1], goods_choose[2], goods_choose[3]);
                (JtValue == "1" ? myvm.Jt1Mate : myvm.Jt0Mate)[^1].chi_type = chi_type;
            }
            else
            {
                // mydemand is changed in place, so the list shows the change only after the
                // caller's ListBind.
                mydemand.id = goods_choose[0];
                mydemand.GoodsName = goods_choose[1];
                mydemand.Pos = myStr;
                mydemand.chi_type = chi_type;
                mydemand.JtPlat =
                    goods_choose[2];
                mydemand.JtModel =
                    goods_choose[3];
            }
            
            
        }

        /// <summary>
        /// Opens SelProject in mode 2 with no preset lists, and appends whatever it returns to the
        /// matching view model array. It then rebuilds the position groups, refreshes JtB0Dis and
        /// JtB1Dis as [AB joined, CD joined], and runs CheckFlict(9). The returned list holds the
        /// new Jt0 items at [0] and the new Jt1 items at [1]; either may be null.
        /// </summary>
        private List<Material[]> addProj()
        {
            var addPog = new SelProject(null, null, 2, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid,myvm.OrderSave.clinic_id);
            addPog.Owner = myPageW;
            addPog.ShowDialog();
            var myMates = new List<Material[]> { addPog.Jt0Mate, addPog.Jt1Mate };
            addPog.Close();
            if (addPog.Jt0Mate != null)
                myvm.Jt0Mate=ArrayTools.Append( myvm.Jt0Mate, addPog.Jt0Mate);
            if (addPog.Jt1Mate != null) 
                myvm.Jt1Mate=ArrayTools.Append( myvm.Jt1Mate, addPog.Jt1Mate);
            RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
            // Each display list is built from the AB positions at index 0 and the CD positions at
            // index 1, joined with commas, which is the layout drawJt reads.
            if (jtB0 != null)  myvm.JtB0Dis = new List<string>() { FunctionHelp.ArrToStr(jtB0["AB"], ","), FunctionHelp.ArrToStr(jtB0["CD"], ",")};
            if (jtB1 != null)  myvm.JtB1Dis = new List<string>() { FunctionHelp.ArrToStr(jtB1["AB"], ","), FunctionHelp.ArrToStr(jtB1["CD"], ",") };
            myvm.CheckFlict(9);
            return myMates;
        }
        /// <summary>
        /// If OpenWin is 1, this unload only resets the flag and keeps the view model. Otherwise it
        /// clears the loaded order data and drops myvm, and handlers that check myvm for null then
        /// return early. Any exception thrown here is swallowed.
        /// </summary>
        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (myvm is null) return;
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
                //ignored
            }
        }

        /// <summary>
        /// Nothing is awaited here. RecoverSet runs on its own after DataContext is set, and
        /// RefPage returns at once.
        /// </summary>
        public async void RefPage()
        {
            // MainWin must be a DependencyObject, or this cast throws.
            myPageW = FunctionHelp.GetWindow((DependencyObject)MainWin);
            myvm = new OrderTDetailViewModel(OId, DetailType, OrderId) { myPageM = MainWin, myPage = this };
            DataContext = myvm;
            myvm.Loading = 0;
            RecoverSet();
        }


        
        /// <summary>
        /// Fills one tooth position text box, chosen by side and by the "AB"/"CD" half, from
        /// JtB1Dis or JtB0Dis. Side 0 text passes through lgDis first. RecoverFlag is 2 meanwhile,
        /// so CollectMat returns without collecting if it is reached during the update. The last
        /// call in a sequence leaves JtValue set to its own side.
        /// </summary>
        private void drawJt(string jtValue, string pre)
        {
            JtValue = jtValue;
            if (myvm is null) return;
            myvm.RecoverFlag = 2;
            switch (pre)
            {
                case "AB" when JtValue == "1":
                    txtZzwzAB.Text = myvm.JtB1Dis[0];
                    break;
                case "AB":
                    txtXfwzAB.Text = FunctionHelp.lgDis(myvm.JtB0Dis[0]);
                    break;
                case "CD" when JtValue=="1":
                    txtZzwzCD.Text = myvm.JtB1Dis[1];
                    break;
                case "CD":
                    txtXfwzCD.Text = FunctionHelp.lgDis(myvm.JtB0Dis[1]);
                    break;
            }
            myvm.RecoverFlag = 0;
        }
        
        /// <summary>
        /// Task.Yield lets the constructor return and the window show before the wait starts. The
        /// loop then waits at most 50 × 100 ms = 5 s while RecoverFlag stays 1, and continues
        /// afterwards even if loading has not finished.
        /// </summary>
        private async void RecoverSet() //窗口显示后自动执行开始
        {
            await Task.Yield();
            var i = 0;
            while (myvm != null && myvm.RecoverFlag == 1 && i < 50)
            {
                await Task.Delay(100);
                i++;
            }
            if (myvm is null) return;
            // Missing user info after the wait means loading failed: the view model's ErrMsg is
            // shown and the window closes, queued on the dispatcher.
            if (myvm.MyUserInfo == null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    FunctionHelp.ShowAlert(myvm.ErrMsg, 2);
                    Close();
                }));
                return;
            }
            if (!string.IsNullOrEmpty(myvm.MyUserInfo.audit_desc)) readed = 0;
            // Baseline for detecting unsaved audit message edits in GoAudit and OnClosing.
            OldMsg = myvm.OrderUpdate.audit_msg;
            jtB1 = myvm.jtB1;
            jtB0 = myvm.jtB0;
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");
            // A null scan_platform is shown as an empty string after the address.
            if (myvm.MyUserInfo != null)
                myvm.AddrDh = "地址：" + myvm.MyUserInfo.address + ";\r\n口扫设备：" +
                              (myvm.MyUserInfo.scan_platform == null ? "" : myvm.MyUserInfo.scan_platform);
            else
                btnAddr.Visibility = Visibility.Collapsed;
            if (myvm.MyFactory != null) myvm.AddrLx = "联系电话：" + myvm.MyFactory.mobile + ";\r\n客服：" + myvm.MyFactory.customer + ";\r\n联系地址：" + myvm.MyFactory.address;
            else
                btnAddl.Visibility = Visibility.Collapsed;
            // Orders whose status is not in this list stop here, without the crop popup.
            if (!FunctionHelp.Contain(myvm.OrderUpdate.status, "2,3,31,11,4,5,6,7", ","))
            {
                return;
            }
            // The CD part is added only when non-empty. For example, AB "A1,A2" and CD "" give
            // "A1,A2", while CD "C3" gives "A1,A2,C3".
            var zzInfor = txtZzwzAB.Text.Trim() + (txtZzwzCD.Text.Trim() == "" ? "" : "," + txtZzwzCD.Text.Trim());
            var xfInfor = txtXfwzAB.Text.Trim() + (txtXfwzCD.Text.Trim() == "" ? "" : "," + txtXfwzCD.Text.Trim());
            // Polls once a second with no upper bound until the bound patient name appears in the
            // text box.
            while (txt_patient_name.Text == "")
            {
                await Task.Delay(1000);
            }
            if (myvm.OrderUpdate.fid == "12")
            {
                if (myvm.OrderUpdate.file_pro != null && myvm.OrderUpdate.file_pro.Length > 0)
                {
                    // Replace changes every "list" in the path. For example, ".../list/x.jpg"
                    // becomes ".../list2/x.jpg", which is then checked on the server.
                    var pic = myvm.OrderUpdate.file_pro[0].filepath.Replace("list", "list2");
                    if (pic != "")
                    {
                        if (FunctionHelp.CheckServerFile(pic)) hasUped = "1";
                    }
                }
            }
            var nopicsm = myvm.OrderUpdate.status_name;
            // The implant position line is left out when zzInfor is empty. The restoration line is
            // always included.
            FunctionHelp.ShowCrop("患者：" + txt_patient_name.Text,
                (zzInfor == "" ? "" : "种植牙位：" + FunctionHelp.getReg(zzInfor) + "\r\n") +
                "修复牙位：" + FunctionHelp.getReg(xfInfor), OId, hasUped, myvm.OrderUpdate.has_check);
        }

        /// <summary>
        /// Forwards the picture upload to the MainViewModel of myPageW. myPageW must be a Main
        /// window, because the as-cast yields null otherwise and reading DataContext on it throws.
        /// </summary>
        public void RunPic(string _OId, string _nopicsm)
        {
            if (myPageW != null)
            {
                if ((myPageW as Main).DataContext is MainViewModel vm)
                    vm.RunPic(_OId, _nopicsm);
            }
        }

        /// <summary>
        /// Widens the window to 1600 so the 780-wide right pane can hold the content of a fresh
        /// OrderDDetail for repId, then centres the window over myPageW. For example, with a main
        /// rectangle at left 100 and width 1920 and an ActualWidth of 1600, left = (1920 − 1600) /
        /// 2 + 100 = 260.
        /// </summary>
        public void showRight(string repId)
        {
            var Width = 1600.0;
            this.Width = Width;
            grid.Width = Width - 20;
            myBorder.Width = Width;
            
            myRepeat.Width = 780.0;
            var  mainRectangle = FunctionHelp.GetWindowRectangle(myPageW);

            var left = (mainRectangle.Width - ActualWidth) / 2 + mainRectangle.Left;
            var top = (mainRectangle.Height - ActualHeight) / 2 + mainRectangle.Top;
            this.Left = left;
            this.Top = top;
            // Any open OrderDetailPg window is closed before the new OrderDDetail is created.
            FunctionHelp.CloseOpen("OrderDetailPg");
            var pg = new OrderDDetail(repId, "1", this, myPageW, "1");
            myRepeat.Content = pg.Content;
        }

        /// <summary>
        /// Reverses showRight: width back to 800, the right pane collapsed to 0 and its content
        /// dropped, and the window centred again with the same formula.
        /// </summary>
        public void closeRepeat()
        {
            var Width = 800.0;
            this.Width = Width;
            grid.Width = Width - 20;
            myBorder.Width = Width;
            
            myRepeat.Width = 0;
            myRepeat.Content = null;
            var mainRectangle = FunctionHelp.GetWindowRectangle(myPageW);

            var left = (mainRectangle.Width - ActualWidth) / 2 + mainRectangle.Left;
            var top = (mainRectangle.Height - ActualHeight) / 2 + mainRectangle.Top;
            this.Left = left;
            this.Top = top;
        }
        /// <summary>
        /// Each key release reopens the drop-down and queries clinics with the trimmed text typed
        /// so far.
        /// </summary>
        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            var mytext = (sender as ComboBox).Text.Trim();
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(mytext);
        }

        /// <summary>
        /// The radio button's Tag holds the status code written into OrderSave. Nothing is written
        /// when the Tag, myvm or OrderSave is null.
        /// </summary>
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            if (((RadioButton)sender).Tag != null && myvm != null && myvm.OrderSave != null)
                myvm.OrderSave.status = ((RadioButton)sender).Tag.ToString();
        }

        /// <summary>
        /// switching is set to 1 before Close so that OnClosing reports it to MyChat.OnExit. Any
        /// open chat windows are closed first so that only the new Chat, owned by myPageW, remains.
        /// </summary>
        private void GoChat(object sender, RoutedEventArgs e)
        {
            switching = 1;
            FunctionHelp.CloseOpen("ChatPg");
            FunctionHelp.CloseOpen("ChatMiniPg");
            FunctionHelp.showInfo2(new Chat(OId, myvm.OrderUpdate.is_testr, myvm.OrderUpdate.is_return,myPageW), myPageW);
            FunctionHelp.CloseOpen("PopCropPg");
            Close();
        }

        /// <summary>
        /// Opens SelDocCol prefilled from OrderUpdate and returns false on cancel. On confirm it
        /// saves colour, doctor and phone through EditSingle(0, …, "DocCol"), mirrors them into the
        /// text boxes and OrderUpdate, refreshes the chat control and sets NeedUp.
        /// </summary>
        private bool selDocCol(DependencyObject sender)
        {
            var selDc = new SelDocCol(myvm.OrderUpdate.user.id, myvm.OrderUpdate.color, myvm.OrderUpdate.doctor_name, myvm.OrderUpdate.doctor_phone, myvm.OrderUpdate.pro_types);
            selDc.Owner = ControlsSearchHelper.GetParentObject<Window>(sender);
            var sure = selDc.ShowDialog();
            selDc.Close();
            if (!sure.GetValueOrDefault())
                return false;
            string[] outCol = { selDc.sel_color, selDc.doctor_name, selDc.doctor_phone };
            myvm.EditSingle(0, outCol, "DocCol");
            txtColor.Text = selDc.sel_color;
            txtDoctor.Text = selDc.doctor_name;
            txtPhone.Text = selDc.doctor_phone;
            myvm.OrderUpdate.color = selDc.sel_color;
            myvm.OrderUpdate.doctor_name = selDc.doctor_name;
            myvm.OrderUpdate.doctor_phone = selDc.doctor_phone;
            OnRefFC();
            myvm.NeedUp = 1;
            return true;
        }
        //--------更新订单参数开始-----
        private void InfoMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (myvm.UserType != "9") return;
            var obj = e.OriginalSource;
            var fe = FunctionHelp.GetParentFromVisualTree<TextBox>(obj);
            if (fe == null) return;
            if (ControlsSearchHelper.GetParentObject<Frame>(fe) != null) return;
            if (myvm.CheckFlict(1)) return;
            TextBox o = (TextBox)fe;
            string oName = o.Name;
            string editType = "0";
            string infoType = "0";
            string msg = "请输入";
            string defVal = o.Text;
            Result res0;
            string[] outStr;
            string xy = "";
            ArrayList myList = null;
            int saveMethod = 0;
            // Orders with status 5, 6, 7 or 9 allow only the status box to be edited.
            if (FunctionHelp.Contain(myvm.OrderUpdate.status, "5,6,7,9", ",") && oName != "txtStatus")
                return;
            switch (oName)
            {
                case "txtOperator":
                    editType = "1";
                    msg += "市场团队昵称：";
                    break;
                case "txtUserInfo":
                    editType = "1";
                    msg += "送件单位昵称：";
                    break;
                case "txt_patient_name":
                    editType = "2";
                    msg += "患者姓名：";
                    saveMethod = 0;
                    // NeedUp is set here, before the prompt, so it stays 1 even if the prompt is
                    // then cancelled.
                    myvm.NeedUp = 1;
                    break;
                case "txtRetType":
                    editType = "4";
                    infoType = "2";
                    myvm.NeedUp = 1;
                    break;
                case "txtStatus":
                    editType = "4";
                    infoType = "1";
                    break;
                case "txtDoctor":
                case "txtColor":
                    selDocCol((DependencyObject)sender);
                    myvm.NeedUp = 1;
                    return;
                case "txtDesignor":
                case "txtCompany":
                    // With audit "0" and a null sender, GoAudit skips the audit notes, the
                    // missing-scan confirm and the NeedUp reset.
                    audit = "0";
                    GoAudit(null, null);
                    myvm.NeedUp = 1;
                    return;
            }
            if (editType == "0") return;
            switch (editType)
            {
                case "1":
                    res0 = FunctionHelp.ShowPrompt(msg, defVal, this);
                    // A result code of 0 means the prompt was cancelled.
                    if (res0.code == 0) return;
                    o.Text = res0.data.ToString();
                    // Without a Tag uid the new nickname only changes the text box; with one,
                    // setNick stores it for that user.
                    if (o.Tag is null) return;
                    var uid = o.Tag.ToString();
                    myvm.setNick(uid, o.Text);
                    break;
                case "2":
                    res0 = FunctionHelp.ShowPrompt(msg, defVal, this);
                    if (res0.code == 0) return;
                    o.Text = res0.data.ToString();
                    outStr = new[] { o.Text };
                    myvm.EditSingle(saveMethod, outStr, "0");
                    myvm.NeedUp = 1;
                    break;
                case "4":
                    string wz, rz, hint;
                    if (infoType == "1")
                    {
                        hint = "状态";
                        saveMethod = 8;
                        wz = myvm.OrderUpdate.status;
                        rz = myvm.OrderUpdate.status_name;
                        res0 = FunctionHelp.ShowRadio(infoType, hint, wz, rz, xy, this);
                    }
                    else
                    {
                        hint = "订单类型";
                        saveMethod = 3;
                        wz = myvm.OrderUpdate.type;
                        rz = myvm.OrderUpdate.type == "1" ? "全流程" : "仅设计";
                        // The two-field ShowRadio2 form, with the trial choice "0,1", is used only
                        // when is_test is "0" or "1"; any other value gets the single radio.
                        if (myvm.OrderUpdate.is_test != "0" && myvm.OrderUpdate.is_test != "1")
                        {
                            res0 = FunctionHelp.ShowRadio(infoType, hint, wz, rz, xy, this);
                        }
                        else
                        {
                            res0 = FunctionHelp.ShowRadio2(new[] { "sys_order_type", "" },
                                new[] { hint, "是否试戴" }, new[] { myvm.OrderUpdate.type, myvm.OrderUpdate.is_test },
                            new[] { rz, myvm.OrderUpdate.is_test == "0" ? "否" : "是" },new []{"","0,1|否,是"}, this);
                        }

                    }

                    if (res0.code == 0) return;
                    // [0] is the chosen code and [1] its display text; when ShowRadio2 is used,
                    // [2] is the trial choice.
                    myList = (ArrayList)res0.data;
                    outStr = new[] { myList[0].ToString() };
                    if (infoType == "2")
                    {
                        // Replaces the segment after "—", with ")" removed, by the new type name.
                        // For example, text "X—B)" gives segment "B", so new name "C" yields
                        // "X—C)". Replace changes every occurrence of that segment in the text.
                        o.Text = o.Text.Replace(FunctionHelp.f_split(o.Text, "—")[1]
                            .ToString().Replace(")", ""), myList[1].ToString());
                        // The trial flag is saved with EditSingle(17) only when it differs from
                        // the current is_test. The test name is then added or removed just before
                        // the closing ")".
                        if (myList.Count>3 && myList[2].ToString() != myvm.OrderUpdate.is_test)
                        {
                            myvm.EditSingle(17, new[] { myList[2].ToString() }, "");
                            if (myList[2].ToString() == "0")
                            {
                                myvm.OrderUpdate.is_test = "0";
                                o.Text = o.Text.Replace(FunctionHelp.GetTestName("1", myvm.OrderUpdate.is_testr, "—") + ")", ")");
                            
                            }
                            else
                            {
                                myvm.OrderUpdate.is_test = "1";
                                o.Text = o.Text.Replace(")",FunctionHelp.GetTestName("1", myvm.OrderUpdate.is_testr, "—") + ")");
                            }
                            myvm.checkByStatus();
                        }
                    }else
                    {
                        o.Text = myList[1].ToString();
                        myvm.OrderUpdate.status = myList[0].ToString();
                        myvm.checkByStatus();
                    }

                    myvm.EditSingle(saveMethod, outStr, "");
                    // A status change leaves NeedUp as it was; an order type change sets it.
                    if (infoType != "1") myvm.NeedUp = 1;
                    break;
            }

            try
            {
                ((OrderAudit)MainWin).DgSearch("");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns false, collecting nothing, when there is no view model or drawJt is running. An
        /// empty myVal means all positions of the side, AB then CD. For example, AB [A1,A2] and CD
        /// [] first give "A1,A2,", and the trailing comma triggers the AB-only form "A1,A2".
        /// </summary>
        private bool CollectMat(string myVal, int add, int refList)
        {
            if (myvm == null || myvm.RecoverFlag == 2) return false;
            if (JtValue == "1")
            {
                if (myVal == "")
                {
                    myVal = string.Join(",", (string[])jtB1["AB"].ToArray(typeof(string))) + "," + string.Join(",", (string[])jtB1["CD"].ToArray(typeof(string)));
                    if (myVal.EndsWith(","))
                        myVal = string.Join(",", (string[])jtB1["AB"].ToArray(typeof(string)));
                }

                if (seted1 != null)
                    myvm.CollectMate(add, JtValue, seted1[0], myVal, seted1[1],
                        seted1[2], seted1[3]);
            }
            else
            {
                if (myVal == "")
                {
                    myVal = string.Join(",", (string[])jtB0["AB"].ToArray(typeof(string))) + "," + string.Join(",", (string[])jtB0["CD"].ToArray(typeof(string)));
                    if (myVal.EndsWith(","))
                        myVal = string.Join(",", (string[])jtB0["AB"].ToArray(typeof(string)));
                }

                if (seted0 != null)
                    myvm.CollectMate(add, JtValue, seted0[0], myVal, seted0[1],
                        seted0[2], seted0[3]);
            }


            // Lists are rebound only when refList is non-zero and no batch is in progress (batDeal
            // 0); the return value is true either way.
            if (refList == 0 || batDeal != 0) return true;
            ListBind();

            return true;
        }

        /// <summary>
        /// Setting ItemsSource to null first forces each ListBox to rebuild, even when the same
        /// array instance was edited in place and is assigned again.
        /// </summary>
        private void ListBind()
        {
            listJt.ItemsSource = null;
            listJt.ItemsSource = myvm.Jt1Mate;
            listMt.ItemsSource = null;
            listMt.ItemsSource = myvm.Jt0Mate;
        }

        //--------新加项目exist material delete--------
        private void refProject0(SelMaterial mywin, Material mydemand)
        {
            // Shows the given SelMaterial dialog and applies the result to the Jt0Mate side.
            // Cancelling changes nothing. A null mydemand adds a new entry; otherwise the entry is
            // removed (empty positions) or updated. The server record is kept in step through
            // setProject.
            var sel = mywin.ShowDialog();
            mywin.Close();
            if (!sel.GetValueOrDefault()) return;
            var num = FunctionHelp.ComputeNum(mywin.toothes);
            var chi_type = mywin.chi_type;
            if (chi_type == "1")
            {
                // chi_type "1" becomes "2" only when a "-" appears after the first character of
                // the goods name. For example, "AB-1" has index 2 and gives "2"; "-AB" has index 0
                // and stays "1".
                chi_type = mywin.goods_name.IndexOf("-") > 0 ? "2" : "1";
            }

            if (mydemand == null)
            {
                if (mywin.toothes == "") return;
                // setProject with proid "0" returns the id of the created project, which the new
                // Material keeps as proid.
                var new_proid = myvm.setProject("0", "0", mywin.goods_id, num.ToString(), mywin.toothes,
                    chi_type, "", "");
                var goodsnum = FunctionHelp.ComputeNum(mywin.toothes);
                myvm.Jt0Mate=ArrayTools.Append<Material>(myvm.Jt0Mate
                    ,
                    new Material
                    {
                        id = mywin.goods_id,
                        proid = new_proid,
                        chi_type = chi_type,
                        Pos = mywin.toothes,
                        GoodsName = mywin.goods_name,
                        GoodsNum = goodsnum,
                        JtPlat = "",
                        JtModel = "",
                        exclude = "",
                        is_compensate = "0"
                    });
            }
            else
            {
                if (mywin.toothes == "")
                {
                    myvm.Jt0Mate=ArrayTools.Remove<Material>(myvm.Jt0Mate, mydemand);
                }
                else
                {
                    // The entry is matched by name and positions, not by reference, so when
                    // several entries match, only the first one is updated.
                    var proj = ArrayTools.FindFirst<Material>(myvm.Jt0Mate,
                        item => item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos);
                    if (proj != null)
                    {
                        proj.Pos = mywin.toothes;
                        proj.GoodsName = mywin.goods_name;
                        // Local GoodsNum subtracts the entry's exclude positions, while num sent
                        // to setProject counts only mywin.toothes.
                        proj.GoodsNum = FunctionHelp.ComputeNum(proj.Pos, proj.exclude);
                        proj.id = mywin.goods_id;
                        proj.chi_type = chi_type;
                    }
                }
                // Runs for removal as well, sending the existing proid with an empty position
                // string.
                myvm.setProject("0", mydemand.proid, mywin.goods_id, num.ToString(),
                    mywin.toothes, chi_type, "", "");
            }
            ListBind();
        }
        /// <summary>
        /// The menu item's Tag picks the action: "4" edit, "9" local remove (no setProject call),
        /// "7" copy, "3" add through SelProject. mydemand is the DataContext of the ListBoxItem
        /// holding the menu's button. It is null outside a list item, so "4" then adds a new entry.
        /// </summary>
        private void editProject0(object sender, RoutedEventArgs e)
        {
            if (myvm.UserType != "9") return;
            var mywhat = ((MenuItem)sender).Tag.ToString();
            var mybtn = (Button)FunctionHelp.GetParentFromMenu(sender);
            if (mybtn == null) return;
            var mydemand = (Material)((ListBoxItem)ControlsSearchHelper.GetParentObject<ListBoxItem>(mybtn))?.DataContext;
            switch (mywhat)
            {
                case "4":
                    var selpg = new SelMaterial(myvm.OrderSave, mydemand, 0, 0) { Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender) };
                    refProject0(selpg, mydemand);
                    break;
                case "9":
                    myvm.Jt0Mate = ArrayTools.Remove<Material>(myvm.Jt0Mate, mydemand);
                    ListBind();
                    break;
                case "7":
                    JtValue = "0";
                    copyProj(mydemand);
                    ListBind();
                    break;
                case "3":
                    addProj();
                    ListBind();
                    break;
            }
        }

        /// <summary>
        /// Same flow as refProject0 for the Jt1Mate side with SelSys. chi_type is always "0", and
        /// the chosen platform and model are stored in the entry and sent to setProject.
        /// </summary>
        private void refProject1(SelSys mywin, Material mydemand)
        {
            var sel = mywin.ShowDialog();
            mywin.Close();
            if (!sel.GetValueOrDefault()) return;
            var num = FunctionHelp.ComputeNum(mywin.toothes);
            if (mydemand == null)
            {
                if (mywin.toothes == "") return;
                var new_proid = myvm.setProject("1", "0", mywin.goods_id, num.ToString(), mywin.toothes,
                    "0", mywin.goods_plat, mywin.goods_model);
                var goodsnum = FunctionHelp.ComputeNum(mywin.toothes);
                myvm.Jt1Mate=ArrayTools.Append(myvm.Jt1Mate
                    , new Material
                    {
                        id = mywin.goods_id,
                        chi_type = "0",
                        proid = new_proid,
                        Pos = mywin.toothes,
                        GoodsName = mywin.goods_name,
                        GoodsNum = goodsnum,
                        JtPlat = mywin.goods_plat,
                        JtModel = mywin.goods_model,
                        exclude = "",
                        is_compensate = "0"
                    });
            }
            else
            {
                if (mywin.toothes == "")
                {
                    myvm.Jt1Mate=ArrayTools.Remove<Material>(myvm.Jt1Mate, mydemand);
                }
                else
                {
                    var proj = ArrayTools.FindFirst<Material>(myvm.Jt1Mate,
                        item => item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos);

                    proj.Pos = mywin.toothes;
                    proj.GoodsName = mywin.goods_name;
                    proj.GoodsNum = FunctionHelp.ComputeNum(proj.Pos, proj.exclude);
                    proj.JtPlat = mywin.goods_plat;
                    proj.JtModel = mywin.goods_model;
                    proj.id = mywin.goods_id;
                }
                myvm.setProject("1", mydemand.proid, mywin.goods_id, num.ToString(), mywin.toothes, "0",
                    mywin.goods_plat, mywin.goods_model);
            }
            ListBind();
        }
        /// <summary>
        /// Handles the Jt1Mate side menu with the same "4", "9" and "7" Tags; "3" has no case here.
        /// </summary>
        private void editProject1(object sender, RoutedEventArgs e)
        {
            if (myvm.UserType != "9") return;
            var mywhat = ((MenuItem)sender).Tag.ToString();
            var mybtn = (Button)FunctionHelp.GetParentFromMenu(sender);
            if (mybtn == null) return;
            var mydemand = (Material)((ListBoxItem)ControlsSearchHelper.GetParentObject<ListBoxItem>(mybtn))?.DataContext;
            switch (mywhat)
            {
                case "4":
                    var selpg = new SelSys(myvm.OrderSave, mydemand, 1);
                    selpg.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
                    refProject1(selpg, mydemand);
                    break;
                case "9":
                    myvm.Jt1Mate = ArrayTools.Remove<Material>(myvm.Jt1Mate, mydemand);
                    ListBind();
                    break;
                case "7":
                    JtValue = "1";
                    copyProj(mydemand);
                    ListBind();
                    break;
            }
        }


        //--------新加项目exist material delete  end-----------
        private void GoAudit(object sender, RoutedEventArgs e)
        {
            if (myvm.CheckFlict(1)) return;
            if (OldMsg != null && OldMsg != txtAuditMsg.Text)
            {
                saveMsg(null, null);
            }
            if (FunctionHelp.ActivateOpen("PopAuditPg"))
            {
                FunctionHelp.Log("doubleErr", "打不开设计师指定界面");
                return;
            }

            // The checks run only for a real click with audit "1": unread audit notes are shown,
            // and a missing scan needs confirmation. Answering false to that confirm aborts; a
            // null answer continues.
            if (audit == "1" && sender!=null)
            {
                if (readed == 0) FunctionHelp.ShowAlert("审核注意事项：" + txtAuditDesc.Text,30);
                if (myvm.FileKs.Length == 0)
                {
                    var isTrue = FunctionHelp.showConfirm("注意！系统发现无口扫数据，是否通过？", this);
                    if (isTrue == false) return;
                }

                myvm.NeedUp = 0;
            }

            string sugg = "1";
            var jjjt1 = "";
            if (myvm.Jt1Mate != null)
            {
                jjjt1 = FunctionHelp.SerializeObject(myvm.Jt1Mate);
            }
            if (jjjt1.IndexOf("成品基台")>=0)
            {
                sugg = "0";
            }
            else
            {
                string jttype;
                if (myvm.OrderUpdate.pro_types == null) jttype = ""; else jttype = myvm.OrderUpdate.pro_types;
                if(jttype.IndexOf("活动")>=0 || jttype.IndexOf("正畸") >= 0)
                    sugg = "0";
            }
            try
            {
                FunctionHelp.showInfo2(
                    new PopAudit(OId, this, "2", myvm.OrderUpdate.fid, myvm.OrderUpdate.sid,
                        myvm.OrderUpdate.status, myvm.OrderUpdate.uid,audit, myvm.OrderUpdate.type,sugg, myvm.FileKs.Length, hasUped), myPageW);
            }
            catch (Exception exception)
            {
                var msg = exception.Message;
                FunctionHelp.Log("doubleErr", msg);
            }
            // Reset even when PopAudit failed to open, so the next click performs the full checks
            // again.
            audit = "1";

        }
        private void GoReturn(object sender, RoutedEventArgs e)
        {
            // If a PopReturn window is already open, it is activated instead of opening another.
            if (FunctionHelp.ActivateOpen("PopReturnPg")) return;
            FunctionHelp.showInfo2(new PopReturn(OId, myvm.OrderUpdate), myPageW);
        }

        private void PopDistribute_Click(object sender, RoutedEventArgs e)
        {
            PopDistribute.IsOpen = true;
        }
        private void PopDemand_Click(object sender, RoutedEventArgs e)
        {
            PopDemand.IsOpen = true;
        }
        private void PopParam_Click(object sender, RoutedEventArgs e)
        {
            PopParam.IsOpen = true;
        }
        private void PopParam2_Click(object sender, RoutedEventArgs e)
        {
            PopParam2.IsOpen = true;
        }
        /// <summary>
        /// Toggles EditMsg. Query mode ("0") shows the button fully opaque, and edit mode ("1")
        /// shows it at 0.3 opacity.
        /// </summary>
        private void OnEditMsg(object sender, RoutedEventArgs e)
        {
            if (myvm.EditMsg == "1")
            {
                myvm.EditMsg = "0";
                (sender as Button).Opacity = 1;
                (sender as Button).ToolTip = "当前处于查询状态";
            }
            else
            {
                myvm.EditMsg = "1";
                (sender as Button).Opacity = 0.3;
                (sender as Button).ToolTip = "当前处于修改状态";
            }
        }
        /// <summary>
        /// Saves txtAuditMsg through EditSingle(9) when it differs from OldMsg. Result 1 updates
        /// the read-only copy and the baseline; 0 reports failure; any other result is silent.
        /// NeedUp is set before the save whatever the result.
        /// </summary>
        private void saveMsg(object sender, RoutedEventArgs e)
        {
            if (OldMsg == txtAuditMsg.Text) return;
            if (myvm.OrderUpdate == null) return;
            myvm.NeedUp = 1;
            var uArr = new[] { txtAuditMsg.Text };
            var dres = myvm.EditSingle(9, uArr, "");

            if (dres == 1)
            {
                FunctionHelp.ShowMsgBox("保存成功！", 2);
                txt_audit_msg.Text = txtAuditMsg.Text;
                OldMsg = txtAuditMsg.Text;
            }

            if (dres == 0)
            {
                FunctionHelp.ShowMsgBox("保存失败！请核实备注真实改动！", 2);
            }
        }

        /// <summary>
        /// Rebuilds both dictionaries from scratch. Each comma-separated position goes to "AB" when
        /// its first character is A or B, and to "CD" otherwise. Duplicates are kept once, in order
        /// of first appearance. For example, "A1,C2,A1" gives AB [A1] and CD [C2].
        /// </summary>
        public void RefJtB(Material[] jt0Mate, Material[] jt1Mate)
        {
            jtB1 = new Dictionary<string, ArrayList>()
            {
                { "AB", new ArrayList() },
                { "CD", new ArrayList() }
            };
            jtB0 = new Dictionary<string, ArrayList>()
            {
                { "AB", new ArrayList() },
                { "CD", new ArrayList() }
            };
            if (jt1Mate != null)
            {
                foreach (var mymate in jt1Mate)
                {
                    foreach (string pos in FunctionHelp.f_split(mymate.Pos, ","))
                    {
                        var xy = "AB".IndexOf(pos.Substring(0, 1)) == -1 ? "CD" : "AB";
                        if (!jtB1[xy].Contains(pos)) jtB1[xy].Add(pos);
                    }
                }
            }

            if (jt0Mate != null)
            {
                foreach (var mymate in jt0Mate)
                {
                    foreach (string pos in FunctionHelp.f_split(mymate.Pos, ","))
                    {
                        var xy = "AB".IndexOf(pos.Substring(0, 1)) == -1 ? "CD" : "AB";
                        if (!jtB0[xy].Contains(pos)) jtB0[xy].Add(pos);
                    }
                }
            }
        }

        /// <summary>
        /// The side comes from the button name. For example, "btnEdit1" gives JtValue "1" and
        /// SelProject mode 3; any other suffix gives mode 4. Both arrays are replaced by the
        /// dialog's results and the position groups are rebuilt. If the dialog reports changes in
        /// UpInfor, they are saved with editOrderPlate and the boxes are redrawn only on success;
        /// otherwise CheckFlict(9) runs. Exceptions are logged.
        /// </summary>
        private void OnEdit(object sender, RoutedEventArgs e)
        {
            try
            {
                JtValue = (sender as Button).Name.Replace("btnEdit", "");
                var editMsg = "";
                List<Material[]> myMates=null;
                // OrderSave is synced first so the dialog receives the current arrays.
                myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
                myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
                var addPog = new SelProject(myvm.OrderSave.jt0Mate, myvm.OrderSave.jt1Mate, JtValue=="1" ? 3 : 4, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid,myvm.OrderSave.clinic_id);
                addPog.Owner = myPageW;
                addPog.ShowDialog();
                myMates = new List<Material[]> { addPog.Jt0Mate, addPog.Jt1Mate };
                editMsg = addPog.UpInfor;
                addPog.Close();

                myvm.Jt0Mate = myMates[0];
                myvm.Jt1Mate = myMates[1];
                RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
                if (jtB0 != null) myvm.JtB0Dis = new List<string>() { FunctionHelp.ArrToStr(jtB0["AB"], ","), FunctionHelp.ArrToStr(jtB0["CD"], ",") };
                if (jtB1 != null) myvm.JtB1Dis = new List<string>() { FunctionHelp.ArrToStr(jtB1["AB"], ","), FunctionHelp.ArrToStr(jtB1["CD"], ",") };
                myvm.OrderSave.jt0Mate = myMates[0];
                myvm.OrderSave.jt1Mate = myMates[1];
                ListBind();
                if (editMsg != "")
                {
                    myvm.NeedUp = 1;
                    if (!myvm.editOrderPlate(editMsg)) return;
                    drawJt("0", "AB");
                    drawJt("0", "CD");
                    drawJt("1", "AB");
                    drawJt("1", "CD");
                }
                else
                {
                    myvm.CheckFlict(9);
                }
            }
            catch (Exception exception)
            {
                FunctionHelp.Log("OrderTDetail", exception.Message);
            }
        }
        /// <summary>
        /// Reloads the order: it clears the view model's position groups and its temporary material
        /// lists, clears patient_name, and calls GetDetail. The drawJt calls before and after
        /// GetDetail redraw the boxes from JtB0Dis and JtB1Dis as they stand at each point.
        /// </summary>
        public void refProj()
        {
            myvm.jtB1 = new Dictionary<string, ArrayList>()
            {
                { "AB", new ArrayList() },
                { "CD", new ArrayList() }
            };
            myvm.jtB0 = new Dictionary<string, ArrayList>()
            {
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


        


        /// <summary>
        /// Pictures are uploaded on exit only for status "2" with an existing folder
        /// OrderImg\&lt;OId&gt;, a path relative to the working directory.
        /// </summary>
        private void OnExit(object sender, RoutedEventArgs e)
        {
            var imgPath = "OrderImg\\" + myvm.OId;
            if (myvm.OrderUpdate.status == "2" && Directory.Exists(imgPath))
                RunPic(myvm.OId, myvm.OrderUpdate.nopic_mark);
            CloseDeal();
        }

        /// <summary>
        /// Closes the crop popup together with this window.
        /// </summary>
        public void CloseDeal()
        {
            FunctionHelp.CloseOpen("PopCropPg");
            Close();
        }

        /// <summary>
        /// RetMsg is split on ";". With at least two parts, part 0 becomes PlatType, part 1 goes to
        /// SaveKs, and FileKs takes the dialog's files. For example, "P;Q" gives PlatType "P" and
        /// SaveKs("Q").
        /// </summary>
        private void FetchData(object sender, RoutedEventArgs e)
        {
            if (myvm is null) return;
            FunctionHelp.CloseOpen("FetchDataPg");
            var fetchWin = new FetchData(myvm.OrderUpdate.patient_name, myvm.FileKs);
            if (sender is Window)
                fetchWin.Owner = (Window)sender;
            else
                fetchWin.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
            fetchWin.ShowDialog();
            if (!string.IsNullOrEmpty(fetchWin.RetMsg))
            {
                var retArr = FunctionHelp.f_split(fetchWin.RetMsg, ";");
                if (retArr.Count > 1)
                {
                    myvm.PlatType = retArr[0].ToString();
                    myvm.SaveKs(retArr[1].ToString());
                    myvm.FileKs = fetchWin.Files;
                }
            }
            fetchWin.Close();
        }

        /// <summary>
        /// Uses FetchDataBak instead and only takes a non-null RetMsg as PlatType.
        /// </summary>
        public void FetchDataOld(object sender, RoutedEventArgs e)
        {
            if (myvm is null) return;
            FunctionHelp.CloseOpen("FetchDataPg");
            var fetchWin = new FetchDataBak(myvm.OrderUpdate.patient_name);
            if (sender is Window)
                fetchWin.Owner = (Window)sender;
            else
                fetchWin.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
            fetchWin.ShowDialog();
            if (fetchWin.RetMsg != null)
                myvm.PlatType = fetchWin.RetMsg;
            fetchWin.Close();
        }

        /// <summary>
        /// When the element holds more than one button, the last one is shrunk to width 0 on mouse
        /// leave; showDel restores it to 22.
        /// </summary>
        private void hideDel(object sender, MouseEventArgs e)
        {
            var delBtns = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender);
            if (delBtns.Count > 1)
                delBtns[^1].Width = 0;
        }

        private void showDel(object sender, MouseEventArgs e)
        {
            var delBtns = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender);
            if (delBtns.Count > 1)
                delBtns[^1].Width = 22;
        }

        /// <summary>
        /// When hosted in a Chat window, that chat's Main window becomes the owner and the chat is
        /// closed. Any failure opening OrderReturn is ignored, and this window closes in both
        /// cases.
        /// </summary>
        private void addReturn(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = myPageW;
                if (myPageW is Chat md)
                {
                    win = (Main)md.MainWin;
                    myPageW.Close();
                }

                FunctionHelp.showInfo2(new OrderReturn(myvm.OrderUpdate.is_return, win), win);
            }
            catch (Exception)
            {
            }

            CloseDeal();
        }

        /// <summary>
        /// After confirmation, saves this order as the return order of the one shown on the right,
        /// collapses that pane, refreshes the audit list when possible, and opens the detail of
        /// myvm.RetTo.
        /// </summary>
        private void toReturn(object sender, RoutedEventArgs e)
        {
            var isTrue = FunctionHelp.showConfirm("确定要将此加工单转变成右侧加工单的返工单吗?", this);
            if (isTrue == null || isTrue == false) return;
            myvm.RetToSave();
            closeRepeat();
            try
            {
                var md = (OrderAudit)MainWin;
                if (md != null) md.DgSearch("");
            }
            catch (Exception)
            {
                //ignored
            }

            FunctionHelp.CloseOpen("OrderTDetailPg");
            FunctionHelp.showInfo(new OrderTDetail(myvm.RetTo, DetailType, "0", myPageW), this, myPageW);
        }
        private void PopComm_Click(object sender, RoutedEventArgs e)
        {
            PopComm.IsOpen = true;
        }

        /// <summary>
        /// Appends the phrase in the button's Tag after a space, then closes the phrase popup.
        /// </summary>
        private void SetMsg(object sender, RoutedEventArgs e)
        {
            txtAuditMsg.Text = txtAuditMsg.Text + " " + ((Button)sender).Tag;
            PopComm.IsOpen = false;
        }
        private void GoPunish(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("PunishPg");
            FunctionHelp.showInfo2(new Punish(this.myvm.OId, this.myvm.OrderSave.illegal_design, "0"), this.myPageW);
        }
        /// <summary>
        /// Opening the clinic demand counts as reading it, so GoAudit no longer shows the notes
        /// alert.
        /// </summary>
        private void OnClinicDemand(object sender, RoutedEventArgs e)
        {
            readed = 1;
            PopClinicDemand.IsOpen = true;
        }

        private void OpenContext(object sender, RoutedEventArgs e)
        {
            var addbtn = (Button)sender;
            if (addbtn is null) return;
            // The menu is opened on left click and placed at the button.
            addbtn.ContextMenu.PlacementTarget = addbtn;
            addbtn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Adds projects through addProj and syncs OrderSave with the new arrays. It logs a summary
        /// of the first new item of each side as "name/pos", joined without a separator; for
        /// example, "X/A1" and "Y/C2" give "X/A1Y/C2". The lists are always rebound, but the boxes
        /// are redrawn only when there was nothing to save or editOrderPlate succeeded.
        /// </summary>
        private void addProject(object sender, RoutedEventArgs e)
        {
            var myMates = addProj();
            var editMsg = new StringBuilder();
            Material[] myprojs = null;
            if (myMates[0] != null)
            {
                myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
                myprojs = myMates[0];
                if (myprojs.Length > 0)
                {
                    editMsg.Append(myprojs[0].GoodsName + "/" + myprojs[0].Pos);
                }
            }

            if (myMates[1] != null)
            {
                myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
                myprojs = myMates[1];
                if (myprojs.Length > 0)
                {
                    editMsg.Append(myprojs[0].GoodsName + "/" + myprojs[0].Pos);
                }
            }
            var status = 0;
            if (editMsg.ToString() != "" && !myvm.editOrderPlate("添加新项：" + editMsg))
                status = 1;
            ListBind();
            if (status==1) return;
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");
        }

        private void onMsg(object sender, RoutedEventArgs e)
        {
            FunctionHelp.ShowMsgBox("保存成功！", 1);
        }

        private void GoRaw(object sender, RoutedEventArgs e)
        {
            if (FunctionHelp.ActivateOpen("PopRawPg"))
            {
                return;
            }
            FunctionHelp.showInfo2(new PopRaw(OId,myvm.OrderUpdate.hj_id), this);
        }

        /// <summary>
        /// Saves an unsaved audit message and closes PopRaw before closing. Pictures are uploaded
        /// when NeedUp is 1, fid is "12" and the status is in the list. The chat control is then
        /// told whether the close came from GoChat.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FunctionHelp.CloseOpen("PopRawPg");
            if (OldMsg != null && OldMsg != txtAuditMsg.Text)
            {
                saveMsg(null, null);
            }

            if (myvm.NeedUp == 1 && myvm.OrderSave.fid == "12" &&
                FunctionHelp.Contain(myvm.OrderUpdate.status, "2,3,31,11,4,5", ","))
            {
                RunPic(myvm.OId, myvm.OrderUpdate.nopic_mark);
            }
            MyChat.OnExit(switching);
        }

        public void OnRefFC()
        {
            MyChat.OnRefFC();
        }

        /// <summary>
        /// Flips Switched between 0 and 1.
        /// </summary>
        private void OnSwitch(object sender, RoutedEventArgs e)
        {
            myvm.Switched = myvm.Switched == 0 ? 1 : 0;
        }

        private void GoRevoke(object sender, RoutedEventArgs e)
        {
            // preventSec(sender, false) runs before the confirm. The matching true call runs only
            // when the revoke is declined or fails, since success closes the window.
            FunctionHelp.preventSec(sender, false);
            if (FunctionHelp.showConfirm("确定需召回此订单吗？", this).GetValueOrDefault() && myvm.Revoke())
            {
                FunctionHelp.CloseOpen("PopCropPg");
                Close();
                return;
            }
            FunctionHelp.preventSec(sender, true);
        }

        private void ReUpfile(object sender, RoutedEventArgs e)
        {
            // NeedUp is cleared so that OnClosing does not upload the same pictures again.
            myvm.NeedUp = 0;
            RunPic(myvm.OId, myvm.OrderUpdate.nopic_mark);
            FunctionHelp.ShowMsgBox("重传成功！", 2);
        }

        private void PopAddr_Click(object sender, RoutedEventArgs e)
        {
            PopAddr.IsOpen = true;
        }

        private void PopAddl_Click(object sender, RoutedEventArgs e)
        {
            PopAddl.IsOpen = true;
        }

        private void showRaw(object sender, RoutedEventArgs e)
        {
            // A Tag of "0" means there is no related order to show on the right.
            var repId = (sender as Button).Tag.ToString();
            if (repId != "0")
                showRight(repId);
        }

        private void Up_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DownUp = 0;
            var img = (Image)sender;
            // DownUp marks the drag as coming from the Up group before the drag starts, so
            // Down_Drop ignores it.
            DragDrop.DoDragDrop(img, img.Source, DragDropEffects.Copy);
        }

        private void Up_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DownUp = 0;
                var img = (Image)sender;
                DragDrop.DoDragDrop(img, img.Source, DragDropEffects.Copy);
            }
        }

        private void Up_Drop(object sender, DragEventArgs e)
        {
            if (DownUp == 1) return;
            // The dragged data is read in the BitmapFrameDecode format, and its ToString value is
            // passed to MovePic with "bs".
            myvm.MovePic("bs", e.Data.GetData("System.Windows.Media.Imaging.BitmapFrameDecode").ToString());
        }

        private void Down_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DownUp = 1;
            var img = (Image)sender;
            DragDrop.DoDragDrop(img, img.Source, DragDropEffects.Copy);
        }

        private void Down_Drop(object sender, DragEventArgs e)
        {
            if (DownUp == 0) return;
            // Accepts only drags begun on a Down image and moves the picture with "qt".
            myvm.MovePic("qt", e.Data.GetData("System.Windows.Media.Imaging.BitmapFrameDecode").ToString());
        }

        private void addTest(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = myPageW;
                if (myPageW is Chat md)
                {
                    win = (Main)md.MainWin;
                    myPageW.Close();
                }

                // Same owner handling as addReturn, but opens OrderBack for this order.
                FunctionHelp.showInfo2(new OrderBack(OId, win), win);
            }
            catch (Exception)
            {
            }

            CloseDeal();
        }

        /// <summary>
        /// The TextBlock's Tag holds the id passed to SplitOrder; without it, the user is asked to
        /// reopen the order. e.Handled stops the click from bubbling, and refProj then ListBind
        /// reload the materials.
        /// </summary>
        private void SetFactory(object sender, MouseButtonEventArgs e)
        {
            var isTrue = FunctionHelp.showConfirm("确定将此项目分离吗?", this);
            if (isTrue == false) return;
            var txt = (TextBlock)sender;
            if (txt.Tag == null)
                FunctionHelp.ShowMsgBox("请重新打开此订单分离！", 2);
            else
                myvm.SplitOrder(txt.Tag.ToString());
            e.Handled = true;
            refProj();
            ListBind();
        }
    }
}
