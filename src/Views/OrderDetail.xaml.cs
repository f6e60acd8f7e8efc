/*
 * Shows one order's details in a window and lets an auditor edit, audit, split or convert the
 * order. The constructor starts RefPage, which builds an OrderDetailViewModel as DataContext and
 * then starts RecoverSet. RecoverSet waits for the view model's RecoverFlag to leave 1, then fills
 * the tooth-position boxes, the address and contact texts, the crop popup and the duplicate check.
 * Materials live in myvm.Jt0Mate and myvm.Jt1Mate and are edited through the SelMaterial, SelSys
 * and SelProject dialogs. After such an edit, RefJtB rebuilds the jtB0/jtB1 tooth buckets, drawJt
 * writes the display lists into text boxes, and ListBind rebinds listMt and listJt. A suspected
 * duplicate order can be shown in a right-hand pane, and closing the window saves a changed audit
 * message and may rerun the picture software.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Drawing;
using PelroLor.Utils;
using System.Collections.Generic;
using System.Media;
using System.Windows.Controls;
using PelroLor.UserCtrl;
using System.IO;
using PelroLor.ViewModels;
using PelroLor.Models;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using ImTools;
using System.Threading.Tasks;
using System.Threading;
using System.Text;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderDetail.xaml 的交互逻辑
    /// </summary>
    public partial class OrderDetail : Window
    {
        /// <summary>
        /// Order id given to the constructor; it is passed to every child window and popup opened
        /// from here.
        /// </summary>
        public String OId;
        /// <summary>
        /// Filled from the constructor's _chat argument and handed to the view model as its third
        /// argument.
        /// </summary>
        public String OrderId;
        /// <summary>
        /// The page that opened this window. RefPage resolves it to its hosting window, and after
        /// edits it is cast to OrderAudit to refresh that page's search; a failed cast is
        /// swallowed.
        /// </summary>
        public Object MainWin;
        /// <summary>
        /// Set to 0 when the user info carries a non-empty audit_desc, which makes GoAudit show the
        /// notes alert. OnClinicDemand sets it back to 1 once the demand popup has been opened.
        /// </summary>
        private Int32 readed = 1;
        public String PassFlag = null;
        /// <summary>
        /// Audit message as last loaded or saved. saveMsg runs only when txtAuditMsg differs from
        /// it.
        /// </summary>
        public String OldMsg = null;
        /// <summary>
        /// Becomes "1" when RecoverSet finds the derived server file for a fid "12" order. It is
        /// passed to ShowCrop and PopAudit.
        /// </summary>
        private String hasUped = "0";
        public String DetailType = "1";
        /// <summary>
        /// While non-zero, CollectMat skips ListBind.
        /// </summary>
        private Int32 batDeal = 0;
        /// <summary>
        /// "1" for a normal audit. InfoMouseDoubleClick sets it to "0" before calling GoAudit, and
        /// GoAudit resets it to "1" at its end, so the "0" value affects only that one opening.
        /// </summary>
        private String audit = "1";
        /// <summary>
        /// Set to 1 by GoChat just before it closes the window. OnClosing passes the value to
        /// MyChat.OnExit.
        /// </summary>
        private Int32 switching { get; set; }
        /// <summary>
        /// Records which image strip the current drag began in: 0 for the Up strip, 1 for the Down
        /// strip. Each drop handler accepts only drags that began in its own strip.
        /// </summary>
        private Int32 DownUp = 1;
        /// <summary>
        /// Raised to 2 by toReturn when the right-hand order does not cover a tooth, or covers it
        /// with a differently titled project. The 2 then triggers the force-overwrite question.
        /// </summary>
        private Int32 is_cover = 0;
        /// <summary>
        /// "1" selects the Jt1 side (Jt1Mate, jtB1, SelSys, the Zzwz boxes). Any other value
        /// selects the Jt0 side. drawJt, OnEdit, editProject0 and editProject1 all overwrite it.
        /// </summary>
        public String JtValue { get; set; }
        public String LgValue { get; set; }
        /// <summary>
        /// When set, CollectMat passes elements 0 to 3 of the array for the current side to
        /// myvm.CollectMate.
        /// </summary>
        private String[] seted1;
        private String[] seted0;
        private String beginBtn = null;
        private String endBtn = null;
        private Result myres;
        private Canvas mycanvas = null;
        public Window myPageW;
        private OrderDetailViewModel myvm = null;
        public Int32 num;
        private Tooth[] myTooth = null;
        private Hashtable myLines;
        private Hashtable myLgs;
        private Hashtable myLge;
        /// <summary>
        /// Tooth buckets for each side, keyed "AB" and "CD". RefJtB fills them, and CollectMat
        /// reads them to build a full tooth list.
        /// </summary>
        Dictionary<string, ArrayList> jtB1 = null;
        Dictionary<string, ArrayList> jtB0 = null;
        private Int32 selTooth = 0;
        private Int32 manualSet = 0;
        /// <summary>
        /// The detail page whose content is shown in the right-hand pane. toReturn reads its
        /// projects to compare teeth and titles.
        /// </summary>
        private OrderDDetail repOrder = null;
        /// <summary>
        /// The double-click and unload handlers are attached before InitializeComponent. RefPage
        /// runs last, so loading starts only after the fields from the arguments are set.
        /// </summary>
        public OrderDetail(String _OId, String _DetailType, String _chat, Object _MainWin)
        {
            this.MouseDoubleClick += new MouseButtonEventHandler(InfoMouseDoubleClick);
            this.Unloaded += new RoutedEventHandler(this.Page_UnLoaded);
            this.InitializeComponent();
            switching = 0;
            this.MainWin = _MainWin;
            OId = _OId;
            DetailType = _DetailType;
            OrderId = _chat;
            //设置窗体可拖拽
            this.grid.MouseLeftButtonDown += delegate
            {
                // A left button press anywhere on the root grid drags the whole window.
                DragMove();
            };
            RefPage();

        }
        /// <summary>
        /// Copies or replaces one material through a selection dialog: SelSys for the Jt1 side,
        /// SelMaterial for the other. When the dialog reports chi_copy "1", a new entry is added
        /// through SetMat; otherwise the chosen goods overwrite mydemand in place. Callers run
        /// ListBind afterwards because an in-place change keeps the same array.
        /// </summary>
        private void copyProj(Material mydemand)
        {
            // Only SelMaterial returns a chi_type, so the SelSys path keeps "0".
            String chi_type = "0";
            Boolean? bl = null;
            String[] workPro = null;
            String toothes;
            String materialName;
            String chi_copy = "0";
            if (JtValue == "1")
            {
                SelSys subWin = new SelSys(myvm.OrderSave, mydemand, 0);
                subWin.Owner = myPageW;
                bl = subWin.ShowDialog();
                workPro = new string[] { subWin.goods_id, subWin.goods_name, subWin.goods_plat, subWin.goods_model, "" };
                toothes = subWin.toothes;
                materialName = subWin.goods_name;
                chi_copy = subWin.chi_copy.ToString();
                subWin.Close();
            }
            else
            {
                // Unlike the SelSys branch, this branch returns before opening any dialog when
                // there is no OrderSave.
                if (myvm.OrderSave == null)
                {
                    return;
                }
                SelMaterial subWin = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                subWin.Owner = myPageW;
                bl = subWin.ShowDialog();
                workPro = new string[] { subWin.goods_id, subWin.goods_name, "", "", "" };
                toothes = subWin.toothes;
                materialName = subWin.goods_name;
                chi_type = subWin.chi_type;
                chi_copy = subWin.chi_copy.ToString();
                subWin.Close();
            }
            // A cancelled or closed dialog gives false or null, and both leave the material
            // untouched.
            if (bl != true)
            {
                return;
            }
            if (chi_copy == "1")
            {
                // SetMat receives the side, the tooth string and the goods id, name, platform and
                // model. The following line then writes chi_type to the last element of the list
                // for the current side.
                myvm.SetMat(toothes, materialName, 1, JtValue, workPro[0], workPro[1], workPro[2], workPro[3]);
                (JtValue == "1" ? myvm.Jt1Mate : myvm.Jt0Mate)[^1].chi_type = chi_type;
            }
            else
            {
                mydemand.id = workPro[0];
                mydemand.GoodsName = workPro[1];
                mydemand.Pos = toothes;
                mydemand.chi_type = chi_type;
                mydemand.JtPlat = workPro[2];
                mydemand.JtModel = workPro[3];
            }
        }
        /// <summary>
        /// Opens SelProject in mode 2 with no existing materials and appends whatever it returns to
        /// both lists. It then rebuilds the buckets and display strings and runs CheckFlict(9). It
        /// returns the two raw dialog arrays, Jt0 first and Jt1 second, either of which may be
        /// null, so addProject can describe only the newly added items.
        /// </summary>
        private List<Material[]> addProj()
        {
            SelProject proj = new SelProject(null, null, 2, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id);
            proj.Owner = myPageW;
            proj.ShowDialog();
            List<Material[]> ret = new List<Material[]>();
            ret.Add(proj.Jt0Mate);
            ret.Add(proj.Jt1Mate);
            proj.Close();
            if (proj.Jt0Mate != null)
            {
                myvm.Jt0Mate = myvm.Jt0Mate.Append(proj.Jt0Mate);
            }
            if (proj.Jt1Mate != null)
            {
                myvm.Jt1Mate = myvm.Jt1Mate.Append(proj.Jt1Mate);
            }
            // RefJtB always assigns both dictionaries, so the null checks below pass after this
            // call.
            RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
            if (jtB0 != null)
            {
                // Index 0 holds the AB teeth and index 1 the CD teeth, as comma-joined strings;
                // drawJt reads these positions.
                myvm.JtB0Dis = new List<string> { FunctionHelp.ArrToStr(jtB0["AB"],","), FunctionHelp.ArrToStr(jtB0["CD"],",") };
            }
            if (jtB1 != null)
            {
                myvm.JtB1Dis = new List<string> { FunctionHelp.ArrToStr(jtB1["AB"],","), FunctionHelp.ArrToStr(jtB1["CD"],",") };
            }
            myvm.CheckFlict(9);
            return ret;
        }
        #region 页面加载和关闭时
        /// <summary>
        /// An unload while OpenWin is 1 only consumes that flag and keeps all data. Otherwise the
        /// view model's loaded objects are cleared and myvm is dropped. Handlers that check myvm
        /// for null then return early. Any exception here is swallowed.
        /// </summary>
        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (myvm == null) { return; }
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
                this.auditBtns.Visibility = Visibility.Hidden;
                myvm = null;
            }
            catch
            { }
        }
        /// <summary>
        /// Sets up the view model and DataContext synchronously. RecoverSet is started without
        /// being awaited, so the constructor returns while the details are still loading.
        /// </summary>
        public async void RefPage()
        {
            myPageW = FunctionHelp.GetWindow((DependencyObject)MainWin);
            myvm = new OrderDetailViewModel(OId, DetailType, OrderId);
            myvm.myPageM = MainWin;
            myvm.myPage = this;
            this.DataContext = myvm;
            myvm.Loading = 0;
            RecoverSet();
        }
        /// <summary>
        /// Writes one side's AB or CD display text into its box. Side "1" uses the raw JtB1Dis
        /// entry; the other side passes JtB0Dis through lgDis. RecoverFlag is 2 during the write,
        /// so CollectMat, which returns false on 2, ignores changes raised by the text update.
        /// Example: drawJt("1","CD") puts JtB1Dis[1] into txtZzwzCD. The method also leaves JtValue
        /// set to its first argument.
        /// </summary>
        private void drawJt(String jtValue, String pre)
        {
            JtValue = jtValue;
            if (myvm == null) { return; }
            myvm.RecoverFlag = 2;
            switch (pre)
            {
                case "AB":
                    if (JtValue == "1")
                    {
                        txtZzwzAB.Text = myvm.JtB1Dis[0];
                    }
                    else { txtXfwzAB.Text = FunctionHelp.lgDis(myvm.JtB0Dis[0]); }
                    break;
                case "CD":
                    if (JtValue == "1")
                    {
                        txtZzwzCD.Text = myvm.JtB1Dis[1];
                    }
                    else { txtXfwzCD.Text = FunctionHelp.lgDis(myvm.JtB0Dis[1]); }
                    break;
                default:
                    break;
            }
            // The flag is reset to 0 here; an exception in the text assignment would leave it at 2
            // and keep CollectMat disabled.
            myvm.RecoverFlag = 0;
        }

        /// <summary>
        /// 恢复高级设置
        /// </summary>
        private async void RecoverSet()
        {
            // Yielding lets the constructor return and the window show before the wait below
            // starts.
            await Task.Yield();
            int runNum = 0;
            // Polls every 100 ms while the view model still reports RecoverFlag 1, for at most 50
            // rounds, which is about 5 seconds.
            while (myvm != null && myvm.RecoverFlag == 1 && runNum < 50)
            {
                await Task.Delay(100);
                runNum++;
            }
            if (myvm == null)
            {
                return;
            }
            // Missing user info is treated as a failed load: the view model's error text is shown
            // and the window closes through the dispatcher.
            if (myvm.MyUserInfo == null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FunctionHelp.ShowAlert(myvm.ErrMsg,2);
                    this.Close();
                }));
                return;
            }
            if (!String.IsNullOrEmpty(myvm.MyUserInfo.audit_desc))
            {
                readed = 0;
            }
            // Records the loaded audit message as the baseline that saveMsg and OnClosing compare
            // against.
            OldMsg = myvm.OrderUpdate.audit_msg;
            jtB1 = myvm.jtB1;
            jtB0 = myvm.jtB0;
            // Four calls fill all four position boxes. The last call leaves JtValue as "1".
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");
            if (myvm.MyUserInfo != null)
            {
                myvm.AddrDh = "地址：" + myvm.MyUserInfo.address + ";\r\n口扫设备："+ (myvm.MyUserInfo.scan_platform == null ? "" : myvm.MyUserInfo.scan_platform);
            }
            else
            {
                btnAddr.Visibility = Visibility.Hidden;
            }
            if (myvm.MyFactory != null)
            {
                myvm.AddrLx = "联系电话：" + myvm.MyFactory.mobile + ";\r\n客服：" + myvm.MyFactory.customer + ";\r\n联系地址：" + myvm.MyFactory.address;
            }
            else
            {
                btnAddl.Visibility = Visibility.Hidden;
            }
            // The crop popup and the duplicate check run only for the order status codes listed in
            // this string.
            if (FunctionHelp.Contain(myvm.OrderUpdate.status, "2,3,31,11,4,5,6,7", ","))
            {
                // Joins the AB and CD texts with a comma only when CD is non-empty. Example: AB
                // "11,12" with CD "" gives "11,12", and with CD "31" gives "11,12,31".
                String zzInfor = txtZzwzAB.Text.Trim() + (txtZzwzCD.Text.Trim() == "" ? "" : ("," + txtZzwzCD.Text.Trim()));
                String xfInfor = txtXfwzAB.Text.Trim() + (txtXfwzCD.Text.Trim() == "" ? "" : ("," + txtXfwzCD.Text.Trim()));
                // Waits one second at a time until the bound patient name has appeared in its text
                // box.
                while (txt_patient_name.Text == "")
                {
                    await Task.Delay(1000);
                }
                // For fid "12" orders with files, the first file path with "list" replaced by
                // "list2" is checked on the server, and hasUped records the result.
                if (myvm.OrderUpdate.fid == "12" && myvm.OrderUpdate.file_pro != null && myvm.OrderUpdate.file_pro.Length > 0)
                {
                    String tmp = myvm.OrderUpdate.file_pro[0].filepath.Replace("list","list2");
                    if (tmp != "" && FunctionHelp.CheckServerFile(tmp))
                    {
                        hasUped = "1";
                    }
                }
                String status = myvm.OrderUpdate.status_name;
                // The implant line is included only when zzInfor is non-empty; the restoration
                // line is always included.
                FunctionHelp.ShowCrop("患者：" + txt_patient_name.Text, (zzInfor == "" ? "" : ("种植牙位：" + FunctionHelp.getReg(zzInfor) + "\r\n")) + "修复牙位：" + FunctionHelp.getReg(xfInfor), OId, hasUped, myvm.OrderUpdate.has_check);
                // IndexOf equal to 0 means the status name starts with this text. The duplicate
                // check then runs after a 600 ms pause.
                if (status.IndexOf("审核中") == 0)
                {
                    await Task.Delay(600);
                    checkRepeat();
                }                
            }
        }
        #endregion

        #region 是否重复
        /// <summary>
        /// OrderUpdate.is_repeat holds the id of the suspected original order; empty or "0" means
        /// there is none. If the user agrees, that order opens in the right-hand pane. For type "1"
        /// orders its id is also stored in RetTo.
        /// </summary>
        private void checkRepeat()
        {
            String RepeatId = "0";
            if (myvm!=null && myvm.OrderUpdate != null && !String.IsNullOrEmpty(myvm.OrderUpdate.is_repeat)&&myvm.OrderUpdate.is_repeat!="0")
            {
                if (FunctionHelp.showConfirm("该订单疑似重复，现在查看原订单吗?",this) == true)
                {
                    RepeatId = myvm.OrderUpdate.is_repeat;
                }
            }
            if (RepeatId != "0")
            {
                showRight(RepeatId);
                if (myvm.OrderUpdate.type == "1")
                {
                    myvm.RetTo = RepeatId;
                }
            }
        }
        #endregion

        #region 运行图片软件
        /// <summary>
        /// 运行图片软件
        /// </summary>
        /// <param name="_OId"></param>
        public void RunPic(String _OId,String _nopicsm)
        {
            if (myPageW != null)
            {
                MainViewModel mvm = (myPageW as Main).DataContext as MainViewModel;
                mvm.RunPic(_OId, _nopicsm);
            }
        }
        #endregion

        #region 显示临时加工单
        /// <summary>
        /// Widens the window to 1600 to show another order alongside this one. The grid keeps 10
        /// units of margin on each side, and the right-hand pane gets 780. The window is re-centred
        /// on the host window's rectangle. Example: host Left 100 and Width 1920 with ActualWidth
        /// 1600 gives Left (1920-1600)/2+100 = 260.
        /// </summary>
        public void showRight(String repId)
        {
            double newWidth = 1600;
            this.Width = newWidth;
            this.grid.Width = newWidth - 10*2;
            this.myBorder.Width = newWidth;
            this.myRepeat.Width = 780;
            Rectangle bounds = FunctionHelp.GetWindowRectangle(myPageW);
            double left = (bounds.Width - this.ActualWidth) / 2 + bounds.Left;
            double top = (bounds.Height - this.ActualHeight) / 2 + bounds.Top;
            this.Left = left;
            this.Top = top;
            // Only the Content of the new OrderDDetail is placed in the pane. The page object
            // itself is kept in repOrder so toReturn can reach its DataContext.
            this.repOrder = new OrderDDetail(repId, "1",this,myPageW,"1");
            this.myRepeat.Content = this.repOrder.Content;
        }
        /// <summary>
        /// Reverses showRight: the window returns to width 800, the pane is collapsed to width 0
        /// and emptied, and the window is re-centred.
        /// </summary>
        public void closeRepeat()
        {
            double newWidth = 800;
            this.Width = newWidth;
            this.grid.Width = newWidth - 10 * 2;
            this.myBorder.Width = newWidth;
            this.myRepeat.Width = 0;
            this.myRepeat.Content = null;
            Rectangle bounds = FunctionHelp.GetWindowRectangle(myPageW);
            double left = (bounds.Width - this.ActualWidth) / 2 + bounds.Left;
            double top = (bounds.Height - this.ActualHeight) / 2 + bounds.Top;
            this.Left = left;
            this.Top = top;
        }
        #endregion

        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            // Each key release opens the drop-down and asks the view model for clinics matching
            // the trimmed text.
            String keyw = (sender as ComboBox).Text.Trim();
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(keyw);
        }

        #region 前往设置状态
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag carries the status code, and that code is written straight
            // into OrderSave.status.
            if (((sender as RadioButton).Tag != null) && (myvm != null) && (myvm.OrderSave != null))
            {
                myvm.OrderSave.status = (sender as RadioButton).Tag.ToString();
            }
        }
        #endregion

        #region 前往聊天窗口
        /// <summary>
        /// 前往聊天窗口
        /// 2022/6/16
        /// </summary>
        private void GoChat(object sender, RoutedEventArgs e)
        {
            // switching must be 1 before Close so OnClosing passes it to MyChat.OnExit. Existing
            // chat windows are closed first, so only the new Chat window stays open.
            switching = 1;
            FunctionHelp.CloseOpen("ChatPg");
            FunctionHelp.CloseOpen("ChatMiniPg");
            FunctionHelp.showInfo2(new Chat(this.OId, myvm.OrderUpdate.is_testr, myvm.OrderUpdate.is_return, myPageW), myPageW);
            FunctionHelp.CloseOpen("PopCropPg");
            this.Close();
        }
        #endregion

        #region 
        /// <summary>
        /// Lets the user pick colour, doctor and phone in SelDocCol and returns false on cancel. On
        /// confirm the three values are saved with EditSingle(0, ..., "DocCol") and mirrored into
        /// the text boxes and OrderUpdate. The chat side is then refreshed and NeedUp is set.
        /// </summary>
        private Boolean selDocCol(DependencyObject sender)
        {
            SelDocCol subWin = new SelDocCol(myvm.OrderUpdate.user.id,myvm.OrderUpdate.color, myvm.OrderUpdate.doctor_name, myvm.OrderUpdate.doctor_phone,myvm.OrderUpdate.pro_types);
            subWin.Owner = ControlsSearchHelper.GetParentObject<Window>(sender);
            Boolean? bl = subWin.ShowDialog();
            subWin.Close();
            if (bl != true)
            {
                return false;
            }
            String[] _myVal = new String[] { subWin.sel_color, subWin.doctor_name, subWin.doctor_phone };
            myvm.EditSingle(0, _myVal, "DocCol");
            txtColor.Text = subWin.sel_color;
            txtDoctor.Text = subWin.doctor_name;
            txtPhone.Text = subWin.doctor_phone;
            myvm.OrderUpdate.color = subWin.sel_color;
            myvm.OrderUpdate.doctor_name = subWin.doctor_name;
            myvm.OrderUpdate.doctor_phone = subWin.doctor_phone;
            OnRefFC();
            myvm.NeedUp = 1;
            return true;
        }
        /// <summary>
        /// 点击要修改的数据
        /// </summary>
        private void InfoMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (myvm.UserType != "9")
            {
                return;
            }
            DependencyObject dr = e.OriginalSource.GetParentFromVisualTree<TextBox>();
            if (dr == null)
            {
                return;
            }
            if (ControlsSearchHelper.GetParentObject<Frame>(dr) != null)
            {
                return;
            }
            if (myvm.CheckFlict(1))
            {
                return;
            }
            TextBox txt = (TextBox)dr;
            String textName = txt.Name;
            String _type = "0";
            String _flag = "0";
            String _prompt = "请输入";
            String _val = txt.Text;
            Result rm = null;
            String _title = "";
            String _label = "";
            String _selectitem = "";
            ArrayList subitem;
            Int32 ttype = 0;
            // Orders in the status codes listed here accept only a status change.
            if (FunctionHelp.Contain(myvm.OrderUpdate.status, "5,6,7,9", ",") && textName != "txtStatus")
            {
                return;
            }
            switch (textName)
            {
                case "txtOperator":
                    _type = "1";
                    _prompt += "市场团队昵称：";
                    break;
                case "txtUserInfo":
                    _type = "1";
                    _prompt += "送件单位昵称：";
                    break;
                case "txt_patient_name":
                    _type = "2";
                    _prompt += "患者姓名：";
                    ttype = 0;
                    myvm.NeedUp = 1;
                    break;


                case "txtRetType":
                    _type = "4";
                    _flag = "2";
                    myvm.NeedUp = 1;
                    break;
                case "txtStatus":
                    _type = "4";
                    _flag = "1";
                    break;
                case "txtDoctor":
                case "txtColor":
                    selDocCol(sender as DependencyObject);
                    myvm.NeedUp = 1;
                    return;
                case "txtDesignor":
                case "txtCompany":
                    this.audit = "0";
                    GoAudit(null, null);
                    myvm.NeedUp = 1;
                    return;
                default:
                    break;
            }
            // A text box name not listed above leaves _type at "0", and nothing is edited.
            if (_type == "0")
            {
                return;
            }
            switch (_type)
            {
                case "1":
                    rm = FunctionHelp.ShowPrompt(_prompt, _val,this);
                    // code 0 means the prompt was cancelled.
                    if (rm.code == 0)
                    {
                        return;
                    }
                    else
                    {
                        txt.Text = rm.data.ToString();
                        // Without a Tag only the displayed text changes. With one, the Tag string
                        // goes to setNick together with the new nickname.
                        if (txt.Tag == null)
                        {
                            return;
                        }
                        String jtStr = txt.Tag.ToString();
                        myvm.setNick(jtStr, txt.Text);
                    }
                    break;
                case "2":
                    rm = FunctionHelp.ShowPrompt(_prompt, _val,this);
                    if (rm.code == 0)
                    {
                        return;
                    }
                    else
                    {
                        txt.Text = rm.data.ToString();
                        String[] MyVal0 = new String[] { txt.Text };
                        myvm.EditSingle(ttype, MyVal0, "0");
                        myvm.NeedUp = 1;
                    }
                    break;
                case "4":
                    switch (_flag)
                    {
                        case "1":
                            _title = "状态";
                            ttype = 8;
                            _val = myvm.OrderUpdate.status;
                            _selectitem = myvm.OrderUpdate.status_name;
                            rm = FunctionHelp.ShowRadio(_flag, _title, _val, _selectitem, _label,this);
                            break;
                        case "2":
                            _title = "订单类型";
                            ttype = 3;
                            _val = myvm.OrderUpdate.type;
                            _selectitem = myvm.OrderUpdate.type=="1"?"全流程":"仅设计";
                            // When is_test is neither "0" nor "1", only the order type is offered.
                            // Otherwise a two-field radio also asks the trial flag, with options
                            // "0" and "1".
                            if (myvm.OrderUpdate.is_test != "0" && myvm.OrderUpdate.is_test != "1")
                            {
                                rm = FunctionHelp.ShowRadio(_flag, _title, _val, _selectitem, _label,this);
                            }
                            else
                            {
                                rm = FunctionHelp.ShowRadio2(new String[] { "sys_order_type", "" }, new String[] {_title,"是否试戴" }, new String[] { myvm.OrderUpdate.type,myvm.OrderUpdate.is_test }, new String[] { _selectitem, (myvm.OrderUpdate.is_test == "0" ? "否" : "是") }, new String[] { "", "0,1|否,是" },this);
                            }
                            break;
                        default:
                            break;
                    }

                    if (rm.code == 0)
                    {
                        return;
                    }
                    // The radio result lists the chosen value at index 0 and its label at index 1.
                    // The two-field form also returns the trial value at index 2.
                    subitem = (ArrayList)rm.data;
                    String[] MyVal = new String[] { subitem[0].ToString() };
                    if (_flag == "2")
                    {
                        // Replaces the label after the dash in the displayed text. Example:
                        // "(X—Y)" splits into "X" and "Y)"; the ")" is dropped and "Y" is replaced
                        // by the new label.
                        txt.Text = txt.Text.Replace(FunctionHelp.f_split(txt.Text, "—")[1].ToString().Replace(")", ""), subitem[1].ToString());
                        // Only the two-field dialog returns more than three items. The trial flag
                        // is saved with EditSingle(17) only when it changed, and its suffix is
                        // inserted before the closing bracket or removed.
                        if (subitem.Count > 3)
                        {
                            if (subitem[2].ToString() != myvm.OrderUpdate.is_test)
                            {
                                myvm.EditSingle(17, new String[] { subitem[2].ToString() });
                                if (subitem[2].ToString() == "0")
                                {
                                    myvm.OrderUpdate.is_test = "0";
                                    txt.Text = txt.Text.Replace(FunctionHelp.GetTestName("1", myvm.OrderUpdate.is_testr, "—") + ")", ")");
                                }
                                else
                                {
                                    myvm.OrderUpdate.is_test = "1";
                                    txt.Text = txt.Text.Replace(")", FunctionHelp.GetTestName("1", myvm.OrderUpdate.is_testr, "—") + ")");
                                }
                                myvm.checkByStatus();
                            }
                        }
                    }
                    else
                    {
                        txt.Text = subitem[1].ToString();
                        // A status choice updates OrderUpdate locally and re-evaluates the
                        // dependent state before the value is saved below.
                        myvm.OrderUpdate.status = subitem[0].ToString();                        
                        myvm.checkByStatus();
                    }
                    // Saves the main choice with ttype 3 for the order type or 8 for the status.
                    myvm.EditSingle(ttype, MyVal);
                    // A status change alone does not mark the order for picture re-upload on
                    // close.
                    if (_title != "状态")
                    {
                        myvm.NeedUp = 1;
                    }
                    break;
                default:
                    break;

            }
            // Refreshes the opener's search when the opener is an OrderAudit page. Any other
            // opener makes the cast throw, and the exception is swallowed.
            try
            {
                OrderAudit orderAudit = (OrderAudit)MainWin;
                orderAudit.DgSearch("");
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region 批量调整配件
        /// <summary>
        /// Applies the seted0 or seted1 settings to a tooth list for the current side and returns
        /// false only when skipped. It is skipped while there is no view model or while drawJt is
        /// writing (RecoverFlag 2).
        /// </summary>
        private Boolean CollectMat(String myVal, Int32 add, Int32 refList)
        {
            if (myvm == null || myvm.RecoverFlag == 2)
            {
                return false;
            }
            if (JtValue == "1")
            {
                if (myVal == "")
                {
                    // An empty myVal means every tooth on this side: AB teeth, a comma, then CD
                    // teeth. When CD is empty the result ends with a comma, so only the AB join is
                    // used. Example: AB [11,12] with CD [] gives "11,12," and then "11,12".
                    myVal = String.Join(",", (String[])jtB1["AB"].ToArray(typeof(string)))
                    + "," + String.Join(",", (String[])jtB1["CD"].ToArray(typeof(string)));
                    if (myVal.EndsWith(","))
                    {
                        myVal = String.Join(",", (String[])jtB1["AB"].ToArray(typeof(string)));
                    }
                }
                if (seted1 != null)
                {
                    myvm.CollectMate(add, JtValue, seted1[0], myVal, seted1[1], seted1[2], seted1[3]);
                }
            }
            else
            {
                if (myVal == "")
                {
                    myVal = String.Join(",", (String[])jtB0["AB"].ToArray(typeof(string)))
                    + "," + String.Join(",", (String[])jtB0["CD"].ToArray(typeof(string)));
                    if (myVal.EndsWith(","))
                    {
                        myVal = String.Join(",", (String[])jtB0["AB"].ToArray(typeof(string)));
                    }
                }
                if (seted0 != null)
                {
                    myvm.CollectMate(add, JtValue, seted0[0], myVal, seted0[1], seted0[2], seted0[3]);
                }
            }
            // Rebinding happens only when the caller asks for it and no batch run has batDeal set.
            if (refList != 0 && batDeal == 0)
            {
                ListBind();
            }
            return true;
        }
        #endregion

        #region 绑定listbox
        /// <summary>
        /// Setting ItemsSource to null first makes each ListBox re-read the array. This matters
        /// when items were changed in place and the array reference is the same.
        /// </summary>
        private void ListBind()
        {
            listJt.ItemsSource = null;
            listJt.ItemsSource = myvm.Jt1Mate;
            listMt.ItemsSource = null;
            listMt.ItemsSource = myvm.Jt0Mate;
        }
        #endregion

        #region 添加主件
        /// <summary>
        /// Shows the SelMaterial dialog and, on confirm, adds, updates or removes a Jt0 material. A
        /// new item is first registered with setProject using proid "0", and the returned id is
        /// stored on it. An existing item is updated by setProject with its own proid. An empty
        /// tooth selection removes an existing item, and for a new item it adds nothing.
        /// </summary>
        private void refProject0(SelMaterial mywin, Material mydemand)
        {
            Boolean? bl = mywin.ShowDialog();
            mywin.Close();
            if (bl == true)
            {
                Int32 numt = FunctionHelp.ComputeNum(mywin.toothes);
                String mychitype = mywin.chi_type;
                // A chi_type of "1" is refined by the goods name. Example: "A-B" has "-" at index
                // 1 and gives "2"; "AB" or "-A" give "1".
                if (mychitype == "1")
                {
                    mychitype = mywin.goods_name.IndexOf("-") > 0 ? "2" : "1";
                }
                if (mydemand == null)
                {
                    if (mywin.toothes == "")
                    {
                        return;
                    }
                    //增加新项
                    String myProId = myvm.setProject("0", "0", mywin.goods_id, numt.ToString(), mywin.toothes, mychitype, "", "");
                    Int32 myNum = FunctionHelp.ComputeNum(mywin.toothes);
                    myvm.Jt0Mate = myvm.Jt0Mate.Append(new Material
                    {
                        id = mywin.goods_id,
                        proid = myProId,
                        chi_type = mychitype,
                        Pos = mywin.toothes,
                        GoodsName = mywin.goods_name,
                        GoodsNum = myNum,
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
                        //删除项目
                        myvm.Jt0Mate = ArrayTools.Remove<Material>(myvm.Jt0Mate, mydemand);
                    }
                    else
                    {
                        // The entry to change is matched by name and position rather than by
                        // reference. GoodsNum is recomputed with the item's exclude list.
                        Material obj = ArrayTools.FindFirst<Material>(myvm.Jt0Mate, _ => _.GoodsName == mydemand.GoodsName && _.Pos == mydemand.Pos);
                        if (obj != null)
                        {
                            obj.Pos = mywin.toothes;
                            obj.GoodsName = mywin.goods_name;
                            obj.GoodsNum = FunctionHelp.ComputeNum(obj.Pos, obj.exclude);
                            obj.id = mywin.goods_id;
                            obj.chi_type = mychitype;
                        }
                    }
                    myvm.setProject("0", mydemand.proid, mywin.goods_id, numt.ToString(), mywin.toothes, mychitype, "", "");
                }
                ListBind();
            }
        }
        /// <summary>
        /// Handles the context menu of a Jt0 item. The menu's button leads to the ListBoxItem whose
        /// DataContext is the Material. Tag "4" edits it, "9" removes it from the local list, "7"
        /// copies it and "3" adds new items through SelProject.
        /// </summary>
        private void editProject0(object sender, RoutedEventArgs e)
        {
            if (myvm.UserType != "9")
            {
                return;
            }
            String _tag = (sender as MenuItem).Tag.ToString();
            Button addButton = (Button)FunctionHelp.GetParentFromMenu(sender);
            if (addButton == null)
            {
                return;
            }
            Material mydemand = (Material)ControlsSearchHelper.GetParentObject<ListBoxItem>(addButton).DataContext;
            switch (_tag)
            {
                case "4":
                    SelMaterial subWin = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                    subWin.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
                    refProject0(subWin, mydemand);
                    break;
                case "9":
                    // Removal only changes the local array and does not call setProject.
                    myvm.Jt0Mate = ArrayTools.Remove<Material>(myvm.Jt0Mate, mydemand);
                    ListBind();
                    break;
                case "7":
                    JtValue = "0";
                    copyProj(mydemand);
                    ListBind();
                    break;
                case "3"://添加新项；
                    addProj();
                    ListBind();
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region 添加副件
        /// <summary>
        /// Does the same for the Jt1 side through SelSys. chi_type is always "0", and the platform
        /// and model are stored along with the goods.
        /// </summary>
        private void refProject1(SelSys mywin, Material mydemand)
        {
            Boolean? bl = mywin.ShowDialog();
            mywin.Close();
            if (bl == true)
            {
                Int32 num = FunctionHelp.ComputeNum(mywin.toothes);
                if (mydemand == null)
                {
                    if (mywin.toothes == "")
                    {
                        return;
                    }
                    //增加新项
                    String myProId = myvm.setProject("1", "0", mywin.goods_id, num.ToString(), mywin.toothes, "0", mywin.goods_plat, mywin.goods_model);
                    Int32 myNum = FunctionHelp.ComputeNum(mywin.toothes);
                    myvm.Jt1Mate = myvm.Jt1Mate.Append(new Material
                    {
                        id = mywin.goods_id,
                        chi_type = "0",
                        proid = myProId,
                        Pos = mywin.toothes,
                        GoodsName = mywin.goods_name,
                        GoodsNum = myNum,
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
                        //删除项目
                        myvm.Jt1Mate = ArrayTools.Remove<Material>(myvm.Jt1Mate, mydemand);
                    }
                    else
                    {
                        Material obj = ArrayTools.FindFirst<Material>(myvm.Jt1Mate, _ => _.GoodsName == mydemand.GoodsName && _.Pos == mydemand.Pos);
                        obj.Pos = mywin.toothes;
                        obj.GoodsName = mywin.goods_name;
                        obj.GoodsNum = FunctionHelp.ComputeNum(obj.Pos, obj.exclude);
                        obj.JtPlat = mywin.goods_plat;
                        obj.JtModel = mywin.goods_model;
                        obj.id = mywin.goods_id;
                    }
                    myvm.setProject("1", mydemand.proid, mywin.goods_id, num.ToString(), mywin.toothes, "0", mywin.goods_plat, mywin.goods_model);
                }
                ListBind();
            }
        }
        /// <summary>
        /// Same menu handling as editProject0 for Jt1 items, without the "3" add option.
        /// </summary>
        private void editProject1(object sender, RoutedEventArgs e)
        {
            if (myvm.UserType != "9")
            {
                return;
            }
            String _tag = (sender as MenuItem).Tag.ToString();
            Button addButton = (Button)FunctionHelp.GetParentFromMenu(sender);
            if (addButton == null)
            {
                return;
            }
            Material mydemand = (Material)ControlsSearchHelper.GetParentObject<ListBoxItem>(addButton).DataContext;
            switch (_tag)
            {
                case "4":
                    SelSys subWin = new SelSys(myvm.OrderSave, mydemand, 1);
                    subWin.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
                    refProject1(subWin, mydemand);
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
                default:
                    break;
            }
        }
        #endregion
        /// <summary>
        /// Opens the audit popup for this order. A true CheckFlict(1) stops it. An edited but
        /// unsaved audit message is saved silently first. If a PopAudit is already open, it is
        /// brought forward and nothing else happens.
        /// </summary>
        private void GoAudit(object sender, RoutedEventArgs e)
        {
            if (myvm.CheckFlict(1))
            {
                return;
            }
            if (OldMsg != null && OldMsg != txtAuditMsg.Text)
            {
                saveMsg(null, null);
            }
            if (FunctionHelp.ActivateOpen("PopAuditPg"))
            {
                return;
            }
            // The confirmations run only for a normal audit started from a button: sender is
            // non-null and audit is "1".
            if (this.audit == "1" && sender != null)
            {
                if (myvm.OrderUpdate.type == "2")
                {
                    // When a type "2" order is confirmed, its fid is forced to "0" and saved with
                    // SaveSingle(7). When not confirmed, the type reverts to "1", the type label
                    // is rebuilt and saved with SaveSingle(3), and the audit is abandoned.
                    if (FunctionHelp.showConfirm("请再次确定该订单为【仅设计】吗?",this) == true)
                    {
                        if (myvm.OrderUpdate.fid != "0")
                        {
                            myvm.OrderUpdate.fid = "0";
                            myvm.SaveSingle(7, "0");
                        }
                    }
                    else
                    {
                        myvm.OrderUpdate.type = "1";
                        myvm.RetType = "(正做件—"+ (myvm.OrderUpdate.type == "1"?"全流程":"仅设计") + FunctionHelp.GetTestName(myvm.OrderUpdate.is_test, myvm.OrderUpdate.is_testr, "—")+")";
                        myvm.SaveSingle(3, "1");
                        return;
                    }
                }
                if (this.readed == 0)
                {
                    FunctionHelp.ShowAlert("审核注意事项：" + this.txtAuditDesc.Text, 30);
                }
                // With no scan files the user must confirm. Answering no stops the audit, but a
                // null result goes on.
                if (myvm.FileKs.Length == 0)
                {
                    bool? result = FunctionHelp.showConfirm("注意！系统发现无口扫数据，是否通过？",this);
                    if (result == false)
                    {
                        return;
                    }
                }
                myvm.NeedUp = 0;
            }
            // yjFlag becomes "0" when the serialized Jt1 materials contain the listed goods text,
            // or when pro_types contains either listed category word. Otherwise it stays "1".
            String yjFlag = "1";
            String myVal = "";
            if (myvm.Jt1Mate != null)
            {
                myVal = FunctionHelp.SerializeObject(myvm.Jt1Mate);
            }
            if (myVal.IndexOf("成品基台") >= 0)
            {
                yjFlag = "0";
            }
            else
            {
                String pro_types = "";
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
                    yjFlag = "0";
                }

            }
            try
            {
                FunctionHelp.showInfo2(new PopAudit(this.OId, this, "0", myvm.OrderUpdate.fid, myvm.OrderUpdate.sid, myvm.OrderUpdate.status, myvm.OrderUpdate.uid, this.audit, myvm.OrderUpdate.type, yjFlag, myvm.FileKs.Length, this.hasUped), myPageW);
            }
            catch (Exception)
            {

            }
            // Restores the normal audit mode after a double-click-triggered call.
            this.audit = "1";
        }

        private void GoReturn(object sender, RoutedEventArgs e)
        {
            // Brings an open PopReturn forward instead of opening a second one.
            if (FunctionHelp.ActivateOpen("PopReturnPg"))
            {
                return;
            }
            FunctionHelp.showInfo2(new PopReturn(this.OId, myvm.OrderUpdate), myPageW);
        }
        #region 配送信息
        private void PopDistribute_Click(object sender, RoutedEventArgs e)
        {
            // This handler and the three below only open their popup.
            PopDistribute.IsOpen = true;
        }
        #endregion

        #region 特殊需求
        private void PopDemand_Click(object sender, RoutedEventArgs e)
        {
            PopDemand.IsOpen = true;
        }
        #endregion

        #region 加工参数
        private void PopParam_Click(object sender, RoutedEventArgs e)
        {
            PopParam.IsOpen = true;
        }
        #endregion

        #region 实时需求
        private void PopParam2_Click(object sender, RoutedEventArgs e)
        {
            PopParam2.IsOpen = true;
        }
        #endregion

        #region 修改批注
        /// <summary>
        /// Toggles EditMsg between "1" and "0". The button is dimmed to 0.3 while editing is on and
        /// shown fully while in query mode.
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
        /// Saves the audit message. A null sender means a silent call from GoAudit or OnClosing, so
        /// no message boxes appear. It does nothing when the text equals OldMsg or OrderUpdate is
        /// gone.
        /// </summary>
        private void saveMsg(object sender, RoutedEventArgs e)
        {
            if (this.OldMsg == this.txtAuditMsg.Text)
            {
                if (sender != null)
                {
                    FunctionHelp.ShowMsgBox("信息并未发生变化！", 2);
                }
                return;
            }
            if (myvm.OrderUpdate == null)
            {
                if (sender != null)
                {
                    FunctionHelp.ShowMsgBox("订单信息变化！请关闭并重新进入！", 2);
                }
                return;
            }
            // NeedUp is set before the save attempt, whatever the outcome.
            myvm.NeedUp = 1;
            String[] MyVal0 = new String[] { this.txtAuditMsg.Text };
            Int32 retVal = 0;
            try
            {
                retVal = myvm.EditSingle(9, MyVal0);
            }
            catch (Exception ex)
            {
                if (sender != null)
                {
                    FunctionHelp.ShowMsgBox("保存失败！" + ex.Message, 2);
                }
                return;
            }
            // Only a result of 1 moves the new text into txt_audit_msg, OldMsg and OrderUpdate.
            // Results 0 and -1 report failure, and any other value is ignored.
            if (retVal == 1)
            {
                if (sender != null)
                {
                    FunctionHelp.ShowMsgBox("保存成功！", 2);
                }
                txt_audit_msg.Text = this.txtAuditMsg.Text;
                this.OldMsg = this.txtAuditMsg.Text;
                myvm.OrderUpdate.audit_msg = this.OldMsg;
            }
            if (retVal == 0 || retVal == -1)
            {
                if (sender != null)
                {
                    FunctionHelp.ShowMsgBox("保存失败！请核实备注真实改动！", 2);
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds both sides' tooth buckets from the materials' Pos strings. Teeth starting with
        /// A or B go to "AB" and all others to "CD". Duplicates are dropped and first-seen order is
        /// kept. Example: Pos "A1,C3" and "A1" give AB [A1] and CD [C3]. A null material array
        /// leaves that side's buckets empty.
        /// </summary>
        public void RefJtB(Material[] jt0Mate, Material[] jt1Mate)
        {
            // Dictionary<"AB", ArrayList> 创建一个空的字典实例
            jtB1 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            jtB0 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            if (jt1Mate != null)
            {
                foreach (Material mate in jt1Mate)
                {
                    foreach (String curTooth in FunctionHelp.f_split(mate.Pos))
                    {
                        String curKey = ("AB".IndexOf(curTooth.Substring(0, 1)) == -1) ? "CD" : "AB";
                        if (!jtB1[curKey].Contains(curTooth))
                        {
                            jtB1[curKey].Add(curTooth);
                        }
                    }
                }
            }
            if (jt0Mate != null)
            {
                foreach (Material mate in jt0Mate)
                {
                    foreach (String curTooth in FunctionHelp.f_split(mate.Pos))
                    {
                        String curKey = ("AB".IndexOf(curTooth.Substring(0, 1)) == -1) ? "CD" : "AB";
                        if (!jtB0[curKey].Contains(curTooth))
                        {
                            jtB0[curKey].Add(curTooth);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The button name after "btnEdit" picks the side: "btnEdit1" gives "1". SelProject gets
        /// the current lists in mode 3 for Jt1 or mode 4 for Jt0, and its results replace both
        /// lists, null included. A non-empty UpInfor is sent to editOrderPlate, and the boxes are
        /// redrawn on success; otherwise only CheckFlict(9) runs. Exceptions are logged and
        /// dropped.
        /// </summary>
        private void OnEdit(object sender, RoutedEventArgs e)
        {
            try
            {
                JtValue = ((Button)sender).Name.Replace("btnEdit", "");
                String upInfor = "";
                List<Material[]> jtArr = null;
                // OrderSave is synced first so the dialog starts from the lists currently shown.
                myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
                myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
                SelProject proj = new SelProject(myvm.OrderSave.jt0Mate, myvm.OrderSave.jt1Mate, JtValue == "1" ? 3 : 4, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id);
                proj.Owner = myPageW;
                proj.ShowDialog();
                jtArr = new List<Material[]>();
                jtArr.Add(proj.Jt0Mate);
                jtArr.Add(proj.Jt1Mate);
                upInfor = proj.UpInfor;
                proj.Close();
                myvm.Jt0Mate = jtArr[0];
                myvm.Jt1Mate = jtArr[1];
                RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
                if (jtB0 != null)
                {
                    myvm.JtB0Dis = new List<string> { FunctionHelp.ArrToStr(jtB0["AB"],","), FunctionHelp.ArrToStr(jtB0["CD"],",") };
                }
                if (jtB1 != null)
                {
                    myvm.JtB1Dis = new List<string> { FunctionHelp.ArrToStr(jtB1["AB"],","), FunctionHelp.ArrToStr(jtB1["CD"],",") };
                }
                myvm.OrderSave.jt0Mate = jtArr[0];
                myvm.OrderSave.jt1Mate = jtArr[1];
                ListBind();
                if (upInfor != "")
                {
                    myvm.NeedUp = 1;
                    if (!myvm.editOrderPlate(upInfor))
                    {
                        return;
                    }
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
            catch (Exception ex)
            {
                FunctionHelp.Log("OrderDetail", ex.Message);
            }
        }
        /// <summary>
        /// Reloads the order after a structural change such as a split. The view-model buckets and
        /// temporary lists are cleared and the boxes redrawn, patient_name is cleared, GetDetail
        /// reloads, and the boxes are redrawn again.
        /// </summary>
        public void refProj()
        {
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
        #region 退出订单
        private void OnExit(object sender, RoutedEventArgs e)
        {
            // The folder is a relative path, so it resolves against the process's current
            // directory. The picture software runs only for status "2" orders whose image folder
            // exists.
            String path = @"OrderImg\" + myvm.OId;
            if (myvm.OrderUpdate.status == "2" && Directory.Exists(path))
            {
                RunPic(myvm.OId,myvm.OrderUpdate.nopic_mark);
            }
            CloseDeal();

        }
        /// <summary>
        /// Closes the crop popup before this window.
        /// </summary>
        public void CloseDeal()
        {
            FunctionHelp.CloseOpen("PopCropPg");
            this.Close();
        }
        #endregion

        #region 导入数据
        /// <summary>
        /// Opens a single FetchData dialog for the patient's scan files. Its RetMsg is split on
        /// ";": the first part becomes PlatType, the second goes to SaveKs, and the dialog's file
        /// list replaces FileKs. Fewer than two parts change nothing.
        /// </summary>
        private void FetchData(object sender, RoutedEventArgs e)
        {
            if (myvm == null) { return; }
            FunctionHelp.CloseOpen("FetchDataPg");
            FetchData mydialog = new FetchData(myvm.OrderUpdate.patient_name, myvm.FileKs);
            // The dialog's owner is the sender itself when it is a window, or else the window that
            // contains it.
            if (sender is Window)
            {
                mydialog.Owner = (Window)sender;
            }
            else
            {
                mydialog.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
            }
            mydialog.ShowDialog();
            if (!String.IsNullOrEmpty(mydialog.RetMsg))
            {
                ArrayList infor = FunctionHelp.f_split(mydialog.RetMsg,";");
                if (infor.Count > 1)
                {
                    myvm.PlatType = infor[0].ToString();
                    myvm.SaveKs(infor[1].ToString());
                    myvm.FileKs = mydialog.Files;
                }
            }
            mydialog.Close();
            mydialog = null;
        }
        /// <summary>
        /// Older import path: the dialog's RetMsg is taken whole as PlatType.
        /// </summary>
        public void FetchDataOld(object sender, RoutedEventArgs e)
        {
            if (myvm == null) { return; }
            FunctionHelp.CloseOpen("FetchDataPg");
            FetchDataBak mydialog = new FetchDataBak(myvm.OrderUpdate.patient_name);
            if (sender is Window)
            {
                mydialog.Owner = (Window)sender;
            }
            else
            {
                mydialog.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
            }
            mydialog.ShowDialog();
            if (mydialog.RetMsg != null)
            {
                myvm.PlatType = mydialog.RetMsg;
            }
            mydialog.Close();
            mydialog = null;
        }
        #endregion
        #region 添加配体按钮
        /// <summary>
        /// Hides the grid's last button, the delete button, by setting its width to 0 when the
        /// pointer leaves. showDel restores it to 22 on enter. Grids with a single button are left
        /// alone.
        /// </summary>
        private void hideDel(object sender, MouseEventArgs e)
        {
            List<Button> allButtons = ControlsSearchHelper.GetChildObjects<Button>(sender as Grid);
            if (allButtons.Count > 1)
            {
                allButtons[allButtons.Count - 1].Width = 0;
            }
        }
        private void showDel(object sender, MouseEventArgs e)
        {
            List<Button> allButtons = ControlsSearchHelper.GetChildObjects<Button>(sender as Grid);
            if (allButtons.Count > 1)
            {
                allButtons[allButtons.Count - 1].Width = 22;
            }
        }
        #endregion
        #region 补件需求
        /// <summary>
        /// When the host is a Chat window, the OrderReturn window is opened under Chat's main
        /// window instead and the chat is closed. Errors are swallowed, and this window closes in
        /// every case.
        /// </summary>
        private void addReturn(object sender, RoutedEventArgs e)
        {
            try
            {
                Window subWinDeal = myPageW;
                if (myPageW is Chat)
                {
                    subWinDeal = (Main)(myPageW as Chat).MainWin;
                    myPageW.Close();
                }
                FunctionHelp.showInfo2(new OrderReturn(this.OId, subWinDeal), subWinDeal);
            }
            catch (Exception)
            {

            }
            CloseDeal();
        }
        #endregion

        #region 转返工单
        /// <summary>
        /// Converts this order into a return of the order in the right-hand pane after
        /// confirmation. Each of this order's teeth is checked against the other order's projects.
        /// The first tooth that is not covered, or is covered by a project with another title, sets
        /// is_cover to 2 and ends all three loops.
        /// </summary>
        private void toReturn(object sender, RoutedEventArgs e)
        {
            if (FunctionHelp.showConfirm("确定要将此加工单转变成右侧加工单的返工单吗?",this) != true)
            {
                return;
            }
            if (repOrder != null)
            {
                Project[] repP = (repOrder.DataContext as OrderDDetailViewModel).OrderUpdate.project;
                foreach (Project subPro in myvm.OrderUpdate.project)
                {
                    foreach (String tooth in FunctionHelp.f_split(subPro.tooth,","))
                    {
                        if (String.IsNullOrEmpty(tooth))
                        {
                            continue;
                        }
                        ArrayList teeth = new ArrayList();
                        // A range containing "-" is expanded into single teeth through refExc
                        // before checking.
                        if (tooth.IndexOf("-") > 0)
                        {
                            teeth = FunctionHelp.f_split(FunctionHelp.refExc(tooth,"E1"));
                        }
                        else
                        {
                            teeth.Add(tooth);
                        }
                        foreach (String tmpt in teeth)
                        {
                            // The first character is the quadrant and the second is parsed as the
                            // tooth number. Example: "A3" checks checkIns("A", project tooth, 3,
                            // 3).
                            var num = int.Parse(tmpt.Substring(1,1));
                            //是否不一致
                            if (repP.FindFirst(_=>FunctionHelp.checkIns(tmpt.Substring(0, 1),_.tooth,num,num) != "-1")==null)
                            {
                                is_cover = 2;
                                break;
                            }
                            else if (repP.FindFirst(_ => FunctionHelp.checkIns(tmpt.Substring(0, 1),_.tooth, num, num) != "-1").title != subPro.title)
                            {
                                is_cover = 2;
                                break;
                            }
                        }
                        if (is_cover == 2)
                        {
                            break;
                        }
                    }
                    if (is_cover == 2)
                    {
                        break;
                    }
                }
            }
            // IsCover is 1 only when a mismatch was found and the user agreed to overwrite. The
            // conversion runs either way, and the side pane closes.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Boolean? bl = false;
                if (is_cover == 2)
                {
                    bl = FunctionHelp.showConfirm("品相不一致，若确需转换，系统将提取原订单项目，强制覆盖吗?",this);
                }
                if (bl == true)
                {
                    myvm.IsCover = 1;
                }
                else
                {
                    myvm.IsCover = 0;
                }
                myvm.CvtToRet();
                this.closeRepeat();
            }));//强制覆盖，主配体同步，设定为1；
            try
            {
                OrderAudit orderAudit = (OrderAudit)MainWin;
                if (orderAudit != null)
                {
                    orderAudit.DgSearch("");
                }
            }
            catch (Exception)
            {

            }
            // Closes the open OrderDetailPg windows and shows the converted order in an
            // OrderRDetail window.
            FunctionHelp.CloseOpen("OrderDetailPg");
            FunctionHelp.showInfo(new OrderRDetail(myvm.OId,DetailType,"0",myPageW),this,myPageW);
        }
        #endregion
        #region 批量调整
        private void PopComm_Click(object sender, RoutedEventArgs e)
        {
            PopComm.IsOpen = true;
        }
        #endregion

        #region 常用批注内容
        private void SetMsg(object sender, RoutedEventArgs e)
        {
            // Appends the button's stored phrase after a space. Nothing is saved until saveMsg
            // runs.
            txtAuditMsg.Text = txtAuditMsg.Text + " " + (sender as Button).Tag.ToString();
            PopComm.IsOpen = false;
        }
        #endregion

        #region 惩罚单
        /// <summary>
        /// 前往惩罚单
        /// 2022/6/16
        /// </summary>
        private void GoPunish(object sender, RoutedEventArgs e)
        {
            // Any open Punish window is closed before a new one opens for this order.
            FunctionHelp.CloseOpen("PunishPg");
            FunctionHelp.showInfo2(new Punish(myvm.OId, myvm.OrderSave.illegal_design, "0"), myPageW);
        }
        #endregion

        #region 医院需求
        private void OnClinicDemand(object sender, RoutedEventArgs e)
        {
            // Opening the clinic demand counts as reading the notes, so GoAudit no longer shows
            // the notes alert.
            readed = 1;
            PopClinicDemand.IsOpen = true;
        }
        #endregion

        #region 打开右键菜单
        private void OpenContext(object sender, RoutedEventArgs e)
        {
            Button mybtn = (Button)sender;
            if (mybtn == null)
            {
                return;
            }
            // Anchors the button's context menu to the button so a left click opens it in place.
            mybtn.ContextMenu.PlacementTarget = mybtn;
            mybtn.ContextMenu.IsOpen = true;
        }
        #endregion

        /// <summary>
        /// Adds new items through addProj and describes the first new item of each side as
        /// "name/position". The two descriptions are joined without a separator. The description is
        /// sent to editOrderPlate. On failure the lists are rebound but the position boxes are not
        /// redrawn.
        /// </summary>
        private void addProject(object sender, RoutedEventArgs e)
        {
            List<Material[]> proArr = addProj();
            StringBuilder strBuider = new StringBuilder();
            Material[] tmpMate = null;
            if (proArr[0] != null)
            {
                // OrderSave is synced only for a side the dialog returned.
                myvm.OrderSave.jt0Mate = myvm.Jt0Mate;
                tmpMate = proArr[0];
                if (tmpMate.Length > 0)
                {
                    strBuider.Append(tmpMate[0].GoodsName + "/" + tmpMate[0].Pos);
                }
            }
            if (proArr[1] != null)
            {
                myvm.OrderSave.jt1Mate = myvm.Jt1Mate;
                tmpMate = proArr[1];
                if (tmpMate.Length > 0)
                {
                    strBuider.Append(tmpMate[0].GoodsName + "/" + tmpMate[0].Pos);
                }
            }
            int tlt = 0;
            if (strBuider.ToString() != "")
            {
                if (!myvm.editOrderPlate("添加新项：" + strBuider.ToString()))
                {
                    tlt = 1;
                }
            }
            ListBind();
            if (tlt == 1)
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
            if (FunctionHelp.ActivateOpen("PopRawPg"))
            {
                return;
            }
            // Brings an open PopRaw forward instead of opening another; a new one is owned by this
            // window.
            FunctionHelp.showInfo2(new PopRaw(this.OId, myvm.OrderUpdate.hj_id), this);
        }
        /// <summary>
        /// Closes the raw popup. For a changed fid "12" order in the listed statuses, the picture
        /// software is rerun. The chat side is notified with switching, and an edited audit message
        /// is saved silently.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            FunctionHelp.CloseOpen("PopRawPg");
            if (myvm.NeedUp == 1)
            {
                FunctionHelp.Log("ReLoadPic", myvm.OrderSave.fid + "/" + myvm.OrderUpdate.status);
                if (myvm.OrderSave.fid == "12" && FunctionHelp.Contain(myvm.OrderUpdate.status, "2,3,31,11,4,5", ","))
                {
                    RunPic(myvm.OId, myvm.OrderUpdate.nopic_mark);
                }
            }
            MyChat.OnExit(switching);
            // A null OldMsg becomes "" so an empty text box compares equal. Example: OldMsg null
            // with an empty box gives "" against "", and no save runs.
            if (string.IsNullOrEmpty(this.OldMsg))
            {
                this.OldMsg = "";
            }
            if (this.OldMsg != null && this.OldMsg != this.txtAuditMsg.Text)
            {
                saveMsg(null, null);
            }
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

        #region 召回订单
        private void GoRevoke(object sender, RoutedEventArgs e)
        {
            // The button is disabled during the confirmation. Revoke runs only after a yes,
            // because of the && short-circuit, and the button is re-enabled on a no or a failed
            // revoke.
            FunctionHelp.preventSec(sender, false);
            if (FunctionHelp.showConfirm("确定需召回此订单吗？",this) == true && myvm.Revoke())
            {
                FunctionHelp.CloseOpen("PopCropPg");
                this.Close();
            }
            else
            {
                FunctionHelp.preventSec(sender, true);
            }
        }
        #endregion
        #region 单独补充图片
        private void ReUpfile(object sender, RoutedEventArgs e)
        {
            // NeedUp is cleared so OnClosing does not run the picture software again. The success
            // message does not depend on any result.
            myvm.NeedUp = 0;
            RunPic(myvm.OId, myvm.OrderUpdate.nopic_mark);
            FunctionHelp.ShowMsgBox("重传成功！",2);
        }
        #endregion

        #region 配送地址
        private void PopAddr_Click(object sender, RoutedEventArgs e)
        {
            PopAddr.IsOpen = true;
        }
        #endregion                

        #region 联系方式
        private void PopAddl_Click(object sender, RoutedEventArgs e)
        {
            PopAddl.IsOpen = true;
        }
        #endregion

        #region 查看原始图
        private void showRaw(object sender, RoutedEventArgs e)
        {
            String userPlats = (sender as Button).Tag.ToString();
            // Tag "0" means there is nothing to show; any other Tag is an order id for the
            // right-hand pane.
            if (userPlats != "0")
            {
                showRight(userPlats);
            }
        }
        #endregion
        #region 拖动图片顺序
        private void Up_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DoDragDrop blocks until the drop ends, and DownUp is set first so the drop handlers
            // know where the drag began.
            DownUp = 0;
            System.Windows.Controls.Image img = (System.Windows.Controls.Image)sender;
            DragDrop.DoDragDrop(img, img.Source, DragDropEffects.Move);
        }
        private void Up_Drop(object sender, DragEventArgs e)
        {
            if (DownUp == 1)
            {
                return;
            }
            // The dropped image source's string form is passed to MovePic with the "bs" group. The
            // Down strip uses "qt".
            myvm.MovePic("bs", e.Data.GetData("System.Windows.Media.Imaging.BitmapFrameDecode").ToString());
        }
        private void Down_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DownUp = 1;
            System.Windows.Controls.Image img = (System.Windows.Controls.Image)sender;
            DragDrop.DoDragDrop(img, img.Source, DragDropEffects.Move);
        }
        private void Down_Drop(object sender, DragEventArgs e)
        {
            if (DownUp == 0)
            {
                return;
            }
            myvm.MovePic("qt", e.Data.GetData("System.Windows.Media.Imaging.BitmapFrameDecode").ToString());
        }
        private void Preivew(object sender, RoutedEventArgs e)
        {
            // Reads the Tag and shows a notice without opening any preview.
            String filename = (sender as Button).Tag.ToString();
            FunctionHelp.ShowMsgBox("此功能正建设中！", 2);
        }
        #endregion

        #region 补扫需求
        /// <summary>
        /// Same flow as addReturn, opening an OrderBack window instead of OrderReturn.
        /// </summary>
        private void addTest(object sender, RoutedEventArgs e)
        {
            try
            {
                Window subWinDeal = myPageW;
                if (myPageW is Chat)
                {
                    subWinDeal = (Main)(myPageW as Chat).MainWin;
                    myPageW.Close();
                }
                FunctionHelp.showInfo2(new OrderBack(this.OId, subWinDeal), subWinDeal);
            }
            catch (Exception)
            {

            }
            CloseDeal();
        }
        #endregion
        #region 分单
        /// <summary>
        /// Splits the clicked project into its own order after confirmation. The TextBlock's Tag
        /// carries the id; a missing Tag shows a notice instead. Handled stops the click from
        /// bubbling, and the order is reloaded and the lists rebound in both cases.
        /// </summary>
        private void SetFactory(object sender, MouseButtonEventArgs e)
        {
            if (FunctionHelp.showConfirm("确定将此项目分离吗?", this) == false)
            {
                return;
            }
            TextBlock mytxt = (TextBlock)sender;
            if (mytxt.Tag == null)
            {
                FunctionHelp.ShowMsgBox("请重新打开此订单分离！", 2);
            }
            else
            {
                String oid = mytxt.Tag.ToString();
                myvm.SplitOrder(oid);
            }
            e.Handled = true;
            this.refProj();
            ListBind();
        }
        #endregion
    }

}
