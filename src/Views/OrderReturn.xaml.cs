/*
 * A WPF window for one order and its return records. It builds an OrderReturnViewModel for the
 * order id and waits for it to finish loading, polling RecoverFlag. It then fills the
 * tooth-position boxes and the address and contact text, and resets the return form. The user can
 * edit two material lists, Jt0Mate and Jt1Mate, through the SelMaterial, SelSys and SelProject
 * dialogs. JtValue picks which list, and which AB/CD position table (jtB0 or jtB1), an action
 * works on. RecoverFlag is shared with the view model: 1 while loading, 2 while drawJt writes
 * text, 0 otherwise. Closing either saves through SaveOrder or leaves without saving.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelroLor.Views
{
    public partial class OrderReturn : Window
    {
        /// <summary>
        /// Order id given to the constructor; it is passed to the view model and to the PopRaw and
        /// Punish windows.
        /// </summary>
        public string OId;
        public string OrderId;
        /// <summary>
        /// Host object. RefPage finds its containing window, and InfoMouseDoubleClick casts it to
        /// OrderAudit to refresh a search.
        /// </summary>
        public object MainWin;
        public string PassFlag;
        private int batDeal;
        /// <summary>
        /// Four-value settings for each list. CollectMat forwards to CollectMate only when the
        /// array for the current side is non-null.
        /// </summary>
        private string[] seted1;
        private string[] seted0;
        public string OldMsg;
        private string beginBtn;
        private string endBtn;
        private Result myres;
        private Canvas mycanvas;
        public Window myPageW;
        private OrderReturnViewModel myvm;
        public int num;
        /// <summary>
        /// Tooth positions per side, split into "AB" and "CD" lists. RecoverSet and RefJtB replace
        /// them, and addProj merges dialog picks into them.
        /// </summary>
        private Tooth[] myTooth;
        private Hashtable myLines;
        private Hashtable myLgs;
        private Hashtable myLge;
        private Dictionary<string, ArrayList> jtB1;
        private Dictionary<string, ArrayList> jtB0;
        private int selTooth;
        private int manualSet;
        /// <summary>
        /// Holds the "1"/other side selector. "1" means Jt1Mate, jtB1 and SelSys; any other value
        /// means Jt0Mate, jtB0 and SelMaterial. drawJt overwrites it, so it ends as "1" after every
        /// four-call redraw.
        /// </summary>
        private int switching { get; set; }
        public string JtValue { get; set; }
        public string LgValue { get; set; }
        /// <summary>
        /// Set to 0 when the loaded user info has a non-empty audit_desc, and back to 1 when the
        /// clinic-demand popup is opened.
        /// </summary>
        private int readed = 1;
        private string hasUped = "0";
        public string DetailType = "1";
        /// <summary>
        /// Set to "0" when the status, company or designer box is double-clicked.
        /// </summary>
        private string audit = "1";

        public OrderReturn(string _OId, object _MainWin)
        {
            // Handlers are attached before InitializeComponent. The double-click handler serves
            // the whole window and looks for the TextBox under the click.
            this.MouseDoubleClick += InfoMouseDoubleClick;
            this.Unloaded += Page_UnLoaded;

            InitializeComponent();
            this.MainWin = _MainWin;
            this.switching = 0;
            this.OId = _OId;

            // RefPage creates the view model and starts RecoverSet. RecoverSet yields first, so
            // the rest of this constructor runs before any loaded data is drawn.
            this.RefPage();
            // Pressing the left button on the grid drags the window. DragMove needs the button
            // held down, which is always the case inside MouseLeftButtonDown.
            this.grid.MouseLeftButtonDown += (o, e) => { this.DragMove(); };
        }
        /// <summary>
        /// Reopens an existing material in the dialog for its side and applies the result.
        /// Cancelling changes nothing. When the dialog's chi_copy is 1, the pick is added as a new
        /// entry; otherwise mydemand is overwritten in place. Callers rebind the lists afterwards.
        /// </summary>
        private void copyProj(Material mydemand)
        {
            string chi_type = "0";
            Nullable<bool> result = null;
            string[] mydata = null;
            string toothes;
            string goods_name;
            string chi_copy="0";
            // The SelSys path never sets chi_type, so it stays "0". Only the SelMaterial path
            // returns early when OrderSave is null.
            if (JtValue == "1")
            {
                SelSys sel1 = new SelSys(myvm.OrderSave, mydemand, 0);
                sel1.Owner = myPageW;
                result = sel1.ShowDialog();
                // Both branches fill the same layout: id, name, plat, model, and an empty fifth
                // slot. SelMaterial supplies "" for plat and model.
                mydata = new string[] { sel1.goods_id, sel1.goods_name, sel1.goods_plat, sel1.goods_model, "" };
                toothes = sel1.toothes;
                goods_name = sel1.goods_name;
                chi_copy = sel1.chi_copy.ToString();
                sel1.Close();
            }
            else
            {
                if (myvm.OrderSave == null)
                {
                    return;
                }
                SelMaterial sel = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                sel.Owner = myPageW;
                result = sel.ShowDialog();
                mydata = new string[] { sel.goods_id, sel.goods_name, "", "", "" };
                toothes = sel.toothes;
                goods_name = sel.goods_name;
                chi_type = sel.chi_type;
                chi_copy = sel.chi_copy.ToString();
                sel.Close();
            }

            // A null or false dialog result, as when the dialog is closed without accepting,
            // leaves the list untouched. The dialog's fields were already read before Close.
            if (result != true)
            {
                return;
            }
            // In copy mode, SetMat receives the chosen teeth and goods. The chi_type from the
            // dialog is then written onto the last element of the list JtValue selects.
            if (chi_copy=="1")
            {
                //增加新的
                myvm.SetMat(toothes, goods_name, 1, JtValue, mydata[0], mydata[1], mydata[2], mydata[3]);
                (JtValue == "1" ? myvm.Jt1Mate : myvm.Jt0Mate).Last().chi_type = chi_type;
                return;
            }
            //更新主体
            mydemand.id = mydata[0];
            mydemand.GoodsName = mydata[1];
            mydemand.Pos = toothes;
            mydemand.chi_type = chi_type;
            mydemand.JtPlat = mydata[2];
            mydemand.JtModel = mydata[3];
        }

        /// <summary>
        /// Opens SelProject in mode 2 and returns a two-element list: Jt0Mate picks first, Jt1Mate
        /// picks second. Either element may be null, and the result is returned whether or not the
        /// dialog was accepted. The dialog's AB/CD positions are merged into jtB0 and jtB1,
        /// creating empty tables when needed. AddRange does not check for positions already
        /// present, unlike RefJtB. The JtB0Dis and JtB1Dis display strings are then rebuilt from
        /// the merged tables.
        /// </summary>
        private List<Material[]>  addProj()
        {
            SelProject sel = new SelProject(null, null, 2, this,myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id);
            sel.Owner = myPageW;
            sel.ShowDialog();

            List<Material[]> result = new List<Material[]>();
            result.Add(sel.Jt0Mate);
            result.Add(sel.Jt1Mate);
            if (jtB0 == null)
            {
                jtB0 = new Dictionary<string, ArrayList>()
                {
                    {"AB",new ArrayList()}
                    ,{"CD",new ArrayList()}
                };
            }
            if (jtB1 == null)
            {
                jtB1 = new Dictionary<string, ArrayList>()
                {
                    {"AB",new ArrayList()}
                    ,{"CD",new ArrayList()}
                };
            }
            if (sel.JtB0 != null)
            {
                jtB0["AB"].AddRange(sel.JtB0["AB"]);
                jtB0["CD"].AddRange(sel.JtB0["CD"]);
            }
            if (sel.JtB1 != null)
            {
                jtB1["AB"].AddRange(sel.JtB1["AB"]);
                jtB1["CD"].AddRange(sel.JtB1["CD"]);
            }
            if (jtB0 != null)
            {
                myvm.JtB0Dis = new List<string>()
                {
                    FunctionHelp.ArrToStr(jtB0["AB"], ",")
                    ,FunctionHelp.ArrToStr(jtB0["CD"], ",")
            };
            }
            if (jtB1 != null)
            {
                myvm.JtB1Dis = new List<string>()
                {
                    FunctionHelp.ArrToStr(jtB1["AB"], ",")
                    ,FunctionHelp.ArrToStr(jtB1["CD"], ",")
                };
            }
            sel.Close();
            return result;
        }

        /// <summary>
        /// Unloading normally tears down the view model. When OpenWin is 1, the flag is consumed
        /// instead and everything is kept. Otherwise the loaded data references are cleared,
        /// RecoverFlag is set back to 1 and DetailType is stored. Dropping myvm makes later
        /// RecoverSet, drawJt and CollectMat calls stop early. Any exception is swallowed.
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
                myvm.DetailType = DetailType;
                myvm = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reuses an existing view model, so calling it again only rewires the window references
        /// and DataContext. RecoverSet is async void and is not awaited, so this returns before the
        /// data is drawn.
        /// </summary>
        public void RefPage()
        {
            if (myvm == null)
            {
                myvm = new OrderReturnViewModel(OId, DetailType);
            }
            myPageW = FunctionHelp.GetWindow((DependencyObject)this.MainWin);
            myvm.myPageW = myPageW;
            myvm.myPageM = this.MainWin;
            myvm.myPage = this;
            this.DataContext = myvm;
            myvm.Loading = 0;
            RecoverSet();
            
        }

        /// <summary>
        /// Copies one display string into its text box. pre "AB" uses index 0 and "CD" uses index 1
        /// of JtB1Dis (side "1") or JtB0Dis (other sides). RecoverFlag is 2 during the write, so
        /// any CollectMat call made meanwhile returns false. An unknown pre writes nothing but
        /// still resets the flag to 0.
        /// </summary>
        private void drawJt(string jtValue, string pre)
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
                        txtZzwzAB.Text = myvm.JtB1Dis[0];
                    }
                    else
                    {
                        txtXfwzAB.Text = myvm.JtB0Dis[0];
                    }
                    break;
                case "CD":
                    if (JtValue == "1")
                    {
                        txtZzwzCD.Text = myvm.JtB1Dis[1];
                    }
                    else
                    {
                        txtXfwzCD.Text = myvm.JtB0Dis[1];
                    }
                    break;
                default:
                    break;
            }
            myvm.RecoverFlag = 0;
        }

        /// <summary>
        /// Waits for the view model to load, then draws the window.
        /// </summary>
        private async void RecoverSet()
        {
            await Task.Yield();
            int wait;
            // Polls every 100 ms while RecoverFlag is 1, for at most 50 rounds (about 5 seconds).
            // It stops early if unloading drops myvm. After the 50th round it carries on even if
            // loading has not finished.
            for (wait=0 ; myvm != null && myvm.RecoverFlag == 1 &&wait < 50; wait++)
            {
                await Task.Delay(100);

            }
            if (myvm == null)
            {
                return;
            }
            // Missing user info is treated as a failed load. The view model's error is shown and
            // the window is closed on the dispatcher.
            if (myvm.MyUserInfo == null)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    FunctionHelp.ShowAlert(myvm.ErrMsg, 2);
                    this.Close();
                });
                return;
            }
            try
            {
                // Remembers the first return record's reason. A null or empty return_list throws,
                // and the exception is ignored, leaving OldMsg unchanged.
                OldMsg = myvm.OrderUpdate.return_list[0].reason;
            }
            catch { 
            }
            if (!string.IsNullOrEmpty(myvm.MyUserInfo.audit_desc))
            {
                readed = 0;
            }
            jtB1 = myvm.jtB1;
            jtB0 = myvm.jtB0;
            // Draws all four position boxes. Because drawJt assigns JtValue, it is "1" when this
            // finishes.
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");

            //文字赋值
            if (myvm.MyUserInfo != null)
            {
                // OrderUpdate.ex_code is shown as an empty string when null.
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
            // addInit runs last and resets the return form fields.
            addInit();
        }

        /// <summary>
        /// On every key release, the dropdown is opened and the view model is queried with the
        /// trimmed combo text.
        /// </summary>
        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            string mystr = (sender as ComboBox).Text.Trim();
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(mystr);

        }

        /// <summary>
        /// The clicked RadioButton's Tag becomes the order status. Clicks are ignored while the
        /// Tag, view model or OrderSave is null.
        /// </summary>
        private void Status_Click(object sender, RoutedEventArgs e)
        {
            if (((RadioButton)sender).Tag != null && myvm != null && myvm.OrderSave != null)
            {
                myvm.OrderSave.status = ((RadioButton)sender).Tag.ToString();
            }
        }

        /// <summary>
        /// Opens the colour/doctor dialog preset with the order's current values, owned by the
        /// window containing sender. It returns false on cancel. On accept, the three values go to
        /// the view model through EditSingle, to the three text boxes and to OrderUpdate, and it
        /// returns true.
        /// </summary>
        private bool selDocCol(DependencyObject sender)
        {
            SelDocCol sel = new SelDocCol(myvm.OrderUpdate.user.id, myvm.OrderUpdate.color, myvm.OrderUpdate.doctor_name, myvm.OrderUpdate.doctor_phone, myvm.OrderUpdate.pro_types);
            sel.Owner = ControlsSearchHelper.GetParentObject<Window>(sender, "");
            Nullable<bool> result = sel.ShowDialog();
            sel.Close();
            if (result != true)
            {
                return false;
            }
            string[] mydata = new string[] { sel.sel_color, sel.doctor_name, sel.doctor_phone };
            myvm.EditSingle(0, mydata, "DocCol");
            this.txtColor.Text = sel.sel_color;
            this.txtDoctor.Text = sel.doctor_name;
            this.txtPhone.Text = sel.doctor_phone;

            myvm.OrderUpdate.color = sel.sel_color;
            myvm.OrderUpdate.doctor_name = sel.doctor_name;
            myvm.OrderUpdate.doctor_phone = sel.doctor_phone;
            return true;
        }
        
        /// <summary>
        /// Double-click editing, available only when UserType is "9".
        /// </summary>
        private void InfoMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (myvm.UserType != "9")
            {
                return;
            }
            // Looks up the visual tree from the clicked element. A click outside any TextBox does
            // nothing.
            DependencyObject parentObject = FunctionHelp.GetParentFromVisualTree<TextBox>(e.OriginalSource);
            if (parentObject == null)
            {
                return;
            }

            TextBox seltxt = (TextBox)parentObject;
            string sname = seltxt.Name;
            string reType = "0";
            string placeHolder = "请输入";
            string mytxt = seltxt.Text;
            Result result = null;
            int i = 0;
            // When FunctionHelp.Contain matches the status against "5,6,7,9", only txtStatus gets
            // past this point.
            if (FunctionHelp.Contain(myvm.OrderUpdate.status, "5,6,7,9", ",") && sname != "txtStatus") {
                return;
            }
            // The status, company and designer boxes mark the audit flag. They raise NeedUp unless
            // the status is "2", and stop here.
            if (sname == "txtStatus" || sname == "txtCompany" || sname == "txtDesignor")
            {
                audit = "0";
                if (myvm.OrderUpdate.status != "2")
                {
                    myvm.NeedUp = 1;
                }
                return;
            }
            if (reType == "0")
            {
                return;
            }
            switch (reType)
            {
                // Case "1" writes the prompt text back into the box and, when the box has a Tag,
                // passes it to setNick with the Tag as key. A prompt with code 0 leaves everything
                // unchanged.
                case "1":
                    result = FunctionHelp.ShowPrompt(placeHolder, mytxt, this);
                    if (result.code == 0)
                    {
                        return;
                    }
                    seltxt.Text = result.data.ToString();
                    if (seltxt.Tag == null)
                    {
                        return;
                    }

                    string keyNick = seltxt.Tag.ToString();
                    myvm.setNick(keyNick, seltxt.Text);
                    break;
                case "2":
                    result = FunctionHelp.ShowPrompt(placeHolder, mytxt, this);
                    if (result.code == 0)
                    {
                        return;
                    }
                    seltxt.Text = result.data.ToString();
                    string[] myAudit = new string[] { seltxt.Text };
                    myvm.EditSingle(i, myAudit, "0");

                    break;
                default:
                    break;
            }

            // Refreshes the host's search. If MainWin is not an OrderAudit, the cast exception is
            // ignored.
            try
            {
                ((OrderAudit)this.MainWin).DgSearch("");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Forwards the current side's positions to the view model's CollectMate. It returns false
        /// while there is no view model or drawJt is running, and true otherwise.
        /// </summary>
        private bool CollectMat(string myVal, int add, int refList)
        {

            if (myvm == null || myvm.RecoverFlag == 2)
            {
                return false;
            }
            if (JtValue == "1")
            {
                if (myVal == "")
                {
                    // An empty myVal becomes the AB positions and the CD positions joined by a
                    // comma. If the result ends in a comma, only AB is used. Example: AB [A1,A2]
                    // with CD empty gives "A1,A2,", which is cut back to "A1,A2".
                    myVal = string.Join(",", (string[])jtB1["AB"].ToArray(typeof(string))) + "," + string.Join(",", (string[])jtB1["CD"].ToArray(typeof(string)));
                    if (myVal.EndsWith(","))
                    {
                        myVal = string.Join(",", (string[])jtB1["AB"].ToArray(typeof(string)));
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
                    myVal = string.Join(",", (string[])jtB0["AB"].ToArray(typeof(string))) + "," + string.Join(",", (string[])jtB0["CD"].ToArray(typeof(string)));
                    if (myVal.EndsWith(","))
                    {
                        myVal = string.Join(",", (string[])jtB0["AB"].ToArray(typeof(string)));
                    }
                }
                if (seted0 != null)
                {
                    myvm.CollectMate(add, JtValue, seted0[0], myVal, seted0[1], seted0[2], seted0[3]);
                }
            }
            // ListBind is skipped when refList is 0 or batDeal is non-zero, but the result is
            // still true.
            if (refList == 0 || batDeal != 0)
            {
                return true;
            }
            ListBind();
            return true;
        }
        /// <summary>
        /// Setting ItemsSource to null first makes each ListBox re-read its array, so edits made in
        /// place to existing Material objects appear. listJt shows Jt1Mate and listMt shows
        /// Jt0Mate.
        /// </summary>
        private void ListBind()
        {
            listJt.ItemsSource = null;
            listJt.ItemsSource = myvm.Jt1Mate;
            listMt.ItemsSource = null;
            listMt.ItemsSource = myvm.Jt0Mate;
        }
        /// <summary>
        /// Applies a SelMaterial result to Jt0Mate. A null mydemand adds a new entry; otherwise the
        /// given entry is updated or removed. Nothing changes unless the dialog returns true.
        /// </summary>
        private void refProject0(SelMaterial mywin, Material? mydemand)
        {

            Nullable<bool> result = mywin.ShowDialog();
            mywin.Close();

            if (result == true)
            {
                int Num = FunctionHelp.ComputeNum(mywin.toothes, "");
                string goods_chi_type = mywin.chi_type;
                // A chi_type of "1" becomes "2" when the goods name has a '-' after its first
                // character. Example: "X-Y" has IndexOf 1, giving "2"; "-XY" has 0, so it stays
                // "1".
                if (goods_chi_type == "1")
                {
                    goods_chi_type = (mywin.goods_name.IndexOf("-") > 0 ? "2" : "1");
                }
                if (mydemand == null)
                {
                    // A new entry with no teeth chosen is dropped. setProject with proid "0"
                    // returns the proid stored on the new Material.
                    if (mywin.toothes == "")
                    {
                        return;
                    }
                    string proid = myvm.setProject("0", "0", mywin.goods_id, Num.ToString(), mywin.toothes, goods_chi_type, "", "");
                    int GoodsNum = FunctionHelp.ComputeNum(mywin.toothes, "");
                    myvm.Jt0Mate = ImTools.ArrayTools.Append(myvm.Jt0Mate, new Material()
                    {
                        id = mywin.goods_id,
                        proid = proid,
                        chi_type = goods_chi_type,
                        Pos = mywin.toothes,
                        GoodsName = mywin.goods_name,
                        GoodsNum = GoodsNum,
                        JtPlat = "",
                        JtModel = "",
                        exclude = "",
                        is_compensate = "0"
                    });
                }
                else
                {
                    //需要先检测是否有该项目
                    if (mywin.toothes == "")
                    {
                        // Clearing all teeth removes the entry. setProject below is still called
                        // with mydemand's proid and Num from the empty tooth string.
                        myvm.Jt0Mate = ImTools.ArrayTools.Remove(myvm.Jt0Mate, mydemand);

                    }
                    else
                    {
                        // Finds the first entry with the same name and position as mydemand before
                        // editing. GoodsNum is recounted with that entry's exclude list, unlike
                        // the new-entry path, which passes "".
                        Material item = ImTools.ArrayTools.FindFirst(myvm.Jt0Mate, delegate (Material item) { return item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos; });
                        if (item != null)
                        {
                            item.Pos = mywin.toothes;
                            item.GoodsName = mywin.goods_name;
                            item.GoodsNum = FunctionHelp.ComputeNum(item.Pos, item.exclude);
                            item.id = mywin.goods_id;
                            item.chi_type = goods_chi_type;
                        }
                    }
                    myvm.setProject("0", mydemand.proid, mywin.goods_id, Num.ToString(), mywin.toothes, goods_chi_type, "", "");

                }
                ListBind();
            }

        }

        /// <summary>
        /// Context-menu actions on a Jt0Mate row, for UserType "9" only. The row's Material is
        /// found through the menu's Button and its ListBoxItem DataContext. The menu item Tag
        /// selects the action: "4" edit, "9" delete, "7" copy or replace, "3" add from SelProject.
        /// </summary>
        private void editProject0(object sender, RoutedEventArgs e)
        {
            if (myvm.UserType != "9")
            {
                return;
            }
            String mytz = ((MenuItem)sender).Tag.ToString();
            Button myBtn = (Button)FunctionHelp.GetParentFromMenu(sender);
            if (myBtn == null)
            {
                return;
            }
            Material mydemand = (Material)((ListBoxItem)ControlsSearchHelper.GetParentObject<ListBoxItem>(myBtn, "")).DataContext;

            switch (mytz)
            {
                case "4":
                    SelMaterial sel = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                    sel.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender, "");
                    refProject0(sel, mydemand);
                    break;
                case "9":
                    myvm.Jt0Mate = ImTools.ArrayTools.Remove(myvm.Jt0Mate, mydemand);

                    ListBind();
                    break;
                case "7":
                    // copyProj chooses its dialog and list by JtValue, so it is forced to the
                    // Jt0Mate side here.
                    JtValue = "0";
                    copyProj(mydemand);
                    ListBind();
                    break;
                case "3":
                    List<Material[]> result1 = addProj();
                    // addProj can return nulls for either list, so only non-null picks are
                    // appended. The Jt1Mate picks go to the other list.
                    if (result1[0] != null)
                    {
                        myvm.Jt0Mate = ImTools.ArrayTools.Append(myvm.Jt0Mate, result1[0]);
                    }
                    if (result1[1] != null)
                    {
                        myvm.Jt1Mate = ImTools.ArrayTools.Append(myvm.Jt1Mate, result1[1]);
                    }
                    ListBind();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same flow as refProject0 for Jt1Mate through SelSys. chi_type is always "0", and the
        /// dialog's plat and model are stored on the entry and sent to setProject.
        /// </summary>
        private void refProject1(SelSys mywin, Material? mydemand)
        {
            Nullable<bool> result = mywin.ShowDialog();
            mywin.Close();
            if (result == true)
            {
                int Num = FunctionHelp.ComputeNum(mywin.toothes, "");

                if (mydemand == null)
                {
                    if (mywin.toothes == "")
                    {
                        return;
                    }
                    string proid = myvm.setProject("1", "0", mywin.goods_id, Num.ToString(), mywin.toothes, "0", mywin.goods_plat, mywin.goods_model);
                    int GoodsNum = FunctionHelp.ComputeNum(mywin.toothes, "");
                    myvm.Jt1Mate = ImTools.ArrayTools.Append(myvm.Jt1Mate, new Material()
                    {
                        id = mywin.goods_id,
                        chi_type = "0",
                        proid = proid,
                        Pos = mywin.toothes,
                        GoodsName = mywin.goods_name,
                        GoodsNum = GoodsNum,
                        JtPlat = mywin.goods_plat,
                        JtModel = mywin.goods_model,
                        exclude = "",
                        is_compensate = "0"
                    });
                }
                else
                {
                    //需要先检测是否有该项目
                    if (mywin.toothes == "")
                    {
                        myvm.Jt1Mate = ImTools.ArrayTools.Remove(myvm.Jt1Mate, mydemand);
                    }
                    else
                    {
                        // Matches on name and position taken before the edit, like refProject0.
                        // The fields are then overwritten, including plat and model.
                        Material item = ImTools.ArrayTools.FindFirst(myvm.Jt1Mate, delegate (Material item) { return item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos; });
                        item.Pos = mywin.toothes;
                        item.GoodsName = mywin.goods_name;
                        item.GoodsNum = FunctionHelp.ComputeNum(item.Pos, item.exclude);
                        item.JtPlat = mywin.goods_plat;
                        item.JtModel = mywin.goods_model;
                        item.id = mywin.goods_id;
                    }
                    myvm.setProject("1", mydemand.proid, mywin.goods_id, Num.ToString(), mywin.toothes, "0", mywin.goods_plat, mywin.goods_model);
                }
                ListBind();
            }

        }

        /// <summary>
        /// Jt1Mate counterpart of editProject0, for UserType "9" only, with Tags "4", "9" and "7".
        /// It has no "3" case.
        /// </summary>
        private void editProject1(object sender, RoutedEventArgs e)
        {
            if (myvm.UserType != "9")
            {
                return;
            }
            String mytz = ((MenuItem)sender).Tag.ToString();

            Button myBtn = (Button)FunctionHelp.GetParentFromMenu(sender);
            if (myBtn == null)
            {
                return;
            }
            Material mydemand = (Material)((ListBoxItem)ControlsSearchHelper.GetParentObject<ListBoxItem>(myBtn, "")).DataContext;

            switch (mytz)
            {
                case "4":
                    SelSys sel = new SelSys(myvm.OrderSave, mydemand, 1);
                    sel.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender, "");
                    refProject1(sel, mydemand);
                    break;
                case "9":
                    myvm.Jt1Mate = ImTools.ArrayTools.Remove(myvm.Jt1Mate, mydemand);
                    ListBind();
                    break;
                case "7":
                    // Forces the Jt1Mate side so copyProj opens SelSys.
                    JtValue = "1";
                    copyProj(mydemand);

                    ListBind();
                    break;
                default:
                    break;
            }
        }
        #region 原料工单
        /// <summary>
        /// 获取原料使用情况，只能查看
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GoRaw(object sender, RoutedEventArgs e)
        {
            // When FunctionHelp.ActivateOpen returns true for "PopRawPg", no new window is
            // created. Otherwise PopRaw opens for this order and OrderUpdate.hj_id over the host
            // window.
            if (FunctionHelp.ActivateOpen("PopRawPg"))
            {
                return;
            }
            FunctionHelp.showInfo2(new PopRaw(OId, myvm.OrderUpdate.hj_id),myPageW);
        }

        #endregion

        //重做
        public void refProj()
        {
            // Resets the view model's position tables and cleared lists before reloading. drawJt
            // reads JtB0Dis and JtB1Dis, not these tables, so each redraw shows whatever display
            // strings the view model holds at that moment.
            myvm.jtB1 = new Dictionary<string, ArrayList>()
            {
                {"AB",new ArrayList()}
                ,{"CD",new ArrayList()}
            };
            myvm.jtB0 = new Dictionary<string, ArrayList>()
            {
                {"AB",new ArrayList()}
                ,{"CD",new ArrayList()}
            };
            myvm.OrderSaveTmp.jt1Mate = null;
            myvm.OrderSaveTmp.jt0Mate =  null;
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");


         
            // patient_name is cleared before GetDetail reloads the order. The boxes are then
            // redrawn, leaving JtValue as "1".
            myvm.OrderSave.patient_name = null;
            myvm.GetDetail();
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");

        }
        /// <summary>
        /// Rebuilds both of this window's position tables from the given lists' Pos strings. The
        /// view model's tables are not touched. A position whose first character is 'A' or 'B' goes
        /// to "AB", and any other goes to "CD". Repeats are added once. Example: Pos "A1,C3,A1"
        /// gives AB [A1] and CD [C3].
        /// </summary>
        public void RefJtB(Material[] jt0Mate, Material[] jt1Mate)
        {
            jtB1 = new Dictionary<string, ArrayList>()
            {
                {"AB",new ArrayList()}
                ,{"CD",new ArrayList()}
            };
            jtB0 = new Dictionary<string, ArrayList>()
            {
                {"AB",new ArrayList()}
                ,{"CD",new ArrayList()}
            };

            foreach (Material demand in jt1Mate)
            {
                foreach (string pos1 in FunctionHelp.f_split(demand.Pos, ","))
                {
                    string abPos = "AB".IndexOf(pos1.Substring(0, 1)) == -1 ? "CD" : "AB";
                    if (!jtB1[abPos].Contains(pos1))
                    {
                        jtB1[abPos].Add(pos1);
                    }
                }
            }
            foreach (Material demand in jt0Mate)
            {
                foreach (string pos1 in FunctionHelp.f_split(demand.Pos, ","))
                {
                    string abPos = "AB".IndexOf(pos1.Substring(0, 1)) == -1 ? "CD" : "AB";
                    if (!jtB0[abPos].Contains(pos1))
                    {
                        jtB0[abPos].Add(pos1);
                    }
                }
            }

        }
        private void OnEdit(object sender, RoutedEventArgs e)
        {
            // The side comes from the button name: "btnEdit1" gives "1". The SelProject mode is 3
            // for side "1" and 4 for any other value.
            JtValue = ((Button)sender).Name.Replace("btnEdit", "");
            string diff = "";
            List<Material[]> jts = null;
            SelProject sel = new SelProject(myvm.OrderSave.jt0Mate, myvm.OrderSave.jt1Mate, JtValue == "1" ? 3 : 4, this, myvm.OrderSave.factory_name, myvm.OrderSave.fid, myvm.OrderSave.clinic_id);
            sel.Owner = myPageW;
            sel.ShowDialog();
            jts = new List<Material[]>() { sel.Jt0Mate, sel.Jt1Mate };
            diff = sel.UpInfor;
            sel.Close();
            // Both lists are replaced with whatever the dialog holds after it closes, accepted or
            // not. The position tables and display strings are then rebuilt from them.
            myvm.Jt0Mate = jts[0];
            myvm.Jt1Mate = jts[1];
            RefJtB(myvm.Jt0Mate, myvm.Jt1Mate);
            if (jtB0 != null)
            {
                myvm.JtB0Dis = new List<string>()
                {
                    FunctionHelp.ArrToStr(jtB0["AB"], ",")
                    ,FunctionHelp.ArrToStr(jtB0["CD"], ",")
                };
            }
            if (jtB1 != null)
            {
                myvm.JtB1Dis = new List<string>()
                {
                    FunctionHelp.ArrToStr(jtB1["AB"], ",")
                    ,FunctionHelp.ArrToStr(jtB1["CD"], ",")
                };
            }

            myvm.OrderSave.jt0Mate = jts[0];
            myvm.OrderSave.jt1Mate = jts[1];
            ListBind();
            // A non-empty UpInfor means the dialog reported a change. NeedUp is raised unless the
            // status is "2", and the boxes are redrawn only when editOrderPlate accepts the change
            // text.
            if (diff != "")
            {
                if (myvm.OrderUpdate.status != "2")
                {
                    myvm.NeedUp = 1;
                }

                if (!myvm.editOrderPlate(diff))
                    return;
                drawJt("0", "AB");
                drawJt("0", "CD");
                drawJt("1", "AB");
                drawJt("1", "CD");


            }

        }
        private async void GoConfirm(object sender, RoutedEventArgs e)
        {
            // SaveOrder returns the id to open next, or "" to stop. In that case the window stays
            // open.
            string needDispachId = myvm.SaveOrder(txtAuditMsg.Text);
            if (needDispachId == "") return;
            if (needDispachId!="" && myvm.UserType == "9")
            {
                FunctionHelp.showInfo2(new OrderRDetail(needDispachId, "1", "0",this.myPageW), this.myPageW);
            }
            // Gives the detail window a second to appear before this window closes.
            await Task.Yield();
            await Task.Delay(1000);
            CloseDeal();
        }
        //不保存退出
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.CloseDeal();
        }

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
            // Opens the data fetch dialog for the patient name and file list. Its RetMsg is copied
            // to PlatType however the dialog was closed.
            FetchData mywin = new FetchData(myvm.OrderUpdate.patient_name, myvm.OrderUpdate.file_ks);
            mywin.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender, "");
            mywin.ShowDialog();
            myvm.PlatType = mywin.RetMsg;
            mywin.Close();
            mywin = null;
        }

        #region 界面美化
        /// <summary>
        /// Hides the last Button inside the hovered element by setting its width to 0 when the
        /// mouse leaves. showDel restores it to 22 on enter. Elements with one button or none are
        /// left as they are.
        /// </summary>
        private void hideDel(object sender, MouseEventArgs e)
        {
            List<Button> bt = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");
            if (bt.Count > 1)
                bt[bt.Count - 1].Width = 0;
        }

        private void showDel(object sender, MouseEventArgs e)
        {
            List<Button> bt = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");
            if (bt.Count > 1)
                bt[bt.Count - 1].Width = 22;
        }

        private void SetMsg(object sender, RoutedEventArgs e)
        {
            // Appends the clicked button's Tag with a leading space and mirrors the text into
            // return_work. Example: "" plus Tag "X" gives " X". The popup is then closed.
            txtAuditMsg.Text += " " + ((Button)(sender as Button)).Tag.ToString();
            myvm.OrderUpdate.return_work = txtAuditMsg.Text;
            this.PopComm.IsOpen = false;
        }
        #endregion
        private void GoPunish(object sender, RoutedEventArgs e)
        {
            // Any open "PunishPg" is closed first, so only one Punish window for this order is
            // shown.
            FunctionHelp.CloseOpen("PunishPg");
            FunctionHelp.showInfo2(new Punish(this.OId, myvm.OrderSave.illegal_design,"0"), this.myPageW);
        }


        /// <summary>
        /// Resets the form for a new return entry. The newest mark is cleared on the first existing
        /// return record, and file lists, express code and ReturnId are emptied. A fresh OrderRet
        /// marked newest "1" is built and followed by existing records, stopping at the first
        /// record whose id is "0". The audit message and return_work are cleared at the end.
        /// </summary>
        private void addInit()
        {
            myvm.AddProject = "0";

            if (myvm == null)
            {
                return;
            }
            if (myvm.OrderUpdate == null || myvm.OrderUpdate.return_list == null)
            {
                return;
            }
            if (myvm.OrderUpdate.return_list.Length > 0)
            {
                myvm.OrderUpdate.return_list[0].newest = null;
            }


            myvm.FileCbct = new File[] { };
            myvm.FileDs = new File[] { };
            myvm.FileKs = new File[] { };
            myvm.FileBs = new File[] { };
            myvm.Ex_code = "";
            myvm.ReturnId = "0";
            //先加一个新的
            OrderRet[] rets = new OrderRet[] { new OrderRet()
            {
                newest = "1",
                oid = myvm.OId,
                file_cbct = new File[] { },
                file_ks = new File[] { },
                file_bs = new File[] { },
                file_ds = new File[] { },
                ex_code = "",
                reason = "",
                desc = ""
            } };
            foreach (OrderRet val in myvm.OrderUpdate.return_list)
            {
                if (val.id == "0")
                {
                    break;
                }
                rets = ImTools.ArrayTools.Append(rets, val);
            }

            txtAuditMsg.Text = "";
            myvm.OrderUpdate.return_work = txtAuditMsg.Text;
        }
        private void PopDistribute_Click(object sender, RoutedEventArgs e)
        {
            this.PopDistribute.IsOpen = true;
        }

        #region 按钮管理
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
            readed = 1;
            this.PopClinicDemand.IsOpen = true;
        }
        private void PopComm_Click(object sender, RoutedEventArgs e)
        {
            this.PopComm.IsOpen = true;
        }

        private void OpenContext(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (button == null)
            {
                return;
            }
            // Anchors the button's context menu to the button so it opens next to it on a normal
            // click.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.IsOpen = true;
        }

        #endregion
        #region 机制明细添加
        private void addProject(object sender, RoutedEventArgs e)
        {
            // Adds projects through SelProject mode 2. For each non-null list, the picks are
            // appended and stored on OrderSave.
            List<Material[]> result1 = addProj();
            StringBuilder addInfo = new StringBuilder();
            Material[] me = null;
            if (result1[0] != null)
            {
                myvm.OrderSave.jt0Mate = ImTools.ArrayTools.Append(myvm.Jt0Mate, result1[0]);
                me = result1[0];
                if(me.Length > 0)
                {
                    // Only the first new item of each list is described, as "name/position". The
                    // two parts are concatenated with no separator, for example "X/A1Y/C2".
                    addInfo.Append(me[0].GoodsName + "/" + me[0].Pos);
                }
            }
            if (result1[1] != null)
            {
                myvm.OrderSave.jt1Mate = ImTools.ArrayTools.Append(myvm.Jt1Mate, result1[1]);
                me = result1[1];
                if (me.Length > 0)
                {
                    addInfo.Append(me[0].GoodsName + "/" + me[0].Pos);
                }
            }

            // ListBind rebinds from myvm.Jt0Mate and Jt1Mate. Nothing is sent to editOrderPlate
            // when no items were added, and in that case the boxes are still redrawn.
            this.ListBind();
            if (addInfo.ToString()!="" && !myvm.editOrderPlate("添加新项：" + addInfo.ToString()))
                return;
            drawJt("0", "AB");
            drawJt("0", "CD");
            drawJt("1", "AB");
            drawJt("1", "CD");

            
        }
        #endregion

        #region 收货地址管理
        private void PopAddr_Click(object sender, RoutedEventArgs e)
        {
            this.PopAddr.IsOpen = true;
        }
        #endregion

        #region 隐藏明细
        private void PopParam2_Click(object sender, RoutedEventArgs e)
        {
            this.PopParam2.IsOpen = true;
        }

        #endregion

        #region 工厂资料
        private void PopAddl_Click(object sender, RoutedEventArgs e)
        {
            this.PopAddl.IsOpen = true;
        }
        #endregion

        private void showRaw(object sender, RoutedEventArgs e)
        {
            // An id of "0" opens no side panel.
            string repId = myvm.OrderUpdate.id;
            if (repId != "0")
            {
                this.showRight(repId);
            }
        }

        /// <summary>
        /// Widens the window to 1600 with a 780-wide side panel, then centres it over the host
        /// window. Example: a host 1920 wide at Left 0 with ActualWidth 1600 gives Left (1920 -
        /// 1600) / 2 + 0 = 160. The OrderDDetail content is moved into myRepeat, and the detail
        /// gets this window so it can call back.
        /// </summary>
        public void showRight(string repId)
        {
            double width = 1600;
            this.Width = width;
            grid.Width = width - 20;
            myBorder.Width = width;
            myRepeat.Width = 780;

            //计算中间弹出
            System.Drawing.Rectangle rect = FunctionHelp.GetWindowRectangle(myPageW);
            double w2 = (rect.Width - this.ActualWidth) / (double)2 + rect.Left;
            double h2 = (rect.Height - this.ActualHeight) / (double)2 + rect.Top;
            this.Left = w2;
            this.Top = h2;


            OrderDDetail tmp = new OrderDDetail(repId, "1", this, this.myPageW,"1");
            myRepeat.Content = tmp.Content;
        }
        /// <summary>
        /// Reverses showRight. It returns to width 800, collapses and empties the side panel, and
        /// recentres with the same formula.
        /// </summary>
        public void closeRepeat()
        {
            double width = 800;
            this.Width = width;
            grid.Width = width - 20;
            myBorder.Width = width;
            myRepeat.Width = 0;
            myRepeat.Content = null;

            //计算中间弹出
            System.Drawing.Rectangle rect = FunctionHelp.GetWindowRectangle(myPageW);
            double w2 = (rect.Width - this.ActualWidth) / (double)2 + rect.Left;
            double h2 = (rect.Height - this.ActualHeight) / (double)2 + rect.Top;
            this.Left = w2;
            this.Top = h2;
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            try
            {
                // Users other than UserType "9" get a fixed height of 730. An exception here, such
                // as a missing view model, is ignored so centring still runs.
                if (myvm.UserType != "9")
                {
                    this.Height = 730;
                }
            }
            catch
            {

            }
            FunctionHelp.SetCenter(this);
        }
    }
}
