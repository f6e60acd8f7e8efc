/*
 * Lets the user edit an order's two material arrays, Jt0Mate and Jt1Mate, through a child
 * AddProject control, then records what changed. OnLoaded calls RefBtn, which subscribes
 * SaveDataEvent to the child's SaveData event once the window is idle. When the child saves,
 * SaveDataEvent calls CheckDif to compare the arrays the window opened with against the edited
 * ones, stores the summary in UpInfor, takes over the edited arrays, groups their positions into
 * JtB0 and JtB1, and closes. CurStep decides which array CheckDif compares. MyPage decides whether
 * the OrderRDetail-only marking and view-model update run.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using ImTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq;

namespace PelroLor.Views
{
    /// <summary>
    /// SelProject.xaml 的交互逻辑
    /// </summary>
    public partial class SelProject : Window
    {
        /// <summary>
        /// Hold the arrays the window was opened with until SaveDataEvent swaps in the edited ones;
        /// SplitMat and CollectMate pick one of them by jtValue, "0" for Jt0Mate and otherwise
        /// Jt1Mate.
        /// </summary>
        public Material[] Jt1Mate { get; set; }
        public Material[] Jt0Mate { get; set; }
        /// <summary>
        /// Summary built by CheckDif; it stays empty when nothing differs or CurStep is neither 3
        /// nor 4.
        /// </summary>
        public string UpInfor { get; set; }
        /// <summary>
        /// 4 makes CheckDif compare Jt0Mate and 3 compares Jt1Mate; 2 stops SaveDataEvent from
        /// writing back to an OrderRDetail view model.
        /// </summary>
        public int CurStep { get; set; }
        /// <summary>
        /// Copied into top_cate of every material that CollectMate creates.
        /// </summary>
        public string CateName { get; set; }
        /// <summary>
        /// Only checked for being an OrderRDetail, which turns on compensation marking in CheckDif
        /// and the view-model write-back in SaveDataEvent.
        /// </summary>
        private object MyPage { get; set; } //标记下订单还是订单修改调用的
        /// <summary>
        /// Null until SaveDataEvent runs; after that, "AB" and "CD" map to the distinct positions
        /// of Jt1Mate (JtB1) or Jt0Mate (JtB0), grouped by first letter.
        /// </summary>
        public Dictionary<string, ArrayList> JtB1;
        public Dictionary<string, ArrayList> JtB0;
        public SelProject(Material[] jt0Mate, Material[] jt1Mate, int curStep, object myPage, string factory_name, string fid, string clinic_id)
        {
            Jt1Mate = jt1Mate;
            Jt0Mate = jt0Mate;
            CurStep = curStep;
            UpInfor = "";
            MyPage = myPage;
            // Set before InitializeComponent so XAML bindings resolve against this window's own
            // properties.
            this.DataContext = this;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
            if ( string.IsNullOrEmpty(CateName) && Jt0Mate != null && Jt0Mate.Length > 0)
            {
                //默认取第一个材料的类型
                CateName = Jt0Mate[0].top_cate;
            }
            // mypro is an element named in the XAML, so these assignments must come after
            // InitializeComponent.
            mypro.Factory_name = factory_name;
            mypro.Fid = fid;
            mypro.ClinicId = clinic_id;
        }
        private void RefBtn()
        {
            // Deferred to ApplicationIdle so the child AddProject is already in the visual tree
            // when searched; if none is found, saves never reach SaveDataEvent.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
            { //返回查询结果
                var myproc = ControlsSearchHelper.GetChildObject<AddProject>(this);
                if (myproc != null)
                {
                    myproc.SaveData += SaveDataEvent;
                }
            }));
        }
        /// <summary>
        /// The fields hold the original arrays and the ref parameters hold the edited ones. The
        /// first pass lists originals with no exact counterpart among the edits (ModyJ1), and the
        /// second lists edits with no counterpart among the originals (ModyJ0). At step 4 it also
        /// sets is_compensate on edited items and may append split-off entries to jt0Mate, which is
        /// why jt0Mate is passed by ref.
        /// </summary>
        private string CheckDif(ref Material[] jt0Mate, ref Material[] jt1Mate)
        {
            StringBuilder sb = new StringBuilder();
            string ModyJ1 = "";
            string ModyJ0 = "";
            // Step 4 matches on id, proid, Pos, GoodsName, chi_type and GoodsNum; the step 3 pass
            // below also requires JtPlat and JtModel.
            if (CurStep == 4 && Jt0Mate != null)
            {
                foreach (Material tmp in Jt0Mate)
                {
                    Material matRes = ArrayTools.FindFirst(jt0Mate, item => item.id == tmp.id
                        && item.proid == tmp.proid && item.Pos == tmp.Pos
                        && item.GoodsName == tmp.GoodsName && item.chi_type == tmp.chi_type
                        && item.GoodsNum == tmp.GoodsNum);
                    if (matRes == null)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(";");
                        }
                        // Each entry is written as GoodsName/Pos and entries are joined with ";",
                        // e.g. "X/A1;Y/B2".
                        sb.Append(tmp.GoodsName + "/" + tmp.Pos);
                    }
                }
            }
            if (CurStep == 3 && Jt1Mate != null)
            {
                foreach (Material tmp in Jt1Mate)
                {
                    Material matRes = ArrayTools.FindFirst(jt1Mate, item => item.id == tmp.id
                        && item.proid == tmp.proid && item.Pos == tmp.Pos
                        && item.GoodsName == tmp.GoodsName && item.chi_type == tmp.chi_type
                        && item.GoodsNum == tmp.GoodsNum
                        && item.JtPlat == tmp.JtPlat && item.JtModel == tmp.JtModel);
                    if (matRes == null)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(";");
                        }
                        sb.Append(tmp.GoodsName + "/" + tmp.Pos);
                    }
                }
            }
            ModyJ1 = sb.ToString();
            sb.Clear();
            Material[] temp = new Material[0];
            if (CurStep == 4 && jt0Mate != null)
            {
                foreach (Material tmp in jt0Mate)
                {
                    // This key leaves out proid and GoodsNum, so a change in count alone goes to
                    // the else branch and is marked "2" rather than listed.
                    Material matRes = ArrayTools.FindFirst(Jt0Mate, item => item.id == tmp.id && item.Pos == tmp.Pos
                        && item.GoodsName == tmp.GoodsName && item.chi_type == tmp.chi_type);
                    if (matRes == null)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(";");
                        }
                        sb.Append(tmp.GoodsName + "/" + tmp.Pos);
                        // For OrderRDetail only: an item whose id is not among the originals is
                        // marked "1". Otherwise each position that getExtra returns for the old
                        // and new Pos is split into its own clone marked "1", collected in temp,
                        // and merged out of tmp.Pos with Emerge.
                        if (MyPage is OrderRDetail)
                        {
                            Material orgRes = ArrayTools.FindFirst(Jt0Mate, item => item.id == tmp.id);//变更过的排除
                            if (orgRes == null)//订单新添加上的
                            {
                                tmp.is_compensate = "1";
                            }
                            else
                            {
                                Material mydif = tmp.cloneObjectFn() as Material;
                                mydif.is_compensate = "1";
                                string[] newItems = FunctionHelp.getExtra(orgRes.Pos, tmp.Pos, ",");
                                foreach (string ditem in newItems)
                                {
                                    mydif.Pos = ditem;
                                    // Cloning again after setting Pos gives each appended entry
                                    // its own object instead of sharing mydif.
                                    temp = ArrayTools.Append(temp, mydif.cloneObjectFn() as Material);
                                    tmp.Pos = FunctionHelp.Emerge(ditem, tmp.Pos, ",", 0);
                                }
                                // Nothing was split off but the count differs, so the item stays
                                // as it is and is marked "2".
                                if (newItems.Length == 0 && orgRes.GoodsNum != tmp.GoodsNum)
                                {
                                    tmp.is_compensate = "2";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Cannot be null here, because matRes was found with the same predicate.
                        int oldCou = ArrayTools.FindFirst(Jt0Mate, item => item.id == tmp.id && item.Pos == tmp.Pos
                                && item.GoodsName == tmp.GoodsName && item.chi_type == tmp.chi_type).GoodsNum;
                        if (oldCou != tmp.GoodsNum)
                        {
                            tmp.is_compensate = "2";
                        }
                    }
                }
                // The ref parameter carries the longer array back to SaveDataEvent.
                if (MyPage is OrderRDetail && temp.Length != 0)
                {
                    jt0Mate = ArrayTools.Append(jt0Mate, temp);
                }
            }
            if (CurStep == 3 && jt1Mate != null)
            {
                foreach (Material tmp in jt1Mate)
                {
                    Material matRes = ArrayTools.FindFirst(Jt1Mate, item => item.id == tmp.id && item.Pos == tmp.Pos
                        && item.GoodsName == tmp.GoodsName && item.chi_type == tmp.chi_type && item.GoodsNum == tmp.GoodsNum
                            && item.JtPlat == tmp.JtPlat && item.JtModel == tmp.JtModel);
                    if (matRes == null)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(";");
                        }
                        sb.Append(tmp.GoodsName + "/" + tmp.Pos);
                    }
                }
            }
            ModyJ0 = sb.ToString();
            sb.Clear();
            // With both lists set the result is ModyJ1 + "改为：" + ModyJ0, e.g. "X/A1" and "Y/A1"
            // give "X/A1改为：Y/A1". With only ModyJ0 it is "新增：" followed by ModyJ0, and with
            // neither it is empty.
            string strRet = "改为：";
            if (ModyJ1 == "")
            {
                if (ModyJ0 != "")
                {
                    strRet = "新增：";
                }
                else
                {
                    strRet = "";
                }
            }
            if (strRet != "")
            {
                return ModyJ1 + strRet + ModyJ0;
            }
            return "";
        }
        /// <summary>
        /// 牙位分类, 当牙位被分走时会使用
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="jtValue"></param>
        /// <param name="id"></param>
        /// <param name="goodsName"></param>
        /// <param name="jtPlat"></param>
        /// <param name="jtModel"></param>
        public void SplitMat(string pos, string jtValue, string id, string goodsName, string jtPlat, string jtModel)
        {
            // Only the first two characters of pos are used: a letter and a digit passed to
            // checkIns. Any result other than "-1" is used as an index into the comma-separated
            // Pos of the material that covers it. A null array here makes the foreach throw.
            Material[] MyMat = ((jtValue == "0") ? Jt0Mate : Jt1Mate);
            foreach (Material tmp in MyMat)
            {
                string ii = FunctionHelp.checkIns(pos.Substring(0, 1), tmp.Pos, int.Parse(pos.Substring(1, 1)), int.Parse(pos.Substring(1, 1)));
                if ("-1" != ii)
                {
                    // The material already has the requested goods, platform and model, so nothing
                    // moves.
                    if (tmp.GoodsName == goodsName && tmp.JtPlat == jtPlat && tmp.JtModel == jtModel)
                    {
                        return;
                    }
                    else
                    {
                        ArrayList al = FunctionHelp.f_split(tmp.Pos, ",");
                        // A material with a single position is relabelled in place instead of
                        // being split.
                        if (al.Count == 1)
                        {
                            tmp.id = id;
                            tmp.GoodsName = goodsName;
                            tmp.JtPlat = jtPlat;
                            tmp.JtModel = jtModel;
                            tmp.GoodsNum = FunctionHelp.ComputeNum(tmp.Pos, tmp.exclude);
                            return;
                        }
                        // The full entry at that index moves, not the two-character input; e.g.
                        // Pos "A1,A2" with index 1 leaves "A1", and "A2" goes to a new material.
                        pos = al[int.Parse(ii)].ToString();
                        al.RemoveAt(int.Parse(ii));//此牙位复制到新的材料上
                        tmp.Pos = string.Join(",", (string[])al.ToArray(typeof(string)));
                        tmp.GoodsNum = FunctionHelp.ComputeNum(tmp.Pos, tmp.exclude);
                        // The uniid comes from the current time as HHmmss, so splits within the
                        // same second are gathered into one new material.
                        CollectMate(2, jtValue, id, pos, goodsName, jtPlat, jtModel, DateTime.Now.ToString("HHmmss"));
                        return;
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Adds pos to the array chosen by jtValue only when add is 2; any other value leaves the
        /// array unchanged. If a material with the same uniid exists, pos is appended to it, e.g.
        /// "A1" plus "A2" gives "A1,A2" with GoodsNum recomputed. Otherwise a new material is
        /// appended.
        /// </summary>
        public void CollectMate(int add, string jtValue, string id, string pos, string goodsName, string jtPlat, string jtModel, string uniid)
        {
            Material[] MyMat = null;
            if (jtValue == "1")
            {
                MyMat = Jt1Mate;
            }
            else
            {
                MyMat = Jt0Mate;
            }
            // Count for a new material, whose exclude starts empty.
            int mynum = FunctionHelp.ComputeNum(pos, "");
            if (uniid == "")
            {
                uniid = DateTime.Now.ToString("HHmmss");
            }
            Material materiaTmp = ArrayTools.FindFirst(MyMat, item => item.uniid == uniid);
            if (add == 2)
            {
                if (materiaTmp != null)
                {
                    materiaTmp.Pos = materiaTmp.Pos + (materiaTmp.Pos == "" ? "" : ",") + pos;
                    materiaTmp.GoodsNum = FunctionHelp.ComputeNum(materiaTmp.Pos, materiaTmp.exclude);
                }
                else
                {
                    // chi_type is "2" when pos contains "-" after its first character, otherwise
                    // "1".
                    MyMat = ArrayTools.Append(MyMat, new Material() { id = id, uniid = uniid, Pos = pos, GoodsName = goodsName, GoodsNum = mynum, JtPlat = jtPlat, JtModel = jtModel, chi_type = pos.IndexOf("-") > 0 ? "2" : "1", exclude = "", is_compensate = "0", top_cate = CateName });
                }
            }
            // Append returns a new array, so the result must be written back to the field.
            if (jtValue == "1")
            {
                Jt1Mate = MyMat;
            }
            else
            {
                Jt0Mate = MyMat;
            }
        }
        public void SaveDataEvent(Material[] jt0Mate, Material[] jt1Mate, string cateName, int step)
        {
            // Must run before the fields are overwritten, because CheckDif compares them with the
            // edited arrays; it may also lengthen jt0Mate through ref.
            UpInfor = CheckDif(ref jt0Mate, ref jt1Mate);
            Jt1Mate = jt1Mate;
            Jt0Mate = jt0Mate;
            JtB1 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            JtB0 = new Dictionary<string, ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            foreach (Material tmp in jt1Mate)
            {
                ArrayList lst = FunctionHelp.f_split(tmp.Pos, ",");
                foreach (string temp in lst)
                {
                    // Positions starting with A or B go to "AB" and all others to "CD"; Contains
                    // keeps each position once, e.g. "A1,C3" and "A1" give AB [A1], CD [C3].
                    string ab = "AB".IndexOf(temp.Substring(0, 1)) == -1 ? "CD" : "AB";
                    if (!JtB1[ab].Contains(temp))
                    {
                        JtB1[ab].Add(temp);
                    }
                }
            }
            foreach (Material tmp in jt0Mate)
            {
                ArrayList lst = FunctionHelp.f_split(tmp.Pos, ",");
                foreach (string temp in lst)
                {
                    string ab = "AB".IndexOf(temp.Substring(0, 1)) == -1 ? "CD" : "AB";
                    if (!JtB0[ab].Contains(temp))
                    {
                        JtB0[ab].Add(temp);
                    }
                }
            }
            // Writes the edited arrays back to the opening OrderRDetail's view model, except at
            // step 2.
            if (MyPage is OrderRDetail && CurStep != 2)
            {
                OrderRDetailViewModel myvm = (MyPage as OrderRDetail).DataContext as OrderRDetailViewModel;
                myvm.Jt1Mate = jt1Mate;
                myvm.Jt0Mate = jt0Mate;
            }
            this.Close();
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The subscription waits for load so the XAML children exist.
            RefBtn();
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
