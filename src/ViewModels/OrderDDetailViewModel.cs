/*
 * Backs a WPF detail window for a custom dental work order. It fetches the order and its log from
 * the server, exposes them as Prism bindable properties, and keeps per-group tooth sets and
 * material rows that the view edits. The constructor hands RefVM and GetLogs to
 * FunctionHelp.InvokeAsyncMethod; RefVM resets the working state and awaits GetDetail, which
 * copies the response into OrderSaveTmp, builds jtB0/jtB1 and Jt0Mate/Jt1Mate, then calls
 * GetClinic. RecoverFlag starts at 1 and RefVM clears it only after GetDetail yields an order, so
 * CollectMate and SetMat ignore calls until then. SetkqFlag writes the flag table that SortPos
 * reads, and OnCmd and OnImg serve the download and image-preview commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ImTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Factory = PelroLor.Models.Factory;
using File = PelroLor.Models.File;
using System.Threading.Tasks;



namespace PelroLor.ViewModels
{
    /// <summary>
    /// Display fields go through SetProperty so bindings refresh; members declared without it, such
    /// as MyWidth, OpenWin, OId, MyCat and the Jt*Projects and Jt*Mate arrays, raise no change
    /// notification when reassigned.
    /// </summary>
    class OrderDDetailViewModel : BindableBase
    {
        public int MyWidth;
        private int RetIndex;
        /// <summary>
        /// myPageW supplies the window OnDown passes to FunctionHelp.DownFile, and myPage is the
        /// host OnImg passes to FunctionHelp.showInfo2; nothing in this class assigns either, so
        /// they hold whatever the creator sets.
        /// </summary>
        public object myPageW;
        public OrderDDetail myPage;
        public string RetType { get => retType; set => SetProperty(ref retType, value); }
        private string retType;
        public int ShowImport { get { return showImport; } set { SetProperty(ref showImport, value); } }
        private int showImport;
        public int ShowCompany { get { return showCompany; } set { SetProperty(ref showCompany, value); } }
        private int showCompany;
        public string AddrDh { get { return addrDh; } set { SetProperty(ref addrDh, value); } }
        private string addrDh;
        public string Askbtn { get { return ask_btn; } set { SetProperty(ref ask_btn, value); } }
        private string ask_btn;
        public string ReturnInfor { get { return returnInfor; } set { SetProperty(ref returnInfor, value); } }
        private string returnInfor;
        public string AddProject { get { return addProject; } set { SetProperty(ref addProject, value); } }
        private string addProject;
        public string Edit0 { get { return edit0; } set { SetProperty(ref edit0, value); } }
        private string edit0;
        public string Edit1 { get { return edit1; } set { SetProperty(ref edit1, value); } }
        private string edit1;
        public string PrintFlag { get { return printFlag; } set { SetProperty(ref printFlag, value); } }
        private string printFlag;
        public string DetailType { get { return detailType; } set { SetProperty(ref detailType, value); } }
        private string detailType;
        public string EditMsg { get { return editMsg; } set { SetProperty(ref editMsg, value); } }
        private string editMsg;
        /// <summary>
        /// Assigned only when the order's is_testr is "0", so for any other value it keeps whatever
        /// it held before.
        /// </summary>
        public string IsReturn { get { return is_return; } set { SetProperty(ref is_return, value); } }
        private string is_return;
        public string IsTestr { get { return is_testr; } set { SetProperty(ref is_testr, value); } }
        private string is_testr;
        public string UserType { get { return userType; } set { SetProperty(ref userType, value); } }
        private string userType;
        public int Loading { get { return loading; } set { SetProperty(ref loading, value); } }
        private int loading;
        public Log[] Logs { get { return logs; } set { SetProperty(ref logs, value); } }
        private Log[] logs;
        public Factory MyFactory { get { return myFactory; } set { SetProperty(ref myFactory, value); } }
        private Factory myFactory;
        public CommonMsg MyGuan { get { return myGuan; } set { SetProperty(ref myGuan, value); } }
        private CommonMsg myGuan;
        public CommonMsg MyZz { get { return myZz; } set { SetProperty(ref myZz, value); } }
        private CommonMsg myZz;
        public UserInfo MyOperator { get { return myOperator; } set { SetProperty(ref myOperator, value); } }
        private UserInfo myOperator;

        public delegate void JtSetDelegate(string jtValue);
        public event JtSetDelegate JtSet;

        public int IsDesign { get { return isDesign; } set { SetProperty(ref isDesign, value); } }
        private int isDesign;

        public string TabName1 { get { return tabName1; } set { SetProperty(ref tabName1, value); } }
        private string tabName1;
        public string TabName2 { get { return tabName2; } set { SetProperty(ref tabName2, value); } }
        private string tabName2;
        public string TabName3 { get { return tabName3; } set { SetProperty(ref tabName3, value); } }
        private string tabName3;
        public string ErrMsg { get { return errMsg; } set { SetProperty(ref errMsg, value); } }
        private string errMsg;
        public string SelName { get { return selName; } set { SetProperty(ref selName, value); } }
        private string selName;
        public string ShowUrgent { get { return showUrgent; } set { SetProperty(ref showUrgent, value); } }
        private string showUrgent;
        public int OpenWin { get; set; }
        public UserInfo MyUserInfo { get { return myUserInfo; } set { SetProperty(ref myUserInfo, value); } }
        private UserInfo myUserInfo;
        public string Designor { get { return designor; } set { SetProperty(ref designor, value); } }
        private string designor;
        public int ClinicIdx { get { return clinic_idx; } set { SetProperty(ref clinic_idx, value); } }
        private int clinic_idx;
        public DesInfo MyDesInfo { get { return myDesInfo; } set { SetProperty(ref myDesInfo, value); } }
        private DesInfo myDesInfo;
        public string CateName { get { return cateName; } set { SetProperty(ref cateName, value); } }
        private string cateName;
        /// <summary>
        /// Order id sent as the id field by both GetDetail and GetLogs.
        /// </summary>
        public string OId { get; set; }
        public int ProjectFlag
        {
            get
            {
                return _ProjectFlag;
            }
            set
            {
                SetProperty(ref _ProjectFlag, value);
            }
        }
        private int _ProjectFlag;
        public File[] FileCbct
        {
            get
            {
                return _FileCbct;
            }
            set
            {
                SetProperty(ref _FileCbct, value);
            }
        }
        private File[] _FileCbct;
        /// <summary>
        /// Intraoral scan files; GetDetail relabels entries before assigning the array, so the
        /// bound list shows the prefixed names.
        /// </summary>
        public File[] FileKs
        {
            get
            {
                return _FileKs;
            }
            set
            {
                SetProperty(ref _FileKs, value);
            }
        }
        private File[] _FileKs;
        public File[] FileBs
        {
            get
            {
                return _FileBs;
            }
            set
            {
                SetProperty(ref _FileBs, value);
            }
        }
        private File[] _FileBs;
        public File[] FileQt
        {
            get
            {
                return _FileQt;
            }
            set
            {
                SetProperty(ref _FileQt, value);
            }
        }
        private File[] _FileQt;

        public File[] FileDs
        {
            get
            {
                return _FileDs;
            }
            set
            {
                SetProperty(ref _FileDs, value);
            }
        }
        private File[] _FileDs;
        /// <summary>
        /// Working copy rebuilt from the server response on each RefVM run; after GetDetail it
        /// holds display labels for sex and type, the serialized tooth sets in toothes and the
        /// serialized kqFlagHt table.
        /// </summary>
        public OrderSubmit OrderSaveTmp
        {
            get
            {
                return _OrderSaveTmp;
            }
            set
            {
                SetProperty(ref _OrderSaveTmp, value);
            }
        }
        private OrderSubmit _OrderSaveTmp;
        /// <summary>
        /// Set to OrderSaveTmp only while it is null (in GetClinic and again in RefVM), so after
        /// the first load both refer to one object; a later RefVM creates a new OrderSaveTmp while
        /// OrderSave keeps the first one.
        /// </summary>
        public OrderSubmit OrderSave
        {
            get
            {
                return _OrderSave;
            }
            set
            {
                SetProperty(ref _OrderSave, value);
            }
        }
        private OrderSubmit _OrderSave;

        public string PunishCause
        {
            get
            {
                return _PunishCause;
            }
            set
            {
                SetProperty(ref _PunishCause, value);
            }
        }
        private string _PunishCause;
        public string PunishResult
        {
            get
            {
                return _PunishResult;
            }
            set
            {
                SetProperty(ref _PunishResult, value);
            }
        }
        private string _PunishResult;
        public string PunishContent
        {
            get
            {
                return _PunishContent;
            }
            set
            {
                SetProperty(ref _PunishContent, value);
            }
        }
        private string _PunishContent;
        public string PunishMoney
        {
            get
            {
                return _PunishMoney;
            }
            set
            {
                SetProperty(ref _PunishMoney, value);
            }
        }
        private string _PunishMoney;
        public OrderDet OrderUpdate
        {
            get
            {
                return orderUpdate;
            }
            set
            {
                SetProperty(ref orderUpdate, value);
            }
        }
        private OrderDet orderUpdate;
        /// <summary>
        /// Two display strings for group 0: index 0 joins the AB positions and index 1 the CD
        /// positions with commas; JtB1Dis holds the same for group 1.
        /// </summary>
        public List<string> JtB0Dis
        {
            get
            {
                return _JtB0Dis;
            }
            set
            {
                SetProperty(ref _JtB0Dis, value);
            }
        }
        private List<string> _JtB0Dis;

        public List<string> JtB1Dis
        {
            get
            {
                return _JtB1Dis;
            }
            set
            {
                SetProperty(ref _JtB1Dis, value);
            }
        }
        private List<string> _JtB1Dis;


        public Models.CateGory[] MyCat { get; set; }
        Project[] Jt0Projects { get; set; }
        Project[] Jt1Projects { get; set; }
        /// <summary>
        /// Material rows per group: Jt0Mate for projects whose type is not "2", Jt1Mate for type
        /// "2". GetDetail fills them from OrderSaveTmp, and CollectMate and SetMat replace or
        /// mutate them.
        /// </summary>
        public Material[] Jt0Mate { get; set; }
        public Material[] Jt1Mate { get; set; }

        /// <summary>
        /// Tooth positions per group, keyed "AB" when a token's first letter is A or B and "CD"
        /// otherwise. The constructor replaces both and RefVM does not clear them, so a reload adds
        /// to what is there, with Contains keeping each token once.
        /// </summary>
        public Dictionary<string, System.Collections.ArrayList> jtB1 = new Dictionary<string, System.Collections.ArrayList>() { { "AB", new System.Collections.ArrayList() }, { "CD", new System.Collections.ArrayList() } };
        public Dictionary<string, System.Collections.ArrayList> jtB0 = new Dictionary<string, System.Collections.ArrayList>() { { "AB", new System.Collections.ArrayList() }, { "CD", new System.Collections.ArrayList() } };

        public TextBlock lastT = null;
        public string MyTitle
        {
            get => myTitle;
            set => SetProperty(ref myTitle, value);
        }
        private string myTitle;
        public AuditInfo[] Clinics { get { return _Clinics; } set { SetProperty(ref _Clinics, value); } }
        private AuditInfo[] _Clinics;
        public UserInfo[] Auditors { get { return _Auditors; } set { SetProperty(ref _Auditors, value); } }
        private UserInfo[] _Auditors;
        /// <summary>
        /// MyCmd drives downloads through OnCmd and MyImg the image preview through OnImg; both
        /// cast their argument to ExCommandParameter without a type check, so any other argument
        /// throws.
        /// </summary>
        public ICommand MyChange { get; set; }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyImg { get; set; }

        /// <summary>
        /// 1 while the order loads; RefVM sets it to 0 once GetDetail has produced an order.
        /// CollectMate returns unless it is 0 and SetMat returns while it is 1, so calls made
        /// before the load finishes leave the material arrays unchanged.
        /// </summary>
        public int RecoverFlag = 1;
        /// <summary>
        /// Sets defaults, recreates the tooth dictionaries and display lists, then hands RefVM and
        /// GetLogs to FunctionHelp.InvokeAsyncMethod; the two commands are created only after the
        /// loads have been handed off.
        /// </summary>
        public OrderDDetailViewModel(string _OId, string _DetailType, string IsSus)
        {
            Loading = 1;
            UserType = LoginInfo.CurrentUser.UserType;
            OId = _OId;
            DetailType = _DetailType;
            OpenWin = 0;
            RetIndex = 1;
            IsDesign = 0;
            
            EditMsg = "0";
            Edit0 = "0";
            Edit1 = "0";
            PrintFlag = "0";
            // Fresh dictionaries with empty AB and CD lists; GetDetail indexes both keys directly,
            // so a missing key would throw there.
            jtB1 = new Dictionary<string, ArrayList>() { { "AB", new System.Collections.ArrayList() }, { "CD", new System.Collections.ArrayList() } };
            jtB0 = new Dictionary<string, ArrayList>() { { "AB", new System.Collections.ArrayList() }, { "CD", new System.Collections.ArrayList() } };

            // Two empty entries so bindings to index 0 and 1 have values before GetDetail fills
            // them.
            JtB0Dis = new List<string>() { "", "" };
            JtB1Dis = new List<string>() { "", "" };
            FunctionHelp.InvokeAsyncMethod<string>(RefVM);

            FunctionHelp.InvokeAsyncMethod<string>(GetLogs);
            // IsSus only picks the title: "2" gives the suspected-duplicate title, any other value
            // the custom denture order title.
            if (IsSus == "2")
            {
                MyTitle = "疑 似 重 复 工 单";
            }
            else
            {
                MyTitle = "义 齿 定 制 工 单";
            }
            MyImg = new DelegateCommand<object>(OnImg);
            MyCmd = new DelegateCommand<object>(OnCmd);

        }

        /// <summary>
        /// Restarts the load through FunctionHelp.InvokeAsyncMethod and returns an empty string
        /// without awaiting RefVM; with no await inside, this method completes synchronously.
        /// </summary>
        public async Task<string> RefVMAsync()
        {
            FunctionHelp.InvokeAsyncMethod<string>(RefVM);

            return "";
        }
        /// <summary>
        /// Clears the project and material arrays, gives OrderSaveTmp a new instance with clinic_id
        /// "0", restores the default labels and awaits GetDetail. For a loaded order it then
        /// derives the visibility flags, return reason, ask-button label and RetType, and finally
        /// clears RecoverFlag.
        /// </summary>
        public async Task<string> RefVM()
        {

            ProjectFlag = 1;
            ClinicIdx = 0;
            OrderSaveTmp = new OrderSubmit();
            OrderSaveTmp.clinic_id = "0";
            Jt0Projects = new Project[0];
            Jt1Projects = new Project[0];
            Jt0Mate = new Material[0];
            Jt1Mate = new Material[0];
            this.SelName = "清 空";
            CateName = "固定修复";
            Designor = "待指定";
            string ret = await GetDetail();

            // GetDetail returns an empty string on every path, so this exit is taken when no order
            // was deserialized, which leaves RecoverFlag at 1.
            if (ret != "" || OrderUpdate == null) { return ret; }

            ShowCompany = 0;
            // Example: fid "12" with UserType "2" shows both import and company; fid "12" with
            // UserType "1" falls to the else branch, where ShowCompany depends only on
            // is_delegated being "1".
            if ((OrderUpdate.fid == "12" && UserType != "1") || UserType == "9")
            {
                ShowImport = 1; ShowCompany = 1;
            }
            else
            {
                ShowImport = 0;
                if (OrderUpdate.is_delegated == "1")
                {
                    ShowCompany = 1;
                }
            }
            // Status "10" shows the design-side return reason and "11" the factory-side one; other
            // statuses leave ReturnInfor as it was before this run.
            if (OrderUpdate.status == "10")
            {
                ReturnInfor = "退单原因：" + OrderUpdate.return_design;
            }
            if (OrderUpdate.status == "11")
            {
                ReturnInfor = "退单原因：" + OrderUpdate.return_factory;
            }
            // is_ask "0" offers to mark the order as pending a question; any other value offers to
            // cancel that mark.
            if (OrderUpdate.is_ask == "0")
            {
                Askbtn = "设为待问";
            }
            else
            {
                Askbtn = "取消待问";
            }
            ShowUrgent = OrderUpdate.is_urgent;
            // Uses the "none" colour label when the response carried no colour.
            if (string.IsNullOrEmpty(OrderSaveTmp.color))
            {
                OrderSaveTmp.color = "无";
            }
            // GetClinic, called at the end of GetDetail, has usually set OrderSave already; this
            // assignment covers the case where it is still null.
            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;
            }

            // Example: OrderSave.is_return "0" and OrderUpdate.type "1" give (正做件—全流程 followed by
            // whatever FunctionHelp.GetTestName returns for the test fields with a dash separator,
            // then the closing parenthesis. It reads OrderSave, which may hold the first load's
            // object.
            RetType = "(" + (OrderSave.is_return == "0" ? "正做件" : "返工件") + "—" + (OrderUpdate.type == "1" ? "全流程" : "仅设计") + FunctionHelp.GetTestName(OrderUpdate.is_test, OrderUpdate.is_testr, "—") + ")";

            // Opens CollectMate and SetMat now that the material arrays reflect the loaded order.
            RecoverFlag = 0;
            return "";
        }
        /// <summary>
        /// Fetches the order, copies it into bindable properties and OrderSaveTmp, and rebuilds the
        /// tooth sets and material rows from its projects. Problems are reported through ErrMsg;
        /// the return value is an empty string on every path.
        /// </summary>
        public async Task<string> GetDetail()
        {
            string way;
            string patient_name = OrderSaveTmp.patient_name;
            this.ErrMsg = "";
            HttpValid.Init();
            way = "/api/order/getDetail";
            int overtime = 30;
            string[] parameters = { "id", "type" };
            string[] bodys = { this.OId.ToString(), DetailType };
            string postbody = FunctionHelp.f_get_postbody(parameters, bodys);
            Result ret = null;
            try
            {
                ret = HttpValid.HttpPost(way, LoginInfo.CurrentUser.post_token, postbody, overtime);

                if (ret != null)
                {
                    // A code of 0 causes retries with other type values: DetailType "1" tries 1,
                    // then 3, then 2; DetailType "2" tries 2 then 3; DetailType "3" makes a single
                    // request.
                    if (ret.code == 0 && DetailType != "3")
                    {
                        bodys[1] = "3";
                        postbody = FunctionHelp.f_get_postbody(parameters, bodys);
                        ret = HttpValid.HttpPost(way, LoginInfo.CurrentUser.post_token, postbody, overtime);
                        if (ret.code == 0 && DetailType != "2")
                        {
                            bodys[1] = "2";
                            postbody = FunctionHelp.f_get_postbody(parameters, bodys);
                            ret = HttpValid.HttpPost(way, LoginInfo.CurrentUser.post_token, postbody, overtime);
                        }
                    }
                    // Only a code accepted by FunctionHelp.CheckOnLine is parsed; ret.data is
                    // serialized back to JSON and deserialized as OrderDet to turn it into the
                    // typed model.
                    if (FunctionHelp.CheckOnLine(ret.code))
                    {
                        string leistr = JsonConvert.SerializeObject(ret.data);
                        this.OrderUpdate = JsonConvert.DeserializeObject<OrderDet>(leistr);
                        // A null payload ends the load with OrderUpdate null, which RefVM treats
                        // as no order.
                        if (this.OrderUpdate == null)
                        {
                            return "";
                        }
                        // sid defaults to "0" so the copy into OrderSaveTmp below never carries an
                        // empty value.
                        if (string.IsNullOrEmpty(this.OrderUpdate.sid))
                        {
                            this.OrderUpdate.sid = "0";
                        }
                        this.MyUserInfo = this.OrderUpdate.user;
                        this.MyDesInfo = this.OrderUpdate.design;
                        this.MyFactory = this.OrderUpdate.factory;
                        this.MyOperator = this.OrderUpdate.operater;
                        this.MyGuan = this.OrderUpdate.param_guan;
                        this.MyZz = this.OrderUpdate.param_zz;
                        IsTestr = this.OrderUpdate.is_testr;
                        if (IsTestr == "0")
                        {
                            IsReturn = this.OrderUpdate.is_return;
                        }

                        // Operator display: an empty nick_name falls back to company, and name N
                        // with mobile M becomes N(M); each run deserializes a new operator, so the
                        // suffix is added once per load.
                        if (MyOperator != null)
                        {
                            MyOperator.nick_name = string.IsNullOrEmpty(MyOperator.nick_name) ? MyOperator.company : MyOperator.nick_name;
                            MyOperator.name = MyOperator.name + "(" + MyOperator.mobile + ")";
                        }
                        if (MyUserInfo != null) MyUserInfo.nick_name = string.IsNullOrEmpty(MyUserInfo.nick_name) ? MyUserInfo.company : MyUserInfo.nick_name;
                        FileCbct = this.OrderUpdate.file_cbct;
                        FileDs = this.OrderUpdate.file_ds;
                        FileBs = this.OrderUpdate.file_bs;
                        FileQt = this.OrderUpdate.file_qt;

                        // Scan files whose name contains neither the scan marker nor a dot are
                        // relabelled, e.g. name upper with id 57 becomes 口扫数据-upper(57); names
                        // with a dot keep their extension, which OnDown checks before appending
                        // .7z. A null file_ks throws inside the try and ends in the catch.
                        foreach (File aa in this.OrderUpdate.file_ks)
                        {
                            if (aa.name.IndexOf("口扫") < 0 && aa.name.IndexOf(".") < 0)
                            {
                                aa.name = "口扫数据-" + aa.name + "(" + aa.id + ")";
                            }
                        }
                        FileKs = this.OrderUpdate.file_ks;

                        // Copies order fields into the submit model; patient_sex and type keep
                        // server codes here until the display conversion at the end of this block.
                        OrderSaveTmp.clinic_id = OrderUpdate.user.id;
                        OrderSaveTmp.sid = this.OrderUpdate.sid;
                        OrderSaveTmp.factory_name = orderUpdate.factory?.company; 
                        OrderSaveTmp.fid = orderUpdate.fid;
                        OrderSaveTmp.fid = orderUpdate.fid;
                        OrderSaveTmp.patient_name = orderUpdate.patient_name;
                        OrderSaveTmp.patient_sex = orderUpdate.patient_sex;
                        OrderSaveTmp.patient_age = orderUpdate.patient_age;
                        OrderSaveTmp.doctor_name = orderUpdate.doctor_name;
                        OrderSaveTmp.doctor_phone = orderUpdate.doctor_phone;
                        OrderSaveTmp.type = orderUpdate.type;
                        OrderSaveTmp.marks = orderUpdate.marks;
                        // 返工标记
                        OrderSaveTmp.is_return = orderUpdate.is_return;

                        OrderSaveTmp.project = orderUpdate.project;

                        // Both group flags start at 0 in a serialized table, which SortPos reads
                        // and SetkqFlag replaces.
                        Hashtable kqFlagHt = new Hashtable(); kqFlagHt.Add("AB", 0); kqFlagHt.Add("CD", 0);
                        OrderSaveTmp.kqFlagHt = FunctionHelp.SerializeObject(kqFlagHt);
                        Models.Material[] Jt_Mate = null;
                        // Existing row counts are taken before the loop: when a group started
                        // empty, each project's rows are written back into OrderSaveTmp; otherwise
                        // the built rows stay in the local array and the existing ones remain.
                        int jt1Num = this.OrderSaveTmp.jt1Mate == null ? 0 : this.OrderSaveTmp.jt1Mate.Length;
                        int jt0Num = this.OrderSaveTmp.jt0Mate == null ? 0 : this.OrderSaveTmp.jt0Mate.Length;
                        Dictionary<string, ArrayList> jtB = null;

                        // A project goes to group 1 when its type is "2" and group 0 otherwise; a
                        // type-2 project also switches the category label from fixed to implant
                        // restoration, which happens once because the check looks for the fixed
                        // label.
                        foreach (Project myPro in this.OrderSaveTmp.project)
                        {
                            if (myPro.type == "2")
                            {
                                jtB = jtB1;
                                Jt_Mate = this.OrderSaveTmp.jt1Mate;
                                if (CateName == "固定修复")
                                {
                                    CateName = "种植修复";
                                }
                            }
                            else
                            {
                                jtB = jtB0;
                                Jt_Mate = this.OrderSaveTmp.jt0Mate;
                            }
                            if (Jt_Mate == null) { Jt_Mate = new Material[0]; }

                            // chi_type values other than "0" and "1" have their comma list
                            // compressed into spans by LgDis before the positions are collected,
                            // and the compressed form is stored back into the project.
                            if (myPro.chi_type != "1" && myPro.chi_type != "0")
                            {
                                myPro.tooth = LgDis(myPro.tooth);
                            }

                            // Each token is filed under AB when its first letter is A or B, else
                            // CD; e.g. A3-B2 goes under AB as one token and C4 under CD. A token
                            // already present is skipped.
                            foreach (var goodsPos in FunctionHelp.f_split(myPro.tooth, ","))
                            {

                                string jtK = ("AB".IndexOf(((string)goodsPos).Substring(0, 1)) == -1) ? "CD" : "AB";
                                if (!jtB[jtK].Contains(goodsPos))
                                {
                                    jtB[jtK].Add(goodsPos);
                                }
                            }

                            // A missing chi_type is inferred: a dash after the first character
                            // means a span ("2"), otherwise single teeth ("1").
                            if (string.IsNullOrEmpty(myPro.chi_type))
                            {
                                myPro.chi_type = (myPro.tooth.IndexOf("-") > 0) ? "2" : "1";
                            }


                            // Each project becomes one material row; uniid is "pro" plus the
                            // project id, and GoodsNum comes from int.Parse of num, so a
                            // non-numeric num throws and the catch turns it into an error result.
                            Jt_Mate = Jt_Mate.Append(new Material()
                            {
                                id = myPro.pid,
                                uniid = "pro" + myPro.id,
                                proid = myPro.id,
                                Pos = myPro.tooth,
                                GoodsName = myPro.title,
                                GoodsNum = int.Parse(myPro.num),
                                chi_type = myPro.chi_type,
                                JtPlat = myPro.system_zz,
                                JtModel = myPro.system_xh,
                                exclude = myPro.exclude,
                                is_compensate = "0"

                            });

                            // jtB already references this group's dictionary, so the assignment
                            // keeps the same object; the grown row array is stored only when the
                            // group started empty.
                            if (myPro.type == "2")
                            {
                                jtB1 = jtB;
                                if (jt1Num == 0) { this.OrderSaveTmp.jt1Mate = Jt_Mate; }
                            }
                            else
                            {
                                jtB0 = jtB;
                                if (jt0Num == 0) { this.OrderSaveTmp.jt0Mate = Jt_Mate; }
                            }

                        }
                        // toothes is group 0 then group 1, each serialized and joined by a
                        // semicolon.
                        OrderSaveTmp.toothes = FunctionHelp.SerializeObject(jtB0) + ";" + FunctionHelp.SerializeObject(jtB1);
                        this.OrderSaveTmp.cate_name = this.orderUpdate.pro_types;

                        OrderSaveTmp.file_cbct = this.orderUpdate.file_cbct;
                        OrderSaveTmp.file_ds = this.orderUpdate.file_ds;
                        OrderSaveTmp.file_ks = this.orderUpdate.file_ks;
                        OrderSaveTmp.file_bs = this.orderUpdate.file_bs;
                        OrderSaveTmp.color = this.orderUpdate.color;
                        OrderSaveTmp.clinic_name = this.orderUpdate.user?.nick_name ?? "";


                        Jt0Mate = this.OrderSaveTmp.jt0Mate;
                        Jt1Mate = this.OrderSaveTmp.jt1Mate;

                        JtB0Dis = new List<string>()  { FunctionHelp.ArrToStr(jtB0["AB"], ","), FunctionHelp.ArrToStr(jtB0["CD"], ",") };
                        JtB1Dis = new List<string>() { FunctionHelp.ArrToStr(jtB1["AB"], ","), FunctionHelp.ArrToStr(jtB1["CD"], ",") };
                        this.OrderSaveTmp.status = this.orderUpdate.status;
                        this.OrderSaveTmp.illegal_design = this.orderUpdate.illegal_design;
                        // Codes become display labels in place: patient_sex "1" becomes male and
                        // anything else female, type "1" becomes full process and anything else
                        // design only; later readers of these fields see labels, not codes.
                        OrderSaveTmp.patient_sex = OrderSaveTmp.patient_sex == "1" ? "男" : "女";
                        OrderSaveTmp.type = this.OrderSaveTmp.type == "1" ? "全流程" : "仅设计";

                        // Searches clinics by the clinic display name; GetClinic runs
                        // synchronously and sets OrderSave on the first load.
                        GetClinic(this.OrderSaveTmp.clinic_name);
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception from the requests or the mapping above replaces ret with an error
                // result carrying the exception message.
                ret = Result.Error("取订单详情失败！" + exp.Message);
            }

            // When the final code is 0 its message goes to ErrMsg; either way the method returns
            // an empty string.
            if (ret.code == 0)
            {
                this.ErrMsg = ret.msg;
                return "";
            }
            return "";
        }
        /// <summary>
        /// Collapses the run of consecutive teeth containing first into a span, removing every
        /// visited position from myarr. Positions are a quadrant letter plus a digit 1 to 8; A
        /// pairs with B and C with D, and a run reaching tooth 1 continues into the partner
        /// quadrant. A crossing span is written with its A or C end first; a single tooth gives
        /// back the whole original range string.
        /// </summary>
        public string LgDis0(string range, ref System.Collections.ArrayList myarr, string first)
        {
            int a = 0, b = 0, c = 0;
            string start = first.Substring(0, 1), tmp = "";
            // first needs at least two characters with a digit at index 1; otherwise Substring or
            // int.Parse throws.
            int i = int.Parse(first.Substring(1, 1));
            // Walks down from first, removing each position, until tooth 1 or a gap; c records
            // whether tooth 1 was reached.
            while (true)
            {
                myarr.Remove(start + i.ToString());
                if (i == 1) { break; }
                if (!myarr.Contains(start + (i - 1).ToString())) { break; }
                i -= 1;
            }
            if (i == 1) { c = 1; }
            // A B or D run that reached 1 continues upward through A or C from 1; if A1 or C1 is
            // absent, i stays 0 and the crossing is dropped, resetting to tooth 1 of start.
            if ((start == "B") || (start == "D"))
            {
                if (c == 1)
                {
                    tmp = start == "B" ? "A" : "C";
                    i = 0;
                    while (true)
                    {
                        myarr.Remove(tmp + i.ToString());
                        if (i == 8) { break; }
                        if (!myarr.Contains(tmp + (i + 1).ToString())) { break; }
                        i += 1;
                    }
                    if (i == 0)
                    {
                        tmp = "";
                        i = 1;
                    }
                }
            }

            a = i;
            i = int.Parse(first.Substring(1, 1));
            // Second walk: upward from first, removing positions, until tooth 8 or a gap; its
            // stopping point is the run's upper end in start.
            while (true)
            {
                myarr.Remove(start + i.ToString());
                if (i == 8) { break; }
                if (!myarr.Contains(start + (i + 1).ToString())) { break; }
                i += 1;
            }
            // An A or C run that reached 1 takes its upper end as a and continues through B or D
            // from 1; how far that goes becomes b.
            if ((start == "A") || (start == "C"))
            {
                if (c == 1)
                {
                    a = i;
                    tmp = start == "A" ? "B" : "D";
                    i = 0;
                    while (true)
                    {
                        myarr.Remove(tmp + i.ToString());
                        if (i == 8) { break; }
                        if (!myarr.Contains(tmp + (i + 1).ToString())) { break; }
                        i += 1;
                    }
                    if (i == 0)
                    {
                        tmp = "";
                        i = 1;
                    }
                }
            }

            b = i;
            // Example: myarr A1,A2,B1 with first A1 walks down to A1 (c=1), up to A2, then into
            // B1, returning A2-B1. With first A3 and no neighbours both ends are A3, so the
            // unchanged range comes back.
            if ((tmp == "" ? start : tmp) + a.ToString() == start + b.ToString())
            {
                return range;
            }
            else
            {
                if ((start == "A") || (start == "C"))
                {
                    return start + a.ToString() + "-" + (tmp == "" ? start : tmp) + b.ToString();
                }
                else
                {
                    return (tmp == "" ? start : tmp) + a.ToString() + "-" + start + b.ToString();
                }
            }
        }
        /// <summary>
        /// Rewrites a comma list of single teeth using spans from LgDis0; a list that already has a
        /// dash or has no comma is returned untouched. The first token's run is resolved first,
        /// then the remaining tokens are checked for a run in the other quadrant pair starting from
        /// the last remaining token, and only results that form spans are kept.
        /// </summary>
        public string LgDis(string range)
        {
            if (range.IndexOf("-") >= 0 || range.IndexOf(",") < 0) { return range; }
            string retR = "", retL = "", tmp = "", tmpstr = "";
            ArrayList myarr = FunctionHelp.f_split(range, ",");
            retR = LgDis0(range, ref myarr, myarr[0].ToString());
            // When a span was found, each piece FunctionHelp.splitA yields from it is removed from
            // range with three Replace patterns (leading comma, trailing comma, bare), and the
            // span is placed after whatever tokens remain.
            if (retR.IndexOf("-") >= 0)
            {
                foreach (string aa in FunctionHelp.splitA(retR))
                {
                    range = range.Replace("," + aa, "").Replace(aa + ",", "").Replace(aa, "");
                }
                retR = (range == "" ? "" : range + ",") + retR;
            }
            retL = ""; tmp = "";

            // Second pass: a run is sought from the last remaining token when retR mentions one
            // quadrant pair and the first remaining token or retR mentions the other; results
            // without a dash are discarded.
            if (range != "")
            {
                myarr = FunctionHelp.f_split(range, ",");
                tmpstr = myarr[0].ToString();
                if (retR.IndexOf("A") >= 0 || retR.IndexOf("B") >= 0)
                {
                    if (tmpstr.IndexOf("C") >= 0 || retR.IndexOf("D") >= 0)
                    {
                        retL = LgDis0(range, ref myarr, myarr[myarr.Count - 1].ToString());
                        if (retL.IndexOf("-") < 0) { retL = ""; }
                    }
                }

                if (myarr.Count > 0)
                {
                    if (retR.IndexOf("C") >= 0 || retR.IndexOf("D") >= 0)
                    {
                        if (tmpstr.IndexOf("A") >= 0 || retR.IndexOf("B") >= 0)
                        {
                            tmp = LgDis0(range, ref myarr, myarr[myarr.Count - 1].ToString());
                            if (tmp.IndexOf("-") < 0) { tmp = ""; }
                        }
                    }
                }

            }
            // Second-pass spans have their pieces stripped from retR and are appended with commas.
            // Example: A3,C5 has no runs, every LgDis0 call returns the whole range without a
            // dash, and the result is A3,C5.
            if (retL != "" || tmp != "")
            {
                foreach (string aa in FunctionHelp.splitA(retL))
                {
                    retR = retR.Replace("," + aa, "").Replace(aa + ",", "").Replace(aa, "");
                }
                foreach (string aa in FunctionHelp.splitA(tmp))
                {
                    retR = retR.Replace("," + aa, "").Replace(aa + ",", "").Replace(aa, "");
                }
                return retR + (retL == "" ? "" : "," + retL) + (tmp == "" ? "" : "," + tmp);
            }
            else
            {
                return retR;
            }
        }
        /// <summary>
        /// Closes any open ImagePrevPg through FunctionHelp.CloseOpen, then shows a new ImagePrev
        /// built from the parameter's text inside myPage; a null Parameter throws at ToString.
        /// </summary>
        private void OnImg(object cmdParams)
        {
            ExCommandParameter myCommand = (ExCommandParameter)cmdParams;

            FunctionHelp.CloseOpen("ImagePrevPg");

            FunctionHelp.showInfo2(new ImagePrev(myCommand.Parameter.ToString()), myPage);

        }
        /// <summary>
        /// Adds or removes a tooth position in the rows of group jtValue ("1" selects Jt1Mate,
        /// anything else Jt0Mate) and writes the array back. add picks the action: 3 appends a new
        /// row, 1 adds pos only when no row contains it yet, 2 adds it regardless, 0 removes it
        /// from every row. Adding merges into a row with the same goods name, platform and model,
        /// otherwise appends a row.
        /// </summary>
        public void CollectMate(int add, string jtValue, string id, string pos, string goodsName, string jtPlat, string jtModel)
        {
            if (RecoverFlag != 0) { return; }
            Models.Material[] Jt_Mate = null;
            if (jtValue == "1")
            {
                Jt_Mate = this.Jt1Mate;
            }
            else
            {
                Jt_Mate = this.Jt0Mate;
            }
            // A brand-new row gets its count from FunctionHelp.ComputeNum with no exclusions;
            // merged rows recompute with their own exclude value.
            int goodsNum = FunctionHelp.ComputeNum(pos, "");
            // Containment is by substring, so pos A1 also matches a row whose Pos is A1-B2.
            Models.Material myM = Jt_Mate.FindFirst((item) => item.Pos.IndexOf(pos) >= 0);
            if (add == 3)
            {
                Jt_Mate = Jt_Mate.Append(new Material()
                {
                    id = id,
                    Pos = pos,
                    GoodsName = goodsName,
                    GoodsNum = goodsNum,
                    JtPlat = jtPlat,
                    JtModel = jtModel,
                    chi_type = (pos.IndexOf("-") > 0) ? "2" : "1",
                    exclude = "",
                    is_compensate = "0"
                });
            }
            if (add == 1 && myM == null)
            {
                myM = Jt_Mate.FindFirst((item) => item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel);
                if (myM != null)
                {
                    myM.Pos += "," + pos;
                    myM.GoodsNum = FunctionHelp.ComputeNum(myM.Pos, myM.exclude);
                }
                else
                {
                    Jt_Mate = Jt_Mate.Append(new Material()
                    {
                        id = id,
                        Pos = pos,
                        GoodsName = goodsName,
                        GoodsNum = goodsNum,
                        JtPlat = jtPlat,
                        JtModel = jtModel,
                        chi_type = (pos.IndexOf("-") > 0) ? "2" : "1",
                        exclude = "",
                        is_compensate = "0"
                    });
                }
            }

            // Each matching row is taken out; if its Pos was exactly pos it stays out, otherwise
            // pos is stripped and the row goes back at the end. Example: a row A1,A2 with pos A2
            // becomes A1 with a recomputed count, and the next search finds nothing.
            if (add == 0)
            {
                while (myM != null)
                {
                    Jt_Mate = Jt_Mate.Remove(myM);
                    if (myM.Pos != pos)
                    {
                        myM.Pos = myM.Pos.Replace("," + pos, "").Replace(pos + ",", "").Replace(pos, "");
                        myM.GoodsNum = FunctionHelp.ComputeNum(myM.Pos, myM.exclude);
                        Jt_Mate = Jt_Mate.Append(myM);
                    }
                    myM = Jt_Mate.FindFirst((item) => item.Pos.IndexOf(pos) >= 0);
                }
            }

            if (add == 2)
            {
                myM = Jt_Mate.FindFirst((item) => item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel);
                if (myM != null)
                {
                    myM.Pos += "," + pos;
                    myM.GoodsNum = FunctionHelp.ComputeNum(myM.Pos, myM.exclude);
                }
                else
                {
                    Jt_Mate = Jt_Mate.Append(new Material()
                    {
                        id = id,
                        Pos = pos,
                        GoodsName = goodsName,
                        GoodsNum = goodsNum,
                        JtPlat = jtPlat,
                        JtModel = jtModel,
                        chi_type = (pos.IndexOf("-") > 0) ? "2" : "1",
                        exclude = "",
                        is_compensate = "0"
                    });
                }
            }

            // Append and Remove hand back arrays that were stored in Jt_Mate, so the final array
            // is written back; merges into existing rows changed those shared row objects in
            // place.
            if (jtValue == "1")
            {
                this.Jt1Mate = Jt_Mate;
            }
            else
            {
                this.Jt0Mate = Jt_Mate;
            }

        }
        
        /// <summary>
        /// 对牙的位置进行排序，跳排放在最后面
        /// </summary>
        /// <param name="pos">颚+牙位  Ax,Cx-y</param>
        /// <returns></returns>
        private string SortPos(string pos)
        {
            // Sorts tokens by their first two characters. When either kqFlagHt flag is "1", tokens
            // containing 1 in a flagged group are paired: the first is held, the second joins it,
            // each cut to a two-character end (a span's second end when its first is tooth 1, else
            // its first end). Example: A1,B1 with AB flagged becomes A1-B1.
            if (string.IsNullOrEmpty(pos)) return pos;
            var spoid = pos.Split(',');
            // Every token needs at least two characters or Substring throws.
            spoid = spoid.OrderBy(i => i.Substring(0, 2)).ToArray();
            // OrderSave's flags, when OrderSave exists, take precedence over OrderSaveTmp's.
            Hashtable kqFlagHt = FunctionHelp.JsonToModel<Hashtable>(this.OrderSaveTmp.kqFlagHt);
            if (this.OrderSave != null) kqFlagHt = FunctionHelp.JsonToModel<Hashtable>(this.OrderSave.kqFlagHt);
            if (kqFlagHt["AB"].ToString() == "1" || kqFlagHt["CD"].ToString() == "1")
            {
                string myK = "AB"; string first = null;
                System.Collections.Hashtable myPStr = new System.Collections.Hashtable();
                string[] addT = new string[2];
                // The loop enumerates the array captured when it began, so reassigning spoid with
                // Remove does not change which tokens are visited. After the first C or D token
                // the group switches to CD for the rest of the loop and the held-token table is
                // reset.
                foreach (string aa in spoid)
                {
                    if (aa.IndexOf("1") >= 0)
                    {
                        first = aa.ToString().Substring(0, 1);
                        if (myK == "AB")
                        {
                            if (first == "C" || first == "D") { myK = "CD"; myPStr = new Hashtable(); }
                        }
                        if (kqFlagHt[myK].ToString() == "1")
                        {
                            if (!myPStr.Contains(myK))
                            {
                                myPStr.Add(myK, aa);
                                spoid = spoid.Remove(aa);
                            }
                            else
                            {
                                string vv = myPStr[myK].ToString();
                                if (vv.IndexOf("-") > 0) { vv = vv.Substring(1, 1) == "1" ? vv.Substring(3, 2) : vv.Substring(0, 2); }
                                myPStr[myK] = vv;
                                vv = aa.ToString();
                                if (vv.IndexOf("-") > 0) { vv = vv.Substring(1, 1) == "1" ? vv.Substring(3, 2) : vv.Substring(0, 2); }
                                myPStr[myK] += "-" + vv;
                                spoid = spoid.Remove(aa);
                                // Slot 0 holds the AB span and slot 1 the CD span; empty slots are
                                // skipped below and the result is sorted again.
                                if (myK == "CD") { addT[1] = myPStr[myK].ToString(); } else { addT[0] = myPStr[myK].ToString(); }
                            }
                        }
                    }
                }
                foreach (string aa in addT)
                {
                    if (!string.IsNullOrWhiteSpace(aa))
                    {
                        spoid = spoid.Append(aa);
                    }
                }
                spoid = spoid.OrderBy(i => i.Substring(0, 2)).ToArray();
            }

            pos = string.Join(",", spoid);
            return pos;
        }
        /// <summary>
        /// Assigns a product to the row containing pos in group jtValue ("0" selects Jt0Mate,
        /// anything else Jt1Mate); only the first such row is handled. A row with no goods name, or
        /// whose Pos is exactly pos, is overwritten; a row already holding that product is left
        /// alone; otherwise pos is cut out of the row and CollectMate with add 2 places it in a
        /// matching or new row.
        /// </summary>
        public void SetMat(string pos, string jtValue, string id, string goodsName, string jtPlat, string jtModel)
        {
            if (RecoverFlag == 1)
            {
                return;
            }
            Models.Material[] Jt_Mate;
            if (jtValue == "0")
            {
                Jt_Mate = this.Jt0Mate;
            }
            else
            {
                Jt_Mate = this.Jt1Mate;
            }

            foreach (var mmp in Jt_Mate)
            {
                string findIndex = "-1";
                // For a span, the index is the number of commas before it when Pos holds it as an
                // exact token, e.g. Pos A1,A3-A5,B2 and pos A3-A5 give "1"; for a single tooth
                // FunctionHelp.checkIns supplies the index, with "-1" meaning not found.
                if (pos.IndexOf("-") > 0)
                {
                    string yy = mmp.Pos.Split(pos)[0];
                    findIndex = mmp.Pos.Split(',').Contains(pos) ? ((yy.Length - yy.Replace(",", "").Length)).ToString() : "-1";
                }
                else
                {
                    findIndex = FunctionHelp.checkIns(pos.Substring(0, 1), mmp.Pos, int.Parse(pos.Substring(1, 1)), int.Parse(pos.Substring(1, 1)));
                }

                if ("-1" != findIndex)
                {
                    if (mmp.GoodsName == "" || mmp.Pos == pos)
                    {
                        mmp.id = id;
                        mmp.GoodsName = goodsName;
                        mmp.JtPlat = jtPlat;
                        mmp.JtModel = jtModel;
                        mmp.GoodsNum = FunctionHelp.ComputeNum(mmp.Pos, mmp.exclude);
                        return;
                    }
                    if (mmp.GoodsName == goodsName && mmp.JtPlat == jtPlat && mmp.JtModel == jtModel)
                    {
                        return;
                    }
                    // Removes the token at findIndex and recomputes the count before the position
                    // is re-added elsewhere; the cast needs every token to be a string.
                    ArrayList xx = FunctionHelp.f_split(mmp.Pos, ",");
                    xx.RemoveAt(int.Parse(findIndex));
                    mmp.Pos = string.Join(",", (string[])xx.ToArray(typeof(string)));
                    mmp.GoodsNum = FunctionHelp.ComputeNum(mmp.Pos, mmp.exclude);

                    CollectMate(2, jtValue, id, pos, goodsName, jtPlat, jtModel);
                    return;
                }
            }

            return;
        }
        /// <summary>
        /// Stores the same serialized flag table on OrderSaveTmp and, when it exists, OrderSave,
        /// whose copy SortPos reads first.
        /// </summary>
        public void SetkqFlag(Hashtable kqFlag, string jtValue)
        {
            OrderSaveTmp.kqFlagHt = FunctionHelp.SerializeObject(kqFlag);
            if (this.OrderSave != null)
            {
                this.OrderSave.kqFlagHt = FunctionHelp.SerializeObject(kqFlag);
            }
        }
        /// <summary>
        /// Runs a synchronous user search with keywords, asking for page 1 with 10 rows and
        /// key_type "2", and stores the rows as Clinics. The response data is a page object whose
        /// data member holds the rows, converted by two JSON round-trips. It ends by setting
        /// OrderSave to OrderSaveTmp if OrderSave is still null.
        /// </summary>
        public void GetClinic(string keywords)
        {
            this.ErrMsg = "";
            HttpValid.Init();
            string way = "/pc/user/getUserList";
            int overtime = 30;
            string[] parameters = { "type", "user_type", "is_reset", "page", "size", "keywords", "clinic_id", "key_type" };
            string[] bodys = { "0", "0", "0", "1", "10", keywords, "0", "2" };
            string postbody = FunctionHelp.f_get_postbody(parameters, bodys);
            Result ret = null;
            try
            {
                ret = HttpValid.HttpPost(way, LoginInfo.CurrentUser.post_token, postbody, overtime);
                if (ret != null)
                {
                    if (FunctionHelp.CheckOnLine(ret.code))
                    {
                        string leistr = JsonConvert.SerializeObject(ret.data);
                        PageList myp = JsonConvert.DeserializeObject<PageList>(leistr);
                        leistr = JsonConvert.SerializeObject(myp.data);
                        this.Clinics = JsonConvert.DeserializeObject<AuditInfo[]>(leistr);
                    }
                }
            }
            catch (Exception exp)
            {
                ret = Result.Error("获取诊所失败！" + exp.Message);
            }

            // Same pattern as GetDetail: a final code of 0 puts its message into ErrMsg.
            if (ret.code == 0)
            {
                this.ErrMsg = ret.msg;
            }

            if (this.OrderSave == null)
            {
                this.OrderSave = OrderSaveTmp;
            }
        }

        /// <summary>
        /// Looks up the sender's Name property through reflection, then forwards sender and
        /// parameter to OnDown; a sender without that property leaves cmdName empty, and a null
        /// Name throws at ToString.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter myCommand = (ExCommandParameter)cmdParams;
            string cmdName = string.Empty;
            foreach (var aa in myCommand.Sender.GetType().GetProperties())
            {
                if (aa.Name == "Name")
                {
                    cmdName = aa.GetValue(myCommand.Sender).ToString();
                    break;
                }
            }
            OnDown(myCommand.Sender, myCommand.Parameter);

        }
        /// <summary>
        /// A parameter whose text lacks ExInvokeCommandAction is cast to File directly, otherwise
        /// the file comes from the sender's DataContext, so the sender must then be a Button. The
        /// name from FunctionHelp.DownGet gets .7z when it has no dot: scan becomes scan.7z, while
        /// an empty name becomes .7z and nothing is downloaded.
        /// </summary>
        private void OnDown(DependencyObject sender, object myParams)
        {
            if (myParams == null) { return; }
            Models.File file = null;
            if (myParams.ToString().IndexOf("ExInvokeCommandAction") < 0)
            {
                file = (Models.File)myParams;
            }
            if (file == null) { file = (Models.File)((Button)sender).DataContext; }
            if (file != null)
            {
                string filename = FunctionHelp.DownGet(file.name);
                filename += (filename.IndexOf(".") < 0) ? ".7z" : "";
                if (filename != "" && filename != ".7z")
                {
                    FunctionHelp.DownFile(file.filepath, filename, sender, FunctionHelp.GetWindow((DependencyObject)myPageW));
                }
            }
        }
        //取工单记录
        private async Task<string> GetLogs()
        {
            this.ErrMsg = "";
            HttpValid.Init();
            string way = "/api/order/getLog";
            int overtime = 30;
            string[] parameters = { "id" };
            string[] bodys = { this.OId };
            string postbody = FunctionHelp.f_get_postbody(parameters, bodys);
            Result ret = null;
            try
            {
                ret = HttpValid.HttpPost(way, LoginInfo.CurrentUser.post_token, postbody, overtime);
                if (ret != null)
                {
                    if (FunctionHelp.CheckOnLine(ret.code))
                    {
                        string leistr = JsonConvert.SerializeObject(ret.data);
                        this.Logs = JsonConvert.DeserializeObject<Log[]>(leistr);
                    }
                }
            }
            catch (Exception exp)
            {
                ret = Result.Error("取日志详情失败！" + exp.Message);
            }

            if (ret.code == 0)
            {
                this.ErrMsg = ret.msg;
                return "";
            }


            return "";
        }
        public class MyContent
        {
            public object content { get; set; }
        }
    }
}
