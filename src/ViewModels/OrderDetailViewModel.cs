/*
 * Drives an order detail screen: it loads one order from the server, turns the response into
 * bindable state, and sends each user action back as an HTTP post. Loading runs RefVM, which
 * awaits GetDetail. GetDetail fills OrderUpdate, the file lists, the history list, the tooth
 * dictionaries jtB0/jtB1 and the material arrays Jt0Mate/Jt1Mate, then calls checkByStatus and
 * GetClinic; RefVM then derives the remaining flags from UserType and status. RecoverFlag starts
 * at 1 and drops to 0 only after a successful load, so CollectMate and SetMat do nothing before
 * then. Edits go through EditSingle or editOrderPlate; for user type 9, CheckFlict first compares
 * EditTime with the server's current value. The view sets myPage and myPageM from outside, and
 * they anchor dialogs, close the page and refresh the opener.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using ImTools;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using OrderReturn = PelroLor.Models.OrderReturn;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// Most flags are strings such as "0" and "1" compared as text. The bound properties below
    /// mostly go through SetProperty, so the view is notified only when a value actually changes.
    /// </summary>
    class OrderDetailViewModel : BindableBase
    {

        /// <summary>
        /// Height used by the view: 350 from the constructor, set to 290 in GetDetail when a
        /// project of type "2" is found. GetDetail then reads 290 as the sign that such a project
        /// exists and clears SystemXh.
        /// </summary>
        private int _myHeight;
        public int MyHeight
        {
            get { return _myHeight; }
            set { SetProperty(ref _myHeight, value); }
        }
        private int _ship;
        /// <summary>
        /// ShowImport and ShowCompany are both set in RefVM. Both become 1 for user type 9, or when
        /// the order's fid is "12" and the user type isn't "1". Otherwise ShowImport is 0, and
        /// ShowCompany is 1 only when is_delegated is "1".
        /// </summary>
        public int ShowImport
        {
            get
            {
                return _ship;
            }
            set
            {
                SetProperty(ref _ship, value);
            }
        }
        private int _ShowCompany;
        public int ShowCompany
        {
            get
            {
                return _ShowCompany;
            }
            set
            {
                SetProperty(ref _ShowCompany, value);
            }
        }
        private int _IsCover;
        /// <summary>
        /// Sent as the is_cover value, as decimal text, by CvtToRet.
        /// </summary>
        public int IsCover
        {
            get
            {
                return _IsCover;
            }
            set
            {
                SetProperty(ref _IsCover, value);
            }
        }
        private int _EditTime;
        /// <summary>
        /// Server edit stamp taken at construction and after each EditSingle. CheckFlict compares
        /// it with a fresh GetEditTime result to detect changes made elsewhere while the page was
        /// open.
        /// </summary>
        public int EditTime
        {
            get
            {
                return _EditTime;
            }
            set
            {
                SetProperty(ref _EditTime, value);
            }
        }
        private int needUp;
        /// <summary>
        /// PassAudit writes the backing field needUp directly, so that change raises no
        /// notification for NeedUp.
        /// </summary>
        public int NeedUp { get { return needUp; } set { SetProperty(ref needUp, value); } }
        private string _SystemXh;
        /// <summary>
        /// Holds the first non-empty system_zz from a project that isn't type "2", filled in
        /// GetDetail. It is cleared again when MyHeight ends at 290.
        /// </summary>
        public string SystemXh
        {
            get
            {
                return _SystemXh;
            }
            set
            {
                SetProperty(ref _SystemXh, value);
            }
        }
        private string _RetType;
        /// <summary>
        /// Text label built in RefVM from the order type and FunctionHelp.GetTestName.
        /// </summary>
        public string RetType
        {
            get
            {
                return _RetType;
            }
            set
            {
                SetProperty(ref _RetType, value);
            }
        }
        private string _AddrDh;
        public string AddrDh
        {
            get
            {
                return _AddrDh;
            }
            set
            {
                SetProperty(ref _AddrDh, value);
            }
        }
        private string _AddrLx;
        public string AddrLx
        {
            get
            {
                return _AddrLx;
            }
            set
            {
                SetProperty(ref _AddrLx, value);
            }
        }
        private string _PlatType;
        /// <summary>
        /// Set to "0" in the constructor; when it holds anything else, EditSingle adds a plat_type
        /// pair to its request body.
        /// </summary>
        public string PlatType
        {
            get
            {
                return _PlatType;
            }
            set
            {
                SetProperty(ref _PlatType, value);
            }
        }
        private CommonMsg[] _ComMsg;
        /// <summary>
        /// Common messages loaded by GetcommonMsg; reset to null before the request and left null
        /// when it fails.
        /// </summary>
        public CommonMsg[] ComMsg
        {
            get
            {
                return _ComMsg;
            }
            set
            {
                SetProperty(ref _ComMsg, value);
            }
        }

        private string _returnInfor;

        /// <summary>
        /// Filled in RefVM only for status "10" (from return_design) or "11" (from return_factory);
        /// other statuses leave the previous text in place.
        /// </summary>
        public string ReturnInfor
        {
            get
            {
                return _returnInfor;
            }
            set
            {
                SetProperty(ref _returnInfor, value);
            }
        }

        private string _showUrgent;

        /// <summary>
        /// Mirrors OrderUpdate.is_urgent after load; the btnUrgent case of OnCmd flips it together
        /// with the order field.
        /// </summary>
        public string ShowUrgent
        {
            get
            {
                return _showUrgent;
            }
            set
            {
                SetProperty(ref _showUrgent, value);
            }
        }
        private string _printFlag;
        public string PrintFlag
        {
            get
            {
                return _printFlag;
            }
            set
            {
                SetProperty(ref _printFlag, value);
            }
        }
        private string _retCan;
        /// <summary>
        /// Computed in checkByStatus: "1" only for type "1" orders viewed by user type 0, 3 or 9
        /// while the status is "6" or "9".
        /// </summary>
        public string RetCan
        {
            get
            {
                return _retCan;
            }
            set
            {
                SetProperty(ref _retCan, value);
            }
        }
        private string _RevokeCan;
        /// <summary>
        /// Computed in checkByStatus from the hosting page type, the user type and the order
        /// status; "1" enables recall through Revoke.
        /// </summary>
        public string RevokeCan
        {
            get
            {
                return _RevokeCan;
            }
            set
            {
                SetProperty(ref _RevokeCan, value);
            }
        }
        private string _testCan;
        /// <summary>
        /// Computed in checkByStatus: "1" only when is_test isn't "0", the status is 9, 6 or 7, and
        /// the page/user pairing allows it.
        /// </summary>
        public string TestCan
        {
            get
            {
                return _testCan;
            }
            set
            {
                SetProperty(ref _testCan, value);
            }
        }
        private string _retTo;
        /// <summary>
        /// Target order id, sent as oid by CvtToRet.
        /// </summary>
        public string RetTo
        {
            get
            {
                return _retTo;
            }
            set
            {
                SetProperty(ref _retTo, value);
            }
        }

        private string _ask_btn;

        /// <summary>
        /// Button label; RefVM switches it to the cancel text when is_ask is "1". OnCmd reads the
        /// clicked button's Content and sends cancelask only when it equals that cancel text, so
        /// the text shown on the button decides which request is sent.
        /// </summary>
        public string Askbtn
        {
            get
            {
                return _ask_btn;
            }
            set
            {
                SetProperty(ref _ask_btn, value);
            }
        }

        private string _addProject;

        /// <summary>
        /// Set in RefVM: "1" for user type 9, or for user type 0 or 3 when the working order's
        /// status is "2". canShowDel reads it.
        /// </summary>
        public string AddProject
        {
            get
            {
                return _addProject;
            }
            set
            {
                SetProperty(ref _addProject, value);
            }
        }
        private string _versFlag;

        public string VersFlag
        {
            get
            {
                return _versFlag;
            }
            set
            {
                SetProperty(ref _versFlag, value);
            }
        }
        private string _edit0;

        public string Edit0
        {
            get
            {
                return _edit0;
            }
            set
            {
                SetProperty(ref _edit0, value);
            }
        }
        private string _edit1;

        public string Edit1
        {
            get
            {
                return _edit1;
            }
            set
            {
                SetProperty(ref _edit1, value);
            }
        }

        private string _detailType;

        /// <summary>
        /// Passed as type to getDetail. GetDetail may retry with "3" and "2" without changing this
        /// value.
        /// </summary>
        public string DetailType
        {
            get
            {
                return _detailType;
            }
            set
            {
                SetProperty(ref _detailType, value);
            }
        }
        private string _editMsg;

        /// <summary>
        /// Set to "1" by the constructor for user type 9, otherwise left at "0".
        /// </summary>
        public string EditMsg
        {
            get
            {
                return _editMsg;
            }
            set
            {
                SetProperty(ref _editMsg, value);
            }
        }
        private int _switched;
        public int Switched
        {
            get
            {
                return _switched;
            }
            set
            {
                SetProperty(ref _switched, value);
            }
        }
        private string _userType;

        /// <summary>
        /// Copied once from LoginInfo.CurrentUser at construction and compared as a string code
        /// throughout, so a later change of the current user isn't seen here.
        /// </summary>
        public string UserType
        {
            get
            {
                return _userType;
            }
            set
            {
                SetProperty(ref _userType, value);
            }
        }

        private int _loading;

        public int Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                SetProperty(ref _loading, value);
            }
        }
        private Factory _myFactory;

        /// <summary>
        /// MyFactory, MyReturn, MyGuan, MyZz, MyOperator, MyUserInfo, MyDesInfo and MyAuditInfo are
        /// taken from OrderUpdate in GetDetail on each successful load.
        /// </summary>
        public Factory MyFactory
        {
            get
            {
                return _myFactory;
            }
            set
            {
                SetProperty(ref _myFactory, value);
            }
        }

        private OrderReturn[] _myReturn;

        /// <summary>
        /// Combined history list built in GetDetail. It holds return, test and split orders sorted
        /// newest first and numbered through cs, plus a closing entry for the current order.
        /// </summary>
        public OrderReturn[] MyReturn
        {
            get
            {
                return _myReturn;
            }
            set
            {
                SetProperty(ref _myReturn, value);
            }
        }

        private OrderReturn[] _mySplit;

        public OrderReturn[] MySplit
        {
            get
            {
                return _mySplit;
            }
            set
            {
                SetProperty(ref _mySplit, value);
            }
        }

        private CommonMsg _MyGuan;

        public CommonMsg MyGuan
        {
            get
            {
                return _MyGuan;
            }
            set
            {
                SetProperty(ref _MyGuan, value);
            }
        }
        private CommonMsg _MyZz;

        public CommonMsg MyZz
        {
            get
            {
                return _MyZz;
            }
            set
            {
                SetProperty(ref _MyZz, value);
            }
        }
        private UserInfo _myOperator;

        public UserInfo MyOperator
        {
            get
            {
                return _myOperator;
            }
            set
            {
                SetProperty(ref _myOperator, value);
            }
        }
        private int _isDesign;

        public int IsDesign
        {
            get
            {
                return _isDesign;
            }
            set
            {
                SetProperty(ref _isDesign, value);
            }
        }

        private string _tabName1;

        public string TabName1
        {
            get
            {
                return _tabName1;
            }
            set
            {
                SetProperty(ref _tabName1, value);
            }
        }

        private string _tabName2;

        public string TabName2
        {
            get
            {
                return _tabName2;
            }
            set
            {
                SetProperty(ref _tabName2, value);
            }
        }
        private string _tabName3;

        public string TabName3
        {
            get
            {
                return _tabName3;
            }
            set
            {
                SetProperty(ref _tabName3, value);
            }
        }
        private string _errMsg;
        public string ErrMsg
        {
            get
            {
                return _errMsg;
            }
            set
            {
                SetProperty(ref _errMsg, value);
            }
        }
        private string _selName;
        public string SelName
        {
            get
            {
                return _selName;
            }
            set
            {
                SetProperty(ref _selName, value);
            }
        }

        public int OpenWin
        {
            get;
            set;
        }


        private UserInfo _myUserInfo;
        public UserInfo MyUserInfo
        {
            get
            {
                return _myUserInfo;
            }
            set
            {
                SetProperty(ref _myUserInfo, value);
            }
        }
        private string _designor;
        public string Designor
        {
            get
            {
                return _designor;
            }
            set
            {
                SetProperty(ref _designor, value);
            }
        }
        private int clinic_idx;
        public int ClinicIdx
        {
            get
            {
                return clinic_idx;
            }
            set
            {
                SetProperty(ref clinic_idx, value);
            }
        }


        private DesInfo _myDesInfo;

        public DesInfo MyDesInfo
        {
            get
            {
                return _myDesInfo;
            }
            set
            {
                SetProperty(ref _myDesInfo, value);
            }
        }
        private AuditInfo _myAuditInfo;
        public AuditInfo MyAuditInfo
        {
            get
            {
                return _myAuditInfo;
            }
            set
            {
                SetProperty(ref _myAuditInfo, value);
            }
        }


        private string _cateName;
        public string CateName
        {
            get
            {
                return _cateName;
            }
            set
            {
                SetProperty(ref _cateName, value);
            }
        }

        private List<string> _jtB0Dis;
        private List<string> _jtB1Dis;
        /// <summary>
        /// Display strings for the two tooth groups: index 0 joins the "AB" list and index 1 the
        /// "CD" list. Both are rebuilt at the end of GetDetail from jtB0 and jtB1.
        /// </summary>
        public List<string> JtB0Dis
        {
            get
            {
                return _jtB0Dis;
            }
            set
            {
                SetProperty(ref _jtB0Dis, value);
            }
        }
        public List<string> JtB1Dis
        {
            get
            {
                return _jtB1Dis;
            }
            set
            {
                SetProperty(ref _jtB1Dis, value);
            }
        }

        /// <summary>
        /// Order id placed in nearly all request bodies; OrderId is only stored.
        /// </summary>
        public string OId { get; set; }
        public string OrderId { get; set; }


        private int RetIndex;
        /// <summary>
        /// Tooth codes by group: jtB1 for type "2" projects and jtB0 for the rest. A code goes
        /// under "AB" when its first character is A or B, and under "CD" otherwise. GetDetail only
        /// adds to these lists and skips codes already present; SetJtB replaces them.
        /// </summary>
        public Dictionary<string, ArrayList> jtB1 = new Dictionary<string, ArrayList>() { { "AB", new System.Collections.ArrayList() }, { "CD", new System.Collections.ArrayList() } };
        public Dictionary<string, ArrayList> jtB0 = new Dictionary<string, ArrayList>() { { "AB", new System.Collections.ArrayList() }, { "CD", new System.Collections.ArrayList() } };
        public TextBlock lastT;

        /// <summary>
        /// Set from outside. myPage is the detail view (OrderDetail or OrderDetailC) used for
        /// dialogs and closing; myPageM is the opener refreshed by RefOpener and used to find the
        /// download window. checkByStatus treats a null myPage as allowing recall and test actions.
        /// </summary>
        public object myPageM;
        public object myPage;

        private int _projectFlag;
        public int ProjectFlag
        {
            get
            {
                return _projectFlag;
            }
            set
            {
                SetProperty(ref _projectFlag, value);
            }
        }

        /// <summary>
        /// The five file lists map to editOrderPlate fields through SaveFile: cbct to index 10, des
        /// to 13, ks to 11, bs to 12 and qt to 16.
        /// </summary>
        private File[] _fileCbct;
        private File[] _fileKs;
        private File[] _fileBs;
        private File[] _fileQt;
        private File[] _fileDs;
        public File[] FileCbct
        {
            get
            {
                return _fileCbct;
            }
            set
            {
                SetProperty(ref _fileCbct, value);
            }
        }
        public File[] FileKs
        {
            get
            {
                return _fileKs;
            }
            set
            {
                SetProperty(ref _fileKs, value);
            }
        }
        public File[] FileBs
        {
            get
            {
                return _fileBs;
            }
            set
            {
                SetProperty(ref _fileBs, value);
            }
        }
        public File[] FileQt
        {
            get
            {
                return _fileQt;
            }
            set
            {
                SetProperty(ref _fileQt, value);
            }
        }
        public File[] FileDs
        {
            get
            {
                return _fileDs;
            }
            set
            {
                SetProperty(ref _fileDs, value);
            }
        }
        private OrderSubmit _orderSaveTmp;
        /// <summary>
        /// Working copy rebuilt by RefVM on every load and filled by GetDetail. OrderSave takes
        /// this object only while OrderSave is null (in RefVM or GetClinic), so after the first
        /// load OrderSave keeps that first copy unless it is set elsewhere.
        /// </summary>
        public OrderSubmit OrderSaveTmp
        {
            get
            {
                return _orderSaveTmp;
            }
            set
            {
                SetProperty(ref _orderSaveTmp, value);
            }
        }

        private OrderSubmit _orderSave;
        public OrderSubmit OrderSave
        {
            get
            {
                return _orderSave;
            }
            set
            {
                SetProperty(ref _orderSave, value);
            }
        }
        private OrderDet orderUpdate;
        /// <summary>
        /// Order as deserialized from getDetail; status checks, audits and edits read its fields.
        /// </summary>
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
        private AuditInfo[] _clinics;
        /// <summary>
        /// Up to 10 clinics matching the keyword passed to GetClinic.
        /// </summary>
        public AuditInfo[] Clinics
        {
            get
            {
                return _clinics;
            }
            set
            {
                SetProperty(ref _clinics, value);
            }
        }
        private UserInfo[] _auditors;
        /// <summary>
        /// Auditor list (page size 1000) loaded by GetUserList for user type 9.
        /// </summary>
        public UserInfo[] Auditors
        {
            get
            {
                return _auditors;
            }
            set
            {
                SetProperty(ref _auditors, value);
            }
        }
        public CateGory[] MyCat { get; set; }

        private Material[] _jt0Mate;
        /// <summary>
        /// Material rows for projects not of type "2"; Jt1Mate holds those of type "2". CollectMate
        /// and SetMat replace these arrays, and FormProjects turns them back into projects.
        /// </summary>
        public Material[] Jt0Mate
        {
            get
            {
                return _jt0Mate;
            }
            set
            {
                SetProperty(ref _jt0Mate, value);
            }
        }

        private Material[] _jt1Mate;
        public Material[] Jt1Mate
        {
            get { return _jt1Mate; }
            set { SetProperty(ref _jt1Mate, value); }
        }

        private Material[] _jt9Mate;
        public Material[] Jt9Mate
        {
            get { return _jt9Mate; }
            set { SetProperty(ref _jt9Mate, value); }
        }



        public ICommand MyChange { get; set; }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }
        public DelegateCommand<object> MyImg { get; set; }


        public delegate void JtSetDelegate(string jtValue);

        public event JtSetDelegate JtSet;

        public DelegateCommand<object> SendFile { get; set; }

        /// <summary>
        /// Computed on each read and has no change notification of its own. True when AddProject is
        /// "1", or for user type 1 when the order status is "2".
        /// </summary>
        public bool canShowDel
        {
            get
            {
                return AddProject == "1" || (UserType == "1" && OrderUpdate != null && OrderUpdate.status == "2");
            }
        }

        /// <summary>
        /// Load guard: 1 until RefVM finishes a successful load and sets it to 0. CollectMate runs
        /// only when it is 0 and SetMat returns when it is 1, so tooth edits raised by the view
        /// while data loads are ignored.
        /// </summary>
        public int RecoverFlag = 1;

        public OrderDetailViewModel(string _OId, string _DetailType, string _OrderId)
        {
            // Defaults are set first, so bindings have values before any request runs.
            Loading = 1;
            Askbtn = "设为待问";
            UserType = LoginInfo.CurrentUser.UserType;
            OId = _OId;
            OrderId = _OrderId;
            DetailType = _DetailType;
            NeedUp = 0;

            OpenWin = 0;
            RetIndex = 1;
            IsDesign = 0;  //为1时禁止接单
            EditMsg = "0";
            Switched = 0;  //编辑状态
            Edit0 = "0";
            Edit1 = "0";
            RetCan = "0";  //是否可退单
            RevokeCan = "0";
            TestCan = "0";
            PrintFlag = "0";
            PlatType = "0";
            IsCover = 0;
            MyHeight = 350;
            SystemXh = "";
            jtB1 = new Dictionary<string, ArrayList>() { { "AB", new System.Collections.ArrayList() }, { "CD", new System.Collections.ArrayList() } };
            jtB0 = new Dictionary<string, ArrayList>() { { "AB", new System.Collections.ArrayList() }, { "CD", new System.Collections.ArrayList() } };
            JtB0Dis = new List<string>() { "", "" };
            JtB1Dis = new List<string>() { "", "" };


            // RefVM is started through FunctionHelp.InvokeAsyncMethod and not awaited here; the
            // commands below are assigned whether or not loading has finished.
            FunctionHelp.InvokeAsyncMethod(RefVM);
            if (UserType == "9")
            {
                // Only user type 9 loads the auditor list and turns on the edit-message flag.
                FunctionHelp.InvokeAsyncMethod(GetUserList);
                EditMsg = "1";
            }
            MyImg = new DelegateCommand<object>(OnImg);
            MyCmd = new DelegateCommand<object>(OnCmd);
            SendFile = new DelegateCommand<object>(UpFile);
            MyEscape = new DelegateCommand<object>(OnEscape);
            FunctionHelp.InvokeAsyncMethod(GetcommonMsg);
            // GetEditTime posts synchronously and gives CheckFlict its first baseline.
            EditTime = GetEditTime();
        }
        public async Task<string> RefVMAsync()
        {
            // Starts a reload without awaiting it and returns an empty string at once.
            FunctionHelp.InvokeAsyncMethod(RefVM);

            return "";
        }
        public bool Revoke()
        {
            // Recalls the order by OId. The message box shows the success text when CheckOnLine
            // accepts the code, the server text otherwise, or the failure text with the exception.
            // The method returns true only for code 1.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/recall/recallOrder";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[1] { "id" }, new string[1] { this.OId });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "召回成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("召回失败！" + ex.Message);
            }
            FunctionHelp.ShowMsgBox(myRes.msg, 2);
            return myRes.code == 1;
        }
        public void SplitOrder(string pid)
        {
            // Same request pattern as Revoke, but the posted id is pid rather than OId, and
            // nothing is returned.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/audit/splitorder";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[1] { "id" }, new string[1] { pid });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "分离成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("分离失败！" + ex.Message);
            }
            FunctionHelp.ShowMsgBox(myRes.msg, 2);
        }

        public async Task<string> RefVM()
        {
            // Resets the working state before loading: a fresh OrderSaveTmp, empty material arrays
            // and default labels, so GetDetail rebuilds them.
            ProjectFlag = 1;
            ClinicIdx = 0;
            OrderSaveTmp = new OrderSubmit();
            OrderSaveTmp.clinic_id = "0";
            Jt0Mate = new Material[] { };
            Jt1Mate = new Material[] { };
            SelName = "清 空";
            CateName = "固定修复";
            Designor = "待指定";
            //加载
            string ret = await GetDetail();
            // A non-empty ret is the server message from a code-0 response. On that, or on a null
            // order, the method stops here and RecoverFlag keeps its value.
            if (ret != "" || OrderUpdate == null)
            {
                return ret;
            }


            ShowCompany = 0;
            if ((OrderUpdate.fid == "12" && UserType != "1") || UserType == "9")
            {
                ShowImport = 1;
                ShowCompany = 1;
            }
            else
            {
                ShowImport = 0;
                if (OrderUpdate.is_delegated == "1")
                {
                    ShowCompany = 1;
                }
            }
            if (OrderUpdate.status == "10")
            {
                this.ReturnInfor = "退单原因：" + OrderUpdate.return_design;
            }
            if (OrderUpdate.status == "11")
            {
                this.ReturnInfor = "退单原因：" + OrderUpdate.return_factory;
            }
            if (OrderUpdate.is_ask == "1")
            {
                Askbtn = "取消待问";
            }

            ShowUrgent = OrderUpdate.is_urgent;

            // An empty color gets a default text.
            if (String.IsNullOrEmpty(OrderSaveTmp.color))
            {
                OrderSaveTmp.color = "无";
            }
            // Only assigns when OrderSave is still null; GetClinic, called at the end of
            // GetDetail, normally does this first on a successful load.
            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;
            }
            // Type "1" puts the full-process label inside the parentheses, any other type the
            // design-only label; GetTestName then adds the test name joined with a dash.
            RetType = "(正做件—" + (OrderUpdate.type == "1" ? "全流程" : "仅设计") + FunctionHelp.GetTestName(OrderUpdate.is_test, OrderUpdate.is_testr, "—") + ")";


            // Load finished: from here CollectMate and SetMat accept changes.
            RecoverFlag = 0;

            // AddProject and VersFlag read OrderSave.status, which holds the status copied in
            // GetDetail when OrderSave is the same object as OrderSaveTmp.
            if (this.UserType == "9" || ((this.UserType == "0" || this.UserType == "3") && this.OrderSave.status == "2"))
            {
                this.AddProject = "1";
            }
            else
            {
                this.AddProject = "0";
            }

            this.VersFlag = "0";
            if (this.UserType == "0" || this.UserType == "3")
            {
                if (this.OrderSave.status == "2")
                {
                    this.VersFlag = "2";
                }
            }
            if (this.UserType == "1")
            {
                if (this.OrderSave.status == "3" || this.OrderSave.status == "4")
                {
                    this.VersFlag = this.OrderSave.status;
                }
            }
            if (this.UserType == "2")
            {
                if (this.OrderSave.status == "7")
                {
                    this.VersFlag = this.OrderSave.status;
                }

                if (this.OrderSave.status == "6")
                {
                    this.VersFlag = this.OrderSave.status;
                }
            }

            return "";
        }
        public void MovePic(string fileType, string fileurl)
        {
            // Moves the file whose filepath matches fileurl between the two lists: "bs" moves it
            // into FileBs, "qt" back into FileQt. Both lists are then saved through SaveFile as
            // two editOrderPlate requests (indices 12 and 16), even when no file matched.
            if (fileurl == null || fileurl == "")
            {
                return;
            }
            File file = null;
            switch (fileType)
            {
                case "bs":
                    file = this.FileQt.FindFirst(item => item.filepath == fileurl);
                    if (file == null)
                    {
                        break;
                    }
                    this.FileBs = this.FileBs.Append(file);
                    FileQt = this.FileQt.Remove(file);
                    break;
                case "qt":
                    file = this.FileBs.FindFirst(item => item.filepath == fileurl);
                    if (file != null)
                    {
                        FileBs = this.FileBs.Remove(file);
                        FileQt = this.FileQt.Append(file);
                    }
                    break;
            }

            this.SaveFile("bs", "");
            this.SaveFile("qt", "");
        }

        public void UpFile(Object cmdParams)
        {
            // A patient name is required because it becomes part of the uploaded file name.
            if (string.IsNullOrEmpty(this.orderUpdate.patient_name))
            {
                FunctionHelp.ShowMsgBox("请先输入患者姓名！", 2);
                return;
            }
            ExCommandParameter myEx = (ExCommandParameter)cmdParams;
            string myFile = string.Empty;
            OpenFileDialog ofd = new OpenFileDialog();
            if (ofd.ShowDialog() != true)
            {
                return;
            }
            myFile = ofd.FileName;
            string fileExt = System.IO.Path.GetExtension(myFile);
            // The command parameter names the target list: cbct, des, ks, bs or qt.
            string fileType = myEx.Parameter.ToString();
            string url = "/api/common/upload";
            int seconds = 30;
            string serverPath = "order/" + DateTime.Now.ToString("yyyy-MM-dd");
            string fileName = "";
            // Each type selects a name prefix; "qt" and unknown types get none. Example: type
            // "ks", patient "P", upload at 14:05:09 with extension ".stl" gives the ks prefix plus
            // "P(140509).stl", stored under "order/" plus today's date.
            switch (fileType)
            {
                case "cbct":
                    fileName = "CbCT-";
                    break;
                case "des":
                    fileName = "设计资料-";
                    break;
                case "ks":
                    fileName = "口扫数据-";
                    break;
                case "bs":
                    fileName = "相关照片-";
                    break;
            }
            //时间
            fileName += orderUpdate.patient_name + "(" + DateTime.Now.ToString("HHmmss") + ")" + fileExt;
            //上传到文件服务器
            string get = "?serverPath=" + serverPath + "&name=" + fileName;
            try
            {
                // An empty string from FunctionHelp.UpFile means nothing was stored, so the lists
                // stay unchanged.
                string myres = FunctionHelp.UpFile(url + get, myFile, fileName, seconds, myPage);
                if (myres != "")
                {
                    // The response data is re-serialized and read back as a File, then appended to
                    // the matching list. SaveFile then sends the whole id list for that type.
                    string myData = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<Result>(myres).data);
                    File model = JsonConvert.DeserializeObject<File>(myData);
                    switch (fileType)
                    {
                        case "cbct":
                            this.FileCbct = this.FileCbct.Append(model);
                            break;
                        case "des":
                            this.FileDs = this.FileDs.Append(model);
                            break;
                        case "ks":
                            this.FileKs = this.FileKs.Append(model);
                            break;
                        case "bs":
                            this.FileBs = this.FileBs.Append(model);
                            break;
                        case "qt":
                            this.FileQt = this.FileQt.Append(model);
                            break;
                    }
                    this.SaveFile(fileType, "");
                }
            }
            catch (Exception ex)
            {
                Result.Error("上传失败！" + ex.Message);
            }
        }

        public void SaveSingle(int idx, String val)
        {
            // Wraps one value for EditSingle; idx selects the field from EditSingle's key list.
            String[] val2 = new String[1] { val };
            EditSingle(idx, val2);
        }
        public void SaveKs(string fileId)
        {
            // Sends fileId as the whole file_ks value (index 11).
            String[] val2 = new String[1] { fileId };
            EditSingle(11, val2);
        }

        private void SaveFile(string fileType, string fileId)
        {
            // Builds the comma-joined id list for one file type and sends it through EditSingle.
            // fileId has three forms: "" resends the current list, "-" followed by an id removes
            // that file, and any other value adds that id at the end. Example: FileBs ids 5, 7, 9
            // with fileId "-7" sends "5,9" and drops 7 from FileBs; with "11" it sends "5,7,9,11".
            File[] model = null;
            int idx = 10;
            switch (fileType)
            {
                case "cbct":
                    model = this.FileCbct;
                    idx = 10;
                    break;
                case "des":
                    idx = 13;
                    model = this.FileDs;
                    break;
                case "ks":
                    idx = 11;
                    model = this.FileKs;
                    break;
                case "bs":
                    idx = 12;
                    model = this.FileBs;
                    break;
                case "qt":
                    idx = 16;
                    model = this.FileQt;
                    break;
            }
            StringBuilder stringBuilder = new StringBuilder();
            File delFile = null;
            foreach (File file in model)
            {
                // A leading dash marks the delete form; every dash is stripped before comparing
                // with file.id.
                if (fileId.IndexOf("-") == 0 && fileId.Replace("-", "") == file.id)
                {
                    delFile = file;
                }
                else
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(",");
                    }
                    stringBuilder.Append(file.id);
                }
            }
            // The delete form also removes the matched File from the bound list, so the view
            // updates.
            if (fileId.IndexOf("-") == 0)
            {
                switch (fileType)
                {
                    case "cbct":
                        this.FileCbct = this.FileCbct.Remove(delFile);
                        break;
                    case "des":
                        this.FileDs = this.FileDs.Remove(delFile);
                        break;
                    case "ks":
                        this.FileKs = this.FileKs.Remove(delFile);
                        break;
                    case "bs":
                        this.FileBs = this.FileBs.Remove(delFile);
                        break;
                    case "qt":
                        this.FileQt = this.FileQt.Remove(delFile);
                        break;
                }
            }
            else
            {
                // An added id is only sent; the bound list isn't changed here, so callers such as
                // UpFile append the File first.
                if (fileId != "")
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(",");
                    }
                    stringBuilder.Append(fileId);
                }
            }
            String[] val2 = new String[1] { stringBuilder.ToString() };
            EditSingle(idx, val2);

        }
        private void DelFile(ExCommandParameter exc, string fileType, string id)
        {
            // Cancels unless the confirm dialog returns true. id already carries the leading dash
            // that tells SaveFile to delete.
            if (FunctionHelp.showConfirm("确定要删除该记录吗?", exc.Sender) != true)
            {
                return;
            }
            this.SaveFile(fileType, id);
        }

        //订单详情
        public async Task<string> GetDetail()
        {
            string patient_name = this.OrderSaveTmp.patient_name;
            // Loads the order with a fallback on the type. If the server answers code 0 for
            // DetailType, it retries with "3"; if that also gives 0 and DetailType isn't "2", it
            // retries with "2". Example: DetailType "1" tries 1, 3, then 2; "3" tries only once;
            // "2" tries 2, then 3.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/order/getDetail";
            int seconds = 30;
            Result myRes = null;
            string[] v1 = new string[] { "id", "type" };
            String[] val = new String[2];
            val[0] = this.OId.ToString();
            val[1] = this.DetailType;
            string body = FunctionHelp.f_get_postbody(v1, val);
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null)
                {
                    if (myRes.code == 0)
                    {
                        if (this.DetailType != "3")
                        {
                            val[1] = "3";
                            body = FunctionHelp.f_get_postbody(v1, val);
                            myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);

                            if (myRes.code == 0)
                            {
                                if (this.DetailType != "2")
                                {
                                    val[1] = "2";
                                    body = FunctionHelp.f_get_postbody(v1, val);
                                    myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);

                                }

                            }

                        }

                    }
                    // From here myRes is the last response of the retry chain.
                    if (FunctionHelp.CheckOnLine(myRes.code))
                    {
                        string strData2 = JsonConvert.SerializeObject(myRes.data);
                        OrderUpdate = JsonConvert.DeserializeObject<OrderDet>(strData2);
                        if (OrderUpdate == null)
                        {
                            return "";
                        }
                        // An empty sid becomes "0" because SaveAudit posts it back.
                        if (String.IsNullOrEmpty(orderUpdate.sid))
                        {
                            orderUpdate.sid = "0";
                        }
                        MyUserInfo = OrderUpdate.user;
                        if (MyUserInfo != null && !string.IsNullOrEmpty(MyUserInfo.scan_platform))
                        {

                            // scan_platform is rewritten through the "ks_set" dictionary by
                            // Common.DataString.
                            DictData[] myJson = Common.GetDictData("ks_set");

                            MyUserInfo.scan_platform = Common.DataString(MyUserInfo.scan_platform, myJson);
                        }
                        MyDesInfo = OrderUpdate.design;
                        MyFactory = OrderUpdate.factory;
                        MyOperator = OrderUpdate.operater;
                        MyAuditInfo = OrderUpdate.auditer;
                        MyGuan = OrderUpdate.param_guan;
                        MyZz = OrderUpdate.param_zz;
                        if (!String.IsNullOrEmpty(OrderUpdate.return_raw))
                        {
                            // Keeps the first 10 characters of a non-empty return_raw, so such a
                            // value must be at least that long.
                            OrderUpdate.return_raw = OrderUpdate.return_raw.Substring(0, 10);
                        }

                        this.MyReturn = OrderUpdate.return_order;
                        if (MyReturn != null)
                        {
                            // Return orders get a query label. MyReturn is never left null here,
                            // so the Append calls below always have an array to extend.
                            for (int i = 0; i < MyReturn.Length; i++)
                            {
                                MyReturn[i].txt = "查询返工订单";
                            }
                        }
                        else
                        {
                            this.MyReturn = new OrderReturn[] { };
                        }

                        OrderReturn[] test_order = OrderUpdate.test_order;
                        if (test_order != null)
                        {
                            for (int i = 0; i < test_order.Length; i++)
                            {
                                test_order[i].txt = "查询试回订单";
                            }


                            // Sorting uses the full create_time strings, before they are cut to 10
                            // characters below. When only return orders exist, no sort runs and
                            // the server's order stays.
                            MyReturn = MyReturn.Append(test_order).OrderByDescending(i => i.create_time).ToArray();
                        }

                        OrderReturn[] split_order = OrderUpdate.split_order;
                        if (split_order != null)
                        {
                            // Walks backwards so that RemoveAt on the current order's own entry
                            // doesn't shift entries still to be visited.
                            for (int i = split_order.Length - 1; i >= 0; i--)
                            {
                                if (split_order[i].id != OrderUpdate.id)
                                {
                                    split_order[i].txt = "查询分割订单";
                                }
                                else
                                {
                                    split_order = split_order.RemoveAt(i);
                                }
                            }
                            MyReturn = MyReturn.Append(split_order).OrderByDescending(i => i.create_time).ToArray();
                        }

                        for (int i = 0; i < MyReturn.Length; i++)
                        {
                            // Numbers entries from the top down, leaving 1 for the current order.
                            // Example: four entries get cs 5, 4, 3 and 2, then the appended
                            // current-order entry gets 1.
                            this.MyReturn[i].cs = MyReturn.Length - i + 1;
                            this.MyReturn[i].create_time = MyReturn[i].create_time.Substring(0, 10);
                        }
                        // The current-order row is added only when some related order exists, so
                        // an order with no relatives shows an empty list.
                        if (MyReturn.Length != 0)
                        {
                            MyReturn = MyReturn.Append(new OrderReturn { id = OrderUpdate.id, create_time = OrderUpdate.create_time.Substring(0, 10), order = "", txt = "当前原始订单", cs = 1, self = 1 });
                        }
                        if (this.MyOperator != null)
                        {
                            // The nick name falls back to company, and the mobile number is
                            // appended to name in parentheses. Each load deserializes a new
                            // object, so the suffix isn't added twice.
                            this.MyOperator.nick_name = string.IsNullOrEmpty(this.MyOperator.nick_name) ? this.MyOperator.company : this.MyOperator.nick_name;
                            this.MyOperator.name += "(" + this.MyOperator.mobile + ")";
                        }
                        if (this.MyUserInfo != null)
                        {
                            this.MyUserInfo.nick_name = string.IsNullOrEmpty(this.MyUserInfo.nick_name) ? MyUserInfo.company : MyUserInfo.nick_name;
                        }
                        // patient_name is null on a load started by RefVM, since RefVM creates a
                        // new OrderSaveTmp. When EditSingle reloads after a factory change, the
                        // name is already set, so this block is skipped and only the status fields
                        // and displays below are refreshed.
                        if (OrderSaveTmp.patient_name == null)
                        {
                            FileCbct = OrderUpdate.file_cbct;
                            FileDs = OrderUpdate.file_ds;
                            FileBs = OrderUpdate.file_bs;
                            FileQt = OrderUpdate.file_qt;
                            //如果非口扫数据，转换 xxxxx(11111)

                            foreach (File file in OrderUpdate.file_ks)
                            {
                                // A ks file name with neither the scan marker text nor a dot gets
                                // the ks prefix and its id. Example: name "abc" with id "42"
                                // becomes the prefix plus "abc(42)".
                                if (file.name.IndexOf("口扫") < 0 && file.name.IndexOf(".") < 0)
                                {
                                    file.name = "口扫数据-" + file.name + "(" + file.id + ")";
                                }
                            }
                            FileKs = OrderUpdate.file_ks;

                            // clinic_id keeps its "0" default when the order has no user.
                            this.OrderSaveTmp.clinic_id = orderUpdate.user?.id ?? this.OrderSaveTmp.clinic_id;
                            this.OrderSaveTmp.sid = this.OrderUpdate.sid;
                            this.OrderSaveTmp.factory_name = orderUpdate.factory?.company;
                            this.OrderSaveTmp.fid = orderUpdate.fid;
                            this.OrderSaveTmp.patient_name = orderUpdate.patient_name;
                            this.OrderSaveTmp.patient_sex = orderUpdate.patient_sex;
                            this.OrderSaveTmp.patient_age = orderUpdate.patient_age;
                            this.OrderSaveTmp.doctor_name = orderUpdate.doctor_name;
                            this.OrderSaveTmp.doctor_phone = orderUpdate.doctor_phone;
                            this.OrderSaveTmp.type = orderUpdate.type;
                            this.OrderSaveTmp.marks = orderUpdate.marks;
                            this.OrderSaveTmp.is_return = this.OrderUpdate.is_return;
                            OrderSaveTmp.project = orderUpdate.project;

                            // Both groups start with flag 0. SortPos reads these flags, and with
                            // both at 0 it only sorts positions.
                            var kqFlagHt = new Hashtable();
                            kqFlagHt.Add("AB", 0);
                            kqFlagHt.Add("CD", 0);
                            this.OrderSaveTmp.kqFlagHt = FunctionHelp.SerializeObject(kqFlagHt);


                            Material[] MykqMate = null;
                            // cx and cy count materials already in the working copy before the
                            // loop. With a fresh OrderSaveTmp they are 0, so each project's
                            // material is written back and MykqMate grows project by project.
                            int cx = OrderSaveTmp.jt1Mate == null ? 0 : OrderSaveTmp.jt1Mate.Length;
                            int cy = OrderSaveTmp.jt0Mate == null ? 0 : OrderSaveTmp.jt0Mate.Length;
                            Dictionary<string, ArrayList> jtB = null;

                            foreach (Project mm in OrderSaveTmp.project)
                            {
                                // Type "2" projects go to jtB1 and Jt1Mate, switch the default
                                // category label and lower MyHeight to 290. Other projects go to
                                // jtB0 and Jt0Mate and supply SystemXh from the first non-empty
                                // system_zz.
                                if (mm.type == "2")
                                {

                                    jtB = jtB1;
                                    MykqMate = OrderSaveTmp.jt1Mate;

                                    if (CateName == "固定修复")
                                    {
                                        CateName = "种植修复";
                                    }
                                    MyHeight = 290;

                                }
                                else
                                {
                                    jtB = jtB0;
                                    MykqMate = OrderSaveTmp.jt0Mate;

                                    if (!string.IsNullOrEmpty(mm.system_zz) && string.IsNullOrEmpty(SystemXh))
                                    {
                                        SystemXh = mm.system_zz;
                                    }
                                }

                                if (MykqMate == null)
                                {
                                    MykqMate = new Material[] { };
                                }
                                if (mm.chi_type != "1" && mm.chi_type != "0")
                                {
                                    // A chi_type other than "1" or "0" means the tooth list is
                                    // first compressed into ranges by LgDis.
                                    mm.tooth = LgDis(mm.tooth);
                                }

                                foreach (string toothX in FunctionHelp.f_split(mm.tooth, ","))
                                {
                                    // Example: "A2" is stored under "AB" and "C5" under "CD"; a
                                    // code already in its list is skipped.
                                    String jtTmp = ("AB".IndexOf(toothX.Substring(0, 1)) == -1 ? "CD" : "AB");
                                    if (!jtB[jtTmp].Contains(toothX))
                                    {
                                        jtB[jtTmp].Add(toothX);
                                    }
                                }

                                if (string.IsNullOrEmpty(mm.chi_type))
                                {
                                    // Without chi_type, a dash after the first character marks a
                                    // range ("2"); otherwise the list is single teeth ("1").
                                    mm.chi_type = mm.tooth.IndexOf("-") > 0 ? "2" : "1";
                                }

                                if (string.IsNullOrEmpty(mm.top_str))
                                {

                                    // Default top_str: top_cate "4" becomes "2" when any project
                                    // has top_cate "2"; otherwise top_str copies top_cate.
                                    if (mm.top_cate == "4" && OrderSaveTmp.project.FindFirst(item => item.top_cate == "2") != null)
                                    {
                                        mm.top_str = "2";
                                    }
                                    else
                                    {
                                        mm.top_str = mm.top_cate;
                                    }

                                }

                                CateName = mm.top_str;
                                // num must parse as an int here; a non-numeric value throws, and
                                // the catch below turns it into a failure result. Loaded rows get
                                // uniid "pro" plus the project id.
                                MykqMate = MykqMate.Append(new Material { id = mm.pid, uniid = "pro" + mm.id, proid = mm.id, Pos = FunctionHelp.lgDis(mm.tooth, mm.type), GoodsName = mm.title, GoodsNum = int.Parse(mm.num), chi_type = mm.chi_type, JtPlat = mm.system_zz, JtModel = mm.system_xh, exclude = mm.exclude, is_compensate = "0", top_cate = mm.top_str });
                                if (mm.type == "2")
                                {
                                    jtB1 = jtB;
                                    if (cx == 0)
                                    {
                                        OrderSaveTmp.jt1Mate = MykqMate;
                                    }
                                }
                                else
                                {
                                    jtB0 = jtB;
                                    if (cy == 0)
                                    {
                                        OrderSaveTmp.jt0Mate = MykqMate;
                                    }
                                }
                            }
                            // MyHeight 290 shows that a type "2" project was found, and in that
                            // case SystemXh is cleared.
                            if (MyHeight == 290 && !string.IsNullOrEmpty(SystemXh))
                            {
                                SystemXh = "";
                            }



                            // toothes is the serialized jtB0, then a semicolon, then the
                            // serialized jtB1.
                            this.OrderSaveTmp.toothes = FunctionHelp.SerializeObject(jtB0) + ";" + FunctionHelp.SerializeObject(jtB1);
                            this.OrderSaveTmp.cate_name = orderUpdate.pro_types;
                            this.OrderSaveTmp.file_cbct = orderUpdate.file_cbct;
                            this.OrderSaveTmp.file_ds = orderUpdate.file_ds;
                            this.OrderSaveTmp.file_ks = orderUpdate.file_ks;
                            this.OrderSaveTmp.file_bs = orderUpdate.file_bs;
                            this.OrderSaveTmp.color = orderUpdate.color;
                            this.OrderSaveTmp.clinic_name = orderUpdate.user?.nick_name ?? "";//诊所名称

                            Jt0Mate = OrderSaveTmp.jt0Mate;
                            Jt1Mate = OrderSaveTmp.jt1Mate;



                        }//end if
                        // Runs on every successful load, including the reload path that skips the
                        // block above.
                        JtB0Dis = new List<string>() { FunctionHelp.ArrToStr(jtB0["AB"], ","), FunctionHelp.ArrToStr(jtB0["CD"], ",") };
                        JtB1Dis = new List<string>() { FunctionHelp.ArrToStr(jtB1["AB"], ","), FunctionHelp.ArrToStr(jtB1["CD"], ",") };

                        OrderSaveTmp.status = OrderUpdate.status;
                        OrderSaveTmp.illegal_design = OrderUpdate.illegal_design;
                        // After these lines, patient_sex and type hold display texts rather than
                        // codes.
                        OrderSaveTmp.patient_sex = orderUpdate.patient_sex == "1" ? "男" : "女";
                        OrderSaveTmp.type = orderUpdate.type == "1" ? "全流程" : "仅设计";
                        checkByStatus();
                        // GetClinic searches by the clinic name taken from the order's user.
                        GetClinic(OrderSaveTmp.clinic_name);


                    }//end if



                }//end if
            }
            catch (Exception ex)
            {
                myRes = Result.Error("取订单详情失败！" + ex.Message);
            }

            // Code 0 becomes ErrMsg and the return value, which RefVM returns in turn.
            if (myRes.code == 0)
            {
                ErrMsg = myRes.msg;
                return ErrMsg;
            }
            return "";
        }

        /// <summary>
        /// Sets RetCan, RevokeCan and TestCan from the order type and status, the user type and the
        /// hosting page. A null myPage passes the page check for recall and test.
        /// </summary>
        public void checkByStatus()
        {
            //是否可退单
            if (orderUpdate.type == "1")
            {
                if (this.UserType == "0" || this.UserType == "3" || this.UserType == "9")
                {
                    if (orderUpdate.status == "6" || orderUpdate.status == "9")
                    {
                        this.RetCan = "1";
                    }
                    else
                    {
                        this.RetCan = "0";
                    }
                }
                else
                {
                    this.RetCan = "0";
                }
            }
            else
            {
                this.RetCan = "0";
            }
            //召回
            if (myPage == null || (myPage is OrderDetail && UserType == "9") || (myPage is OrderDetailC && UserType == "1"))
            {
                // Recall is allowed from a null page, from OrderDetail for user 9 or from
                // OrderDetailC for user 1, and only for status 3, 4, 31, 5, 6 or 7.
                if (orderUpdate.status == "3" || orderUpdate.status == "4" || orderUpdate.status == "31" || orderUpdate.status == "5" || orderUpdate.status == "6" || orderUpdate.status == "7")
                {
                    RevokeCan = "1";
                }
                else
                {
                    RevokeCan = "0";
                }
            }
            else
            {
                RevokeCan = "0";
            }
            //是否可发试回
            if (myPage == null || (myPage is OrderDetail && UserType == "9") || (myPage is OrderDetailC && (UserType == "0" || UserType == "3")))
            {
                // Test uses the same page rule, except that OrderDetailC needs user 0 or 3.
                if (orderUpdate.is_test != "0")
                {
                    if (orderUpdate.status == "9" || orderUpdate.status == "6" || orderUpdate.status == "7")
                    {
                        TestCan = "1";
                    }
                    else
                    {
                        TestCan = "0";
                    }
                }
                else
                {
                    TestCan = "0";
                }
            }
            else
            {
                TestCan = "0";
            }
        }

        /// <summary>
        /// Finds the run of consecutive tooth codes around first, removes its members from myarr,
        /// and returns it as "start-end", or returns range unchanged when the run is a single code.
        /// Codes are a letter and one digit. The run walks down to 1 and up to 8 within the letter;
        /// on reaching 1 it continues into the paired letter (A with B, C with D) from 1 upward.
        /// Example: range "A3,A4,A5" with first "A3": there is no A2, so min is 3; A4 and A5
        /// follow, so max is 5, giving "A3-A5" and an empty myarr.
        /// </summary>
        public string LgDis0(string range, ref System.Collections.ArrayList myarr, string first)
        {

            int max = 0;
            int min = 0;
            int flag = 0;

            string myquad = first.Substring(0, 1);

            string myotherquad = "";

            int i = int.Parse(first.Substring(1, 1));
            while (true)
            {
                myarr.Remove(myquad + i.ToString());
                if (i == 1)
                {
                    break;
                }
                else if (myarr.Contains(myquad + (i - 1).ToString()) == false)
                {
                    break;
                }
                i--;
            }
            // flag records that the downward walk reached digit 1, which is what allows crossing
            // into the paired letter.
            if (i == 1)
            {
                flag = 1;
            }
            if (myquad == "B" || myquad == "D")
            {
                if (flag == 1)
                {
                    myotherquad = (myquad == "B" ? "A" : "C");
                    i = 0;
                    while (true)
                    {
                        myarr.Remove(myotherquad + i.ToString());
                        if (i == 8)
                        {
                            break;
                        }
                        else if (myarr.Contains(myotherquad + (i + 1).ToString()) == false)
                        {
                            break;
                        }
                        i++;
                    }
                    // With no code at 1 in the paired letter, the run stays in its own letter with
                    // bound 1.
                    if (i == 0)
                    {
                        myotherquad = "";
                        i = 1;
                    }
                }
            }
            min = i;
            i = int.Parse(first.Substring(1, 1));

            while (true)
            {
                myarr.Remove(myquad + i.ToString());
                if (i == 8)
                {
                    break;
                }
                else if (myarr.Contains(myquad + (i + 1).ToString()) == false)
                {
                    break;
                }
                i++;
            }
            if (myquad == "A" || myquad == "C")
            {
                if (flag == 1)
                {
                    max = i;
                    myotherquad = (myquad == "A" ? "B" : "D");
                    i = 0;
                    while (true)
                    {
                        myarr.Remove(myotherquad + i.ToString());
                        if (i == 8)
                        {
                            break;
                        }
                        else if (myarr.Contains(myotherquad + (i + 1).ToString()) == false)
                        {
                            break;
                        }
                        i++;
                    }
                    if (i == 0)
                    {
                        myotherquad = "";
                        i = 1;
                    }
                }
            }
            max = i;
            // The run is a single code when the start and end names match.
            if ((myotherquad == "" ? myquad : myotherquad) + min.ToString() == myquad + max.ToString())
            {
                return range;
            }
            // A and C put their own letter first; B and D put the paired letter first.
            if (myquad == "A" || myquad == "C")
            {
                return myquad + min.ToString() + "-" + (myotherquad == "" ? myquad : myotherquad) + max;
            }
            else
            {
                return (myotherquad == "" ? myquad : myotherquad) + min.ToString() + "-" + myquad + max;
            }
        }
        /// <summary>
        /// Compresses a comma list of tooth codes into ranges; lists that already hold a dash, or
        /// hold one code, return unchanged. The run through the first code comes first: its members
        /// are stripped from the text and the remainder is put in front of it. Up to two further
        /// runs are then tried from the last remaining code, depending on the letters in the first
        /// result and in the remainder's first code. Runs that stay single are discarded; accepted
        /// runs have their members stripped from the result and are appended.
        /// </summary>
        public string LgDis(string range)
        {
            if (range.IndexOf("-") >= 0 || range.IndexOf(",") < 0)
            {
                return range;
            }

            ArrayList myarr = FunctionHelp.f_split(range, ",");
            string result = LgDis0(range, ref myarr, myarr[0].ToString());
            if (result.IndexOf("-") >= 0)
            {
                var mySplit = FunctionHelp.splitA(result);
                foreach (string m in mySplit)
                {
                    range = range.Replace("," + m, "").Replace(m + ",", "").Replace(m, "");
                }
                result = (range == "" ? "" : range + ",") + result;
            }

            string result1 = "";
            string result2 = "";
            if (range != "")
            {
                myarr = FunctionHelp.f_split(range, ",");
                string first = myarr[0].ToString();
                if (result.IndexOf("A") >= 0 || result.IndexOf("B") >= 0)
                {
                    if (first.IndexOf("C") >= 0 || result.IndexOf("D") >= 0)
                    {
                        // A result without a dash is a single code, not a run, so it is dropped.
                        result1 = LgDis0(range, ref myarr, myarr[myarr.Count - 1].ToString());
                        if (result1.IndexOf("-") < 0)
                        {
                            result1 = "";
                        }
                    }
                }
                if (myarr.Count > 0)
                {
                    if (result.IndexOf("C") >= 0 || result.IndexOf("D") >= 0)
                    {
                        if (first.IndexOf("A") >= 0 || result.IndexOf("B") >= 0)
                        {
                            result2 = LgDis0(range, ref myarr, myarr[myarr.Count - 1].ToString());
                            if (result2.IndexOf("-") < 0)
                            {
                                result2 = "";
                            }
                        }
                    }
                }
            }
            if (result1 != "" || result2 != "")
            {
                var mySplit1 = FunctionHelp.splitA(result1);
                foreach (string m in mySplit1)
                {
                    result = result.Replace("," + m, "").Replace(m + ",", "").Replace(m, "");
                }
                var mySplit2 = FunctionHelp.splitA(result2);
                foreach (string m in mySplit2)
                {
                    result = result.Replace("," + m, "").Replace(m + ",", "").Replace(m, "");
                }
                return result + (result1 == "" ? "" : "," + result1) + (result2 == "" ? "" : "," + result2);
            }
            else
            {
                return result;
            }
        }

        private void OnImg(Object cmdParams)
        {
            // Closes any open preview page first, then opens ImagePrev for the parameter's text,
            // owned by myPage.
            ExCommandParameter myEx = (ExCommandParameter)cmdParams;
            FunctionHelp.CloseOpen("ImagePrevPg");
            ImagePrev dialog = new ImagePrev(myEx.Parameter.ToString());
            FunctionHelp.showInfo2(dialog, myPage);
        }

        public void SetJtB(int flag, Dictionary<string, ArrayList> jtB)
        {
            // Replaces the whole dictionary; JtB0Dis and JtB1Dis aren't rebuilt here.
            if (flag == 1)
            {
                jtB1 = jtB;
            }
            else
            {
                jtB0 = jtB;
            }
        }
        //重建
        public void CollectMate(int add, string jtValue, String id, String pos, String goodsName, string jtPlat, string jtModel)
        {
            // Edits the material array for one group (jtValue "1" means Jt1Mate, anything else
            // Jt0Mate) according to add. Mode 3 appends a new row. Mode 1, only when no row holds
            // pos, merges pos into a row with the same name, platform and model, or appends one.
            // Mode 0 removes pos from all rows holding it. Mode 2 merges or appends without the
            // pos check. Row lookup by pos is a substring match on Pos.
            if (RecoverFlag != 0)
            {
                return;
            }
            Material[] jtMate = null;
            if (jtValue == "1")
            {
                jtMate = Jt1Mate;
            }
            else
            {
                jtMate = Jt0Mate;


            }
            int m = 0;
            var myMate = jtMate.FindFirst(item => item.Pos.IndexOf(pos) >= 0);
            if (add == 3)
            {
                // A new row's GoodsNum comes from FunctionHelp.ComputeNum on its positions with no
                // exclusions; a dash in pos marks chi_type "2".
                m = FunctionHelp.ComputeNum(pos, "");
                jtMate = jtMate.Append(new Material { id = id, uniid = System.DateTime.Now.ToString("HHmmss"), Pos = pos, GoodsName = goodsName, GoodsNum = m, JtPlat = jtPlat, JtModel = jtModel, chi_type = pos.IndexOf("-") > 0 ? "2" : "1", exclude = "", is_compensate = "0", top_cate = CateName });
            }

            if (add == 1 && myMate == null)
            {
                myMate = jtMate.FindFirst(item => item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel);
                if (myMate != null)
                {
                    // Example: Pos "A1,A2" plus pos "A3" becomes "A1,A2,A3", and GoodsNum is
                    // recomputed with the row's exclude.
                    myMate.Pos = myMate.Pos + "," + pos;
                    myMate.GoodsNum = FunctionHelp.ComputeNum(myMate.Pos, myMate.exclude);
                }
                else
                {
                    m = FunctionHelp.ComputeNum(pos, "");
                    jtMate = jtMate.Append(new Material { id = id, uniid = System.DateTime.Now.ToString("HHmmss"), Pos = pos, GoodsName = goodsName, GoodsNum = m, JtPlat = jtPlat, JtModel = jtModel, chi_type = pos.IndexOf("-") > 0 ? "2" : "1", exclude = "", is_compensate = "0", top_cate = CateName });
                }
            }//end if
            if (add == 0)
            {
                // Each row containing pos is removed. If its Pos was more than pos, pos is cut out
                // and the row is put back at the end with a new count; for example, "A1,A3,A5"
                // minus "A3" leaves "A1,A5". The loop stops when no row contains pos.
                while (myMate != null)
                {
                    jtMate = jtMate.Remove(myMate);
                    if (myMate.Pos != pos)
                    {
                        myMate.Pos = myMate.Pos.Replace("," + pos, "").Replace(pos + ",", "").Replace(pos, "");
                        myMate.GoodsNum = FunctionHelp.ComputeNum(myMate.Pos, myMate.exclude);
                        jtMate = jtMate.Append(myMate);
                    }
                    myMate = jtMate.FindFirst(item => item.Pos.IndexOf(pos) >= 0);
                }

            }//end if
            if (add == 2)
            {
                myMate = jtMate.FindFirst(item => item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel);
                if (myMate != null)
                {
                    myMate.Pos = myMate.Pos + "," + pos;
                    myMate.GoodsNum = FunctionHelp.ComputeNum(myMate.Pos, myMate.exclude);

                }
                else
                {
                    m = FunctionHelp.ComputeNum(pos, "");
                    jtMate = jtMate.Append(new Material { id = id, uniid = System.DateTime.Now.ToString("HHmmss"), Pos = pos, GoodsName = goodsName, GoodsNum = m, JtPlat = jtPlat, JtModel = jtModel, chi_type = pos.IndexOf("-") > 0 ? "2" : "1", exclude = "", is_compensate = "0", top_cate = CateName });

                }
            }




            // Assigning the property, rather than the array in place, raises change notification
            // for the view.
            if (jtValue == "1")
            {
                Jt1Mate = jtMate;
            }
            else
            {
                Jt0Mate = jtMate;
            }
        }

        private string SortPos(string pos)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(pos))
            {
                return pos;
            }
            //排序
            var myposA = pos.Split(',');
            // Pieces are ordered by their first two characters, so each piece must have at least
            // two.
            myposA = myposA.OrderBy(i => i.Substring(0, 2)).ToArray();
            // Flags come from OrderSaveTmp, replaced by OrderSave's when OrderSave exists.
            Hashtable kqFlagHt = FunctionHelp.JsonToModel<System.Collections.Hashtable>(OrderSaveTmp.kqFlagHt);

            if (OrderSave != null)
            {
                kqFlagHt = FunctionHelp.JsonToModel<System.Collections.Hashtable>(OrderSave.kqFlagHt);
            }
            // When a group is flagged "1", single codes containing "1" in that group are joined
            // pairwise into a range. Example: with AB flagged "1", positions "A1,B1,C4" work as
            // follows: A1 is held, B1 joins it as "A1-B1", both leave the array, and the result is
            // "A1-B1,C4".
            if (kqFlagHt["AB"].ToString() == "1" || kqFlagHt["CD"].ToString() == "1")
            {
                String k = "AB";
                String kTmp = null;
                Hashtable ht = new Hashtable();
                string[] last = new string[2];

                // Reassigning myposA inside the loop builds new arrays, while foreach keeps
                // walking the array it began with.
                foreach (string myPos in myposA)
                {
                    if (myPos.IndexOf("1") >= 0 && myPos.IndexOf("-") < 0)
                    {
                        kTmp = myPos.ToString().Substring(0, 1);
                        if (k == "AB")
                        {
                            if (kTmp == "C" || kTmp == "D")
                            {
                                // Crossing into C or D switches the key once and starts a fresh
                                // holder table.
                                k = "CD";
                                ht = new Hashtable();
                            }
                        }
                        if (kqFlagHt[k].ToString() == "1")
                        {
                            if (!ht.Contains(k))
                            {
                                ht.Add(k, myPos);
                                myposA = myposA.Remove(myPos);
                            }
                            else
                            {
                                string tmp0 = ht[k].ToString();
                                if (tmp0.IndexOf("-") > 0)
                                {
                                    // A held value that is already a range is cut to one end: the
                                    // second code when its digit is 1, otherwise the first.
                                    tmp0 = (tmp0.Substring(1, 1) == "1" ? tmp0.Substring(3, 2) : tmp0.Substring(0, 2));
                                }
                                ht[k] = tmp0;
                                string tmp1 = myPos.ToString();
                                if (tmp1.IndexOf("-") > 0)
                                {
                                    tmp1 = (tmp1.Substring(1, 1) == "1" ? tmp1.Substring(3, 2) : tmp1.Substring(0, 2));
                                }
                                ht[k] = ht[k] + "-" + tmp1;
                                myposA = myposA.Remove(myPos);
                                if (k == "CD")
                                {
                                    last[1] = ht[k].ToString();
                                }
                                else
                                {
                                    last[0] = ht[k].ToString();
                                }

                            }
                        }
                    }
                }//end for
                // Joined ranges are added back, and the list is sorted again.
                foreach (string m in last)
                {
                    if (!string.IsNullOrWhiteSpace(m))
                    {
                        myposA = myposA.Append(m);
                    }
                }
                myposA = myposA.OrderBy(i => i.Substring(0, 2)).ToArray();
            }

            pos = string.Join(",", myposA);

            return pos;
        }
        /// <param name="rawGoodsName">原件名</param>
        /// <param name="isNew">是否要添加新件 0为否 1为是</param>
        public void SetMat(string pos, String rawGoodsName, int isNew, string jtValue, String id, String goodsName, string jtPlat, string jtModel)
        {
            // Replaces the goods on the row named rawGoodsName that holds pos, or adds a new row
            // when isNew is 1. The index of pos in the row's Pos decides a match: for a range it
            // is the number of commas before pos, for a single code it comes from
            // FunctionHelp.checkIns, and "-1" means no match. Ignored while RecoverFlag is 1.
            if (RecoverFlag == 1)
            {
                return;
            }
            Material[] jtValueMate;
            if (jtValue == "0")
            {
                jtValueMate = Jt0Mate;
            }
            else
            {
                jtValueMate = Jt1Mate;

            }
            foreach (Material mm in jtValueMate)
            {

                if (mm.GoodsName == rawGoodsName)
                {
                    string idx = "-1";
                    if (pos.IndexOf("-") > 0)
                    {
                        string[] posA = mm.Pos.Split(pos);

                        // Example: Pos "A1,A2-A4,C3" with pos "A2-A4" splits into "A1," and ",C3";
                        // the one comma in the first part gives index "1".
                        idx = (posA[0].Length - posA[0].Replace(",", "").Length).ToString();

                    }
                    else
                    {
                        idx = FunctionHelp.checkIns(pos.Substring(0, 1), mm.Pos, int.Parse(pos.Substring(1, 1)), int.Parse(pos.Substring(1, 1)));
                    }
                    if ("-1" != idx)
                    {
                        // An unnamed row, or a row holding exactly pos when no new row is wanted,
                        // is overwritten in place.
                        if (mm.GoodsName == "" || (mm.Pos == pos && isNew == 0))
                        {
                            mm.id = id;
                            mm.GoodsName = goodsName;
                            mm.JtPlat = jtPlat;
                            mm.JtModel = jtModel;
                            mm.GoodsNum = FunctionHelp.ComputeNum(mm.Pos, mm.exclude);
                            break;
                        }
                        else
                        {
                            if (isNew == 1)
                            {
                                // isNew is cleared so that the check after the loop doesn't add a
                                // second row.
                                CollectMate(3, jtValue, id, pos, goodsName, jtPlat, jtModel);
                                isNew = 0;
                                break;
                            }
                            else

                            {

                                // The row already carries the target goods, so nothing changes.
                                if (mm.GoodsName == goodsName && mm.JtPlat == jtPlat && mm.JtModel == jtModel)
                                {
                                    return;
                                }
                                else
                                {
                                    if (mm.Pos != "")
                                    {
                                        // pos is taken out of this row at the found index and
                                        // moved through CollectMate mode 2 to a row with the
                                        // target goods, or to a new one.
                                        ArrayList myPos = FunctionHelp.f_split(mm.Pos, ",");
                                        myPos.RemoveAt(int.Parse(idx));
                                        mm.Pos = string.Join(",", (string[])myPos.ToArray(typeof(string)));
                                        mm.GoodsNum = FunctionHelp.ComputeNum(mm.Pos, mm.exclude);
                                        CollectMate(2, jtValue, id, pos, goodsName, jtPlat, jtModel);
                                        break;
                                    }
                                    else
                                    {
                                        mm.id = id;
                                        mm.GoodsName = goodsName;
                                        mm.JtPlat = jtPlat;
                                        mm.JtModel = jtModel;
                                        mm.GoodsNum = FunctionHelp.ComputeNum(mm.Pos, mm.exclude);
                                        break;
                                    }
                                }
                            }//end if   
                        }
                    }
                }
            }//end foreach 
            // No matching row took the new goods, so a new row is appended.
            if (isNew == 1)
            {
                CollectMate(3, jtValue, id, pos, goodsName, jtPlat, jtModel);
            }
        }

        //获取审核人员
        private async Task<string> GetUserList()
        {
            // Loads auditors with type "9" and page size 1000. The list sits in the data of a
            // PageList inside the response data, so it is unwrapped twice. Returns an empty string
            // in every case; a failure reaches ErrMsg only for code 0.
            ErrMsg = "";

            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[] { "type", "user_type", "is_reset", "page", "size" }, new String[] { "9", "0", "2", "1", "1000" });  //审核人员 
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    string tmp = JsonConvert.SerializeObject(myRes.data);
                    tmp = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(tmp).data);
                    Auditors = JsonConvert.DeserializeObject<UserInfo[]>(tmp);
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("获取审核人员列表失败！" + ex.Message);
            }

            if (myRes.code == 0)
            {
                ErrMsg = myRes.msg;
                return "";
            }

            return "";
        }


        //获取诊所
        public void GetClinic(string keywords)
        {
            // Searches up to 10 clinics by keywords and stores them in Clinics. Afterwards
            // OrderSave is given OrderSaveTmp if it is still null, which makes OrderSave available
            // when this runs from GetDetail during the first load.
            ErrMsg = "";

            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[] { "type", "user_type", "is_reset", "page", "size", "keywords", "clinic_id", "key_type" }, new String[] { "0", "0", "0", "1", "10", keywords, "0", "2" });  //诊所 
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    string tmp = JsonConvert.SerializeObject(myRes.data);
                    tmp = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(tmp).data);
                    Clinics = JsonConvert.DeserializeObject<AuditInfo[]>(tmp);
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("获取诊所失败！" + ex.Message);
            }

            if (myRes.code == 0)
            {
                ErrMsg = myRes.msg;
            }
            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;
            }
        }

        /// <summary>
        /// Sends one field to editOrderPlate. Returns 0 without a request for user types outside 0,
        /// 1, 3 and 9, -1 when CheckFlict reports a change, and otherwise the server code. idx
        /// selects the key from keyA; for example, 14 is is_urgent and 11 is file_ks. keytype
        /// "DocCol" instead sends color, doctor_name and doctor_phone from valA[0] to valA[2].
        /// </summary>
        public int EditSingle(int idx, string[] valA, string keytype = "")
        {
            if (!FunctionHelp.Contain(UserType, "0,1,3,9", ","))
            {
                return 0;
            }
            if (CheckFlict())
            {
                return -1;
            }
            string[] keyA = new string[] { "patient_name", "patient_age", "color", "type", "doctor_name", "doctor_phone", "sid", "fid", "status", "audit_msg", "file_cbct", "file_ks", "file_bs", "file_ds", "is_urgent", "marks", "file_qt", "is_test" };
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/order/editOrderPlate";
            int seconds = 30;
            Result myRes = null;
            string[] v1 = new string[] { "id", keyA[idx] };
            String[] val = new String[2];
            val[0] = OId.ToString();
            val[1] = valA[0];

            if (keytype == "DocCol")
            {
                val = new String[4];
                v1 = new string[] { "id", "color", "doctor_name", "doctor_phone" };
                val[0] = OId.ToString();
                val[1] = valA[0];
                val[2] = valA[1];
                val[3] = valA[2];
            }

            // A PlatType other than "0" adds plat_type as an extra key/value pair.
            if (PlatType != "0")
            {
                v1 = v1.Append("plat_type");
                val = val.Append(PlatType);
            }
            string body = FunctionHelp.f_get_postbody(v1, val);
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "修改成功！";
                    // Changing type (index 3) updates OrderUpdate. For the new value "2" the user
                    // may clear the factory: CheckFlict(9) first takes the server's current
                    // EditTime so the nested call isn't flagged as a conflict. EditSingle(7, "0")
                    // then sets fid to 0 and, through the idx 7 branch, reloads the detail.
                    if (idx == 3)
                    {
                        OrderUpdate.type = valA[0];
                        if (val[1] == "2")
                        {
                            if (FunctionHelp.showConfirm("目前为【仅设计】订单，确定要清除原加工厂吗?", (DependencyObject)myPage) == true)
                            {
                                CheckFlict(9);
                                EditSingle(7, new String[] { "0" }, "7");
                                if (myRes.code == 0)
                                {
                                    FunctionHelp.ShowMsgBox(myRes.msg, 2);
                                }
                                // Returns early with the outer code, skipping the message and the
                                // EditTime refresh below; the nested call did its own.
                                return myRes.code;
                            }
                        }

                    }//end if
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("修改失败！" + ex.Message);

            }
            // Code 0 always shows its message. Other results show only for indices below 10 other
            // than 5, 6 and 9, so file list saves and those fields stay silent on success.
            if (myRes.code == 0)
            {
                FunctionHelp.ShowMsgBox(myRes.msg, 2);
            }
            else
            {
                if (idx != 9 && idx != 5 && idx != 6 && idx < 10)
                {
                    FunctionHelp.ShowMsgBox(myRes.msg, 2);
                }
            }
            // EditTime is refreshed after each request made here, so the next CheckFlict compares
            // against this edit.
            EditTime = GetEditTime();
            if (idx == 7)
            {
                // Setting fid reloads the detail; the returned task isn't awaited.
                GetDetail();
            }
            return myRes.code;
        }

        //获取加工厂
        public async Task<string> GetFactoryCate()
        {
            // Loads factories (type "2", page size 1000). When the list isn't empty and
            // OrderSave.fid is "0", it sets fid to the id of the factory whose name equals
            // OrderSave.factory_name. Returns an empty string in every case.
            ErrMsg = "";

            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[] { "type", "user_type", "is_reset", "page", "size" }, new String[] { "2", "0", "0", "1", "1000" }); //加工厂
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    string tmp = JsonConvert.SerializeObject(myRes.data);
                    tmp = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(tmp).data);
                    FactoryCate[] data = JsonConvert.DeserializeObject<FactoryCate[]>(tmp);
                    if (data.Length > 0 && OrderSave.fid == "0")
                    {
                        FactoryCate temp = data.FindFirst(item => item.name == OrderSave.factory_name);
                        this.OrderSave.fid = temp.id;
                    }
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("获取加工厂失败！" + ex.Message);
            }
            if (myRes.code == 0)
            {
                ErrMsg = myRes.msg;
                return "";
            }

            return "";
        }

        private void OnCmd(Object cmdParams)
        {
            // The clicked control's Name, read by reflection, selects the action. With closeFlag 1
            // the opener is refreshed and the page closed afterwards. File deletions and downloads
            // keep the page open, and btnUrgent returns before that step.
            ExCommandParameter myEx = (ExCommandParameter)cmdParams;
            string myFlag = string.Empty;
            foreach (PropertyInfo propertyInfo in myEx.Sender.GetType().GetProperties())
            {
                if (propertyInfo.Name == "Name")
                {
                    myFlag = propertyInfo.GetValue(myEx.Sender).ToString();
                    break;
                }
            }

            int closeFlag = 1;
            switch (myFlag)
            {
                case "btnAccept":
                    // showConfirm yields bool?, so "== false" lets a null result go ahead, while
                    // the "!= true" checks below cancel on null.
                    if (FunctionHelp.showConfirm("确定要接单吗?", myEx.Sender) == false)
                    {
                        return;
                    }
                    SaveStatus(myEx.Sender, "designAccept");
                    break;
                case "btnAudit1":
                    SaveAudit(myEx.Sender, "1");
                    break;
                case "btnAudit3":
                    if (FunctionHelp.showConfirm("确定要作废该记录吗?", myEx.Sender) != true)
                    {
                        return;
                    }
                    SaveAudit(myEx.Sender, "3");
                    break;
                case "btnstop":
                    if (FunctionHelp.showConfirm("确定要暂停该记录吗?", myEx.Sender) != true)
                    {
                        return;
                    }
                    SaveStatus(myEx.Sender, "stop");
                    break;
                case "btnask":
                    string myStatus = "setask";
                    // The request follows the button's current text: the cancel label sends
                    // cancelask, anything else sends setask.
                    if (((myEx.Sender as System.Windows.Controls.Button).Content).ToString() == "取消待问")
                    {
                        myStatus = "cancelask";
                    }
                    SaveStatus(myEx.Sender, myStatus);
                    break;
                case "btndel":
                    if (FunctionHelp.showConfirm("确定要删除该记录吗?", myEx.Sender) == false)
                    {
                        return;
                    }
                    SaveStatus(myEx.Sender, "del");
                    break;
                case "btnUrgent":
                    bool? isOk = true;
                    // Flips is_urgent, asking for confirmation only when setting it to "1". After
                    // EditSingle index 14, the local order and ShowUrgent take the new value.
                    string val = OrderUpdate.is_urgent == "1" ? "0" : "1";
                    if (val == "1")
                    {
                        isOk = FunctionHelp.showConfirm("确定要设为加急吗?", myEx.Sender);
                    }
                    if (isOk == true)
                    {
                        string[] val2 = { val };
                        EditSingle(14, val2); //变更
                        OrderUpdate.is_urgent = val;
                        ShowUrgent = val;
                    }

                    return;
                case "btnrevert":
                    if (FunctionHelp.showConfirm("确定要取消暂停吗?", myEx.Sender) != true)
                    {
                        return;
                    }
                    SaveStatus(myEx.Sender, "revert");
                    break;
                case "btnAssign":
                    // The command parameter is the auditor id.
                    SetAudit(myEx.Sender, myEx.Parameter.ToString());
                    break;
                case "btnDel1":
                    closeFlag = 0;
                    // The "-" prefix is SaveFile's delete form.
                    DelFile(myEx, "cbct", "-" + myEx.Parameter.ToString());
                    break;
                case "btnDel2":
                    closeFlag = 0;
                    DelFile(myEx, "des", "-" + myEx.Parameter.ToString());
                    break;
                case "btnDel3":
                    closeFlag = 0;
                    DelFile(myEx, "ks", "-" + myEx.Parameter.ToString());
                    break;
                case "btnDel4":
                    closeFlag = 0;
                    DelFile(myEx, "bs", "-" + myEx.Parameter.ToString());
                    break;
                case "btnDel5":
                    closeFlag = 0;
                    DelFile(myEx, "qt", "-" + myEx.Parameter.ToString());
                    break;
                default:
                    closeFlag = 0;
                    // Any other control name is treated as a download request.
                    OnDown(myEx.Sender, myEx.Parameter);
                    break;
            }
            if (closeFlag == 1)
            {
                RefOpener();
                if (UserType == "9")
                {
                    (myPage as OrderDetail).CloseDeal();
                }
                else
                {
                    (myPage as OrderDetailC).CloseDeal();
                }
            }
        }
        public Result PassAudit()
        {
            // For type "1" orders, a missing or "0" fid returns null and sends nothing. Otherwise
            // the audit is posted with type "2" and no sender.
            if (OrderUpdate.type == "1")
            {
                if (string.IsNullOrEmpty(OrderUpdate.fid) || OrderUpdate.fid == "0")
                {
                    return null;
                }
            }
            this.needUp = 0;
            return this.SaveAudit(null, "2");
        }
        public bool SaveFileDs()
        {
            // Needs at least one design file; otherwise it alerts and returns false. The ids are
            // joined with commas and posted to designSend. The returned true only says the request
            // was made; the server outcome reaches the user through the message box.
            StringBuilder stringBuilder = new StringBuilder();
            foreach (File file in this.FileDs)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(",");
                }
                stringBuilder.Append(file.id);
            }
            if (stringBuilder.Length == 0)
            {
                FunctionHelp.ShowAlert("请先上传设计资料", 2);
                return false;
            }

            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/order/designSend";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[2] { "id", "file_ds" }, new String[2] { OId.ToString(), stringBuilder.ToString() });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "提交成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("提交失败！" + ex.Message);
            }

            FunctionHelp.ShowMsgBox(myRes.msg, 2);
            return true;
        }
        public bool HandleBack(string desc)
        {
            // Posts the return with desc; returns false only when the request throws.
            ErrMsg = "";

            string audit_msg = OrderUpdate.audit_msg;

            HttpValid.Init();
            string url = "/api/order/handleBack";
            int seconds = 30;
            Result myRes = null;

            string body = FunctionHelp.f_get_postbody(new string[2] { "id", "desc" }, new String[2] { OId, desc }); //退单
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "退单成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("退单失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(myRes.msg, 2);
                return false;
            }
            FunctionHelp.ShowMsgBox(myRes.msg, 2);
            return true;
        }
        public bool SaveCrop(string urls)
        {
            // urls must hold at least two comma-separated entries. The first two become pic1 and
            // pic2 in the JSON content, which is sent with a fixed uid and type. No message is
            // shown unless the request throws, in which case it returns false.
            ArrayList url = FunctionHelp.f_split(urls, ",");

            ErrMsg = "";

            HttpValid.Init();
            string url0 = "/api/gatewayWorker/sendCustomizeMsg";
            int seconds = 30;
            Result myRes = null;
            string content = JsonConvert.SerializeObject(new CropContent { oid = OId.ToString(), pic1 = url[0].ToString(), pic2 = url[1].ToString() });
            string body = FunctionHelp.f_get_postbody(new string[3] { "uid", "type", "content" }, new String[3] { "2031", "service_tips", content });
            try
            {
                myRes = HttpValid.HttpPost(url0, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "上传成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("上传失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(myRes.msg, 2);
                return false;
            }
            return true;

        }

        public bool SaveMake(string ex_code)
        {
            // Posts ex_code for this order to factoryGetOrder; returns false only when the request
            // throws.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/order/factoryGetOrder";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[2] { "id", "ex_code" }, new String[2] { OId.ToString(), ex_code });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "提交成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("提交失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(myRes.msg, 2);
                return false;
            }

            FunctionHelp.ShowMsgBox(myRes.msg, 2);
            return true;

        }


        public bool CheckFlict(int closeFlag = 0)
        {
            // Conflict check for user type 9 only; other users get false without a request. Each
            // call fetches the edit time. When it differs, closeFlag 9 adopts it silently and
            // returns false, 0 alerts and returns true, and 1 also closes the OrderDetail page.
            // Example: stored 100, server 105, closeFlag 0 gives an alert and true, and EditTime
            // stays 100.
            if (this.UserType == "9")
            {
                if (this.EditTime != GetEditTime())
                {
                    if (closeFlag == 9)
                    {
                        EditTime = GetEditTime();
                    }
                    else
                    {
                        FunctionHelp.ShowAlert("数据已变化！请重新进入该界面审核！", 2);
                        if (closeFlag == 1)
                        {
                            (myPage as OrderDetail).CloseDeal();
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        private Result SaveAudit(System.Windows.DependencyObject Sender, string type)
        {

            // A changed order closes the page and returns null without posting.
            if (CheckFlict(1))
            {
                return null;
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/audit/setOrder";
            int seconds = 30;
            Result myRes = null;
            // sid and fid come from OrderUpdate; GetDetail turns an empty sid into "0".
            string body = FunctionHelp.f_get_postbody(new string[4] { "id", "type", "sid", "fid" }, new String[4] { OId.ToString(), type, OrderUpdate.sid, OrderUpdate.fid });


            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "提交成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("提交失败！" + ex.Message);
            }

            FunctionHelp.ShowMsgBox(myRes.msg, 2);
            return myRes;
        }

        private void SetAudit(System.Windows.DependencyObject Sender, string audit_id)
        {
            // Hands the order to auditor audit_id; only the message box reports the outcome.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/audit/assignAuditor";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[2] { "id", "audit_id" }, new String[2] { OId.ToString(), audit_id });


            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "移交成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("移交失败！" + ex.Message);
            }
            FunctionHelp.ShowMsgBox(myRes.msg, 1);
        }
        //0诊所 1 技师 2 管理员 3副诊所 9审核
        //DetailType 2 诊所 1 整形

        private void SaveStatus(System.Windows.DependencyObject Sender, string status)
        {
            // Maps status to its endpoint for designAccept, setask, cancelask, del, stop or
            // revert; any other value leaves url empty. Only the order id is posted.
            ErrMsg = "";
            HttpValid.Init();
            string url = "";
            switch (status)
            {
                case "designAccept":
                    url = "/api/order/designAccept";
                    break;
                case "setask":
                    url = "/pc/order/askOthers";
                    break;
                case "cancelask":
                    url = "/pc/order/cancelAsk";
                    break;
                case "del":
                    url = "/api/order/delete";
                    break;
                case "stop":
                    url = "/pc/audit/setStop";
                    break;
                case "revert":
                    url = "/pc/audit/revert";
                    break;
            }
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[1] { "id" }, new String[1] { OId.ToString() });


            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "提交成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("修改状态失败！" + ex.Message);
            }
            FunctionHelp.ShowMsgBox(myRes.msg, 1);
        }
        private void OnDown(System.Windows.DependencyObject sender, object myParams)
        {

            // The File comes from the parameter unless the parameter's text contains
            // "ExInvokeCommandAction"; otherwise it comes from the button's DataContext.
            if (myParams == null)
            {
                return;
            }
            File file = null;
            if (myParams.ToString().IndexOf("ExInvokeCommandAction") < 0)
            {
                file = (File)myParams;
            }
            if (file == null)
            {
                file = (File)((sender as System.Windows.Controls.Button).DataContext);
            }
            if (file != null)
            {
                string myName = FunctionHelp.DownGet(file.name);
                // A name without a dot gets ".7z". An empty name becomes exactly ".7z" and is
                // skipped. Example: "scan" downloads as "scan.7z".
                myName = myName + (myName.IndexOf(".") < 0 ? ".7z" : "");
                if (myName != "" && myName != ".7z")
                {
                    FunctionHelp.DownFile(file.filepath, myName, sender, FunctionHelp.GetWindow((DependencyObject)myPageM));
                }
            }
        }

        private void RefOpener()
        {
            // A PatientS opener refreshes with DgRefresh(1), and anything else is cast to
            // OrderAudit. Exceptions, including a null opener, are swallowed, so closing the page
            // still goes on.
            try
            {
                if (myPageM is PatientS)
                {
                    (myPageM as PatientS).DgRefresh(1);
                }
                else
                {
                    (myPageM as OrderAudit).DgSearch("");
                }
            }
            catch (Exception )
            {

            }
        }

        public void setNick(string oId, string nick_name)
        {
            // Updates a user's nick name; the result goes to ErrMsg instead of a message box.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/user/update";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[2] { "id", "nick_name" }, new string[2] { oId, nick_name });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);

                if (myRes != null)
                {
                    if (FunctionHelp.CheckOnLine(myRes.code))
                    {
                        ErrMsg = "设置昵称信息成功!";
                    }
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("设置昵称信息失败！" + ex.Message);
            }
            if (myRes.code == 0)
            {
                ErrMsg = myRes.msg;
            }
        }
        private void delProject(string id)
        {
            // Deletes one project by id; setProject calls it when the tooth list is blank.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/order/deleteProject";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[1] { "id" }, new string[1] { id });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null)
                {
                    if (FunctionHelp.CheckOnLine(myRes.code))
                    {
                        ErrMsg = "删除成功!";
                    }
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("删除失败！" + ex.Message);
            }
            if (myRes.code == 0)
            {
                ErrMsg = myRes.msg;
            }
        }

        //保存材料信息
        public string setProject(string jtvalue, string id, string pid, string num, string tooth, string chi_type, string system_zz, string system_xh)
        {
            // A blank tooth list deletes project id and returns "0". Otherwise the project is
            // posted to editProject, and the id from the response data is returned, or "0" on
            // failure or empty data.
            String last_id = "0";
            if (tooth.Trim() == "")
            {
                delProject(id);
                return last_id;
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/order/editProject";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[8] { "id", "oid", "pid", "num", "tooth", "chi_type", "system_zz", "system_xh" }
                , new string[8] { id, OId, pid, num, tooth, chi_type, system_zz, system_xh });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    Material item = JsonConvert.DeserializeObject<Material>(JsonConvert.SerializeObject(myRes.data));
                    if (item != null)
                    {
                        last_id = item.id;
                    }
                    ErrMsg = "提交成功!";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("提交失败！" + ex.Message);
            }

            if (myRes.code == 0)
            {
                ErrMsg = myRes.msg;
            }
            return last_id;
        }


        public void CvtToRet()
        {
            // Posts the rework conversion with RetTo and IsCover; a message appears only when the
            // request throws.
            HttpValid.Init();
            string url = "/pc/audit/toRework";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[3] { "id", "oid", "is_cover" }, new String[3] { OId.ToString(), RetTo, IsCover.ToString() });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "转换成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("转换失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(myRes.msg, 2);
            }
        }
        private int GetEditTime()
        {
            // Returns the server's edit_time as an int, or 0 on failure or when it is missing. It
            // clears ErrMsg first, so calls from EditSingle and CheckFlict reset any earlier
            // message unless this request ends with code 0.
            ErrMsg = "";
            int editTime = 0;
            HttpValid.Init();
            string url = "/api/order/getEditTime";
            int seconds = 30;
            Result myRes = null;

            string body = FunctionHelp.f_get_postbody(new string[1] { "id" }, new String[1] { this.OId });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    CommonMsg cm = JsonConvert.DeserializeObject<CommonMsg>(JsonConvert.SerializeObject(myRes.data));
                    editTime = cm.edit_time == null ? 0 : int.Parse(cm.edit_time);

                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("取常用失败！" + ex.Message);
            }

            if (myRes.code == 0)
            {
                ErrMsg = myRes.msg;
                return editTime;
            }
            return editTime;
        }



        /// <summary>
        /// 获取常用信息
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetcommonMsg()
        {
            // Loads common messages with use_type "1" into ComMsg; returns an empty string in
            // every case.
            ErrMsg = "";
            ComMsg = null;
            HttpValid.Init();
            string url = "/pc/chat/commonMsg";
            int seconds = 30;
            Result myRes = null;

            string body = FunctionHelp.f_get_postbody(new string[1] { "use_type" }, new string[1] { "1" }); //get常用名称
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    string mySerializeObject = JsonConvert.SerializeObject(myRes.data);
                    ComMsg = JsonConvert.DeserializeObject<CommonMsg[]>(mySerializeObject);
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("取常用失败！" + ex.Message);
            }

            if (myRes.code == 0)
            {
                ErrMsg = myRes.msg;
                return "";
            }

            return "";
        }

        private void OnEscape(Object cmdParams)
        {
            // Closes the page through the view type that matches the user type.
            if (UserType == "9")
            {
                (myPage as OrderDetail).CloseDeal();
            }
            else
            {
                (myPage as OrderDetailC).CloseDeal();
            }

        }

        public class MyContent
        {
            public object content { get; set; }
        }

        /// <summary>
        /// Shape of the JSON content sent by SaveCrop.
        /// </summary>
        private class CropContent
        {
            public string oid { get; set; }
            public string pic1 { get; set; }
            public string pic2 { get; set; }
        }

        private Project[] FormProDeal(Project[] JtProjects, Material[] jtMate, int jtValue)
        {
            // Turns material rows into new projects (id "0") appended to JtProjects. Positions are
            // sorted by SortPos and written back to the row. The count comes from ComputeNum with
            // the row's exclude, falling back to GoodsNum when that gives 0. Group 1 skips rows
            // with an empty GoodsName and sets chi_type from a dash in the positions; group 0
            // keeps every row and its chi_type.
            int m = 0;
            if (jtValue == 1)
            {
                foreach (Material mi in jtMate)
                {
                    string pos = SortPos(mi.Pos);
                    m = FunctionHelp.ComputeNum(pos, mi.exclude);
                    if (m == 0)
                    {
                        m = mi.GoodsNum;
                    }
                    mi.Pos = pos;
                    if (mi.GoodsName != "")
                    {
                        JtProjects = JtProjects.Append(new Project { id = "0", pid = mi.id, title = mi.GoodsName, tooth = pos, system_zz = mi.JtPlat, system_xh = mi.JtModel, chi_type = pos.IndexOf("-") > 0 ? "2" : "1", num = m.ToString(), exclude = mi.exclude });
                    }

                }
            }
            else
            {
                foreach (Material mi in jtMate)
                {
                    string pos = SortPos(mi.Pos);
                    m = FunctionHelp.ComputeNum(pos, mi.exclude);
                    if (m == 0)
                    {
                        m = mi.GoodsNum;
                    }
                    mi.Pos = pos;
                    JtProjects = JtProjects.Append(new Project { id = "0", pid = mi.id, title = mi.GoodsName, tooth = pos, system_zz = mi.JtPlat, system_xh = mi.JtModel, chi_type = mi.chi_type, num = m.ToString(), exclude = mi.exclude });
                }
            }
            return JtProjects;

        }
        private Project[] FormProjects()
        {
            // Projects from Jt1Mate come before those from Jt0Mate.
            Project[] JtProjects = new Project[] { };

            if (Jt1Mate != null)
            {

                JtProjects = FormProDeal(JtProjects, Jt1Mate, 1);
            }


            if (Jt0Mate != null)
            {
                JtProjects = FormProDeal(JtProjects, Jt0Mate, 0);
            }



            return JtProjects;
        }

        public void Grap(string pass, String reason)
        {
            // Posts the designer decision pass with reason; only the message box reports the
            // outcome.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/designer/setOrder";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[3] { "id", "type", "reason" }, new String[3] { OId.ToString(), pass, reason });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "提交成功！";
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("提交失败！" + ex.Message);

            }

            FunctionHelp.ShowMsgBox(myRes.msg, 2);
        }
        public bool editOrderPlate(string upinfor)
        {
            // User types 1 and 2 return true without sending anything.
            if (UserType == "1" || UserType == "2")
            {
                return true;
            }

            ErrMsg = "";
            // The rebuilt project list is stored on OrderSave before it is serialized into the
            // body, together with the log text upinfor.
            OrderSave.project = FormProjects();
            HttpValid.Init();
            string url = "/api/order/editOrderPlate";
            int seconds = 30;
            Result myRes = null;
            string body = FunctionHelp.f_get_postbody(new string[3] { "id", "project", "log" }, new String[] { OId.ToString(), FunctionHelp.SerializeObject(OrderSave.project).ToString(), upinfor });
            try
            {
                myRes = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, seconds);
                if (myRes != null && FunctionHelp.CheckOnLine(myRes.code))
                {
                    myRes.msg = "修改成功！";
                    // After its own successful edit, the audit user adopts the new edit time, so
                    // the next CheckFlict doesn't flag it.
                    CheckFlict(9);
                }
            }
            catch (Exception ex)
            {
                myRes = Result.Error("修改失败！" + ex.Message);

            }

            if (myRes.code == 0)
            {
                FunctionHelp.ShowMsgBox(myRes.msg, 2);
                return false;
            }
            else
            {
                FunctionHelp.ShowMsgBox(myRes.msg, 2);
                // When the log text contains the add marker, an audit user on OrderDetail gets its
                // project view refreshed.
                if (upinfor.IndexOf("添加") >= 0 && myPage is OrderDetail && UserType == "9")
                {
                    (myPage as OrderDetail).refProj();
                }
                return true;


            }

        }
    }
}
