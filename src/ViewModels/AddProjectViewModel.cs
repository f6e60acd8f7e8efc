using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using ImTools;
using Microsoft.Web.WebView2.Core;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PelroLor.ViewModels
{
    internal class AddProjectViewModel : BindableBase
    {
        private string _errMsg;
        public string ErrMsg
        {
            get { return _errMsg; }
            set { SetProperty(ref _errMsg, value); }
        }

        private string _upJt;
        public string UpJt
        {
            get { return _upJt; }
            set { SetProperty(ref _upJt, value); }
        }

        private string isEdit = "0";
        public string IsEdit
        {
            get { return isEdit; }
            set { SetProperty(ref isEdit, value); }
        }

        private int added;
        public int Added
        {
            get { return added; }
            set { SetProperty(ref added, value); }
        }

        public int OpenWin { set; get; }

        private UserInfo myUserInfo;
        public UserInfo MyUserInfo
        {
            get { return myUserInfo; }
            set { SetProperty(ref myUserInfo, value); }
        }

        private string designor;
        public string Designor
        {
            get { return designor; }
            set { SetProperty(ref designor, value); }
        }

        private string curStep;
        public string CurStep
        {
            get { return curStep; }
            set { SetProperty(ref curStep, value); }
        }

        private int desInfoRPage;
        private int desInfoRCur;
        private DesInfo[] desInfoRAll;
        public DesInfo[] DesInfoRAll
        {
            get { return desInfoRAll; }
            set { SetProperty(ref desInfoRAll, value); }
        }
        private DesInfo[] desInfoR;
        public DesInfo[] DesInfoR
        {
            get { return desInfoR; }
            set { SetProperty(ref desInfoR, value); }
        }

        private int desInfoTPage;
        private int desInfoTCur;
        private DesInfo[] desInfoTAll;
        public DesInfo[] DesInfoTAll
        {
            get { return desInfoTAll; }
            set { SetProperty(ref desInfoTAll, value); }
        }
        private DesInfo[] desInfoT;
        public DesInfo[] DesInfoT
        {
            get { return desInfoT; }
            set { SetProperty(ref desInfoT, value); }
        }

        private string userType;
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }

        private int clinic_idx;
        public int ClinicIdx
        {
            get { return clinic_idx; }
            set { SetProperty(ref clinic_idx, value); }
        }

        private DesInfo myDesInfo;
        public DesInfo MyDesInfo
        {
            get { return myDesInfo; }
            set { SetProperty(ref myDesInfo, value); }
        }

        private string cateName;
        public string CateName
        {
            get { return cateName; }
            set { SetProperty(ref cateName, value); }
        }

        private ComboList[] myCVT;
        public ComboList[] MyCVT
        {
            get { return myCVT; }
            set { SetProperty(ref myCVT, value); }
        }

        public string DraftId { set; get; }

        public Dictionary<string, ArrayList> jtB1;
        public Dictionary<string, ArrayList> jtB0;

        public TextBlock lastT;

        private int projectFlag;
        public int ProjectFlag
        {
            get { return projectFlag; }
            set { SetProperty(ref projectFlag, value); }
        }

        private OrderSubmit orderSave;
        public OrderSubmit OrderSave
        {
            get { return orderSave; }
            set { SetProperty(ref orderSave, value); }
        }

        private OrderDet orderUpdate;
        public OrderDet OrderUpdate
        {
            get { return orderUpdate; }
            set { SetProperty(ref orderUpdate, value); }
        }

        private FactoryCate[] factorys;
        public FactoryCate[] Factorys
        {
            get { return factorys; }
            set { SetProperty(ref factorys, value); }
        }

        private AuditInfo[] clinics;
        public AuditInfo[] Clinics
        {
            get { return clinics; }
            set { SetProperty(ref clinics, value); }
        }

        private string clinicName;
        public string ClinicName
        {
            get { return clinicName; }
            set { SetProperty(ref clinicName, value); }
        }

        private string factoryName;
        public string FactoryName
        {
            get { return factoryName; }
            set { SetProperty(ref factoryName, value); }
        }

        private DictData[] myStatus;
        public DictData[] MyStatus
        {
            get { return myStatus; }
            set { SetProperty(ref myStatus, value); }
        }

        private DictData[] myType;
        public DictData[] MyType
        {
            get { return myType; }
            set { SetProperty(ref myType, value); }
        }

        private UserInfo[] auditors;
        public UserInfo[] Auditors
        {
            get { return auditors; }
            set { SetProperty(ref auditors, value); }
        }

        public CateGory[] MyCat { set; get; }

        private Material[] jt0Mate;
        public Material[] Jt0Mate
        {
            get { return jt0Mate; }
            set { SetProperty(ref jt0Mate, value); }
        }

        private Material[] jt1Mate;
        public Material[] Jt1Mate
        {
            get { return jt1Mate; }
            set { SetProperty(ref jt1Mate, value); }
        }

        public int RecoverFlag = 1;
        private int _step;
        public int step
        {
            get { return this._step; }
            set { SetProperty<int>(ref _step, value, "step"); }
        }

        public ICommand MyChange { get; set; }
        public DelegateCommand<object> MyCmd { set; get; }

        public DelegateCommand<object> MyImg { set; get; }

        public int TypeParam;
        public object MyView { set; get; }

        public AddProjectViewModel(int _typeParam, object myView)
        {
            MyView = myView;
            TypeParam = _typeParam - 1;
            FactoryName = "";
            Added = 0;
            OpenWin = 0;
            desInfoRPage = 1;
            desInfoRCur = 0;
            desInfoTPage = 1;
            desInfoTCur = 0;
            step = 1;
            UpJt = "请右击牙位进行选择！";
            UserType = LoginInfo.CurrentUser.UserType;
            FunctionHelp.InvokeAsyncMethod<string>(RefVM);
            MyCmd = new DelegateCommand<object>(OnCmd);
        }

        private void OnCmd(object cmdParams)
        {
            ExCommandParameter myCmd = (ExCommandParameter)cmdParams;
            string isName = string.Empty;
            foreach (var myProp in myCmd.Sender.GetType().GetProperties())
            {
                if (myProp.Name == "Name")
                {
                    isName = myProp.GetValue(myCmd.Sender).ToString();
                    break;
                }
            }
            if (isName == "cateButton")
            {
                OnCategory(myCmd.Sender, myCmd.Parameter.ToString());
            }
        }

        public async Task<string> RefVMAsync()
        {
            FunctionHelp.InvokeAsyncMethod<string>(RefVM);
            return "";
        }

        public async Task<string> RefVM()
        {
            try
            {
                ProjectFlag = 0;
                ClinicIdx = -1;
                if (UserType == "0")
                {
                    ClinicName = LoginInfo.CurrentUser.company;
                }
                else
                {
                    ClinicName = "";
                }
                Jt0Mate = new Material[] { };
                Jt1Mate = new Material[] { };
                CateName = "4";
                OrderSave = new OrderSubmit();
                OrderSave.clinic_id = "0";
                OrderSave.patient_sex = "1";
                OrderSave.type = (TypeParam + 1).ToString();
                OrderSave.color = "无";
                MyType = Common.GetDictData("sys_order_type");
                RecoverFlag = 0;
            }
            catch (Exception)
            {
            }
            FunctionHelp.InvokeAsyncMethod<string>(GetCategory);
            return "";
        }

        public void SetJtB(int flag, Dictionary<string, ArrayList> jtB)
        {
            if (flag == 1)
            {
                jtB1 = jtB;
                return;
            }
            jtB0 = jtB;
        }

        public void CollectMate(int add, string jtValue, string id, string pos, string goodsName, string jtPlat, string jtModel, string uniid, string chitype)
        {
            if (RecoverFlag != 0)
            {
                return;
            }
            Material[] Mate = null;
            if (jtValue == "1")
            {
                Mate = Jt1Mate;
            }
            else
            {
                Mate = Jt0Mate;
            }
            int NumG = FunctionHelp.ComputeNum(pos, "");
            if (uniid == "")
            {
                uniid = DateTime.Now.ToString("HHmmss");
            }
            string gid = id;
            if (gid == "0" && Mate.Length > 0)
            {
                gid = Mate[0].id;
            }
            if (string.IsNullOrEmpty(chitype))
            {
                chitype = pos.IndexOf("-") > 0 ? "2" : "1";
            }
            Material item = null;
            item = Mate.FindFirst(item => item.uniid == uniid);
            if (add == 3)
            {
                Mate = Mate.Append(new Material { id = gid, uniid = uniid, Pos = pos, GoodsName = goodsName, GoodsNum = NumG, JtPlat = jtPlat, JtModel = jtModel, chi_type = chitype, exclude = "", is_compensate = "0", top_cate = CateName });
            }
            if (add == 1)
            {
                if (item != null)
                {
                    item.Pos = item.Pos + (item.Pos == "" ? "" : ",") + pos;
                    item.GoodsNum = FunctionHelp.ComputeNum(item.Pos, item.exclude);
                }
                else
                {
                    Mate = Mate.Append(new Material { id = gid, uniid = uniid, Pos = pos, GoodsName = goodsName, GoodsNum = NumG, JtPlat = jtPlat, JtModel = jtModel, chi_type = chitype, exclude = "", is_compensate = "0", top_cate = CateName });
                }
            }
            if (add == 0 && item != null)
            {
                if (item.Pos != pos)
                {
                    item.Pos = item.Pos.Replace("," + pos, "").Replace(pos + ",", "").Replace(pos, "");
                    item.GoodsNum = FunctionHelp.ComputeNum(item.Pos, item.exclude);
                }
                else
                {
                    Mate = Mate.Remove(item);
                    UpJt = "";
                    (MyView as AddProject).RefInit();
                }
            }
            if (add == 2)
            {
                if (item != null)
                {
                    item.Pos = item.Pos + (item.Pos == "" ? "" : ",") + pos;
                    item.GoodsNum = FunctionHelp.ComputeNum(item.Pos, item.exclude);
                }
                else
                {
                    Mate = Mate.Append(new Material { id = gid, uniid = uniid, Pos = pos, GoodsName = goodsName, GoodsNum = NumG, JtPlat = jtPlat, JtModel = jtModel, chi_type = chitype, exclude = "", is_compensate = "0", top_cate = CateName });
                }
            }
            if (jtValue == "1")
            {
                Jt1Mate = Mate;
            }
            else
            {
                Jt0Mate = Mate;
            }
        }

        private string SortPos(string pos)
        {
            if (string.IsNullOrEmpty(pos))
            {
                return pos;
            }
            string[] detPos = pos.Split(',');
            try
            {
                detPos = detPos.OrderBy(i => i.Substring(0, 2)).ToArray();
            }
            catch
            {
                return pos;
            }
            pos = string.Join(",", detPos);
            return pos;
        }

        public void SplitMat(string pos, string jtValue, string id, string goodsName, string jtPlat, string jtModel, string chi_type)
        {
            if (RecoverFlag != 0 || pos == "")
            {
                return;
            }
            Material[] Mate;
            if (jtValue == "0")
            {
                Mate = Jt0Mate;
            }
            else
            {
                Mate = Jt1Mate;
            }
            foreach (var th in Mate)
            {
                string NumC = FunctionHelp.checkIns(pos.Substring(0, 1), th.Pos, int.Parse(pos.Substring(1, 1)), int.Parse(pos.Substring(1, 1)));
                if ("-1" != NumC)
                {
                    if (th.GoodsName == goodsName && th.JtPlat == jtPlat && th.JtModel == jtModel && chi_type == "")
                    {
                        return;
                    }
                    string chi_type_ = "";
                    if (chi_type != "")
                    {
                        chi_type_ = th.chi_type;
                        th.chi_type = chi_type;
                    }
                    ArrayList t_pos = FunctionHelp.f_split(th.Pos, ",");
                    if (t_pos.Count == 1)
                    {
                        if (chi_type == "")
                        {
                            th.id = id;
                            th.GoodsName = goodsName;
                            th.JtPlat = jtPlat;
                            th.JtModel = jtModel;
                            th.GoodsNum = FunctionHelp.ComputeNum(th.Pos, th.exclude);
                        }
                        else
                        {
                            th.chi_type = chi_type;
                        }
                        return;
                    }
                    string t_pos_new = t_pos[int.Parse(NumC)].ToString();
                    t_pos.RemoveAt(int.Parse(NumC));
                    th.Pos = string.Join(",", (string[])t_pos.ToArray(typeof(string)));
                    th.GoodsNum = FunctionHelp.ComputeNum(th.Pos, th.exclude);
                    CollectMate(2, jtValue, id, t_pos_new, goodsName, jtPlat, jtModel, DateTime.Now.ToString("HHmmss"), chi_type);
                    if (chi_type != "")
                    {
                        th.chi_type = chi_type_;
                    }
                    break;
                }
            }
        }

        public void DelSpec(string GoodName, string GoodId)
        {
            if (Jt0Mate == null)
            {
                return;
            }
            string specChitype = "";
            Material item = Jt0Mate.FindFirst(item => item.Pos.IndexOf("A") >= 0 || item.Pos.IndexOf("B") >= 0);
            if (item != null)
            {
                specChitype = "3";
            }
            item = Jt0Mate.FindFirst(item => item.Pos.IndexOf("C") >= 0 || item.Pos.IndexOf("D") >= 0);
            if (item != null)
            {
                if (specChitype == "3")
                {
                    specChitype = "5";
                }
                else
                {
                    specChitype = "4";
                }
            }
            item = Jt0Mate.FindFirst(item => item.exclude == specChitype);
            if (item != null)
            {
                Jt0Mate = Jt0Mate.Remove(item);
            }
        }
        
        public void AddSpec(string GoodName, string GoodId)
        {
            if (Jt0Mate == null)
            {
                return;
            }
            string specChitype = "";
            Material item = Jt0Mate.FindFirst(item => item.Pos.IndexOf("A") >= 0 || item.Pos.IndexOf("B") >= 0);
            if (item != null)
            {
                specChitype = "3";
            }
            item = Jt0Mate.FindFirst(item => item.Pos.IndexOf("C") >= 0 || item.Pos.IndexOf("D") >= 0);
            if (item != null)
            {
                if (specChitype == "3")
                {
                    specChitype = "5";
                }
                else
                {
                    specChitype = "4";
                }
            }
            Jt0Mate = Jt0Mate.Append(new Material { id = GoodId, uniid = DateTime.Now.ToString("HHmmss"), proid = "0", Pos = "", GoodsName = GoodName, GoodsNum = specChitype == "5" ? 2 : 1, chi_type = specChitype, JtPlat = "", JtModel = "", exclude = specChitype, is_compensate = "0", top_cate = CateName });
        }
        private async Task<string> GetCategory()
        {
            ErrMsg = "";
            HttpValid.Init();
            string api = "/pc/goods/getCateList";
            int timeout = 30;
            string body = FunctionHelp.f_get_postbody(new[] { "pid" }, new[] { "0" });
            Result resp = null;
            try
            {
                resp = HttpValid.HttpPost(api, LoginInfo.CurrentUser.post_token, body, timeout);
                if (resp != null)
                {
                    if (FunctionHelp.CheckOnLine(resp.code))
                    {
                        var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(resp.data);
                        MyCat = Newtonsoft.Json.JsonConvert.DeserializeObject<CateGory[]>(jsonData);
                        if (MyCat != null)
                        {
                            CateGory item = MyCat.FindFirst(item => item.cate_id == CateName);
                            if (item == null)
                            {
                                return "";
                            }
                            OrderSave.cate_id = item.id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                resp = Result.Error("获取订单类型失败！" + ex.Message);
            }
            if (resp.code == 0)
            {
                ErrMsg = resp.msg;
                return "";
            }
            return "";
        }

        private void GetDesInfo(int flag, int isNext)
        {
            int PAGE_SIZE = 6;
            if (flag == 1)
            {
                if (isNext == 0)
                {
                    if (desInfoRCur == 1)
                    {
                        return;
                    }
                    desInfoRCur--;
                }
                if (isNext == 1)
                {
                    if (desInfoRCur == desInfoRPage)
                    {
                        return;
                    }
                    desInfoRCur++;
                }
                if (isNext == 9)
                {
                    desInfoRCur = 1;
                }
                DesInfoR = new DesInfo[] { };
                int PageBeg = (desInfoRCur - 1) * 6;
                for (int i = PageBeg; i < PageBeg + PAGE_SIZE; i++)
                {
                    if (i < DesInfoRAll.Length)
                    {
                        DesInfoRAll[i].excel_arr = FunctionHelp.ArrToStrA(FunctionHelp.f_split(DesInfoRAll[i].excel_txt, "、"));
                        DesInfoR = DesInfoR.Append(DesInfoRAll[i]);
                    }
                }
                return;
            }
            if (isNext == 0)
            {
                if (desInfoTCur == 1)
                {
                    return;
                }
                desInfoTCur--;
            }
            if (isNext == 1)
            {
                if (desInfoTCur == desInfoTPage)
                {
                    return;
                }
                desInfoTCur++;
            }
            desInfoT = new DesInfo[] { };
            int PageBegT = (desInfoTCur - 1) * 6;
            for (int i = PageBegT; i < PageBegT + PAGE_SIZE; i++)
            {
                if (i < DesInfoTAll.Length)
                {
                    DesInfoTAll[i].excel_arr = FunctionHelp.ArrToStrA(FunctionHelp.f_split(DesInfoTAll[i].excel_txt, "、"));
                    DesInfoT = DesInfoT.Append(DesInfoTAll[i]);
                }
            }
        }

        public void SetMat(string pos, string rawGoodsName, int isNew, string jtValue, string id, string goodsName, string jtPlat, string jtModel)
        {
            if (RecoverFlag == 1 || string.IsNullOrEmpty(pos))
            {
                return;
            }
            Material[] Mate;
            if (jtValue == "0")
            {
                Mate = Jt0Mate;
            }
            else
            {
                Mate = Jt1Mate;
            }
            foreach (var th in Mate)
            {
                if (th.GoodsName != rawGoodsName)
                {
                    continue;
                }
                string NumC = "-1";
                if (pos.IndexOf("-") > 0)
                {
                    string L = th.Pos.Split(pos)[0];
                    NumC = th.Pos.IndexOf(pos) < 0 ? "-1" : (L.Length - L.Replace(",", "").Length).ToString();
                }
                else
                {
                    NumC = FunctionHelp.checkIns(pos.Substring(0, 1), th.Pos, int.Parse(pos.Substring(1, 1)), int.Parse(pos.Substring(1, 1)));
                }
                if ("-1" != NumC)
                {
                    if (th.GoodsName == "" || (th.Pos == pos && isNew == 0))
                    {
                        th.id = id;
                        th.GoodsName = goodsName;
                        th.JtPlat = jtPlat;
                        th.JtModel = jtModel;
                    }
                    else if (isNew == 1)
                    {
                        CollectMate(3, jtValue, id, pos, goodsName, jtPlat, jtModel, DateTime.Now.ToString("HHmmss"), "");
                        isNew = 0;
                    }
                    else
                    {
                        if (th.GoodsName == goodsName && th.JtPlat == jtPlat && th.JtModel == jtModel)
                        {
                            return;
                        }
                        if (th.Pos != "")
                        {
                            ArrayList t_pos = FunctionHelp.f_split(th.Pos, ",");
                            t_pos.RemoveAt(int.Parse(NumC));
                            th.Pos = string.Join(",", (string[])t_pos.ToArray(typeof(string)));
                            th.GoodsNum = FunctionHelp.ComputeNum(th.Pos, th.exclude);
                            CollectMate(2, jtValue, id, pos, goodsName, jtPlat, jtModel, DateTime.Now.ToString("HHmmss"), "");
                        }
                        else
                        {
                            th.id = id;
                            th.GoodsName = goodsName;
                            th.JtPlat = jtPlat;
                            th.JtModel = jtModel;
                            th.GoodsNum = FunctionHelp.ComputeNum(th.Pos, th.exclude);
                        }
                    }
                    break;
                }
            }
            if (isNew == 1)
            {
                CollectMate(3, jtValue, id, pos, goodsName, jtPlat, jtModel, DateTime.Now.ToString("HHmmss"), "");
            }
        }

        public void InitCategory(DependencyObject sender, object myParams)
        {
            OnCategory(sender, myParams);
        }

        private bool checkManual(string newPos)
        {
            if (newPos.IndexOf("-") > 0)
            {
                if (MyCVT.FindFirst(item => item.label == newPos) != null)
                {
                    return true;
                }
            }
            return false;
        }

        public void SavePre()
        {
            int NumG = 0;
            int NG = 0;
            Material[] newArr = new Material[] { };
            Jt0Mate = Jt0Mate.OrderBy(i => i.Pos).ToArray();
            foreach (var th in Jt0Mate)
            {
                if (string.IsNullOrEmpty(th.Pos))
                {
                    if (",17,2,5,".IndexOf("," + CateName + ",") < 0)
                    {
                        Jt0Mate = Jt0Mate.Remove(th);
                    }
                    continue;
                }
                th.chi_type = th.chi_type == "0" && th.Pos.Length != 5 ? "1" : th.chi_type;
                string postemp = "";
                if (th.Pos.IndexOf("-") > 0 && (MyView as AddProject).IsAdd == "1" && ",17,2,5,".IndexOf("," + CateName + ",") < 0)
                {
                    ArrayList arr = FunctionHelp.splitB(th.Pos);
                    if (arr.Count > 1)
                    {
                        for (int j = 1; j < arr.Count; j++)
                        {
                            postemp = SortPos(arr[j].ToString());
                            string chi_type = th.chi_type;
                            NG = FunctionHelp.ComputeNum(postemp, th.exclude);
                            if (NG == 0)
                            {
                                NG = th.GoodsNum;
                            }
                            if (checkManual(postemp) && (MyView as AddProject).IsAdd == "1")
                            {
                                chi_type = "-1";
                            }
                            else if (postemp.IndexOf("-") < 0)
                            {
                                if (chi_type == "2" || chi_type == "-1")
                                {
                                    chi_type = "1";
                                }
                            }
                            newArr = newArr.Append(new Material { id = th.id, proid = "0", GoodsName = th.GoodsName, Pos = postemp, JtPlat = th.JtPlat, JtModel = th.JtModel, chi_type = chi_type, GoodsNum = NG, exclude = th.exclude, top_cate = th.top_cate });
                            NumG = 1;
                        }
                        postemp = SortPos(arr[0].ToString());
                        th.Pos = postemp;
                        string chi_type_r = th.chi_type;
                        if (checkManual(postemp) && (MyView as AddProject).IsAdd == "1")
                        {
                            chi_type_r = "-1";
                        }
                        else if (postemp.IndexOf("-") < 0 && chi_type_r == "2")
                        {
                            chi_type_r = "1";
                        }
                        th.chi_type = chi_type_r;
                        NG = FunctionHelp.ComputeNum(th.Pos, th.exclude);
                        if (NG == 0)
                        {
                            NG = th.GoodsNum;
                        }
                        th.GoodsNum = NG;
                    }
                }
                postemp = SortPos(th.Pos);
                if (checkManual(postemp) && ",17,2,5,".IndexOf("," + CateName + ",") < 0)
                {
                    th.chi_type = "-1";
                }
                if (th.Pos.IndexOf("-") > 0 && th.Pos.IndexOf(",") < 0 && !string.IsNullOrEmpty(th.exclude) && !FunctionHelp.ChkIsNumber(th.exclude))
                {
                    ArrayList posA = FunctionHelp.f_split(th.Pos, "-");
                    string NumTA = posA[0].ToString().Substring(0, 1);
                    string NumTB = posA[1].ToString().Substring(0, 1);
                    int nA = int.Parse(posA[0].ToString().Substring(1, 1));
                    int nB = int.Parse(posA[1].ToString().Substring(1, 1));
                    System.Text.StringBuilder sbPos = new System.Text.StringBuilder();
                    int rNB = nB;
                    if (NumTA != NumTB)
                    {
                        nB = Math.Max(nA, 1);
                        nA = Math.Min(nA, 1);
                        for (int nn = nA; nn <= nB; nn++)
                        {
                            string chkPos = NumTA + nn.ToString();
                            if (th.exclude.IndexOf(chkPos) >= 0)
                            {
                                continue;
                            }
                            if (sbPos.Length > 0)
                            {
                                sbPos.Append(",");
                            }
                            sbPos.Append(chkPos);
                        }
                        nA = 1;
                    }
                    nB = Math.Max(nA, rNB);
                    nA = Math.Min(nA, rNB);
                    for (int nn = nA; nn <= nB; nn++)
                    {
                        string chkPos = NumTB + nn.ToString();
                        if (th.exclude.IndexOf(chkPos) >= 0)
                        {
                            continue;
                        }
                        if (sbPos.Length > 0)
                        {
                            sbPos.Append(",");
                        }
                        sbPos.Append(chkPos);
                    }
                    postemp = sbPos.ToString();
                    NG = FunctionHelp.ComputeNum(postemp, th.exclude);
                    if (NG == 0)
                    {
                        NG = th.GoodsNum;
                    }
                    th.Pos = postemp;
                }
                else
                {
                    NG = FunctionHelp.ComputeNum(postemp, th.exclude);
                    if (NG == 0)
                    {
                        NG = th.GoodsNum;
                    }
                    th.Pos = postemp;
                }
            }
            if (NumG == 0)
            {
                return;
            }
            Jt0Mate = Jt0Mate.Append(newArr).OrderBy(i => i.Pos).ToArray<Material>();
            (MyView as AddProject).toMyvm(0);
        }

        private void OnCategory(DependencyObject sender, object myParams)
        {
            Grid parentObject = ControlsSearchHelper.GetParentObject<Grid>(sender, "");
            if (lastT == null)
            {
                UniformGrid parentO = ControlsSearchHelper.GetParentObject<UniformGrid>(sender, "");
                lastT = ControlsSearchHelper.GetChildObjects<TextBlock>(parentO, "")[0];
            }
            lastT.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
            lastT = ControlsSearchHelper.GetChildObject<TextBlock>(parentObject, "");
            lastT.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#438EF7"));
            CateGory item = MyCat?.FindFirst(item => item.title == myParams.ToString());
            if (item == null)
            {
                return;
            }
            OrderSave.cate_id = item.id;
            OrderSave.cate_name = myParams.ToString();
            CateName = OrderSave.cate_id;
            if (CateName == "17" && HideMsg == null)
            {
                GetHide();
            }
        }

        public int GetHide()
        {
            ErrMsg = "";
            HttpValid.Init();
            string api = "/api/goods/getSpecial?cate_id=-1";
            int timeout = 30;
            int ret = 0;
            Result resp = null;
            try
            {
                resp = HttpValid.HttpGet(api, LoginInfo.CurrentUser.post_token, timeout);
                if (resp != null)
                {
                    if (FunctionHelp.CheckOnLine(resp.code))
                    {
                        var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(resp.data);
                        HideMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<CommonMsg>(jsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                resp = Result.Error("获取订单列表失败！" + ex.Message);
                return 0;
            }
            if (resp.code == 0)
            {
                ErrMsg = resp.msg;
                return 0;
            }
            return ret;
        }

        private CommonMsg hideMsg;
        public CommonMsg HideMsg
        {
            get { return hideMsg; }
            set { SetProperty(ref hideMsg, value); }
        }
    }
}
