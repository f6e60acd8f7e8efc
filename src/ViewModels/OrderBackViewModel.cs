/*
 * Drives a screen that loads one order and submits a test handling for it to the server, with its
 * attached files and a reason text. The constructor starts RefVM and GetcommonMsg and does not
 * wait for either. RefVM resets the form state, awaits GetDetail, then derives the button and
 * permission flags from UserType and the order status. GetDetail fills OrderUpdate, copies it into
 * OrderSaveTmp and groups each project's teeth into jtB0 or jtB1, using LgDis and LgDis0 to merge
 * runs of adjacent teeth into ranges. The upload and delete commands change the File arrays
 * through SaveFile, and SaveOrder reads those arrays to build the handleTest request.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using ImTools;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// View model for one order on the OrderBack screen. The owning page object is stored in
    /// myPage, and the shared Loading flag gates SaveOrder.
    /// </summary>
    internal class OrderBackViewModel : BindableBase
    {
        /// <summary>
        /// Height value for the view: 350 by default, and GetDetail lowers it to 290 once any
        /// project has type "2".
        /// </summary>
        public int MyHeight = 350;
        int RetIndex = 1;
        public string RetType { get { return retType; } set { SetProperty(ref retType, value); } }
        /// <summary>
        /// Starts at 0 and is sent unchanged as the is_test field of the handleTest request in
        /// SaveOrder.
        /// </summary>
        public int IsTest { get { return isTest; } set { SetProperty(ref isTest, value); } }
        public string PlatType { get { return platType; } set { SetProperty(ref platType, value); } }
        public string ReturnInfor { get { return returnInfor; } set { SetProperty(ref returnInfor, value); } }
        public CommonMsg[] ComMsg { get { return comMsg; } set { SetProperty(ref comMsg, value); } }
        /// <summary>
        /// Copied from OrderUpdate.is_urgent in RefVM once the detail has loaded.
        /// </summary>
        public string ShowUrgent { get { return showUrgent; } set { SetProperty(ref showUrgent, value); } }
        /// <summary>
        /// Button caption; RefVM switches it to the "cancel" text when the loaded order has is_ask
        /// equal to "1".
        /// </summary>
        public string Askbtn { get { return ask_btn; } set { SetProperty(ref ask_btn, value); } }
        /// <summary>
        /// "1" or "0" as computed by the role and status rule in RefVM; UploadFile is always set to
        /// the same value right after.
        /// </summary>
        public string AddProject { get { return addProject; } set { SetProperty(ref addProject, value); } }
        public string UploadFile { get { return uploadFile; } set { SetProperty(ref uploadFile, value); } }
        /// <summary>
        /// "0" unless RefVM finds a role and status pair it lists, in which case it holds that
        /// status code.
        /// </summary>
        public string VersFlag { get { return versFlag; } set { SetProperty(ref versFlag, value); } }
        public string Edit0 { get { return edit0; } set { SetProperty(ref edit0, value); } }
        public string Edit1 { get { return edit1; } set { SetProperty(ref edit1, value); } }
        public string AddrDh { get { return addrDh; } set { SetProperty(ref addrDh, value); } }
        public string AddrLx { get { return addrLx; } set { SetProperty(ref addrLx, value); } }
        public string PrintFlag { get { return printFlag; } set { SetProperty(ref printFlag, value); } }
        public string DetailType { get { return detailType; } set { SetProperty(ref detailType, value); } }
        public string EditMsg { get { return editMsg; } set { SetProperty(ref editMsg, value); } }
        public int Switched { get { return switched; } set { SetProperty(ref switched, value); } }
        public string UserType { get { return userType; } set { SetProperty(ref userType, value); } }
        /// <summary>
        /// Set to 1 in the constructor; SaveOrder returns at once while this is 1, and sets it back
        /// to 1 while it runs.
        /// </summary>
        public int Loading { get { return loading; } set { SetProperty(ref loading, value); } }
        public Factory MyFactory { get { return myFactory; } set { SetProperty(ref myFactory, value); } }
        public OrderTest[] MyReturn { get { return myReturn; } set { SetProperty(ref myReturn, value); } }
        public CommonMsg MyGuan { get { return myGuan; } set { SetProperty(ref myGuan, value); } }
        public UserInfo MyOperator { get { return myOperator; } set { SetProperty(ref myOperator, value); } }
        public int IsDesign { get { return isDesign; } set { SetProperty(ref isDesign, value); } }
        public string TabName1 { get { return tabName1; } set { SetProperty(ref tabName1, value); } }
        public string TabName2 { get { return tabName2; } set { SetProperty(ref tabName2, value); } }
        public string TabName3 { get { return tabName3; } set { SetProperty(ref tabName3, value); } }
        public string ErrMsg { get { return errMsg; } set { SetProperty(ref errMsg, value); } }
        public string SelName { get { return selName; } set { SetProperty(ref selName, value); } }
        public int OpenWin { set; get; }
        /// <summary>
        /// Id of the first entry of the order's return_list, or "0" when GetDetail had to create a
        /// placeholder entry.
        /// </summary>
        public string ReturnId { set; get; }
        public UserInfo MyUserInfo { get { return myUserInfo; } set { SetProperty(ref myUserInfo, value); } }
        public string Designor { get { return designor; } set { SetProperty(ref designor, value); } }
        public int ClinicIdx { get { return clinic_idx; } set { SetProperty(ref clinic_idx, value); } }
        public DesInfo MyDesInfo { get { return myDesInfo; } set { SetProperty(ref myDesInfo, value); } }
        public AuditInfo MyAuditInfo { get { return myAuditInfo; } set { SetProperty(ref myAuditInfo, value); } }
        public string CateName { get { return cateName; } set { SetProperty(ref cateName, value); } }
        public string PunishCause { get { return punishCause; } set { SetProperty(ref punishCause, value); } }
        public string PunishResult { get { return punishResult; } set { SetProperty(ref punishResult, value); } }
        public string PunishContent { get { return punishContent; } set { SetProperty(ref punishContent, value); } }
        public string PunishMoney { get { return punishMoney; } set { SetProperty(ref punishMoney, value); } }
        public string Ex_code { get { return ex_code; } set { SetProperty(ref ex_code, value); } }
        /// <summary>
        /// Two display strings, the AB bucket and then the CD bucket of jtB0, rebuilt at the end of
        /// GetDetail; JtB1Dis does the same for jtB1.
        /// </summary>
        public List<string> JtB0Dis { get { return jtB0Dis; } set { SetProperty(ref jtB0Dis, value); } }
        public List<string> JtB1Dis { get { return jtB1Dis; } set { SetProperty(ref jtB1Dis, value); } }
        /// <summary>
        /// Order id sent as "id" to getDetail, handleTest and the recallOrder endpoints.
        /// </summary>
        public string OId { set; get; }
        public string OrderId { set; get; }
        public int ProjectFlag { get { return projectFlag; } set { SetProperty(ref projectFlag, value); } }
        /// <summary>
        /// The File arrays hold the current return record's files. GetDetail seeds them from
        /// return_list[0], UpFile and SaveFile change them, and SaveOrder turns them into
        /// comma-joined id lists.
        /// </summary>
        public File[] FileCbct { get { return fileCbct; } set { SetProperty(ref fileCbct, value); } }
        public File[] FileKs { get { return fileKs; } set { SetProperty(ref fileKs, value); } }
        public File[] FileBs { get { return fileBs; } set { SetProperty(ref fileBs, value); } }
        public File[] FileQt { get { return fileQt; } set { SetProperty(ref fileQt, value); } }
        public File[] FileDs { get { return fileDs; } set { SetProperty(ref fileDs, value); } }
        /// <summary>
        /// Form copy of the order, created fresh by each RefVM call before GetDetail runs, because
        /// GetDetail reads and fills it.
        /// </summary>
        public OrderSubmit OrderSaveTmp { get { return orderSaveTmp; } set { SetProperty(ref orderSaveTmp, value); } }
        /// <summary>
        /// Assigned from OrderSaveTmp only while it is still null, so later RefVM refreshes leave
        /// it on the first loaded copy; the permission checks in RefVM read its status.
        /// </summary>
        public OrderSubmit OrderSave { get { return orderSave; } set { SetProperty(ref orderSave, value); } }
        /// <summary>
        /// Order detail exactly as deserialized from the getDetail response. GetDetail adds
        /// defaults for return_list and sid.
        /// </summary>
        public OrderDet OrderUpdate { get { return orderUpdate; } set { SetProperty(ref orderUpdate, value); } }
        public AuditInfo[] Clinics { get { return clinics; } set { SetProperty(ref clinics, value); } }
        public UserInfo[] Auditors { get { return auditors; } set { SetProperty(ref auditors, value); } }
        public CateGory[] MyCat { get; set; }
        Project[] Jt0Projects { get; set; }
        Project[] Jt1Projects { get; set; }
        /// <summary>
        /// Material rows built in GetDetail from the order's projects; Jt1Mate holds the type "2"
        /// projects and Jt0Mate holds all others.
        /// </summary>
        public Material[] Jt0Mate { get { return jt0Mate; } set { SetProperty(ref jt0Mate, value); } }
        public Material[] Jt1Mate { get { return jt1Mate; } set { SetProperty(ref jt1Mate, value); } }
        public ICommand MyChange { get; set; }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyImg { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }
        public event JtSetDelegate JtSet;
        public delegate void JtSetDelegate(string jtValue);
        public DelegateCommand<object> SendFile { get; set; }
        /// <summary>
        /// Starts at 1 and is cleared to 0 by RefVM after a successful detail load.
        /// </summary>
        public int RecoverFlag = 1;
        private string retType;
        private int isTest;
        private string platType;
        private string returnInfor;
        private CommonMsg[] comMsg;
        private string showUrgent;
        private string ask_btn;
        private string addProject;
        private string uploadFile;
        private string versFlag;
        private string edit0;
        private string edit1;
        private string addrDh;
        private string addrLx;
        private string printFlag;
        private string detailType;
        private string editMsg;
        private int switched;
        private string userType;
        private int loading;
        private Factory myFactory;
        private OrderTest[] myReturn;
        private CommonMsg myGuan;
        private UserInfo myOperator;
        private int isDesign;
        private string tabName1;
        private string tabName2;
        private string tabName3;
        private string errMsg;
        private string selName;
        private UserInfo myUserInfo;
        private string designor;
        private int clinic_idx;
        private DesInfo myDesInfo;
        private AuditInfo myAuditInfo;
        private string cateName;
        private string punishCause;
        private string punishResult;
        private string punishContent;
        private string punishMoney;
        private string ex_code;
        private List<string> jtB0Dis;
        private List<string> jtB1Dis;
        /// <summary>
        /// Tooth positions keyed by bucket: "AB" holds entries starting with A or B, "CD" all
        /// others. jtB1 collects type "2" projects and jtB0 the rest; GetDetail serializes both
        /// into OrderSaveTmp.toothes.
        /// </summary>
        public Dictionary<string, ArrayList> jtB1;
        public Dictionary<string, ArrayList> jtB0;
        public TextBlock lastT;
        private int projectFlag;
        private File[] fileCbct;
        private File[] fileKs;
        private File[] fileBs;
        private File[] fileQt;
        private File[] fileDs;
        private OrderSubmit orderSaveTmp;
        private OrderSubmit orderSave;
        private OrderDet orderUpdate;
        private AuditInfo[] clinics;
        private UserInfo[] auditors;
        private Material[] jt0Mate;
        private Material[] jt1Mate;
        public object myPageW;
        public object myPageM;
        /// <summary>
        /// Owning page object. SaveOrder casts it to Window for the wait box, OnEscape casts it to
        /// OrderBack, and UpFile passes it through to the upload call.
        /// </summary>
        public object myPage;
        /// <summary>
        /// Puts the screen into its starting state, creates the empty tooth buckets and the
        /// commands, then starts the detail load and the common-message load. Both buckets and both
        /// display lists must exist before RefVM runs, because GetDetail adds to them and indexes
        /// them by "AB" and "CD".
        /// </summary>
        public OrderBackViewModel(string _OId, string _DetailType)
        {
            Loading = 1;
            Askbtn = "设为待问";
            UserType = LoginInfo.CurrentUser.UserType;
            OId = _OId;
            DetailType = _DetailType;
            IsTest = 0;
            OpenWin = 0;
            RetIndex = 1;
            IsDesign = 0;
            EditMsg = "0";
            Switched = 0;
            Edit0 = "0";
            Edit1 = "0";
            PrintFlag = "0";
            PlatType = "0";
            MyHeight = 350;
            jtB1 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            jtB0 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
            JtB0Dis = new List<string>() { "", "" };
            JtB1Dis = new List<string>() { "", "" };
            // RefVM reads OId and DetailType, so they are assigned above before it is started.
            FunctionHelp.InvokeAsyncMethod<string>(RefVM);
            MyCmd = new DelegateCommand<object>(OnCmd);
            SendFile = new DelegateCommand<object>(UpFile);
            MyEscape = new DelegateCommand<object>(OnEscape);
            FunctionHelp.InvokeAsyncMethod<string>(GetcommonMsg);
        }
        /// <summary>
        /// Starts another RefVM run and returns "" at once without waiting for that run.
        /// </summary>
        public async Task<string> RefVMAsync()
        {
            FunctionHelp.InvokeAsyncMethod<string>(RefVM);
            return "";
        }
        /// <summary>
        /// Reloads the order. It resets the per-load form state, awaits GetDetail, and on success
        /// derives the return reason, the ask caption, RetType and the permission flags. It returns
        /// GetDetail's error text, or "" when the load succeeded or produced no order.
        /// </summary>
        public async Task<string> RefVM()
        {
            ProjectFlag = 1;
            ClinicIdx = 0;
            // GetDetail reads OrderSaveTmp.patient_name and writes most of its fields, so it must
            // exist first; the clinic_id "0" is what stays when the order carries no user.
            OrderSaveTmp = new OrderSubmit();
            OrderSaveTmp.clinic_id = "0";
            Jt0Projects = new Project[] { };
            Jt1Projects = new Project[] { };
            Jt0Mate = new Material[] { };
            Jt1Mate = new Material[] { };
            SelName = "清 空";
            CateName = "固定修复";
            Designor = "待指定";
            string rs = await GetDetail();
            // Stops before the flag logic when GetDetail reported an error or deserialized
            // nothing, so OrderSave may still be null in that case.
            if (rs != "" || OrderUpdate == null) { return rs; }
            // Status "10" shows the design-side return reason and "11" the factory-side one; any
            // other status leaves ReturnInfor as it was.
            if (OrderUpdate.status == "10")
            {
                ReturnInfor = "退单原因：" + OrderUpdate.return_design;
            }
            if (OrderUpdate.status == "11")
            {
                ReturnInfor = "退单原因：" + OrderUpdate.return_factory;
            }
            if (OrderUpdate.is_ask == "1") { Askbtn = "取消待问"; }
            ShowUrgent = OrderUpdate.is_urgent;


            // GetDetail copies color straight from the order, so an empty value is replaced here
            // with the "none" label.
            if (string.IsNullOrEmpty(OrderSaveTmp.color))
            {
                OrderSaveTmp.color = "无";
            }
            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;
            }
            // Example: an order with type "1" gets the full-process label, and any other type gets
            // the design-only label.
            RetType = "(试回件—" + (OrderUpdate.type == "1" ? "全流程" : "仅设计") + ")";

            RecoverFlag = 0;

            // Editing is allowed for UserType "9" in every status, for "0" or "3" when the status
            // is in the list 2,6,7,9 as checked by FunctionHelp.Contain, and for "1" only at
            // status "4". Example: UserType "3" with status "7" gives "1", and UserType "1" with
            // status "3" gives "0".
            if (UserType == "9" || ((UserType == "0" || UserType == "3") && FunctionHelp.Contain(OrderSave.status, "2,6,7,9")) || (UserType == "1" && OrderSave.status == "4"))
                AddProject = "1";
            else
                AddProject = "0";
            UploadFile = AddProject;

            // Example: UserType "1" at status "4" gives VersFlag "4", and UserType "2" at status
            // "6" gives "6". Any pair not listed keeps "0".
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
        /// Handles the upload command. The command parameter names the file group ("cbct", "des",
        /// "ks", "bs" or "qt"). It asks for a local file, uploads it under a name built from the
        /// group and the patient, adds the returned File to that group's array, then calls
        /// SaveFile.
        /// </summary>
        public void UpFile(object cmdParams)
        {
            // The patient name becomes part of the uploaded file name, so the upload is refused
            // until it is filled in.
            if (string.IsNullOrEmpty(orderUpdate.patient_name))
            {
                FunctionHelp.ShowMsgBox("请先输入患者姓名！", 2);
                return;
            }


            ExCommandParameter exc = (ExCommandParameter)cmdParams;

            string selFile = string.Empty;
            OpenFileDialog OpenFileDialog2 = new OpenFileDialog();
            if (OpenFileDialog2.ShowDialog() != true)
            {
                return;
            }
            selFile = OpenFileDialog2.FileName;
            string myExt = System.IO.Path.GetExtension(selFile);
            string fileType = exc.Parameter.ToString();
            string api = "/api/common/upload";
            int timeout = 30;
            // Files go into a server folder per day, for example "order/2-digit-month" style
            // "yyyy-MM-dd" folders under "order/".
            string serverPath = "order/" + DateTime.Now.ToString("yyyy-MM-dd");
            string fileName = "";
            // Only four groups get a name prefix; for "qt" or any other value the name starts
            // directly with the patient name.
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

            // Example: group "ks", patient name P, time 14:05:09 and extension ".stl" give the ks
            // prefix followed by "P(140509).stl".
            fileName = fileName + orderUpdate.patient_name + "(" + DateTime.Now.ToString("HHmmss") + ")" + myExt;
            string strParam = "?serverPath=" + serverPath + "&name=" + fileName;

            try
            {
                string rs = FunctionHelp.UpFile(api + strParam, selFile, fileName, timeout, myPage);
                // An empty reply from FunctionHelp.UpFile leaves every array unchanged and skips
                // SaveFile.
                if (rs != "")
                {
                    // The reply's data is parsed as a Result, serialized again and read as File,
                    // which turns the loosely typed data object into a File.
                    File fa = JsonConvert.DeserializeObject<File>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PelroLor.Utils.Result>(rs).data));
                    switch (fileType)
                    {
                        case "cbct":
                            FileCbct = FileCbct.Append(fa);
                            break;
                        case "des":
                            FileDs = FileDs.Append(fa);
                            break;
                        case "ks":
                            FileKs = FileKs.Append(fa);
                            break;
                        case "bs":
                            FileBs = FileBs.Append(fa);
                            break;
                        case "qt":
                            FileQt = FileQt.Append(fa);
                            break;
                    }
                    SaveFile(fileType, "");
                }
            }
            catch (System.Exception ex)
            {
                Result.Error("上传失败！" + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Works on the File array named by fileType. A fileId starting with "-" removes the file
        /// whose id equals the rest of the string from that array. Any other fileId only builds a
        /// comma list of the ids in the array, plus fileId when it is not empty.
        /// </summary>
        void SaveFile(string fileType, string fileId)
        {
            File[] fappend = null;
            switch (fileType)
            {
                case "cbct":
                    fappend = FileCbct;
                    break;
                case "des":
                    fappend = FileDs;
                    break;
                case "ks":
                    fappend = FileKs;
                    break;
                case "bs":
                    fappend = FileBs;
                    break;
                case "qt":
                    fappend = FileQt;
                    break;
            }

            StringBuilder sbFile = new StringBuilder();
            File tmp = null;
            foreach (File f in fappend)
            {
                // Example: fileId "-42" skips the file with id "42" and remembers it in tmp; every
                // other id goes into the comma list.
                if (fileId.IndexOf("-") == 0 && fileId.Replace("-", "") == f.id)
                {
                    tmp = f;
                    continue;
                }
                if (sbFile.Length > 0)
                {
                    sbFile.Append(",");
                }
                sbFile.Append(f.id);

            }
            // Delete path: the remembered file is taken out of the group's array, and the method
            // returns before the non-delete branch below.
            if (fileId.IndexOf("-") == 0)
            {
                switch (fileType)
                {
                    case "cbct":
                        FileCbct = FileCbct.Remove(tmp);
                        break;
                    case "des":
                        FileDs = FileDs.Remove(tmp);
                        break;
                    case "ks":
                        FileKs = FileKs.Remove(tmp);
                        break;
                    case "bs":
                        FileBs = FileBs.Remove(tmp);
                        break;
                    case "qt":
                        FileQt = FileQt.Remove(tmp);
                        break;
                }
                return;
            }

            if (fileId != "")
            {
                if (sbFile.Length > 0)
                {
                    sbFile.Append(",");
                }
                sbFile.Append(fileId);
            }
        }

        /// <summary>
        /// Asks for confirmation against the clicked control and, on yes, passes the "-"-prefixed
        /// id on to SaveFile to remove that file.
        /// </summary>
        void DelFile(ExCommandParameter exc, string fileType, string id)
        {
            if (!FunctionHelp.showConfirm("确定要删除该记录吗？", exc.Sender).GetValueOrDefault())
            {
                return;
            }
            SaveFile(fileType, id);
        }


        /// <summary>
        /// Fetches the order detail for OId and fills OrderUpdate, OrderSaveTmp, the File arrays,
        /// the tooth buckets and the material lists from it. It returns the server message when the
        /// final result has code 0, otherwise "".
        /// </summary>
        public async Task<string> GetDetail()
        {
            string hzname = OrderSaveTmp.patient_name;
            ErrMsg = "";

            HttpValid.Init();
            string api = "/api/order/getDetail";
            int timeout = 30;
            string[] arrname = new string[] { "id", "type" };
            string[] arrvalue = new string[] { OId.ToString(), DetailType };
            var prostr = FunctionHelp.f_get_postbody(arrname, arrvalue);
            Result resultBean = null;
            try
            {
                resultBean = HttpValid.HttpPost(api, LoginInfo.CurrentUser.post_token, prostr, timeout);
                if (resultBean != null)
                {
                    // Code 0 triggers the fallback lookups. Example: DetailType "1" tries type 1,
                    // then 3, then 2; DetailType "2" tries 2 then 3; DetailType "3" makes one
                    // request only.
                    if (resultBean.code == 0 && DetailType != "3")
                    {
                        arrvalue[1] = "3";//如果本人库没取到，则改判试回件库
                        prostr = FunctionHelp.f_get_postbody(arrname, arrvalue);
                        resultBean = HttpValid.HttpPost(api, LoginInfo.CurrentUser.post_token, prostr, timeout);
                        if (resultBean.code == 0 && DetailType != "2")
                        {
                            arrvalue[1] = "2";//如果试回件库没取到，则改判有偿库
                            prostr = FunctionHelp.f_get_postbody(arrname, arrvalue);
                            resultBean = HttpValid.HttpPost(api, LoginInfo.CurrentUser.post_token, prostr, timeout);
                        }
                    }

                    if (FunctionHelp.CheckOnLine(resultBean.code))
                    {
                        // The untyped data is serialized back to JSON and read again as OrderDet.
                        string jsonstr = JsonConvert.SerializeObject(resultBean.data);
                        OrderUpdate = JsonConvert.DeserializeObject<OrderDet>(jsonstr);
                        if (OrderUpdate == null)
                            return "";



                        // Orders with no return record get one placeholder entry with id "0" and
                        // empty file lists, so the code below can always read return_list[0]. The
                        // placeholder sets no file_qt, so FileQt is null for it, and SaveOrder
                        // checks for that.
                        if (orderUpdate.return_list == null || orderUpdate.return_list.Length == 0)
                        {
                            orderUpdate.return_list = new OrderRet[] { new OrderRet() { id = "0", newest = "1", oid = OId, file_cbct = new File[] { }, file_ks = new File[] { }, file_bs = new File[] { }, file_ds = new File[] { }, ex_code = "", reason = "", desc = "" } };
                        }
                        if (orderUpdate.return_list != null)
                        {
                            ReturnId = orderUpdate.return_list[0].id.ToString();
                            OrderUpdate.return_list[0].newest = "1";

                            FileCbct = orderUpdate.return_list[0].file_cbct;
                            FileDs = orderUpdate.return_list[0].file_ds;
                            FileKs = orderUpdate.return_list[0].file_ks;
                            FileBs = orderUpdate.return_list[0].file_bs;
                            FileQt = orderUpdate.return_list[0].file_qt;
                            Ex_code = orderUpdate.return_list[0].ex_code;
                        }

                        // A missing sid becomes "0" before it is copied into OrderSaveTmp.
                        if (string.IsNullOrEmpty(OrderUpdate.sid))
                        {
                            OrderUpdate.sid = "0";
                        }

                        MyUserInfo = OrderUpdate.user;
                        MyDesInfo = OrderUpdate.design;
                        MyFactory = OrderUpdate.factory;
                        MyOperator = OrderUpdate.operater;
                        MyAuditInfo = OrderUpdate.auditer;
                        MyGuan = OrderUpdate.param_guan;
                        // For display, the operator's nick name falls back to the company name,
                        // and the mobile number is appended to the name in brackets.
                        if (MyOperator != null)
                        {
                            MyOperator.nick_name = string.IsNullOrEmpty(MyOperator.nick_name) ? MyOperator.company : MyOperator.nick_name;
                            MyOperator.name += "(" + MyOperator.mobile + ")";
                        }
                        if (MyUserInfo != null)
                        {
                            MyUserInfo.nick_name = string.IsNullOrEmpty(MyUserInfo.nick_name) ? MyUserInfo.company : MyUserInfo.nick_name;
                        }


                        // Keeps the "0" set in RefVM when the order has no user.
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
                        // Both bucket flags start at 0 and are stored serialized in kqFlagHt.
                        Hashtable htFlag = new Hashtable();
                        htFlag.Add("AB", 0);
                        htFlag.Add("CD", 0);

                        OrderSaveTmp.kqFlagHt = FunctionHelp.SerializeObject(htFlag);

                        Material[] mateY = null;
                        // Counts taken before the loop: a material list in OrderSaveTmp is written
                        // back only if it was empty here. The new rows are then appended to the
                        // stored array, which the next project of the same kind reads again, so
                        // the rows build up across projects.
                        int jt1Flag = OrderSaveTmp.jt1Mate == null ? 0 : OrderSaveTmp.jt1Mate.Length;
                        int jt0Flag = OrderSaveTmp.jt0Mate == null ? 0 : OrderSaveTmp.jt0Mate.Length;
                        Dictionary<string, ArrayList> jtDict = null;
                        // Sorts each project into the type "2" bucket set or the other set,
                        // compresses its tooth list when needed, files each position under "AB" or
                        // "CD" without duplicates, and adds one material row for it.
                        foreach (Models.Project p in OrderSaveTmp.project)
                        {
                            // A type "2" project also switches CateName from its default to the
                            // implant category and shrinks MyHeight to 290.
                            if (p.type == "2")
                            {
                                jtDict = jtB1;
                                mateY = OrderSaveTmp.jt1Mate;
                                if (CateName == "固定修复") { CateName = "种植修复"; }
                                MyHeight = 290;
                            }
                            else
                            {
                                jtDict = jtB0;
                                mateY = OrderSaveTmp.jt0Mate;
                            }

                            // Tooth lists are compressed into ranges for every chi_type except "0"
                            // and "1"; those two keep the list exactly as sent.
                            if (p.chi_type != "1" && p.chi_type != "0")
                            {
                                p.tooth = LgDis(p.tooth);
                            }


                            // Each comma piece is filed by its first letter. Example: "A3-B2" goes
                            // to "AB" and "C4" goes to "CD"; a piece already present is not added
                            // twice.
                            foreach (string sp in p.tooth.f_split(","))
                            {
                                string pzm = "AB".IndexOf(sp.Substring(0, 1)) == -1 ? "CD" : "AB";
                                if (!jtDict[pzm].Contains(sp))
                                {
                                    jtDict[pzm].Add(sp);
                                }
                            }


                            // The row keeps the possibly compressed tooth text as Pos. A num that
                            // is not an integer makes int.Parse throw, which ends in the catch
                            // below and turns the load into an error result.
                            mateY = mateY.Append(new Material()
                            {
                                id = p.pid,
                                uniid = "pro" + p.id,
                                proid = p.id,
                                Pos = p.tooth,
                                GoodsName = p.title,
                                GoodsNum = int.Parse(p.num),
                                chi_type = p.chi_type,
                                JtPlat = p.system_zz,
                                JtModel = p.system_xh,
                                exclude = p.exclude,
                                is_compensate = "0"
                            });
                            if (p.type == "2")
                            {
                                jtB1 = jtDict;
                                if (jt1Flag == 0) OrderSaveTmp.jt1Mate = mateY;
                            }
                            else
                            {
                                jtB0 = jtDict;
                                if (jt0Flag == 0) OrderSaveTmp.jt0Mate = mateY;
                            }
                        }

                        // Stored as the serialized jtB0 and jtB1 joined by ";", in that order.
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


                        JtB0Dis = new List<string>() { FunctionHelp.ArrToStr(jtB0["AB"]), FunctionHelp.ArrToStr(jtB0["CD"]) };
                        JtB1Dis = new List<string>() { FunctionHelp.ArrToStr(jtB1["AB"]), FunctionHelp.ArrToStr(jtB1["CD"]) };

                        OrderSaveTmp.status = orderUpdate.status;
                        OrderSaveTmp.illegal_design = orderUpdate.illegal_design;

                        // Converted to display labels last, after the raw values were copied
                        // above. A sex of "1" maps to the male label and any other value to the
                        // female label; type "1" maps to full-process and anything else to
                        // design-only.
                        OrderSaveTmp.patient_sex = OrderSaveTmp.patient_sex == "1" ? "男" : "女";
                        OrderSaveTmp.type = OrderSaveTmp.type == "1" ? "全流程" : "仅设计";
                    }

                }
            }
            catch (Exception ex)
            {
                resultBean = Result.Error("取订单详情失败！" + ex.Message);

            }

            // A code of 0 after all fallbacks, or from the error result made in the catch, becomes
            // ErrMsg and the return value.
            if (resultBean.code == 0)
            {
                ErrMsg = resultBean.msg;
                return ErrMsg;
            }

            return "";
        }

        /// <summary>
        /// Walks outward from the position first through consecutive positions in myarr, removing
        /// each one it visits. The letter is the quadrant and the single digit (1 to 8) the
        /// position. When the walk reaches position 1 it carries on into the paired quadrant (A
        /// with B, C with D). It returns the covered span as "X#-Y#", or range unchanged when only
        /// one position was covered. Example: A3,A2,A1,B1,B2 with first A3 returns "A3-B2".
        /// </summary>
        public string LgDis0(string range, ref ArrayList myarr, string first)
        {
            int Flag1 = 0, Flag2 = 0;
            int i = 0, flag = 0;
            string pre = first.Substring(0, 1);
            string px = "";
            i = int.Parse(first.Substring(1, 1));
            // Downward walk: removes pre+i and steps down while pre+(i-1) is still in the list,
            // stopping at 1. Example: with A2 present and A1 absent, a start at A3 ends with i =
            // 2.
            while (true)
            {
                myarr.Remove(pre + i);
                if (i == 1)
                {
                    break;//最小是1
                }
                if (!myarr.Contains(pre + (i - 1)))
                {
                    break;
                }
                i--;
            }
            // flag is 1 only when the downward walk got all the way to position 1, the only case
            // where the span can continue into the paired quadrant.
            if (i == 1) flag = 1;
            // For a B or D start, the low end moves into A or C. Example: B2,B1,A1,A2 with first
            // B2 gives Flag1 = 2 with px "A", and the result reads "A2-B2".
            if (pre == "B" || pre == "D")
            {
                if (flag == 1)
                {
                    px = pre == "B" ? "A" : "C";
                    i = 0;
                    while (true)
                    {
                        myarr.Remove(px + i);
                        if (i == 8)
                        {
                            break;//最大是8
                        }
                        if (!myarr.Contains(px + (i + 1)))
                        {
                            break;
                        }
                        i++;
                    }
                    // If the paired quadrant has no position 1, the span does not cross, so the
                    // low end falls back to this quadrant's position 1.
                    if (i == 0)
                    {
                        px = "";
                        i = 1;
                    }
                }
            }
            Flag1 = i;

            // Upward walk from the same start, removing positions while pre+(i+1) is present, up
            // to 8. Example: A3,A4,A5 with first A3 gives i = 5 and the result "A3-A5".
            i = int.Parse(first.Substring(1, 1));
            while (true)
            {
                myarr.Remove(pre + i);
                if (i == 8)
                {
                    break;//最大是8
                }
                if (!myarr.Contains(pre + (i + 1)))
                {
                    break;
                }
                i++;
            }
            // For an A or C start that reached 1, Flag1 becomes this quadrant's top and Flag2 the
            // top reached in B or D, so A3,A2,A1,B1,B2 gives Flag1 = 3 and Flag2 = 2.
            if (pre == "A" || pre == "C")
            {
                if (flag == 1)
                {
                    Flag1 = i;
                    px = pre == "A" ? "B" : "D";
                    i = 0;
                    while (true)
                    {
                        myarr.Remove(px + i);
                        if (i == 8)
                        {
                            break;//最大是8
                        }
                        if (!myarr.Contains(px + (i + 1)))
                        {
                            break;
                        }
                        i++;
                    }
                    if (i == 0)
                    {
                        px = "";
                        i = 1;
                    }
                }
            }
            Flag2 = i;

            // Both ends name the same position, so only a single tooth was covered and the
            // original text is returned.
            if ((px == "" ? pre : px) + Flag1 == pre + Flag2)
            {
                return range;
            }

            // The A or C quadrant is written first for A and C starts, and the crossed-into
            // quadrant first for B and D starts.
            if (pre == "A" || pre == "C")
            {
                return pre + Flag1 + "-" + (px == "" ? pre : px) + Flag2;
            }

            return (px == "" ? pre : px) + Flag1 + "-" + pre + Flag2;
        }


        /// <summary>
        /// Compresses a comma list of tooth positions into ranges. The first run is taken from the
        /// first entry, and then one more run is tried from the last remaining entry for each
        /// bucket. Already ranged text, and text without a comma, is returned unchanged.
        /// </summary>
        public string LgDis(string range)
        {

            if (range.IndexOf("-") >= 0 || range.IndexOf(",") < 0)
            {
                return range;
            }


            ArrayList arr = range.f_split(",");
            // f_split gives an ArrayList, which LgDis0 shrinks as it walks; the first entry seeds
            // the first run.
            string first = arr[0].ToString();
            //==================================第1步，处理上下限是同一区=======
            string lgx = LgDis0(range, ref arr, first);
            //================================================================
            if (lgx.IndexOf("-") >= 0)
            {
                // The positions covered by the first run are cut out of range, so the text left
                // over holds only the entries the run did not include.
                foreach (string s in lgx.splitA())
                {
                    range = range.Replace("," + s, "").Replace(s + ",", "").Replace(s, "");
                }
                // Example: "A3,A2,A1,C5" first becomes the run "A3-A1", range shrinks to "C5", and
                // lgx becomes "C5,A3-A1".
                lgx = (range == "" ? "" : range + ",") + lgx;
            }

            string lgsx = "";
            string lgxx = "";
            // Second pass over the leftover entries, with a fresh list built from range. A further
            // run is tried from the last leftover entry, and it is kept only when LgDis0 returns
            // an actual range.
            if (range != "")
            {
                arr = range.f_split(",");
                string rfirst = arr[0].ToString();
                if (lgx.IndexOf("A") >= 0 || lgx.IndexOf("B") >= 0)
                {
                    if (rfirst.IndexOf("C") >= 0 || lgx.IndexOf("D") >= 0)
                    {
                        lgsx = LgDis0(range, ref arr, arr[arr.Count - 1].ToString());
                        if (lgsx.IndexOf("-") < 0) lgsx = "";
                    }
                }
                if (arr.Count > 0)
                {
                    if (lgx.IndexOf("C") >= 0 || lgx.IndexOf("D") >= 0)
                    {
                        if (rfirst.IndexOf("A") >= 0 || lgx.IndexOf("B") >= 0)
                        {
                            lgxx = LgDis0(range, ref arr, arr[arr.Count - 1].ToString());
                            if (lgxx.IndexOf("-") < 0) lgxx = "";
                        }
                    }
                }
            }


            // Any extra runs found replace their single positions in lgx and are appended after
            // it, comma-separated.
            if (lgsx != "" || lgxx != "")
            {
                foreach (string s in lgsx.splitA())
                {
                    lgx = lgx.Replace("," + s, "").Replace(s + ",", "").Replace(s, "");
                }
                foreach (string s in lgxx.splitA())
                {
                    lgx = lgx.Replace("," + s, "").Replace(s + ",", "").Replace(s, "");
                }
                return lgx + (lgsx == "" ? "" : "," + lgsx) + (lgxx == "" ? "" : "," + lgxx);
            }

            return lgx;
        }


        /// <summary>
        /// Sends the handleTest request with the reason text and the current file id lists, showing
        /// a wait box on the owning window meanwhile. It returns the id from the response data, or
        /// "" when the call fails, when it is skipped because Loading is 1, or when the response
        /// has no id.
        /// </summary>
        public string SaveOrder(string RetReason)
        {
            if (Loading == 1) { return ""; }
            Loading = 1;
            Window myParentWindow = myPage as Window;
            FunctionHelp.showWait(myParentWindow, "");//开启等待框
            StringBuilder sbCbct = new StringBuilder();
            StringBuilder sbbs = new StringBuilder();
            StringBuilder sbds = new StringBuilder();
            StringBuilder sbks = new StringBuilder();

            // Each group is joined as comma-separated ids, for example files 7 and 9 give "7,9".
            // An empty group gives "".
            foreach (File f in FileCbct)
            {
                if (sbCbct.Length > 0)
                {
                    sbCbct.Append(",");
                }
                sbCbct.Append(f.id);
            }
            foreach (File f in FileBs)
            {
                if (sbbs.Length > 0)
                {
                    sbbs.Append(",");
                }
                sbbs.Append(f.id);
            }
            // sbds is filled from FileQt and sent as file_qt; the FileDs ids are not part of this
            // request.
            if (FileQt != null)
            {
                foreach (File f in FileQt)
                {
                    if (sbds.Length > 0)
                    {
                        sbds.Append(",");
                    }
                    sbds.Append(f.id);
                }
            }
            foreach (File f in FileKs)
            {
                if (sbks.Length > 0)
                {
                    sbks.Append(",");
                }
                sbks.Append(f.id);
            }


            string return_id = "";

            ErrMsg = "";
            HttpValid.Init();
            string api = "/api/order/handleTest";
            int timeout = 30;
            string[] arrname = new string[] { "id", "test_mark", "file_cbct", "file_bs", "file_ks", "file_qt", "is_test" };
            string[] arrvalue = new string[] { OId.ToString(), RetReason, sbCbct.ToString(), sbbs.ToString(), sbks.ToString(), sbds.ToString(), IsTest.ToString() };

            var prostr = FunctionHelp.f_get_postbody(arrname, arrvalue);

            Result resultBean = null;
            try
            {
                resultBean = HttpValid.HttpPost(api, LoginInfo.CurrentUser.post_token, prostr, timeout);
                if (resultBean != null)
                {
                    if (FunctionHelp.CheckOnLine(resultBean.code))
                    {
                        // The response data is read as a CommonMsg, and only its id is used as the
                        // return value.
                        CommonMsg cm = JsonConvert.DeserializeObject<CommonMsg>(resultBean.data.ToString());
                        if (cm != null) return_id = cm.id;
                        resultBean.msg = "提交成功！";
                    }
                }
            }
            catch (Exception ex)
            {
                resultBean = Result.Error("提交失败！" + ex.Message);
            }
            // This assigns the backing field directly, so no property change is raised for Loading
            // here.
            loading = 0;
            FunctionHelp.hideWait(myParentWindow, resultBean.msg);

            return return_id;
        }

        /// <summary>
        /// Handles the delete buttons. It finds the clicked control's Name by reflection and maps
        /// btnDel1 to btnDel5 onto the cbct, des, ks, bs and qt groups. Any other name does
        /// nothing.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            //取对象的名称
            string name = string.Empty;
            // The sender is only known as an object, so its Name property is looked up by
            // reflection; a sender without one leaves name empty and matches no case.
            foreach (var item in exc.Sender.GetType().GetProperties())
            {
                if (item.Name == "Name")
                {
                    name = item.GetValue(exc.Sender).ToString();
                    break;
                }
            }
            switch (name)
            {
                case "btnDel1":
                    // The "-" prefix is what tells SaveFile to remove the file with this id rather
                    // than list it.
                    DelFile(exc, "cbct", "-" + exc.Parameter);
                    break;
                case "btnDel2":
                    DelFile(exc, "des", "-" + exc.Parameter);
                    break;
                case "btnDel3":
                    DelFile(exc, "ks", "-" + exc.Parameter);
                    break;
                case "btnDel4":
                    DelFile(exc, "bs", "-" + exc.Parameter);
                    break;
                case "btnDel5":
                    DelFile(exc, "qt", "-" + exc.Parameter);
                    break;
            }


        }

        /// <summary>
        /// Loads the common message list (use_type "1") into ComMsg. ComMsg is cleared first, so it
        /// stays null on failure. It returns "" in every path and reports errors only through
        /// ErrMsg.
        /// </summary>
        async Task<string> GetcommonMsg()
        {
            ErrMsg = "";
            ComMsg = null;
            HttpValid.Init();
            string api = "/pc/chat/commonMsg";
            int timeout = 30;

            string[] arrname = new string[] { "use_type" };
            string[] arrvalue = new string[] { "1" };
            var prostr = FunctionHelp.f_get_postbody(arrname, arrvalue);
            Result resultBean = null;

            try
            {
                resultBean = HttpValid.HttpPost(api, LoginInfo.CurrentUser.post_token, prostr, timeout);
                if (resultBean != null)
                {
                    if (FunctionHelp.CheckOnLine(resultBean.code))
                    {
                        string jsonstr = JsonConvert.SerializeObject(resultBean.data);
                        ComMsg = JsonConvert.DeserializeObject<CommonMsg[]>(jsonstr);
                    }

                }
            }
            catch (Exception ex)
            {
                resultBean = Result.Error("取常用失败！" + ex.Message);

            }

            if (resultBean.code == 0)
            {
                ErrMsg = resultBean.msg;
                return "";
            }

            return "";
        }


        /// <summary>
        /// Closes through the page, which must be an OrderBack for the cast to succeed.
        /// </summary>
        private void OnEscape(object cmdParams)
        {
            (myPage as OrderBack).CloseDeal();
        }

        /// <summary>
        /// Recalls the order, using the audit endpoint for UserType "9" and the designer endpoint
        /// otherwise. It shows the result message in a message box and returns true only when the
        /// server code is 1.
        /// </summary>
        public bool Revoke()
        {
            ErrMsg = "";
            HttpValid.Init();
            string api = "/pc/designer/recallOrder";
            if (UserType == "9") { api = "/pc/audit/recallOrder"; }
            int timeout = 30;

            string[] arrname = new string[] { "id" };
            string[] arrvalue = new string[] { OId };
            var prostr = FunctionHelp.f_get_postbody(arrname, arrvalue);
            Result resultBean = null;

            try
            {
                resultBean = HttpValid.HttpPost(api, LoginInfo.CurrentUser.post_token, prostr, timeout);
                // The success text replaces the server message only when CheckOnLine accepts the
                // code; on an exception the error result's message is shown instead.
                if (resultBean != null && FunctionHelp.CheckOnLine(resultBean.code)) { resultBean.msg = "召回成功！"; }
            }
            catch (Exception ex)
            {
                resultBean = Result.Error("召回失败！" + ex.Message);
            }

            FunctionHelp.ShowMsgBox(resultBean.msg, 2);
            return resultBean.code == 1;
        }

        /// <summary>
        /// Holds one untyped content value.
        /// </summary>
        public class MyContent
        {
            public Object content { get; set; }
        }

    }
}
