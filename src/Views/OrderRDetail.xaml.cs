/*
 * Shows one order's detail in a window and lets the user edit it. The constructor stores the ids,
 * then RefPage builds an OrderRDetailViewModel as DataContext and starts RecoverSet, which waits
 * up to about 5 seconds for the view model to load before filling the tooth-position boxes,
 * contact text and the crop popup. Two material lists are kept on the view model: Jt1Mate (JtValue
 * "1") and Jt0Mate (JtValue "0"). After a selector dialog (SelSys, SelMaterial, SelProject)
 * changes either list, RefJtB rebuilds the AB/CD position buckets, JtB0Dis/JtB1Dis are refreshed,
 * ListBind rebinds the list boxes and drawJt copies the display strings into the text boxes.
 * Double-clicking a text box edits that field through prompts, and EditSingle writes the change
 * back; NeedUp marks the order as changed. On closing, an unsaved remark is saved and, for some
 * fid/status values, RunPic is triggered.
 */
using ImTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using LiveCharts;
using Microsoft.Web.WebView2.Core;

namespace PelroLor.Views
{
    public partial class OrderRDetail : Window
    {
        /// <summary>
        /// Order id, passed to the view model and to most dialogs opened from here.
        /// </summary>
        public string OId;
        /// <summary>
        /// Filled from the constructor's _chat argument and passed as the view model's third
        /// constructor argument.
        /// </summary>
        public string OrderId;
        /// <summary>
        /// Caller object: converted to a window in RefPage, and cast to OrderAudit to refresh its
        /// grid after edits or conversion.
        /// </summary>
        public object MainWin;
        public string DetailType = "1";
        public string PassFlag;
        /// <summary>
        /// "1" for a normal audit; the designer/company double-click sets "0" before calling
        /// GoAudit, which resets it to "1" when done.
        /// </summary>
        private string audit = "1";
        /// <summary>
        /// Remark text as last loaded or saved; GoAudit and OnClosing compare it with txtAuditMsg
        /// to decide whether saveMsg must run first.
        /// </summary>
        public string OldMsg;
        /// <summary>
        /// When nonzero, CollectMat skips its ListBind call.
        /// </summary>
        private int batDeal = 0;
        /// <summary>
        /// Set to 0 when the user info carries an audit_desc, so GoAudit shows that notice;
        /// OnClinicDemand sets it back to 1.
        /// </summary>
        private int readed = 1;
        /// <summary>
        /// When non-null, elements 0 to 3 are forwarded to CollectMate for the matching JtValue
        /// group.
        /// </summary>
        private string[] seted1;
        private string[] seted0;
        /// <summary>
        /// "1" once the fid "12" check in RecoverSet finds the server file; passed to ShowCrop and
        /// PopAudit.
        /// </summary>
        private string hasUped = "0";
        /// <summary>
        /// Records which image started a drag: 0 for the Up image, 1 for the Down image; each drop
        /// handler acts only on drags from its own image.
        /// </summary>
        private int DownUp = 1;
        /// <summary>
        /// Set to 1 by GoChat before closing; OnClosing passes it to MyChat.OnExit.
        /// </summary>
        private int switching { get; set; }
        private string beginBtn;
        private string endBtn;

        private Result myres;
        private Canvas mycanvas;
        /// <summary>
        /// Window resolved from MainWin; used as owner of dialogs and as host for windows opened
        /// with showInfo2.
        /// </summary>
        public Window myPageW;
        /// <summary>
        /// View model for this window; Page_UnLoaded sets it to null, so handlers that can run
        /// after unload test it first.
        /// </summary>
        private OrderRDetailViewModel myvm;

        public string JtValue { get; set; }
        public string LgValue { get; set; }
        public int num = 0;
        private Tooth[] myTooth;
        private Hashtable myLines;
        private Hashtable myLgs;
        private Hashtable myLge;
        /// <summary>
        /// Position buckets keyed "AB" and "CD", filled by RefJtB or copied from the view model in
        /// RecoverSet.
        /// </summary>
        private Dictionary<string, ArrayList> jtB1;
        private Dictionary<string, ArrayList> jtB0;
        private int selTooth = 0;
        private int manualSet = 0;

        /// <summary>
        /// Builds the window for one order. RefPage runs at the end and returns before the data has
        /// loaded.
        /// </summary>
        public OrderRDetail(string _OId, string _DetailType, string _chat, object _MainWin)
        {
            // Handlers are attached before InitializeComponent, so they are in place before any
            // XAML-wired events fire.
            MouseDoubleClick += InfoMouseDoubleClick;
            Unloaded += Page_UnLoaded;

            InitializeComponent();
            switching = 0;
            MainWin = _MainWin;
            OId = _OId;
            DetailType = _DetailType;
            OrderId = _chat;

            // Pressing the left mouse button on the grid drags the whole window.
            grid.MouseLeftButtonDown += (o, e) => { DragMove(); };

            // 加载页面数据;
            RefPage();
        }

        /// <summary>
        /// 复制项目
        /// </summary>
        /// <param name="mydemand"></param>
        private void copyProj(Material mydemand)
        {
            // Copies or replaces a material through a selector dialog. JtValue chooses SelSys
            // (group "1") or SelMaterial (group "0"), and propInf holds id, name, plat and model.
            // If the dialog is not confirmed, nothing changes. chi_copy "1" appends a new entry,
            // while any other value overwrites the fields of mydemand in place.
            string chiType = "0";
            bool? myres = null;
            string[] propInf = null;
            string mypos, mygoodsName;
            string chiCopy = "0";
            // The group "1" dialog supplies plat and model; chiType stays "0" on this path.
            if (JtValue == "1")
            {
                SelSys myQry = new SelSys(myvm.OrderSave, mydemand, 0);
                myQry.Owner = myPageW;
                myres = myQry.ShowDialog();
                propInf = new string[] { myQry.goods_id, myQry.goods_name, myQry.goods_plat, myQry.goods_model, "" };
                mypos = myQry.toothes;
                mygoodsName = myQry.goods_name;
                chiCopy = myQry.chi_copy + "";
                myQry.Close();
            }
            else
            {
                // The group "0" path returns without a dialog when the view model has no
                // OrderSave.
                if (myvm.OrderSave == null)
                {
                    return;
                }
                SelMaterial myQry = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                myQry.Owner = myPageW;
                myres = myQry.ShowDialog();
                propInf = new string[] { myQry.goods_id, myQry.goods_name, "", "", "" };
                mypos = myQry.toothes;
                mygoodsName = myQry.goods_name;
                chiType = myQry.chi_type;
                chiCopy = myQry.chi_copy + "";
                myQry.Close();
            }
            // ShowDialog gives a nullable bool, so a cancel (false) or a close without a result
            // (null) both end here.
            if (myres != true) { return; }
            if (chiCopy == "1")
            {
                // Adds a new entry through SetMat; the next line then puts chiType on whichever
                // entry is last in the list that JtValue selects.
                myvm.SetMat(mypos, mygoodsName, 1, JtValue, propInf[0], propInf[1], propInf[2], propInf[3]);
                (JtValue == "1" ? myvm.Jt1Mate : myvm.Jt0Mate).Last().chi_type = chiType;
            }
            else
            {
                // Writes straight into the existing object, so the list already holding it shows
                // the change after the caller runs ListBind.
                mydemand.id = propInf[0];
                mydemand.GoodsName = propInf[1];
                mydemand.Pos = mypos;
                mydemand.chi_type = chiType;
                mydemand.JtPlat = propInf[2];
                mydemand.JtModel = propInf[3];
            }
        }
        /// <summary>
        /// 添加牙位项目
        /// </summary>
        private List<Material[]> addProj()
        {
            // Opens SelProject in mode 2 to pick new materials for both groups. Non-null results
            // are appended to the view model lists, and the buckets and display strings are
            // rebuilt. The return value holds only the dialog's own picks, [0] for group "0" and
            // [1] for group "1"; addProject uses them to build its log text.
            SelProject myQry = new SelProject(null, null, 2, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id);
            myQry.Owner = myPageW;
            myQry.ShowDialog();

            List<Material[]> mymats = new List<Material[]>();
            mymats.Add(myQry.Jt0Mate);
            mymats.Add(myQry.Jt1Mate);
            // The dialog's Jt0Mate and Jt1Mate properties are still read below, after Close.
            myQry.Close();

            if (myQry.Jt0Mate != null)
            {
                // A null result means nothing was picked for that group, so the existing list
                // stays as it was.
                myvm.Jt0Mate = myvm.Jt0Mate.Append(myQry.Jt0Mate);
            }
            if (myQry.Jt1Mate != null)
            {
                myvm.Jt1Mate = myvm.Jt1Mate.Append(myQry.Jt1Mate);
            }
            // Rebuilds jtB0 and jtB1 from the combined lists, so positions added here are bucketed
            // together with the old ones.
            RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
            if (jtB0 != null)
            {
                // Display list is [AB, CD], each joined by commas; for example, AB bucket
                // ["A1","B2"] gives "A1,B2" as element 0.
                myvm.JtB0Dis = new List<string> {
                    jtB0["AB"].ArrToStr(","),
                    jtB0["CD"].ArrToStr(",")};
            }
            if (jtB1 != null)
            {
                myvm.JtB1Dis = new List<string> {
                    jtB1["AB"].ArrToStr(","),
                    jtB1["CD"].ArrToStr(",")};
            }

            // Checks conflicts with mode 9 after the lists change; the result is not used here.
            myvm.CheckFlict(9);
            return mymats;
        }
        /// <summary>
        /// On unload, if OpenWin is 1 the flag is only reset to 0 and the view model is kept.
        /// Otherwise the loaded order data is cleared, the audit buttons are hidden and myvm is
        /// dropped. Any exception is swallowed.
        /// </summary>
        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (myvm == null) { return; }
                if (myvm.OpenWin == 1)
                {
                    myvm.OpenWin = 0;
                }
                else
                {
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
            }
            catch { }
        }

        /// <summary>
        /// 加载page
        /// </summary>
        public async void RefPage()
        {
            // MainWin must be a DependencyObject for this cast; the window found becomes the owner
            // for later dialogs.
            myPageW = FunctionHelp.GetWindow((DependencyObject)MainWin);

            // A new view model is created on each call, replacing any earlier DataContext.
            myvm = new OrderRDetailViewModel(OId, DetailType, OrderId);
            myvm.myPageM = MainWin;
            myvm.myPage = this;
            this.DataContext = myvm;
            myvm.Loading = 0;
            // RecoverSet is async void and is not awaited, so loading finishes after RefPage has
            // returned.
            RecoverSet();
        }
        /// <summary>
        /// 绘制邻接牙
        /// </summary>
        /// <param name="jtValue"></param>
        private void drawJt(string jtValue, string pre)
        {
            // Writes a display string into one of four text boxes: group "1" goes to txtZzwzAB/CD,
            // and anything else to txtXfwzAB/CD through lgDis. JtValue keeps the value passed in,
            // so after the usual four calls it is "1".
            JtValue = jtValue;
            if (myvm == null) { return; }
            // RecoverFlag 2 makes CollectMat return at once, so text-change side effects of the
            // assignments below do not collect materials.
            myvm.RecoverFlag = 2;
            // Reduces to JtValue "1" with pre "AB" or "CD"; for any other pre with JtValue "1",
            // the else branch matches neither name and nothing is written.
            if ((pre == "AB" && JtValue == "1") || (pre == "CD" && JtValue == "1"))
            {
                if (pre == "AB")
                {
                    // Index 0 of a display list is the AB bucket and index 1 is CD, matching the
                    // order used when JtB0Dis/JtB1Dis are built.
                    txtZzwzAB.Text = myvm.JtB1Dis[0];
                }
                else if (pre == "CD")
                {
                    txtZzwzCD.Text = myvm.JtB1Dis[1];
                }
            }
            else
            {
                if (pre == "AB")
                {
                    txtXfwzAB.Text = FunctionHelp.lgDis(myvm.JtB0Dis[0], "");
                }
                else if (pre == "CD")
                {
                    txtXfwzCD.Text = FunctionHelp.lgDis(myvm.JtB0Dis[1], "");
                }
            }
            // Resetting to 0 also ends the RecoverSet polling loop if it is still waiting on flag
            // 1.
            myvm.RecoverFlag = 0;
        }
        /// <summary>
        /// 设置恢复 5秒没加载出来提示错误
        /// </summary>
        private async void RecoverSet()
        {
            // Yields first so the constructor finishes and the window can show before the polling
            // starts.
            await Task.Yield();
            int nums = 0;
            // Polls every 100 ms, up to 50 times (about 5 seconds), while the view model still
            // reports RecoverFlag 1; it stops early if the flag changes or myvm becomes null.
            while (myvm != null && myvm.RecoverFlag == 1 && nums < 50)
            {
                await Task.Delay(100);
                nums++;
            }
            // The window may have been unloaded while waiting, which sets myvm to null.
            if (myvm == null) { return; }
            // A missing MyUserInfo after the wait counts as a failed load: the view model's ErrMsg
            // is shown and the window closes on the UI dispatcher.
            if (myvm.MyUserInfo == null)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    FunctionHelp.ShowAlert(myvm.ErrMsg, 2);
                    this.Close();
                });
                return;
            }
            // A non-empty audit_desc sets readed to 0, so the next GoAudit from a button first
            // shows that notice.
            if (!string.IsNullOrEmpty(myvm.MyUserInfo.audit_desc))
            {
                readed = 0;
            }
            // Baseline for the unsaved-remark checks in GoAudit and OnClosing.
            OldMsg = myvm.OrderUpdate.audit_msg;
            // Takes the buckets computed by the view model, so CollectMat can rebuild position
            // strings before any local edit has run.
            jtB1 = myvm.jtB1;
            jtB0 = myvm.jtB0;
            // Fills all four boxes; the last call leaves JtValue at "1".
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");
            if (myvm.MyUserInfo != null)
            {
                // Builds the address popup text from the user info, with an empty string when
                // scan_platform is null.
                myvm.AddrDh = "地址：" + myvm.MyUserInfo.address + ";\r\n口扫设备：" + (myvm.MyUserInfo.scan_platform == null ? "" : myvm.MyUserInfo.scan_platform);
            }
            else
            {
                btnAddr.Visibility = Visibility.Collapsed;
            }
            if (myvm.MyFactory != null)
            {
                // Contact popup text; when the factory is missing, its button is hidden instead.
                myvm.AddrLx = "联系电话：" + myvm.MyFactory.mobile + ";\r\n客服：" + myvm.MyFactory.customer + ";\r\n联系地址：" + myvm.MyFactory.address;
            }
            else
            {
                btnAddl.Visibility = Visibility.Collapsed;
            }

            // Only orders whose status is in this comma list get the crop popup.
            if (FunctionHelp.Contain(myvm.OrderUpdate.status, "2,3,31,11,4,5,6,7", ","))
            {
                // Joins AB and CD, adding the comma only when CD is not empty; for example, AB
                // "A1" and CD "C2" give "A1,C2", and AB "A1" with an empty CD gives "A1".
                string zzInfor = txtZzwzAB.Text.Trim() + (txtZzwzCD.Text.Trim() == "" ? "" : "," + txtZzwzCD.Text.Trim());
                string xfInfor = txtXfwzAB.Text.Trim() + (txtXfwzCD.Text.Trim() == "" ? "" : "," + txtXfwzCD.Text.Trim());
                // Waits in 1-second steps until binding has filled the patient name; there is no
                // retry limit.
                while (txt_patient_name.Text == "")
                {
                    await Task.Delay(1000);
                }
                if (myvm.OrderUpdate.fid == "12")
                {
                    if (myvm.OrderUpdate.file_pro != null && myvm.OrderUpdate.file_pro.Length > 0)
                    {
                        // Checks the first file's path with "list" replaced by "list2"; if
                        // CheckServerFile accepts it, hasUped becomes "1".
                        string filePath = myvm.OrderUpdate.file_pro[0].filepath.Replace("list", "list2");
                        if (filePath != "" && filePath.CheckServerFile())
                        {
                            hasUped = "1";
                        }
                    }
                }

                // Passes the patient line, the implant and restoration position summaries (through
                // getReg), the order id, hasUped and has_check to the crop popup.
                FunctionHelp.ShowCrop(
                    "患者：" + txt_patient_name.Text,
                    ((zzInfor == "") ? "" : "种植牙位：" + zzInfor.getReg() + "\r\n") + "修复牙位：" + xfInfor.getReg()
                    , OId, hasUped, myvm.OrderUpdate.has_check);
            }
        }
        /// <summary>
        /// Casts myPageW to Main and forwards the request to its MainViewModel; when myPageW is
        /// null, nothing happens.
        /// </summary>
        public void RunPic(string _OId, string _nopicsm)
        {
            if (myPageW != null)
            {
                ((myPageW as Main).DataContext as MainViewModel).RunPic(_OId, _nopicsm);
            }
        }
        /// <summary>
        /// Widens the window to 1600 and hosts the Content of a new OrderDDetail for repId in
        /// myRepeat, then centres the window over myPageW.
        /// </summary>
        public void showRight(string repId)
        {
            double mwidth = 1600;
            this.Width = mwidth;
            grid.Width = mwidth - 20;
            myBorder.Width = mwidth;
            myRepeat.Width = 780;

            System.Drawing.Rectangle rectangle = myPageW.GetWindowRectangle();
            // Centering: with an owner 1920 wide at left 0 and ActualWidth 1600, left is (1920 -
            // 1600) / 2 + 0 = 160.
            double left = (rectangle.Width - this.ActualWidth) / 2 + rectangle.Left;
            double top = (rectangle.Height - this.ActualHeight) / 2 + rectangle.Top;
            this.Left = left;
            this.Top = top;

            // Closes any open "OrderDetailPg" window before building the embedded detail.
            FunctionHelp.CloseOpen("OrderDetailPg");
            OrderDDetail repeat = new OrderDDetail(repId, "1", this, myPageW, "1");
            // Only the content tree is moved into myRepeat; the OrderDDetail window itself is not
            // shown.
            myRepeat.Content = repeat.Content;
        }
        /// <summary>
        /// Reverses showRight: back to width 800, the side panel is emptied and the window is
        /// centred again over myPageW.
        /// </summary>
        public void closeRepeat()
        {
            double mwidth = 800;
            this.Width = mwidth;
            grid.Width = mwidth - 20;
            myBorder.Width = mwidth;
            myRepeat.Width = 0;
            myRepeat.Content = null;

            System.Drawing.Rectangle rectangle = myPageW.GetWindowRectangle();
            double left = (rectangle.Width - this.ActualWidth) / 2 + rectangle.Left;
            double top = (rectangle.Height - this.ActualHeight) / 2 + rectangle.Top;
            this.Left = left;
            this.Top = top;
        }

        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            // Each key release opens the drop-down and reloads the clinic list filtered by the
            // trimmed text.
            var SearchKey = (sender as ComboBox).Text.Trim();
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(SearchKey);
        }
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag holds the status code copied into OrderSave.status; untagged
            // buttons or missing data are ignored.
            if ((sender as RadioButton).Tag != null && myvm != null && myvm.OrderSave != null)
            {
                myvm.OrderSave.status = (sender as RadioButton).Tag.ToString();
            }
        }
        private void GoChat(object sender, RoutedEventArgs e)
        {
            // Set before Close, so OnClosing passes 1 to MyChat.OnExit.
            switching = 1;
            // Closes existing chat windows so only the new Chat for this order stays open; this
            // window then closes itself.
            FunctionHelp.CloseOpen("ChatPg");
            FunctionHelp.CloseOpen("ChatMiniPg");
            Chat myrepeat = new Chat(OId, myvm.OrderUpdate.is_testr, myvm.OrderUpdate.is_return, myPageW);
            FunctionHelp.showInfo2(myrepeat, myPageW);

            FunctionHelp.CloseOpen("PopCropPg");
            Close();
        }
        /// <summary>
        /// 选择色卡
        /// </summary>
        /// <returns></returns>
        private bool selDocCol(DependencyObject sender)
        {
            // Opens the colour/doctor picker seeded with the order's current values. On confirm,
            // the three values go to the view model in a single "DocCol" edit and are mirrored
            // into the text boxes and OrderUpdate. Returns whether the dialog was confirmed.
            SelDocCol doccolWin = new SelDocCol(
                        myvm.OrderUpdate.user.id, myvm.OrderUpdate.color,
                        myvm.OrderUpdate.doctor_name, myvm.OrderUpdate.doctor_phone,
                        myvm.OrderUpdate.pro_types
                        );
            // The owner is the window that contains the clicked element.
            doccolWin.Owner = sender.GetParentObject<Window>();
            bool? res = doccolWin.ShowDialog();
            doccolWin.Close();
            if (res == true)
            {
                string[] changeStr = new string[] { doccolWin.sel_color, doccolWin.doctor_name, doccolWin.doctor_phone };
                myvm.EditSingle(0, changeStr, "DocCol");
                txtColor.Text = doccolWin.sel_color;
                txtDoctor.Text = doccolWin.doctor_name;
                txtPhone.Text = doccolWin.doctor_phone;
                myvm.OrderUpdate.color = doccolWin.sel_color;
                myvm.OrderUpdate.doctor_name = doccolWin.doctor_name;
                myvm.OrderUpdate.doctor_phone = doccolWin.doctor_phone;
                // Refreshes the embedded chat's FC data after the change.
                OnRefFC();
                myvm.NeedUp = 1;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Double-click editing, for UserType "9" only. The TextBox under the pointer is found, and
        /// its Name selects the edit: a nickname prompt (type "1"), a patient name prompt (type
        /// "2"), a status or order-type radio (type "4"), or a direct dialog for doctor/colour and
        /// designer/company.
        /// </summary>
        private void InfoMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (myvm.UserType != "9") { return; }
            // Walks up from the clicked element to the nearest TextBox; clicks outside any TextBox
            // return.
            DependencyObject element = ((RoutedEventArgs)e).OriginalSource.GetParentFromVisualTree<TextBox>();
            if (element == null) { return; }
            // Text boxes inside a Frame belong to hosted content and are skipped.
            if (element.GetParentObject<Frame>() != null) { return; }
            // A true result from CheckFlict(1) blocks editing.
            if (myvm.CheckFlict(1)) { return; }
            TextBox myText = (TextBox)element;
            string myName = myText.Name;
            string myType = "0";
            string myRadio = "0";
            string mytitle = "请输入";
            string myvalue = myText.Text;
            Result myres = null;
            string myOld = "";
            string myNew = "";
            string mycomment = "";
            ArrayList linkRes = null;
            int mycol = 0;
            // For statuses 5, 6, 7 and 9, only the status box stays editable.
            if (FunctionHelp.Contain(myvm.OrderUpdate.status, "5,6,7,9", ",") && myName != "txtStatus")
            {
                return;
            }
            switch (myName)
            {
                case "txtOperator":
                    myType = "1";
                    mytitle += "市场团队昵称：";
                    break;
                case "txtUserInfo":
                    myType = "1";
                    mytitle += "送件单位昵称：";
                    break;
                case "txt_patient_name":
                    myType = "2";
                    mytitle += "患者姓名：";
                    mycol = 0;
                    myvm.NeedUp = 1;
                    break;
                case "txtRetType":
                    myType = "4";
                    myRadio = "2";
                    myvm.NeedUp = 1;
                    break;
                case "txtStatus":
                    myType = "4";
                    myRadio = "1";
                    break;
                case "txtDoctor":
                case "txtColor":
                    selDocCol((DependencyObject)sender);
                    myvm.NeedUp = 1;
                    return;
                case "txtDesignor":
                case "txtCompany":
                    // audit "0" together with a null sender makes GoAudit skip the notice and the
                    // scan-data confirmation.
                    audit = "0";
                    GoAudit(null, null);
                    myvm.NeedUp = 1;
                    return;
            }
            if (myType == "0") { return; }
            switch (myType)
            {
                case "1":
                    // ShowPrompt code 0 means cancelled; otherwise data holds the entered text.
                    myres = FunctionHelp.ShowPrompt(mytitle, myvalue, this);
                    if (myres.code == 0) { return; }
                    myText.Text = myres.data.ToString();
                    // The nickname is saved only when the box's Tag names the target; its text is
                    // already replaced either way.
                    if (myText.Tag == null) { return; }
                    var changeStr = myText.Tag.ToString();
                    myvm.setNick(changeStr, myText.Text);
                    break;
                case "2":
                    myres = FunctionHelp.ShowPrompt(mytitle, myvalue, this);
                    if (myres.code == 0) { return; }
                    myText.Text = myres.data.ToString();
                    string[] changeStr2 = new string[] { myText.Text };
                    // Patient name is written as column 0.
                    myvm.EditSingle(mycol, changeStr2, "0");
                    myvm.NeedUp = 1;
                    break;
                case "4":
                    switch (myRadio)
                    {
                        case "1":
                            mytitle = "状态";
                            // Status edits use column 8, and order-type edits use column 3 below.
                            mycol = 8;
                            myOld = myvm.OrderUpdate.status;
                            myNew = myvm.OrderUpdate.status_name;
                            myres = FunctionHelp.ShowRadio(myRadio, mytitle, myOld, myNew, mycomment, this);
                            break;
                        case "2":
                            mytitle = "订单类型";
                            mycol = 3;
                            myOld = myvm.OrderUpdate.type;
                            myNew = myvm.OrderUpdate.type == "1" ? "全流程" : "仅设计";
                            // is_test values other than "0" or "1" get the single radio; otherwise
                            // a two-field radio also edits the trial flag with choices "0,1".
                            if (myvm.OrderUpdate.is_test != "0" && myvm.OrderUpdate.is_test != "1")
                            {
                                myres = FunctionHelp.ShowRadio(myRadio, mytitle, myOld, myNew, mycomment, this);
                            }
                            else
                            {
                                myres = FunctionHelp.ShowRadio2(new string[] { "sys_order_type", "" },
                                                 new string[] { mytitle, "是否试戴" },
                                                 new string[] { myvm.OrderUpdate.type, myvm.OrderUpdate.is_test },
                                                 new string[] { myNew, (myvm.OrderUpdate.is_test == "0" ? "否" : "是") },
                                                 new string[] { "", "0,1|否,是" },
                                                 this);
                            }
                            break;
                    }
                    if (myres.code == 0) { return; }
                    // linkRes holds [0] the new code and [1] its display name, plus [2] the trial
                    // flag when the two-field radio was used.
                    linkRes = (ArrayList)myres.data;
                    string[] changeStr1 = new string[] { linkRes[0].ToString() };
                    if (myRadio == "2")
                    {
                        // The box text has the form "label—name)": the part after "—" with ")"
                        // removed is swapped for the new name, so "x—old)" becomes "x—new)".
                        myText.Text = myText.Text.Replace(myText.Text.f_split("—")[1].ToString().Replace(")", ""), linkRes[1].ToString());
                        // Applies only when the result has more than three entries and the trial
                        // flag changed; it is saved as column 17, and the trial suffix before ")"
                        // is removed for "0" or inserted for "1".
                        if (linkRes.Count > 3 && linkRes[2].ToString() != myvm.OrderUpdate.is_test)
                        {
                            myvm.EditSingle(17, new string[] { linkRes[2].ToString() }, "");
                            if (linkRes[2].ToString() == "0")
                            {
                                myvm.OrderUpdate.is_test = "0";
                                myText.Text = myText.Text.Replace((FunctionHelp.GetTestName("1", myvm.OrderUpdate.is_testr, "—") + ")"), ")");
                            }
                            else
                            {
                                myvm.OrderUpdate.is_test = "1";
                                myText.Text = myText.Text.Replace(")", (FunctionHelp.GetTestName("1", myvm.OrderUpdate.is_testr, "—") + ")"));
                            }
                            myvm.checkByStatus();
                        }
                    }
                    else
                    {
                        myText.Text = linkRes[1].ToString();
                        myvm.OrderUpdate.status = linkRes[0].ToString();
                        myvm.checkByStatus();
                    }
                    // The main field change is written after the local state has been updated.
                    myvm.EditSingle(mycol, changeStr1, mycomment);
                    // A status change does not mark the order as needing an update; an order-type
                    // change does.
                    if (mytitle != "状态")
                    {
                        myvm.NeedUp = 1;
                    }
                    break;
            }
            // Refreshes the caller's list when MainWin is an OrderAudit; otherwise the null cast
            // throws and the error is ignored.
            try
            {
                (MainWin as OrderAudit).DgSearch("");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 获取项目材料列表
        /// </summary>
        /// <param name="myVal"></param>
        /// <param name="add">是否添加</param>
        /// <param name="refList">刷新列表</param>
        private bool CollectMat(string myVal, int add, int refList)
        {
            // Forwards position data to CollectMate for the group that JtValue selects and returns
            // true; it returns false without a view model or while drawJt holds RecoverFlag at 2.
            if (myvm == null || myvm.RecoverFlag == 2)
            {
                return false;
            }
            // 读取project
            if (JtValue == "1")
            {
                // An empty myVal is rebuilt from the buckets as AB + "," + CD; an empty CD leaves
                // a trailing comma, so AB alone is used. For example, AB ["A1","B2"] with an empty
                // CD gives "A1,B2," and then "A1,B2".
                if (myVal == "")
                {
                    myVal = String.Join(",", (string[])jtB1["AB"].ToArray(typeof(string))) + "," + String.Join(",", (string[])jtB1["CD"].ToArray(typeof(string)));
                    if (myVal.EndsWith(","))
                    {
                        myVal = String.Join(",", (string[])jtB1["AB"].ToArray(typeof(string)));
                    }
                }
                // Without seted1, no collection happens, but the method still returns true.
                if (seted1 != null)
                {
                    myvm.CollectMate(add, JtValue, seted1[0], myVal, seted1[1], seted1[2], seted1[3]);
                }
            }
            else
            {
                if (myVal == "")
                {
                    myVal = String.Join(",", (string[])jtB0["AB"].ToArray(typeof(string))) + "," + String.Join(",", (string[])jtB0["CD"].ToArray(typeof(string)));
                    if (myVal.EndsWith(","))
                    {
                        myVal = String.Join(",", (string[])jtB0["AB"].ToArray(typeof(string)));
                    }
                }
                if (seted0 != null)
                {
                    myvm.CollectMate(add, JtValue, seted0[0], myVal, seted0[1], seted0[2], seted0[3]);
                }
            }
            // refList 0 or a nonzero batDeal leaves the list boxes as they are.
            if (refList == 0 || batDeal != 0)
            {
                return true;
            }
            ListBind();
            return true;
        }

        private void ListBind()
        {
            // Setting ItemsSource to null first makes WPF regenerate the items even when the same
            // array instance is assigned again.
            listJt.ItemsSource = null;
            listJt.ItemsSource = myvm.Jt1Mate;
            listMt.ItemsSource = null;
            listMt.ItemsSource = myvm.Jt0Mate;
        }

        /// <summary>
        /// 添加修复项目
        /// </summary>
        /// <param name="mywin"></param>
        /// <param name="mydemand"></param>
        private void refProject0(SelMaterial mywin, Material mydemand)
        {
            // Applies the SelMaterial result to group "0". A null mydemand adds a new entry and
            // takes the proid from setProject; otherwise the matching entry is updated, or removed
            // when no positions are left, and setProject is called with its existing proid.
            bool? myres = mywin.ShowDialog();
            mywin.Close();
            if (myres == true)
            {
                // Tooth count from the chosen positions, sent to setProject as a string.
                int num = (mywin.toothes).ComputeNum();
                string chiType = mywin.chi_type;
                // chi_type "1" becomes "2" when the goods name has "-" after its first character:
                // "ab-c" gives "2", while "-abc" (index 0) stays "1".
                if (chiType == "1")
                {
                    chiType = mywin.goods_name.IndexOf("-") > 0 ? "2" : "1";
                }
                if (mydemand == null)
                {
                    // Adding with no positions chosen does nothing.
                    if (mywin.toothes == "") { return; }
                    string proid = myvm.setProject("0", "0", mywin.goods_id, num + "", mywin.toothes, chiType, "", "");
                    int mycount = mywin.toothes.ComputeNum();
                    myvm.Jt0Mate = myvm.Jt0Mate.Append(new Material()
                    {
                        id = mywin.goods_id,
                        proid = proid,
                        chi_type = chiType,
                        Pos = mywin.toothes,
                        GoodsName = mywin.goods_name,
                        GoodsNum = mycount,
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
                        // Clearing every position of an existing entry removes it from the list.
                        myvm.Jt0Mate = myvm.Jt0Mate.Remove(mydemand);
                    }
                    else
                    {
                        // The entry is found by name and positions rather than by reference, and
                        // the first match is the one updated.
                        Material mymat = myvm.Jt0Mate.FindFirst(item => item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos);
                        if (mymat != null)
                        {
                            mymat.Pos = mywin.toothes;
                            mymat.GoodsName = mywin.goods_name;
                            // The count is recomputed with the entry's exclude list taken into
                            // account.
                            mymat.GoodsNum = mymat.Pos.ComputeNum(mymat.exclude);
                            mymat.id = mywin.goods_id;
                            mymat.chi_type = chiType;
                        }
                    }
                    // Sends the edit under the entry's original proid, also when the positions
                    // were emptied and the entry removed.
                    myvm.setProject("0", mydemand.proid, mywin.goods_id, num + "", mywin.toothes, chiType, "", "");
                }
                ListBind();
            }
        }

        /// <summary>
        /// 编辑修复项目材料
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void editProject0(object sender, RoutedEventArgs e)
        {
            // Context-menu actions on a group "0" entry, chosen by the MenuItem Tag: "4" edit, "9"
            // remove, "7" copy, "3" add. UserType "9" only.
            if (myvm.UserType != "9") { return; }
            string action = (sender as MenuItem).Tag.ToString();
            // The button that opened the menu is looked up from the MenuItem; without it, the
            // click is ignored.
            Button childButton = (Button)sender.GetParentFromMenu();
            if (childButton == null)
            {
                return;
            }
            // The material is the DataContext of the ListBoxItem holding that button.
            Material mydemand = (Material)((ListBoxItem)childButton.GetParentObject<ListBoxItem>()).DataContext;
            switch (action)
            {
                case "4":
                    SelMaterial myQry = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                    myQry.Owner = ((DependencyObject)sender).GetParentObject<Window>();
                    refProject0(myQry, mydemand);
                    break;
                case "9":
                    myvm.Jt0Mate = myvm.Jt0Mate.Remove(mydemand);
                    ListBind();
                    break;
                case "7":
                    // JtValue is set first so copyProj uses the group "0" dialog.
                    JtValue = "0";
                    copyProj(mydemand);
                    ListBind();
                    break;
                case "3":
                    this.addProj();
                    ListBind();
                    break;
            }
        }

        /// <summary>
        /// 添加(替)种植项目
        /// </summary>
        /// <param name="mywin"></param>
        /// <param name="mydemand"></param>
        private void refProject1(SelSys mywin, Material mydemand)
        {
            // Same flow as refProject0 but for group "1" with SelSys; chi_type is always "0", and
            // plat and model come from the dialog.
            bool? myres = mywin.ShowDialog();
            mywin.Close();
            if (myres == true)
            {
                int num = mywin.toothes.ComputeNum();
                if (mydemand == null)
                {
                    if (mywin.toothes == "") { return; }
                    string proid = myvm.setProject("1", "0", mywin.goods_id, num + "", mywin.toothes, "0", mywin.goods_plat, mywin.goods_model);
                    int mycount = mywin.toothes.ComputeNum();
                    myvm.Jt1Mate = myvm.Jt1Mate.Append(new Material()
                    {
                        id = mywin.goods_id,
                        chi_type = "0",
                        proid = proid,
                        Pos = mywin.toothes,
                        GoodsName = mywin.goods_name,
                        GoodsNum = mycount,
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
                        myvm.Jt1Mate = myvm.Jt1Mate.Remove(mydemand);
                    }
                    else
                    {
                        Material mymat = myvm.Jt1Mate.FindFirst(item => item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos);
                        mymat.Pos = mywin.toothes;
                        mymat.GoodsName = mywin.goods_name;
                        mymat.GoodsNum = mymat.Pos.ComputeNum(mymat.exclude);
                        mymat.JtPlat = mywin.goods_plat;
                        mymat.JtModel = mywin.goods_model;
                        mymat.id = mywin.goods_id;
                    }
                    myvm.setProject("1", mydemand.proid, mywin.goods_id, num + "", mywin.toothes, "0", mywin.goods_plat, mywin.goods_model);
                }
                ListBind();
            }
        }

        /// <summary>
        /// 编辑成品基台项目材料
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void editProject1(object sender, RoutedEventArgs e)
        {
            // Group "1" context-menu actions: "4" edit, "9" remove, "7" copy; there is no add
            // action here.
            if (myvm.UserType != "9") { return; }
            string action = (sender as MenuItem).Tag.ToString();
            Button childButton = (Button)sender.GetParentFromMenu();
            if (childButton == null)
            {
                return;
            }
            Material mydemand = (Material)((ListBoxItem)childButton.GetParentObject<ListBoxItem>()).DataContext;
            switch (action)
            {
                case "4":
                    SelSys myQry = new SelSys(myvm.OrderSave, mydemand, 1);
                    myQry.Owner = ((DependencyObject)sender).GetParentObject<Window>();
                    refProject1(myQry, mydemand);
                    break;
                case "9":
                    myvm.Jt1Mate = myvm.Jt1Mate.Remove(mydemand);
                    ListBind();
                    break;
                case "7":
                    // JtValue is set first so copyProj uses the SelSys dialog.
                    JtValue = "1";
                    copyProj(mydemand);
                    ListBind();
                    break;
            }
        }

        private void GoAudit(object sender, RoutedEventArgs e)
        {
            // A true result from CheckFlict(1) blocks the audit.
            if (myvm.CheckFlict(1)) { return; }
            // A changed remark is saved before auditing.
            if (OldMsg != null && OldMsg != txtAuditMsg.Text)
            {
                saveMsg(null, null);
            }
            // If the audit popup is already open, ActivateOpen returns true; the case is logged
            // and no second popup is opened.
            if (FunctionHelp.ActivateOpen("PopAuditPg"))
            {
                FunctionHelp.Log("doubleErr", "打不开设计师指定界面");
                return;
            }
            // The notice and the scan-data confirmation apply only to button clicks in normal
            // audit mode, not to the designer/company double-click.
            if (this.audit == "1" && sender != null)
            {
                if (readed == 0)
                {
                    FunctionHelp.ShowAlert("审核注意事项：" + txtAuditDesc.Text, 30);
                }
                // An empty FileKs asks for confirmation; declining stops the audit.
                if (myvm.FileKs.Length == 0)
                {
                    var res = FunctionHelp.showConfirm("注意！系统发现无口扫数据，是否通过？", this);
                    if (res == false) { return; }
                }
                myvm.NeedUp = 0;
            }
            // yb is "0" when the serialized group "1" list contains "成品基台", or when pro_types
            // contains "活动" or "正畸"; otherwise it stays "1". A null pro_types is treated as empty.
            string yb = "1";

            var cNum = "";
            if (myvm.Jt1Mate != null)
            {
                cNum = FunctionHelp.SerializeObject(myvm.Jt1Mate);
            }
            if (cNum.IndexOf("成品基台") >= 0)
            {
                yb = "0";
            }
            else
            {
                string pro_types;
                if (myvm.OrderUpdate.pro_types == null)
                {
                    pro_types = "";
                }
                else
                {
                    pro_types = myvm.OrderUpdate.pro_types;
                }
                if (pro_types.IndexOf("活动") >= 0 || pro_types.IndexOf("正畸") >= 0)
                {
                    yb = "0";
                }
            }

            try
            {
                // Creation or display errors are logged, not shown.
                PopAudit myradio = new PopAudit(OId, this, "1", myvm.OrderUpdate.fid, myvm.OrderUpdate.sid, myvm.OrderUpdate.status, myvm.OrderUpdate.uid, this.audit, myvm.OrderUpdate.type, yb, myvm.FileKs.Length, hasUped);

                FunctionHelp.showInfo2(myradio, myPageW);
            }
            catch (Exception err)
            {
                string aa = err.Message;
                FunctionHelp.Log("doubleErr", aa);
            }
            // Restores the default so the next button-driven audit runs its checks again.
            this.audit = "1";
        }
        private void GoReturn(object sender, RoutedEventArgs e)
        {
            // Reuses an open return popup instead of opening another.
            if (FunctionHelp.ActivateOpen("PopReturnPg")) { return; }
            PopReturn myradio = new PopReturn(OId, myvm.OrderUpdate);
            FunctionHelp.showInfo2(myradio, myPageW);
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
        /// 订单备注锁定/解锁
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEditMsg(object sender, RoutedEventArgs e)
        {
            // Toggles the remark edit mode: the button is fully opaque while EditMsg is "0" and
            // dimmed to 0.3 while it is "1".
            if (myvm.EditMsg == "1")
            {
                myvm.EditMsg = "0";
                (sender as Button).Opacity = 1;
                (sender as Button).ToolTip = "当前处于查询状态";
                return;
            }
            myvm.EditMsg = "1";
            (sender as Button).Opacity = 0.3;
            (sender as Button).ToolTip = "当前处于修改状态";
        }

        /// <summary>
        /// 保存订单备注
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveMsg(object sender, RoutedEventArgs e)
        {
            // Unchanged text is not saved again.
            if (OldMsg == txtAuditMsg.Text)
            {
                return;
            }

            if (null == myvm.OrderUpdate) { return; }
            // NeedUp is set before the save result is known.
            myvm.NeedUp = 1;
            string[] changeStr = new string[] { txtAuditMsg.Text };
            // Remark is column 9; result 1 updates the read-only copy and the OldMsg baseline,
            // result 0 reports failure, and any other result shows nothing and leaves OldMsg
            // unchanged.
            var ret = myvm.EditSingle(9, changeStr, "");
            if (ret == 1)
            {
                FunctionHelp.ShowMsgBox("保存成功！", 2);
                this.txt_audit_msg.Text = this.txtAuditMsg.Text;
                OldMsg = this.txtAuditMsg.Text;
            }
            if (ret == 0)
            {
                FunctionHelp.ShowMsgBox("保存失败！请核实备注真实改动！", 2);
            }
        }
        /// <summary>
        /// Rebuilds both bucket dictionaries from scratch on each call, so positions no longer in
        /// any material disappear.
        /// </summary>
        public void RefJtB(Material[] jt0Mate, Material[] jt1Mate)
        {
            // 解析项目区块，生成已选位置
            jtB1 = new Dictionary<string, ArrayList>
            {
                { "AB", new ArrayList()},
                { "CD", new ArrayList()}
            };
            jtB0 = new Dictionary<string, ArrayList>
            {
                { "AB", new ArrayList()},
                { "CD", new ArrayList()}
            };
            // 项目列表整合
            if (jt1Mate != null)
            {
                foreach (Material material in jt1Mate)
                {
                    foreach (string pos in material.Pos.f_split(","))
                    {
                        // A position whose first character is "A" or "B" goes to AB, and anything
                        // else to CD; for example, "B4" goes to AB and "C5" to CD.
                        string preJt = "AB".IndexOf(pos.Substring(0, 1)) == -1 ? "CD" : "AB";
                        // A position used by several materials is stored once, in first-seen
                        // order.
                        if (!jtB1[preJt].Contains(pos))
                        {
                            jtB1[preJt].Add(pos);
                        }
                    }
                }
            }
            if (jt0Mate != null)
            {
                foreach (Material material in jt0Mate)
                {
                    foreach (string pos in material.Pos.f_split(","))
                    {
                        string preJt = "AB".IndexOf(pos.Substring(0, 1)) == -1 ? "CD" : "AB";
                        if (!jtB0[preJt].Contains(pos))
                        {
                            jtB0[preJt].Add(pos);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 邻接牙、修复牙添加项目材料
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEdit(object sender, RoutedEventArgs e)
        {
            try
            {
                // The group comes from the button name: "btnEdit1" gives JtValue "1".
                JtValue = (sender as Button).Name.Replace("btnEdit", "");

                string linkValue = "";
                List<Material[]> mymats = null;
                // Current lists are pushed into OrderSave so SelProject starts from them; mode 3
                // edits group "1" and mode 4 edits group "0".
                myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
                myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
                SelProject myQry = new SelProject(myvm.OrderSave.jt0Mate, myvm.OrderSave.jt1Mate, JtValue == "1" ? 3 : 4, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id);
                myQry.Owner = myPageW;
                myQry.ShowDialog();
                mymats = new List<Material[]>();
                mymats.Add(myQry.Jt0Mate);
                mymats.Add(myQry.Jt1Mate);
                linkValue = myQry.UpInfor;
                myQry.Close();
                // The dialog results replace both lists wholesale.
                myvm.Jt0Mate = mymats[0];
                myvm.Jt1Mate = mymats[1];
                RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
                if (jtB0 != null)
                {
                    myvm.JtB0Dis = new List<string> {
                        jtB0["AB"].ArrToStr(","),
                        jtB0["CD"].ArrToStr(",")};
                }
                if (jtB1 != null)
                {
                    myvm.JtB1Dis = new List<string> {
                        jtB1["AB"].ArrToStr(","),
                        jtB1["CD"].ArrToStr(",")};
                }
                myvm.OrderSave.jt0Mate = mymats[0];
                myvm.OrderSave.jt1Mate = mymats[1];
                ListBind();
                // A non-empty UpInfor is saved through editOrderPlate; if that fails the method
                // returns before redrawing, otherwise all four boxes are redrawn. Without UpInfor,
                // only the conflict check runs.
                if (linkValue != "")
                {
                    myvm.NeedUp = 1;
                    if (!myvm.editOrderPlate(linkValue)) { return; }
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
            catch (Exception err)
            {
                // Any failure in this flow is only logged.
                FunctionHelp.Log("OrderRDetail", err.Message);
            }
        }

        /// <summary>
        /// 查询、重算邻接牙
        /// </summary>
        public void refProj()
        {
            // Empties the view model's buckets and temporary lists, redraws, clears patient_name,
            // reloads through GetDetail, then redraws the four boxes from the fresh data.
            myvm.jtB1 = new Dictionary<string, ArrayList>
                {
                    { "AB", new ArrayList()},
                    { "CD", new ArrayList()}
                };
            myvm.jtB0 = new Dictionary<string, ArrayList>
                {
                    { "AB", new ArrayList()},
                    { "CD", new ArrayList()}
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
        private void OnExit(object sender, RoutedEventArgs e)
        {
            // Relative folder "OrderImg\<OId>"; for status "2" with that folder present, images
            // are rerun before closing.
            var mypath = "OrderImg\\" + myvm.OId;
            if (myvm.OrderUpdate.status == "2" && System.IO.Directory.Exists(mypath))
            {
                RunPic(myvm.OId, myvm.OrderUpdate.nopic_mark);
            }
            CloseDeal();
        }

        public void CloseDeal()
        {
            // Closes the crop popup first, then this window.
            FunctionHelp.CloseOpen("PopCropPg"); this.Close();
        }
        private void FetchData(object sender, RoutedEventArgs e)
        {
            if (myvm == null) { return; }
            FunctionHelp.CloseOpen("FetchDataPg");
            // The owner is the sender itself when it is a Window, otherwise the window containing
            // it.
            FetchData myradio = new FetchData(myvm.OrderUpdate.patient_name, myvm.FileKs);
            if (sender is Window)
            {
                myradio.Owner = (Window)sender;
            }
            else
            {
                myradio.Owner = ((DependencyObject)sender).GetParentObject<Window>();
            }
            myradio.ShowDialog();
            if (!string.IsNullOrEmpty(myradio.RetMsg))
            {
                // RetMsg is split on ";" and needs at least two parts: [0] becomes PlatType and
                // [1] is saved through SaveKs; for example, "p;k" sets PlatType "p" and saves "k".
                // The dialog's Files then replace FileKs.
                ArrayList ret = myradio.RetMsg.f_split(";");
                if (ret.Count > 1)
                {
                    myvm.PlatType = ret[0].ToString();
                    myvm.SaveKs(ret[1].ToString());
                    myvm.FileKs = myradio.Files;
                }
            }
            myradio.Close();
            myradio = null;
        }
        public void FetchDataOld(object sender, RoutedEventArgs e)
        {
            if (myvm == null) { return; }
            FunctionHelp.CloseOpen("FetchDataPg");
            // Older fetch flow: any non-null RetMsg is taken whole as PlatType.
            FetchDataBak myradio = new FetchDataBak(myvm.OrderUpdate.patient_name);
            if (sender is Window)
            {
                myradio.Owner = (Window)sender;
            }
            else
            {
                myradio.Owner = ((DependencyObject)sender).GetParentObject<Window>();
            }
            myradio.ShowDialog();
            if (myradio.RetMsg != null)
            {
                myvm.PlatType = myradio.RetMsg;
            }
            myradio.Close();
            myradio = null;
        }
        private void hideDel(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // On mouse leave, the last child Button (the delete button) collapses to width 0 when
            // there is more than one button; showDel restores it to 22.
            List<Button> mydelbtn = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender);
            if (mydelbtn.Count > 1)
            {
                mydelbtn[mydelbtn.Count - 1].Width = 0;
            }
        }
        private void showDel(object sender, System.Windows.Input.MouseEventArgs e)
        {
            List<Button> mydelbtn = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender);
            if (mydelbtn.Count > 1)
            {
                mydelbtn[mydelbtn.Count - 1].Width = 22;
            }
        }
        private void addReturn(object sender, RoutedEventArgs e)
        {
            try
            {
                // When hosted in a Chat window, the chat's Main window becomes the host and the
                // chat closes; this window closes even if opening the return form fails.
                Window MainWinNew = this.myPageW;
                if (myPageW is Chat)
                {
                    MainWinNew = (Main)(myPageW as Chat).MainWin;
                    myPageW.Close();
                }
                OrderReturn myQry = new OrderReturn(myvm.OrderUpdate.is_return, MainWinNew);

                FunctionHelp.showInfo2(myQry, MainWinNew);
            }
            catch (Exception) { }
            CloseDeal();
        }
        private void PopComm_Click(object sender, RoutedEventArgs e)
        {
            PopComm.IsOpen = true;
        }
        private void SetMsg(object sender, RoutedEventArgs e)
        {
            // Appends the phrase stored in the button's Tag, with a leading space, then closes the
            // phrase popup.
            txtAuditMsg.Text += " " + (sender as Button).Tag.ToString();
            PopComm.IsOpen = false;
        }
        private void GoPunish(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("PunishPg");
            // Opens the Punish form for this order with its illegal_design value, after closing
            // any existing one.
            Punish repeat = new Punish(myvm.OId, myvm.OrderSave.illegal_design, "0");
            FunctionHelp.showInfo2(repeat, myPageW);
        }
        /// <summary>
        /// 医院需求
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClinicDemand(object sender, RoutedEventArgs e)
        {
            // Viewing the clinic demand counts as reading it, so GoAudit no longer shows the
            // notice.
            readed = 1;
            PopClinicDemand.IsOpen = true;
        }
        /// <summary>
        /// 打开Context
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenContext(object sender, RoutedEventArgs e)
        {
            Button mybtn = (Button)sender;
            if (mybtn == null) { return; }
            // Anchors the button's context menu to the button and opens it on a normal click.
            mybtn.ContextMenu.PlacementTarget = mybtn;
            mybtn.ContextMenu.IsOpen = true;
        }
        private void addProject(object sender, RoutedEventArgs e)
        {
            // Adds materials through addProj, then logs the addition as "name/pos" of the first
            // new item in each group, joined with no separator (for example, "n0/A1n1/C2"). If
            // nothing was added, editOrderPlate is skipped; if it fails, the redraw is skipped.
            List<Material[]> mymats = addProj();
            StringBuilder s = new StringBuilder();
            Material[] objects = null;
            if (mymats[0] != null)
            {
                myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
                objects = (Material[])mymats[0];
                if (objects.Length > 0)
                {
                    s.Append(objects[0].GoodsName + "/" + objects[0].Pos);
                }
            }
            if (mymats[1] != null)
            {
                myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
                objects = (Material[])mymats[1];
                if (objects.Length > 0)
                {
                    s.Append(objects[0].GoodsName + "/" + objects[0].Pos);
                }
            }
            ListBind();
            if (s.ToString() != "" && !myvm.editOrderPlate("添加新项：" + s.ToString()))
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
        private void GoRaw(object sender, RoutedEventArgs e)
        {
            if (FunctionHelp.ActivateOpen("PopRawPg")) { return; }
            // Opens the raw-data popup for the order's hj_id unless one is already open.
            PopRaw myradio = new PopRaw(OId, myvm.OrderUpdate.hj_id);
            FunctionHelp.showInfo2(myradio, this);
        }
        /// <summary>
        /// Closing order: close the raw popup, save a changed remark, rerun images when NeedUp is 1
        /// for fid "12" with a status in the list, then tell the embedded chat with the switching
        /// flag.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            FunctionHelp.CloseOpen("PopRawPg");
            if (OldMsg != null && OldMsg != txtAuditMsg.Text)
            {
                saveMsg(null, null);
            }

            if (myvm.NeedUp == 1)
            {
                FunctionHelp.Log("ReLoadPic", myvm.OrderSave.fid + "/" + myvm.OrderUpdate.status);
                if (myvm.OrderSave.fid == "12" && FunctionHelp.Contain(myvm.OrderUpdate.status, "2,3,31,11,4,5", ","))
                {
                    RunPic(myvm.OId, myvm.OrderUpdate.nopic_mark);
                }
            }
            MyChat.OnExit(switching);
        }
        public void OnRefFC()
        {
            MyChat.OnRefFC();
        }
        private void OnSwitch(object sender, RoutedEventArgs e)
        {
            // Flips Switched between 0 and 1.
            myvm.Switched = myvm.Switched == 0 ? 1 : 0;
        }
        private void GoRevoke(object sender, RoutedEventArgs e)
        {
            // preventSec is called with false before the confirm and with true again when the user
            // cancels or Revoke fails; on success, the crop popup and this window close.
            FunctionHelp.preventSec(sender, false);
            if (FunctionHelp.showConfirm("确定需召回此订单吗？", this) == true && myvm.Revoke())
            {
                FunctionHelp.CloseOpen("PopCropPg");
                Close();
            }
            else
            {
                FunctionHelp.preventSec(sender, true);
            }
        }

        /// <summary>
        /// 订单重传
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReUpfile(object sender, RoutedEventArgs e)
        {
            // Clearing NeedUp first keeps OnClosing from running RunPic again; the success message
            // follows RunPic regardless of its outcome.
            myvm.NeedUp = 0;
            RunPic(myvm.OId, myvm.OrderUpdate.nopic_mark);
            FunctionHelp.ShowMsgBox("重传成功！", 2);
        }

        /// <summary>
        /// 机构信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PopAddr_Click(object sender, RoutedEventArgs e)
        {
            PopAddr.IsOpen = true;
        }

        /// <summary>
        /// 企业信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PopAddl_Click(object sender, RoutedEventArgs e)
        {
            PopAddl.IsOpen = true;
        }

        private void showRaw(object sender, RoutedEventArgs e)
        {
            // The button Tag holds the related order id; "0" means there is none to show.
            var oid = (sender as Button).Tag.ToString();
            if (oid != "0")
            {
                showRight(oid);
            }
        }

        private void Up_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the drag as started from the Up image; DoDragDrop blocks until the drop
            // finishes.
            DownUp = 0;
            Image img = (Image)sender;
            DragDrop.DoDragDrop(img, img.Source, DragDropEffects.Copy);
        }

        private void Up_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DownUp = 0;
                Image img = (Image)sender;
                DragDrop.DoDragDrop(img, img.Source, DragDropEffects.Copy);
            }
        }

        private void Up_Drop(object sender, DragEventArgs e)
        {
            if (DownUp == 1)
            {
                return;
            }
            // Acts only on drags from the Up image and moves the dragged picture under "bs"; the
            // data is looked up by the BitmapFrameDecode format name.
            myvm.MovePic("bs", e.Data.GetData("System.Windows.Media.Imaging.BitmapFrameDecode").ToString());
        }
        private void Down_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the drag as started from the Down image.
            DownUp = 1;
            Image img = (Image)sender;
            DragDrop.DoDragDrop(img, img.Source, DragDropEffects.Copy);
        }

        private void Down_Drop(object sender, DragEventArgs e)
        {
            if (DownUp == 0)
            {
                return;
            }
            // Acts only on drags from the Down image and moves the picture under "qt".
            myvm.MovePic("qt", e.Data.GetData("System.Windows.Media.Imaging.BitmapFrameDecode").ToString());
        }

        /// <summary>
        /// 复制试制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addTest(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same hosting logic as addReturn, but opens OrderBack for this order.
                Window MainWinNew = this.myPageW;
                if (myPageW is Chat)
                {
                    MainWinNew = (Main)(myPageW as Chat).MainWin;
                    myPageW.Close();
                }
                OrderBack myQry = new OrderBack(OId, MainWinNew);

                FunctionHelp.showInfo2(myQry, MainWinNew);
            }
            catch (Exception) { }
            CloseDeal();
        }

        private void toNew(object sender, RoutedEventArgs e)
        {
            // After confirmation, converts the order, refreshes the caller's list when MainWin is
            // an OrderAudit (a failed cast is ignored), closes any "OrderRDetailPg" window and
            // opens OrderDetail for the same order.
            if (FunctionHelp.showConfirm("确定要将此加工单转变成正式订单吗?", this) == true)
            {
                myvm.CvtToNew();
                try
                {
                    OrderAudit OA = ((OrderAudit)MainWin);
                    if (OA != null)
                    {
                        ((OrderAudit)MainWin).DgSearch("");
                    }
                }
                catch (Exception) { }
                FunctionHelp.CloseOpen("OrderRDetailPg");
                OrderDetail myradio = new OrderDetail(myvm.OId, DetailType, "0", myPageW);
                FunctionHelp.showInfo(myradio, this, myPageW);
            }
        }
    }
}
