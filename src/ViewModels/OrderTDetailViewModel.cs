/*
 * View model behind an order detail window: it loads one order from the server, turns it into
 * bindable state, and sends the user's edits back one request at a time. The constructor sets
 * defaults and starts RefVM, which calls GetDetail and then derives display flags and labels from
 * the loaded order and the current user type. GetDetail fills the file lists, the related-order
 * list and, when OrderSaveTmp is fresh, the tooth dictionaries jtB0/jtB1 and the material arrays
 * Jt0Mate/Jt1Mate built from the order's projects. CollectMate and SetMat change those material
 * arrays, FormProjects turns them back into projects for editOrderPlate, and EditSingle posts a
 * single field chosen by index. Every request is keyed by OId. For user type "9", EditTime is
 * compared with the server by CheckFlict before writes, and the view must set myPage and myPageM
 * before commands that close or refresh windows.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Text;
using ImTools;
using System.Windows.Controls;
using System.Windows.Input;
using OrderReturn = PelroLor.Models.OrderReturn;

namespace PelroLor.ViewModels
{
    internal class OrderTDetailViewModel : BindableBase
    {
        private int RetIndex;
        private int myHeight;
        /// <summary>
        /// Pixel height the view binds to; starts at 350 and GetDetail lowers it to 290 once it
        /// meets a project of type "2", after which that value also serves as the signal to clear
        /// SystemXh.
        /// </summary>
        public int MyHeight
        {
            get { return myHeight; }
            set { SetProperty(ref myHeight, value); }
        }

        private int needUp;
        public int NeedUp
        {
            get { return needUp; }
            set { SetProperty(ref needUp, value); }
        }
        /// <summary>
        /// RefVM sets this to 1 when the order's fid is "12" and the user type is not "1", or when
        /// the user type is "9"; otherwise 0.
        /// </summary>
        private int showImport;
        public int ShowImport
        {
            get { return showImport; }
            set { SetProperty(ref showImport, value); }
        }
        /// <summary>
        /// 1 under the same condition as ShowImport, or when the order has is_delegated "1"; RefVM
        /// resets it to 0 before deciding.
        /// </summary>
        private int showCompany;
        public int ShowCompany
        {
            get { return showCompany; }
            set { SetProperty(ref showCompany, value); }
        }
        /// <summary>
        /// Bracketed label built by RefVM from is_return, type and the test name returned by
        /// FunctionHelp.GetTestName.
        /// </summary>
        private string retType;
        public string RetType
        {
            get { return retType; }
            set { SetProperty(ref retType, value); }
        }
        /// <summary>
        /// Taken from system_zz of the first project not of type "2" that has one; emptied again
        /// when a type "2" project lowered MyHeight to 290.
        /// </summary>
        private string systemxh;
        public string SystemXh
        {
            get { return systemxh; }
            set { SetProperty(ref systemxh, value); }
        }
        private string addrDh;
        public string AddrDh
        {
            get { return addrDh; }
            set { SetProperty(ref addrDh, value); }
        }
        private string addrLx;
        public string AddrLx
        {
            get { return addrLx; }
            set { SetProperty(ref addrLx, value); }
        }
        private string platType;
        public string PlatType
        {
            get { return platType; }
            set { SetProperty(ref platType, value); }
        }
        /// <summary>
        /// Loaded by GetcommonMsg with use_type "1"; set to null before each request, so it stays
        /// null if the request fails.
        /// </summary>
        private CommonMsg[] comMsg;
        public CommonMsg[] ComMsg
        {
            get { return comMsg; }
            set { SetProperty(ref comMsg, value); }
        }
        /// <summary>
        /// Filled by RefVM only for status "10" (from return_design) or "11" (from return_factory);
        /// other statuses leave the earlier text in place.
        /// </summary>
        private string returnInfor;
        public string ReturnInfor
        {
            get { return returnInfor; }
            set { SetProperty(ref returnInfor, value); }
        }
        private string showUrgent;
        public string ShowUrgent
        {
            get { return showUrgent; }
            set { SetProperty(ref showUrgent, value); }
        }
        /// <summary>
        /// Like most flags in this class, a string "0" or "1" for the view to bind to; the
        /// constructor starts it at "0".
        /// </summary>
        private string printFlag;
        public string PrintFlag
        {
            get { return printFlag; }
            set { SetProperty(ref printFlag, value); }
        }
        /// <summary>
        /// Set by checkByStatus; "1" only for type "1" orders in status "6" or "9" viewed by user
        /// type "0", "3" or "9".
        /// </summary>
        private string retCan;
        public string RetCan
        {
            get { return retCan; }
            set { SetProperty(ref retCan, value); }
        }
        /// <summary>
        /// Set by checkByStatus from the order status, myPage's window type and the user type.
        /// </summary>
        private string revokeCan;
        public string RevokeCan
        {
            get { return revokeCan; }
            set { SetProperty(ref revokeCan, value); }
        }
        /// <summary>
        /// Set by checkByStatus; can be "1" only when the order's is_test is not "0".
        /// </summary>
        private string testCan;
        public string TestCan
        {
            get { return testCan; }
            set { SetProperty(ref testCan, value); }
        }
        /// <summary>
        /// Sent as "oid" by RetToSave together with this order's OId.
        /// </summary>
        private string retTo;
        public string RetTo
        {
            get { return retTo; }
            set { SetProperty(ref retTo, value); }
        }
        /// <summary>
        /// Button caption; OnCmd reads the clicked button's Content and sends cancelask when it
        /// equals "取消待问", setask otherwise, so this text and the command must stay in step.
        /// </summary>
        private string ask_btn;
        public string Askbtn
        {
            get { return ask_btn; }
            set { SetProperty(ref ask_btn, value); }
        }
        /// <summary>
        /// "1" for user type "9", or for user type "0"/"3" when the order status is "2"; set by
        /// RefVM.
        /// </summary>
        private string addProject;
        public string AddProject
        {
            get { return addProject; }
            set { SetProperty(ref addProject, value); }
        }
        /// <summary>
        /// RefVM maps user type and status to this: "0"/"3" with status "2" gives "2", "1" with
        /// status "3" or "4" gives that status, "2" with status "6" or "7" gives that status,
        /// anything else "0".
        /// </summary>
        private string versFlag;
        public string VersFlag
        {
            get { return versFlag; }
            set { SetProperty(ref versFlag, value); }
        }
        private string edit0;
        public string Edit0
        {
            get { return edit0; }
            set { SetProperty(ref edit0, value); }
        }
        private string edit1;
        public string Edit1
        {
            get { return edit1; }
            set { SetProperty(ref edit1, value); }
        }
        private string detailType;
        public string DetailType
        {
            get { return detailType; }
            set { SetProperty(ref detailType, value); }
        }
        /// <summary>
        /// The constructor sets this to "1" for user type "9" and "0" for everyone else.
        /// </summary>
        private string editMsg;
        public string EditMsg
        {
            get { return editMsg; }
            set { SetProperty(ref editMsg, value); }
        }
        private int switched;
        public int Switched
        {
            get { return switched; }
            set { SetProperty(ref switched, value); }
        }
        /// <summary>
        /// Copied once from LoginInfo.CurrentUser in the constructor; every permission branch
        /// compares it as a string against "0", "1", "2", "3" or "9".
        /// </summary>
        private string userType;
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }
        private int loading;
        public int Loading
        {
            get { return loading; }
            set { SetProperty(ref loading, value); }
        }
        private Factory myFactory;
        public Factory MyFactory
        {
            get { return myFactory; }
            set { SetProperty(ref myFactory, value); }
        }
        /// <summary>
        /// Related orders shown in the list: test orders, rework orders, split orders and, when any
        /// exist, the original order; built and numbered by GetDetail.
        /// </summary>
        private OrderReturn[] myReturn;
        public OrderReturn[] MyReturn
        {
            get { return myReturn; }
            set { SetProperty(ref myReturn, value); }
        }
        /// <summary>
        /// Taken as they are from the order's param_guan and param_zz by GetDetail.
        /// </summary>
        private CommonMsg myGuan;
        public CommonMsg MyGuan
        {
            get { return myGuan; }
            set { SetProperty(ref myGuan, value); }
        }
        private CommonMsg myZz;
        public CommonMsg MyZz
        {
            get { return myZz; }
            set { SetProperty(ref myZz, value); }
        }
        private UserInfo myOperator;
        public UserInfo MyOperator
        {
            get { return myOperator; }
            set { SetProperty(ref myOperator, value); }
        }
        private int isDesign;
        public int IsDesign
        {
            get { return isDesign; }
            set { SetProperty(ref isDesign, value); }
        }
        private string tabName1;
        public string TabName1
        {
            get { return tabName1; }
            set { SetProperty(ref tabName1, value); }
        }
        private string tabName2;
        public string TabName2
        {
            get { return tabName2; }
            set { SetProperty(ref tabName2, value); }
        }

        private string tabName3;
        public string TabName3
        {
            get { return tabName3; }
            set { SetProperty(ref tabName3, value); }
        }
        public event JtSetDelegate JtSet;
        public delegate void JtSetDelegate(string jtValue);
        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        private string selName;
        public string SelName
        {
            get { return selName; }
            set { SetProperty(ref selName, value); }
        }
        public int OpenWin { get; set; }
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
        /// <summary>
        /// Reset to 0 by RefVM on every load.
        /// </summary>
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
        private AuditInfo myAuditInfo;
        public AuditInfo MyAuditInfo
        {
            get { return myAuditInfo; }
            set { SetProperty(ref myAuditInfo, value); }
        }
        /// <summary>
        /// Starts as "固定修复" in RefVM and is overwritten with each project's top_str in GetDetail,
        /// so the last project wins; CollectMate stamps this value on every material it creates.
        /// </summary>
        private string cateName;
        public string CateName
        {
            get { return cateName; }
            set { SetProperty(ref cateName, value); }
        }
        /// <summary>
        /// Two display strings, index 0 for the AB group and index 1 for the CD group, each a
        /// comma-joined tooth list; GetDetail rebuilds both from jtB0 at the end of every
        /// successful load.
        /// </summary>
        List<string> jtB0Dis;
        public List<string> JtB0Dis
        {
            get { return jtB0Dis; }
            set { SetProperty(ref jtB0Dis, value); }
        }
        /// <summary>
        /// Same layout as JtB0Dis but built from jtB1.
        /// </summary>
        List<string> jtB1Dis;
        public List<string> JtB1Dis
        {
            get { return jtB1Dis; }
            set { SetProperty(ref jtB1Dis, value); }
        }

        /// <summary>
        /// Tooth codes per group with exactly the keys "AB" and "CD": jtB1 collects teeth of type
        /// "2" projects and jtB0 all others. GetDetail indexes both keys directly, so any
        /// replacement dictionary passed to SetJtB must carry both.
        /// </summary>
        public Dictionary<string, ArrayList> jtB1;
        public Dictionary<string, ArrayList> jtB0;
        public TextBlock lastT;

        /// <summary>
        /// 待审核订单ID
        /// </summary>
        public string OId { get; set; }

        /// <summary>
        /// 订单ID
        /// </summary>
        public string OrderId { get; set; }

        /// <summary>
        /// 能否审核
        /// </summary>
        private int projectFlag;  //审核权限标志

        /// <summary>
        /// Set to 1 by RefVM at the start of every load.
        /// </summary>
        public int ProjectFlag
        {
            set
            {
                SetProperty(ref this.projectFlag, value);
            }
            get
            {
                return this.projectFlag;
            }
        }

        /// <summary>
        /// Snapshot of the server's edit time for this order; CheckFlict compares it with a fresh
        /// value to detect changes made elsewhere since the window opened or since this window's
        /// last write.
        /// </summary>
        private int editTime;
        public int EditTime
        {
            get { return editTime; }
            set { SetProperty(ref editTime, value); }            
        }
        /// <summary>
        /// CbCT文件
        /// </summary>
        private File[] fileCbct;

        /// <summary>
        /// Each file list is replaced, not edited in place: UpFile, SaveFile and MovePic assign the
        /// array returned by Append or Remove back through the setter so that SetProperty can
        /// notify the view.
        /// </summary>
        public File[] FileCbct
        {
            set
            {
                SetProperty(ref this.fileCbct, value);
            }
            get
            {
                return this.fileCbct;
            }
        }

        /// <summary>
        /// 口扫数据
        /// </summary>
        private File[] fileKs;

        public File[] FileKs
        {
            set
            {
                SetProperty(ref this.fileKs, value);
            }
            get
            {
                return this.fileKs;
            }
        }

        /// <summary>
        /// 相关照片
        /// </summary>
        private File[] fileBs;

        public File[] FileBs
        {
            set
            {
                SetProperty(ref this.fileBs, value);
            }
            get
            {
                return this.fileBs;
            }
        }

        /// <summary>
        /// 其他文件
        /// </summary>
        private File[] fileQt;

        public File[] FileQt
        {
            set
            {
                SetProperty(ref this.fileQt, value);
            }
            get
            {
                return this.fileQt;
            }
        }

        /// <summary>
        /// 设计资料
        /// </summary>
        private File[] fileDs;

        public File[] FileDs
        {
            set
            {
                SetProperty(ref this.fileDs, value);
            }
            get
            {
                return this.fileDs;
            }
        }

        /// <summary>
        /// Working copy of the order's editable form; RefVM creates a new one on each load, and a
        /// null patient_name is what tells GetDetail to fill it from the server.
        /// </summary>
        private OrderSubmit orderSaveTmp;
        public OrderSubmit OrderSaveTmp
        {
            get { return orderSaveTmp; }
            set { SetProperty(ref orderSaveTmp, value); }
        }

        /// <summary>
        /// Assigned from OrderSaveTmp only while it is null (in RefVM and GetClinic), so the first
        /// load makes both names refer to the same object and later loads leave it as it is.
        /// </summary>
        private OrderSubmit orderSave;
        public OrderSubmit OrderSave
        {
            get { return orderSave; }
            set { SetProperty(ref orderSave, value); }
        }

        /// <summary>
        /// The order exactly as the server returned it, replaced on every successful GetDetail.
        /// </summary>
        private OrderDet orderUpdate;
        public OrderDet OrderUpdate
        {
            get { return orderUpdate; }
            set { SetProperty(ref orderUpdate, value); }
        }

        public CateGory[] MyCat { get; set; }

        /// <summary>
        /// b1所关联的诊所
        /// </summary>
        private AuditInfo[] clinics;
        /// <summary>
        /// Up to ten clinics returned by GetClinic when searching by the order's clinic name.
        /// </summary>
        public AuditInfo[] Clinics
        {
            get { return clinics; }
            set { SetProperty(ref clinics, value); }
        }

        /// <summary>
        /// 该设计能选择的审核的设计师
        /// </summary>
        private UserInfo[] auditors;

        /// <summary>
        /// Filled only for user type "9", with up to 1000 users, by GetUserList.
        /// </summary>
        public UserInfo[] Auditors
        {
            set
            {
                SetProperty(ref this.auditors, value);
            }
            get
            {
                return this.auditors;
            }
        }

        private Material[] jt0Mate;

        /// <summary>
        /// Material rows for the group whose jtValue is "0"; RefVM resets it to an empty array and
        /// GetDetail fills it from the projects not of type "2".
        /// </summary>
        public Material[] Jt0Mate
        {
            set
            {
                SetProperty(ref this.jt0Mate, value);
            }
            get
            {
                return this.jt0Mate;
            }
        }
        /// <summary>
        /// 材料
        /// </summary>
        private Material[] jt1Mate;

        /// <summary>
        /// Material rows for the group whose jtValue is "1", filled from projects of type "2".
        /// CollectMate picks this array for jtValue "1" and the other one for anything else, while
        /// SetMat picks Jt0Mate for "0" and this one for anything else.
        /// </summary>
        public Material[] Jt1Mate
        {
            set
            {
                SetProperty(ref this.jt1Mate, value);
            }
            get
            {
                return this.jt1Mate;
            }
        }
        public ICommand MyChange { get; set; }
        /// <summary>
        /// Single entry point for the window's buttons; OnCmd dispatches on the sender's Name
        /// property.
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }
        public DelegateCommand<object> MyImg { get; set; }
        public DelegateCommand<object> SendFile { get; set; }

        /// <summary>
        /// 窗体类用于获取当前窗体的实体
        /// </summary>
        public object myPageM;

        /// <summary>
        /// Main Window
        /// </summary>
        public object myPage;
        /// <summary>
        /// Gate for material edits: 1 from construction until RefVM finishes a successful load,
        /// then 0. CollectMate only runs when it is 0 and SetMat returns while it is 1, so the
        /// view's events fired during loading leave the arrays alone.
        /// </summary>
        public int RecoverFlag = 1;

        public OrderTDetailViewModel(string _OId, string _DetailType, string _OrderId)
        {
            // Defaults are assigned before any request starts, so the view has values to bind to
            // while RefVM is still loading.
            Loading = 1;
            Askbtn = "设为待问";
            UserType = LoginInfo.CurrentUser.UserType;
            OId = _OId;
            OrderId = _OrderId;
            DetailType = _DetailType;
            NeedUp = 0;
            OpenWin = 0;
            RetIndex = 1;
            IsDesign = 0;
            EditMsg = "0";
            Switched = 0;
            Edit0 = "0";
            Edit1 = "0";
            RetCan = "0";
            RevokeCan = "0";
            TestCan = "0";
            PrintFlag = "0";
            PlatType = "0";
            MyHeight = 350;
            // Both dictionaries must exist with both keys before GetDetail runs, because it adds
            // to jtB0["AB"], jtB1["CD"] and so on without checking.
            jtB1 = new Dictionary<string, System.Collections.ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            jtB0 = new Dictionary<string, System.Collections.ArrayList> { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            // Two empty entries give the view indexes 0 and 1 before the first load replaces them.
            JtB0Dis = new List<string> { "", "" };
            JtB1Dis = new List<string> { "", "" };

            // Loading starts here: RefVM calls GetDetail and then works out the flags, RetType and
            // VersFlag from the result.
            FunctionHelp.InvokeAsyncMethod(RefVM);
            // Only user type "9" can pick auditors, so only that user loads the auditor list and
            // gets EditMsg "1".
            if (UserType == "9")
            {
                FunctionHelp.InvokeAsyncMethod(GetUserList);
                EditMsg = "1";
            }
            MyImg = new DelegateCommand<object>(OnImg);
            MyCmd = new DelegateCommand<object>(OnCmd);
            SendFile = new DelegateCommand<object>(UpFile);
            MyEscape = new DelegateCommand<object>(OnEscape);

            FunctionHelp.InvokeAsyncMethod(GetcommonMsg);
            // Taken after the load has been started, so later writes compare the server's edit
            // time against this value.
            EditTime = GetEditTime();
        }

        /// <summary>
        /// Starts RefVM again and hands back "" at once, without waiting for or passing on RefVM's
        /// own result.
        /// </summary>
        public async Task<string> RefVMAsync()
        {
            FunctionHelp.InvokeAsyncMethod(RefVM);
            return "";
        }

        /// <summary>
        /// Asks the server to recall this order by OId and shows the message returned. A successful
        /// code replaces the server's message with a fixed success text, an exception becomes an
        /// error Result, and the method reports true only when the final code is exactly 1.
        /// </summary>
        public bool Revoke()
        {
            ErrMsg = "";
            HttpValid.Init();
            string Url = "/api/recall/recallOrder";
            int timeout = 30;
            string[] postName = { "id" };
            string[] postValue = { OId };
            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "召回成功！";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("召回失败！" + error.Message);
            }
            FunctionHelp.ShowMsgBox(result.msg, 2);
            return (result.code == 1);
        }

        /// <summary>
        /// Rebuilds all load-time state. A new OrderSaveTmp with clinic_id "0" and empty material
        /// arrays guarantees that GetDetail takes its fill-from-server branch, and only after that
        /// succeeds are the flags derived and RecoverFlag cleared.
        /// </summary>
        public async Task<string> RefVM()
        {
            ProjectFlag = 1;
            ClinicIdx = 0;
            OrderSaveTmp = new OrderSubmit();
            OrderSaveTmp.clinic_id = "0";
            Jt0Mate = new Material[] { };
            Jt1Mate = new Material[] { };
            SelName = "清 空";
            CateName = "固定修复";
            Designor = "待指定";
            string ret = await GetDetail();
            // A failed load, or an order that came back null, returns here with RecoverFlag still
            // at its earlier value (1 on the first load), so material edits stay blocked.
            if (ret != "" || OrderUpdate == null)
            {
                return ret;
            }
            ShowCompany = 0;
            // Import and company blocks are shown for fid "12" to anyone but user type "1", and
            // always for user type "9"; in every other case delegated orders still show the
            // company.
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
            // Status "10" and status "11" take their return reason from different fields; other
            // statuses leave ReturnInfor unchanged.
            if (OrderUpdate.status == "10")
            {
                ReturnInfor = "退单原因：" + OrderUpdate.return_design;
            }
            if (OrderUpdate.status == "11")
            {
                ReturnInfor = "退单原因：" + OrderUpdate.return_factory;
            }
            if (OrderUpdate.is_ask == "1")
            {
                Askbtn = "取消待问";
            }
            ShowUrgent = OrderUpdate.is_urgent;
            // An order without a colour shows "无" instead of an empty field.
            if (string.IsNullOrEmpty(OrderSaveTmp.color))
            {
                OrderSaveTmp.color = "无";
            }

            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;
            }
            // Example: is_return "0" and type "1" give "(正做件—全流程" followed by whatever GetTestName
            // returns for the test fields, then ")"; is_return "1" and type "2" give "(返工件—仅设计…)".
            RetType = "(" + (OrderUpdate.is_return == "0" ? "正做" : "返工") + "件—" + (OrderUpdate.type == "1" ? "全流程" : "仅设计") + FunctionHelp.GetTestName(OrderUpdate.is_test, OrderUpdate.is_testr, "—") + ")";
            // From here on CollectMate and SetMat accept changes from the view.
            RecoverFlag = 0;
            // AddProject uses OrderSave's status, which is the same object as OrderSaveTmp on the
            // first load.
            if (UserType == "9" || ((UserType == "0" || UserType == "3") && OrderSave.status == "2"))
            {
                AddProject = "1";
            }
            else
            {
                AddProject = "0";
            }

            // Example: user type "1" with status "4" gives VersFlag "4", while the same user with
            // status "6" keeps "0".
            VersFlag = "0";
            if (UserType == "0" || UserType == "3")
            {
                if (OrderSave.status == "2")
                {
                    VersFlag = "2";
                }
            }
            if (UserType == "1")
            {
                if (OrderSave.status == "3" || OrderSave.status == "4")
                {
                    VersFlag = OrderSave.status;
                }
            }
            if (UserType == "2")
            {
                if (OrderSave.status == "7")
                {
                    VersFlag = "7";
                }
                if (OrderSave.status == "6")
                {
                    VersFlag = "6";
                }
            }
            return "";
        }

        /// <summary>
        /// Uploads one file chosen by the user and attaches it to one of the five file lists named
        /// by the command parameter ("cbct", "des", "ks", "bs" or "qt"). The patient name is
        /// required first because it becomes part of the stored file name; after a successful
        /// upload the full id list of that category is posted through SaveFile.
        /// </summary>
        public void UpFile(object cmdParams)
        {

            if (string.IsNullOrEmpty(orderUpdate.patient_name))
            {
                FunctionHelp.ShowMsgBox("请先输入患者姓名！", 2);
                return;
            }

            ExCommandParameter exCommandParameter = (ExCommandParameter)cmdParams;

            string path = string.Empty;
            var openFileDialog = new OpenFileDialog();
            bool? result = openFileDialog.ShowDialog();
            // A cancelled or closed dialog returns without any request.
            if (result != true)
            {
                return;
            }

            path = openFileDialog.FileName;
            string exName = System.IO.Path.GetExtension(path);
            string fileType= exCommandParameter.Parameter.ToString();
            string Url = "/api/common/upload";
            int timeout = 30;

            // Uploads are stored in one server folder per calendar day, for example "order/"
            // followed by the current date as yyyy-MM-dd.
            string serverPath = "order/" + System.DateTime.Now.ToString("yyyy-MM-dd");

            string newName = string.Empty;
            // Name prefix by category; "qt" and any other value get no prefix, so their names
            // start with the patient name.
            switch (fileType)
            {
                case "cbct":
                    newName = "CbCT-";
                    break;
                case "des":
                    newName = "设计资料-";
                    break;
                case "ks":
                    newName = "口扫数据-";
                    break;
                case "bs":
                    newName = "相关照片-";
                    break;
                default:
                    break;
            }
            // Example: type "cbct", patient "P", uploaded at 14:05:09 from a .zip file gives
            // "CbCT-P(140509).zip".
            newName += orderUpdate.patient_name + "(" + System.DateTime.Now.ToString("HHmmss") + ")" + exName;

            string parm = "?serverPath=" + serverPath + "&name=" + newName + "";
            try
            {
                // An empty reply from FunctionHelp.UpFile means nothing is added and nothing is
                // posted.
                string rtn = FunctionHelp.UpFile(Url + parm, path, newName, timeout, myPage);
                if (rtn != "")
                {
                    Result result2 = JsonConvert.DeserializeObject<Result>(rtn);
                    // result.data arrives untyped, so it is serialized and deserialized again to
                    // obtain a File.
                    File file = JsonConvert.DeserializeObject<File>(JsonConvert.SerializeObject(result2.data));

                    switch (fileType)
                    {
                        case "cbct":
                            FileCbct = FileCbct.Append(file);
                            break;
                        case "des":
                            FileDs = FileDs.Append(file);
                            break;
                        case "ks":
                            FileKs = FileKs.Append(file);
                            break;
                        case "bs":
                            FileBs = FileBs.Append(file);
                            break;
                        case "qt":
                            FileQt = FileQt.Append(file);
                            break;
                        default:
                            break;
                    }
                    // An empty fileId makes SaveFile post the category's current id list, which
                    // now includes the new file.
                    SaveFile(fileType, "");
                }

            }
            catch (Exception e)
            {
                Result.Error("上传失败！" + e.Message);
            }
        }

        /// <summary>
        /// Posts the given text as the whole file_ks value (index 11 in EditSingle's field table);
        /// it does not touch the FileKs array.
        /// </summary>
        public void SaveKs(string fileId)
        {
            string[] args = new string[] { fileId };
            EditSingle(11, args);
        }

        /// <summary>
        /// Posts a category's file ids as one comma-separated field through EditSingle. fileType
        /// chooses the array and the field index (cbct 10, ks 11, bs 12, des 13, qt 16). fileId
        /// chooses the action: "" posts the list as it is, "-id" leaves that id out and removes the
        /// file from the array, and any other value is added to the posted list only.
        /// </summary>
        private void SaveFile(string fileType, string fileId)
        {
            File[] myFiles = null;
            int idx = 10;
            switch (fileType)
            {
                case "cbct":
                    myFiles = FileCbct;
                    idx = 10;
                    break;
                case "des":
                    idx = 13;
                    myFiles = FileDs;
                    break;
                case "ks":
                    idx = 11;
                    myFiles = FileKs;
                    break;
                case "bs":
                    idx = 12;
                    myFiles = FileBs;
                    break;
                case "qt":
                    idx = 16;
                    myFiles = FileQt;
                    break;
                default:
                    break;
            }
            StringBuilder sb = new StringBuilder();
            File del = null;
            // Example: files with ids 5 and 7 and fileId "-7" post "5" and drop file 7 from the
            // array; fileId "9" posts "5,7,9" and leaves the array unchanged.
            foreach (File item in myFiles)
            {
                // A leading "-" marks a delete; every dash is stripped before comparing with the
                // file id.
                if (fileId.IndexOf("-") == 0 && fileId.Replace("-", "") == item.id)
                {
                    del = item;
                }
                else
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(",");
                    }
                    sb.Append(item.id);
                }
            }
            // The array is updated only for deletes, so the view drops the file at once; additions
            // through fileId show up only on the next load.
            if (fileId.IndexOf("-") == 0)
            {
                switch (fileType)
                {
                    case "cbct":
                        FileCbct = FileCbct.Remove(del);
                        break;
                    case "des":
                        FileDs = FileDs.Remove(del);
                        break;
                    case "ks":
                        FileKs = FileKs.Remove(del);
                        break;
                    case "bs":
                        FileBs = FileBs.Remove(del);
                        break;
                    case "qt":
                        FileQt = FileQt.Remove(del);
                        break;
                    default:
                        break;
                }
            }
            else if (fileId != "")
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append(fileId);
            }

            string[] args = new string[] { sb.ToString() };
            EditSingle(idx, args);
        }

        /// <summary>
        /// Deletes only when the confirmation returns true; a dismissed dialog (null) counts as no.
        /// </summary>
        private void DelFile(ExCommandParameter exc, string fileType, string id)
        {
            if (FunctionHelp.showConfirm("确定要删除该记录吗?", exc.Sender).GetValueOrDefault())
            {
                SaveFile(fileType, id);
            }
        }

        /// <summary>
        /// 分离订单
        /// </summary>
        /// <param name="pid">ID</param>
        public void SplitOrder(string pid)
        {
            // Asks the server to split the order given by pid and shows the result message; the
            // view is not reloaded here.
            ErrMsg = "";
            HttpValid.Init();
            string Url = "/pc/audit/splitorder";
            int timeout = 30;
            string[] postName = { "id" };
            string[] postValue = { pid };
            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "分离成功！";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("分离失败！" + error.Message);
            }
            FunctionHelp.ShowMsgBox(result.msg, 2);
        }
        /// <summary>
        /// Loads the order and turns it into view state. If the server answers code 0 it retries
        /// with other detail types, then fills the order, people, related-order list and files; on
        /// a fresh OrderSaveTmp it also rebuilds teeth and materials from the projects. It returns
        /// "" on success and the server's message when the final code is 0.
        /// </summary>
        public async Task<string> GetDetail()
        {
            ErrMsg = "";
            
            HttpValid.Init();

            string Url = "/api/order/getDetail";
            int timeout = 30;
            string[] postName = { "id", "type" };
            string[] postValue = { OId.ToString(), DetailType };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;

            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    // Fallback order of detail types: DetailType "1" tries 1, then 3, then 2; "2"
                    // tries 2 then 3; "3" tries only 3. Each retry replaces result, so only the
                    // last answer counts.
                    if (result.code == 0 && DetailType != "3")
                    {
                        postValue[1] = "3";
                        postData = FunctionHelp.f_get_postbody(postName, postValue);
                        result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                        if (result.code == 0 && DetailType != "2")
                        {
                            postValue[1] = "2";
                            postData = FunctionHelp.f_get_postbody(postName, postValue);
                            result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                        }
                    }
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string data = JsonConvert.SerializeObject(result.data);
                        OrderUpdate = JsonConvert.DeserializeObject<OrderDet>(data);
                        // A null order returns "" without error, and RefVM stops on the null
                        // OrderUpdate.
                        if (OrderUpdate==null)
                        {
                            return "";
                        }
                        // SaveAudit posts sid, so an empty value is replaced with "0".
                        if (string.IsNullOrEmpty(OrderUpdate.sid))
                        {
                            OrderUpdate.sid = "0";
                        }
                        MyUserInfo = OrderUpdate.user;

                        if (MyUserInfo != null)
                        {
                            // Turns the stored scan platform codes into display text using the
                            // "ks_set" dictionary.
                            if (!string.IsNullOrEmpty(MyUserInfo.scan_platform))
                            {
                                DictData[] myDics = Common.GetDictData("ks_set");
                                MyUserInfo.scan_platform = Common.DataString(MyUserInfo.scan_platform, myDics);
                            }
                            
                        }
                        
                        MyDesInfo = OrderUpdate.design;

                        MyFactory = OrderUpdate.factory;

                        MyOperator = OrderUpdate.operater;

                        MyAuditInfo = OrderUpdate.auditer;

                        MyGuan = OrderUpdate.param_guan;
                        MyZz = OrderUpdate.param_zz;
                        // Keeps the first ten characters, the date part; a non-empty value shorter
                        // than that makes Substring throw, which the catch below turns into an
                        // error result.
                        if (!string.IsNullOrEmpty(OrderUpdate.return_raw))
                        {
                            OrderUpdate.return_raw = OrderUpdate.return_raw.Substring(0, 10);
                        }
                        //加载试回数据
                        MyReturn = OrderUpdate.test_order;
                        if (MyReturn != null)
                        {
                            for (int i = 0; i < MyReturn.Length; i++)
                            {
                                MyReturn[i].txt = "查询试回订单";
                            }
                        }
                        else
                        {
                            MyReturn = new OrderReturn[] { };
                        }

                        OrderReturn[] retmp = OrderUpdate.return_order;
                        if (retmp != null)
                        {
                            //返工
                            for (int i = 0; i < retmp.Length; i++)
                            {
                                retmp[i].txt = "查询返工订单";
                            }
                            // Test and rework orders are merged and ordered by their create_time
                            // strings, largest first.
                            MyReturn = MyReturn.Append(retmp).OrderByDescending(i => i.create_time).ToArray();
                        }

                        OrderReturn[] retmp2 = OrderUpdate.split_order;

                        if (retmp2 != null)
                        {
                            // Walks backwards because RemoveAt shrinks the array; the order being
                            // viewed is removed from its own split list and the rest get the split
                            // label.
                            for (int i = retmp2.Length-1; i>=0 ; i--)
                            { 
                                if (retmp2[i].id != OrderUpdate.id)
                                {
                                    retmp2[i].txt = "查询分割订单";
                                }
                                else
                                {
                                    retmp2 = retmp2.RemoveAt(i);
                                }
                                
                            }

                            MyReturn = MyReturn.Append(retmp2).OrderByDescending(i => i.create_time).ToArray();
                        }

                        // Numbers entries from the top: with three entries cs becomes 4, 3 and 2,
                        // which leaves 1 for the original order appended below. The order being
                        // viewed gets self 1 and its label switches from "查询" to "当前".
                        for (int i = 0; i < MyReturn.Length; i++)
                        {
                            MyReturn[i].cs = MyReturn.Length - i + 1;
                            MyReturn[i].create_time = MyReturn[i].create_time.Substring(0, 10);
                            MyReturn[i].self = (MyReturn[i].id == OrderUpdate.id) ? 1 : 0;
                            if (MyReturn[i].self == 1)
                            {
                                MyReturn[i].txt = MyReturn[i].txt.Replace("查询", "当前");
                            }
                        }
                        //增加原始订单
                        if (MyReturn.Length != 0)
                        {
                            MyReturn = MyReturn.Append(
                        new OrderReturn()
                        {
                            id = OrderUpdate.is_testr,
                            create_time = OrderUpdate.return_raw,
                            order = "",
                            txt = "查询原始订单",
                            cs = 1,
                            self = 0
                        }
                        );
                        }
                        if (MyOperator != null)
                        {
                            // Display fallbacks: an operator without a nickname shows the company,
                            // and the name gains the mobile number in brackets, so name "N" with
                            // mobile "M" becomes "N(M)". OrderUpdate is deserialized anew on each
                            // load, so the suffix is added only once per copy.
                            MyOperator.nick_name = string.IsNullOrEmpty(MyOperator.nick_name) ? MyOperator.company : MyOperator.nick_name;
                            MyOperator.name = MyOperator.name + "(" + MyOperator.mobile + ")";
                        }
                        if (MyUserInfo != null)
                        {
                            MyUserInfo.nick_name = string.IsNullOrEmpty(MyUserInfo.nick_name) ? MyUserInfo.company : MyUserInfo.nick_name;
                        }

                        // A null patient_name means RefVM has just created OrderSaveTmp; later
                        // calls, such as the reload after EditSingle changes fid, skip this block
                        // and keep the teeth and materials the user has been editing.
                        if (OrderSaveTmp.patient_name == null)
                        {
                            FileCbct = orderUpdate.file_cbct;
                            FileDs = orderUpdate.file_ds;
                            FileBs = orderUpdate.file_bs;
                            FileQt = orderUpdate.file_qt;
                            foreach (File item in orderUpdate.file_ks)
                            {
                                // Scan files whose name contains neither "口扫" nor a dot get a
                                // readable name, e.g. name "s" with id "42" becomes "口扫数据-s(42)".
                                if (item.name.IndexOf("口扫") < 0 && item.name.IndexOf(".") < 0)
                                {
                                    item.name = "口扫数据-" + item.name + "(" + item.id + ")";
                                }
                            }
                            FileKs = orderUpdate.file_ks;
                            // Keeps the "0" set by RefVM when the order has no user.
                            OrderSaveTmp.clinic_id = orderUpdate.user?.id ?? OrderSaveTmp.clinic_id;
                            OrderSaveTmp.sid = OrderUpdate.sid;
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
                            OrderSaveTmp.is_return = orderUpdate.is_return;
                            OrderSaveTmp.project = orderUpdate.project;

                            // Both flags start at 0; SortPos only merges positions when one of
                            // them is "1", so positions built from this value are simply sorted.
                            Hashtable kqFlag = new Hashtable();
                            kqFlag.Add("AB", 0);
                            kqFlag.Add("CD", 0);
                            OrderSaveTmp.kqFlagHt = FunctionHelp.SerializeObject(kqFlag);
                            Material[] myres = null;
                            //设置牙位

                            var Jt1Len = OrderSaveTmp.jt1Mate == null ? 0 : OrderSaveTmp.jt1Mate.Length;
                            var Jt0Len = OrderSaveTmp.jt0Mate == null ? 0 : OrderSaveTmp.jt0Mate.Length;
                            Dictionary<string, ArrayList> jtArr = null;
                            // Projects of type "2" go to jtB1/jt1Mate and switch CateName from
                            // "固定修复" to "种植修复"; all other projects go to jtB0/jt0Mate.
                            foreach (Project projectItem in OrderSaveTmp.project)
                            {
                                if (projectItem.type == "2")
                                {
                                    jtArr = jtB1;
                                    myres = OrderSaveTmp.jt1Mate;
                                    if (CateName == "固定修复")
                                    {
                                        CateName = "种植修复";
                                    }
                                    //种植没有地屏幕
                                    MyHeight = 290;
                                }
                                else
                                {
                                    jtArr = jtB0;
                                    myres = OrderSaveTmp.jt0Mate;
                                    //正畸
                                    if (!string.IsNullOrEmpty(projectItem.system_zz) && string.IsNullOrEmpty(SystemXh))
                                    {
                                        SystemXh = projectItem.system_zz;
                                    }
                                }
                                if (myres == null)
                                {
                                    myres = new Material[] { };
                                }
                                // Any chi_type other than "1" or "0", including an empty one, has
                                // its comma list compressed into ranges by LgDis before the teeth
                                // are collected.
                                if (projectItem.chi_type != "1" && projectItem.chi_type != "0")
                                {
                                    projectItem.tooth = LgDis(projectItem.tooth);
                                }
                                // Each tooth goes to the "AB" bin when its first letter is A or B
                                // and to "CD" otherwise, skipping repeats: "A3" goes to AB, "C5"
                                // to CD, and a whole range such as "A1-A3" is filed under its
                                // first letter as one entry.
                                foreach (string item in FunctionHelp.f_split(projectItem.tooth, ","))
                                {
                                    string bin = ("AB".IndexOf(item.Substring(0, 1)) == -1) ? "CD" : "AB";
                                    if (!jtArr[bin].Contains(item))
                                    {
                                        jtArr[bin].Add(item);
                                    }
                                }
                                // A missing chi_type is inferred: "2" when the tooth text has a
                                // dash after its first character, otherwise "1".
                                if (string.IsNullOrEmpty(projectItem.chi_type))
                                {
                                    projectItem.chi_type = (projectItem.tooth.IndexOf("-") > 0) ? "2" : "1";
                                }
                                // A project of top_cate "4" joins category "2" when the order also
                                // has a project of top_cate "2"; every other project keeps its own
                                // top_cate as top_str.
                                if (string.IsNullOrEmpty(projectItem.top_str))
                                {
                                    //2020-9-25 是畸形肌功能,将ABCD移到一起
                                    if (projectItem.top_cate == "4")
                                    {
                                        if (OrderSaveTmp.project.FindFirst(Project => Project.top_cate == "2") != null)
                                        {
                                            projectItem.top_str = "2";
                                        }
                                        else
                                        {
                                            projectItem.top_str = projectItem.top_cate;
                                        }
                                    }
                                    else
                                    {
                                        projectItem.top_str = projectItem.top_cate;
                                    }
                                    
                                }
                                CateName = projectItem.top_str;
                                // One material per project; "pro" plus the project id keeps these
                                // uniid values apart from the time-based ones CollectMate creates,
                                // and a num that is not an integer makes Int32.Parse throw into
                                // the outer catch.
                                myres = myres.Append(new Material()
                                {
                                    id = projectItem.pid,
                                    uniid = "pro" + projectItem.id,
                                    proid = projectItem.id,
                                    Pos = FunctionHelp.lgDis(projectItem.tooth,projectItem.type),
                                    GoodsName = projectItem.title,
                                    GoodsNum = Int32.Parse(projectItem.num),
                                    chi_type = projectItem.chi_type,
                                    JtPlat = projectItem.system_zz,
                                    JtModel = projectItem.system_xh,
                                    exclude = projectItem.exclude,
                                    is_compensate = "0",
                                    top_cate = projectItem.top_str
                                });
                                // Storing the array back is what lets the next project of the same
                                // group keep appending to it.
                                if (projectItem.type == "2")
                                {
                                    jtB1 = jtArr;
                                    if (Jt1Len == 0)
                                    {
                                        OrderSaveTmp.jt1Mate = myres;
                                    }
                                }
                                else
                                {
                                    jtB0 = jtArr;
                                    if (Jt0Len == 0)
                                    {
                                        OrderSaveTmp.jt0Mate = myres;
                                    }
                                }
                            }
                            //种植没有地屏幕
                            if (MyHeight == 290 && !string.IsNullOrEmpty(SystemXh))
                            {
                                SystemXh = "";
                            }
                            
                            // Stored as the JSON of jtB0, a semicolon, then the JSON of jtB1.
                            OrderSaveTmp.toothes = FunctionHelp.SerializeObject(jtB0) + ";" + FunctionHelp.SerializeObject(jtB1);
                            OrderSaveTmp.cate_name = orderUpdate.pro_types;
                            OrderSaveTmp.file_cbct = orderUpdate.file_cbct;
                            OrderSaveTmp.file_ds = orderUpdate.file_ds;
                            OrderSaveTmp.file_ks = orderUpdate.file_ks;
                            OrderSaveTmp.file_bs = orderUpdate.file_bs;
                            OrderSaveTmp.color = orderUpdate.color;
                            OrderSaveTmp.clinic_name = orderUpdate.user?.nick_name ?? "";
                            Jt0Mate = OrderSaveTmp.jt0Mate;
                            Jt1Mate = OrderSaveTmp.jt1Mate;
                        }
                        // Rebuilt on every successful load, even when the block above was skipped.
                        JtB0Dis = new List<string> {
                            FunctionHelp.ArrToStr(jtB0["AB"], ","),
                             FunctionHelp.ArrToStr(jtB0["CD"], ",")
                        };
                        JtB1Dis = new List<string> {
                            FunctionHelp.ArrToStr(jtB1["AB"], ","),
                             FunctionHelp.ArrToStr(jtB1["CD"], ",")
                        };
                        OrderSaveTmp.status = orderUpdate.status;
                        OrderSaveTmp.illegal_design = orderUpdate.illegal_design;
                        // The raw codes copied above are replaced with display text: sex "1" shows
                        // "男" and anything else "女", type "1" shows "全流程" and anything else "仅设计".
                        OrderSaveTmp.patient_sex = (orderUpdate.patient_sex == "1") ? "男" : "女";
                        OrderSaveTmp.type = (orderUpdate.type == "1") ? "全流程" : "仅设计";
                        // Flags are worked out from the freshly loaded order, then GetClinic
                        // searches clinics by name and links OrderSave to OrderSaveTmp if it is
                        // still null.
                        checkByStatus();
                        GetClinic(OrderSaveTmp.clinic_name);
                    }
                }
            }
            catch (Exception e)
            {
                result = Result.Error("取订单详情失败！" + e.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return ErrMsg;
            }
            return "";
        }

        /// <summary>
        /// Derives RetCan, RevokeCan and TestCan from orderUpdate, the user type and which window
        /// myPage is. Revoke is allowed in statuses 3, 4, 31, 5, 6 and 7, and test in 9, 6 and 7
        /// for test orders. When myPage is null only the status is checked, because the window may
        /// not be attached yet when GetDetail runs.
        /// </summary>
        public void checkByStatus()
        {
            if (orderUpdate.type == "1")
            {
                if (UserType == "9" || UserType == "0" || UserType == "3")
                {
                    if (orderUpdate.status == "6" || orderUpdate.status == "9")
                    {
                        RetCan = "1";
                    }
                    else
                    {
                        RetCan = "0";
                    }
                }
                else
                {
                    RetCan = "0";
                }
            }
            else
            {
                RetCan = "0";
            }
            if (myPage == null)
            {
                if (orderUpdate.status == "3" || orderUpdate.status == "4" || orderUpdate.status == "31" || orderUpdate.status == "5" || orderUpdate.status == "6" || orderUpdate.status == "7")
                {
                    RevokeCan = "1";
                }
                else
                {
                    RevokeCan = "0";
                }
            }
            else if (myPage is OrderTDetail && UserType == "9" || (myPage is OrderTDetailC && UserType == "1"))
            {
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
                if (myPage == null)
                {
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
                else if (myPage is OrderTDetail && UserType == "9" || (myPage is OrderTDetailC && UserType == "0" || myPage is OrderTDetailC && UserType == "3"))
                {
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
        /// Replaces the dictionary for group 1 (jtB1) or any other flag (jtB0); JtB0Dis and JtB1Dis
        /// are only rebuilt by the next GetDetail.
        /// </summary>
        public void SetJtB(int flag, Dictionary<string, ArrayList> jtB)
        {
            if (flag == 1)
            {
                jtB1 = jtB;
            }
            else
            {
                jtB0 = jtB;
            }

        }

        #region	牙位逻辑
        /// <summary>
        /// 多牙位连续取左边
        /// </summary>
        /// <param name="myarr"></param>
        /// <param name="first"></param>
        /// <returns></returns>
        public string LgDis0(string range, ref ArrayList myarr, string first)
        {
            // Collapses the run of consecutive tooth codes containing first into one range,
            // removing each code it uses from myarr. Codes are a quadrant letter plus one digit. A
            // run that reaches position 1 crosses into the paired quadrant (A with B, C with D)
            // and continues there upward from 1. It returns range unchanged when the run is a
            // single code.
            int l_pos = 0, r_pos = 0, kq_flag = 0;
            //获取第一个数字
            string quarter = first.Substring(0, 1);
            string new1 = "";
            int i = System.Int32.Parse(first.Substring(1, 1));
            //AB最大值
            while (true)
            {
                // Walks down from first while the next lower code is in myarr; i ends at the low
                // end of the run.
                myarr.Remove(quarter + i.ToString());

                if (i == 1)
                {
                    break;
                }
                if (!myarr.Contains(quarter + (i - 1).ToString()))
                {
                    break;
                }
                i = i - 1;
            }

            // Reaching position 1 is what allows the run to continue in the paired quadrant.
            if (i == 1)
            {
                kq_flag = 1;
            }

            switch (quarter)
            {
                case "B":
                case "D":
                    if (kq_flag == 1)
                    {
                        // For B or D, the paired A or C run is walked upward from 1; if it has no
                        // code at 1, i ends at 0 and is reset so the range stays inside the own
                        // quadrant.
                        new1 = quarter == "B" ? "A" : "C"; ;
                        //C
                        i = 0;
                        //AB最大值
                        while (true)
                        {
                            myarr.Remove(new1 + i.ToString());

                            if (i == 8)
                            {
                                break;
                            }
                            if (!myarr.Contains(new1 + (i + 1).ToString()))
                            {
                                break;
                            }
                            i = i + 1;
                        }
                        if (i == 0)
                        {
                            new1 = "";
                            i = 1;
                        }
                    }
                    break;
                default:

                    break;
            }
            //切换进B区段
            l_pos = i;
            // Second pass: walks up from first while the next higher code is present; i ends at
            // the top of the run.
            i = System.Int32.Parse(first.Substring(1, 1));

            while (true)
            {
                myarr.Remove(quarter + i.ToString());

                if (i == 8)
                {
                    break;
                }
                if (!myarr.Contains(quarter + (i + 1).ToString()))
                {
                    break;
                }
                i = i + 1;
            }


            switch (quarter)
            {
                case "A":
                case "C":
                    if (kq_flag == 1)
                    {
                        // For A or C, the top just found becomes the left end and the paired B or
                        // D quadrant supplies the right end, walked upward from 1.
                        l_pos = i;
                        new1 = quarter == "A" ? "B" : "D";
                        //C
                        i = 0;
                        //AB最大值
                        while (true)
                        {
                            myarr.Remove(new1 + i.ToString());

                            if (i == 8)
                            {
                                break;
                            }
                            if (!myarr.Contains(new1 + (i + 1).ToString()))
                            {
                                break;
                            }
                            i = i + 1;
                        }
                        if (i == 0)
                        {
                            new1 = "";
                            i = 1;
                        }
                    }
                    break;
                default:

                    break;
            }
            //切换进B区段
            r_pos = i;
            // Examples: "A3" alone returns range unchanged; "B2,B3" gives "B2-B3"; "A1,A2,A3"
            // gives "A3-A1"; "A1,A2,B1,B2" gives "A2-B2".
            if ((new1 == "" ? quarter : new1) + l_pos.ToString() == (quarter + r_pos.ToString()))
            {
                return range;
            }
            else
            {
                if (quarter == "A" || quarter == "C")
                {
                    return (quarter) + l_pos.ToString() + "-" + (new1 == "" ? quarter : new1) + r_pos.ToString();
                }
                else
                {
                    return (new1 == "" ? quarter : new1) + l_pos.ToString() + "-" + (quarter) + r_pos.ToString();
                }
            }
        }

        /// <summary>
        /// Turns a comma list of teeth into ranges where runs exist. Text that already has a dash,
        /// or has no comma, is returned as is. One run is built from the first code and the codes
        /// FunctionHelp.splitA yields for it are cut from the list. When codes remain and the
        /// groups are mixed, up to two more runs are tried from the last remaining code, so runs on
        /// the AB and CD sides can both be linked.
        /// </summary>
        public string LgDis(string range)
        {
            if (range.IndexOf("-") >= 0 || range.IndexOf(",") < 0)
            {
                return range;
            }
            ArrayList myarr = FunctionHelp.f_split(range, ",");
            string retRange = LgDis0(range, ref myarr, myarr[0].ToString());
            if (retRange.IndexOf("-") >= 0)
            {
                foreach (string item in FunctionHelp.splitA(retRange))
                {
                    // Each code is removed together with the comma before or after it, so the
                    // leftover list stays comma-separated without empty entries.
                    range = range.Replace("," + item, "").Replace(item + ",", "").Replace(item, "");
                }
                //将前面的与后面新拼接的最加入列表中
                retRange = (range == "" ? "" : range + ",") + retRange;
            }

            //情况一：将A1-A3和D1-A1变成与D1-D3对应，主要是A1-A3需要变变成D1-A3
            string retRangeL = "";
            string retRangeR = "";
            // myarr is rebuilt from the codes left over, and LgDis0 removes what it uses from it,
            // so the second check only sees codes the first one did not take.
            if (range != "")
            {
                myarr = FunctionHelp.f_split(range, ",");
                string first = myarr[0].ToString();


                //判断最左边是不是在CD，以免AB与CD之间无连线了
                if (retRange.IndexOf("A") >= 0 || retRange.IndexOf("B") >= 0)
                {
                    if (first.IndexOf("C") >= 0 || retRange.IndexOf("D") >= 0)
                    {
                        //myarr从后面开始算，以为CD在后面，AB在前面
                        retRangeL = LgDis0(range, ref myarr, myarr[myarr.Count - 1].ToString());
                        if (retRangeL.IndexOf("-") < 0)
                        {
                            retRangeL = "";
                        }
                    }
                }
                //判断最右边是不是在AB
                if (myarr.Count > 0)
                {
                    if (retRange.IndexOf("C") >= 0 || retRange.IndexOf("D") >= 0)
                    {
                        if (first.IndexOf("A") >= 0 || retRange.IndexOf("B") >= 0)
                        {
                            retRangeR = LgDis0(range, ref myarr, myarr[myarr.Count - 1].ToString());
                            if (retRangeR.IndexOf("-") < 0)
                            {
                                retRangeR = "";
                            }

                        }
                    }
                }
            }
            // The extra ranges replace the codes they cover in retRange and are appended after it,
            // each preceded by a comma.
            if (retRangeL != "" || retRangeR != "")
            {
                //将用到的移除
                foreach (string item in FunctionHelp.splitA(retRangeL))
                {
                    retRange = retRange.Replace("," + item, "").Replace(item + ",", "").Replace(item, "");
                }
                foreach (string item in FunctionHelp.splitA(retRangeR))
                {
                    retRange = retRange.Replace("," + item, "").Replace(item + ",", "").Replace(item, "");
                }
                return retRange + (retRangeL == "" ? "" : "," + retRangeL) + (retRangeR == "" ? "" : "," + retRangeR);
            }

            return retRange;
        }
        #endregion

        /// <summary>
        /// Closes any open "ImagePrevPg" before showing a new preview for the command parameter, so
        /// at most one preview is open, owned by myPage.
        /// </summary>
        private void OnImg(object cmdParams)
        {
            ExCommandParameter exCommandParameter = (ExCommandParameter)cmdParams;

            FunctionHelp.CloseOpen("ImagePrevPg");

            FunctionHelp.showInfo2(new ImagePrev(exCommandParameter.Parameter.ToString()), myPage);
        }

        /// <summary>
        /// 设置材料
        /// </summary>
        /// <param name="add">是否是添加，0=>移除，1=>新增</param>
        public void CollectMate(int add, string jtValue, string id, string pos, string goodsName, string jtPlat, string jtModel)
        {
            if (RecoverFlag != 0)
            {
                return;
            }
            Material[] mutTmps = null;
            if (jtValue == "1")
            {
                mutTmps = Jt1Mate;
            }
            else
            {
                mutTmps = Jt0Mate;
            }

            int num = 0;

            // Matching is by substring, so any material whose Pos text contains pos counts,
            // including one where pos appears inside a range written with a dash.
            Material jtTmp = mutTmps.FindFirst(item => item.Pos.IndexOf(pos) >= 0);

            if (add == 3)
            {
                // Mode 3 counts the new row with FunctionHelp.ComputeNum and no exclusions.
                num = FunctionHelp.ComputeNum(pos, "");
                mutTmps = mutTmps.Append(new Material()
                {
                    id = id,
                    uniid = System.DateTime.Now.ToString("HHmmss"),
                    Pos = pos,
                    GoodsName = goodsName,
                    GoodsNum = num,
                    JtPlat = jtPlat,
                    JtModel = jtModel,
                    chi_type = (pos.IndexOf("-") > 0) ? "2" : "1",
                    exclude = "",
                    is_compensate = "0",
                    top_cate = CateName
                });


            }

            // Example: a row for goods X with Pos "A1" and a call for X at "A2" gives Pos "A1,A2",
            // with GoodsNum recomputed using that row's exclude.
            if (add == 1 && jtTmp == null)
            {
                jtTmp = mutTmps.FindFirst(item => item.GoodsName == goodsName && item.JtPlat==jtPlat && item.JtModel==jtModel);
                //判断同材料，类型，如果不同，追加新材料
                if (jtTmp != null)
                {
                    jtTmp.Pos = jtTmp.Pos + "," + pos;
                    jtTmp.GoodsNum = FunctionHelp.ComputeNum(jtTmp.Pos, jtTmp.exclude);
                }
                else
                {
                    num = FunctionHelp.ComputeNum(pos,"");
                    mutTmps = mutTmps.Append(new Material()
                    {
                        id = id,
                        uniid = System.DateTime.Now.ToString("HHmmss"),
                        Pos = pos,
                        GoodsName = goodsName,
                        GoodsNum = num,
                        JtPlat = jtPlat,
                        JtModel = jtModel,
                        chi_type = (pos.IndexOf("-") > 0) ? "2" : "1",
                        exclude = "",
                        is_compensate = "0",
                        top_cate = CateName
                    });
                }

            }
            // Repeats until no row contains pos. A row whose Pos is exactly pos is dropped; any
            // other has pos and its adjoining comma cut out and is moved to the end, e.g. "A1,A2"
            // minus "A2" becomes "A1".
            if (add == 0)
            {
                //设备和设备可能共用，多次删除
                while (jtTmp != null)
                {
                    mutTmps = mutTmps.Remove(jtTmp);
                    if (jtTmp.Pos != pos)
                    {
                        jtTmp.Pos = jtTmp.Pos.Replace("," + pos, "").Replace(pos + ",", "").Replace(pos, "");
                        jtTmp.GoodsNum = FunctionHelp.ComputeNum(jtTmp.Pos, jtTmp.exclude);
                        mutTmps = mutTmps.Append(jtTmp);
                    }
                    jtTmp = mutTmps.FindFirst(item => item.Pos.IndexOf(pos) >= 0);
                }
            }
            // Same merge as mode 1, but without first checking whether pos is already used; SetMat
            // calls it after freeing the position from the old row.
            if (add == 2)
            {
                jtTmp = mutTmps.FindFirst(item => item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel);
                //判断同材料，类型，如果不同，追加新材料
                if (jtTmp != null)
                {
                    jtTmp.Pos = jtTmp.Pos + "," + pos;
                    jtTmp.GoodsNum = FunctionHelp.ComputeNum(jtTmp.Pos, jtTmp.exclude);
                }
                else
                {
                    num = FunctionHelp.ComputeNum(pos, "");
                    mutTmps = mutTmps.Append(new Material()
                    {
                        id = id,
                        uniid = System.DateTime.Now.ToString("HHmmss"),
                        Pos = pos,
                        GoodsName = goodsName,
                        GoodsNum = num,
                        JtPlat = jtPlat,
                        JtModel = jtModel,
                        chi_type = (pos.IndexOf("-") > 0) ? "2" : "1",
                        exclude = "",
                        is_compensate = "0",
                        top_cate = CateName
                    });
                }

            }

            // The array is assigned back through the property so that bindings see the change.
            if (jtValue == "1")
            {
                Jt1Mate = mutTmps;
            }
            else
            {
                Jt0Mate = mutTmps;
            }
        }

        /// <summary>
        /// Sorts a comma list of teeth by their first two characters and, when OrderSave's (or else
        /// OrderSaveTmp's) "AB" or "CD" flag is "1", joins the plain position-1 codes of a flagged
        /// group into one dash range. Each entry is expected to have at least two characters; an
        /// empty or null pos is returned unchanged.
        /// </summary>
        private string SortPos(string pos)
        {
            if (string.IsNullOrEmpty(pos))
            {
                return pos;
            }
            string[] tmpArr = pos.Split(',');
            tmpArr = tmpArr.OrderBy(i => i.Substring(0, 2)).ToArray();
            Hashtable kq_flags = FunctionHelp.JsonToModel<Hashtable>(OrderSaveTmp.kqFlagHt);
            if (OrderSave != null)
            {
                kq_flags = FunctionHelp.JsonToModel<Hashtable>(OrderSave.kqFlagHt);
            }
            if (kq_flags["AB"].ToString() == "1" || kq_flags["CD"].ToString() == "1")
            {
                string cd = "AB";
                string temp2 = null;
                Hashtable kq = new Hashtable();
                string[] tmpArr2 = new string[2];
                // Only plain codes containing "1" take part; the group switches to CD at the first
                // such C or D code and stays there.
                foreach (var tmp in tmpArr)
                {
                    if (tmp.IndexOf("1") >= 0 && tmp.IndexOf("-") < 0)
                    {
                        temp2 = tmp.ToString().Substring(0, 1);
                        if (cd == "AB")
                        {
                            if (temp2 == "C" || temp2 == "D")
                            {
                                //切换进入CD模式
                                cd = "CD";
                                kq = new Hashtable();
                            }
                        }

                        // The first code of a flagged group is held back; the next one is joined
                        // to it with a dash and the result is stored in slot 0 for AB or slot 1
                        // for CD. Example with the AB flag set: "B1,A1,A3" sorts to "A1,A3,B1",
                        // becomes "A1-B1" plus "A3", and re-sorts to "A1-B1,A3".
                        if (kq_flags[cd].ToString() == "1") //解剖进入A1->B5
                        {
                            if (!kq.Contains(cd))
                            {
                                kq.Add(cd, tmp);
                                tmpArr = tmpArr.Remove(tmp);
                            }
                            else
                            {
                                // When the held value is already a range it is cut to one end
                                // first: the code after the dash if the second character is "1",
                                // otherwise the first code.
                                string begin = kq[cd].ToString();
                                if (begin.IndexOf("-") > 0)
                                {
                                    //1是左边,退化
                                    begin = begin.Substring(1, 1) == "1" ? begin.Substring(3, 2) : begin.Substring(0, 2);
                                }
                                kq[cd] = begin;
                                begin = tmp.ToString();
                                if (begin.IndexOf("-") > 0)
                                {
                                    //1是左边,退化
                                    begin = begin.Substring(1, 1) == "1" ? begin.Substring(3, 2) : begin.Substring(0, 2);
                                }
                                kq[cd] += "-" + begin;
                                //移除
                                tmpArr = tmpArr.Remove(tmp);
                                if (cd == "CD")
                                {
                                    tmpArr2[1] = kq[cd].ToString();
                                }
                                else
                                {
                                    tmpArr2[0] = kq[cd].ToString();
                                }
                            }
                        }
                    }
                }
                // Joined ranges go back into the list and everything is sorted again by its first
                // two characters.
                foreach (string item in tmpArr2)
                {
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        tmpArr = tmpArr.Append(item);
                    }
                }
                tmpArr = tmpArr.OrderBy(i => i.Substring(0, 2)).ToArray();
            }
            pos = string.Join(",", tmpArr);
            return pos;
        }

        /// <summary>
        /// Changes which goods sit at pos inside the group's material rows, starting from the row
        /// named rawGoodsName that contains pos. A blank row, or an exact match when isNew is 0, is
        /// relabelled in place. Otherwise pos is taken out of that row and added to the new goods
        /// through CollectMate, or, when isNew is 1, a new row is appended. Ignored while
        /// RecoverFlag is 1.
        /// </summary>
        public void SetMat(string pos, string rawGoodsName, int isNew, string jtValue, string id, string goodsName, string jtPlat, string jtModel)
        {
            if (RecoverFlag == 1)
            {
                return;
            }
            Material[] mats;
            if (jtValue == "0")
            {
                mats = Jt0Mate;
            }
            else
            {
                mats = Jt1Mate;
            }
            foreach (var item in mats)
            {
                if (item.GoodsName != rawGoodsName)
                {
                    continue;
                }
                string myIndex = "-1";
                // For a range, the index is the number of commas before its first occurrence in
                // item.Pos; if the range is absent the whole text is counted, so this branch never
                // gives "-1". Single codes are located by FunctionHelp.checkIns.
                if (pos.IndexOf("-") > 0)
                {
                    var myts = item.Pos.Split(pos);
                    var myts2 = myts[0];
                    myIndex = (myts2.Length - myts2.Replace(",", "").Length).ToString();
                }
                else
                {
                    myIndex = FunctionHelp.checkIns(pos.Substring(0, 1), item.Pos, Int32.Parse(pos.Substring(1, 1)), Int32.Parse(pos.Substring(1, 1)));
                }
                if ("-1" != myIndex)
                {
                    // Rows without goods, or rows holding exactly this pos when no new row is
                    // wanted, are relabelled in place and recounted.
                    if (item.GoodsName == "" || (item.Pos == pos && isNew == 0))
                    {
                        item.id = id;
                        item.GoodsName = goodsName;
                        item.JtPlat = jtPlat;
                        item.JtModel = jtModel;
                        item.GoodsNum = FunctionHelp.ComputeNum(item.Pos, item.exclude);
                        break;
                    }
                    else
                    {
                        //如果有新增又是新pos，添加进入
                        if (isNew == 1)
                        {
                            // isNew is cleared so the check after the loop does not add a second
                            // row.
                            CollectMate(3, jtValue, id, pos, goodsName, jtPlat, jtModel);
                            isNew = 0;
                            break;
                        }

                        // The row already carries these goods, so there is nothing to change.
                        if (item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel)
                        {
                            return;
                        }
                        if (item.Pos != "")
                        {

                            // Example: Pos "A1,A2,A3" with pos "A2" at index 1 becomes "A1,A3",
                            // and A2 then joins or creates a row for the new goods through mode 2.
                            var p = FunctionHelp.f_split(item.Pos, ",");
                            p.RemoveAt(Int32.Parse(myIndex));
                            item.Pos = String.Join(",", (string[])p.ToArray(typeof(string)));
                            item.GoodsNum = FunctionHelp.ComputeNum(item.Pos, item.exclude);
                            CollectMate(2, jtValue, id, pos, goodsName, jtPlat, jtModel);
                        }
                        else
                        {
                            item.id = id;
                            item.GoodsName = goodsName;
                            item.JtPlat = jtPlat;
                            item.JtModel = jtModel;
                            item.GoodsNum = FunctionHelp.ComputeNum(item.Pos, item.exclude);
                        }
                        break;
                    }
                }
            }

            // Reached with isNew still 1 only when no row matched, so pos becomes a new row.
            if (isNew == 1)
            {
                CollectMate(3, jtValue, id, pos, goodsName, jtPlat, jtModel);
                return;
            }
        }



        #region 数据获取
        /// <summary>
        /// Requests up to 1000 users (type "9", page 1) and stores the page's data as UserInfo
        /// entries in Auditors; failures leave the message in ErrMsg and the method returns "" in
        /// every case.
        /// </summary>
        private async Task<string> GetUserList()
        {
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/pc/user/getUserList";
            int timeout = 30;
            string[] postName = { "type", "user_type", "is_reset", "page", "size" };
            string[] postValue = { "9", "0", "2", "1", "1000" };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;

            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string data = JsonConvert.SerializeObject(result.data);
                        data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(data).data);
                        Auditors = JsonConvert.DeserializeObject<UserInfo[]>(data);
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("获取审核人员列表失败！" + error.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }

        /// <summary>
        /// Searches up to ten clinics whose key matches keywords (key_type "2") and stores them in
        /// Clinics. It also links OrderSave to OrderSaveTmp when still null, which is how GetDetail
        /// makes OrderSave available before RefVM's own check.
        /// </summary>
        public void GetClinic(string keywords)
        {
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/pc/user/getUserList";
            int timeout = 30;
            string[] postName = { "type", "user_type", "is_reset", "page", "size", "keywords", "clinic_id", "key_type" };
            string[] postValue = { "0", "0", "0", "1", "10", keywords, "0", "2" };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;

            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string data = JsonConvert.SerializeObject(result.data);
                        data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(data).data);
                        Clinics = JsonConvert.DeserializeObject<AuditInfo[]>(data);
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("获取诊所失败！" + error.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
            }
            //设计
            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;
            }
        }
        #endregion


        #region 数据提交

        /// <summary>
        /// Writes one field of the order. idx picks the field name from myInts (0 patient_name
        /// through 17 is_test), and valA[0] carries its value. Only user types "0", "3" and "9" may
        /// write: others get 0 with no request, and -1 means CheckFlict found a newer server copy.
        /// Otherwise the server's code is returned; an idx outside 0–17 throws before the request.
        /// </summary>
        public int EditSingle(int idx, string[] valA, string keytype="")
        {
            //管理员或者诊所可以修改
            if (!FunctionHelp.Contain(UserType, "0,3,9", ","))
            {
                return 0;
            }
            if (CheckFlict())
            {
                return -1;
            }

            string[] myInts = { "patient_name", "patient_age", "color", "type",
            "doctor_name", "doctor_phone",
            "sid", "fid",
            "status",
            "audit_msg",
            "file_cbct",
            "file_ks",
            "file_bs",
            "file_ds",
            "is_urgent",
            "marks",
            "file_qt",
             "is_test"};
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/api/order/editOrderPlate";
            int timeout = 30;
            string[] postName = { "id", myInts[idx] };
            string[] postValue = { OId.ToString(), valA[0] };

            //判定颜色，创建者
            if (keytype == "DocCol")
            {
                postValue = new string[] { OId.ToString(), valA[0], valA[1], valA[2] };
                postName = new string[] { "id", "color", "doctor_name", "doctor_phone" };

            }

            // The platform type is added only when it differs from its default "0".
            if (PlatType != "0")
            {
                postName = postName.Append("plat_type");
                postValue = postValue.Append(PlatType);
            }


            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "修改成功！";
                        // Changing the type to "2" offers to clear the factory by writing fid "0";
                        // that nested call shows its own messages and reloads, so this call
                        // returns at once without its own message or EditTime refresh.
                        if (idx == 3)
                        {
                            OrderUpdate.type = valA[0];
                            //仅设计，询问是否要清楚加工厂信息
                            if (postValue[1] == "2")
                            {
                                if (FunctionHelp.showConfirm("目前为【仅设计】订单，确定要清除原加工厂吗?", (DependencyObject)myPage).GetValueOrDefault())
                                {
                                    EditSingle(7, new string[] { "0" }, "7");
                                    if (result.code == 0)
                                    {
                                        FunctionHelp.ShowMsgBox(result.msg, 2);
                                    }
                                    return result.code;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("修改失败！" + error.Message);
            }
            //修改成功提醒
            if (result.code == 0)
            {
                FunctionHelp.ShowMsgBox(result.msg, 2);
            }
            else
            {
                //颜色、创建者不需要修改成功提示
                if (idx != 9 && idx != 5 && idx != 6 && idx < 10)
                {
                    FunctionHelp.ShowMsgBox(result.msg, 2);
                }
            }
            // Taking the server's new edit time after this window's own write keeps the next
            // CheckFlict from reporting it as a foreign change.
            EditTime = GetEditTime();
            // A new factory changes the data the order shows, so the detail is loaded again.
            if (idx == 7)
            {
                GetDetail();
            }
            return result.code;
        }

        /// <summary>
        /// Loads factories (user type "2", up to 1000) and, when OrderSave has fid "0", takes the
        /// id of the factory whose name equals factory_name. When no name matches, FindFirst gives
        /// null and the exception is caught below.
        /// </summary>
        public async Task<string> GetFactoryCate()
        {
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/pc/user/getUserList";
            int timeout = 30;
            string[] postName = { "type", "user_type", "is_reset", "page", "size" };
            string[] postValue = { "2", "0", "0", "1", "1000" };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string data = JsonConvert.SerializeObject(result.data);
                        data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(data).data);
                        FactoryCate[] tmpC = JsonConvert.DeserializeObject<FactoryCate[]>(data);
                        if (tmpC.Length != 0 && OrderSave.fid == "0")
                        {
                            FactoryCate cate = tmpC.FindFirst(i => i.name == OrderSave.factory_name);
                            OrderSave.fid = cate.id;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("获取加工厂失败！" + error.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }

        /// <summary>
        /// Dispatches a button by its Name, read through reflection from the command's sender.
        /// Status and audit actions then refresh the opener and close this window; urgency returns
        /// early, while file deletes and downloads keep the window open.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter exCommandParameter = (ExCommandParameter)cmdParams;
            string btnName = string.Empty;
            foreach (PropertyInfo prop in exCommandParameter.Sender.GetType().GetProperties())
            {
                if (prop.Name == "Name")
                {
                    btnName = prop.GetValue(exCommandParameter.Sender).ToString();
                    break;
                }
            }
            //操作后是否刷新并关闭
            int refFlag = 1;
            switch (btnName)
            {
                case "btnAccept":
                    // Comparing with false lets a null dialog result go ahead, unlike the
                    // GetValueOrDefault checks used for the other confirmations.
                    if (FunctionHelp.showConfirm("确定要接单吗?", exCommandParameter.Sender) == false)
                    {
                        return;
                    }
                    SaveStatus(exCommandParameter.Sender, "designAccept");
                    break;
                case "btnAudit1":
                    SaveAudit(exCommandParameter.Sender, "1");
                    break;
                case "btnAudit3":
                    if (!FunctionHelp.showConfirm("确定要作废该记录吗?", exCommandParameter.Sender).GetValueOrDefault())
                    {
                        return;
                    }
                    SaveAudit(exCommandParameter.Sender, "3");
                    break;
                case "btnstop":
                    if (!FunctionHelp.showConfirm("确定要暂停该记录吗?", exCommandParameter.Sender).GetValueOrDefault())
                    {
                        return;
                    }
                    SaveStatus(exCommandParameter.Sender, "stop");
                    break;
                case "btnask":
                    string askStatus = "setask";
                    // The setask/cancelask choice comes from the button text, so it depends on
                    // Askbtn having been set by RefVM.
                    if ((exCommandParameter.Sender as Button).Content.ToString() == "取消待问")
                    {
                        askStatus = "cancelask";
                    }
                    SaveStatus(exCommandParameter.Sender, askStatus);
                    break;
                case "btndel":
                    if (FunctionHelp.showConfirm("确定要删除该记录吗?", exCommandParameter.Sender) == false)
                    {
                        return;
                    }
                    SaveStatus(exCommandParameter.Sender, "del");
                    break;
                case "btnUrgent":
                    // Only turning urgency on asks for confirmation; turning it off goes straight
                    // to the write of is_urgent (index 14).
                    bool? confirmed = true;
                    string urgent = OrderUpdate.is_urgent == "1" ? "0" : "1";
                    if (urgent == "1")
                    {
                        confirmed = FunctionHelp.showConfirm("确定要设为加急吗?", exCommandParameter.Sender);
                    }
                    if (confirmed.GetValueOrDefault())
                    {
                        EditSingle(14, new string[] { urgent });
                        OrderUpdate.is_urgent = urgent;
                        ShowUrgent = urgent;
                    }
                    return;
                case "btnrevert":
                    if (!FunctionHelp.showConfirm("确定要取消暂停吗?", exCommandParameter.Sender).GetValueOrDefault())
                    {
                        return;
                    }
                    SaveStatus(exCommandParameter.Sender, "revert");
                    break;
                case "btnAssign":
                    SetAudit(exCommandParameter.Sender, exCommandParameter.Parameter.ToString());
                    break;
                case "btnDel1":
                    refFlag = 0;
                    // The "-" prefix is what tells SaveFile to remove rather than add the id.
                    DelFile(exCommandParameter, "cbct", "-" + exCommandParameter.Parameter.ToString());
                    break;
                case "btnDel2":
                    refFlag = 0;
                    DelFile(exCommandParameter, "des", "-" + exCommandParameter.Parameter.ToString());
                    break;
                case "btnDel3":
                    refFlag = 0;
                    DelFile(exCommandParameter, "ks", "-" + exCommandParameter.Parameter.ToString());
                    break;
                case "btnDel4":
                    refFlag = 0;
                    DelFile(exCommandParameter, "bs", "-" + exCommandParameter.Parameter.ToString());
                    break;
                case "btnDel5":
                    refFlag = 0;
                    DelFile(exCommandParameter, "qt", "-" + exCommandParameter.Parameter.ToString());
                    break;
                default:
                    refFlag = 0;
                    // Any other button, including file entries, is treated as a download of the
                    // file in the parameter or in the sender's data context.
                    OnDown(exCommandParameter.Sender, exCommandParameter.Parameter);
                    break;
            }
            // The window type matches the user type: OrderTDetail for "9", OrderTDetailC
            // otherwise.
            if (refFlag == 1)
            {
                RefOpener();
                if (UserType == "9")
                {
                    (myPage as OrderTDetail).CloseDeal();
                }
                else
                {
                    (myPage as OrderTDetailC).CloseDeal();
                }
            }
        }

        /// <summary>
        /// 审核通过
        /// </summary>
        public Result PassAudit()
        {
            if (OrderUpdate.type == "1")
            {
                if (string.IsNullOrEmpty(OrderUpdate.fid) || OrderUpdate.fid == "0")
                {
                    return null;
                }
            }
            needUp = 0;
            return SaveAudit(null, "2");
        }

        /// <summary>
        /// Submits the design files: their ids are joined with commas and posted to designSend. An
        /// empty list shows an alert and returns false; once a request has been made the result
        /// message is shown and true is returned whatever the server answered.
        /// </summary>
        public bool SaveFileDs()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in FileDs)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append(item.id);
            }
            if (sb.Length == 0)
            {
                FunctionHelp.ShowAlert("请先上传设计资料", 2);
                return false;
            }
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/api/order/designSend";
            int timeout = 30;
            string[] postName = { "id", "file_ds" };
            string[] postValue = { OId.ToString(), sb.ToString() };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "提交成功！";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("提交失败！" + error.Message);
            }
            FunctionHelp.ShowMsgBox(result.msg, 2);
            return true;
        }

        /// <summary>
        /// Sends a return request with the user's reason. It returns false only when the request
        /// throws; a server error message is shown but still yields true.
        /// </summary>
        public bool HandleBack(string desc)
        {
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/api/order/handleBack";
            int timeout = 30;
            string[] postName = { "id", "desc" };
            string[] postValue = { OId, desc };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "退单成功！";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("退单失败！" + error.Message);
                FunctionHelp.ShowMsgBox(result.msg, 2);
                return false;
            }
            FunctionHelp.ShowMsgBox(result.msg, 2);
            return true;
        }


        /// <summary>
        /// 设计接单
        /// </summary>
        public bool SaveMake(string ex_code)
        {
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/api/order/factoryGetOrder";
            int timeout = 30;
            string[] postName = { "id", "ex_code" };
            string[] postValue = { OId.ToString(),ex_code };
            
            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "提交成功！";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("提交失败！" + error.Message);
                FunctionHelp.ShowMsgBox(result.msg, 2);
                return false;
            }
            FunctionHelp.ShowMsgBox(result.msg, 2);
            return true;
        }

        /// <summary>
        /// 检车冲突
        /// </summary>
        /// <returns></returns>
        public bool CheckFlict(int closeFlag=0)
        {
            if (UserType == "9" && EditTime != GetEditTime())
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
                        (myPage as OrderTDetail).CloseDeal();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts an audit decision with the order's sid and fid. It returns the Result without
        /// showing it and returns null, after closing the window, when CheckFlict finds a conflict.
        /// </summary>
        private Result SaveAudit(DependencyObject Sender, string type)
        {
            if (CheckFlict(1))
            {
                return null;
            }

            ErrMsg = "";
            HttpValid.Init();

            string Url = "/pc/audit/setOrder";
            int timeout = 30;
            string[] postName = { "id", "type", "sid", "fid" };
            string[] postValue = { OId.ToString(), type,OrderUpdate.sid,OrderUpdate.fid };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "提交成功！";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("修改状态失败！" + error.Message);
            }
            return result;
        }

        /// <summary>
        /// Hands the order to the auditor whose id the button passes and shows the server's answer.
        /// </summary>
        private void SetAudit(DependencyObject Sender, string audit_id)
        {
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/pc/audit/assignAuditor";
            int timeout = 30;
            string[] postName = { "id", "audit_id" };
            string[] postValue = { OId.ToString(), audit_id };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "移交成功！";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("移交失败！" + error.Message);
            }
            FunctionHelp.ShowMsgBox(result.msg, 1);
        }
        /// <summary>
        /// Maps each status keyword to its endpoint; every one of them sends only the order id, and
        /// the message is shown in the same style as SetAudit.
        /// </summary>
        private void SaveStatus(DependencyObject Sender, string status)
        {
            ErrMsg = "";
            HttpValid.Init();

            string Url = "";
            switch (status)
            {

                case "designAccept":
                    Url = "/api/order/designAccept";
                    break;
                case "setask":
                    Url = "/pc/order/askOthers";
                    break;
                case "cancelask":
                    Url = "/pc/order/cancelAsk";
                    break;
                case "del":
                    Url = "/api/order/delete";
                    break;
                case "stop":
                    Url = "/pc/audit/setStop";
                    break;
                case "revert":
                    Url = "/pc/audit/revert";
                    break;
                default:
                    break;
            }
            int timeout = 30;
            string[] postName = { "id" };
            string[] postValue = { OId.ToString() };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "提交成功！";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("修改状态失败！" + error.Message);
            }
            FunctionHelp.ShowMsgBox(result.msg, 1);
        }
        #endregion

        /// <summary>
        /// Downloads one file. The parameter is either the File itself or, when its text contains
        /// "ExInvokeCommandAction", the invoking action, in which case the File comes from the
        /// button's DataContext. A name that FunctionHelp.DownGet returns without a dot gets ".7z",
        /// e.g. "scan" becomes "scan.7z", and an empty name cancels the download. Any exception is
        /// ignored.
        /// </summary>
        private void OnDown(DependencyObject sender, object myParams)
        {
            if (myParams == null)
            {
                return;
            }
            File myFile = null;
            //当前是前端调用点击事件导致
            if (myParams.ToString().IndexOf("ExInvokeCommandAction")<0)
            {
                myFile = (File)myParams;
            }

            try
            {
                if (myFile == null)
                {
                    myFile = (File)((FrameworkElement)(Button)sender).DataContext;
                }
                if (myFile != null)
                {
                    string fileName = FunctionHelp.DownGet(myFile.name);
                    fileName = fileName + ((fileName.IndexOf(".") < 0) ? ".7z" : "");
                    if (fileName != "" && fileName != ".7z")
                    {
                        FunctionHelp.DownFile(myFile.filepath, fileName, sender, FunctionHelp.GetWindow((DependencyObject)myPageM));
                    }
                }
            }
            catch
            {
            }
        }


        #region 任务执行

        /// <summary>
        /// Refreshes the page that opened this window: a PatientS reloads its grid, anything else
        /// is treated as an OrderAudit and searched with an empty key; exceptions, such as a
        /// missing opener, are ignored.
        /// </summary>
        private void RefOpener()
        {
            try
            {
                if (myPageM is PatientS)
                {
                    (myPageM as PatientS).DgRefresh(1);
                }
                else
                {
                    ((myPageM as OrderAudit)).DgSearch("");
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region 业务处理

        /// <summary>
        /// Sets a user's nickname and reports success or the server's message through ErrMsg only.
        /// </summary>
        public void setNick(string oId, string nick_name)
        {
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/pc/user/update";
            int timeout = 30;
            string[] postName = { "id", "nick_name" };
            string[] postValue = { oId, nick_name };
            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (result != null && FunctionHelp.CheckOnLine(result.code))
                    {
                        ErrMsg = "设置昵称信息成功!";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("设置昵称信息失败！" + error.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
            }
        }
        #endregion
        #region 套餐逻辑
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        private void delProject(string id)
        {
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/api/order/deleteProject";
            int timeout = 30;
            string[] postName = { "id" };
            string[] postValue = { id };
            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (result != null && FunctionHelp.CheckOnLine(result.code))
                    {
                        ErrMsg = "删除成功!";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("删除失败！" + error.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
            }
        }


        /// <summary>
        /// 修改
        /// </summary>
        public string setProject(string jtvalue, string id, string pid, string num, string tooth, string chi_type, string system_zz, string system_xh)
        {
            string newid = "0";
            if (tooth.Trim() == "")
            {
                delProject(id);
                return newid;
            }
            ErrMsg = "";
            HttpValid.Init();

            string Url = "/pc/order/editProject";
            int timeout = 30;
            string[] postName = { "id", "oid", "pid", "num", "tooth", "chi_type", "system_zz", "system_xh" };
            string[] postValue = { id, OId, pid, num, tooth, chi_type, system_zz, system_xh };
            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (result != null && FunctionHelp.CheckOnLine(result.code))
                    {
                        Material myMat = JsonConvert.DeserializeObject<Material>(JsonConvert.SerializeObject(result.data));
                        if (myMat != null)
                        {
                            newid = myMat.id;
                        }
                        ErrMsg = "提交成功!";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("提交失败！" + error.Message);
            }
            //修改成功提醒
            if (result.code == 0)
            {
                ErrMsg = result.msg;
            }
            return newid;
        }
        #endregion
        #region 加个方法，修改菜单同步
        /// <summary>
        /// Converts this order into a rework of the order in RetTo; a message is shown only when
        /// the request throws.
        /// </summary>
        public void RetToSave()
        {
            HttpValid.Init();

            string Url = "/pc/audit/toRework";
            int timeout = 30;
            string[] postName = { "id", "oid" };
            string[] postValue = { OId.ToString(), RetTo };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "转换成功！";
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("转换失败！" + error.Message);
                FunctionHelp.ShowMsgBox(result.msg, 2);
            }
        }
        #endregion

        #region 数据获取信息
        /// <summary>
        /// Returns the server's edit time for this order as an int: 0 when the field is missing,
        /// when the request fails or when the value is not a number. It also clears ErrMsg on every
        /// call, including the ones made by CheckFlict.
        /// </summary>
        private int GetEditTime()
        {
            ErrMsg = "";
            int retInt = 0;
            HttpValid.Init();

            string Url = "/api/order/getEditTime";
            int timeout = 30;
            string[] postName = { "id" };
            string[] postValue = { OId };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        CommonMsg tmp = JsonConvert.DeserializeObject<CommonMsg>(JsonConvert.SerializeObject(result.data));
                        retInt = tmp.edit_time == null ? 0 : Int32.Parse(tmp.edit_time);
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("取常用失败！" + error.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return retInt;
            }
            return retInt;
        }


        /// <summary>
        /// Loads the common messages (use_type "1") into ComMsg; it returns "" in all cases and
        /// leaves any failure in ErrMsg.
        /// </summary>
        private async Task<string> GetcommonMsg()
        {

            ErrMsg = "";
            ComMsg = null;
            HttpValid.Init();

            string Url = "/pc/chat/commonMsg";
            int timeout = 30;
            string[] postName = { "use_type"};
            string[] postValue = { "1" };

            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string data = JsonConvert.SerializeObject(result.data);
                        ComMsg = JsonConvert.DeserializeObject<CommonMsg[]>(data);
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("取常用失败！" + error.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }
        #endregion

        /// <summary>
        /// Closes the detail window without saving; the window type depends on the user type as in
        /// OnCmd.
        /// </summary>
        private void OnEscape(object cmdParams)
        {
            if (UserType == "9")
            {
                (myPage as OrderTDetail).CloseDeal();
            }
            else
            {
                (myPage as OrderTDetailC).CloseDeal();
            }

        }

        /// <summary>
        /// 通过左右选择的材料组装项目 -- 内部调用
        /// </summary>
        /// <returns></returns>
        private Project[] FormProDeal(Project[] JtProjects, Material[] jtMate, int jtValue)
        {
            int tNum = 0;
            if (jtValue == 1)
            {
                foreach (Material item in jtMate)
                {
                    string pos = SortPos(item.Pos);
                   
                    tNum = FunctionHelp.ComputeNum(pos, item.exclude);

                    if (tNum == 0)
                    {
                        tNum = item.GoodsNum;
                    }
                    item.Pos = pos;
                    if (item.GoodsName != "")
                    {
                        JtProjects = JtProjects.Append(new Project()
                        {
                            id = "0",
                            pid = item.id,
                            title = item.GoodsName,
                            tooth = pos,
                            system_zz = item.JtPlat,
                            system_xh = item.JtModel,
                            chi_type = (pos.IndexOf("-") > 0) ? "2" : "1",
                            num = (tNum).ToString(),
                            exclude = item.exclude,
                            is_compensate = item.is_compensate
                        });
                    }
                }
            }
            else
            {
                foreach (Material item in jtMate)
                {
                    string pos = SortPos(item.Pos);
                    tNum = FunctionHelp.ComputeNum(pos, item.exclude);
                    if (tNum == 0)
                    {
                        tNum = item.GoodsNum;
                    }
                    item.Pos = pos;
                    JtProjects = JtProjects.Append(new Project()
                    {
                        id = "0",
                        pid = item.id,
                        title = item.GoodsName,
                        tooth = pos,
                        system_zz = item.JtPlat,
                        system_xh = item.JtModel,
                        chi_type = item.chi_type,
                        num = (tNum).ToString(),
                        exclude = item.exclude,
                        is_compensate = item.is_compensate
                    });
                }
            }
            return JtProjects;
        }

        /// <summary>
        /// 通过左右选择的材料组装项目
        /// </summary>
        /// <returns></returns>
        private Project[] FormProjects()
        {
            // Group 1 rows come first in the result, followed by group 0; a null array is skipped.
            Project[] JtProjects = new Project[] { };

            if (Jt1Mate != null)
            {
                JtProjects = FormProDeal(JtProjects, Jt1Mate, 1);
            } if (Jt0Mate != null)
            {
                JtProjects = FormProDeal(JtProjects, Jt0Mate, 0);
            }

            return JtProjects;
        }

        /// <summary>
        /// Moves one file, found by filepath, between the photo list ("bs") and the other-files
        /// list ("qt"): "bs" pulls it from FileQt and "qt" pulls it from FileBs. Both lists are
        /// then posted again, even when nothing was found; an empty url does nothing.
        /// </summary>
        public void MovePic(string fileType, string fileurl)
        {
            if (!string.IsNullOrEmpty(fileurl))
            {
                File mvFile = null;
                switch (fileType)
                {
                    case "bs":
                        //复制到拍片列表
                        mvFile = FileQt.FindFirst(item => item.filepath == fileurl);
                        if (mvFile == null)
                        {
                            break;
                        }
                        FileBs = FileBs.Append(mvFile);
                        FileQt = FileQt.Remove(mvFile);
                        break;
                    case "qt":
                        mvFile = FileBs.FindFirst(item => item.filepath == fileurl);
                        if (mvFile != null)
                        {
                            FileBs = FileBs.Remove(mvFile);
                            FileQt = FileQt.Append(mvFile);
                        }
                        break;
                }
                SaveFile("bs", "");
                SaveFile("qt", "");
            }
        }

        /// <summary>
        /// Saves all projects rebuilt from the material rows, with upinfor as the log text. User
        /// types "1" and "2" get true without any request. On success the new edit time is adopted
        /// through CheckFlict(9), and an OrderTDetail window for user "9" reloads its projects when
        /// the log mentions "添加". It returns false only when the server answers code 0.
        /// </summary>
        public bool editOrderPlate(string upinfor)
        {
            if (UserType == "1" || UserType == "2")
            {
                return true;
            }

            ErrMsg = "";
            OrderSave.project = FormProjects();
            HttpValid.Init();

            string Url = "/api/order/editOrderPlate";
            int timeout = 30;
            string[] postName = { "id", "project", "log" };
            string[] postValue = { OId.ToString(), FunctionHelp.SerializeObject(OrderSave.project), upinfor };
            string postData = FunctionHelp.f_get_postbody(postName, postValue);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(Url, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        result.msg = "修改成功！";
                        CheckFlict(9);
                    }
                }
            }
            catch (Exception error)
            {
                result = Result.Error("修改失败！" + error.Message);
            }
            //修改成功提醒
            if (result.code == 0)
            {
                FunctionHelp.ShowMsgBox(result.msg, 2);
                return false;
            }
            FunctionHelp.ShowMsgBox(result.msg, 2);
            if (
                (upinfor.IndexOf("添加") >= 0)
                && myPage is OrderTDetail && UserType == "9")
            {
                (myPage as OrderTDetail).refProj();
            }
            return true;
        }

        public class MyContent
        {
            public object content { get; set; }
        }
    }
}
