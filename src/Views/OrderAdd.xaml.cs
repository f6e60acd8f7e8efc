using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Timers;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Collections;
using System.Printing;
using System.Windows.Controls.Primitives;
using System.Data;
using System.Collections.Generic;
using File = System.IO.File;

namespace PelroLor.Views
{
    public partial class OrderAdd : Window
    {
        /// <summary>
        /// Polls for scans every 3 s once OnLoaded starts it; OnClose stops and disposes it.
        /// Without a SynchronizingObject, Elapsed runs CheckScan on a thread-pool thread, not the
        /// UI thread.
        /// </summary>
        private System.Timers.Timer t = new System.Timers.Timer();
        /// <summary>
        /// Category of the row being acted on: "1" selects Jt1Mate and the SelSys dialog, any other
        /// value selects Jt0Mate and SelMaterial. RefBtnEvent (code 7) and OnEdit set it before
        /// copyProj or SelProject read it.
        /// </summary>
        public string JtValue = "0";
        public string LgValue = "0";
        /// <summary>
        /// Stays 1 until RefBtn's first run subscribes to AddProject.SaveData, so later RefBtn
        /// calls never add that handler a second time.
        /// </summary>
        private int first = 1;
        private string beginBtn;
        private string endBtn;
        private string ContextRes;
        private int batDeal = 0;//1已处理过（第2次跳过）
        /// <summary>
        /// DealPro sets this to 1 only around DealProAfter. SaveDataEvent then first drops the
        /// current batch's rows before re-appending, instead of updating step, CateName and Added.
        /// </summary>
        private int vokeUC = 0;//0调用  1修改
        private string[] seted1;
        private string[] seted0;
        private string[] seted2;
        /// <summary>
        /// The view model is built from the two parameters and gets this window as myPageW, its
        /// owner for dialogs. DataContext is set before InitializeComponent, so XAML bindings
        /// resolve against it at once.
        /// </summary>
        public OrderAdd(int _typeParam, int wt)
        {
            myvm = new OrderAddViewModel(_typeParam, wt);
            myPageW = this;
            myvm.myPageW = myPageW;
            this.DataContext = myvm;
            JtValue = "0";
            InitializeComponent();
        }
        Result myres;
        Canvas mycanvas;
        Window myPageW;
        OrderAddViewModel myvm;
        Tooth[] myTooth;
        Hashtable myLines;
        Dictionary<string, ArrayList> jtB1, jtB0;
        /// <summary>
        /// Batch number of the project being entered. SaveDataEvent stamps it as a string on every
        /// incoming row, GoNextXm increments it, and GoStep and DealPro use it to find that batch's
        /// rows.
        /// </summary>
        int bat = 0;
        /// <summary>
        /// Hooks up buttons first. The scan timer runs only for user types "0", "3" and "9", with
        /// AutoReset so it fires repeatedly.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RefBtn();
            if (this.myvm.UserType == "0" || this.myvm.UserType == "3" || this.myvm.UserType == "9")
            {
                t.Interval = 3000;
                t.Elapsed += CheckScan;
                t.AutoReset = true;
                t.Enabled = true;
            }
        }
        public void CheckScan(Object source, ElapsedEventArgs e)
        {
            string mPatName = this.myvm.OrderSave.patient_name;
            // The patient name becomes part of the output folder name, so nothing is collected
            // until one is entered.
            if (string.IsNullOrEmpty(mPatName)) return;
            string savePath = "Scan";
            // The root scan folder is on D:, or on C: when no D: drive exists.
            string rootPath = @"D:\E齿盟扫描件";
            if (!Directory.Exists(@"D:\")) rootPath = @"C:\E齿盟扫描件";
            // When the local Scan folder exists but the root does not, the root is created and
            // this tick ends; the next tick scans it.
            if (Directory.Exists(savePath) && !Directory.Exists(rootPath)) { Directory.CreateDirectory(rootPath); return; }
            // With neither folder present the timer is stopped, not disposed, so polling ends for
            // this window.
            if (!Directory.Exists(rootPath)) { t.Stop(); return; }
            string[] dirs = Directory.GetDirectories(rootPath);
            if (dirs.Length == 0) return;
            // Orders subfolders by the first digit run in each path, largest first; "…\105_a"
            // sorts before "…\98_b", so dirs[0] is the newest scan.
            dirs = dirs.OrderBy(s => -int.Parse(Regex.Match(s, @"\d+").Value)).ToArray();
            string indir = dirs[0];
            if (!Directory.Exists("Scan")) Directory.CreateDirectory("Scan");
            string mPatId = FunctionHelp.GetFileName(indir);
            // The id is the folder-name part before the first "_" (for "105_a" it is "105"). Names
            // without "_", or that start with it, end the tick.
            if (mPatId.IndexOf("_") > 0) mPatId = mPatId.Substring(0, mPatId.IndexOf("_"));
            else return;
            string mVal = "0";
            // up.txt holds the last copied id. With "105" stored, scan 105 or any lower id returns
            // here, so each scan is copied only once.
            if (File.Exists("Scan\\up.txt")) mVal = File.ReadAllText("Scan\\up.txt");
            if (mVal != "0" && int.Parse(mPatId) <= int.Parse(mVal)) return;
            string mSrcDir = indir + "\\SourceFile";
            // Output folder is the patient name plus HHmmss, so repeated copies for one patient do
            // not collide.
            string dtString = mPatName + "_" + DateTime.Now.ToString("HHmmss");
            string mOutPath = "Scan\\" + dtString;
            if (Directory.Exists(mSrcDir))
            {
                int k = 0;
                // Both .ply and .stl files from SourceFile are copied, in that order.
                foreach (string mitem in ImTools.ArrayTools.Append(Directory.GetFiles(mSrcDir, "*.ply"),
                    Directory.GetFiles(mSrcDir, "*.stl")))
                {
                    // The output folder is created and up.txt is written only when the first file
                    // is found, so an empty SourceFile leaves no trace.
                    if (!Directory.Exists(mOutPath))
                    {
                        Directory.CreateDirectory(mOutPath);
                        File.WriteAllText("Scan\\up.txt", mPatId);
                    }
                    FunctionHelp.CopyFile(mitem, Path.Combine(mOutPath, FunctionHelp.GetFileName(mitem)));
                    k = 1;
                }
                // k is 1 only if at least one file was copied; otherwise no zip is made and UpId
                // is unchanged.
                if (k == 1)
                {
                    if (!File.Exists("Scan\\up.txt")) File.WriteAllText("Scan\\up.txt", mPatId);
                    myvm.UpId = mPatId;
                    // The zip path is the output folder path plus ".zip", e.g. Scan\Name_093015
                    // becomes Scan\Name_093015.zip.
                    string mOutPath2 = mOutPath.Replace("Scan\\" + dtString, "Scan\\" + dtString + ".zip");
                    FunctionHelp.ZipFolder(mOutPath, mOutPath2);
                }
                return;
            }
        }
        /// <summary>
        /// Opens the drop-down and asks the view model to reload Clinics filtered by the trimmed
        /// text typed so far.
        /// </summary>
        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            string mStr = ((ComboBox)sender).Text.Trim();
            ((ComboBox)sender).IsDropDownOpen = true;
            myvm.GetClinic(mStr);
        }
        /// <summary>
        /// Clears ClinicName and marks before checking Clinics, so an empty clinic list leaves both
        /// blank.
        /// </summary>
        private void SetClinic(object sender, EventArgs e)
        {
            if (myvm == null) return;
            if (((ComboBox)sender).SelectedItem == null) return;
            string oclinicName = myvm.ClinicName;
            myvm.ClinicName = "";
            myvm.OrderSave.marks = "";
            if (myvm == null) return;
            if (myvm.Clinics.Length < 1) return;
            myvm.ClinicName = ((ComboBox)sender).Text.Trim();
            // The selected AuditInfo supplies desc, shown in txtVal and copied to marks, and id,
            // which becomes clinic_id.
            txtVal.Text = ((AuditInfo)(((ComboBox)sender).SelectedItem)).desc;
            myvm.OrderSave.clinic_id = ((AuditInfo)(((ComboBox)sender).SelectedItem)).id;
            myvm.OrderSave.marks = txtVal.Text;
            // The factory list is reloaded only when the clinic name actually changed; MyFactory
            // and FIdx are reset first.
            if (oclinicName == myvm.ClinicName) return;
            this.myvm.MyFactory = null;
            this.myvm.FIdx = 0;
            this.myvm.GetFactory();
        }
        /// <summary>
        /// An empty result from the view model means no recent order and nothing happens. Only an
        /// explicit "No" cancels the confirm; a null answer continues.
        /// </summary>
        private void checkReturn(object sender, RoutedEventArgs e)
        {
            string str = myvm.checkReturn(((TextBox)sender).Text);
            if (!string.IsNullOrEmpty(str))
            {
                if (str == "0") return;//第一件
                this.myvm.OpenWin = 1;
                bool? res = FunctionHelp.showConfirm("此人员近期已有订单，是否需切换返工操作？", this);
                if (res == false) return;
                this.myvm.OpenWin = 1;
                // "1" means exactly one candidate: its order (ReturnList[0]) opens in OrderReturn
                // and this window closes. Other values open the PopPName popup for choosing.
                if (str == "1")
                {
                    FunctionHelp.showInfo2(new OrderReturn(myvm.ReturnList[0].id, Owner), Owner);
                    this.Close();
                    return;
                }
                this.PopPName.IsOpen = true;//弹框选择
                myvm.OrderSave.patient_name = ((TextBox)sender).Text;
                e.Handled = true;
            }
        }
        /// <summary>
        /// After something has been added (Added == 1), any exit button whose Tag is not "0" runs
        /// GoStep with its TabIndex instead of closing.
        /// </summary>
        private void GoExit(object sender, RoutedEventArgs e)
        {
            if (myvm.Added == 1 && ((Button)sender).Tag.ToString() != "0")//保存
            {
                GoStep(sender, e);
            }
            else this.Close();
        }
        /// <summary>
        /// The button's TabIndex is the target step number.
        /// </summary>
        private async void GoStep(object sender, RoutedEventArgs e)
        {
            int i = ((Button)sender).TabIndex;
            // Entering step 2 copies factory and clinic into the AddProject control and shows the
            // sex text ("1" is male, anything else female).
            if (i == 2)
            {
                this.mypro.Factory_name = myvm.OrderSave.factory_name;
                this.mypro.Fid = myvm.OrderSave.fid;
                this.mypro.ClinicId = myvm.OrderSave.clinic_id;
                txtSex.Text = myvm.OrderSave.patient_sex == "1" ? "男" : "女";
                // && binds tighter than ||, so this blocks when the clinic is unset (id "0")
                // outside Wt 1, or when the patient name is empty. It blocks only while leaving
                // step 1.
                if (myvm.OrderSave.clinic_id == "0" && myvm.Wt != 1 || string.IsNullOrEmpty(myvm.OrderSave.patient_name))
                {
                    if (myvm.step == 1)
                    {
                        if (myvm.OrderSave.clinic_id == "0" && myvm.Wt != 1)
                        {
                            myvm.ClinicName = "";
                            FunctionHelp.ShowMsgBox("请先选择已有诊所!", 2);
                        }
                        else
                        {
                            FunctionHelp.ShowMsgBox("请先输入患者信息!", 2);
                        }
                        return;
                    }
                }
            }
            myvm.step = i;
            // On step 4 Jt0Mate is sorted by Pos as text, descending, before compareTwo runs on
            // the AddProject control.
            if (i == 4)
            {
                ((AddProjectViewModel)this.mypro.DataContext).step = i;
                if (myvm.Jt0Mate != null)
                {
                    myvm.Jt0Mate = myvm.Jt0Mate.OrderByDescending(i => i.Pos).ToArray();
                    mypro.compareTwo();
                    // FindFirst and Remove are repeated until no row tagged with the current batch
                    // remains in the list.
                    while (true)
                    {
                        var ch = ImTools.ArrayTools.FindFirst(myvm.Jt0Mate,
                                item => item.bat == bat.ToString());
                        if (ch == null) break;
                        myvm.Jt0Mate = ImTools.ArrayTools.Remove(myvm.Jt0Mate, ch);
                    }
                }
                if (myvm.Jt1Mate != null)
                {
                    while (true)
                    {
                        var ch = ImTools.ArrayTools.FindFirst(myvm.Jt1Mate,
                                item => item.bat == bat.ToString());
                        if (ch == null) break;
                        myvm.Jt1Mate = ImTools.ArrayTools.Remove(myvm.Jt1Mate, ch);
                    }
                }

            }
        }
        /// <summary>
        /// Only an explicit "No" cancels. Incrementing bat makes rows saved afterwards a new batch;
        /// the project control is cleared and the wizard returns to step 2.
        /// </summary>
        private void GoNextXm(object sender, RoutedEventArgs e)
        {
            bool? result = FunctionHelp.showConfirm("确定添加新项目吗？", this);
            if (result == false) return;
            bat += 1;
            this.mypro.ClearData();
            myvm.step = 2;
        }
        /// <summary>
        /// Hovering shows the row's last button (its delete button) by giving it width 22; hideDel
        /// sets it back to 0. Both act only when the row has more than one button.
        /// </summary>
        private void showDel(object sender, MouseEventArgs e)
        {
            var btn = ControlsSearchHelper.GetChildObjects<System.Windows.Controls.Button>(((DependencyObject)sender), "");
            if (btn.Count > 1) btn[btn.Count - 1].Width = 22;
        }
        private void hideDel(object sender, MouseEventArgs e)
        {
            var btn = ControlsSearchHelper.GetChildObjects<System.Windows.Controls.Button>(((DependencyObject)sender), "");
            if (btn.Count > 1) btn[btn.Count - 1].Width = 0;
        }
        #region 规格
        /// <summary>
        /// Runs through the Dispatcher, so child controls created by the current layout work exist
        /// when they are searched.
        /// </summary>
        private void RefBtn()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                if (first == 1)
                {
                    first = 0;
                    AddProject myuc = ControlsSearchHelper.GetChildObject<AddProject>(this, "");
                    if (myuc != null)
                    {
                        myuc.SaveData += SaveDataEvent;
                    }
                }
                foreach (PosBtn MyButtonItem in ControlsSearchHelper.GetChildObjects<PosBtn>(this, ""))
                {
                    // Removing before adding keeps exactly one RefBtnEvent subscription per
                    // PosBtn, even though RowLoaded calls this for every row.
                    MyButtonItem.ReadData -= new PosBtn.DgRefDelegate(RefBtnEvent);
                    MyButtonItem.ReadData += new PosBtn.DgRefDelegate(RefBtnEvent);
                }
            }));
        }
        private void RowLoaded(object sender, RoutedEventArgs e)
        {
            RefBtn();
        }
        /// <summary>
        /// Merges rows sent by AddProject. In normal mode CateName is updated unless it already
        /// holds the fixed category. Step 1 returns without merging, and any other step sets Added
        /// = 1.
        /// </summary>
        public void SaveDataEvent(Material[] jt0Mate, Material[] jt1Mate, string cateName, int step)
        {
            Material[] newMate; Material[] newMate2;
            if (vokeUC == 0)
            {
                if (myvm.CateName != "活动修复") myvm.CateName = cateName;
                myvm.step = step;
                if (step == 1) return;
                myvm.Added = 1;
            }
            else
            {
                // In modify mode (vokeUC 1) the current batch's rows are dropped first, so the
                // rows sent again replace them rather than being duplicated.
                if (myvm.Jt1Mate != null)
                {
                    foreach (Material item in myvm.Jt1Mate)
                    {
                        if (item.bat == bat.ToString()) myvm.Jt1Mate = ImTools.ArrayTools.Remove(myvm.Jt1Mate, item);
                    }
                }
                if (myvm.Jt0Mate != null)
                {
                    foreach (Material item in myvm.Jt0Mate)
                    {
                        if (item.bat == bat.ToString()) myvm.Jt0Mate = ImTools.ArrayTools.Remove(myvm.Jt0Mate, item);
                    }
                }
            }
            //铸造
            newMate = new Material[] { };
            // Appends to a clone of the existing array. The incoming Material objects themselves
            // are stamped with bat. Example: two batch-0 rows plus one incoming row with bat 1
            // give three rows. A null argument leaves that list as it was.
            if (myvm.Jt1Mate != null) newMate = (Material[])myvm.Jt1Mate.Clone();
            if (jt1Mate != null)
            {
                foreach (Material item in jt1Mate)
                {
                    item.bat = bat.ToString();
                    newMate = ImTools.ArrayTools.Append(newMate, item);
                }
                myvm.Jt1Mate = newMate;
            }
            //其他
            newMate2 = new Material[] { };
            if (myvm.Jt0Mate != null) newMate2 = (Material[])myvm.Jt0Mate.Clone();
            if (jt0Mate != null)
            {
                foreach (Material item in jt0Mate)
                {
                    item.bat = bat.ToString();
                    newMate2 = ImTools.ArrayTools.Append(newMate2, item);
                }
                myvm.Jt0Mate = newMate2;
            }
            ListBind();
        }
        /// <summary>
        /// Clearing ItemsSource first makes each ListBox rebuild even when the array reference is
        /// unchanged and only row fields were mutated.
        /// </summary>
        private void ListBind()
        {
            listJt.ItemsSource = null;
            listJt.ItemsSource = myvm.Jt1Mate;
            listMt.ItemsSource = null;
            listMt.ItemsSource = myvm.Jt0Mate;
        }
        /// <summary>
        /// Codes 2–9 act on an existing row, found by goods name and exact Pos in the list jtValue
        /// selects. Any other code opens a goods picker and passes the choice to SetMat. Exceptions
        /// are caught and ignored, so a failure skips ListBind.
        /// </summary>
        public void RefBtnEvent(string myName, string jtValue, string rawGoodsName, string rawPos, string chiType, string proid, int isNew)
        {
            try
            {
                bool? res;
                res = false; string[] goods = null;
                if (isNew == 9 || isNew == 8 || isNew == 7 || isNew == 6 || isNew == 5 || isNew == 4 || isNew == 3 || isNew == 2)
                {
                    Material? mydemand = null;
                    if (jtValue == "0") mydemand = ImTools.ArrayTools.FindFirst(myvm.Jt0Mate,
                       item => item.GoodsName == rawGoodsName && item.Pos == rawPos);
                    else mydemand = ImTools.ArrayTools.FindFirst(myvm.Jt1Mate,
                       item => item.GoodsName == rawGoodsName && item.Pos == rawPos);
                    // Code 2: when Pos has several comma segments, checkIns, given myName's first
                    // character and second digit, returns the index of the clicked segment. That
                    // segment is replaced in Pos by refExc's result.
                    if (isNew == 2)
                    {
                        ArrayList arr = FunctionHelp.f_split(rawPos, ",");
                        string delTooth = rawPos;
                        if (arr.Count > 1)
                        {
                            string mystr = FunctionHelp.checkIns(myName.Substring(0, 1), rawPos, int.Parse(myName.Substring(1, 1)), int.Parse(myName.Substring(1, 1)));
                            delTooth = arr[int.Parse(mystr)].ToString();
                        }
                        string newtooth = FunctionHelp.refExc(delTooth, "");
                        mydemand.Pos = mydemand.Pos.Replace(delTooth, newtooth);
                        ListBind();
                        return;
                    }
                    // Code 5: a null msg from the prompt means it was cancelled. Non-empty input
                    // is cleaned by regTxt, appended after a comma, and GoodsNum is recomputed.
                    if (isNew == 5)
                    {
                        Result _res = FunctionHelp.ShowPrompt("请录入新加牙位", "", this);
                        if (_res.msg == null) return;
                        if (!string.IsNullOrEmpty(_res.data.ToString()))
                        {
                            mydemand.Pos = $"{mydemand.Pos},{FunctionHelp.regTxt(_res.data.ToString(), "")}";
                            mydemand.GoodsNum = FunctionHelp.ComputeNum(mydemand.Pos, mydemand.exclude);
                        }
                    }
                    // Code 6 removes one tooth, e.g. Pos "11,12,13" with myName "12" becomes
                    // "11,13". If the tooth is the whole Pos, the code becomes 9 and the row is
                    // deleted.
                    if (isNew == 6)
                    {
                        if (rawPos == myName) isNew = 9;
                        else
                        {
                            mydemand.Pos = mydemand.Pos.Replace($",{myName}", "").Replace($"{myName},", "").Replace(myName, "");
                            mydemand.GoodsNum = FunctionHelp.ComputeNum(mydemand.Pos, mydemand.exclude);
                        }
                    }
                    if (isNew == 9)
                    {
                        if (jtValue == "0") myvm.Jt0Mate = ImTools.ArrayTools.Remove(myvm.Jt0Mate, mydemand);
                        else myvm.Jt1Mate = ImTools.ArrayTools.Remove(myvm.Jt1Mate, mydemand);
                    }
                    // Code 8 expects myName as "segment/excluded". With a single segment, exclude
                    // is set on the row itself and Pos and GoodsNum are recomputed.
                    if (isNew == 8)
                    {//牙位/除
                        string[] myTooth = myName.Split("/");
                        if (myTooth.Length == 2)
                        {
                            ArrayList arr = FunctionHelp.f_split(rawPos, ",");
                            string delTooth = "";
                            if (arr.Count > 1)
                            {
                                string mystr = FunctionHelp.checkIns(myTooth[0].Substring(0, 1)
                                    , rawPos, int.Parse(myTooth[0].Substring(1, 1)), int.Parse(myTooth[0].Substring(1, 1)));
                                delTooth = arr[int.Parse(mystr)].ToString();
                                arr.RemoveAt(int.Parse(mystr));
                            }
                            if (delTooth == "")
                            {
                                mydemand.exclude = myTooth[1].ToString().ToUpper();
                                mydemand.GoodsNum = mydemand.GoodsNum - myTooth[1].Split(",").Length;
                                string newtooth = FunctionHelp.refExc(mydemand.Pos, mydemand.exclude);
                                mydemand.Pos = newtooth;
                                mydemand.GoodsNum = FunctionHelp.ComputeNum(mydemand.Pos, mydemand.exclude);
                                ListBind();
                                return;
                            }
                            // With several segments, the row keeps the remaining ones. The clicked
                            // segment is re-added to Jt0Mate through CollectMate, and that new
                            // row, found by name and position, receives the exclusion.
                            mydemand.Pos = string.Join(",", (String[])arr.ToArray(typeof(string)));//原牙位
                            mydemand.GoodsNum = FunctionHelp.ComputeNum(mydemand.Pos, mydemand.exclude);
                            myvm.CollectMate(3, "0", mydemand.id, delTooth, mydemand.GoodsName
                                 , mydemand.JtPlat, mydemand.JtModel);//拖走的牙位
                            mydemand = ImTools.ArrayTools.FindFirst(myvm.Jt0Mate,
                                item => item.GoodsName == rawGoodsName && item.Pos == delTooth);
                            mydemand.exclude = myTooth[1].ToString().ToUpper();
                            mydemand.GoodsNum = mydemand.GoodsNum - myTooth[1].Split(",").Length;
                        }
                    }
                    // Code 4 edits a copy carrying the clicked position in the dialog of the row's
                    // category. The refProject methods apply the result to the listed row.
                    if (isNew == 4)
                    {
                        Material mym = new Material()
                        {
                            id = mydemand.id, proid = proid, Pos = rawPos, chi_type = chiType, GoodsName = rawGoodsName,
                            GoodsNum = FunctionHelp.ComputeNum(rawPos, mydemand.exclude),
                            JtPlat = mydemand.JtPlat, JtModel = mydemand.JtModel, exclude = "", is_compensate = "0"
                        };
                        if (jtValue == "0")
                        {
                            SelMaterial mywin = new SelMaterial(myvm.OrderSave, mym, 0, 0);
                            mywin.Owner = myPageW;
                            refProject0(mywin, mym);
                        }
                        else
                        {
                            SelSys mywin = new SelSys(myvm.OrderSave, mym, 1);
                            mywin.Owner = myPageW;
                            refProject1(mywin, mym);
                        }
                    }
                    // Code 7 copies the row with proid "0". JtValue is set first because copyProj
                    // reads it to choose the dialog and list.
                    if (isNew == 7)
                    {
                        int num = FunctionHelp.ComputeNum(rawPos, mydemand.exclude);
                        Material mym = new Material()
                        {
                            id = mydemand.id, proid = "0", Pos = rawPos, chi_type = chiType, GoodsName = rawGoodsName,
                            GoodsNum = num, JtPlat = mydemand.JtPlat, JtModel = mydemand.JtModel, exclude = "", is_compensate = "0"
                        };
                        JtValue = jtValue;//按该行的类别复制
                        copyProj(mym);
                    }
                }
                else
                {
                    if (jtValue == "1")
                    {
                        SelSys mywin = new SelSys(myvm.OrderSave, null, 1);
                        mywin.Owner = myPageW;
                        res = mywin.ShowDialog();
                        goods = new string[] { mywin.goods_id, mywin.goods_name, mywin.goods_plat, mywin.goods_model };
                        mywin.Close();
                    }
                    else
                    {
                        // For the material picker the current position pre-fills the dialog; a
                        // missing OrderSave aborts. SetMat runs only after OK and a non-null goods
                        // array.
                        if (myvm.OrderSave == null) return;
                        int num = FunctionHelp.ComputeNum(rawPos, "");
                        Material mym = new Material() { proid = proid, Pos = rawPos, chi_type = chiType, GoodsName = rawGoodsName, GoodsNum = num, exclude = "", is_compensate = "0" };
                        SelMaterial mywin = new SelMaterial(myvm.OrderSave, mym, 1, 0);
                        mywin.Owner = myPageW;
                        res = mywin.ShowDialog();
                        goods = new string[] { mywin.goods_id, mywin.goods_name, "", "" };
                        mywin.Close();
                    }
                    if (res != true) return;
                    if (goods == null) return;
                    myvm.SetMat(myName, rawGoodsName, isNew, jtValue, goods[0], goods[1], goods[2], goods[3]);
                }
                ListBind();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// After OK, an empty tooth selection on an existing row deletes it. Otherwise the row
        /// matching the original name and Pos gets the dialog's goods, position and plat/model,
        /// with GoodsNum recomputed against its own exclude. A null row with teeth chosen is
        /// appended as new.
        /// </summary>
        void refProject1(SelSys mywin, Material mydemand)
        {
            bool? result = mywin.ShowDialog();
            mywin.Close();
            if (result == true)
            {
                int num = FunctionHelp.ComputeNum(mywin.toothes, "");
                if (mydemand == null)
                {
                    if (mywin.toothes == "") return;
                    myvm.Jt1Mate = ImTools.ArrayTools.Append(myvm.Jt1Mate,
                        new Material()
                        {
                            id = mywin.goods_id, chi_type = "0", proid = "0", Pos = mywin.toothes, GoodsName = mywin.goods_name,
                            GoodsNum = num, JtPlat = mywin.goods_plat, JtModel = mywin.goods_model, exclude = "", is_compensate = "0"
                        });
                }
                else
                {
                    if (mywin.toothes == "") myvm.Jt1Mate = ImTools.ArrayTools.Remove(myvm.Jt1Mate, mydemand);
                    else
                    {
                        Material? item = ImTools.ArrayTools.FindFirst(myvm.Jt1Mate, item => item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos);
                        item.Pos = mywin.toothes;
                        item.GoodsName = mywin.goods_name;
                        item.GoodsNum = FunctionHelp.ComputeNum(item.Pos, item.exclude);
                        item.JtPlat = mywin.goods_plat;
                        item.JtModel = mywin.goods_model;
                        item.id = mywin.goods_id;
                    }
                }
                ListBind();
            }
        }
        /// <summary>
        /// Works like refProject1 for Jt0Mate, but carries chi_type instead of plat/model, and
        /// updates only when a matching row is found.
        /// </summary>
        void refProject0(SelMaterial mywin, Material mydemand)
        {
            bool? result = mywin.ShowDialog();
            mywin.Close();
            if (result == true)
            {
                int num = FunctionHelp.ComputeNum(mywin.toothes, "");
                string chiType = mywin.chi_type;
                // Type "1" becomes "2" when the goods name has "-" after its first character, e.g.
                // "A-B" gives "2"; other types pass through unchanged.
                if (chiType == "1") chiType = mywin.goods_name.IndexOf("-") > 0 ? "2" : "1";//非铸造看是否夹接
                if (mydemand == null)
                {
                    if (mywin.toothes == "") return;
                    myvm.Jt0Mate = ImTools.ArrayTools.Append(myvm.Jt0Mate,
                        new Material() { id = mywin.goods_id, proid = "0", chi_type = chiType, Pos = mywin.toothes, GoodsName = mywin.goods_name, GoodsNum = num, JtPlat = "", JtModel = "", exclude = "", is_compensate = "0" });
                }
                else
                {
                    if (mywin.toothes == "") myvm.Jt0Mate = ImTools.ArrayTools.Remove(myvm.Jt0Mate, mydemand);
                    else
                    {
                        Material? item = ImTools.ArrayTools.FindFirst(myvm.Jt0Mate, item => item.GoodsName == mydemand.GoodsName && item.Pos == mydemand.Pos);
                        if (item != null)
                        {
                            item.Pos = mywin.toothes;
                            item.GoodsName = mywin.goods_name;
                            item.GoodsNum = FunctionHelp.ComputeNum(item.Pos, item.exclude);
                            item.id = mywin.goods_id;
                            item.chi_type = chiType;
                        }
                    }
                }
                ListBind();
            }
        }
        /// <summary>
        /// With chi_copy "1" the result is added as a new row through SetMat (code 1). Otherwise
        /// the listed row with the original name and Pos is overwritten in place. When no row
        /// matches, only the passed copy changes. On the SelSys path chi_type stays "0".
        /// </summary>
        void copyProj(Material mydemand)
        {
            string _chi_type = "0";
            bool? result; string[] goods = null; string toothes, gname; string chi_copy = "0";
            if (JtValue == "1")
            {
                SelSys mywin = new SelSys(myvm.OrderSave, mydemand, 0);
                mywin.Owner = myPageW;
                result = mywin.ShowDialog();
                goods = new string[] { mywin.goods_id, mywin.goods_name, mywin.goods_plat, mywin.goods_model, "" };
                toothes = mywin.toothes; gname = mywin.goods_name; chi_copy = mywin.chi_copy.ToString();
                mywin.Close();
            }
            else
            {
                if (myvm.OrderSave == null) return;
                SelMaterial mywin = new SelMaterial(myvm.OrderSave, mydemand, 0, 0);
                mywin.Owner = myPageW;
                result = mywin.ShowDialog();
                goods = new string[] { mywin.goods_id, mywin.goods_name, "", "", "" };
                toothes = mywin.toothes; gname = mywin.goods_name; _chi_type = mywin.chi_type; chi_copy = mywin.chi_copy.ToString();
                mywin.Close();
            }
            if (result != true) return;
            if (chi_copy == "1")
            {
                myvm.SetMat(toothes, gname, 1, JtValue, goods[0], goods[1], goods[2], goods[3]);
                (JtValue == "1" ? myvm.Jt1Mate : myvm.Jt0Mate).Last().chi_type = _chi_type;
            }
            else
            {
                Material? listed = ImTools.ArrayTools.FindFirst(JtValue == "1" ? myvm.Jt1Mate : myvm.Jt0Mate,
                    m => m.GoodsName == mydemand.GoodsName && m.Pos == mydemand.Pos);
                if (listed != null) mydemand = listed;
                mydemand.id = goods[0];
                mydemand.GoodsName = goods[1];
                mydemand.Pos = toothes;
                mydemand.chi_type = _chi_type;
                mydemand.JtPlat = goods[2]; mydemand.JtModel = goods[3];
            }
            return;
        }
        /// <summary>
        /// Saving is refused while any Jt0Mate row still has chi_type "-1", and the message names
        /// that row's position.
        /// </summary>
        private void GoSave(object sender, RoutedEventArgs e)
        {
            Material? zhENam = ImTools.ArrayTools.FindFirst(myvm.Jt0Mate,
            item => item.chi_type == "-1");
            if (zhENam != null)
            {
                FunctionHelp.ShowAlert($"请先设置{zhENam.Pos}的牙冠类型！", 2);
                return;
            }
            SelDocCol mywin = new SelDocCol(myvm.OrderSave.clinic_id, myvm.OrderSave.color,myvm.OrderSave.doctor_name, myvm.OrderSave.doctor_phone,myvm.CateName);
            mywin.Owner = this;
            bool? result = mywin.ShowDialog();
            mywin.Close();
            // Colour and doctor details come from the SelDocCol dialog, pre-filled from the order.
            // The window closes only when SaveOrder returns true.
            if (result != true) return;
            myvm.OrderSave.color = mywin.sel_color;
            myvm.OrderSave.doctor_name = mywin.doctor_name;
            myvm.OrderSave.doctor_phone = mywin.doctor_phone;
            if (myvm.SaveOrder()) this.Close();
        }
        /// <summary>
        /// The category is the button name after "btnEdit", and SelProject opens in mode 3 for "1"
        /// or 4 otherwise. Its Jt0Mate and Jt1Mate replace both lists whatever the dialog result
        /// was.
        /// </summary>
        private void OnEdit(object sender, RoutedEventArgs e)
        {
            JtValue = ((Button)sender).Name.Replace("btnEdit", "");
            List<Material[]> MaterialArr = null;
            SelProject mywin = new SelProject(myvm.Jt0Mate, myvm.Jt1Mate, JtValue == "1" ? 3 : 4, this,
                myvm.OrderSave.factory_name, myvm.OrderSave.fid,myvm.OrderSave.clinic_id);
            mywin.Owner = myPageW;
            mywin.ShowDialog();
            MaterialArr = new List<Material[]>() { mywin.Jt0Mate, mywin.Jt1Mate };
            string upInfor = mywin.UpInfor;
            mywin.Close();
            myvm.Jt0Mate = MaterialArr[0];
            myvm.Jt1Mate = MaterialArr[1];
            ListBind();
        }
        /// <summary>
        /// Stops and disposes the scan timer when the window closes; errors while doing so are
        /// ignored.
        /// </summary>
        private void OnClose(object sender, CancelEventArgs e)
        {
            if (t != null)
            {
                try
                {
                    t.Stop();
                    t.Dispose();
                }
                catch
                {
                }
            }
        }
        #endregion
        /// <summary>
        /// The button's Tag is the order id handed to OrderReturn; this window closes afterwards.
        /// </summary>
        private void SetReturn(object sender, RoutedEventArgs e)
        {
            FunctionHelp.showInfo2(new OrderReturn(((Button)sender).Tag.ToString(), Owner), Owner);
            this.Close();
        }
        /// <summary>
        /// FactoryName changes only when a different company is chosen and ChangeFactory allows the
        /// switch.
        /// </summary>
        private void SetFactory(object sender, EventArgs e)
        {
            if (myvm == null) return;
            if (((ComboBox)sender).SelectedItem == null) return;
            UserInfo factory = ((UserInfo)(((ComboBox)sender).SelectedItem));
            if (myvm.FactoryName != factory.company)
            {
                if (ChangeFactory(factory.id, factory.company, factory.business_id))
                    myvm.FactoryName = factory.company;
            }   
        }
        /// <summary>
        /// Returns true without changes for an empty name, the current factory, or Wt 1. Switching
        /// to another fid while AddProject has Jt0Mate rows needs a confirm that clears all picked
        /// teeth; declining returns false and keeps the old factory.
        /// </summary>
        public bool ChangeFactory(string _fid, string _fname, string _business_id)
        {
            if (_fname == "" || myvm.FactoryName == _fname || myvm.Wt == 1) return true;
            int xyNum = ((AddProjectViewModel)this.mypro.DataContext).Jt0Mate.Length;
            if ((myvm.OrderSave.fid != _fid && xyNum > 0))
            {
                if (FunctionHelp.showConfirmRed($"确定将承接加工厂由[{myvm.OrderSave.factory_name}]切换为[{_fname}],切换后已选牙位数据将被强制清空！"
                    , null, this) == true) { mypro.ClearData(); myvm.InitMat(); }
                else return false;
            }
            myvm.OrderSave.fid = _fid; myvm.OrderSave.factory_name = _fname; myvm.OrderSave.business_id = _business_id;
            myvm.FactoryName = _fname;
            // FIdx points at the entry whose id matches; with no match it keeps its previous
            // value.
            for (int i = 0; i < myvm.MyFactory.Length; i++)
            {
                if (myvm.MyFactory[i].id == _fid)
                {
                    myvm.FIdx = i;
                    break;
                }
            }
            return true;
        }
        /// <summary>
        /// The project control's JtValue is temporarily set to the button's TabIndex. DealProAfter
        /// runs with vokeUC 1 so SaveDataEvent replaces the current batch's rows; both values are
        /// restored afterwards.
        /// </summary>
        private void DealPro(object sender, RoutedEventArgs e)
        {
            string s = mypro.JtValue;
            mypro.JtValue = ((Button)sender).TabIndex.ToString();
            mypro.DealPro(sender, e);
            vokeUC = 1; mypro.DealProAfter("0"); vokeUC = 0;
            mypro.JtValue = s;
        }
        /// <summary>
        /// The row is the DataContext of the enclosing ListBoxItem. exclude is read as a number, or
        /// 0 when non-numeric.
        /// </summary>
        private void NumChange(object sender, RoutedEventArgs e)
        {
            Material mydemand = (Material)(((FrameworkElement)ControlsSearchHelper.GetParentObject<ListBoxItem>(((DependencyObject)sender), "")).DataContext);
            string soper = ((Button)sender).Tag.ToString();
            int exNum = 0;
            if (mydemand.exclude != null) exNum = FunctionHelp.ChkIsNumber(mydemand.exclude) ? int.Parse(mydemand.exclude) : 0;
            // Tag "1" raises exclude and GoodsNum together, e.g. "2"/3 becomes "3"/4. Any other
            // tag lowers both, but only while GoodsNum is above 1, so the count never drops below
            // 1.
            if (soper == "1")
            {
                mydemand.exclude = (exNum + 1).ToString();
                mydemand.GoodsNum = mydemand.GoodsNum + 1;
            }
            else if (mydemand.GoodsNum > 1)
            {
                mydemand.exclude = (exNum - 1).ToString();
                mydemand.GoodsNum = mydemand.GoodsNum - 1;
            }
            ListBind();
        }
    }
}
