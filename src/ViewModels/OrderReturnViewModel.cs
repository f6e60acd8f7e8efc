/*
 * Backs a WPF window for a rework order: it loads the order and its newest rework record from the
 * server, exposes them as change-notifying properties, and sends edits back with one POST request
 * per action. The constructor starts RefVM, GetcommonMsg and, for user type "9", GetUserList
 * without awaiting them. RefVM resets the OrderSubmit draft, calls GetDetail to fill it along with
 * the attachment and material arrays, and then derives button and version flags from the user type
 * and the order status. Attachments are edited in memory by UpFile, DelFile and SaveFile and sent
 * by SaveOrder. Tooth and material edits go through CollectMate and SetMat into Jt0Mate and
 * Jt1Mate, which FormProjects turns into projects for editOrderPlate; these edits are ignored
 * until RefVM clears RecoverFlag after a load. The methods that call HttpValid share one shape:
 * Init, HttpPost with the current user's post token, and FunctionHelp.CheckOnLine on the result
 * code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using ImTools;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using OrderReturn = PelroLor.Models.OrderReturn;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// Derives from Prism's BindableBase, so each wrapped property setter goes through SetProperty
    /// and notifies bound controls. Writes made straight to a backing field are not announced, such
    /// as PassAudit setting needUp and SaveOrder setting loading.
    /// </summary>
    class OrderReturnViewModel : BindableBase
    {
        /// <summary>
        /// This is a public field, not a property, so changing it raises no notification. It starts
        /// at 350, and GetDetail lowers it to 290 once it reads any project of type "2".
        /// </summary>
        public int MyHeight;
        private int _retIndex;
        private string _retType;       
        private int needUp;
        private string _platType;
        private string _returnInfor;
        private CommonMsg[] _comMsg;
        private string _showUrgent;
        private string _ask_btn;
        private string _addProject;
        private string _uploadFile;
        private string _versFlag;
        private string _edit0;
        private string _edit1;
        private string _addrDh;
        private string _addrLx;
        private string _printFlag;
        private string _detailType;//详情类型
        private string _editMsg;
        private int _switched;
        private string _userType;
        /// <summary>
        /// Backing field of Loading. The constructor sets it to 1, and SaveOrder returns at once
        /// while it is 1, so a save needs it back at 0 first. SaveOrder itself resets it through
        /// this field after a failed validation or after its request.
        /// </summary>
        private int loading;
        private Factory _myFactory;
        private OrderReturn[] _myReturn;
        private CommonMsg _myGuan;
        private UserInfo _myOperator;
        private int _isDesign;
        private string _tabName1;
        private string _tabName2;
        private string _tabName3;
        private string _errMsg;
        private string _selName;
        private UserInfo _myUserInfo;
        private string _designor;
        private int _clinic_idx;
        private DesInfo _myDesInfo;
        private AuditInfo _myAuditInfo;
        private string _cateName;
        private string _punishCause;
        private string _punishResult;
        private string _punishContent;
        private string _punishMoney;
        private string _ex_code;
        /// <summary>
        /// Display strings for jtB0 and jtB1. Index 0 is the comma-joined "AB" bucket and index 1
        /// the "CD" bucket; GetDetail rebuilds both after each load.
        /// </summary>
        private List<string> _jtB0Dis;
        private List<string> _jtB1Dis;
        /// <summary>
        /// Teeth of the type "2" projects, bucketed by the first letter of each tooth code: A or B
        /// goes under "AB", and any other letter goes under "CD". The constructor replaces this
        /// instance with a fresh one.
        /// </summary>
        public Dictionary<string, ArrayList> jtB1 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
        /// <summary>
        /// Same bucketing for every project whose type is not "2".
        /// </summary>
        public Dictionary<string, ArrayList> jtB0 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
        public TextBlock lastT=null;
        private int _projectFlag;
        public object myPageW;
        /// <summary>
        /// Expected to be a PatientS or an OrderAudit list by RefOpener. OnDown also uses it to
        /// find the owner window for downloads.
        /// </summary>
        public object myPageM;
        /// <summary>
        /// Treated as a Window by SaveOrder for the wait indicator, as the owner of previews in
        /// OnImg, and as the OrderReturn view by OnEscape.
        /// </summary>
        public object myPage;
        public int OpenWin { get; set; }
        public string RetType       
        {
            get { return _retType; }
            set {SetProperty(ref _retType, value); }
        }
        public int NeedUp
        {
            get { return needUp; }
            set { SetProperty(ref needUp, value); }
        }
        public string PlatType
        {
            get { return _platType; }
            set { SetProperty(ref _platType, value); }
        }
        public string ReturnInfor {
            get { return _returnInfor; }
            set { SetProperty(ref _returnInfor, value); }
        }
        public CommonMsg[] ComMsg
        {
            get { return _comMsg;}
            set { SetProperty(ref _comMsg, value); }
        }
        public string ShowUrgent {
            get { return _showUrgent; }
            set { SetProperty(ref _showUrgent, value); }
        }
        public string Askbtn
        {
            get { return _ask_btn; }
            set { SetProperty(ref _ask_btn, value); }
        }
        public string AddProject
        {
            get { return _addProject; }
            set { SetProperty(ref _addProject, value); }
        }
        public string UploadFile
        {
            get { return _uploadFile; }
            set { SetProperty(ref _uploadFile, value); }
        }
        public string VersFlag
        {
            get { return _versFlag; }
            set { SetProperty(ref _versFlag, value); }
        }
        public string Edit0
        {
            get { return _edit0; }
            set { SetProperty(ref _edit0, value); }
        }
        public string Edit1
        {
            get { return _edit1; }
            set { SetProperty(ref _edit1, value); }
        }
        public string AddrDh
        {
            get { return _addrDh; }
            set { SetProperty(ref _addrDh, value); }
        }
        public string AddrLx
        {
            get { return _addrLx; }
            set { SetProperty(ref _addrLx, value); }
        }
        public string PrintFlag
        {
            get { return _printFlag; }
            set { SetProperty(ref _printFlag, value); }
        }
        public string DetailType
        {
            get { return _detailType; }
            set { SetProperty(ref _detailType, value); }
        }
        public string EditMsg
        {
            get { return _editMsg; }
            set { SetProperty(ref _editMsg, value); }
        }
        public int Switched
        {
            get { return _switched; }
            set { SetProperty(ref _switched, value); }
        }
        public string UserType
        {
            get { return _userType; }
            set { SetProperty(ref _userType, value); }
        }
        public int Loading
        {
            get { return loading; }
            set { SetProperty(ref loading, value); }
        }
        public Factory MyFactory
        {
            get { return _myFactory; }
            set {SetProperty(ref _myFactory, value);}
        }
        public OrderReturn[] MyReturn
        {
            get { return _myReturn; }
            set { SetProperty(ref _myReturn, value); }
        }
        public CommonMsg MyGuan
        {
            get { return _myGuan; }
            set { SetProperty(ref _myGuan, value); }
        }
        public UserInfo MyOperator
        {
            get { return _myOperator; }
            set { SetProperty(ref _myOperator, value); }
        }
        public int IsDesign
        {
            get { return _isDesign; }
            set { SetProperty(ref  _isDesign, value); }
        }
        public string TabName1
        {
            get { return _tabName1; }
            set { SetProperty(ref _tabName1, value); }
        }
        public string TabName2
        {
            get { return _tabName2; }
            set { SetProperty(ref _tabName2, value); }
        }
        public string TabName3
        {
            get { return _tabName3; }
            set { SetProperty(ref _tabName3, value); }
        }
        public string ErrMsg
        {
            get { return _errMsg; }
            set { SetProperty(ref _errMsg, value); }
        }
        public string SelName
        {
            get { return _selName; }
            set { SetProperty(ref _selName, value); }
        }
        /// <summary>
        /// Id of the first entry of the loaded return_list, or "0" when GetDetail had to create a
        /// placeholder. EditReturn and SaveFileDs send it as the record id.
        /// </summary>
        public string ReturnId { get; set; }
        public UserInfo MyUserInfo
        {
            get { return _myUserInfo; }
            set { SetProperty(ref _myUserInfo, value); }
        }
        public string Designor { get { return _designor; }
            set { SetProperty(ref _designor, value); }
        }
        public int ClinicIdx
        {
            get { return _clinic_idx; }
            set { SetProperty(ref _clinic_idx, value); }
        }
        public DesInfo MyDesInfo
        {
            get { return _myDesInfo; }
            set { SetProperty(ref _myDesInfo, value); }
        }
        public AuditInfo MyAuditInfo
        {
            get { return _myAuditInfo; }
            set { SetProperty(ref _myAuditInfo, value); }
        }
        public string CateName
        {
            get { return _cateName; }
            set { SetProperty(ref _cateName, value); }
        }
        public string PunishCause
        {
            get { return _punishCause; }
            set { SetProperty(ref _punishCause, value); }
        }
        public string PunishResult
        {
            get { return _punishResult; }
            set { SetProperty(ref _punishResult, value); }
        }
        public string PunishContent
        {
            get { return _punishContent; }
            set { SetProperty(ref _punishContent, value); }
        }
        public string PunishMoney
        {
            get { return _punishMoney; }
            set { SetProperty(ref _punishMoney, value); }
        }
        public string Ex_code
        {
            get { return _ex_code; }
            set { SetProperty(ref _ex_code, value); }
        }
        public List<string> JtB0Dis
        {
            get { return _jtB0Dis; }
            set { SetProperty(ref _jtB0Dis, value); }
        }
        public List<string> JtB1Dis
        {
            get { return _jtB1Dis; }
            set { SetProperty(ref _jtB1Dis, value); }
        }
        public CateGory[] MyCat { get; set; }

        /// <summary>
        /// RefVM resets both to empty arrays. FormProjects builds its projects from the material
        /// arrays, not from these.
        /// </summary>
        private Project[] Jt0Projects { get; set; }
        private Project[] Jt1Projects { get; set; }
        public string OId { get; set; }
        public string OrderId { get; set; }
        public int ProjectFlag
        {
            get { return _projectFlag; }
            set { SetProperty(ref _projectFlag, value); }
        }
        /// <summary>
        /// Attachment lists of the rework record, one per type key that UpFile and SaveFile use:
        /// cbct, ks, bs, qt, and des for FileDs. Each edit assigns a new array so that the setter
        /// fires.
        /// </summary>
        private File[] _fileCbct;
        public File[] FileCbct
        {
            get { return _fileCbct; }
            set { SetProperty(ref _fileCbct, value); }
        }
        private File[] _fileKs;
        public File[] FileKs
        {
            get { return _fileKs; }
            set { SetProperty(ref _fileKs, value); }
        }
        private File[] _fileBs;
        public File[] FileBs
        {
            get { return _fileBs; }
            set { SetProperty(ref _fileBs, value); }
        }
        private File[] _fileQt;
        public File[] FileQt
        {
            get { return _fileQt; }
            set { SetProperty(ref _fileQt, value); }
        }
        private File[] _fileDs;
        public File[] FileDs
        {
            get
            {
                return _fileDs;
            }
            set { SetProperty(ref _fileDs, value); }
        }
        /// <summary>
        /// The Raw arrays hold the attachments of the order itself, as opposed to those of its
        /// rework record held by the arrays above.
        /// </summary>
        private File[] _fileCbctRaw;
        public File[] FileCbctRaw
        {
            get { return _fileCbctRaw; }
            set { SetProperty(ref _fileCbctRaw, value); }
        }
        private File[] _fileKsRaw;
        public File[] FileKsRaw
        {
            get { return _fileKsRaw; }
            set { SetProperty(ref _fileKsRaw, value); }
        }
        private File[] _fileBsRaw;
        public File[] FileBsRaw
        {
            get { return _fileBsRaw; }
            set { SetProperty(ref _fileBsRaw, value); }
        }
        private File[] _fileQtRaw;
        public File[] FileQtRaw
        {
            get { return _fileQtRaw; }
            set { SetProperty(ref _fileQtRaw, value); }
        }
        private File[] _fileDsRaw;
        public File[] FileDsRaw
        {
            get
            {
                return _fileDsRaw;
            }
            set { SetProperty(ref _fileDsRaw, value); }
        }
        /// <summary>
        /// Draft rebuilt by RefVM and filled by GetDetail. OrderSave is pointed at this same
        /// instance whenever OrderSave is still null, so after the first load both names share one
        /// object.
        /// </summary>
        private OrderSubmit _orderSaveTmp;
        public OrderSubmit OrderSaveTmp
        {
            get { return _orderSaveTmp; }
            set { SetProperty(ref _orderSaveTmp, value); }
        }
        /// <summary>
        /// Read by SortPos, SetkqFlag, GetFactoryCate, selDocCol and editOrderPlate. Once assigned,
        /// it is not replaced when a later RefVM creates a new OrderSaveTmp.
        /// </summary>
        private OrderSubmit _orderSave;
        public OrderSubmit OrderSave
        {
            get { return _orderSave; }
            set { SetProperty(ref _orderSave, value); }
        }
        /// <summary>
        /// Order detail as returned by the server. Several methods read and change it through the
        /// orderUpdate field, which holds the same object.
        /// </summary>
        private OrderDet orderUpdate;
        public OrderDet OrderUpdate
        {
            get { return orderUpdate; }
            set { SetProperty(ref orderUpdate, value); }
        }
        /// <summary>
        /// Filled by the keyword search in GetClinic. Auditors below is filled by GetUserList,
        /// which runs only for user type "9".
        /// </summary>
        private AuditInfo[] _clinics;
        public AuditInfo[] Clinics
        {
            get { return _clinics; }
            set { SetProperty(ref _clinics, value); }
        }
        private UserInfo[] _auditors;
        public UserInfo[] Auditors
        {
            get { return _auditors; }
            set { SetProperty(ref _auditors, value); }
        }
        /// <summary>
        /// Materials of projects that are not type "2". CollectMate and SetMat pick this array when
        /// jtValue is "0", and FormProDeal turns it into projects that keep each material's own
        /// chi_type.
        /// </summary>
        private Material[] _jt0Mate;
        public Material[] Jt0Mate
        {
            get { return _jt0Mate; }
            set { SetProperty(ref _jt0Mate, value); }
        }
        /// <summary>
        /// Materials of type "2" projects, picked by jtValue "1". FormProDeal skips entries here
        /// that have an empty GoodsName, and derives their chi_type from the tooth string.
        /// </summary>
        private Material[] _jt1Mate;
        public Material[] Jt1Mate
        {
            get { return _jt1Mate; }
            set { SetProperty(ref _jt1Mate, value); }
        }
        public ICommand MyChange { get; set; }

        public event JtSetDelegate JtSet;
        public delegate void JtSetDelegate(string jtValue);

        /// <summary>
        /// All four commands are created in the constructor. MyCmd deletes or downloads
        /// attachments, MyImg previews an image, SendFile uploads and MyEscape closes the window;
        /// MyCmd, MyImg and SendFile cast their parameter to ExCommandParameter.
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyImg { get; set; }
        public DelegateCommand<object> MyEscape{ get; set; }
        public DelegateCommand<object> SendFile { get; set; }
        /// <summary>
        /// 恢复标记，1-恢复中，0-非恢复中
        /// </summary>
        public int RecoverFlag = 1;
        //返工件
        public OrderReturnViewModel(string _OId,string _DetailType)
        {
            // Marks the model busy and sets display defaults before the asynchronous loads start.
            // RefVM, GetUserList (user type "9" only) and GetcommonMsg are launched through
            // FunctionHelp.InvokeAsyncMethod without awaiting. The constructor therefore returns
            // before any data arrives, and bindings must cope with the starting values set here.
            this.Loading = 1;
            Askbtn = "设为待问";
            this.UserType = LoginInfo.CurrentUser.UserType;
            OId = _OId;
            DetailType = _DetailType; //1为正常单 2为伪删单，3为区分正常单与伪删单，加伪删单详情查看入口用
            NeedUp = 0;
            OpenWin = 0;
            _retIndex = 1;
            IsDesign = 0;
            EditMsg = "0";
            Switched = 0;
            Edit0 = "0";
            Edit1 = "0";
            PrintFlag = "0";
            PlatType = "0";
            MyHeight = 350;
            // Fresh dictionaries with empty "AB" and "CD" lists, so GetDetail can index both keys
            // without checking.
            jtB1 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            jtB0 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            // Two empty entries, so that bindings to index 0 and 1 resolve before GetDetail fills
            // them.
            JtB0Dis= new List<string>() { "", "" };
            JtB1Dis = new List<string>() { "", "" };
            FunctionHelp.InvokeAsyncMethod<string>(() => RefVM());
            if (UserType == "9")
            {
                FunctionHelp.InvokeAsyncMethod<string>(() => GetUserList());
                // EditMsg becomes "1" only for user type "9"; every other user keeps the "0" set
                // above.
                EditMsg = "1";
            }
            MyImg = new DelegateCommand<object>(OnImg);
            MyCmd = new DelegateCommand<object>(OnCmd);
            SendFile = new DelegateCommand<object>(UpFile);
            MyEscape = new DelegateCommand<object>(OnEscape);
            FunctionHelp.InvokeAsyncMethod<string>(() => GetcommonMsg());
        }
        /// <summary>
        /// Starts RefVM without awaiting it and returns an empty string at once. With no await
        /// inside, the returned task is already complete and says nothing about whether the reload
        /// succeeded.
        /// </summary>
        public async Task<string> RefVMAsync()
        {

            FunctionHelp.InvokeAsyncMethod<string>(() => RefVM());
            return "";
        }
        /// <summary>
        /// Resets the draft and flags, loads the order through GetDetail, then derives display text
        /// and permission flags from the loaded status and the current user type. It returns
        /// GetDetail's error message, or "" both on success and when no detail object came back. In
        /// those early-return cases RecoverFlag stays at 1, so material edits remain blocked.
        /// </summary>
        public async Task<string> RefVM()
        {
            ProjectFlag = 1;
            ClinicIdx = 0;
            OrderSaveTmp = new OrderSubmit();
            // clinic_id starts at "0", and GetDetail replaces it only when the loaded order has a
            // user.
            OrderSaveTmp.clinic_id = "0";
            Jt0Projects = new Project[0];
            Jt1Projects = new Project[0];
            Jt0Mate = new Material[0];
            Jt1Mate = new Material[0];
            SelName = "清 空";
            CateName = "固定修复";
            Designor = "待指定";
            // GetDetail fills the fresh OrderSaveTmp. OrderSave is assigned only while it is null,
            // here or inside GetClinic, so a second RefVM leaves OrderSave on the draft of the
            // first load.
            string errMsg = await GetDetail();
            if ((errMsg != "") || (OrderUpdate == null))
            {
                return errMsg;
            }

            // Status "10" shows the designer's return reason and status "11" the factory's. Any
            // other status leaves ReturnInfor as it was.
            if (OrderUpdate.status == "10")
            {
                ReturnInfor = "退单原因：" + OrderUpdate.return_design;
            }
            if (OrderUpdate.status == "11")
            {
                ReturnInfor = "退单原因：" + OrderUpdate.return_factory;
            }
            // When the order is already marked "1", the ask button offers cancelling; otherwise it
            // keeps the set-as-ask text from the constructor.
            if(OrderUpdate.is_ask == "1")
            {
                Askbtn = "取消待问";
            }
            ShowUrgent = OrderUpdate.is_urgent;
            // A missing colour is shown as the word for none rather than left blank.
            if (string.IsNullOrEmpty(OrderSaveTmp.color)) {
                OrderSaveTmp.color = "无";
            }
            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;               
            }            
            // Type "1" is labelled full process and anything else design only. GetDetail has
            // already turned OrderSaveTmp.type into these labels, so the raw code is read from
            // OrderUpdate.
            RetType = "(返工件—" +(OrderUpdate.type=="1"?"全流程":"仅设计")+")";           
           
            // Loading is done, and from here CollectMate and SetMat accept edits. An early return
            // above leaves the flag at 1.
            RecoverFlag = 0;
            // AddProject, and UploadFile below, is "1" for user type "9" in every status. Types
            // "0" and "3" get "1" when FunctionHelp.Contain matches the status against 2, 6, 7 and
            // 9, and type "1" gets it when the status is "4". Example: type "3" with status "7"
            // gives "1", while the same user with status "4" gives "0".
            if (UserType == "9" || (((UserType == "0" || UserType == "3") && FunctionHelp.Contain(OrderSave.status, "2,6,7,9", ",")) || (UserType == "1" && OrderSave.status == "4")))
            {
                AddProject = "1";
            }
            else {
                AddProject = "0";
            }
            UploadFile = AddProject;
            // VersFlag stays "0" unless user type and status pair up. Types 0 or 3 with status 2
            // give "2", type 1 with status 3 or 4 copies the status, and type 2 with status 6 or 7
            // copies the status.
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
        /// 附件上传
        /// </summary>
        /// <param name="cmdParams"></param>
        public void UpFile(object cmdParams)
        {
            // The patient name is part of the uploaded file's name, so it is required first. The
            // flow is: pick a local file, build a server name from the type prefix, patient name
            // and time, upload it, append the returned File to the list for that type, then run
            // SaveFile with an empty id.
            if (string.IsNullOrEmpty(orderUpdate.patient_name))
            {
                FunctionHelp.ShowMsgBox("请先输入患者姓名！", 2);
                return;
            }
            // Parameter carries the attachment type key: cbct, des, ks, bs or qt.
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            string info = string.Empty;
            OpenFileDialog fileDialog = new OpenFileDialog();
            // Cancelling or closing the dialog returns false or null and ends the upload with
            // nothing changed.
            if (fileDialog.ShowDialog() != true)
            {
                return;
            }
            info = fileDialog.FileName;
            string ext = System.IO.Path.GetExtension(info);
            string fileType = exc.Parameter.ToString();
            //1. 调用上传开始接口
            string path = "/api/common/upload";
            // Files go into a per-day server folder: order/ followed by the current date in
            // yyyy-MM-dd form.
            int timeout = 30;
            string filePath = @"order/" + DateTime.Now.ToString("yyyy-MM-dd");
            string name = "";
            // Only four types get a prefix. For "qt", name stays empty here, so the final name
            // starts with the patient name.
            switch (fileType)
            {
                case "cbct":
                    name = "CbCT-";
                    break;
                case "des":
                    name = "设计资料-";
                    break;
                case "ks":
                    name = "口扫数据-";
                    break;
                case "bs":
                    name = "相关照片-";
                    break;
            }           
                // Example: type "ks", patient "P" and extension ".stl" at 14:05:09 give the ks
                // prefix followed by "P(140509).stl". Two uploads for the same patient within one
                // second get the same name.
                name = name + orderUpdate.patient_name + "("+ System.DateTime.Now.ToString("HHmmss") + ")" + ext;
            string qs = "?serverPath=" + filePath + "&name=" + name;
            try
            {
                // FunctionHelp.UpFile returns the raw response text, and an empty string skips the
                // list update.
                string msg = FunctionHelp.UpFile(path + qs, info, name, timeout, myPage);
                if (msg != "")
                {
                    // The Result's data member is serialised again and read back as a File, which
                    // turns the loosely typed payload into the model.
                    File file = JsonConvert.DeserializeObject<File>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<Result>(msg).data));
                    switch (fileType)
                    {
                        case "cbct":
                            // Append builds a new array, and assigning it through the property
                            // raises the change notification the list binding needs.
                            FileCbct=FileCbct.Append(file);
                            break;
                        case "des":
                            FileDs=FileDs.Append(file);
                            break;
                        case "ks":
                            FileKs=FileKs.Append(file);
                            break;
                        case "bs":
                            FileBs=FileBs.Append(file);
                            break;
                        case "qt":
                            FileQt=FileQt.Append(file);
                            break;
                    }
                    // With an empty id, SaveFile only rebuilds a local id list, so nothing is sent
                    // here. SaveOrder sends the lists later.
                    SaveFile(fileType, "");
                }
            }
            catch (Exception e)
            {
                Result.Error("上传失败！" + e.Message);
            }
        }
        //处理FileCbct,保存操作
        private void SaveFile(string fileType,string fileId)
        {
            // Edits one attachment list in memory. A fileId starting with "-" marks a deletion:
            // the file whose id equals fileId with every hyphen removed is taken out of the list
            // for fileType. Example: fileId "-12" over files 10, 12 and 15 builds ids "10,15" and
            // assigns a new array without file 12. A fileId without a leading "-" changes no list.
            File[] files = null;
            switch (fileType)
            {
                case "cbct": files = FileCbct;
                    break;
                case "des":
                    files = FileDs;
                    break;
                case "ks":
                    files = FileKs;
                    break;
                case "bs":
                    files = FileBs;
                    break;
                case "qt":
                    files = FileQt;
                    break;
            }
            StringBuilder ids = new StringBuilder();
            File mFile = null;
            foreach (File f in files)
            {
                if (fileId.IndexOf("-") == 0 && fileId.Replace("-", "") == f.id)
                {
                    mFile = f;
                }
                else
                {
                    if (ids.Length > 0)
                    {
                        ids.Append(",");
                    }
                    ids.Append(f.id);
                }
            }
            if (fileId.IndexOf("-") == 0)
            {
                switch (fileType)
                {
                    case "cbct":
                        FileCbct=FileCbct.Remove(mFile);
                        break;
                    case "des":
                        FileDs=FileDs.Remove(mFile);
                        break;
                    case "ks":
                        FileKs = FileKs.Remove(mFile);
                        break;
                    case "bs":
                        FileBs = FileBs.Remove(mFile);
                        break;
                    case "qt":
                        FileQt = FileQt.Remove(mFile);
                        break;
                }
            }
            else
            {
                if (fileId != "")
                {
                    if (ids.Length > 0)
                    {
                        ids.Append(",");
                    }
                    ids.Append(fileId);
                }
            }
        }
        //删除一个附件
        private void DelFile(ExCommandParameter exc, string fileType,string id)
        {
            // Asks for confirmation with the sender as owner, and only an explicit true goes on.
            // OnCmd has already prefixed the id with "-", which makes SaveFile remove the file
            // rather than add it.
            bool? flag = FunctionHelp.showConfirm("确定要删除该记录吗？", exc.Sender);
            if (flag == true)
            {
                SaveFile(fileType, id);
            }
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        public async Task<string> GetDetail()
        {
            // Loads the order detail into the view model: the newest rework record's attachments,
            // the order's own attachments, the people involved, and a draft OrderSubmit with
            // display-ready patient, type and tooth data. It returns the server message when the
            // final result code is 0, and an empty string otherwise.
            string myName = OrderSaveTmp.patient_name;
            ErrMsg = "";
            HttpValid.Init();
            string path = "/api/order/getDetail";
            int timeout = 30;
            // The type value chooses which kind of order is looked up, using the codes listed at
            // the constructor. The request below may be repeated with other types.
            string[] parms = { "id" , "type" };
            string[] vals = { OId,DetailType };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    // When the code is 0, the request is retried with type "3" unless that was the
                    // starting type, and then with "2" unless that was the starting type. Example:
                    // DetailType "1" tries 1, 3, 2; "2" tries 2, then 3; "3" tries only 3.
                    if (res.code == 0 && DetailType != "3")
                    {
                        vals[1] = "3";
                        postData = FunctionHelp.f_get_postbody(parms, vals);
                        res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                        if (res.code == 0 && DetailType != "2")
                        {
                            vals[1] = "2";
                            postData = FunctionHelp.f_get_postbody(parms, vals);
                            res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                        }
                    }
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string jsonStr = JsonConvert.SerializeObject(res.data);
                        OrderUpdate = (OrderDet)JsonConvert.DeserializeObject<OrderDet>(jsonStr);
                        // A null detail is not treated as an error here; RefVM sees that
                        // OrderUpdate is null and stops.
                        if (OrderUpdate == null)
                        {
                            return "";
                        }
                        // With no rework record yet, a placeholder with id "0" and empty lists
                        // stands in so the bindings below get arrays. It sets no file_qt, and
                        // SaveOrder checks FileQt for null before using it.
                        if ((orderUpdate.return_list == null) || (orderUpdate.return_list.Length == 0))
                        {
                            orderUpdate.return_list = new OrderRet[] { new OrderRet()
                            {
                                id = "0",
                                newest = "1",
                                oid = OId,
                                file_cbct = new File[0],
                                file_ks = new File[0],
                                file_bs = new File[0],                                
                                file_ds = new File[0],
                                ex_code = "",
                                reason = "",
                                desc = ""
                            } };
                        }
                        if (orderUpdate.return_list != null)
                        {
                            // Entry 0 is treated as the current rework record and marked newest.
                            // Its lists and ex_code become the editable attachment properties.
                            ReturnId = orderUpdate.return_list[0].id.ToString();
                            OrderUpdate.return_list[0].newest = "1";
                            FileCbct = orderUpdate.return_list[0].file_cbct;  
                            FileDs = orderUpdate.return_list[0].file_ds;
                            FileKs = orderUpdate.return_list[0].file_ks;                            
                            FileBs = orderUpdate.return_list[0].file_bs;
                            FileQt = orderUpdate.return_list[0].file_qt;                          
                            Ex_code = orderUpdate.return_list[0].ex_code;
                        }
                        // A missing sid becomes "0" before it is copied into the draft and later
                        // sent by SaveAudit.
                        if (string.IsNullOrEmpty(OrderUpdate.sid))
                        {
                            OrderUpdate.sid = "0";
                        }
                        FileCbctRaw = OrderUpdate.file_cbct;
                        FileDsRaw = OrderUpdate.file_ds;
                        FileKsRaw = OrderUpdate.file_ks;
                        FileBsRaw = OrderUpdate.file_bs;
                        FileQtRaw = OrderUpdate.file_qt;
                        MyUserInfo = OrderUpdate.user;
                        MyDesInfo = OrderUpdate.design;
                        MyFactory = OrderUpdate.factory;
                        MyOperator = OrderUpdate.operater;
                        MyAuditInfo = OrderUpdate.auditer;
                        MyGuan = OrderUpdate.param_guan;
                        MyReturn = OrderUpdate.return_order;
                        // A blank operator nick name falls back to the company, and the operator's
                        // name gets the mobile number in brackets: name "N" with mobile "M"
                        // becomes "N(M)". The detail is deserialised again on each load, so the
                        // suffix is added once per load.
                        if (MyOperator != null)
                        {
                            MyOperator.nick_name = (string.IsNullOrEmpty(MyOperator.nick_name) ? MyOperator.company : MyOperator.nick_name);
                            MyOperator.name = MyOperator.name + "(" + MyOperator.mobile + ")";
                        }

                        if (MyUserInfo != null)
                        {
                            MyUserInfo.nick_name = (string.IsNullOrEmpty(MyUserInfo.nick_name) ? MyUserInfo.company : MyUserInfo.nick_name);
                        }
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
                        // Both flags start at 0 in the draft and are stored as serialised text.
                        // SetkqFlag overwrites them, and SortPos reads them back.
                        Hashtable kqFlag = new Hashtable();
                        kqFlag.Add("AB", 0);
                        kqFlag.Add("CD", 0);
                        OrderSaveTmp.kqFlagHt = FunctionHelp.SerializeObject(kqFlag);
                        Material[] mater =null;
                        // These lengths, taken before the loop, decide whether the loop may write
                        // material arrays into the draft. With OrderSaveTmp fresh from RefVM they
                        // are 0, so each project's material is added to the draft. An array that
                        // was already non-empty is left as it was.
                        int jt1Len = (OrderSaveTmp.jt1Mate == null ? 0 : OrderSaveTmp.jt1Mate.Length);
                        int jt0Len = (OrderSaveTmp.jt0Mate == null ? 0 : OrderSaveTmp.jt0Mate.Length);
                        Dictionary<string, ArrayList> tmpArr = null;
                        // Each project feeds two things: its teeth go into jtB1 (type "2") or jtB0
                        // (other types), and one Material goes into the matching material array. A
                        // type "2" project also switches CateName from fixed restoration to
                        // implant restoration and lowers MyHeight.
                        foreach (Project pp in OrderSaveTmp.project)
                        {
                            if (pp.type == "2")
                            {
                                tmpArr = jtB1;
                                mater = OrderSaveTmp.jt1Mate;
                                if (CateName == "固定修复")
                                {
                                    CateName = "种植修复";
                                }
                                MyHeight = 290;                                
                            }
                            else
                            {
                                tmpArr = jtB0;
                                mater = OrderSaveTmp.jt0Mate;
                            }
                            // Tooth lists of chi_type "0" and "1" are kept as given. Other kinds
                            // go through LgDis, which rewrites runs of adjacent teeth as ranges.
                            if ((pp.chi_type != "1") && (pp.chi_type != "0"))
                            {
                                pp.tooth = this.LgDis(pp.tooth);
                            }
                            foreach (string t in FunctionHelp.f_split(pp.tooth, ","))
                            {
                                // Example: "A3,B1,C2" puts A3 and B1 under "AB" and C2 under "CD",
                                // and a tooth already in its bucket is not added again. A range
                                // such as "A2-B2" is stored as one entry under the key of its
                                // first letter.
                                string key = (("AB".IndexOf(t.Substring(0, 1)) == -1) ? "CD" : "AB");
                                if (tmpArr[key].Contains(t) == false)
                                {
                                    tmpArr[key].Add(t);
                                }
                            }
                            // A uniid of "pro" plus the project id marks materials that came from
                            // saved projects. int.Parse throws on a non-numeric num, and the catch
                            // below turns that into a load failure.
                            mater =mater.Append(new Material() {
                                id=pp.pid, uniid = "pro"+pp.id, proid=pp.id, Pos = pp.tooth, GoodsName = pp.title, GoodsNum = int.Parse(pp.num), chi_type = pp.chi_type, JtPlat = pp.system_zz, JtModel = pp.system_xh, exclude =pp.exclude, is_compensate="0"
                            });
                            // mater is read from the draft again at the top of each iteration, so
                            // writing it back here is what makes materials accumulate. Example:
                            // two type "2" projects give jt1Mate [m1] after the first and [m1, m2]
                            // after the second.
                            if (pp.type == "2")
                            {
                                jtB1 = tmpArr;
                                if (jt1Len==0) { OrderSaveTmp.jt1Mate = mater; }
                            }
                            else
                            {
                                jtB0 = tmpArr;
                                if (jt0Len == 0) { OrderSaveTmp.jt0Mate = mater; }
                            }                            
                        }
                       
                        // Stored as the JSON of jtB0, then a semicolon, then the JSON of jtB1.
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
                        // New lists are assigned so the setter fires; ArrToStr joins each bucket
                        // with commas.
                        JtB0Dis=new List<string>() { 
                            FunctionHelp.ArrToStr(jtB0["AB"], ","), 
                            FunctionHelp.ArrToStr(jtB0["CD"], ","),
                        };
                        JtB1Dis = new List<string>() {
                            FunctionHelp.ArrToStr(jtB1["AB"], ","),
                            FunctionHelp.ArrToStr(jtB1["CD"], ","),
                        };
                        OrderSaveTmp.status = orderUpdate.status;
                        OrderSaveTmp.illegal_design = orderUpdate.illegal_design;
                        // From here on the draft holds display text, not codes. Sex "1" becomes
                        // male and anything else female; type "1" becomes full process and
                        // anything else design only.
                        OrderSaveTmp.patient_sex = (OrderSaveTmp.patient_sex == "1" ? "男" : "女");
                        OrderSaveTmp.type = (OrderSaveTmp.type == "1" ? "全流程" : "仅设计");
                        // Runs the clinic search synchronously with the clinic's nick name.
                        // GetClinic also assigns OrderSave when it is still null, which is where
                        // the first load links OrderSave to this draft.
                        GetClinic(OrderSaveTmp.clinic_name);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from parsing above, becomes an error Result, so the
                // check below reports it through ErrMsg.
                res = Result.Error("取订单详情失败！" + e.Message);
            }
            // A final code of 0 counts as failure; its message is kept in ErrMsg and returned.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return ErrMsg;
            }

            return "";

        }
        //返工提交方法
        public string SaveOrder(string RetReason)
        {
            // Submits the rework. It requires a reason, sends the ids of the cbct, bs, ks and qt
            // attachments as comma lists, and returns the id of the created record. It returns ""
            // on a failed validation, when the server gives no id, or when called while Loading is
            // 1.
            if (Loading == 1)
            {
                return "";
            }
            Loading = 1;
            Window myPg = myPage as Window;
            string err = "";
            // err is always empty at this point, so only the reason decides. An empty reason shows
            // a prompt and resets loading.
            if ((err == "") && (RetReason==""))
            {
                err = "请输入返工原因！";
            }
            if (err != "")
            {
                this.loading = 0;
                FunctionHelp.ShowMsgBox(err,2);
                return "";
            }
            // Shows a wait indicator over the host window. hideWait below closes it with the
            // result message after both success and exception.
            FunctionHelp.showWait(myPg,"");
            StringBuilder ids_cbct = new StringBuilder();StringBuilder ids_bs = new StringBuilder();
            StringBuilder ids_qt = new StringBuilder();StringBuilder ids_ks = new StringBuilder();
            // Example: FileCbct with ids 5 and 9 gives "5,9", and an empty list gives "". FileDs
            // is not part of this request.
            foreach (File f in this.FileCbct)
            {
                if (ids_cbct.Length > 0)
                {
                    ids_cbct.Append(",");
                }
                ids_cbct.Append(f.id);
            }
            foreach (File f in this.FileBs)
            {
                if (ids_bs.Length > 0)
                {
                    ids_bs.Append(",");
                }
                ids_bs.Append(f.id);
            }
            // Only FileQt is checked for null; the other three lists are expected to hold at least
            // an empty array after GetDetail.
            if (this.FileQt != null)
            {
                foreach (File f in this.FileQt)
                {
                    if (ids_qt.Length > 0)
                    {
                        ids_qt.Append(",");
                    }
                    ids_qt.Append(f.id);
                }
            }
            foreach (File f in this.FileKs)
            {
                if (ids_ks.Length > 0)
                {
                    ids_ks.Append(",");
                }
                ids_ks.Append(f.id);
            }
            string ID = "";
            ErrMsg = "";
            HttpValid.Init();
            string path = "/api/order/handleReturn";
            int timeout = 30;
            string[] parms = { "id", "reason", "file_cbct", "file_bs", "file_ks", "file_qt" };
            string[] vals = { OId.ToString(), RetReason, ids_cbct.ToString(), ids_bs.ToString(), ids_ks.ToString(), ids_qt.ToString() };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        // The data payload is read as a CommonMsg, and its id is the id of the new
                        // record.
                        CommonMsg ss = JsonConvert.DeserializeObject<CommonMsg>(res.data.ToString());
                        if (ss != null)
                        {
                            ID = ss.id;
                        }
                        res.msg = "提交返工单成功！";
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("提交返工单失败！" + e.Message);
            }            
            this.loading = 0;
            FunctionHelp.hideWait(myPg, res.msg);
            return ID;
        }
        /// <summary>
        /// Collapses the run of adjacent teeth around first into one range and removes each tooth
        /// it uses from myarr. Tooth codes are one letter plus one digit. The walk goes down from
        /// first towards 1 in the same letter, then up from first towards 8; a run that reaches 1
        /// may continue into the partner letter (A with B, C with D). It returns range unchanged
        /// when the run is a single tooth, and otherwise the two ends joined by "-".
        /// </summary>
        public string LgDis0(string range,ref ArrayList myarr,string first)
        {
            int s = 0; int e = 0; int flag = 0;
            string next = first.Substring(0, 1);string lastnext = "";
            string pre = next; int k1 = int.Parse(first.Substring(1, 1));
            // Removes the current tooth and moves down while the next lower number of the same
            // letter is still in myarr. Reaching 1 sets flag, which allows the crossing into the
            // partner letter.
            while (true)
            {
                myarr.Remove(next+k1.ToString());
                if (k1 == 1) { break; }
                if (!myarr.Contains(next + (k1 -1).ToString())) { break; }
                k1 = k1 - 1;
            }
            if (k1 == 1) { flag = 1; }
            // A B or D run that reached 1 continues into A or C, counting up from 1 while teeth
            // are present. If the partner letter has no 1, the crossing is dropped and k1 goes
            // back to 1.
            if ((next == "B") || (next == "D"))            
            {
                if (flag == 1)
                {                   
                    lastnext = (next == "B" ? "A" : "C");
                    k1 = 0;                        
                    while (true)
                    {
                        myarr.Remove(lastnext + k1.ToString());
                        if (k1 == 8) { break; }
                        if (!myarr.Contains(lastnext + (k1 + 1).ToString())) { break; }
                        k1 = k1 + 1;
                    }
                    if (k1 == 0)
                    {
                        lastnext = "";
                        k1 = 1;
                    }
                }
                
            }
            // s is the low end of the span: the lowest number reached in this letter, or the
            // highest number reached in the partner letter after a crossing.
            s = k1;
            k1 = int.Parse(first.Substring(1, 1));
            // Walks up from first in the same letter, at most to 8, removing each tooth.
            while (true)
            {
                myarr.Remove(next + k1.ToString());
                if (k1 == 8) { break; }
                if (!myarr.Contains(next + (k1+1).ToString())) { break; }
                k1 = k1+1;
            }
            // An A or C run that reached 1 crosses into B or D instead. Its own top becomes s, and
            // the partner letter's top becomes e.
            if ((next == "A") || (next == "C"))
            {
                if (flag == 1)
                {
                    s = k1;
                    lastnext = (next == "A" ? "B" : "D");
                    k1 = 0;                 
                    while (true)
                    {
                        myarr.Remove(lastnext + k1.ToString());
                        if (k1 == 8) { break; }
                        if (!myarr.Contains(lastnext + (k1 + 1).ToString())) { break; }
                        k1 = k1 + 1;
                    }
                    if (k1 == 0)
                    {
                        lastnext = "";
                        k1 = 1;
                    }                   
                }
            }
            e = k1;
            // Example: myarr [A2, A1, B1, B2] with first "A2" goes down to A1 (flag 1), stops at
            // A2 going up, and crosses to B2, giving "A2-B2" and an empty myarr. [B3, B2, B1, A1]
            // with first "B3" gives "A1-B3". [A5, B2] with first "A5" has both ends at A5, so
            // range comes back unchanged and only A5 is removed.
            if ((lastnext == "" ? next : lastnext) + s.ToString() == next + e.ToString()) {return range;}
            // A and C ranges are written starting in their own letter. B and D ranges start in the
            // partner letter when a crossing happened.
            if ((next == "A") || (next == "C"))
            {
                return next + s.ToString() + "-" + (lastnext == "" ? next : lastnext) + e.ToString();
            }
            else {
                return (lastnext == "" ? next : lastnext) + s.ToString() + "-" + next + e.ToString();
            }
        }       
       /// <summary>
       /// 将牙位的每一段逻辑化，方便显示
       /// </summary>
       /// <param name="range"></param>
       /// <returns></returns>
        public string LgDis(string range)        
        {
            // Leaves range as it is when it already contains a range or holds a single tooth.
            // Otherwise it runs LgDis0 from the first tooth; if that produced a range, the teeth
            // FunctionHelp.splitA lists for it are taken out of range, and the range goes after
            // what is left. A second pass over the leftovers, started from their last tooth, may
            // add up to two more ranges, cc and dd, depending on which letters b and the first
            // leftover tooth contain. A second-pass result without "-" is discarded.
            if ((range.IndexOf("-") >= 0)||(range.IndexOf(",") < 0)) {return range;}
            ArrayList arr = FunctionHelp.f_split(range, @",");            
            string b=LgDis0(range, ref arr, arr[0].ToString()); // 从前面开始逻辑化
            if (b.IndexOf("-") >= 0)
            {
                foreach (string item in FunctionHelp.splitA(b))
                {
                    // Each tooth is removed together with a neighbouring comma so the list stays
                    // comma-separated. range becomes empty when every tooth was in the run.
                    range = range.Replace("," + item, "").Replace(item + ",", "").Replace(item, "");
                }
                // Example shape: leftovers "C3,C4" and run "A2-B2" give "C3,C4,A2-B2".
                b = (range==""?"":range+",")+b;
            }
           
            string cc = "", dd = "";
            if (range != "")
            {
                arr = FunctionHelp.f_split(range, @",");
                string firstv = arr[0].ToString();
                if ((b.IndexOf("A") >= 0) || (b.IndexOf("B") >= 0))
                {
                    if ((firstv.IndexOf("C") >= 0) || (b.IndexOf("D") >= 0))
                    {
                        cc = LgDis0(range, ref arr, arr[arr.Count -1].ToString()); // 从后面开始逻辑化
                        if (cc.IndexOf("-") < 0) { cc = ""; }
                    }
                }
                // The cc pass shortened arr, so dd is tried only when teeth remain.
                if (arr.Count > 0)
                {
                    if ((b.IndexOf("C") >= 0) || (b.IndexOf("D") >= 0))
                    {
                        if ((firstv.IndexOf("A") >= 0) || (b.IndexOf("B") >= 0))
                        {
                            dd = LgDis0(range, ref arr, arr[arr.Count - 1].ToString()); // 从后面开始逻辑化
                            if (dd.IndexOf("-") < 0) { dd = ""; }
                        }
                    }
                }
             }
            if ((cc != "") || (dd != ""))
            {
                foreach (string item in FunctionHelp.splitA(cc))
                {
                    b = b.Replace("," + item, "").Replace(item + ",", "").Replace(item, "");
                }
                foreach (string item in FunctionHelp.splitA(dd))
                {
                    b = b.Replace("," + item, "").Replace(item + ",", "").Replace(item, "");
                }
                // Teeth of the second-pass ranges are stripped from b and the ranges are appended.
                // Example: b "C3,C4,A2-B2" with cc "C3-C4" ends as "A2-B2,C3-C4" when splitA lists
                // C3 and C4.
                return b + (cc == "" ? "" : "," + cc) + (dd == "" ? "" : "," + dd);
            }
            else {
                return b;
            }           
        }
        //显示原图
        private void OnImg(object cmdParams)
        {
            // Closes a preview already open under the "ImagePrevPg" name, then opens an ImagePrev
            // for the command's parameter, owned by myPage.
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            FunctionHelp.CloseOpen("ImagePrevPg");
            FunctionHelp.showInfo2(new ImagePrev(exc.Parameter.ToString()), myPage);
        }
        //记录所用材料
        public void CollectMate(int add,string jtValue, string id,string pos, string goodsName, string jtPlat, string jtModel)
        {
            // Records a tooth position against a material in Jt1Mate (jtValue "1") or Jt0Mate (any
            // other value). It works on a local array and assigns it back at the end so the setter
            // fires. add selects the action: 3 always appends a new material; 1 adds pos only if
            // no material's Pos contains it yet; 0 removes pos from every material containing it;
            // 2 joins or appends like 1 without the containment check. Calls are ignored unless
            // RecoverFlag is 0.
            if (RecoverFlag != 0) { return; }   
            Material[] myMate = null;
            if (jtValue == "1")
            {
                myMate = Jt1Mate;
            }
            else { myMate = Jt0Mate; }
            // The count for a new material is computed from pos alone, with no exclusions.
            int num = FunctionHelp.ComputeNum(pos, "");
            //判断是否已经添加过材料                   
            Material existMa =myMate.FindFirst(item=> item.Pos.IndexOf(pos) >= 0);
            //没找到，直接添加 （已修改）
            if (add == 3)
            {
                // A new material gets a time-of-day uniid (HHmmss), so two made within one second
                // share it. Its chi_type is "2" when pos contains "-" after its first character,
                // and "1" otherwise.
                myMate = myMate.Append(new Material() { id = id, uniid = System.DateTime.Now.ToString("HHmmss"), Pos = pos, GoodsName = goodsName, GoodsNum = num, JtPlat = jtPlat, JtModel =  jtModel,chi_type = (pos.IndexOf("-") > 0? "2" : "1"),exclude = "", is_compensate = "0" });
            }
            //新添加一个牙位 （已修改）
            if (add == 1 && existMa==null)
            {
                //已经设置过相同材料的牙位
                existMa = myMate.FindFirst(item=> ( item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel ) );
                // Merging edits the found Material in place. Example: a material with Pos "A1" and
                // the same goods, platform and model receives pos "A3", becomes "A1,A3", and has
                // GoodsNum recounted by ComputeNum.
                if (existMa != null)                {                   
                    existMa.Pos+=","+pos;
                    existMa.GoodsNum = FunctionHelp.ComputeNum(existMa.Pos,existMa.exclude);
                }
                else
                {
                    myMate = myMate.Append(new Material() { id = id, uniid = System.DateTime.Now.ToString("HHmmss"), Pos = pos, GoodsName = goodsName, GoodsNum = num, JtPlat = jtPlat, JtModel = jtModel, chi_type = (pos.IndexOf("-") > 0 ? "2" : "1"), exclude = "", is_compensate = "0" });
                }
            }
            //给已经存在牙位减少一个牙位（剔除相应位置） （已修改）
            if (add == 0)
            {
                // Repeats until no material's Pos contains pos as a substring. A material whose
                // Pos is exactly pos is dropped. Any other is taken out, has pos and its comma
                // removed, and is appended again at the end. Example: Pos "A1,A2" with pos "A2"
                // becomes "A1".
                while (existMa!=null)
                {
                    myMate = myMate.Remove(existMa);

                    if (existMa.Pos != pos)
                    {
                        //将相应的pos位置剔除
                        existMa.Pos = existMa.Pos.Replace("," + pos, "").Replace(pos + ",", "").Replace(pos, "");
                        existMa.GoodsNum = FunctionHelp.ComputeNum(existMa.Pos, existMa.exclude);
                        myMate = myMate.Append(existMa);
                    }
                    existMa=myMate.FindFirst(item => item.Pos.IndexOf(pos) >= 0);
                }                                          
            }
            //为已经存在牙位增加一个牙位 （已修改）
            if (add == 2)
            {
                // Unlike add 1, this does not first check whether pos is already used. SetMat
                // calls it after taking pos off another material.
                existMa = myMate.FindFirst(item => (item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel));
                if (existMa != null)
                {
                    existMa.Pos += "," + pos;
                    existMa.GoodsNum = FunctionHelp.ComputeNum(existMa.Pos, existMa.exclude);
                }
                else
                {
                    myMate = myMate.Append(new Material() { id = id, uniid = System.DateTime.Now.ToString("HHmmss"), Pos = pos, GoodsName = goodsName, GoodsNum = num, JtPlat = jtPlat, JtModel = jtModel, chi_type = (pos.IndexOf("-") > 0 ? "2" : "1"), exclude = "", is_compensate = "0" });
                }
            }
            if (jtValue == "1")
            {
                Jt1Mate= myMate;
            }
            else {
                Jt0Mate = myMate;
            }            
        }
        //设置材料,isNew：1-为新增牙位，0-不是新增牙位
        //对已经幵启恢复口开关的记录，setMat只用于修改判断，不用于新增操作
        private string SortPos(string pos)
        {
            // Sorts a comma list of positions by their first two characters. When the "AB" or "CD"
            // flag in kqFlagHt is "1", it also merges pairs of entries containing "1" in that
            // group into one span. Flags come from OrderSave when it exists, and from the draft
            // otherwise. Example with "AB" set: "B1,A1" sorts to "A1,B1" and becomes "A1-B1",
            // while "A1-A3,B1-B2" becomes "A3-B2".
            if (string.IsNullOrEmpty(pos)) { return pos; }
            string[] arr = pos.Split(',');
            // Only the first two characters are compared, so "A3-A5" sorts as "A3".
            arr = arr.OrderBy(i => i.Substring(0, 2)).ToArray();
            //恢复口特殊处理
            Hashtable kqFlag = FunctionHelp.JsonToModel<Hashtable>(OrderSaveTmp.kqFlagHt);
            if (OrderSave != null)
            {
                kqFlag = FunctionHelp.JsonToModel<Hashtable>(OrderSave.kqFlagHt);
            }
            // With both flags "0", the default GetDetail writes, the list is only sorted.
            if ((kqFlag["AB"].ToString() == "1") || (kqFlag["CD"].ToString() == "1"))
            {
                //处理恢复口事件
                string ss1 = "AB";string ss2 = null;
                Hashtable kqpos = new Hashtable();
                string[] resPos = new string[2];
                // Only entries containing the digit 1 take part. The group switches from AB to CD
                // at the first such C or D entry and does not switch back. The first entry in a
                // flagged group is held in kqpos and removed from arr; the next one is combined
                // with it into resPos.
                foreach (string tt in arr)
                {                    
                    if (tt.IndexOf("1") >= 0)
                    {
                        ss2 = tt.ToString().Substring(0, 1);
                        if (ss1 == "AB")
                        {                                    
                            if (ss2 == "C" || ss2 == "D")
                            {
                                ss1 = "CD";
                                kqpos = new Hashtable();
                            }
                        }
                        if (kqFlag[ss1].ToString()=="1")
                        {
                            if (!kqpos.Contains(ss1))
                            {
                                kqpos.Add(ss1, tt);
                                arr = arr.Remove(tt);
                            }
                            else
                            {
                                ss2 = kqpos[ss1].ToString();
                                // From a span, this keeps the end that is not the 1 end: "A1-A3"
                                // gives "A3", and "A3-A1" also gives "A3". A single tooth stays as
                                // it is.
                                if (ss2.IndexOf("-") > 0)
                                {
                                    ss2 = ss2.Substring(1, 1) == "1" ? ss2.Substring(3, 2) : ss2.Substring(0, 2);
                                }
                                kqpos[ss1] = ss2;
                                ss2 = tt.ToString();
                                if (ss2.IndexOf("-") > 0)
                                {
                                    ss2 = ss2.Substring(1, 1) == "1" ? ss2.Substring(3, 2) : ss2.Substring(0, 2);
                                }
                                kqpos[ss1] += "-" + ss2;
                                arr = arr.Remove(tt);
                                if(ss1 == "CD")
                                {
                                    resPos[1] = kqpos[ss1].ToString();
                                }
                                else
                                {
                                    resPos[0] = kqpos[ss1].ToString();
                                }
                                
                            }
                        }                        
                    }
                }
                // Combined spans are added back, and the list is sorted again before joining.
                foreach (string tt in resPos)
                {
                    if (!string.IsNullOrWhiteSpace(tt))
                    {
                        arr = arr.Append(tt);
                    }
                }
                arr = arr.OrderBy(i => i.Substring(0, 2)).ToArray();
            }
            pos = string.Join(",", arr);
            return pos;
        }
        /// <summary>
        /// Moves a position away from the goods named rawGoodsName in Jt0Mate (jtValue "0") or
        /// Jt1Mate (other values). Among materials with that name, the first whose Pos includes pos
        /// decides the action: overwrite its goods in place, hand pos to CollectMate, or stop. When
        /// isNew is still 1 after the loop, pos is added as a new material. Calls are ignored while
        /// RecoverFlag is 1.
        /// </summary>
        public void SetMat(string pos, string rawGoodsName,int isNew, string jtValue,string id ,string goodsName, string jtPlat, string jtModel)
        {
            if (RecoverFlag == 1) { return; }
            Material[] jtMate = null;
            if (jtValue == "0")
            {                
                jtMate = Jt0Mate;
            }
            else { jtMate = Jt1Mate; }            
            foreach (Material mater in jtMate)
            {
                if (mater.GoodsName != rawGoodsName) { continue; }
                //排除不兼容的牙位
                string bSame = "-1"; //默认为不兼容，传入的值必然包含在原牙位里面
                // For a range, bSame becomes its index in the comma list, counted as the commas
                // before it. Example: Pos "A1,A3-A5,B2" and pos "A3-A5" leave "A1," on the left,
                // so bSame is "1". A single tooth is checked with FunctionHelp.checkIns, using its
                // letter and digit.
                if (pos.IndexOf("-") > 0)
                {
                    string leftStr = mater.Pos.Split(pos, System.StringSplitOptions.None)[0];
                    bSame = (leftStr.Length - leftStr.Replace(",", "").Length).ToString();
                }
                else
                {
                    bSame = FunctionHelp.checkIns(pos.Substring(0, 1), mater.Pos, int.Parse(pos.Substring(1, 1)), int.Parse(pos.Substring(1, 1)));
                }
                //同一类型的                        
                if ("-1" != bSame)
                {
                    //未设置过货物或者是修改原设置
                    if (mater.GoodsName == "" || (mater.Pos == pos && isNew==0))
                    {
                        // A blank material, or an edit of exactly this position that is not new,
                        // takes the new goods, platform and model in place.
                        mater.id = id;mater.GoodsName = goodsName;mater.JtPlat = jtPlat;mater.JtModel = jtModel;
                        mater.GoodsNum = FunctionHelp.ComputeNum(mater.Pos,mater.exclude);
                        break;
                    }
                    else
                    { //设置过其它货物
                      //直接当新牙位处理
                        if (isNew == 1)
                        {
                            // A new position under other goods becomes a separate material. isNew
                            // is cleared so the check after the loop does not add it a second
                            // time.
                            CollectMate(3, jtValue,id,pos,goodsName, jtPlat, jtModel);
                            isNew = 0;
                            break;
                        }
                        //相同货物相同平台机型
                        if (mater.GoodsName == goodsName&& mater.JtPlat == jtPlat && mater.JtModel == jtModel)
                        {
                            // Same goods, platform and model already, so there is nothing to
                            // change.
                            return;
                        }
                        //转换成增加牙位
                        if (mater.Pos != "")
                        {
                            
                            // Takes pos out of this material at index bSame and recounts. Then
                            // CollectMate mode 2 attaches pos to a material with the new goods or
                            // creates one. The loop breaks right after, so the enumerated array is
                            // not walked again once CollectMate has replaced the property's array.
                            System.Collections.ArrayList arr = FunctionHelp.f_split(mater.Pos,",");
                            arr.RemoveAt(int.Parse(bSame));
                            mater.Pos = string.Join(",", (string[])arr.ToArray(typeof(string)));
                            mater.GoodsNum = FunctionHelp.ComputeNum(mater.Pos, mater.exclude);
                            CollectMate(2, jtValue,id, pos, goodsName, jtPlat, jtModel);
                        }
                        else { //无牙位
                            mater.id = id;
                            mater.GoodsName = goodsName; mater.JtPlat = jtPlat; mater.JtModel = jtModel;
                            mater.GoodsNum = FunctionHelp.ComputeNum(mater.Pos, mater.exclude);
                        }
                        //设置材料
                        break;
                    }
                }
            }
            // Runs whenever isNew is still 1 after the loop, for example when no material with
            // rawGoodsName covered pos.
            if (isNew == 1)
            {
                CollectMate(3, jtValue,id, pos, goodsName, jtPlat, jtModel);
                return;
            }
        } 
        public void SetkqFlag(Hashtable kqFlag, string jtValue)
        {
            // Stores the flags as serialised text on the draft and, when present, on OrderSave, so
            // SortPos sees them whichever object it reads.
            this.OrderSaveTmp.kqFlagHt = FunctionHelp.SerializeObject(kqFlag);
            if (this.OrderSave != null)
            {
                this.OrderSave.kqFlagHt = FunctionHelp.SerializeObject(kqFlag);
            }
        }      
        

        private bool selDocCol(DependencyObject sender, object myParams)
        {
            // Opens the doctor and colour picker prefilled from OrderSave, owned by the window
            // that contains sender. Only a true dialog result copies the chosen colour, doctor
            // name and phone back into OrderSave. False or null leaves OrderSave unchanged and
            // returns false.
            SelDocCol win = new SelDocCol(OrderSave.clinic_id, OrderSave.color, OrderSave.doctor_name, OrderSave.doctor_phone, OrderSave.pro_types);
            win.Owner = ControlsSearchHelper.GetParentObject<Window>(sender, "");
            bool? flag = win.ShowDialog();
            win.Close();
            if (flag != true)
            {
                return false;
            }
            OrderSave.color = win.sel_color;
            OrderSave.doctor_name = win.doctor_name;
            OrderSave.doctor_phone = win.doctor_phone;

            return true;
        }
        /// <summary>
        /// 获取审核人列表
        /// </summary>
        private async Task<string> GetUserList()
        {
            // Loads up to 1000 users of type "9" from page 1 into Auditors. The response data is a
            // page object whose own data member holds the user array. Failure is reported only
            // through ErrMsg, and the returned string is always empty.
            ErrMsg = "";
            HttpValid.Init();
            string path = "/pc/user/getUserList";
            int timeout = 30;
            string[] parms = { "type","user_type","is_reset","page", "size" };
            string[] vals = { "9", "0", "2", "1", "1000" };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string jsonStr = JsonConvert.SerializeObject(res.data);
                        jsonStr = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(jsonStr).data);
                        Auditors = (UserInfo[])JsonConvert.DeserializeObject<UserInfo[]>(jsonStr);
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取审核人员列表失败！" + e.Message);
            }

            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return "";
            }

            return "";
        }
               
        /// <summary>
        /// 获取诊所列表
        /// </summary>
        public void GetClinic(string keywords)
        {
            // Searches for up to 10 users of type "0" matching keywords (key_type "2") and puts
            // them into Clinics, reporting failure through ErrMsg. Afterwards it points OrderSave
            // at the draft if OrderSave is still null; GetDetail relies on this to link the two on
            // the first load.
            ErrMsg = "";
            HttpValid.Init();
            string path = "/pc/user/getUserList";
            int timeout = 30;
            string[] parms = { "type", "user_type", "is_reset", "page", "size", "keywords", "clinic_id", "key_type" };
            string[] vals = { "0", "0", "0", "1", "10", keywords, "0", "2" };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string jsonStr = JsonConvert.SerializeObject(res.data);
                        jsonStr = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(jsonStr).data);
                        Clinics = (AuditInfo[])JsonConvert.DeserializeObject<AuditInfo[]>(jsonStr);
                    }
                }
            }
            catch (Exception e)

            {
                res = Result.Error("获取诊所失败！" + e.Message);
            }

            if (res.code == 0)
            {
                ErrMsg = res.msg;

            }
            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;
            }
        }

        //修改返工单参数        
        public int EditReturn(int idx, string[] valA, string keytype)
        {
            // Changes one field of the rework record. idx picks the field name from paramsStr (0
            // id, 1 file_cbct, 2 file_ks, 3 file_bs, 4 file_ds, 5 reason, 6 ex_code), and valA[0]
            // is sent as its value together with ReturnId. An idx outside 0 to 6 throws before the
            // request. The method returns the result code.
            string[] paramsStr = new string[7] { "id", "file_cbct", "file_ks", "file_bs", "file_ds", "reason", "ex_code" };
           
            ErrMsg = "";
            HttpValid.Init();
            string path = "/api/audit/editReturnOrder";
            int timeout = 30;
            string[] parms = { "id", paramsStr[idx] };
            string[] vals = { ReturnId, valA[0] };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        res.msg = "修改成功！";
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("修改失败！"+e.Message);
            }
            // A failure (code 0) is always shown. Other codes show the success text, except for
            // idx 5 and 6, whose edits stay silent.
            if (res.code == 0)
            {
                FunctionHelp.ShowMsgBox(res.msg, 2);
            }
            else
            {
                if (idx != 9 && idx != 5 && idx != 6 && idx < 10)
                {
                    FunctionHelp.ShowMsgBox(res.msg, 2);
                }
            }
            return res.code;
        }
        public void SetStatus(string OId, string mystatus)
        {
            // Posts the new status for order OId. The outcome is neither returned nor shown; it is
            // only written into the local result.
            ErrMsg = "";
            HttpValid.Init();
            string path = "/pc/audit/setStatus";
            int timeout = 30;
            string[] parms = { "id", "status" };
            string[] vals = { OId, mystatus};
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        res.msg = "指派成功！";
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("指派失败！" + e.Message);
            }
        }
        //修改单个参数
        //目前只有指派设计（已修改）
        public int EditSingle(int idx, string[] valA, string keytype)
        {
            // Only idx 8 does anything: it passes valA[0] as the new status to SetStatus. The
            // return value is always 0.
            if (idx == 8)
            {
                SetStatus(OId, valA[0]);
            }
            return 0;            
        }
        /// <summary>
        /// 获取加工厂分类
        /// </summary>
        public async Task<string> GetFactoryCate()
        {
            // Loads up to 1000 users of type "2" as FactoryCate entries. When OrderSave has fid
            // "0", it takes the id of the entry whose name equals OrderSave.factory_name, so
            // OrderSave must be set first. Failure is reported only through ErrMsg, and the return
            // value is always empty.
            ErrMsg = "";
            HttpValid.Init();
            string path = "/pc/user/getUserList";
            int timeout = 30;
            string[] parms = { "type", "user_type", "is_reset", "page", "size" };
            string[] vals = { "2", "0", "0", "1", "1000" };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string jsonStr = JsonConvert.SerializeObject(res.data);
                        jsonStr = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(jsonStr).data);
                        FactoryCate[] Factorys = (FactoryCate[])JsonConvert.DeserializeObject<FactoryCate[]>(jsonStr);
                        if (Factorys.Length != 0 && OrderSave.fid == "0")
                        {
                            var ff = Factorys.FindFirst(t=>t.name == OrderSave.factory_name);                           
                            OrderSave.fid = ff.id;
                        }

                    }
                }
            }
            catch (Exception e)

            {
                res = Result.Error("获取加工厂失败！" + e.Message);
            }

            if (res.code == 0)
            {               
                ErrMsg = res.msg;                
                return "";
            }          
            return "";
        }
        
        /// <summary>
        /// Finds the sender's Name by reflection, so any control type with a Name property works.
        /// btnDel1 to btnDel5 delete from the cbct, des, ks, bs and qt lists, prefixing the id with
        /// "-" for SaveFile. Every other name downloads the file given by the parameter or by the
        /// sender's DataContext.
        /// </summary>
        private void OnCmd(object cmdParams)
        {           
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            string nameA = string.Empty;
            var tmpProperties = exc.Sender.GetType().GetProperties();
            foreach (var itemP in tmpProperties)
            {
                if (itemP.Name == "Name")
                {
                    nameA = itemP.GetValue(exc.Sender).ToString();
                    break;
                }
            }
            int ii = 1;
            switch (nameA)
            {
                case "btnDel1":
                    ii = 0;
                    DelFile(exc, "cbct", "-" + exc.Parameter.ToString());                    
                    break;
                case "btnDel2":
                    ii = 0;
                    DelFile(exc, "des", "-" + exc.Parameter.ToString());
                    break;
                case "btnDel3":
                    ii = 0;
                    DelFile(exc, "ks", "-" + exc.Parameter.ToString());
                    break;
                case "btnDel4":
                    ii = 0;
                    DelFile(exc, "bs", "-" + exc.Parameter.ToString());
                    break;
                case "btnDel5":
                    ii = 0;
                    DelFile(exc, "qt", "-" + exc.Parameter.ToString());
                    break;
                default:
                    ii = 0;
                    OnDown(exc.Sender, exc.Parameter);
                    break;
            }
            if (ii == 1)
            {
                RefOpener();
            } 
        }
        
        //审核通过
        public Result PassAudit()
        {
            // A full-process order (type "1") must have a factory. An empty or "0" fid returns
            // null without calling the server, so callers must handle a null Result. Otherwise
            // needUp is cleared and type "2" is sent through SaveAudit.
            if (OrderUpdate.type == "1")
            {
                if ((string.IsNullOrEmpty(OrderUpdate.fid)) || (OrderUpdate.fid == "0"))
                {
                    return null;
                }
            }
            this.needUp = 0;            
            return SaveAudit(null,"2");
        }
        //传值
        //type:1-设计资料，2-退单原因
        public bool SaveFileDs(string type,string val)
        {
            // Sends either the design attachments (type "1") or a code value (type "2") for the
            // rework record ReturnId. For type "1", val is replaced by the comma list of FileDs
            // ids, and an empty list shows an alert and returns false. For type "2", the second
            // field is sent as ex_code instead of file_ds. The message is shown and true is
            // returned whether or not the server accepted it.
            if (type == "1")
            {
                StringBuilder ids_file = new StringBuilder();
                foreach (File f in this.FileDs)
                {
                    if (ids_file.Length > 0)
                    {
                        ids_file.Append(",");
                    }
                    ids_file.Append(f.id);
                }
                if (ids_file.Length == 0)
                {
                    FunctionHelp.ShowAlert("请先上传设计资料", 2);
                    return false;
                }
                val = ids_file.ToString();
            }
            
            ErrMsg = "";
            string audit_msg= orderUpdate.audit_msg;
            HttpValid.Init();
            string path = "/api/order/setReturn";
            int timeout = 30;
            string[] parms = { "id", "file_ds", "type" };
            if(type == "2")
            {
                parms[1] = "ex_code";
            }
            string[] vals = { ReturnId, val, type }; 
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        res.msg = "提交成功！";                    
                    }
                }
            }
            catch (Exception e)

            {
                res = Result.Error("提交失败！"+e.Message);
            }
            FunctionHelp.ShowMsgBox(res.msg,2);
            return true;
        }
        //修改订单状态
        private Result SaveAudit(DependencyObject Sender,string type)
        {
            // Posts the order status change with the sid and fid from OrderUpdate. It returns the
            // Result, or an error Result built from an exception, and leaves it to the caller to
            // decide what to show.
            ErrMsg = "";
            string audit_msg = orderUpdate.audit_msg;           
            //修改不同状态时要带的参数不一样
            HttpValid.Init();
            string path = "/pc/audit/setOrder";
            int timeout = 30;
            string[] parms = { "id", "type", "sid", "fid" };
            string[] vals = { OId.ToString(),type, OrderUpdate.sid, OrderUpdate.fid};
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        res.msg = "提交成功！";

                    }
                }
            }
            catch (Exception e)

            {
                res = Result.Error("修改状态失败！" + e.Message);
            }                      

            return res;
        }
        private void OnDown(DependencyObject sender, object myParams)
        {                       
            // Gets the File from the command parameter or, when the parameter's text names
            // ExInvokeCommandAction, from the sender's DataContext. FunctionHelp.DownGet asks for
            // a save path using the file's name, and an empty answer cancels. The owner of the
            // download window comes from myPageM.
            if (myParams == null) { return; }
            File myFile = null;
            if (myParams.ToString().IndexOf("ExInvokeCommandAction")<0)
            {
                myFile = (File)myParams;
            }
            if (myFile == null)
            {
                myFile = (File)((FrameworkElement)sender).DataContext;
            }
            if (myFile != null)
            {
                string saveFilePath=FunctionHelp.DownGet(myFile.name);
                if (saveFilePath != "")
                {
                    FunctionHelp.DownFile(myFile.filepath, saveFilePath, sender, FunctionHelp.GetWindow((DependencyObject)this.myPageM));
                }
            }           
        }
        //退单保存之后，刷新前界面
        private void RefOpener()
        {
            // Refreshes the list that opened this window: a PatientS reloads its grid, and
            // anything else is treated as an OrderAudit and searched again with an empty keyword.
            // Any exception, including a failed cast, is swallowed.
            try
            {
                if (myPageM is PatientS)
                {
                    ((PatientS)myPageM).DgRefresh(1);
                }
                else
                {
                    ((OrderAudit)myPageM).DgSearch("");
                }
            }
            catch (Exception) { }
        }
        public void setNick(string oId,string nick_name)
        {
            // Updates the nick name of user oId. ErrMsg carries the success text, or the server
            // message when the code is 0.
            ErrMsg = "";            
            HttpValid.Init();
            string path = "/pc/user/update";
            int timeout = 30;
            string[] parms = { "id", "nick_name" };
            string[] vals = { oId, nick_name };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        ErrMsg = "设置昵称信息成功!";

                    }
                }
            }
            catch (Exception e)

            {
                res = Result.Error("设置昵称信息失败！" + e.Message);
            }

            if (res.code == 0)
            {
                ErrMsg=res.msg;
              
            }           
        }
        private void delProject(string id)
        {
            // Deletes project id on the server. ErrMsg gets the success text or, on code 0, the
            // server message.
            ErrMsg = "";
            HttpValid.Init();
            string path = "/api/order/deleteProject";
            int timeout = 30;
            string[] parms = { "id" };
            string[] vals = {id };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        ErrMsg = "删除成功!";

                    }
                }
            }
            catch (Exception e)

            {
                res = Result.Error("删除失败！" + e.Message);
            }

            if (res.code == 0)
            {
                ErrMsg = res.msg;

            }
        }
        public string setProject(string jtvalue,string id, string pid, string num, string tooth, string chi_type,string system_zz,string system_xh)
        {
            // A blank tooth list deletes the project and returns "0". Otherwise the method posts
            // the project's fields for this order and returns the id from the response, or "0"
            // when none came back or the request failed. ErrMsg carries the outcome text.
            string stat = "0";
            if(tooth.Trim() == "")
            {
                delProject(id);
                return stat;
            }
            ErrMsg = "";
            HttpValid.Init();
            string path = "/pc/order/editProject";
            int timeout = 30;
            string[] parms = { "id", "oid","pid", "num","tooth", "chi_type", "system_zz", "system_xh" };
            string[] vals = { id, this.OId,pid, num, tooth, chi_type,system_zz, system_xh };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        Material ss = JsonConvert.DeserializeObject<Material>(JsonConvert.SerializeObject(res.data));
                        if (ss != null)
                        {
                            stat=ss.id;
                        }
                        ErrMsg = "提交成功!";
                        
                    }
                }
            }
            catch (Exception e)

            {
                res = Result.Error("提交失败！" + e.Message);
            }

            if (res.code == 0)
            {
                ErrMsg = res.msg;               

            }
            return stat;
        }
        private async Task<string> GetcommonMsg()
        {
            // Clears ComMsg first, so the bound list is empty while loading and stays null on
            // failure. It then loads the stored common messages for use_type "1".
            ErrMsg = "";
            ComMsg = null;
            HttpValid.Init();
            string path = "/pc/chat/commonMsg";
            int timeout = 30;
            string[] parms = { "use_type" };
            string[] vals = { "1" };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string jsonStr = JsonConvert.SerializeObject(res.data);
                        ComMsg =(CommonMsg[])JsonConvert.DeserializeObject<CommonMsg[]>(jsonStr);
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("取常用失败！" + e.Message);
            }

            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return "";
            }

            return "";
        }
        /// <summary>
        /// The using alias at the top makes OrderReturn mean the model type, so the view is named
        /// Views.OrderReturn here, and myPage must be that view.
        /// </summary>
        private void OnEscape(object cmdParams)
        {
            (myPage as Views.OrderReturn).CloseDeal();
        }
        /// <summary>
        /// Holds one untyped content object.
        /// </summary>
        public class MyContent
        {
            public object content { get; set; }   
        }
        /// <summary>
        /// Turns materials into new projects with id "0" and appends them to JtProjects. Each
        /// material's Pos is normalised by SortPos and written back to the material, and num is
        /// recounted with ComputeNum, falling back to the stored GoodsNum when the count is 0. For
        /// jtValue 1, materials with an empty GoodsName are skipped, and chi_type is "2" when the
        /// position has "-" after its first character, else "1". For other values, every material
        /// is kept with its own chi_type.
        /// </summary>
        private Project[] FormProDeal(Project[] JtProjects, Material[] jtMate, int jtValue)
        {
            
            int num = 0;
            if(jtValue == 1)
            {
                foreach (Material mater in jtMate)
                {                   
                    string raw_pos = this.SortPos(mater.Pos); 
                    num =FunctionHelp.ComputeNum(raw_pos , mater.exclude);
                    if (num == 0)
                    {
                        num = mater.GoodsNum;
                    }
                    mater.Pos = raw_pos;
                    if(mater.GoodsName != "")
                    {
                        JtProjects = JtProjects.Append(new Project()
                        {
                            id = "0",
                            pid = mater.id,
                            title = mater.GoodsName,
                            tooth=raw_pos,
                            system_zz=mater.JtPlat,
                            system_xh=mater.JtModel,
                            chi_type= raw_pos.IndexOf("-")>0?"2":"1",
                            num = num.ToString(),
                            exclude= mater.exclude
                        });
                    }                    
                }
            }
            else
            {
                foreach (Material mater in jtMate)
                {                   
                    string raw_pos = this.SortPos(mater.Pos);
                    num = FunctionHelp.ComputeNum(raw_pos,mater.exclude);
                    if (num == 0)
                    {
                        num = mater.GoodsNum;
                    }
                    mater.Pos = raw_pos;
                    JtProjects = JtProjects.Append(new Project()
                    {
                        id = "0",
                        pid = mater.id,
                        title = mater.GoodsName,
                        tooth = raw_pos,
                        system_zz = mater.JtPlat,
                        system_xh = mater.JtModel,
                        chi_type = mater.chi_type,
                        num = num.ToString(),
                        exclude= mater.exclude
                    });
                }
            }
            return JtProjects;
          
        }
        //在修改订单的方法中，设置project属性。
        private Project[] FormProjects()
        {
            // Jt1Mate materials come first, then Jt0Mate; a null array is skipped.
            Project[] JtProjects = new Project[0];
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
        //召回订单
        public bool Revoke()
        {
            // User type "9" recalls through the audit endpoint, and other users through the
            // designer endpoint. The message is shown either way, and only code 1 counts as
            // success.
            ErrMsg = "";
            HttpValid.Init();
            string path = "/pc/designer/recallOrder";
            if(this.UserType == "9")
            {
                path = "/pc/audit/recallOrder";
            }
            int timeout = 30;
            string[] parms = { "id" };
            string[] vals = { OId };
            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        res.msg = "召回成功！";
                    }
                }
            }
            catch (Exception e)

            {
                res = Result.Error("召回失败！" + e.Message);
            }
            FunctionHelp.ShowMsgBox(res.msg, 2);
            return (res.code == 1);
        }
        //在加工板块改动牙位、材料时，保存时要调完本方法后再调木方法
        public bool editOrderPlate(string upinfor)
        {
            // Users of type "1" or "2" get true without any request. Other users rebuild
            // OrderSave.project from the material arrays, which also rewrites each material's Pos
            // through SortPos, and send it serialised with upinfor as the log text. Only code 0
            // shows the message and returns false.
            if(this.UserType == "1" || this.UserType == "2")
            {
                return true;
            }
            ErrMsg = "";
            OrderSave.project = FormProjects();           
            HttpValid.Init();
            string path = "/api/order/editOrderPlate";
            int timeout = 30;
            string[] parms = { "id", "project", "log" };
            string[] vals = { OId.ToString(),FunctionHelp.SerializeObject(OrderSave.project), upinfor};

            string postData = FunctionHelp.f_get_postbody(parms, vals);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(path, LoginInfo.CurrentUser.post_token, postData, timeout);
                if (res != null)
                {                    
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        res.msg = "保存成功！";
                    }
                }
            }
            catch (Exception e)

            {
                res = Result.Error("保存失败！" + e.Message);
            }
            if (res.code == 0)
            {
                FunctionHelp.ShowMsgBox(res.msg, 2);
                return false;
            }
            return true;
        }
    }

}
