/*
 * Implements a WPF tooth-chart editor where the user picks tooth positions, groups them into
 * ranges and attaches chosen goods to them. It keeps two parallel sets of state, selected by
 * JtValue: "1" uses jtB1, seted1, Jt1Mate and listJt, and "0" uses jtB0, seted0, Jt0Mate and
 * listMt. A position is a quadrant letter A–D plus a digit 1–8 (for example "A3"), a range is five
 * characters such as "A3-B2", and each jaw keeps a comma list in txtXfwzAB or txtXfwzCD. Typing,
 * clicking, dragging and context-menu actions all edit those boxes; setJtAll turns user edits into
 * drawing calls (dealTooth, DrawTooth, DrawLine) and jtB updates, while CollectMat and the view
 * model turn positions into Material rows. Code that writes the boxes itself sets myvm.RecoverFlag
 * nonzero first and back to 0 afterwards, so setJtAll only resyncs the dictionaries instead of
 * redrawing. GoStep/GoStepD move between steps, check selections, merge adjacent teeth into ranges
 * through CheckLg and finally raise SaveData.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using PelroLor.Models;
using System.Collections;
using PelroLor.ViewModels;
using PelroLor.Utils;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using System.Text.Json;
using System.Text;
using System.Timers;
using PelroLor.Views;
using ImTools;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// AddProject.xaml 的交互逻辑
    /// </summary>
    public partial class AddProject : UserControl
    {
        /// <summary>
        /// Position or range picked while the tooth context menu opened; LgDealDetail reads it to
        /// know which range to split apart or which candidate range to create.
        /// </summary>
        private string ContextRes;
        /// <summary>
        /// While nonzero, CollectMat still updates the view model but skips ListBind, so a loop
        /// over many teeth rebinds the lists only once, when the loop resets this to 0 before its
        /// last call.
        /// </summary>
        private int batDeal = 0;
        /// <summary>
        /// Current pick on the "1" side as {id, name, plat, model, uniid}; index 4 is matched
        /// against Material.uniid in ListBind to find the row to reselect after a rebind.
        /// </summary>
        private string[] seted1;
        /// <summary>
        /// Current pick on the "0" side in the same five-slot layout; dialogs fill slot 4 with an
        /// HHmmss time stamp, and editProject fills it with the edited row's uniid.
        /// </summary>
        private string[] seted0;
        /// <summary>
        /// Category-level item picked in SelMat modes 8 and 9, laid out as {id, name, "", "",
        /// stamp}; CheckSpec adds it as a spec when no row has that name yet.
        /// </summary>
        private string[] seted2;
        /// <summary>
        /// Holds seted0 or seted1 while SelMat runs, so the previous pick can be put back when the
        /// new pick is only needed through retInfor.
        /// </summary>
        private string[] setedtmp;
        /// <summary>
        /// Set to 1 when GoStepD receives step 13 and to 0 for any other step.
        /// </summary>
        private int OnlyJt = 0;
        private Canvas mycanvas;
        private Window myPageW;
        /// <summary>
        /// Chooses the state set every handler works on: "1" for jtB1/seted1/Jt1Mate, "0" for
        /// jtB0/seted0/Jt0Mate; GoStepD and f_clear_add set it to "1" for step 3 and "0" for step
        /// 4.
        /// </summary>
        public string JtValue = "0";
        public string LgValue = "0";
        private AddProjectViewModel myvm;
        private Material editMat;
        /// <summary>
        /// Every tooth currently drawn as selected, with jt0 and jt1 flags ("1" or "0") telling on
        /// which side it is chosen; DrawTooth keeps it in step with the button images and
        /// ClearTooths empties it.
        /// </summary>
        private Tooth[] myTooth;
        /// <summary>
        /// Link lines drawn by DrawLine, keyed by the Name of the target Lq image, so a second draw
        /// to the same target is skipped and an undraw can find the Line to remove from the canvas.
        /// </summary>
        private Hashtable myLines;
        /// <summary>
        /// Jaw names ("AB", "CD") whose select-all toggle is on; each selAll call adds or removes
        /// its key and acts in the matching direction.
        /// </summary>
        private Hashtable SelAC;
        /// <summary>
        /// Per-jaw entry lists for the "1" side under the keys "AB" and "CD"; null until the first
        /// text change or row edit, and f_clear_add replays these lists to redraw the chart.
        /// </summary>
        private Dictionary<string, ArrayList> jtB1;
        /// <summary>
        /// Same per-jaw lists for the "0" side; lgDis, dealTooth and the drag code only ever grow
        /// ranges from "0"-side teeth.
        /// </summary>
        private Dictionary<string, ArrayList> jtB0;
        int RecoverFlag = 0;
        /// <summary>
        /// Index of the row to reselect after a rebind; ListBind sets it from the current pick's
        /// uniid with 0 as fallback, and editProject moves it forward past rows whose Pos is empty.
        /// </summary>
        int UpIdx;
        /// <summary>
        /// Row button last highlighted by changeBtn; null means no row was chosen yet, which makes
        /// RefBtn start from row 0 and redraw the chart afterwards.
        /// </summary>
        private Button lastBtn;
        /// <summary>
        /// Set by NumChange so the next editProject call returns at once and clears it again.
        /// </summary>
        int numchange = 0;
        /// <summary>
        /// Nonzero tells editProject to redraw the chart with f_clear_add after loading a row;
        /// DealPro stores the row count before a delete here, and editProject resets it to 0.
        /// </summary>
        int beforeDelNum;
        /// <summary>
        /// Host-supplied values; initFC and GoStepD copy ClinicId, Fid and Factory_name into
        /// myvm.OrderSave before a goods dialog opens, and SelMat writes the factory chosen in a
        /// dialog back into Fid and Factory_name.
        /// </summary>
        public static readonly DependencyProperty ClinicIdProperty = DependencyProperty.Register("ClinicId", typeof(string), typeof(AddProject));
        public string ClinicId { get { return (string)GetValue(ClinicIdProperty); } set { SetValue(ClinicIdProperty, value); } }
        public static readonly DependencyProperty FidProperty = DependencyProperty.Register("Fid", typeof(string), typeof(AddProject));
        public string Fid { get { return (string)GetValue(FidProperty); } set { SetValue(FidProperty, value); } }
        public static readonly DependencyProperty Factory_nameProperty = DependencyProperty.Register("Factory_name", typeof(string), typeof(AddProject));
        public string Factory_name { get { return (string)GetValue(Factory_nameProperty); } set { SetValue(Factory_nameProperty, value); } }
        /// <summary>
        /// "1" is handled as a new order (editProject refreshes the host arrays from the view
        /// model, the last "0"-side row cannot be deleted) and "0" as editing one, which enables
        /// limitToothes in checkLq and the chi_type checks in GoStepD.
        /// </summary>
        public static readonly DependencyProperty IsAddProperty = DependencyProperty.Register("IsAdd", typeof(string), typeof(AddProject));
        public string IsAdd { get { return (string)GetValue(IsAddProperty); } set { SetValue(IsAddProperty, value); } }
        /// <summary>
        /// Step number as text; setStep parses it with int.Parse, so it must hold digits by the
        /// time that handler runs.
        /// </summary>
        public static readonly DependencyProperty CurStepProperty = DependencyProperty.Register("CurStep", typeof(string), typeof(AddProject));
        public string CurStep { get { return (string)GetValue(CurStepProperty); } set { SetValue(CurStepProperty, value); } }
        /// <summary>
        /// Material arrays supplied by the host; toMyvm copies them into the view model, and
        /// editProject looks the clicked row up in them by uniid.
        /// </summary>
        public static readonly DependencyProperty Jt1MateProperty = DependencyProperty.Register("Jt1Mate", typeof(Material[]), typeof(AddProject));
        public Material[] Jt1Mate { get { return (Material[])GetValue(Jt1MateProperty); } set { SetValue(Jt1MateProperty, value); } }
        public static readonly DependencyProperty Jt0MateProperty = DependencyProperty.Register("Jt0Mate", typeof(Material[]), typeof(AddProject));
        public Material[] Jt0Mate { get { return (Material[])GetValue(Jt0MateProperty); } set { SetValue(Jt0MateProperty, value); } }
        /// <summary>
        /// Ranges already produced by CheckLg in one pass over the rows, so teeth of a run already
        /// recorded do not emit the range again; GoStep and GoStepD reset it.
        /// </summary>
        private ArrayList ResArr = new ArrayList();
        /// <summary>
        /// Raised with both material arrays, the category and a step number: 1 when going back to
        /// the first step, 5 when the edit is finished.
        /// </summary>
        public delegate void DgRefDelegate(Material[] jt0mate, Material[] jt1mate, string cateName, int step);
        public event DgRefDelegate SaveData;

        /// <summary>
        /// The view model is created and set as DataContext before InitializeComponent, so XAML
        /// bindings find it as the elements are built.
        /// </summary>
        public AddProject()
        {
            this.OnlyJt = 0;
            myvm = new AddProjectViewModel(1, this);
            this.DataContext = myvm;
            InitializeComponent();
        }
        /// <summary>
        /// Sets the category that the step logic branches on; "1", "2", "5" and "17" take separate
        /// paths in GoStepD, SelMatP, CheckSpec and switchlg.
        /// </summary>
        public void SetCateName(string _CateName)
        {
            myvm.CateName = _CateName;
        }
        /// <summary>
        /// Resets one quadrant to the unselected look: positions 1 to 8 get their Teeth0 image and
        /// their Lq marker hidden, then every Line on that quadrant's canvas is removed except the
        /// fixed LqAB and LqCD midline lines.
        /// </summary>
        private void ClearArea(string _area)
        {
            for(int k = 1; k < 9; k++)
            {
                var pos = _area + k.ToString();
                ImageBrush bg = new ImageBrush();
                bg.ImageSource = new BitmapImage(new Uri("Images/Teeth0/T0" + pos + ".png", UriKind.Relative));
                // Buttons are found by name, "Btn" plus the position (e.g. "BtnA3"), and markers
                // by "Lq" plus the position.
                Button btn = ControlsSearchHelper.GetChildObject<Button>(this, "Btn"+pos);
                // A missing button ends the method here, so the canvas cleanup below is skipped as
                // well.
                if (btn == null) { return; }
                btn.Background = bg;
                pos = "Lq" + pos;
                Image lq = ControlsSearchHelper.GetChildObject<Image>(this, pos);
                if (lq != null)
                {
                    lq.Visibility = Visibility.Hidden;
                }
            }
            mycanvas = ControlsSearchHelper.GetChildObject<Canvas>(this, "Canvas" + _area);
            // Walks backwards so removing a child does not shift the children still to be visited.
            for (int i = mycanvas.Children.Count - 1; i >= 0; i--)
            {
                var v = mycanvas.Children[i];
                // The full type name of a line is "System.Windows.Shapes.Line", so IndexOf finds
                // "Line" at a positive index only for Line shapes.
                if (v.GetType().ToString().IndexOf("Line") > 0 && ((Line)v).Name != "LqAB" && ((Line)v).Name != "LqCD")
                {
                    mycanvas.Children.Remove(v);
                }
            }
        }
        /// <summary>
        /// Takes the first Button inside btnCateN1 and hands it to InitCategory with a fixed
        /// category string; nothing happens when no button is found.
        /// </summary>
        private void ClearCateN()
        {
            Button btn = ControlsSearchHelper.GetChildObject<Button>(this.btnCateN1, "");
            if(btn != null)
            {
                myvm.InitCategory(btn, "固定修复");
            }
        }
        /// <summary>
        /// Clears all four quadrants and both midline lines and forgets the drawn state, but leaves
        /// the text boxes, jtB lists and rows untouched, so callers that need a redraw replay jtB
        /// afterwards.
        /// </summary>
        private void ClearTooths()
        {
            ClearArea("A");
            ClearArea("B");
            ClearArea("C");
            ClearArea("D");
            LqAB.Visibility = Visibility.Collapsed;
            LqCD.Visibility = Visibility.Collapsed;
            this.myLines = new Hashtable();
            this.myTooth = new Tooth[0];
        }
        /// <summary>
        /// On mouse enter, widens the second Button found under the sender to 22 so it shows;
        /// hideDel sets it back to 0 on leave, and with fewer than two buttons nothing changes.
        /// </summary>
        private void showDel(object sender, MouseEventArgs e)
        {
            List<Button> lis = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");
            if (lis.Count > 1)
            {
                lis[1].Width = 22;
            }
        }
        private void hideDel(object sender, MouseEventArgs e)
        {
            List<Button> lis = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");
            if (lis.Count > 1)
            {
                lis[1].Width = 0;
            }
        }

        /// <summary>
        /// Asks for one goods item in SelMaterial mode 2 and stores it through DelSpec then
        /// AddSpec, so an earlier spec with the same name and id is replaced rather than
        /// duplicated. Returns false only when the first dialog is cancelled.
        /// </summary>
        private bool SelZjJt()
        {
            // This message is only informative; the dialog below still opens.
            if(txtXfwzAB.Text != "" && txtXfwzCD.Text != "")
            {
                FunctionHelp.ShowMsgBox("请先选择上颌的支架或胶体！", 3);
            }
            SelMaterial mywin = new SelMaterial(this.myvm.OrderSave, null, 1, 2);
            mywin.Owner = ControlsSearchHelper.GetParentObject<Window>(this);
            var ret = mywin.ShowDialog();
            if (ret == false)
            {
                return false;
            }
            // The picked name and id are passed to the spec calls and later used to find the first
            // pick's row by id.
            string[] retInfor = new string[] { mywin.goods_name, mywin.goods_id, mywin.business_id };
            myvm.DelSpec(retInfor[0], retInfor[1]);
            myvm.AddSpec(retInfor[0], retInfor[1]);
            mywin.Close();
            // When both jaws have positions, the user may choose a second item: the first pick's
            // row is then marked chi_type "3" and the second item's row "4", each with GoodsNum 1.
            if (txtXfwzAB.Text != "" && txtXfwzCD.Text != "")
            {
                ret = FunctionHelp.showConfirmRed("需要另选下颌的支架或胶体吗?", new string[] { "是", "否" },this);
                if (ret == true)
                {
                    mywin = new SelMaterial(this.myvm.OrderSave, null, 1, 2);
                    mywin.Owner = ControlsSearchHelper.GetParentObject<Window>(this);
                    ret = mywin.ShowDialog();
                    mywin.Close();
                    if (mywin.goods_name != "")
                    {
                        Material omat = this.myvm.Jt0Mate.FindFirst(item => item.id == retInfor[1]);
                        if(omat != null)
                        {
                            omat.chi_type = "3";
                            omat.GoodsNum = 1;
                        }
                        myvm.AddSpec(mywin.goods_name, mywin.goods_id);
                        omat = this.myvm.Jt0Mate.FindFirst(item => item.id == mywin.goods_id);
                        if (omat != null)
                        {
                            omat.chi_type = "4";
                            omat.GoodsNum = 1;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Copies the host's factory and clinic into the order object that the selection dialogs
        /// receive; called before each dialog so it works with the current values.
        /// </summary>
        private void initFC()
        {
            this.myvm.OrderSave.factory_name = this.Factory_name;
            this.myvm.OrderSave.fid = this.Fid;
            this.myvm.OrderSave.clinic_id = this.ClinicId;
        }
        /// <summary>
        /// Opens a goods dialog for a tooth and applies the result, with isNew as the mode: 8 and 9
        /// pick a category-level item without a tooth, 7 also works for a tooth not yet drawn and
        /// opens SelMaterial in mode 1, 3 collects the pick for the whole entry, and 1 or 7 finish
        /// by splitting the entry into its own row with SplitMat. Returns false when the tooth is
        /// not selected, the order is missing or a dialog is cancelled.
        /// </summary>
        private bool SelMat(Object sender, int isNew)
        {
            initFC();
            bool? retBool = null;
            // retVal becomes CollectMat's refList further down, so only mode 3 lets those calls
            // add anything; with 0, CollectMat returns at once.
            var retVal = isNew == 3 ? 1 : 0;
            string[] retInfor = new string[] { "", "", "", "" , ""};
            string myName = (sender as Button).Name.Replace("Btn", "");
            int ele;
            SelMaterial mywin;
            // Modes 8 and 9 return true whatever the dialog result and record the pick only when a
            // goods name came back; 9 also seeds seted0 with the view model's HideMsg id and title
            // in place of the picked id and name, and 8 sets cate_gdxf.
            if (isNew >= 8 && isNew <= 9)
            {
                this.myvm.OrderSave.cate_gdxf = "";
                mywin = new SelMaterial(this.myvm.OrderSave, null, 1, 0);
                mywin.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
                retBool = mywin.ShowDialog();
                retInfor= new string[] { mywin.goods_id, mywin.goods_name,"","", DateTime.Now.ToString("HHmmss") };
                mywin.Close();
                if (mywin.goods_name != "")
                {
                    seted2 = retInfor;
                    if (isNew == 9 && retInfor != null)
                    {
                        seted0 = (string[])retInfor.Clone();
                        seted0[0] = myvm.HideMsg.id;
                        seted0[1] = myvm.HideMsg.title;
                    }
                    else if (isNew == 8)
                    {
                        this.myvm.OrderSave.cate_gdxf = "固定修复";
                    }
                }
                return true;
            }
            // myName is the position part of the button name, e.g. "BtnA3" gives "A3".
            Tooth edTmp = myTooth.FindFirst(item => item.pos == myName);
            if (edTmp == null && isNew != 7)
            {
                return false;
            }
            ele = 0;
            if (JtValue == "1")
            {
                // The previous seted1 is saved so it can be put back when rows already exist; the
                // new pick then travels only in retInfor to SplitMat.
                setedtmp = seted1;
                SelSys syswin = new SelSys(this.myvm.OrderSave, null, 1);
                syswin.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
                retBool = syswin.ShowDialog();
                if (retBool == false)
                {
                    return false;
                }
                retInfor = new string[] { syswin.goods_id, syswin.goods_name, syswin.goods_plat, syswin.goods_model, DateTime.Now.ToString("HHmmss") };
                // The factory chosen in the dialog replaces the host values and the order's fid
                // and factory_name, so later dialogs start from it.
                Fid = syswin.factory_id;
                this.myvm.OrderSave.fid = Fid;
                Factory_name = syswin.factory_name;
                this.myvm.OrderSave.factory_name = Factory_name;
                syswin.Close();
                if (syswin.goods_name != "")
                {
                    seted1 = retInfor;
                }
                // With no rows yet, the pick becomes the first row covering every position in jtB1
                // (CollectMat with an empty value), and ele records that a reselect is needed.
                if (myvm.Jt1Mate.Length == 0)
                {
                    CollectMat("", isNew, 1);
                    ele = 1;
                }
                else
                {
                    seted1 = setedtmp;
                }
            }
            else
            {
                if (this.myvm.OrderSave == null)
                {
                    return false;
                }
                setedtmp = seted0;
                mywin = new SelMaterial(this.myvm.OrderSave, null, 1, (isNew==7)?1:0);
                mywin.Owner = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
                retBool = mywin.ShowDialog();
                if (retBool == false)
                {
                    return false;
                }
                retInfor = new string[] { mywin.goods_id, mywin.goods_name,"","" , DateTime.Now.ToString("HHmmss") };
                Fid = mywin.factory_id;
                this.myvm.OrderSave.fid = Fid;
                Factory_name = mywin.factory_name;
                this.myvm.OrderSave.factory_name = Factory_name;
                mywin.Close();
                if (mywin.goods_name != "")
                {
                    seted0 = retInfor;
                }
                // Same first-row path for the "0" side; modes 7 to 9 are collected as plain adds
                // with 1.
                if (myvm.Jt0Mate.Length == 0)
                {
                    if (isNew >= 7 && isNew <= 9)
                    {
                        CollectMat("", 1, 1);
                    }
                    else
                    {
                        CollectMat("", isNew, 1);
                    }
                    ele = 1;
                }
                else
                {
                    // Finds the box entry that contains this tooth: the AB box for A and B teeth,
                    // the CD box otherwise.
                    string chenkVal = txtXfwzAB.Text;
                    if ("AB".IndexOf(myName.Substring(0, 1)) == -1)
                    {
                        chenkVal = txtXfwzCD.Text;
                    }
                    string idx = FunctionHelp.checkIns(myName.Substring(0, 1), chenkVal, int.Parse(myName.Substring(1, 1)), int.Parse(myName.Substring(1, 1)));
                    if(idx != "-1")
                    {
                        var delPos = FunctionHelp.f_split(chenkVal,",")[int.Parse(idx)].ToString();
                        // A range whose first tooth carries no link marker is broken into single
                        // teeth, both in the box and in the row holding it, and the selection
                        // applies to this tooth alone; e.g. "A3-A5" becomes "A3,A4,A5". Otherwise
                        // myName becomes the whole entry, so the pick applies to all of it.
                        if (delPos.IndexOf("-") > 0 && checkLq(delPos.Substring(0, 2)) == 0)
                        {
                            var vLg = lgDis("", delPos);
                            chenkVal = chenkVal.Replace(delPos, vLg);
                            // RecoverFlag 2 makes setJtAll only copy the rewritten text into jtB0
                            // instead of treating it as a user edit.
                            this.myvm.RecoverFlag = 2;
                            if ("AB".IndexOf(myName.Substring(0, 1)) == -1)
                            {
                                txtXfwzCD.Text = chenkVal;
                            }
                            else
                            {
                                txtXfwzAB.Text = chenkVal;
                            }
                            myName = myName.Substring(0, 2);
                            this.myvm.RecoverFlag = 0;
                            Material spec = myvm.Jt0Mate.FindFirst(item => item.Pos.IndexOf(delPos) >= 0);
                            if(spec != null)
                            {
                                spec.Pos = spec.Pos.Replace(delPos, vLg);
                            }
                        }
                        else
                        {
                            myName = delPos;
                        }
                    }
                    
                    // A single row with an empty goods name is a placeholder and gets filled;
                    // otherwise only mode 3 collects here.
                    if (myvm.Jt0Mate.Length == 1 && myvm.Jt0Mate[0].GoodsName == "")
                    {
                        CollectMat(myName, isNew, retVal);

                    }
                    else if (isNew == 3)
                    {
                        CollectMat(myName, isNew, retVal);
                    }
                    // Puts the earlier seted0 back; the new pick is carried on in retInfor.
                    seted0 = setedtmp;
                }
                // Reselects a row after the first row was created; the "1" side does not reach
                // this call.
                if (ele == 1)
                {
                    RefBtn();
                }
            }
            if (retBool != true || retInfor == null)
            {
                return false;
            }
            // SplitMat receives the tooth or entry and the picked id, name, plat and model, with
            // an empty chi value.
            if (isNew == 1 || isNew == 7)
            {
                myvm.SplitMat(myName, JtValue, retInfor[0], retInfor[1], retInfor[2], retInfor[3],"");
            }
            ListBind();
            return true;
        }
        /// <summary>
        /// Sends positions and the current pick (seted0 or seted1) to the view model's CollectMate,
        /// passing add through as the add/remove flag. An empty myVal means every position in both
        /// jaws of the current jtB. Returns false when refList is 0 or RecoverFlag is 2 and true
        /// otherwise; with no current pick nothing is sent, and while batDeal is nonzero the lists
        /// are not rebound.
        /// </summary>
        private bool CollectMat(string myVal, int add, int refList)
        {
            if (myvm == null)
            {
                return false;
            }
            if (refList == 0 || myvm.RecoverFlag == 2)
            {
                return false;
            }
            if (JtValue == "1")
            {
                if (myVal == "")
                {
                    // Example: AB ["A1","A2"] and CD [] join to "A1,A2," which getFilter trims to
                    // "A1,A2".
                    string tmpv = String.Join(",", (string[])jtB1["AB"].ToArray(typeof(string))) + "," + String.Join(",", (string[])jtB1["CD"].ToArray(typeof(string)));
                    myVal = getFilter(tmpv);
                }
                if (this.seted1 != null)
                {
                    myvm.CollectMate(add, JtValue, seted1[0], myVal, seted1[1], seted1[2], seted1[3], seted1[4],"");
                }
            }
            else
            {
                if (myVal == "")
                {
                    // With no jtB0 yet there is nothing to collect, yet the call still reports
                    // success.
                    if(jtB0 == null)
                    {
                        return true;
                    }
                    string tmpTxt=String.Join(",", (string[])jtB0["AB"].ToArray(typeof(string)));
                    string tmpTxt2=String.Join(",", (string[])jtB0["CD"].ToArray(typeof(string)));
                    string tmpv = tmpTxt + "," + tmpTxt2;
                    myVal = getFilter(tmpv);
                }
                if (this.seted0 != null)
                {
                   myvm.CollectMate(add, JtValue, seted0[0], myVal, seted0[1], seted0[2], seted0[3], seted0[4], "");
                }
            }
            if (batDeal != 0)
            {
                return true;
            }
            ListBind();
            return true;
        }
        /// <summary>
        /// Rebinds the row lists by setting ItemsSource to null and back, as the arrays are
        /// replaced rather than changed in a way the ListBox would notice. UpIdx becomes the row
        /// whose uniid equals slot 4 of the current pick, and 300 ms later theout reselects it.
        /// With RecoverFlag 2 both lists are rebound and the "0" search runs last, so its match
        /// wins.
        /// </summary>
        private void ListBind()
        {
            UpIdx = -1;
            if (JtValue == "1" || myvm.RecoverFlag == 2)
            {
                listJt.ItemsSource = null;
                listJt.ItemsSource = myvm.Jt1Mate;
                for (int i = 0; i < myvm.Jt1Mate.Length; i++)
                {
                    if(this.seted1 != null && myvm.Jt1Mate[i].uniid == this.seted1[4])
                    {
                        UpIdx = i;
                        break;
                    }
                }
            }
            if (JtValue == "0" || myvm.RecoverFlag == 2)
            {
                listMt.ItemsSource = null;
                listMt.ItemsSource = myvm.Jt0Mate;
                for (int k = 0; k < myvm.Jt0Mate.Length; k++)
                {
                    if (this.seted0 != null && myvm.Jt0Mate[k].uniid == this.seted0[4])
                    {
                        UpIdx = k;
                        break;
                    }
                }
            }
            if(UpIdx == -1)
            {
                UpIdx = 0;
            }
           
            // In add mode at step 2 no reselect is scheduled.
            if (!(this.IsAdd == "1" && myvm.CurStep == "2"))
            {
                // The timer fires once on a worker thread; theout and RefBtn marshal their UI work
                // back through the Dispatcher.
                System.Timers.Timer myTimer = new System.Timers.Timer();
                myTimer.Interval = 300;
                myTimer.Elapsed += new System.Timers.ElapsedEventHandler(theout);
                myTimer.AutoReset = false;
                myTimer.Enabled = true;
            }

        }
        /// <summary>
        /// Returns the idx-th button named "btnMt" in listMt at step 4 or in listJt otherwise, or
        /// null when idx is negative or past the end.
        /// </summary>
        private Button GetUpIdx(int idx)
        {
            List<Button> listBut = ControlsSearchHelper.GetChildObjects<Button>((myvm.step == 4)?listMt:listJt, "btnMt");
            if (idx >= 0 &&  listBut.Count > idx)
            {
                return listBut[idx];
            }
            return null;
        }
        /// <summary>
        /// Forces a fresh selection only when no row is being edited (UpJt empty): forgetting the
        /// highlighted button makes RefBtn start from row 0 and redraw.
        /// </summary>
        public void RefInit()
        {
            if (myvm.UpJt == "")
            {
                lastBtn = null;
                RefBtn();
            }
        }
        /// <summary>
        /// Clicks the row at UpIdx through editProject on the UI thread; when nothing was
        /// highlighted yet it starts at 0 and then redraws the current step from jtB with
        /// f_clear_add, which does not collect.
        /// </summary>
        private void RefBtn()
        {
            int first = 0;
            if (lastBtn == null)
            {
                first = 1;
                UpIdx = 0;
            }

            if (UpIdx >= 0)
            {
                // BeginInvoke is needed because this also runs from the timer thread through
                // theout, and queuing lets a rebound list create its item buttons before they are
                // searched.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    Button myUpBtn = GetUpIdx(UpIdx);
                    if (myUpBtn != null)
                    {
                        editProject(myUpBtn, null);
                    }
                    if(first == 1)
                    {
                        f_clear_add(myvm.step, 0);
                    }
                }));
            }
        }
        /// <summary>
        /// Reopens the selection dialog for an existing row. With the dialog's chi_copy "1", SetMat
        /// adds a new row, taken as the last array element; otherwise the row itself gets the new
        /// id, name, positions and chi_type. For a five-character range, the link line between its
        /// two end teeth is drawn when chi_type is "2" and removed for any other value.
        /// </summary>
        private void copyProj(Material mydemand)
        {
            string chi_type = "0";
            string chi_copy = "0";
            bool? retBool = null;
            string[] retInfor = null;
            initFC();
            // On the "1" side chi_type stays "0", so the end-to-end link line of a range is
            // removed there.
            if (JtValue == "1")
            {
                SelSys sysWin = new SelSys(this.myvm.OrderSave, mydemand, 0);
                sysWin.Owner = this.myPageW;
                retBool = sysWin.ShowDialog();
                retInfor = new string[] { sysWin.goods_id, sysWin.goods_name, sysWin.goods_plat, sysWin.goods_model,""};
                string myToothes = sysWin.toothes;
                string mytitle = sysWin.goods_name;
                chi_copy = sysWin.chi_copy.ToString();
                sysWin.Close();
                if (retBool != true)
                {
                    return;
                }
                if (chi_copy == "1")
                {
                    myvm.SetMat(myToothes, mytitle, 1, JtValue, retInfor[0], retInfor[1], retInfor[2], retInfor[3]);
                    Material m = myvm.Jt1Mate[myvm.Jt1Mate.Length - 1];
                    m.chi_type = chi_type;
                    if (m.Pos.Length == 5)
                    {
                        DrawLine(m.Pos.Substring(0, 2), m.Pos.Substring(3, 2), (chi_type == "2") ? 1 : 0);
                    }
                }
                else
                {
                    mydemand.id = retInfor[0];
                    mydemand.GoodsName = retInfor[1];
                    mydemand.Pos = myToothes;
                    mydemand.chi_type = chi_type;
                    mydemand.JtPlat = retInfor[2];
                    mydemand.JtModel = retInfor[3];
                    if (mydemand.Pos.Length == 5)
                    {
                        DrawLine(mydemand.Pos.Substring(0, 2), mydemand.Pos.Substring(3, 2), (chi_type == "2") ? 1 : 0);
                    }
                }
            }
            else
            {
                if (this.myvm.OrderSave == null)
                {
                    return;
                }
                SelMaterial mywin = new SelMaterial(this.myvm.OrderSave, mydemand, 0, 0);
                mywin.Owner = ControlsSearchHelper.GetParentObject<Window>(this);
                retBool = mywin.ShowDialog();
                // This dialog returns no plat or model, so an overwritten row gets empty JtPlat
                // and JtModel.
                retInfor = new string[] { mywin.goods_id, mywin.goods_name, "","","" };
                string myToothes = mywin.toothes;
                string mytitle = mywin.goods_name;
                chi_type = mywin.chi_type;
                chi_copy = mywin.chi_copy.ToString();
                mywin.Close();
                if (retBool != true)
                {
                    return;
                }
                if (chi_copy == "1")
                {
                    myvm.SetMat(myToothes, mytitle, 1, JtValue, retInfor[0], retInfor[1], retInfor[2], retInfor[3]);
                    Material m = myvm.Jt0Mate[myvm.Jt0Mate.Length - 1];
                    m.chi_type = chi_type;
                    if (m.Pos.Length == 5)
                    {
                        DrawLine(m.Pos.Substring(0, 2), m.Pos.Substring(3, 2), (chi_type == "2") ? 1 : 0);
                    }
                }
                else
                {
                    mydemand.id = retInfor[0];
                    mydemand.GoodsName = retInfor[1];
                    mydemand.Pos = myToothes;
                    mydemand.chi_type = chi_type;
                    mydemand.JtPlat = retInfor[2];
                    mydemand.JtModel = retInfor[3];
                    if (mydemand.Pos.Length == 5)
                    {
                        DrawLine(mydemand.Pos.Substring(0, 2), mydemand.Pos.Substring(3, 2), (chi_type == "2") ? 1 : 0);
                    }
                }
            }
        }
        /// <summary>
        /// Strips one leading and one trailing comma: ",A1,B2," becomes "A1,B2", while ",,A1" still
        /// keeps one comma.
        /// </summary>
        private string getFilter(string tmpv)
        {
            if (tmpv.StartsWith(",")) { tmpv = tmpv.Substring(1);}
            if (tmpv.EndsWith(",")) { tmpv = tmpv.Substring(0,tmpv.Length-1); }
            return tmpv;
        }
        /// <summary>
        /// While CheckLg runs it holds the positions of the row being checked, so checkLq in edit
        /// mode treats every other tooth as a boundary.
        /// </summary>
        string limitToothes = "";

        /// <summary>
        /// Returns 1 when a tooth must not be absorbed into a new range: in edit mode with
        /// limitToothes set, any tooth not listed there; otherwise a tooth whose Lq marker is
        /// visible, i.e. already part of a drawn link. Returns 0 otherwise, including when no
        /// marker image exists.
        /// </summary>
        private int checkLq(string myName)
        {
            if (!String.IsNullOrEmpty(limitToothes) && IsAdd== "0")
            {
                if (FunctionHelp.checkIns(myName.Substring(0, 1), limitToothes, int.Parse(myName.Substring(1, 1)), int.Parse(myName.Substring(1, 1))) == "-1")
                {
                    return 1;
                }
            }
            var ret = 0;
            Image lq = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + myName);
            if (lq != null)
            {
                if(lq.Visibility == Visibility.Visible)
                {
                    ret = 1;
                }
            }
            return ret;
        }
        /// <summary>
        /// Prepares a tooth's context menu, or suppresses it via Handled when the tooth is not
        /// selected on the current side. Items are read in the order select, delete, separator,
        /// link toggle, and a menu with fewer than four is left unchanged. On the "0" side the
        /// toggle offers to release the range holding a linked tooth (Tag "0") or to create the
        /// range lgDis finds around an unlinked one (Tag "1"), storing that range in ContextRes.
        /// </summary>
        private void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            string myName = (sender as Button).Name.Replace("Btn", "");
            string[] retInfor = new string[] { "", "", "", "" , ""};
            if (this.JtValue == "0")
            {
                if (this.seted0 != null)
                {
                    string uniid = this.seted0[4];
                }
                Tooth mypt = this.myTooth.FindFirst(item => item.pos == myName && item.jt0 == "1");
                if (mypt == null)
                {
                    e.Handled = true;
                    return;
                }

            }
            else
            {
                if (this.seted1 != null)
                {
                    string uniid = this.seted1[4];
                }
                Tooth mypt = this.myTooth.FindFirst(item => item.pos == myName && item.jt1 == "1");
                if (mypt == null)
                {
                    e.Handled = true;
                    return;
                }
            }
            // beforeDelNum 1 makes the next editProject redraw the chart.
            beforeDelNum = 1;
            var list = (sender as Button).ContextMenu.Items;
            if (list.Count < 4) { return; }
            MenuItem chgLg = ((MenuItem)list[3]);
            var mySep = ((Separator)list[2]);
            MenuItem delPro = ((MenuItem)list[1]);
            MenuItem addPro = ((MenuItem)list[0]);
            addPro.Header = "选择材料";
            // On the "1" side only the select entry remains, under the system wording.
            if (JtValue == "1")
            {
                addPro.Header = "选择系统";
                delPro.Visibility = Visibility.Collapsed;
                mySep.Visibility = Visibility.Collapsed;
                chgLg.Visibility = Visibility.Collapsed;
                return;
            }
            chgLg.Header = "";
            // Both jaws are searched together, so the found index refers to the combined comma
            // list.
            string chsVal = getFilter(txtXfwzAB.Text + "," + txtXfwzCD.Text);
            var idx = FunctionHelp.checkIns(myName.Substring(0, 1),chsVal, int.Parse(myName.Substring(1, 1)), int.Parse(myName.Substring(1, 1)));
            var delPos = "";
            if (idx != "-1")
            {
                delPos = FunctionHelp.f_split(chsVal, ",")[int.Parse(idx)].ToString();
            }
            var islg = checkLq(myName);
            if (delPos != "" && islg == 1)
            {
                ContextRes = delPos;
                chgLg.Header = "解除连冠";
                chgLg.Tag = "0";
            }
            else
            {
                ContextRes = lgDis(myName, "");
                if (ContextRes != "")
                {
                    chgLg.Header = "设为连冠";
                    chgLg.Tag = "1";
                }
            }
            // When neither action is possible, the separator and toggle are hidden.
            if (chgLg.Header != "")
            {
                mySep.Visibility = Visibility.Visible;
                chgLg.Visibility = Visibility.Visible;
            }
            else
            {
                mySep.Visibility = Visibility.Collapsed;
                chgLg.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Handles the select and delete menu items by Tag: "6" deletes the tooth, any other value
        /// is parsed as the SelMat mode, except that category "17" does nothing and category "5"
        /// always uses mode 7.
        /// </summary>
        private void SelMatP(object sender, RoutedEventArgs e)
        {
            
            Button btn = (Button) FunctionHelp.GetParentFromMenu(sender);
            if (btn != null)
            {
                string myName = btn.Name.Replace("Btn", "");
                Tooth selOne = this.myTooth.FindFirst(item => item.pos == myName);
                if (selOne == null)
                {
                    return;
                }
                string chg = (sender as MenuItem).Tag.ToString();
                if (chg == "6")
                {
                    this.delTooth(myName);
                }
                else
                {
                    if ("17" == this.myvm.CateName)
                    {
                        return;
                    }
                    if ("5" == this.myvm.CateName)
                    {
                        SelMat(btn, 7);
                        return;
                    }
                    SelMat(btn, int.Parse(chg));
                }
            }
        }
        /// <summary>
        /// With a range argument (containing "-") it expands the range into single positions;
        /// otherwise it grows the longest run of selected, unlinked "0"-side teeth around myName
        /// and returns it as a range, or "" when the run is only myName. A run that reaches
        /// position 1 may continue across the midline into the paired quadrant (A with B, C with
        /// D), counting up from 1 there.
        /// </summary>
        private string lgDis(string myName,string range)
        {
            if (range == null) { range = ""; }
            int fstIdx = 0;
            int endIdx = 0;
            int isSdLg = 0;
            string upDown = "";
            string toothName ="";
            string checkVal = "";
            int i;
            if (range.IndexOf("-") < 0)
            {
                if (string.IsNullOrEmpty(myName))
                {
                    return "";
                }
                toothName = myName.Substring(0, 1);
                upDown = "";
                
                i = int.Parse(myName.Substring(1, 1));
                // Steps down while the next lower tooth is selected on the "0" side and checkLq
                // says it is free; i ends on the lowest tooth of the run.
                while (true)
                {
                    if (i == 1) { break; }
                    checkVal = toothName + (i - 1).ToString();
                    if (myTooth.FindFirst(item => item.pos == checkVal && item.jt0 == "1") == null || checkLq(checkVal) == 1)
                    {
                        break;
                    }
                    i--;
                }
                if (i == 1) { isSdLg = 1; }
                // A B or D run that reached 1 continues into A or C from 1 upwards; k counts the
                // qualifying teeth there and becomes the start index, or the crossing is dropped
                // when k is 0. Example: B2, B1, A1, A2 selected and myName "B2" give k = 2 and the
                // result "A2-B2".
                if (toothName == "B" || toothName == "D")
                {
                    if (isSdLg == 1)
                    {
                        upDown = ((toothName == "B") ? "A" : "C");
                        int k = 0;
                        while (true)
                        {
                            if (k == 8)
                            {
                                break;
                            }
                            checkVal = upDown + (k + 1).ToString();
                            if (myTooth.FindFirst(item => item.pos == checkVal && item.jt0 == "1") == null || checkLq(checkVal) == 1)
                            {
                                break;
                            }
                            k++;
                        }
                        if (k == 0)
                        {
                            upDown = "";
                        }
                        else
                        {
                            i = k;
                        }
                    }
                }
                fstIdx = i;
                i = int.Parse(myName.Substring(1, 1));
                // Steps up towards 8 in the same way to find the upper end.
                while (true)
                {
                    if (i == 8) { break; }
                    checkVal = toothName + (i + 1).ToString();
                    if (myTooth.FindFirst(item => item.pos == checkVal && item.jt0 == "1") == null || checkLq(checkVal) == 1)
                    {
                        break;
                    }
                    i++;
                }
                // An A or C run that reached 1 takes the upper end found above as its start and
                // continues into B or D from 1; with no tooth there the end falls back to
                // toothName plus 1. Example: A1, A2, A3 selected, B1 not, myName "A2" gives
                // "A3-A1"; with B1 also selected it gives "A3-B1".
                if (toothName == "A" || toothName == "C")
                {
                    if (isSdLg == 1)
                    {
                        fstIdx = i;
                        upDown = ((toothName == "A") ? "B" : "D");
                        i = 0;
                        while (true)
                        {
                            if (i == 8)
                            {
                                break;
                            }
                            checkVal = upDown + (i + 1).ToString();
                            if (myTooth.FindFirst(item => item.pos == checkVal && item.jt0 == "1") == null || checkLq(checkVal) == 1)
                            {
                                break;
                            }
                            i++;
                        }
                        if (i == 0)
                        {
                            upDown = "";
                            i = 1;
                        }
                    }
                }
                endIdx = i;
                // Start and end naming the same tooth means there is no run, so nothing is
                // returned.
                if(((upDown == "")?toothName:upDown) + fstIdx.ToString() == toothName + endIdx.ToString())
                {
                    return "";
                }
                // A and C runs are written starting in their own quadrant; B and D runs end in
                // their own quadrant.
                if (toothName == "A" || toothName == "C")
                {
                    return toothName + fstIdx.ToString() + "-" + ((upDown == "") ? toothName : upDown) + endIdx.ToString();
                }
                else
                {
                    return ((upDown == "") ? toothName : upDown) + fstIdx.ToString() + "-" + toothName + endIdx.ToString();
                }
            }
            else
            {
                // Expansion: a cross-midline range lists its first quadrant from 1 up to the start
                // index, then the second from 1 to the end index; a same-quadrant range lists from
                // the lower to the higher index. Example: "A3-B2" gives "A1,A2,A3,B1,B2" and
                // "A5-A3" gives "A3,A4,A5".
                ArrayList arr = FunctionHelp.f_split(range, "-");
                toothName = arr[0].ToString().Substring(0, 1);
                upDown = arr[1].ToString().Substring(0, 1);
                fstIdx = int.Parse(arr[0].ToString().Substring(1, 1));
                endIdx = int.Parse(arr[1].ToString().Substring(1, 1));
                var sd1 = "";
                if (toothName != upDown)
                {
                    var max = Math.Max(fstIdx, 1);
                    var min = Math.Min(fstIdx, 1);
                    for (var k = min; k <= max; k++)
                    {
                        if (sd1.Length > 0)
                        {
                            sd1 += ",";
                        }
                        sd1 += toothName + k.ToString();
                    }
                    fstIdx = 1;
                }
                var end = Math.Max(fstIdx, endIdx);
                var start = Math.Min(fstIdx, endIdx);

                for (var k = start; k <= end; k++)
                {
                    if (sd1.Length > 0)
                    {
                        sd1 += ",";
                    }
                    sd1 += upDown + k.ToString();
                }
                return sd1;
            }
        }
        /// <summary>
        /// Finds the tooth button the menu was opened on and passes its position and the item's Tag
        /// ("0" release, "1" create) to LgDealDetail.
        /// </summary>
        private async void LgDeal(object sender, RoutedEventArgs e)
        {
            var btn = System.Windows.Controls.ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as Button;
            if (btn != null)
            {
                string myName = btn.Name.Replace("Btn", "");
                string dealType = (sender as MenuItem).Tag.ToString();
                 LgDealDetail(myName, dealType);
            }
        }
        /// <summary>
        /// Applies the context-menu link action to the range in ContextRes, keeping the highlighted
        /// row's Pos and chi_type, the drawing and the jaw box in step.
        /// </summary>
        private async void LgDealDetail(string myName, string dealType)
        {

            var UpDown = "AB".IndexOf(myName.Substring(0, 1)) == -1 ? "CD" : "AB";
            TextBox tmpTxt = ControlsSearchHelper.GetChildObject<TextBox>(this, "txtXfwz"+ UpDown);
            // Release: the range is cut from the current row's Pos (chi_type "2" drops to "1") and
            // undrawn, then each of its single teeth is drawn and collected again. batDeal returns
            // to 0 just before the last tooth, so only that CollectMat rebinds the lists. Example:
            // "A3-A5" is replaced in the box by "A3,A4,A5".
            if (dealType == "0")
            {
                this.batDeal = 1;
                Material ContextMat = this.myvm.Jt0Mate.FindFirst(item => this.seted0 != null && item.uniid == this.seted0[4]);
                if(ContextMat != null && !String.IsNullOrEmpty(ContextRes))
                {
                    // The three Replace calls remove the range whether it sits after a comma,
                    // before one or alone.
                    ContextMat.Pos = ContextMat.Pos.Replace("," + ContextRes, "").Replace(ContextRes + ",", "").Replace(ContextRes, "");
                    ContextMat.chi_type = (ContextMat.chi_type == "2") ? "1" : ContextMat.chi_type;
                }
                dealTooth(ContextRes, 0, 0,"2");
                string lgRes = lgDis(myName, ContextRes);
                ArrayList jtstr = FunctionHelp.f_split(lgRes, ",");
                foreach (string eachitem in jtstr)
                {
                    if (eachitem == jtstr[jtstr.Count - 1].ToString())
                    {
                        this.batDeal = 0;
                        dealTooth(eachitem, 1, 1, f_get_chiType(eachitem));
                    }
                    else
                    {
                        dealTooth(eachitem, 1, 1, f_get_chiType(eachitem));
                    }
                }
                this.myvm.RecoverFlag = 2;
                tmpTxt.Text = GetSort(tmpTxt.Text.Replace(ContextRes, lgRes).Trim());
                this.myvm.RecoverFlag = 0;
            }
            else
            {
                // Create: each tooth of the candidate range that is not already the end of a range
                // in the box is removed from the row's Pos, the box and the drawing (chi_type "1"
                // rises to "2"). If some tooth is already a range end, fnd is set and the row
                // whose Pos is exactly this range is marked "2" and drawn instead of adding a new
                // entry.
                this.batDeal = 1;
                ArrayList DisPos = FunctionHelp.f_split(lgDis(myName, ContextRes), ",");
                string lgTxt = tmpTxt.Text;
                var fnd = 0;
                foreach (string eachitem in DisPos)
                {
                    if (lgTxt.IndexOf(eachitem + "-") < 0 && lgTxt.IndexOf("-" + eachitem) < 0)
                    {
                        if (this.seted0 != null)
                        {
                            Material ContextMat = this.myvm.Jt0Mate.FindFirst(item => item.uniid == this.seted0[4]);
                            if (ContextMat != null)
                            {
                                ContextMat.Pos = ContextMat.Pos.Replace("," + eachitem, "").Replace(eachitem + ",", "").Replace(eachitem, "");
                                ContextMat.chi_type = (ContextMat.chi_type == "1") ? "2" : ContextMat.chi_type;
                            }
                        }
                        lgTxt = lgTxt.Replace("," + eachitem, "").Replace(eachitem + ",", "").Replace(eachitem, "");
                        dealTooth(eachitem, 0, 1,"2");
                    }
                    else
                    {
                        fnd = 1;
                    }
                }
                if(fnd == 1)
                {
                    Material ContextMat = this.myvm.Jt0Mate.FindFirst(item => item.Pos == ContextRes);
                    if (ContextMat != null)
                    {
                        ContextMat.chi_type = "2";
                    }
                    dealTooth(ContextRes, 1, 1, "2");
                }
                this.myvm.RecoverFlag = 2;
                tmpTxt.Text = lgTxt.Trim();
                this.myvm.RecoverFlag = 0;
                this.batDeal = 0;
                if (fnd == 1)
                {
                    ListBind();
                }
                else
                {
                    // Otherwise the range is appended and sorted through AddTxt, then dealTooth
                    // draws it with link lines and, as batDeal is 0 again, may collect it into the
                    // current row.
                    AddTxt(tmpTxt, ContextRes);
                    dealTooth(ContextRes, 1, 1, "2");
                }

            }
        }
        /// <summary>
        /// Ordering of a comma list is left entirely to FunctionHelp.GetSort.
        /// </summary>
        private string GetSort(string _val)
        {
            return FunctionHelp.GetSort(_val);
        }
        /// <summary>
        /// Rewrites one row's position list so runs of adjacent selected teeth become ranges,
        /// recording each new range in ResArr and MyCVT. limitToothes is set to the row's positions
        /// first so lgDis grows runs only inside the row, and cleared at the end. Ranges already
        /// present are kept when chi_type is "2", otherwise only if no position FunctionHelp.GetBA
        /// returns for either end is listed separately; single teeth with no run stay unchanged.
        /// </summary>
        private string CheckLg(string _val, string _chi_type)
        {
            this.limitToothes = _val;
            StringBuilder _check = new StringBuilder();
            var array = FunctionHelp.f_split(GetSort(_val), ",");
            foreach (string _item in array)
            {
                if (_item.Length == 5)
                {
                    if (_chi_type != "2")
                    {
                        var isSplit = 1;
                        foreach (string _sp in FunctionHelp.GetBA(_item.Substring(0, 2)))
                        {
                            if (array.Contains(_sp))
                            {
                                isSplit = 0;
                                break;
                            }
                        }
                        foreach (string _sp in FunctionHelp.GetBA(_item.Substring(3, 2)))
                        {
                            if (array.Contains(_sp))
                            {
                                isSplit = 0;
                                break;
                            }
                        }
                        if (isSplit != 0)
                        {
                            if (_check.Length > 0) { _check.Append(","); }
                            _check.Append(_item);
                        }
                    }
                    else
                    {
                        if (_check.Length > 0) { _check.Append(","); }
                        _check.Append(_item);
                    }
                    continue;

                }
                // A tooth inside a run yields the run's range; the first such tooth adds it, and
                // later teeth of the same run add nothing because the range is already in ResArr.
                // Example: "A1,A2,A3" with all three selected yields "A3-A1" once.
                if (_item.Length == 2)
                {
                    var lgVal = lgDis(_item, "");
                    if (lgVal != "")
                    {
                        if (!this.ResArr.Contains(lgVal))
                        {
                            if (_check.Length > 0) { _check.Append(","); }
                            _check.Append(lgVal);
                            this.ResArr.Add(lgVal);
                            // Each new range enters MyCVT with value "0", meaning not yet chosen;
                            // switchlg later turns the value into a chi_type.
                            myvm.MyCVT = myvm.MyCVT.Append(new ComboList { label = lgVal, value = "0" });
                        }
                    }
                    else
                    {
                        if (_check.Length > 0) { _check.Append(","); }
                        _check.Append(_item);
                        continue;
                    }
                }
            }
            // Every recorded range then replaces its expanded teeth in the jaw box and, when
            // editing, in each row's Pos; RecoverFlag 2 keeps setJtAll from redrawing during these
            // writes.
            this.myvm.RecoverFlag = 2;
            foreach (ComboList tmpL in myvm.MyCVT)
            {
                var top1Idx = tmpL.label.Substring(0, 1);
                var intop = "AB";
                if (top1Idx == "C" || top1Idx == "D")
                {
                    intop = "CD";
                }
                TextBox tmpTxt = ControlsSearchHelper.GetChildObject<TextBox>(this, "txtXfwz" + intop);
                var tmpIn = lgDis("", tmpL.label);
                if (IsAdd == "0")
                {
                    foreach (Material _item in this.myvm.Jt0Mate)
                    {
                        if (_item.Pos.IndexOf(tmpIn) >= 0)
                        {
                            _item.Pos = GetSort(_item.Pos).Replace(tmpIn, tmpL.label).Trim();
                        }
                    }
                }
                tmpTxt.Text = GetSort(tmpTxt.Text.Replace(tmpIn, tmpL.label).Trim());
            }
            this.myvm.RecoverFlag = 0;
            this.limitToothes = "";
            return _check.ToString();
        }
        /// <summary>
        /// Step buttons carry their target step in TabIndex; leaving step 4 starts a fresh ResArr
        /// for CheckLg.
        /// </summary>
        private async void GoStep(Object sender, RoutedEventArgs e)
        {
            if (this.myvm == null) { return; };
            int mystep = (sender as Button).TabIndex;
            if (myvm.step == 4) { ResArr = new ArrayList(); }
            GoStepD(sender, mystep);
        }
        /// <summary>
        /// Validates and moves to the requested step. 13 acts as step 3 of category "1" with OnlyJt
        /// set; 1 hands the data back through SaveData; 3 first asks for a category-level item for
        /// categories 17, 2 and 5 and goes to step 4 instead for any category but "1". Steps 4 and
        /// 5 from step 3 need "1"-side positions and a pick; 5 from step 4 needs positions and a
        /// pick, merges runs into ranges, may ask for an extra item and ends with SaveData(…, 5).
        /// </summary>
        private async void GoStepD(Object sender,int mystep)
        {
            if (mystep == 13)
            {
                OnlyJt = 1;
                myvm.CateName = "1";
                mystep = 3;
                CurStep = "3";
                myvm.CurStep = "3";
            }
            else
            {
                OnlyJt = 0;
            }
            if (mystep == 1)
            {
                // Expects a SaveData handler to be attached by the host before step 1 or 5 is
                // reached.
                SaveData(myvm.Jt0Mate, myvm.Jt1Mate, myvm.CateName, 1);
                return;
            }
            if (mystep == 3)
            {
                this.myvm.OrderSave.factory_name = this.Factory_name;
                this.myvm.OrderSave.fid = this.Fid;
                this.myvm.OrderSave.clinic_id = this.ClinicId;
                if ("17" == this.myvm.CateName)
                {
                    var seldata = SelMat(sender,9);
                    if (seldata == false)
                    {
                        return;
                    }
                }
                if ("2" == this.myvm.CateName)
                {
                    var seldata = SelMat(sender, 8);
                    if (seldata == false)
                    {
                        return;
                    }
                }
                if ("5" == this.myvm.CateName)
                {
                    // Category 5 picks with mode 7, which needs no drawn tooth; a false result
                    // stops the step change.
                    var seldata = SelMat(sender, 7);
                    if (seldata == false)
                    {
                        return;
                    }
                }
                if ("1" !=this.myvm.CateName)
                {
                    mystep = 4;
                }
            }
            // In category "1", going back to step 2 from step 4 lands on step 3 instead.
            if ("1" == this.myvm.CateName && myvm.step == 4 && mystep == 2)
            {
                if (myvm.step == 4 && mystep == 2)
                {
                    mystep = 3;
                }
            }
            if (mystep == 4 || mystep==5)
            {
                if (myvm.step == 3)
                {
                    if (jtB1 == null)
                    {
                        FunctionHelp.ShowMsgBox("请先选择种植位", 2);
                        return;
                    }
                    string jtStr = String.Join(",", (string[])jtB1["AB"].ToArray(typeof(string))) + String.Join(",", (string[])jtB1["CD"].ToArray(typeof(string)));
                    if (jtStr.Length < 2)
                    {
                        FunctionHelp.ShowMsgBox("请先选择种植位", 2);
                        return;
                    }
                    // Without a pick yet, the dialog opens for the first listed position (the
                    // first two characters of jtStr) and the step does not change.
                    if (this.seted1 == null)
                    {
                        string myName = jtStr.Substring(0, 2);
                        Button btn1 = ControlsSearchHelper.GetChildObject<Button>(this, "Btn" + myName);
                        SelMat(btn1, 1);
                        return;
                    }
                    if (this.seted2 != null)
                    {
                        // A category item whose name contains the given text clears the order's
                        // cate_name.
                        if (this.seted2[1].IndexOf("纯钛") >= 0)
                        {
                            this.myvm.OrderSave.cate_name = "";
                        }
                    }
                    myvm.UpJt = "请右击牙位进行选择！";
                }
            }
            if (mystep == 5)
            {
                string jtB0Str = "";
                if (myvm.step == 4)
                {
                    if (jtB0 == null)
                    {
                        FunctionHelp.ShowMsgBox("请先选择牙冠位", 2);
                        return;
                    }
                    jtB0Str = String.Join(",", (string[])jtB0["AB"].ToArray(typeof(string)));
                    string jtB0Str2 = String.Join(",", (string[])jtB0["CD"].ToArray(typeof(string)));
                    if (jtB0Str != "")
                    {
                        if (jtB0Str2 != "")
                        {
                            jtB0Str += ",";
                            jtB0Str += jtB0Str2;
                        }
                    }
                    else
                    {
                        jtB0Str = jtB0Str2;
                    }
                    // Categories 17, 2 and 5 may continue without any tooth.
                    if (jtB0Str.Length < 2 && ",17,2,5,".IndexOf("," + myvm.CateName + ",") < 0)
                    {
                        FunctionHelp.ShowMsgBox("请先选择牙位!", 2);
                        return;
                    }
                    if (this.seted0 == null && jtB0Str.Length >= 2)
                    {
                        string myName = jtB0Str.Substring(0, 2);
                        Button btn1 = ControlsSearchHelper.GetChildObject<Button>(this, "Btn" + myName);
                        if (this.myvm.CateName == "5")
                        {
                            if (!this.SelMat(btn1, 7))
                            {
                                return;
                            }
                        }
                        else
                        {
                            if (!this.SelMat(btn1, 3))
                            {
                                return;
                            }
                        }

                    }
                }
                if (this.myvm.Jt0Mate != null || this.myvm.Jt1Mate != null)
                {
                    // Exceptions anywhere in the save preparation below are caught and ignored,
                    // and the method then returns without changing step.
                    try
                    {
                        // Before saving, each row's Pos goes through CheckLg; a row whose list
                        // gained a range gets chi_type "-1" unless it is "2", and compareTwo later
                        // turns "-1" into "1".
                        if (this.myvm.Jt0Mate != null && myvm.CurStep != "3")
                        {
                            // MyCVT and ResArr restart so CheckLg records only the ranges found in
                            // this pass.
                            myvm.MyCVT = new ComboList[] { };
                            this.ResArr = new ArrayList();
                            foreach (Material _item in myvm.Jt0Mate)
                            {
                                if (!String.IsNullOrEmpty(_item.Pos))
                                {
                                    var _chk = this.CheckLg(_item.Pos, _item.chi_type);
                                    if (_item.Pos != _chk)
                                    {
                                        _item.Pos = _chk;
                                        if (_chk.IndexOf("-") >0 && _item.chi_type !="2")
                                        {
                                            _item.chi_type = "-1";
                                        }
                                    }
                                }
                            }
                            myvm.SavePre();
                            // When editing and new ranges were found, the method stops with IsEdit
                            // "1"; OnConvert resumes with GoStepD(null, 5) after switchlg has
                            // applied the choice made for each range.
                            if (IsAdd == "0" && this.myvm.MyCVT.Length != 0)
                            {
                                this.myvm.IsEdit = "1";
                                return;
                            }
                        }
                        if (mystep == 5)
                        {
                            // Category 5 with positions asks for an extra item through SelZjJt,
                            // unless an edited order already has a row with chi_type 3, 4 or 5;
                            // cancelling stops the save.
                            if (this.myvm.CateName == "5" && jtB0Str.Length >= 2)
                            {
                                var flag = 1;
                                if (IsAdd == "0")
                                {
                                    var hasMat = myvm.Jt0Mate.FindFirst(item => item.chi_type == "3" ||item.chi_type == "4" | item.chi_type == "5");
                                    if (hasMat != null)
                                    {
                                        flag = 0;
                                    }
                                }
                                if(flag == 1)
                                {
                                    if (myvm.Jt0Mate == null || IsAdd != "0" || myvm.Jt0Mate.Length != 0)
                                    {
                                        if (!this.SelZjJt())
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        CheckSpec();
                        SaveData(myvm.Jt0Mate, myvm.Jt1Mate, myvm.CateName, 5);
                    }
                    catch
                    {

                    }
                    return;
                }
            }
            // Only requests that passed the checks above reach this point; steps 3 and 4 switch
            // the side and redraw its stored selection.
            myvm.step = mystep;
            if (mystep == 3 || mystep == 4)
            {
                if (mystep == 4)
                {
                    JtValue = "0";
                }
                else
                {
                    JtValue = "1" ;
                }
                f_clear_add(mystep,0);
            }
        }
        /// <summary>
        /// Public reset of both sides: rows, lists, dictionaries (also in the view model), picks
        /// and drawing, ending at step 2.
        /// </summary>
        public void ClearData()
        {
            myvm.Jt0Mate = new Material[] { };
            myvm.Jt1Mate = new Material[] { };
            this.listJt.ItemsSource = null;
            this.listMt.ItemsSource = null;
            jtB0 = null;
            jtB1 = null;
            myvm.jtB0 = null;
            myvm.jtB1 = null;
            myvm.UpJt = "请右击牙位进行选择！";
            seted0 = null;
            seted1 = null;
            myvm.step = 2;
            Clear();
            ClearTooths();
        }
        /// <summary>
        /// Clears only the side chosen by JtValue, then rebinds the lists.
        /// </summary>
        private void ClearUpDown()
        {
            if (JtValue == "1")
            {
                myvm.Jt1Mate = new Material[] { };
                this.listJt.ItemsSource = null;
                if (this.jtB1 != null)
                {
                    jtB1 = null;
                }
                myvm.jtB1 = null;
                seted1 = null;
            }
            else
            {
                myvm.Jt0Mate = new Material[] { };
                this.listMt.ItemsSource = null;
                if (this.jtB0 != null)
                {
                    jtB0 = null;
                }
                myvm.jtB0 = null;
                seted0 = null;
            }

            myvm.UpJt = "请右击牙位进行选择！";
            Clear();
            ClearTooths();
            ListBind();
        }
        /// <summary>
        /// Returns the chi_type of the row holding a position, trying an exact Pos match first and
        /// then a substring match (so "A1" also finds a Pos of "A1,A2"), or "-1" when no row holds
        /// it.
        /// </summary>
        private string f_get_chiType(string pos)
        {
            var retVal = myvm.Jt0Mate.FindFirst(item => item.Pos == pos);
            if(retVal == null)
            {
                retVal = myvm.Jt0Mate.FindFirst(item => item.Pos.IndexOf(pos) >= 0);
            }
            if (retVal != null)
            {
                return retVal.chi_type;
            }
            return "-1";
        }
        /// <summary>
        /// Redraws one step's selection from its jtB dictionary. Clear writes empty text under
        /// RecoverFlag 2, which setJtAll ignores for empty text, so jtB still holds the old lists
        /// that are copied here. With refJtB 1 the dictionary is replaced by empty lists and every
        /// replayed entry is collected again; with 0, dealTooth gets bind 0, CollectMat returns at
        /// once, and only drawing and text are rebuilt.
        /// </summary>
        private void f_clear_add(int mystep,int refJtB)
        {
            Clear();
            ClearTooths();
            var mteams_pre1 = new ArrayList(); var mteams_pre2 = new ArrayList();
            if (mystep == 3)
            {
                JtValue = "1" ;
                if (this.jtB1 != null)
                {
                    mteams_pre1 = (ArrayList)this.jtB1["AB"].Clone();
                    mteams_pre2 = (ArrayList)this.jtB1["CD"].Clone();
                }
                if(refJtB == 1)
                {
                    jtB1 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
                }

            }
            if (mystep == 4)
            {
                JtValue = "0";
                if (this.jtB0 != null)
                {
                    mteams_pre1 = (ArrayList)this.jtB0["AB"].Clone();
                    mteams_pre2 = (ArrayList)this.jtB0["CD"].Clone();
                }
                if (refJtB == 1)
                {
                    jtB0 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
                }
            }
            if(refJtB == 1)
            {
                this.SetJtB("AB", new ArrayList());
                this.SetJtB("CD", new ArrayList());
            }
                      try
                        {
                            var PTE1 = new StringBuilder();
                            // Replays entries in order, drawing each with its row's chi_type; a
                            // blank entry ends that jaw's replay.
                            foreach (string eachitem in mteams_pre1)
                            {
                               dealTooth(eachitem, 1, refJtB, f_get_chiType(eachitem));
                               if (String.IsNullOrWhiteSpace(eachitem))
                               {
                                   break;
                               }
                               if (PTE1.Length > 0)
                               {
                                   PTE1.Append(",");
                               }
                               PTE1.Append(eachitem);
                            }
                            // Writing the rebuilt text under RecoverFlag 2 makes setJtAll copy it
                            // back into jtB without redrawing.
                            this.myvm.RecoverFlag = 2;
                            this.txtXfwzAB.Text = PTE1.ToString();
                            this.myvm.RecoverFlag = 0;
                            
                            PTE1.Clear();
                            foreach (string eachitem in mteams_pre2)
                            {
                                dealTooth(eachitem, 1, refJtB, f_get_chiType(eachitem));
                                if (String.IsNullOrWhiteSpace(eachitem))
                                {
                                    break;
                                }
                                if (PTE1.Length > 0)
                                {
                                    PTE1.Append(",");
                                }
                                PTE1.Append(eachitem);
                            }
                            this.myvm.RecoverFlag = 2;
                            this.txtXfwzCD.Text = PTE1.ToString();
                            this.myvm.RecoverFlag = 0;
                            
                            return;
                        }
                       catch (Exception ex)
                        {
                          FunctionHelp.ShowMsgBox(ex.Message,2);
                       }
        }
        /// <summary>
        /// For categories 17 and 2, adds the category-level item in seted2 as a spec unless a row
        /// with the same goods name exists or nothing was picked.
        /// </summary>
        private void CheckSpec()
        {
            if ("17" == this.myvm.CateName || "2" == this.myvm.CateName)
            {
                if (this.seted2 == null || this.myvm.Jt0Mate.FindFirst(item => item.GoodsName == this.seted2[1]) != null)
                {
                    return;
                }
                myvm.AddSpec(this.seted2[1], this.seted2[0]);
            }
        }
        /// <summary>
        /// Empties both jaw boxes without touching the jtB lists, since setJtAll ignores empty text
        /// while RecoverFlag is nonzero.
        /// </summary>
        private void Clear()
        {
            this.myvm.RecoverFlag = 2;
            txtXfwzAB.Text = "";
            txtXfwzCD.Text = "";
            this.myvm.RecoverFlag = 0;
        }
        /// <summary>
        /// Blocks a typed character outside the jaw's set: digits 1 to 8, its two quadrant letters
        /// in either case, comma, whitespace and hyphen. In the pattern the hyphen just after ^ is
        /// literal; on the "1" side it is removed, so ranges cannot be typed there.
        /// </summary>
        private void checkJt(object sender, TextCompositionEventArgs e)
        {
            string flag = (sender as TextBox).Tag.ToString();
            string regex = @"[^-1-8AaBb,\s]";
            if (flag == "CD")
            {
                regex = @"[^-1-8CcDd,\s]";
            }
            if (JtValue == "1")
            {
                regex = regex.Replace("^-", "^");
            }
            
            Regex re = new Regex(regex);
            e.Handled = re.IsMatch(e.Text);
        }
        /// <summary>
        /// Sets a tooth button's image from its state and keeps myTooth in step; Add 1 marks the
        /// tooth on the current side and 0 unmarks it. Images map to states: Teeth0 none, Teeth1
        /// "0" side only, Teeth3 "1" side only, Teeth2 both. Unmarking also passes the position to
        /// DelJtB; marking an already-marked tooth or unmarking an unmarked one changes nothing.
        /// </summary>
        private void DrawTooth(Object sender,int Add)
        {
            if(sender == null)
            {
                return;
            }
            Uri uri = null;
            Button btn = sender as Button;
            if (btn == null) { return; }
            string btnName = btn.Name.Replace("Btn", "");
            if (btnName == null) { return; }
            Tooth touch = this.myTooth.FindFirst(item => item.pos == btnName);
            if (JtValue == "0")
            {
                if (touch == null)
                {
                    if (Add == 1)
                    {
                        uri = new Uri("Images/Teeth1/T1" + btnName + ".png", UriKind.Relative);
                        touch = new Tooth() { pos = btnName, jt0 = "1", jt1 = "0" };
                        this.myTooth = this.myTooth.Append(touch);
                    }
                }
                else if (touch.jt1 == "1")
                {
                    if (Add == 1)
                    {
                        if (touch.jt0 == "0")
                        {
                            uri = new Uri("Images/Teeth2/T2" + btnName + ".png", UriKind.Relative);
                            touch.jt0 = "1";
                        }
                    }
                    else
                    {
                        // Unmarking the "0" side of a tooth still marked on the "1" side leaves it
                        // with the Teeth3 image.
                        uri = new Uri("Images/Teeth3/T3" + btnName + ".png", UriKind.Relative);
                        touch.jt0 = "0";
                        this.DelJtB("AB".IndexOf(btnName.Substring(0, 1)) == -1 ? "CD" : "AB", btnName);
                    }
                }
                else
                {
                    if (Add == 0)
                    {
                        uri = new Uri("Images/Teeth0/T0" + btnName + ".png", UriKind.Relative);
                        this.myTooth = this.myTooth.Remove(touch);
                        this.DelJtB("AB".IndexOf(btnName.Substring(0, 1)) == -1 ? "CD" : "AB", btnName);
                    }
                    else { return; }
                }
            }
            else
            {
                if (touch == null)
                {
                    if (Add == 1)
                    {
                        uri = new Uri("Images/Teeth3/T3" + btnName + ".png", UriKind.Relative);
                        touch = new Tooth() { pos = btnName, jt0 = "0", jt1 = "1" };
                        this.myTooth = this.myTooth.Append(touch);
                    }
                }
                else
                {
                    if (Add == 0)
                    {
                        if (touch.jt1 == "1")
                        {
                            if (touch.jt0 == "0")
                            {
                                uri = new Uri("Images/Teeth0/T0" + btnName + ".png", UriKind.Relative);
                                this.myTooth = this.myTooth.Remove(touch);
                                
                            }
                            else
                            {
                                touch.jt1 = "0";
                                uri = new Uri("Images/Teeth1/T1" + btnName + ".png", UriKind.Relative);

                            }
                            this.DelJtB("AB".IndexOf(btnName.Substring(0, 1)) == -1 ? "CD" : "AB", btnName);
                        }
                    }
                    else
                    {
                        if (touch.jt1 == "0")
                        {
                            uri = new Uri("Images/Teeth2/T2" + btnName + ".png", UriKind.Relative);
                            touch.jt1 = "1";
                        }
                    }

                }
            }
            if (uri != null)
            {
                BitmapImage bitImg = new BitmapImage(uri);
                btn.Background= new ImageBrush(bitImg);
            }
        }
        /// <summary>
        /// Shows (Add 1) or hides the midline line named "Lq" plus Pre ("LqAB" or "LqCD") together
        /// with the position-1 markers of both quadrants of that jaw, e.g. LqA1 and LqB1.
        /// </summary>
        private void lgKq(string Pre,int Add)
        {
            string strPre;
            strPre =  "Lq" + Pre;
            Line lgLine = ControlsSearchHelper.GetChildObject<Line>(this, strPre);
            if (lgLine != null)
            {
                if (Add == 1)
                {
                    lgLine.Visibility = Visibility.Visible;
                }
                else
                {
                    lgLine.Visibility = Visibility.Hidden;
                }
            }
            var tp = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" +Pre.Substring(0, 1) + "1");
            var lt = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + Pre.Substring(1, 1) + "1");
            
            if (Add == 1)
            {
                if (tp.Visibility != Visibility.Visible)
                {
                    tp.Visibility = Visibility.Visible;
                }
                if (lt.Visibility != Visibility.Visible)
                {
                    lt.Visibility = Visibility.Visible;
                }
            }
            else
            {   
                if (tp.Visibility != Visibility.Hidden)
                {
                    tp.Visibility = Visibility.Hidden;
                }
                if (lt.Visibility != Visibility.Hidden)
                {
                    lt.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Draws or removes links between consecutive teeth of one quadrant from bBtn to eBtn in
        /// either order; e.g. "A5" and "A2" give links A2-A3, A3-A4 and A4-A5. Equal ends force
        /// removal, and a one-character argument returns false without drawing.
        /// </summary>
        private Boolean DrawLp(string bBtn, string eBtn,int Add)
        {
            if (eBtn.Length==1 || bBtn.Length==1 )
            {
                return false;
            }
            string pre = bBtn.Substring(0, 1);
            int bIdx = int.Parse(bBtn.Substring(1, 1));
            int eIdx = int.Parse(eBtn.Substring(1, 1));
            int diff = eIdx - bIdx;
            if (eIdx - bIdx==0)
            {
                Add = 0;
            }
            if (diff <0)
            {
                bIdx = eIdx;
                eIdx = int.Parse(bBtn.Substring(1, 1));
            }
            for (int i = bIdx; i <= eIdx; i++)
            {
                if (i < eIdx)
                {
                    DrawLine(pre + i.ToString(), pre + (1 + i).ToString(), Add);
                }
            }
            return true;
        }
        /// <summary>
        /// Draws a 4-pixel line on the quadrant canvas from the Lq marker of FName to that of TName
        /// and shows both markers; Add 0 instead removes the line stored for TName and hides the
        /// markers.
        /// </summary>
        private void DrawLine(string FName, string TName, int Add)
        {
            Image FsIm = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + FName);
            Image TsIm = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + TName);
            if (FsIm == null || TsIm == null)
            {
                return;
            }
            mycanvas = ControlsSearchHelper.GetParentObject<Canvas>(FsIm, "");
            if (Add == 0)
            {
                // FName's marker stays visible when a line already ends at it, since it then
                // belongs to the neighbouring link.
                if (!this.myLines.Contains(FsIm.Name) && FsIm.Visibility != Visibility.Hidden)
                {
                    FsIm.Visibility = Visibility.Hidden;
                }
                if (this.myLines.Contains(TsIm.Name))
                {
                    mycanvas.Children.Remove((this.myLines[TsIm.Name] as Line));
                    this.myLines.Remove(TsIm.Name);
                }
                TsIm.Visibility = Visibility.Hidden;
                return;
            }
            else
            {
                if (this.myLines.Contains(TsIm.Name))
                {
                    return;
                }
            }

            Line line1 = new Line();
            line1.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2E6DD9"));
            line1.StrokeThickness = 4;
            var mleft = 0.0;
            var ltop = (double)FsIm.GetValue(Canvas.TopProperty);
            var mright = 0.0;
            var rtop = (double)TsIm.GetValue(Canvas.TopProperty);
            // iouppp is the vertical sign of the line, +1 when the target marker lies lower on the
            // canvas.
            var iouppp = (ltop < rtop) ? 1 : -1;
            var hengp = 0;
            line1.SetValue(Canvas.TopProperty, ltop + 8);
            // A and C markers are placed with Canvas.Right, B and D with Canvas.Left, so the
            // horizontal sign hengp and the start offset are chosen per side; the line starts at
            // the FName marker plus a fixed offset and ends at the signed distance to the TName
            // marker.
            if (TName.IndexOf("A") >= 0 || TName.IndexOf("C") >= 0)
            {
                mleft = (double)FsIm.GetValue(Canvas.RightProperty);
                mright = (double)TsIm.GetValue(Canvas.RightProperty);

                hengp = (mleft < mright) ? -1 : 1;
                if (hengp == 1)
                {
                    line1.SetValue(Canvas.RightProperty, mleft + 14);
                }
                else
                {
                    line1.SetValue(Canvas.RightProperty, mleft + 8);
                }
            }
            else
            {
                mleft = (double)FsIm.GetValue(Canvas.LeftProperty);
                mright = (double)TsIm.GetValue(Canvas.LeftProperty);

                hengp = (mleft < mright) ? 1 : -1;
                if (hengp == 1)
                {
                    line1.SetValue(Canvas.LeftProperty, mleft + 10);
                }
                else
                {
                    line1.SetValue(Canvas.LeftProperty, mleft + 16);
                }
            }
            // A marker without the Canvas property set gives NaN, and then no line is added.
            if (double.IsNaN(mleft) || double.IsNaN(mright))
            {
                return;
            }
            line1.X1 = 0;
            line1.Y1 = 0;
            line1.X2 = hengp * Math.Abs(mright - mleft);
            line1.Y2 = iouppp * Math.Abs(rtop - ltop);
            mycanvas.Children.Add(line1);
            if (!this.myLines.Contains(TsIm.Name))
            {
                this.myLines.Add(TsIm.Name, line1);

            }
            TsIm.Visibility = Visibility.Visible;
            if (FsIm.Visibility != Visibility.Visible)
            {
                FsIm.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Applies one entry, a tooth or a five-character range, to the drawing, the jtB lists and
        /// the rows: Add 1 draws it, Add 0 removes it, and bind is passed as CollectMat's refList.
        /// Entries of any other length are ignored.
        /// </summary>
        private void dealTooth(string str, int Add,int bind,string chi_type)
        {
            if(string.IsNullOrEmpty(str) || (str.Length!=2 && str.Length != 5))
            {
                return;
            }
            string updown = "AB";
            if (str.IndexOf("C") >= 0 || str.IndexOf("D") >= 0)
            {
                updown = "CD";
            }
            Button btn = null;
            string tmpIntop = str.Substring(0, 1);
            if (str.IndexOf("-") > 0)
            {
                var arr = FunctionHelp.f_split(str, "-");
                var intop = arr[1].ToString().Substring(0, 1);
                var st = int.Parse((arr[0].ToString()).Substring(1, 1));
                var ed = int.Parse((arr[1].ToString()).Substring(1, 1));
                
                var stIndex = 1;
                // Cross-midline range such as "A3-B2": A3, A2, A1 then B1, B2 are drawn, with link
                // lines and the midline line only for chi_type "2", while removal always undraws
                // them.
                if (tmpIntop != intop)
                {
                    for (var k = st; k >= stIndex;k--)
                    {
                        btn = ControlsSearchHelper.GetChildObject<Button>(this, "Btn" + tmpIntop + k.ToString());
                        DrawTooth(btn, Add);
                    }
                    if ((Add == 1 && chi_type=="2") || Add == 0)
                    {
                        DrawLp(tmpIntop + stIndex.ToString(), tmpIntop + st.ToString(), Add);
                    }
                    for (var k = stIndex; k <= ed; k++)
                    {
                        btn = ControlsSearchHelper.GetChildObject<Button>(this, "Btn" + intop + k.ToString());
                        DrawTooth(btn, Add);
                    }
                    if ((Add == 1 && chi_type == "2") || Add == 0)
                    {
                        DrawLp(intop + stIndex.ToString(), intop + ed.ToString(), Add);
                        lgKq(updown, Add);
                    }
                }
                else
                {
                    // Same-quadrant range: every tooth between the ends is drawn, linked unless
                    // chi_type is "-1".
                    for (var k = Math.Min(st, ed); k <= Math.Max(st, ed); k++)
                    {
                        btn = ControlsSearchHelper.GetChildObject<Button>(this, "Btn" + tmpIntop + k.ToString());
                        DrawTooth(btn, Add);
                    }
                    if ((Add == 1 && chi_type != "-1") || Add == 0)
                    {
                        DrawLp(arr[0].ToString(), arr[1].ToString(), Add);
                    }
                }
                if (Add==0)
                {
                    this.DelJtB("AB".IndexOf(tmpIntop) == -1 ? "CD" : "AB",str);
                }
                // Ranges are collected only while a "0"-side pick exists, and not when some row's
                // Pos already contains the range.
                if (this.seted0 != null)
                {
                    if (Add == 1)
                    {
                        if (this.myvm.Jt0Mate.FindFirst(item => item.Pos.IndexOf(str) >= 0) != null)
                        {
                            return;
                        }
                    }
                    CollectMat(str, Add,bind);
                }
                return;
            }
            btn = ControlsSearchHelper.GetChildObject<Button>(this, "Btn" + str);
            DrawTooth(btn, Add);
            if (Add == 0)
            {
                this.DelJtB("AB".IndexOf(tmpIntop) == -1 ? "CD" : "AB",str);
            }
            if (this.JtValue== "1" && this.seted1 != null)
            {
                this.CollectMat(str, Add, bind);
            }
            if (this.JtValue == "0" && this.seted0 != null)
            {
                this.CollectMat(str, Add, bind);
            }
            return;
        }
        /// <summary>
        /// Unless the text is exactly 2 or 5 characters ending in a digit, it is replaced by the
        /// side's jtB list, dropping the last stored entry when the typed last entry is incomplete
        /// and the counts match; a positive FunctionHelp.getDiff result places the caret one before
        /// it.
        /// </summary>
        private void checkLr(object sender, RoutedEventArgs e)
        {
            TextBox myTxt = (TextBox)sender;
            string result = myTxt.Text.ToString();
            if(result.Trim() == "")
            {
                myTxt.Text = "";
                return;
            }
            if ((result.Length != 2 && result.Length != 5) || !FunctionHelp.ChkIsNumber(result.Substring(result.Length - 1, 1)))
            {
                string Jt = (myTxt.Tag).ToString();
                ArrayList _ary = null;
                if (this.JtValue == "1")
                {
                    _ary = this.jtB1[Jt];
                }
                else
                {
                    _ary = this.jtB0[Jt];
                }
                ArrayList ary = FunctionHelp.f_split(result,",");
                if ((ary[ary.Count - 1].ToString().Length != 2 && ary[ary.Count - 1].ToString().Length != 5) && (_ary.Count == ary.Count))
                {
                    _ary.RemoveAt(_ary.Count - 1);
                }
                string valchange = String.Join(",", (string[])_ary.ToArray(typeof(string)));
                var cif = FunctionHelp.getDiff(myTxt.Text, valchange);
                myTxt.Text = valchange.Trim();
                if (cif > 0)
                {
                    myTxt.Select(cif - 1, 0);
                }
            }
        }
        /// <summary>
        /// Returns the index of an earlier entry that already holds a tooth of the last entry,
        /// whose teeth come from FunctionHelp.splitA; -1 with fewer than two entries, when splitA
        /// gives null or when nothing overlaps. The check stops at the first item that is not two
        /// characters.
        /// </summary>
        private int checkIdx(ArrayList jtA)
        {
            if (jtA.Count < 2)
            {
                return -1;
            }
            ArrayList sd = FunctionHelp.splitA(jtA[jtA.Count - 1].ToString());
            if (sd == null)
            {
                return -1;
            }
            string[] ay = (string[])jtA.ToArray(typeof(string));
            ay = ay.RemoveAt(ay.Length - 1);
            var allval = string.Join(",", ay);
            foreach (string idx in sd)
            {
                if (idx.Length != 2)
                {
                    break;
                }
                int cc = int.Parse(idx.Substring(1, 1));
                string tmpv = FunctionHelp.checkIns(idx.Substring(0, 1), allval, cc,cc);
                if (tmpv != "-1") { return int.Parse(tmpv); }
            }
            return -1;
        }
        /// <summary>
        /// Deselects one tooth on the current side. On the "0" side a tooth inside an unlinked
        /// range first breaks that range into single teeth (box and row) so only this tooth goes,
        /// while a tooth in a linked range removes the whole range entry. The entry is cut from the
        /// box under RecoverFlag 3, so setJtAll only resyncs jtB, and dealTooth then undraws it.
        /// </summary>
        private void delTooth(string btnName)
        {
            string up1 = btnName.Substring(0, 1);
            var nIdx = btnName.Substring(1, 1);
            string UpDown = "AB";
            if (up1 == "C" || up1 == "D")
            {
                UpDown = "CD";
            }
            TextBox tmpTxt = ControlsSearchHelper.GetChildObject<TextBox>(this, "txtXfwz" + UpDown);
            string ct = tmpTxt.Text;
            var delPos = "";
            if (JtValue == "0")
            {
                Tooth spObj = this.myTooth.FindFirst(item => item.pos == btnName && item.jt0 == "1");
                if (spObj == null)
                {
                    return;
                }
                var idx = FunctionHelp.checkIns(up1, ct, int.Parse(nIdx), int.Parse(nIdx));
                if (idx != "-1")
                {
                    delPos = FunctionHelp.f_split(ct, ",")[int.Parse(idx)].ToString();
                    if (delPos.IndexOf("-") > 0 && checkLq(btnName) == 0)
                    {
                        ct = lgDis("", delPos);
                        this.myvm.RecoverFlag = 2;
                        tmpTxt.Text = GetSort(tmpTxt.Text.Replace(delPos, ct));
                        this.myvm.RecoverFlag = 0;
                        Material spec = myvm.Jt0Mate.FindFirst(item => item.Pos.IndexOf(delPos) >= 0);
                        if (spec != null)
                        {
                            spec.Pos = spec.Pos.Replace(delPos, ct);
                        }
                        delPos = btnName;
                    }
                }
                if (delPos != "")
                {
                    this.myvm.RecoverFlag = 3;
                    // The three Replace calls remove the entry whether it sits after a comma,
                    // before one or alone.
                    ct = tmpTxt.Text.Replace("," + delPos, "").Replace(delPos + ",", "").Replace(delPos, "");
                    tmpTxt.Text = ct == "" ? "" : ct.Trim();
                    this.myvm.RecoverFlag = 0;
                    dealTooth(delPos, 0, 1,"0");
                }
            }
            else
            {
                Tooth spObj = this.myTooth.FindFirst(item => item.pos == btnName && item.jt1 == "1");
                if (spObj == null)
                {
                    return;
                }
                this.myvm.RecoverFlag = 3;
                ct = tmpTxt.Text.Replace("," + btnName, "").Replace(btnName + ",", "").Replace(btnName, "");
                tmpTxt.Text = ct == "" ? "" : ct.Trim();
                this.myvm.RecoverFlag = 0;
                dealTooth(btnName, 0, 1,"0");
            }
            return;
        }
        /// <summary>
        /// Toggles a tooth: an unselected one is appended to its jaw box, and that write with
        /// RecoverFlag 0 makes setJtAll draw and collect it; a selected one goes through delTooth.
        /// The box is then re-sorted under RecoverFlag 2 after a 300 ms wait that blocks the
        /// calling thread.
        /// </summary>
        private void ClickTooth(object sender, RoutedEventArgs e)
        {
            Button btn = (sender as Button);
            string btnName = btn.Name.Replace("Btn", "");
            string up1 = btnName.Substring(0, 1);
            var nIdx = btnName.Substring(1, 1);
            string UpDown = "AB";
            if (up1 == "C" || up1 == "D")
            {
                UpDown = "CD";
            }

            TextBox tmpTxt = ControlsSearchHelper.GetChildObject<TextBox>(this, "txtXfwz" + UpDown);
            if (JtValue == "0")
            {

                Tooth spObj = this.myTooth.FindFirst(item => item.pos == btnName && item.jt0 == "1");
                if (spObj == null)
                {
                    beforeDelNum = 1;
                    if (string.IsNullOrEmpty(tmpTxt.Text.Trim()))
                    {
                        tmpTxt.Text = btnName.Trim();
                    }
                    else
                    {
                        tmpTxt.Text = tmpTxt.Text + "," + btnName.Trim();
                    }
                }
                else
                {
                    delTooth(btnName);
                }
            }
            else
            {
                Tooth spObj = this.myTooth.FindFirst(item => item.pos == btnName && item.jt1 == "1");
                if (spObj == null)
                {
                    beforeDelNum = 1;
                    if (string.IsNullOrEmpty(tmpTxt.Text.Trim()))
                    {
                        tmpTxt.Text = btnName.Trim();
                    }
                    else
                    {
                        tmpTxt.Text = tmpTxt.Text + "," + btnName.Trim();
                    }
                }
                else
                {
                    delTooth(btnName);
                }
            }
            Task.Delay(300).Wait();
            this.myvm.RecoverFlag = 2;
            tmpTxt.Text = GetSort(tmpTxt.Text);
            this.myvm.RecoverFlag = 0;
        }
        /// <summary>
        /// Passes the side's list for the jaw and the entry to FunctionHelp.AddAList with flag 0,
        /// stores the result and pushes the dictionary to the view model; nothing happens while
        /// that side's dictionary is null.
        /// </summary>
        private void DelJtB(string UpDown, string tooth)
        {
            if (JtValue == "1")
            {
                if (jtB1 == null) { return; }
                jtB1[UpDown] =FunctionHelp.AddAList(0, tooth, jtB1[UpDown]);
                myvm.SetJtB(1, jtB1);
                return;
            }
            if (jtB0 == null) { return; }
            jtB0[UpDown] = FunctionHelp.AddAList(0, tooth, jtB0[UpDown]);
            myvm.SetJtB(0, jtB0);
        }
        /// <summary>
        /// Stores a jaw's list for the current side, dropping one trailing empty element left by a
        /// trailing comma, and pushes the dictionary to the view model; does nothing while the
        /// dictionary is null.
        /// </summary>
        private void SetJtB(string UpDown,ArrayList jtA)
        {
            if(jtA.Count > 0 && jtA[jtA.Count - 1].ToString() == "")
            {
                jtA.RemoveAt(jtA.Count - 1);
            }
            if (JtValue == "1")
            {
                if (jtB1 == null) { return; }
                jtB1[UpDown] = jtA;
                myvm.SetJtB(1, jtB1);
                return;
            }
            if (jtB0 == null) { return; }
            jtB0[UpDown] = jtA;
            myvm.SetJtB(0, jtB0);
        }
        /// <summary>
        /// Text-changed handler for a jaw box whose Tag is "AB" or "CD". Writes made under a
        /// nonzero RecoverFlag only copy non-empty text into jtB. User edits are normalised with
        /// FunctionHelp.regTxt and compared entry by entry with the stored list: removed or altered
        /// entries are undrawn, an entry overlapping an earlier one restores the old text, and a
        /// newly completed last entry is drawn before the list is stored.
        /// </summary>
        private void setJtAll(object sender, TextChangedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            string flag = (txt.Tag).ToString();
            string result = txt.Text.ToString();
            if(this.myvm.RecoverFlag != 0)
            {
                if(result != "")
                {
                    SetJtB(flag, FunctionHelp.f_split(result.Trim(), ","));
                }
                return;
            }
            var valchange = FunctionHelp.regTxt(result, flag);
            var valchange2 = valchange.Replace(",", "").Replace("-", "");
            if (valchange != "" && valchange != result)
            {
                // A single typed character whose normalised form differs from its own upper-case
                // form, with 1, 2, 4, 3 mapped to A, B, C, D, clears the box; any other changed
                // normalisation is written back under RecoverFlag 2, so it is only synced into
                // jtB.
                if (valchange.Length == 1 && result.Length == 1 && valchange != result.ToUpper().Replace("1", "A").Replace("2", "B").Replace("4", "C").Replace("3", "D"))
                {
                    txt.Text = "";
                    return;
                }
                this.myvm.RecoverFlag = 2;
                txt.Text = valchange.Trim();
                txt.Select(txt.Text.Length, 0);
                this.myvm.RecoverFlag = 0;
                return;
            }
            
            ArrayList _ary=null;
            if (JtValue == "1")
            {
                if(jtB1 == null)
                {
                    jtB1 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
                }
                _ary = this.jtB1[flag];
            }
            else
            {
                if (jtB0 == null)
                {
                    jtB0 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
                }
                _ary = this.jtB0[flag];
            }
            ArrayList ary = FunctionHelp.f_split(valchange,",");
            if (_ary.Count > 0)
            {
                // A trailing comma or hyphen means an entry is still being typed, so nothing is
                // drawn yet.
                if (valchange.EndsWith(",") || valchange.EndsWith("-"))
                {
                    return;
                }
                // A single entry shorter than the stored first entry means characters were
                // deleted, so the stored entry is undrawn.
                if (valchange.IndexOf(",") < 0)
                {
                    if (_ary[0].ToString().Length > valchange.Length)
                    {
                        dealTooth(_ary[0].ToString(), 0, 1,"0");
                        return;
                    }
                }
            }
            // Empty text or one character: with exactly one stored entry, that entry is undrawn
            // and the list emptied.
            if (valchange.Trim() == "" || valchange.Length == 1)
            {
                ary = new ArrayList();
                if (_ary.Count == 1)
                {
                    dealTooth(_ary[0].ToString(), 0, 1, "0");
                    SetJtB(flag, ary);
                }
                return;
            }
            // An incomplete last entry with matching counts means the stored last entry is being
            // edited, so it is undrawn.
            valchange2 = ary[ary.Count - 1].ToString();
            if (valchange2.Length == 1 || valchange2 == "")
            {
                if (_ary.Count == ary.Count)
                {
                    dealTooth(_ary[_ary.Count - 1].ToString(), 0, 1, "0");
                }
                return;
            }
            // A complete last entry that overlaps an earlier entry restores the stored text
            // instead of being accepted.
            if (valchange2.Length == 2 || valchange2.Length == 5)
            {
                if(this.checkIdx(ary)>=0)
                {
                    this.myvm.RecoverFlag = 2;
                    txt.Text = string.Join(",", (string[])_ary.ToArray(typeof(string))).Trim(); ;
                    this.myvm.RecoverFlag = 0;
                    return;
                }
            }
            if (_ary.Count > 0)
            {
                try
                {
                    // Walks stored and new entries side by side. At the last new entry, myflag 1
                    // means an entry was removed or a complete entry changed, and myflag 2 means a
                    // complete stored entry became incomplete; both undraw the last stored entry,
                    // and 1 also restores the text from the stored list.
                    for (int i = 0; i < ary.Count; i++)
                    {
                        if (i >= _ary.Count) { break; }
                        if (i == ary.Count - 1)
                        {
                            int myflag = 0;
                            if (_ary.Count > ary.Count || (!FunctionHelp.ChkIsNumber(ary[i].ToString().Substring(ary[i].ToString().Length - 1, 1)) && FunctionHelp.ChkIsNumber(_ary[i].ToString().Substring(_ary[i].ToString().Length - 1, 1))))
                            {
                                if (_ary.Count > ary.Count)
                                {
                                    myflag = 1;
                                }
                                else
                                {
                                    myflag = 2;
                                }
                            }
                            else if (_ary[i].ToString() != ary[i].ToString() && FunctionHelp.ChkIsNumber(ary[i].ToString().Substring(ary[i].ToString().Length - 1, 1)) && FunctionHelp.ChkIsNumber(_ary[i].ToString().Substring(_ary[i].ToString().Length - 1, 1)))
                            {
                                myflag = 1;
                            }
                            if (myflag == 0)
                            {
                                continue;
                            }
                            dealTooth(_ary[_ary.Count - 1].ToString(), 0, 1,"0");
                            if (myflag == 1)
                            {
                                string valchangeJt = String.Join(",", (string[])_ary.ToArray(typeof(string)));
                                var cif = FunctionHelp.getDiff(txt.Text, valchangeJt);
                                this.myvm.RecoverFlag = 2;
                                txt.Text = valchangeJt.Trim();
                                this.myvm.RecoverFlag = 0;
                                if (cif > 0)
                                {
                                    txt.Select(cif - 1, 0);
                                }
                            }
                            
                            return;
                        }
                        else if (_ary[i].ToString() != ary[i].ToString())
                        {
                            // A differing middle entry that equals the stored entry joined with
                            // the next (a deleted comma, e.g. "A1" and "A2" into "A1A2") undraws
                            // the next one, otherwise this one; the text is then rebuilt from the
                            // stored list.
                            if ((i < (_ary.Count-1)) && (_ary[i].ToString() + _ary[i + 1].ToString() == ary[i].ToString()))
                            {
                                dealTooth(_ary[i+1].ToString(), 0, 1, "0");
                            }
                            else
                            {
                                dealTooth(_ary[i].ToString(), 0, 1,"0");
                            }
                            ary = _ary;
                            string valchangeJt = String.Join(",", (string[])_ary.ToArray(typeof(string)));
                            var cif = FunctionHelp.getDiff(txt.Text, valchangeJt);
                            this.myvm.RecoverFlag = 2;
                            txt.Text = valchangeJt.Trim();
                            this.myvm.RecoverFlag = 0;
                            if (cif > 0)
                            {
                                txt.Select(cif - 1, 0);
                            }
                            return;
                        }
                    }
                }
                catch
                {

                }
            }
            // Example: stored ["A1"] and typed "A1,A2" pass the loop unchanged, so "A2" differs
            // from the stored last entry and is drawn with its row's chi_type before the new list
            // is stored.
            if (ary.Count>0)
            {
                valchange2 = ary[ary.Count - 1].ToString();
            }
            if (_ary.Count > 0 && valchange2 == _ary[_ary.Count - 1].ToString())
            {

            }
            else
            {
                dealTooth(valchange2, 1, 1, f_get_chiType(valchange2));
            }
            SetJtB(flag, ary);
            txt.Select(txt.Text.Length, 0);
            return;
        }
        /// <summary>
        /// Settles range rows after a conversion choice: a range row with chi_type "-1" becomes "1"
        /// and its range is written back into the box as single teeth; a range row with "2" whose
        /// first tooth is not linked yet is drawn with links, using bind 0 so no row is collected.
        /// </summary>
        public void compareTwo()
        {
            foreach(Material _item in this.myvm.Jt0Mate)
            {
                if(_item.Pos.Length == 5 && _item.Pos.IndexOf("-") > 0)
                {
                    if (_item.chi_type == "-1")
                    {
                        _item.chi_type = "1";
                        string tmpv = lgDis("", _item.Pos);
                        string tIdx = "AB".IndexOf(_item.Pos.Substring(0, 1)) == -1 ? "CD" : "AB";
                        TextBox tmpTxt = ControlsSearchHelper.GetChildObject<TextBox>(this, "txtXfwz" + tIdx);
                        this.myvm.RecoverFlag = 2;
                        tmpTxt.Text = GetSort(tmpTxt.Text.Replace(_item.Pos, tmpv).Trim());
                        this.myvm.RecoverFlag = 0;
                    }
                    if (_item.chi_type == "2")
                    {
                        if (checkLq(_item.Pos.Substring(0, 2)) == 0)
                        {
                            dealTooth(_item.Pos, 1, 0, _item.chi_type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles select-all for a jaw: the first call appends every missing position 1 to 7 of
        /// both quadrants, each append going through setJtAll which draws it, and the next call
        /// deselects every present one through delTooth. Presence is checked against the text as it
        /// was when the call started.
        /// </summary>
        private void selAll(string txtName)
        {
            if (SelAC == null)
            {
                SelAC = new Hashtable();
            }
            int flag = 1;
            if (SelAC.Contains(txtName))
            {
                flag = 0;
                SelAC.Remove(txtName);
            }
            else
            {
                SelAC.Add(txtName, "");
            }
            TextBox txt = ControlsSearchHelper.GetChildObject<TextBox>(this, "txtXfwz" + txtName);
            string tmpv = txt.Text;
            string tmpv1 = "-1";
            if (tmpv == "")
            {
                tmpv1 = "-1";
            }
            for (int i = 1; i < 8; i++)
            {
                if (tmpv != "")
                {
                    tmpv1 = FunctionHelp.checkIns(txtName.Substring(0, 1), tmpv, i, i);
                }
                if (flag == 1 && tmpv1 == "-1")
                {
                    txt.Text = txt.Text + ((txt.Text == "") ? "" : ",") + txtName.Substring(0, 1) + i.ToString();
                }
                if (flag == 0 && tmpv1 != "-1")
                {
                    delTooth(txtName.Substring(0, 1) + i.ToString());
                }
            }
            for (int i = 1; i < 8; i++)
            {
                if (tmpv != "")
                {
                    tmpv1 = FunctionHelp.checkIns(txtName.Substring(1, 1), tmpv, i, i);
                }
                if (flag == 1 && tmpv1 == "-1")
                {
                    txt.Text = txt.Text + ((txt.Text == "") ? "" : ",") + txtName.Substring(1, 1) + i.ToString();
                }
                if (flag == 0 && tmpv1 != "-1")
                {
                    delTooth(txtName.Substring(1, 1) + i.ToString());
                }
            }
        }
        private void selUp(Object sender, RoutedEventArgs e)
        {
            selAll("AB");
        }
        private void selDown(Object sender, RoutedEventArgs e)
        {
            selAll("CD");
        }
        /// <summary>
        /// Toggles both jaws, each keeping its own state in SelAC.
        /// </summary>
        private void selUpDown(Object sender, RoutedEventArgs e)
        {
            selAll("AB");
            selAll("CD");
        }
        private void clearAll(Object sender, RoutedEventArgs e)
        {
            ClearUpDown();
        }
        /// <summary>
        /// With flag 1, replaces the view model's arrays with FunctionHelp.cloneObjectFn results of
        /// the host arrays, skipping any that are null; other flags do nothing.
        /// </summary>
        public void toMyvm(int flag)
        {
            object myres = null;
            if (flag == 1)
            {
                if (this.Jt0Mate != null)
                {
                    myres = FunctionHelp.cloneObjectFn<Material[]>(this.Jt0Mate);
                    myvm.Jt0Mate = (Material[])myres;
                }
                if (this.Jt1Mate != null)
                {
                    myres = FunctionHelp.cloneObjectFn<Material[]>(this.Jt1Mate);
                    myvm.Jt1Mate = (Material[])myres;
                }

            }
        }
        /// <summary>
        /// Initialises the view model's step and arrays from the host values, then 300 ms later
        /// theout reselects a row and wires the drag handlers.
        /// </summary>
        private void setStep(Object sender, RoutedEventArgs e)
        {
            myvm.step = int.Parse(this.CurStep);
            myvm.CurStep = this.CurStep;
            toMyvm(1);
            
            System.Timers.Timer myTimer = new System.Timers.Timer();
            myTimer.Interval = 300;
            myTimer.Elapsed += new System.Timers.ElapsedEventHandler(theout);
            myTimer.AutoReset = false;
            myTimer.Enabled = true;
        }
        /// <summary>
        /// Runs on the timer thread: RefBtn queues the row reselect, and the queued block wires
        /// drag handlers to tooth buttons nested as Grid, Canvas, Grid, Button under myToothPic.
        /// AllowDrop marks a top-level child as done, and the loop stops at the first marked child,
        /// so a later call does not add handlers twice. handledEventsToo is true because a Button
        /// marks its own mouse-button events handled.
        /// </summary>
        public void theout(object source, ElapsedEventArgs e)
        {
            RefBtn();
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                foreach (UIElement _item in this.myToothPic.Children)
                {
                    if (_item.AllowDrop == true)
                    {
                        break;
                    }
                    _item.AllowDrop = true;
                    // A Drop handler is added on this control for each top-level child processed.
                    this.Drop += new DragEventHandler(Element_Drop);
                    if (_item is Grid)
                    {
                        foreach (UIElement _item2 in (_item as Grid).Children)
                        {
                            if (_item2 is Canvas)
                            {
                                foreach (UIElement _item3 in ((_item2 as Canvas)).Children)
                                {
                                    if (_item3 is Grid)
                                    {
                                        foreach (UIElement _item4 in (_item3 as Grid).Children)
                                        {
                                            if (_item4 is Button)
                                            {
                                                _item4.AllowDrop = true;
                                                _item4.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(Element_MouseLeftButtonDown), true);
                                                _item4.AddHandler(MouseMoveEvent, new MouseEventHandler(Element_MouseMove), true);
                                                _item4.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(Element_MouseLeftButtonUp), true);
                                                _item4.DragOver += new DragEventHandler(Element_DragOver);

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }));
        }
        /// <summary>
        /// Highlights the clicked row button in red and returns the previously highlighted one to
        /// dark grey; buttons with Tag "1" or "-1" are left alone.
        /// </summary>
        private void changeBtn(Object sender)
        {
            Button myBtn = (sender as Button);
            string refVal = (sender as Button).Tag.ToString();
            if (refVal == "1" || refVal == "-1")
            {
                return;
            }
            if (myBtn != lastBtn)
            {
                if (lastBtn != null)
                {
                    lastBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#111111"));
                }
                lastBtn = myBtn;
            }
            myBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0000"));
        }
        //为某项具体内容进行编辑
        private void editProject(Object sender, RoutedEventArgs e)
        {
            // Loads a row into the editor: its positions split into AB and CD lists become jtB0
            // with the row's pick as seted0 at step 4, or jtB1 and seted1 otherwise, and UpJt
            // shows the row being edited. The chart is redrawn only when beforeDelNum is set or
            // the call came from a real click (e not null). The call right after NumChange returns
            // here without editing.
            if (numchange == 1) { numchange = 0; return; }
            var btn = sender as Button;
            var WB = ControlsSearchHelper.GetParentObject<ListBoxItem>(btn, ""); ;
            Material mydemand = (Material)(WB.DataContext);
            if (mydemand.Pos == "")
            {
                if (lastBtn == null) { UpIdx = UpIdx + 1;
                    // During automatic reselection a row with an empty Pos is skipped by recursing
                    // to the next row until one has positions or GetUpIdx runs out of buttons.
                    Button UpIdxOne = GetUpIdx(UpIdx);
                    if (UpIdxOne != null)
                    {
                        editProject(UpIdxOne, e);
                    }
                }
                return;
            }
            changeBtn(sender);
            var tmpjt = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            Material editM = null;
            string[] tmpSet = null;
            try
            {
                if (this.JtValue == "0")
                {
                    if (this.IsAdd == "1")
                    {
                        // In add mode the host arrays are refreshed from the view model before the
                        // row is looked up by uniid.
                        this.Jt0Mate = this.myvm.Jt0Mate;
                    }
                    editM = this.Jt0Mate.FindFirst(item => item.uniid == mydemand.uniid);
                }
                else
                {
                    if (this.IsAdd == "1")
                    {
                        this.Jt1Mate = this.myvm.Jt1Mate;
                    }
                    if (this.seted1 != null)
                    {
                        editM = this.Jt1Mate.FindFirst(item => item.uniid == mydemand.uniid);
                    }
                }
                // A row not found in the host arrays is used as it is.
                if (editM == null)
                {
                    tmpSet = new string[] { mydemand.id, mydemand.GoodsName,mydemand.JtPlat,mydemand.JtModel,mydemand.uniid };
                    myvm.UpJt = "正编辑：" + mydemand.Pos + " " + mydemand.GoodsName;
                    if (IsAdd == "0" && !String.IsNullOrEmpty(mydemand.top_cate))
                    {
                        myvm.CateName = mydemand.top_cate;
                    }
                    editMat = mydemand;
                }
                else
                {
                    tmpSet = new string[] { editM.id, editM.GoodsName, editM.JtPlat, editM.JtModel, editM.uniid };
                    myvm.UpJt = "正编辑：" + editM.Pos + " " + editM.GoodsName;
                    if (IsAdd == "0" && !String.IsNullOrEmpty(editM.top_cate))
                    {
                        myvm.CateName = editM.top_cate;
                    }
                    editMat = editM;
                }
                // Each comma entry goes to the AB list when it starts with A or B and to CD
                // otherwise, without duplicates; e.g. "A3-B2,C1" gives AB ["A3-B2"] and CD ["C1"].
                foreach (string iii in mydemand.Pos.Split(",", StringSplitOptions.None))
                {
                    if (iii.Length == 0)
                    {
                        continue;
                    }
                    var tmpTp = "AB".IndexOf(iii.Substring(0, 1)) == -1 ? "CD" : "AB";
                    if (!tmpjt[tmpTp].Contains(iii))
                    {
                        tmpjt[tmpTp].Add(iii);
                    }
                }
                if (this.myvm.step == 4)
                {
                    this.jtB0 = tmpjt;
                    this.seted0 = tmpSet;
                }
                else
                {
                    this.jtB1 = tmpjt;
                    this.seted1 = tmpSet;
                }
                if (e != null)
                {
                    beforeDelNum = 1;
                }
                if (beforeDelNum == 0)
                {
                    return;
                }
                beforeDelNum = 0;
                f_clear_add(myvm.step,0);
                return;
            }
            catch (Exception msg)
            {
                // An error while loading is caught here; whatever was assigned before it stays in
                // place.
                string myerr = msg.Message;
            }
        }
        /// <summary>
        /// Goes back to step 1 through SaveData, only for the "0" side.
        /// </summary>
        public void DealProAfter(string jtValue)
        {
            if (jtValue == "0")
            {
                SaveData(myvm.Jt0Mate, myvm.Jt1Mate, myvm.CateName, 1);
            }
        }
        /// <summary>
        /// Row action buttons chosen by Tag: "7" copies or re-picks the row, "8" excludes teeth
        /// from a single range entry, "9" deletes the row after confirmation. The lists are rebound
        /// afterwards unless the action returned early.
        /// </summary>
        public void DealPro(Object sender, RoutedEventArgs e)
        {
            var WB = ControlsSearchHelper.GetParentObject<ListBoxItem>((DependencyObject)sender, ""); ;
            Material mydemand = (Material)(WB.DataContext);
            string myopt = (sender as Button).Tag.ToString();
            if (myopt == "7")
            {
                this.copyProj(mydemand);
            }
            if (myopt == "8")
            {
                string refVal = mydemand.Pos;
                // Exclusion works only for a row whose Pos is one range with no comma.
                if (refVal.IndexOf(",") >= 0 || refVal.IndexOf("-") < 0)
                {
                    FunctionHelp.ShowMsgBox("注意！该功能仅对连冠标记（-）的项目有效！", 2);
                    return;
                }
                Result retVal = FunctionHelp.ShowPrompt("请输入需排除的牙位", refVal.Substring(0, 1), (DependencyObject)sender);
                if ((retVal.msg == null) || (retVal.data == ""))
                {
                    return;
                }
                else
                {
                    // The answer is normalised (full-width commas and spaces become commas,
                    // trimmed, upper-cased), then FunctionHelp.refExc and ComputeNum recompute Pos
                    // and GoodsNum from it.
                    string tmpv = retVal.data.ToString().Replace("，", ",").Replace(" ", ",").Trim().ToUpper();
                    if (!String.IsNullOrEmpty(tmpv))
                    {
                        mydemand.exclude = tmpv;
                        string newStr = FunctionHelp.refExc(mydemand.Pos, mydemand.exclude);
                        mydemand.Pos = newStr;
                        mydemand.GoodsNum = FunctionHelp.ComputeNum(mydemand.Pos, mydemand.exclude);
                    }
                }
            }
            if (myopt == "9")
            {
                if (FunctionHelp.showConfirm("确定要删除此项目吗？",this) != true)
                {
                    return;
                }
                // beforeDelNum takes the row count before the delete so the next reselect redraws
                // the chart. In add mode the last "0"-side row cannot be deleted; when editing,
                // deleting it also clears the boxes and drawing.
                if (JtValue == "0")
                {
                    this.beforeDelNum = this.myvm.Jt0Mate.Length;
                    if (this.beforeDelNum == 1)
                    {
                        if (IsAdd == "1")
                        {
                            FunctionHelp.ShowMsgBox("删除失败！订单必须有修复要求！", 2);
                            return;
                        }
                        this.Clear();
                        ClearTooths();   
                    }
                    this.myvm.Jt0Mate = this.myvm.Jt0Mate.Remove(mydemand);
                }
                else
                {
                    beforeDelNum = this.myvm.Jt1Mate.Length;
                    this.myvm.Jt1Mate = this.myvm.Jt1Mate.Remove(mydemand);
                }
            }

            ListBind();
        }
        /// <summary>
        /// Row +/- buttons (Tag "1" increments) move GoodsNum and a numeric exclude in the same
        /// direction, a non-numeric exclude counting as 0; decrementing stops at GoodsNum 1.
        /// Example: exclude "2", GoodsNum 3 and "+" give "3" and 4.
        /// </summary>
        private void NumChange(Object sender, RoutedEventArgs e)
        {
            numchange = 1;
            var WB = ControlsSearchHelper.GetParentObject<ListBoxItem>(sender as Button, ""); ;
            Material mydemand = (Material)(WB.DataContext);
            string sChg = (sender as Button).Tag.ToString();
            int exclude = 0;
            if (mydemand.exclude != null)
            {
                exclude = FunctionHelp.ChkIsNumber(mydemand.exclude) ? int.Parse(mydemand.exclude) : 0;
            }
            if (sChg == "1")
            {
                mydemand.exclude = (exclude + 1).ToString();
                mydemand.GoodsNum = mydemand.GoodsNum + 1;
            }
            else
            {
                if (mydemand.GoodsNum > 1)
                {
                    mydemand.exclude = (exclude - 1).ToString();
                    mydemand.GoodsNum = mydemand.GoodsNum - 1;
                }
            }
            ListBind();
        }
        /// <summary>
        /// True from a mouse-down on a free tooth until the drag ends; MouseMove, DragOver and Drop
        /// act only while it is set.
        /// </summary>
        private bool isDragDropInEffect = false;
        private Point Mypos;
        int isDrop = 0;
        /// <summary>
        /// Tooth buttons passed over during a drag, first to last; Element_Drop reads the first and
        /// last as the ends of the new range.
        /// </summary>
        private ArrayList myobjs = new ArrayList();
        /// <summary>
        /// A mouse-up with no teeth collected is a plain click and toggles the tooth through
        /// ClickTooth; the mouse capture is released first.
        /// </summary>
        private void Element_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as FrameworkElement).ReleaseMouseCapture();
            if (this.myobjs.Count == 0)
            {
                isDragDropInEffect = false;
                if (sender is Button)
                {
                    ClickTooth(sender,null);
                }
                return;
            }
        }

        /// <summary>
        /// Dragging only works on the "0" side. The first move over a new tooth records and draws
        /// it, then DoDragDrop blocks until the drag ends and Element_Drop finishes the selection;
        /// exceptions from the drag are ignored.
        /// </summary>
        private void Element_MouseMove(object sender, MouseEventArgs e)
        {
            if(this.JtValue == "1")
            {
                return;
            }
            if (isDragDropInEffect && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (!this.myobjs.Contains(sender))
                {
                    myobjs.Add(sender);
                    DrawTooth(sender, 1);
                    DataObject data = new DataObject();
                    data.SetData("Object", this);
                    try
                    {
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
                        Element_Drop(sender, null);
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// A drag starts only from a tooth not yet selected on the "0" side; a selected tooth falls
        /// through to the mouse-up click, which deselects it.
        /// </summary>
        private void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.JtValue == "1")
            {
                return;
            }
            string mypos = (sender as Button).Name.Replace("Btn", "");
            if(this.myTooth.FindFirst(item => item.pos == mypos && item.jt0 == "1") != null){ return; }
            FrameworkElement dragSource = sender as FrameworkElement;
            isDragDropInEffect = true;
            this.myobjs.Clear();
            Mypos = e.GetPosition(null);
            dragSource.CaptureMouse();
            dragSource.Cursor = System.Windows.Input.Cursors.Hand;
        }
        /// <summary>
        /// Ends a drag: the preview drawing of every collected tooth is removed, a drag that
        /// started and ended on the same tooth acts as a click, and otherwise the first and last
        /// teeth form a range. Within one quadrant the ends are ordered low to high; the range
        /// enters a jaw box only when both ends lie in that jaw, and dealTooth draws it with
        /// chi_type "2" so links appear.
        /// </summary>
        private void Element_Drop(object sender, DragEventArgs e)
        {
            if (this.JtValue == "1")
            {
                return;
            }
            if (isDragDropInEffect)
            {
                isDragDropInEffect = false;
                if (this.myobjs.Count == 0)
                {
                    return;
                }
                var btn = (this.myobjs[0] as Button);
                var btn1 = (this.myobjs[this.myobjs.Count - 1] as Button);
                string mybtnName = btn.Name.Replace("Btn", "");
                string mybtnName1 = btn1.Name.Replace("Btn", "");
                foreach (Object _item in this.myobjs)
                {
                    this.DrawTooth(_item, 0);
                }
                if (mybtnName == mybtnName1)
                {
                    this.ClickTooth(this.myobjs[0],null);
                    this.myobjs.Clear();
                    return;
                }
                else
                {
                    this.myobjs.Clear();
                    if (mybtnName.Substring(0, 1) == mybtnName1.Substring(0, 1))
                    {
                        if (int.Parse(mybtnName.Substring(1, 1)) > int.Parse(mybtnName1.Substring(1, 1)))
                        {
                            var ay = mybtnName1;
                            mybtnName1 = mybtnName;
                            mybtnName = ay;
                        }
                    }
                    if (mybtnName.StartsWith("A") || mybtnName.StartsWith("B"))
                    {
                        if(mybtnName1.StartsWith("A") || mybtnName1.StartsWith("B"))
                        {
                            this.AddTxt(this.txtXfwzAB, mybtnName + "-" + mybtnName1);
                        }
                    }
                    if (mybtnName1.StartsWith("C") || mybtnName1.StartsWith("D"))
                    {
                        if (mybtnName.StartsWith("C") || mybtnName.StartsWith("D"))
                        {
                            this.AddTxt(this.txtXfwzCD, mybtnName + "-" + mybtnName1);
                        }
                    }
                    this.dealTooth(mybtnName + "-" + mybtnName1,1,1,"2");
                }
            }
        }
        /// <summary>
        /// Appends an entry to a jaw box; that first write runs with RecoverFlag 0, so setJtAll
        /// draws the new last entry, and the sorted rewrite after it only resyncs jtB. A null entry
        /// does nothing.
        /// </summary>
        private void AddTxt(TextBox tmpTxt,string tmmVal)
        {
            if (tmmVal == null) { return; }
            tmpTxt.Text = tmpTxt.Text.Trim();
            if (string.IsNullOrEmpty(tmpTxt.Text))
            {
                tmpTxt.Text = tmmVal.Trim();
            }
            else
            {
                tmpTxt.Text = tmpTxt.Text + "," + tmmVal.Trim();
            }
            this.myvm.RecoverFlag = 2;
            tmpTxt.Text = GetSort(tmpTxt.Text);
            this.myvm.RecoverFlag = 0;
        }
        /// <summary>
        /// Each tooth dragged over is collected and drawn as selected. Reaching a tooth already
        /// present in either box ends the drag at once: the first tooth is added again as the last,
        /// so the drop is handled as a click on it.
        /// </summary>
        private void Element_DragOver(object sender, DragEventArgs e)
        {
            if (this.JtValue == "1")
            {
                return;
            }
            string mybtnName1 = (sender as Button).Name.Replace("Btn", "");
            if ((txtXfwzAB.Text + "," + txtXfwzCD.Text).IndexOf(mybtnName1) >= 0)
            {
                if(this.myobjs.Count > 0)
                {
                    this.myobjs.Add(this.myobjs[0]);
                }
                this.Element_Drop(sender, e);
                e.Handled = true;
                return;
            }
            if (!this.myobjs.Contains(sender))
            {
                this.myobjs.Add(sender);
            }
            this.DrawTooth(sender, 1);
        }
        /// <summary>
        /// Applies the choice made for each range in MyCVT, turning an unset "0" into "1";
        /// compareTwo runs on every pass. Outside categories 17, 2 and 5, when an edited row's
        /// chi_type differs from the choice, SplitMat splits the range into its own row with that
        /// value; otherwise the first row whose Pos contains the range takes the value as chi_type.
        /// </summary>
        private async void switchlg()
        {
            ComboList[] myarr = this.myvm.MyCVT;
            for (int i = 0; i < myarr.Length; i++)
            {
                ComboList tmpL = myarr[i];
                if(tmpL.value =="0") { tmpL.value = "1"; }
                this.compareTwo();
                var IsForbid = 0;
                if (this.myvm.CateName == "17" || this.myvm.CateName == "2" || this.myvm.CateName == "5")
                {
                    IsForbid = 1;
                }
                if (this.editMat != null && this.editMat.chi_type != tmpL.value && IsForbid ==0)
                {
                    myvm.SplitMat(tmpL.label,"0","0", this.editMat.GoodsName,this.editMat.JtPlat,this.editMat.JtModel,tmpL.value);
                    continue;
                }
                Material Ch = this.myvm.Jt0Mate.FindFirst(item => item.Pos.IndexOf(tmpL.label)>=0);
                if(Ch != null)
                {
                    Ch.chi_type = tmpL.value;
                }
            }
        }
        /// <summary>
        /// Resumes the save that GoStepD paused for range choices, then clears IsEdit.
        /// </summary>
        private void OnConvert(Object sender, RoutedEventArgs e)
        {
            switchlg();
            GoStepD(null, 5);
            myvm.IsEdit = "0";
        }
    }
}
