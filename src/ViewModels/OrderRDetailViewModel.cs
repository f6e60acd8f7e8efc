/*
 * Backs a WPF order detail page with Prism bindable state and commands, loading one order from the
 * server by OId and letting the user view and edit it. Construction starts RefVM, which calls
 * GetDetail. GetDetail fetches the order, falling back across detail types, and fills OrderUpdate
 * and the working copy OrderSaveTmp. It also groups tooth codes into jtB0/jtB1, builds material
 * rows in Jt0Mate/Jt1Mate, and sets permission flags through checkByStatus. Edits go back through
 * EditSingle, SaveFile, SetMat/CollectMate and editOrderPlate, each posting a body built by
 * FunctionHelp.f_get_postbody with the current user's post_token. For user type "9", CheckFlict
 * compares the stored EditTime with the server's before changes, and RecoverFlag keeps SetMat and
 * CollectMate idle until a load has completed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelroLor.Utils;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using PelroLor.Models;
using PelroLor.Views;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Threading.Tasks;
using ImTools;
using OrderReturn = PelroLor.Models.OrderReturn;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// Properties backed by a field raise change notification through SetProperty; OpenWin, OId,
    /// OrderId, MyCat and the command properties are plain properties that do not.
    /// </summary>
    class OrderRDetailViewModel:BindableBase
    {
        int RetIndex = 1;
        int myHeight;
        /// <summary>
        /// Height value for the view: 350 from the constructor, lowered to 290 in GetDetail when
        /// any project has type "2"; GetDetail also uses the value 290 as its signal to clear
        /// SystemXh.
        /// </summary>
        public int MyHeight { get => myHeight; set => SetProperty(ref myHeight, value); }
        int needUp;
        /// <summary>
        /// Set to 1 by editOrderPlate after a successful save and to 0 by PassAudit; both write the
        /// backing field needUp directly, so those writes raise no change notification.
        /// </summary>
        public int NeedUp { get => needUp; set => SetProperty(ref needUp, value); }
        int showImport;
        /// <summary>
        /// ShowImport and ShowCompany are 0/1 flags computed in RefVM from the order's fid,
        /// is_delegated and UserType.
        /// </summary>
        public int ShowImport { get => showImport; set => SetProperty(ref showImport, value); }
        int showCompany;
        public int ShowCompany { get => showCompany; set => SetProperty(ref showCompany, value); }
        string retType;
        public string RetType { get => retType; set => SetProperty(ref retType, value); }
        string systemxh;
        /// <summary>
        /// Filled in GetDetail from the system_zz of the first non-type-"2" project that has one,
        /// and cleared again when any type-"2" project was seen (MyHeight 290).
        /// </summary>
        public string SystemXh { get => systemxh; set => SetProperty(ref systemxh, value); }
        string addrDh;
        public string AddrDh { get => addrDh; set => SetProperty(ref addrDh, value); }
        string addrLx;
        public string AddrLx { get => addrLx; set => SetProperty(ref addrLx, value); }
        /// <summary>
        /// Initialized to "0"; any other value makes EditSingle append a plat_type field carrying
        /// it to its requests.
        /// </summary>
        public string PlatType { get => platType; set => SetProperty(ref platType, value); }

        string platType;

        CommonMsg[] comMsg;
        /// <summary>
        /// Phrase list loaded by GetcommonMsg; it is set to null before the request, so it stays
        /// null when the request fails or throws.
        /// </summary>
        public CommonMsg[] ComMsg { get => comMsg; set => SetProperty(ref comMsg, value); }
        string returnInfor;
        public string ReturnInfor { get => returnInfor; set => SetProperty(ref returnInfor, value); }
        string showUrgent;
        /// <summary>
        /// Mirrors OrderUpdate.is_urgent after load and is flipped together with it by the
        /// btnUrgent command.
        /// </summary>
        public string ShowUrgent { get => showUrgent; set => SetProperty(ref showUrgent, value); }

        string printFlag;
        public string PrintFlag { get => printFlag; set => SetProperty(ref printFlag, value); }
        string retCan;
        /// <summary>
        /// RetCan, RevokeCan and TestCan are "0"/"1" strings recomputed by checkByStatus after
        /// every successful detail load.
        /// </summary>
        public string RetCan { get => retCan; set => SetProperty(ref retCan, value); }
        string revokeCan;
        public string RevokeCan { get => revokeCan; set => SetProperty(ref revokeCan, value); }
        string testCan;
        public string TestCan { get => testCan; set => SetProperty(ref testCan, value); }
        string retTo;
        public string RetTo { get => retTo; set => SetProperty(ref retTo, value); }

        string ask_btn;
        /// <summary>
        /// Label of the ask button. OnCmd reads the button's Content and sends cancelask only when
        /// it equals "取消待问", which RefVM sets when is_ask is "1", so the label and the action stay
        /// tied.
        /// </summary>
        public string Askbtn { get => ask_btn; set => SetProperty(ref ask_btn, value); }


        string addProject;
        /// <summary>
        /// "1" for user type "9", or for user types "0"/"3" when OrderSave.status is "2"; "0"
        /// otherwise (set in RefVM).
        /// </summary>
        public string AddProject { get => addProject; set => SetProperty(ref addProject, value); }

        string versFlag;
        /// <summary>
        /// Status-derived flag set in RefVM: "2", "3", "4", "6" or "7" depending on user type and
        /// OrderSave.status, else "0".
        /// </summary>
        public string VersFlag { get => versFlag; set => SetProperty(ref versFlag, value); }
        string edit0;
        public string Edit0 { get => edit0; set => SetProperty(ref edit0, value); }
        string edit1;
        public string Edit1 { get => edit1; set => SetProperty(ref edit1, value); }

        string detailType;
        public string DetailType { get => detailType; set => SetProperty(ref detailType, value); }

        string editMsg;
        /// <summary>
        /// The constructor sets "1" for user type "9"; everyone else keeps "0".
        /// </summary>
        public string EditMsg { get => editMsg; set => SetProperty(ref editMsg, value); }
        int switched;
        public int Switched { get => switched; set => SetProperty(ref switched, value); }
        public string UserType { get => userType; set => SetProperty(ref userType, value); }

        string userType;
        public int Loading { get => loading; set => SetProperty(ref loading, value); }

        int loading;
        Factory myFactory;
        public Factory MyFactory { get => myFactory; set => SetProperty(ref myFactory, value); }
        OrderReturn[] myReturn;
        /// <summary>
        /// Combined history list built in GetDetail: rework orders, trial orders and a trailing row
        /// for the original order, each carrying a button text in txt and a sequence number in cs.
        /// </summary>
        public OrderReturn[] MyReturn { get => myReturn; set => SetProperty(ref myReturn, value); }
        CommonMsg myGuan;
        public CommonMsg MyGuan { get => myGuan; set => SetProperty(ref myGuan, value); }
        CommonMsg myZz;
        public CommonMsg MyZz { get => myZz; set => SetProperty(ref myZz, value); }
        UserInfo myOperator;
        public UserInfo MyOperator { get => myOperator; set => SetProperty(ref myOperator, value); }

        int isDesign = 0;
        public int IsDesign { get => isDesign; set => SetProperty(ref isDesign, value); }
        string tabName1;
        public string TabName1 { get => tabName1; set => SetProperty(ref tabName1, value); }
        string tabName2;
        public string TabName2 { get => tabName2; set => SetProperty(ref tabName2, value); }
        string tabName3;
        public string TabName3 { get => tabName3; set => SetProperty(ref tabName3, value); }

        string errMsg;
        public string ErrMsg { get => errMsg; set => SetProperty(ref errMsg, value); }
        string selName;
        public string SelName { get => selName; set => SetProperty(ref selName, value); }

        public int OpenWin { get; set; }


        UserInfo myUserInfo;
        /// <summary>
        /// Clinic user of the order; GetDetail maps its scan_platform through the "ks_set"
        /// dictionary data and fills an empty nick_name from company.
        /// </summary>
        public UserInfo MyUserInfo { get => myUserInfo; set => SetProperty(ref myUserInfo, value); }

        string designor;
        public string Designor { get => designor; set => SetProperty(ref designor, value); }
        int clinic_idx;
        public int ClinicIdx { get => clinic_idx; set => SetProperty(ref clinic_idx, value); }
        DesInfo myDesInfo;
        public DesInfo MyDesInfo { get => myDesInfo; set => SetProperty(ref myDesInfo, value); }
        AuditInfo myAuditInfo;
        public AuditInfo MyAuditInfo { get => myAuditInfo; set => SetProperty(ref myAuditInfo, value); }

        string cateName;
        public string CateName { get => cateName; set => SetProperty(ref cateName, value); }

        List<string> jtB0Dis;
        /// <summary>
        /// Two-element display lists: index 0 is the comma-joined "AB" tooth codes and index 1 the
        /// "CD" codes of jtB0 (and of jtB1 for JtB1Dis).
        /// </summary>
        public List<string> JtB0Dis { get => jtB0Dis; set => SetProperty(ref jtB0Dis, value); }
        List<string> jtB1Dis;
        public List<string> JtB1Dis { get => jtB1Dis; set => SetProperty(ref jtB1Dis, value); }

        /// <summary>
        /// Tooth codes by half: a code whose first letter is A or B goes under "AB", and any other
        /// code goes under "CD". jtB1 collects projects of type "2" and jtB0 all others. GetDetail
        /// adds to the existing lists rather than replacing them and skips codes already present,
        /// so reloading does not duplicate entries. SetJtB can swap either dictionary.
        /// </summary>
        public Dictionary<string, ArrayList> jtB1 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };
        public Dictionary<string, ArrayList> jtB0 = new Dictionary<string, ArrayList>() { { "AB", new ArrayList() }, { "CD", new ArrayList() } };

        public TextBlock lastT;
        /// <summary>
        /// Order id sent as "id" in most requests of this class.
        /// </summary>
        public string OId { get; set; }
        public string OrderId { get; set; }
        int projectFlag;
        public int ProjectFlag { get => projectFlag; set => SetProperty(ref projectFlag, value); }
        int editTime;
        /// <summary>
        /// Server edit time captured at construction and after each own edit; CheckFlict compares
        /// it with a fresh server value to detect that the order changed since it was taken.
        /// </summary>
        public int EditTime { get => editTime; set => SetProperty(ref editTime, value); }


        File[] fileCbct;
        /// <summary>
        /// One array per attachment category (cbct, ks, bs, qt, ds); uploads, moves and deletes
        /// change them locally, and SaveFile then sends the whole id list of one category to the
        /// server.
        /// </summary>
        public File[] FileCbct { get => fileCbct; set => SetProperty(ref fileCbct, value); }
        File[] fileKs;
        public File[] FileKs { get => fileKs; set => SetProperty(ref fileKs, value); }
        File[] fileBs;
        public File[] FileBs { get => fileBs; set => SetProperty(ref fileBs, value); }
        File[] fileQt;
        public File[] FileQt { get => fileQt; set => SetProperty(ref fileQt, value); }
        File[] fileDs;
        public File[] FileDs { get => fileDs; set => SetProperty(ref fileDs, value); }

        OrderSubmit orderSaveTmp;
        /// <summary>
        /// OrderSaveTmp is recreated by every RefVM and filled by GetDetail; OrderSave is assigned
        /// OrderSaveTmp only while it is null, so after the first load it keeps referring to the
        /// first working copy.
        /// </summary>
        public OrderSubmit OrderSaveTmp { get => orderSaveTmp; set => SetProperty(ref orderSaveTmp, value); }
        OrderSubmit orderSave;
        public OrderSubmit OrderSave { get => orderSave; set => SetProperty(ref orderSave, value); }

        public CateGory[] MyCat { get; set; }
        OrderDet orderUpdate;
        public OrderDet OrderUpdate { get => orderUpdate; set => SetProperty(ref orderUpdate, value); }
        AuditInfo[] clinics;
        /// <summary>
        /// Clinics holds the result of the GetClinic search and Auditors the result of GetUserList.
        /// </summary>
        public AuditInfo[] Clinics { get => clinics; set => SetProperty(ref clinics, value); }
        UserInfo[] auditors;
        public UserInfo[] Auditors { get => auditors; set => SetProperty(ref auditors, value); }
        Material[] jt0Mate;
        /// <summary>
        /// Material rows for the non-type-"2" group (Jt0Mate) and the type-"2" group (Jt1Mate);
        /// SetMat and CollectMate edit them, and FormProjects turns them into the project list
        /// saved by editOrderPlate.
        /// </summary>
        public Material[] Jt0Mate { get => jt0Mate; set => SetProperty(ref jt0Mate, value); }
        Material[] jt1Mate;
        public Material[] Jt1Mate { get => jt1Mate; set => SetProperty(ref jt1Mate, value); }

        public event JtSetDelegate JtSet;
        public ICommand MyChange { get; set; }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }

        public DelegateCommand<object> SendFile { get; set; }
        public DelegateCommand<object> MyImg { get; set; }
        /// <summary>
        /// myPage is the detail view: it is cast to OrderRDetail or OrderRDetailC by user type when
        /// closing and is used as the dialog owner. myPageM is the opener page that RefOpener
        /// refreshes and whose window hosts downloads.
        /// </summary>
        public object myPageM;
        public object myPage;
        /// <summary>
        /// Load guard: it starts at 1 and RefVM sets it to 0 after a successful load; CollectMate
        /// returns while it is non-zero and SetMat while it is 1.
        /// </summary>
        public int RecoverFlag = 1;
        public class MyContent
        {
            public object content { get; set; }
        }
        public delegate void JtSetDelegate(string jtValue);

        /// <summary>
        /// Order of steps: identity and default flags are set first, then RefVM is handed to
        /// FunctionHelp.InvokeAsyncMethod. User type "9" also loads the user list, then commands
        /// are created and phrases requested. EditTime is read last with a direct request.
        /// </summary>
        public OrderRDetailViewModel(string _OId, string _DetailType, string _OrderId)
        {
            this.Loading = 1;
            this.Askbtn = "设为待问";
            // LoginInfo.CurrentUser must be set before construction; UserType drives most
            // permission and page-cast decisions.
            this.UserType = LoginInfo.CurrentUser.UserType;
            this.OId = _OId;
            this.OrderId = _OrderId;
            this.DetailType = _DetailType;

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
            // Two empty entries so bindings to index 0 and 1 have values before GetDetail replaces
            // the lists.
            JtB0Dis = new List<string> { "", "" };
            JtB1Dis = new List<string> { "", "" };
            FunctionHelp.InvokeAsyncMethod<string>(RefVM);
            if (UserType == "9")
            {
                FunctionHelp.InvokeAsyncMethod<string>(GetUserList);
                EditMsg = "1";
            }


            // Each command receives an ExCommandParameter carrying Sender and Parameter, and each
            // handler casts to it directly.
            MyImg = new DelegateCommand<object>(OnImg);
            MyCmd = new DelegateCommand<object>(OnCmd);
            SendFile = new DelegateCommand<object>(UpFile);
            MyEscape = new DelegateCommand<object>(OnEscape);
            FunctionHelp.InvokeAsyncMethod<string>(GetcommonMsg); //获取常用短语

            EditTime = GetEditTime();
        }

        /// <summary>
        /// Starts RefVM through FunctionHelp.InvokeAsyncMethod and returns "" at once, without
        /// carrying RefVM's result.
        /// </summary>
        public async Task<string> RefVMAsync()
        {
            FunctionHelp.InvokeAsyncMethod<string>(RefVM);
            return "";
        }

        //—————————————————————————————————————————————————————————— 方法集 ————————————————————————————————————————————————————————————

        public bool Revoke()
        {
            // Posts the order id to the recall endpoint. A code accepted by CheckOnLine swaps the
            // message for "召回成功！", and an exception becomes an error Result. The message box is
            // shown in both cases, and the return value is true only when the code equals 1.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/recall/recallOrder";
            int myTimeout = 30;
            string[] strAry = {"id"};
            string[] strAry1 = {OId};
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    rSlt.msg = "召回成功！";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("召回失败！" + e.Message);
            }
            FunctionHelp.ShowMsgBox(rSlt.msg, 2);
            return (rSlt.code == 1);
        }

        //刷新视图模式
        public async Task<string> RefVM()
        {
            // Reset before each load: a fresh OrderSaveTmp with clinic_id "0", so that GetDetail
            // takes its first-fill branch, plus empty material arrays and default labels.
            ProjectFlag = 1;
            ClinicIdx = 0;
            OrderSaveTmp = new OrderSubmit();
            OrderSaveTmp.clinic_id = "0";
            Jt0Mate = new Material[0];
            Jt1Mate = new Material[0];
            SelName = "清 空";
            CateName = "固定修复";
            Designor = "待指定";

            // GetDetail returns "" on success or the server message when the code is 0. A message
            // or a missing order ends the refresh before any flag is computed, leaving RecoverFlag
            // unchanged.
            var rslt = await GetDetail();
            if (rslt != "" || OrderUpdate == null)
            {
                return rslt;
            }
            ShowCompany = 0;
            // Example: fid "12" with user type "0" gives ShowImport 1 and ShowCompany 1; user type
            // "1" with is_delegated "1" gives ShowImport 0 and ShowCompany 1; user type "9" shows
            // both.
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

            // Status "10" takes the reason from return_design and "11" from return_factory; other
            // statuses leave ReturnInfor as it was.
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

            // color is filled from orderUpdate.color only in GetDetail's first-fill branch; an
            // empty value is shown as "无".
            if (string.IsNullOrEmpty(OrderSaveTmp.color))
            {
                OrderSaveTmp.color = "无";
            }
            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;
            }
            // Example: type "1" gives "(返工件—全流程", then whatever FunctionHelp.GetTestName returns
            // for is_test/is_testr with the "—" separator, then ")"; any other type uses "仅设计".
            RetType = "(返工件—" + (OrderUpdate.type == "1" ? "全流程" : "仅设计") +
                      FunctionHelp.GetTestName(OrderUpdate.is_test, OrderUpdate.is_testr, "—") + ")";

            // Loading is complete at this point, so SetMat and CollectMate may now change the
            // material arrays.
            RecoverFlag = 0;
            if ((UserType == "9") || 
                ((UserType == "0" || UserType == "3") && OrderSave.status == "2"))
            {
                AddProject = "1";
            }
            else
            {
                AddProject = "0";
            }

            // User types "0"/"3" with status "2" give "2", user type "1" passes status "3" or "4"
            // through, and user type "2" passes "6" or "7" through; every other combination stays
            // "0".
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
        /// Upload flow: choose a local file, then name it from the category prefix, patient name,
        /// clock time and extension. Upload it into a per-day server folder, append the returned
        /// File to the matching array, and let SaveFile persist the category's id list.
        /// </summary>
        public void UpFile(object cmdParams)
        {
            // The patient name is part of the uploaded file name, so the upload is refused without
            // it.
            if (string.IsNullOrEmpty(orderUpdate.patient_name))
            {
                FunctionHelp.ShowMsgBox("请先输入患者姓名！", 2);
                return;
            }

            ExCommandParameter exc = (ExCommandParameter)cmdParams;

            //选择文件
            string fileName = string.Empty;
            Microsoft.Win32.OpenFileDialog openFileDg = new Microsoft.Win32.OpenFileDialog();
            // ShowDialog returns null or false on cancel; only true continues.
            bool? result = openFileDg.ShowDialog();
            if (result != true)
            {
                return;
            }
            fileName = openFileDg.FileName;
            string extension = System.IO.Path.GetExtension(fileName);
            string fileType = exc.Parameter.ToString();
            string url = "/api/common/upload";
            int myTimeout = 30;
            // The server folder is "order/" plus the current date in yyyy-MM-dd form.
            string serverPath = "order/" + DateTime.Now.ToString("yyyy-MM-dd");
            string name = "";
            // Example: category "ks", patient name P, clock 14:30:05 and extension ".stl" give
            // "口扫数据-P(143005).stl". Category "qt" has no prefix here, so its name starts with the
            // patient name.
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
            name = name + orderUpdate.patient_name + "(" + DateTime.Now.ToString("HHmmss") + ")" + extension;
            // serverPath and name travel as query-string parameters; the file content is sent by
            // FunctionHelp.UpFile.
            string para = "?serverPath=" + serverPath + "&name=" + name;
            try
            {
                // An empty response text is treated as a failed upload, and nothing is appended.
                var rslt = FunctionHelp.UpFile(url + para, fileName, name, myTimeout, myPage);
                if (rslt != "")
                {
                    // Result.data arrives untyped, so it is serialized back to JSON and read again
                    // as File.
                    File fileItem = JsonConvert.DeserializeObject<File>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<Result>(rslt).data));
                    switch (fileType)
                    {
                        case "cbct":
                            FileCbct = FileCbct.Append(fileItem);
                            break;
                        case "des":
                            FileDs = FileDs.Append(fileItem);
                            break;
                        case "ks":
                            FileKs = FileKs.Append(fileItem);
                            break;
                        case "bs":
                            FileBs = FileBs.Append(fileItem);
                            break;
                        case "qt":
                            FileQt = FileQt.Append(fileItem);
                            break;
                    }
                    // Persists the full id list of the category, including the file just appended;
                    // an empty fileId means no extra id is added or removed.
                    SaveFile(fileType, "");
                }
            }
            catch (Exception err)
            {
                Result.Error("上传失败！" + err.Message);
            }
        }

        /// <summary>
        /// Sends just this id as the file_ks value (index 11 in EditSingle's key table), without
        /// going through FileKs.
        /// </summary>
        public void SaveKs(string fileId)
        {
            string[] valA = { fileId };
            EditSingle(11, valA, "");
        }

        /// <summary>
        /// Builds the comma-separated id list for one category and posts it through EditSingle.
        /// fileId "" sends the current list. A fileId starting with "-" marks a delete: the
        /// matching id is left out of the list and removed from the local array. Any other fileId
        /// is appended to the list. Example: FileKs ids 5, 7, 9 with fileId "-7" sends "5,9" as
        /// file_ks and drops file 7 locally.
        /// </summary>
        private void SaveFile(string fileType, string fileId)
        {
            File[] FA = null;
            // idx selects the field name in EditSingle's key table: 10 file_cbct, 11 file_ks, 12
            // file_bs, 13 file_ds, 16 file_qt.
            int idx = 10;
            switch (fileType)
            {
                case "cbct":
                    FA = FileCbct;
                    idx = 10;
                    break;
                case "des":
                    idx = 13;
                    FA = FileDs;
                    break;
                case "ks":
                    idx = 11;
                    FA = FileKs;
                    break;
                case "bs":
                    idx = 12;
                    FA = FileBs;
                    break;
                case "qt":
                    idx = 16;
                    FA = FileQt;
                    break;
            }

            StringBuilder sb = new StringBuilder();
            File delFile = null;
            foreach (File fi in FA)
            {
                // Replace strips every "-" from fileId before comparing it with fi.id.
                if (fileId.IndexOf("-") == 0 && (fileId.Replace("-", "")) == fi.id)
                {
                    delFile = fi;
                }
                else
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(",");
                    }
                    sb.Append(fi.id);
                }
            }

            if (fileId.IndexOf("-") == 0)
            {
                switch (fileType)
                {
                    case "cbct":
                        FileCbct = FileCbct.Remove(delFile);
                        break;
                    case "des":
                        FileDs = FileDs.Remove(delFile);
                        break;
                    case "ks":
                        FileKs = FileKs.Remove(delFile);
                        break;
                    case "bs":
                        FileBs = FileBs.Remove(delFile);
                        break;
                    case "qt":
                        FileQt = FileQt.Remove(delFile);
                        break;

                }
            }
            else
            {
                if (fileId != "")
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(",");
                    }
                    sb.Append(fileId);
                }
            }
            string[] valA = { sb.ToString() };
            var rslt = EditSingle(idx, valA, "");
        }

        /// <summary>
        /// OnCmd passes an id already prefixed with "-", so a confirmed delete goes through
        /// SaveFile's delete branch.
        /// </summary>
        private void DelFile(ExCommandParameter exc, string fileType, string id)
        {
            if (FunctionHelp.showConfirm("确定要删除该记录吗?", exc.Sender) == true)
            {
                SaveFile(fileType, id);
            }
        }

        /// <summary>
        /// Fetches the order, fills the view state and returns "" or the server's error message.
        /// The first-fill block runs only while OrderSaveTmp.patient_name is null, which RefVM
        /// resets by creating a new OrderSaveTmp. EditSingle's direct call after a factory change
        /// keeps the existing working copy and refreshes only the server fields, history, display
        /// lists and flags.
        /// </summary>
        public async Task<string> GetDetail()
        {
            string name = OrderSaveTmp.patient_name;
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/order/getDetail";
            int myTimeout = 30;
            string[] strAry = { "id", "type" };
            string[] strAry1 = { OId.ToString(), DetailType };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null)
                {
                    // Fallback over detail types when the server answers with code 0. A request
                    // type other than "3" retries with "3", and if that also fails and the
                    // original type is not "2", it retries with "2". Example: DetailType "1" tries
                    // 1, 3, 2; DetailType "2" tries 2, 3; DetailType "3" tries only 3.
                    if (rSlt.code == 0 && DetailType != "3")
                    {
                        strAry1[1] = "3";
                        myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
                        rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                        if (rSlt.code == 0 && DetailType != "2")
                        {
                            strAry1[1] = "2";
                            myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
                            rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                        }
                    }

                    // Only a code accepted by FunctionHelp.CheckOnLine fills any state; otherwise
                    // the code check at the end decides the return value.
                    if (FunctionHelp.CheckOnLine(rSlt.code))
                    {
                        string s = JsonConvert.SerializeObject(rSlt.data);
                        OrderUpdate = JsonConvert.DeserializeObject<OrderDet>(s);
                        if (OrderUpdate == null)
                        {
                            return "";
                        }

                        // sid defaults to "0" because SaveAudit posts it as a form field.
                        if (string.IsNullOrEmpty(OrderUpdate.sid))
                        {
                            OrderUpdate.sid = "0";
                        }

                        


                        MyUserInfo = OrderUpdate.user;
                        // scan_platform is translated through the "ks_set" dictionary data before
                        // display.
                        if (MyUserInfo != null&&!string.IsNullOrEmpty(MyUserInfo.scan_platform))
                        {
                            DictData[] ddA = Common.GetDictData("ks_set");
                            MyUserInfo.scan_platform = Common.DataString(MyUserInfo.scan_platform,ddA);
                        }

                        MyDesInfo = OrderUpdate.design;
                        MyFactory = OrderUpdate.factory;
                        MyOperator = OrderUpdate.operater;
                        MyAuditInfo = OrderUpdate.auditer;
                        MyGuan = OrderUpdate.param_guan;
                        MyZz = OrderUpdate.param_zz;
                       

                        // Substring(0, 10) requires return_raw to be at least ten characters long
                        // when it is non-empty.
                        if (!string.IsNullOrEmpty(OrderUpdate.return_raw))
                            OrderUpdate.return_raw =
                                OrderUpdate.return_raw.Substring(0, 10); //解决01-18 08:25转换成datetime变成当前年份近二个月，点击提示错误问题；
                        // Rework entries get a query button text; a missing list becomes an empty
                        // array so the later loops and Append have something to work on.
                        MyReturn = OrderUpdate.return_order;
                        if (MyReturn != null)
                        {
                            for (int i = 0; i < MyReturn.Length; i++)
                            {
                                MyReturn[i].txt = "查询返工订单";
                            }
                        }
                        else
                        {
                            MyReturn = new OrderReturn[0];
                        }

                        // Trial orders get their own text and are merged with the rework entries,
                        // and the merged list is sorted descending by create_time text; when
                        // test_order is null, no sorting happens.
                        OrderReturn[] TestReturn = OrderUpdate.test_order;
                        if (TestReturn != null)
                        {
                            for (int i = 0; i < TestReturn.Length; i++)
                            {
                                TestReturn[i].txt = "查询试回订单";
                            }
                            MyReturn = MyReturn.Append(TestReturn).OrderByDescending(i => i.create_time).ToArray();
                        }
                        // Numbering leaves 1 for the original-order row added below: with three
                        // entries cs becomes 4, 3, 2. The row whose id equals the loaded order's
                        // id is flagged self, and its text changes from "查询" to "当前".
                        for (int i = 0; i < MyReturn.Length; i++)
                        {
                            MyReturn[i].cs = MyReturn.Length - i + 1;
                            MyReturn[i].create_time =
                                MyReturn[i].create_time.Substring(0, 10); //解决01-18 08:25转换成datetime变成当前年份近二个月，点击提示错误问题；
                            MyReturn[i].self = MyReturn[i].id == OrderUpdate.id ? 1 : 0;
                            if (MyReturn[i].self == 1)
                            {
                                MyReturn[i].txt = MyReturn[i].txt.Replace("查询", "当前");
                            }
                        }

                        // The original-order row uses is_return as its id and return_raw as its
                        // time, and is added only when there is at least one rework or trial
                        // entry.
                        if (MyReturn.Length != 0)
                        {
                            MyReturn = MyReturn.Append(new OrderReturn
                            {
                                id = OrderUpdate.is_return,
                                create_time = OrderUpdate.return_raw,
                                order = "",
                                txt = "查询原始订单",
                                cs = 1,
                                self = 0
                            });
                        }

                        // nick_name falls back to company, and the mobile number is appended to
                        // name in parentheses; OrderUpdate is freshly deserialized on each call,
                        // so the suffix is not repeated across reloads.
                        if (MyOperator != null)
                        {
                            MyOperator.nick_name = string.IsNullOrEmpty(MyOperator.nick_name) ? MyOperator.company : MyOperator.nick_name;
                            MyOperator.name += "(" + MyOperator.mobile + ")";
                        }

                        if (MyUserInfo != null)
                            MyUserInfo.nick_name = string.IsNullOrEmpty(MyUserInfo.nick_name) ? MyUserInfo.company : MyUserInfo.nick_name;

                        // First-fill branch: copies files and order fields into the working copy
                        // and rebuilds the tooth groups and materials from the projects.
                        if (OrderSaveTmp.patient_name == null)
                        {
                            FileCbct = OrderUpdate.file_cbct;
                            FileDs = OrderUpdate.file_ds;
                            FileBs = OrderUpdate.file_bs;
                            FileQt = OrderUpdate.file_qt;
                            // file_ks must not be null here. Scan files whose name contains
                            // neither "口扫" nor "." are renamed for display: name "scan01" with id
                            // 42 becomes "口扫数据-scan01(42)".
                            foreach (var item in OrderUpdate.file_ks)
                            {
                                if (item.name.IndexOf("口扫") < 0 && item.name.IndexOf(".") < 0)
                                {
                                    item.name = "口扫数据-" + item.name + "(" + item.id + ")";
                                }
                            }
                            FileKs = OrderUpdate.file_ks;
                            // clinic_id keeps "0" when the order has no user.
                            OrderSaveTmp.clinic_id = orderUpdate.user?.id ?? OrderSaveTmp.clinic_id;
                            OrderSaveTmp.sid = OrderUpdate.sid;

                            // factory_name comes from the order's factory company; GetFactoryCate
                            // later matches it by name to fill a fid of "0".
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


                            // Both kqFlagHt halves start at 0, so SortPos skips its merge step
                            // until the flags are changed; the table is stored as serialized text
                            // that SortPos parses back.
                            Hashtable ht = new Hashtable();
                            ht.Add("AB", 0);
                            ht.Add("CD", 0);
                            OrderSaveTmp.kqFlagHt = FunctionHelp.SerializeObject(ht);

                            Material[] matearr = null;
                            // Counts are taken before the loop: a group that already had materials
                            // in the working copy keeps them, and the rows built below are stored
                            // only for groups that started empty.
                            int jt1num = (OrderSaveTmp.jt1Mate == null) ? 0 : OrderSaveTmp.jt1Mate.Length;
                            int jt0num = (OrderSaveTmp.jt0Mate == null) ? 0 : OrderSaveTmp.jt0Mate.Length;

                            Dictionary<string, ArrayList> jtB = null;
                            // Each project is routed by type: "2" goes into jtB1/jt1Mate (also
                            // lowering MyHeight to 290), and anything else into jtB0/jt0Mate.
                            // matearr is re-read from OrderSaveTmp per project, so rows accumulate
                            // across projects of the same group.
                            foreach (Project pk in OrderSaveTmp.project)
                            {
                                if (pk.type == "2")
                                {
                                    jtB = jtB1;
                                    matearr = OrderSaveTmp.jt1Mate;
                                    // This category label is overwritten below by each project's
                                    // top_str, so after the loop CateName holds the last project's
                                    // top_str.
                                    if (CateName == "固定修复")
                                        CateName = "种植修复";
                                    MyHeight = 290;
                                }
                                else
                                {
                                    jtB = jtB0;
                                    matearr = OrderSaveTmp.jt0Mate;

                                    if (!string.IsNullOrEmpty(pk.system_zz)&& string.IsNullOrEmpty(SystemXh))
                                        SystemXh = pk.system_zz;
                                }

                                if (matearr == null)
                                {
                                    matearr = new Material[0];
                                }
                                // Tooth lists whose chi_type is neither "1" nor "0" (empty
                                // included) are merged into ranges by LgDis before grouping.
                                if (pk.chi_type != "1"&& pk.chi_type != "0")
                                {
                                    pk.tooth = LgDis(pk.tooth);
                                }
                                // Example: "A3,C2" adds A3 under "AB" and C2 under "CD"; a range
                                // element such as "A1-B2" is filed by its first letter.
                                foreach (string dw in FunctionHelp.f_split(pk.tooth, ","))
                                {
                                    string key = "AB".IndexOf(dw.Substring(0, 1)) == -1 ? "CD" : "AB";
                                    if (!jtB[key].Contains(dw))
                                    {
                                        jtB[key].Add(dw);
                                    }
                                }

                                // A missing chi_type is inferred: a "-" after the first character
                                // means "2", otherwise "1".
                                if (string.IsNullOrEmpty(pk.chi_type))
                                    pk.chi_type = pk.tooth.IndexOf("-")>0?"2":"1";

                                // A missing top_str is derived from top_cate; a top_cate "4"
                                // project becomes "2" when any project in the order has top_cate
                                // "2".
                                if (string.IsNullOrEmpty(pk.top_str))
                                {
                                    //应牙医要求：混合状态都按固定处理！！！
                                    if (pk.top_cate == "4" && OrderSaveTmp.project.FindFirst(item => item.top_cate == "2") != null)
                                    {
                                        pk.top_str = "2";
                                    }
                                    else
                                    {
                                        pk.top_str = pk.top_cate;
                                    }
                                }

                                CateName = pk.top_str;
                                
                                // uniid "pro" plus the project id marks rows loaded from the
                                // server, while rows added later by CollectMate use a clock-based
                                // uniid. int.Parse requires pk.num to be numeric, and Pos comes
                                // from FunctionHelp.lgDis with the project type.
                                matearr = matearr.Append(new Material
                                {
                                    id = pk.pid,
                                    uniid = "pro" + pk.id,
                                    proid = pk.id,
                                    Pos = FunctionHelp.lgDis(pk.tooth, pk.type),
                                    GoodsName = pk.title,
                                    GoodsNum = int.Parse(pk.num),
                                    chi_type = pk.chi_type,
                                    JtPlat = pk.system_zz,
                                    JtModel = pk.system_xh,
                                    exclude = pk.exclude,
                                    is_compensate = "0",
                                    top_cate = pk.top_str
                                });
                                // The group's dictionary is written back, and the growing row list
                                // is stored only when the group had no rows before the loop.
                                if (pk.type == "2")
                                {
                                    jtB1 = jtB;
                                    if (jt1num == 0)
                                        OrderSaveTmp.jt1Mate = matearr;
                                }
                                else
                                {
                                    jtB0 = jtB;
                                    if (jt0num == 0)
                                        OrderSaveTmp.jt0Mate = matearr;
                                }
                            }

                            // Any type-"2" project clears the system model picked from the other
                            // projects.
                            if (MyHeight == 290 && !string.IsNullOrEmpty(SystemXh))
                                SystemXh = "";

                            // toothes holds both groups as two serialized dictionaries joined by
                            // ";", group 0 first.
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

                        // The display lists are rebuilt on every successful load, including
                        // reloads that skip the first-fill branch.
                        JtB0Dis = new List<string> { FunctionHelp.ArrToStr(jtB0["AB"], ","), FunctionHelp.ArrToStr(jtB0["CD"], ",") };
                        JtB1Dis = new List<string> { FunctionHelp.ArrToStr(jtB1["AB"], ","), FunctionHelp.ArrToStr(jtB1["CD"], ",") };

                        // These fields are refreshed on every load. Sex and type become display
                        // text: patient_sex "1" becomes "男" and any other value "女", while type
                        // "1" becomes "全流程" and any other "仅设计".
                        OrderSaveTmp.status = orderUpdate.status;
                        OrderSaveTmp.illegal_design = orderUpdate.illegal_design;
                        OrderSaveTmp.patient_sex = orderUpdate.patient_sex == "1" ? "男" : "女";
                        OrderSaveTmp.type = orderUpdate.type == "1" ? "全流程" : "仅设计";
                        // Permission flags need orderUpdate filled; GetClinic then searches
                        // clinics by the working copy's clinic_name and sets OrderSave if it is
                        // still null.
                        checkByStatus();
                        GetClinic(OrderSaveTmp.clinic_name);
                    }
                }
            }
            catch (Exception err)
            {
                rSlt = Result.Error("取订单详情失败！" + err.Message);
            }

            // Code 0, from the server or from an exception, stores and returns the message; any
            // other code returns "".
            if (rSlt.code == 0)
            {
                ErrMsg = rSlt.msg;
                return ErrMsg;
            }

            return "";
        }

        /// <summary>
        /// Derives three "0"/"1" flags from order type, status, is_test, UserType and the page type
        /// of myPage. RetCan needs a type "1" order, user type "9"/"0"/"3" and status "6" or "9".
        /// RevokeCan needs status 3, 4, 31, 5, 6 or 7 with no page set, OrderRDetail with user type
        /// "9", or OrderRDetailC with user type "1". TestCan needs is_test not "0" and status 9, 6
        /// or 7 with no page set, OrderRDetail with "9", or OrderRDetailC with "0"/"3".
        /// </summary>
        public void checkByStatus()
        {
            if (orderUpdate.type == "1")
            {
                if ((UserType == "9" || UserType == "0" || UserType == "3"))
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

            if (myPage == null || ((myPage is OrderRDetail && UserType == "9") || (myPage is OrderRDetailC && UserType == "1")))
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

            if (myPage == null || ((myPage is OrderRDetail && UserType == "9") || (myPage is OrderRDetailC && (UserType == "0" || UserType == "3"))))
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
        /// Grows one contiguous run of tooth codes around first and removes every code it consumes
        /// from myarr, which the caller reuses. It walks down while the next lower number exists.
        /// When that walk reaches 1, the run continues into the paired side (A with B, C with D),
        /// counted upward from 1. A run of one code returns range unchanged; otherwise it returns
        /// "start-end".
        /// </summary>
        public string LgDis0(string range, ref ArrayList myarr,string first)
        {
            int frt=0;
            int rst =0;
            var flag = 0;


            //---------firsrt
            string fdw = first.Substring(0,1);

            string zfdw = "";
            // Codes must be a letter followed by one digit; the digit is parsed as the starting
            // number.
            int j=int.Parse(first.Substring(1,1));
            while (true)
            {
                myarr.Remove(fdw+j.ToString());
                if (j == 1)
                {
                    break;
                }
                if (!myarr.Contains(fdw+(j-1).ToString()))
                {
                    break;
                }
                j--;
            }

            if (j == 1)
            {
                flag = 1;
            }
            // Starting on B or D with a run reaching 1: the partner side A or C is walked upward,
            // and frt becomes the highest partner number. With no partner 1 present, zfdw stays
            // empty and frt is 1.
            if (fdw == "B" || fdw == "D")
            {
                if (flag == 1)
                {
                    zfdw = fdw == "B" ? "A" : "C";
                    j = 0;
                    while (true)
                    {
                        myarr.Remove(zfdw+j.ToString());
                        if (j == 8)
                        {
                            break;
                        }
                        if (!myarr.Contains(zfdw+(j+1).ToString()))
                        {
                            break;
                        }
                        j++;
                    }

                    if (j == 0)
                    {
                        zfdw = "";
                        j=1;
                    }
                }
            }

            frt = j;
            //---------last
            j = int.Parse(first.Substring(1, 1));
            // Upward walk from the starting number; j ends at the highest consecutive number on
            // the starting side, capped at 8.
            while (true)
            {
                myarr.Remove(fdw + j.ToString());
                if (j == 8)
                {
                    break;
                }
                if (!myarr.Contains(fdw + (j + 1).ToString()))
                {
                    break;
                }
                j++;
            }

            // Starting on A or C with a run reaching 1: frt takes the top of the starting side,
            // and the partner B or D is walked upward for rst.
            if (fdw == "A" || fdw == "C")
            {
                if (flag == 1)
                {
                    frt = j;
                    zfdw = fdw == "A" ? "B" : "D";
                    j = 0;
                    while (true)
                    {
                        myarr.Remove(zfdw + j.ToString());
                        if (j == 8)
                        {
                            break;
                        }
                        if (!myarr.Contains(zfdw + (j + 1).ToString()))
                        {
                            break;
                        }
                        j++;
                    }

                    if (j == 0)
                    {
                        zfdw = "";
                        j = 1;
                    }
                }
            }

            rst = j;
            // Example: myarr A2, A1, B1, B2 with first "A2" walks down to A1, up to A2, then
            // across B1 and B2, giving "A2-B2". First "B3" with B2, B1, A1 gives "A1-B3". First
            // "A3" with no neighbours makes both ends A3, so range comes back.
            if ((zfdw == "" ? fdw : zfdw) + (frt.ToString()) == fdw + (rst.ToString()))
            {
                return range;
            }

            if (fdw == "A" || fdw == "C")
            {
                return fdw + (frt.ToString()) + "-" + (zfdw == "" ? fdw : zfdw) + (rst.ToString());
            }
            else
            {
                return (zfdw == "" ? fdw : zfdw) + (frt.ToString()) + "-" + fdw + (rst.ToString());
            }
        }

        
        /// <summary>
        /// 左右合并
        /// </summary>
        /// <param name="range">原始数组</param>
        public string LgDis(string range)
        {
            //合并左右
            if (range.IndexOf("-")>=0 ||range.IndexOf(",")<0)
            {
                // A list already holding a range, or a single code, is returned as given.
                return range;
            }

            ArrayList myarr = FunctionHelp.f_split(range, ",");

            // The first run starts at the list's first code, and LgDis0 removes its codes from
            // myarr.
            string RangeFirst = LgDis0(range, ref myarr, myarr[0].ToString());
            //将清理过的起点终点A,B的序列加入1型区段中
            if (RangeFirst.IndexOf("-")>=0)
            {
                // Each value FunctionHelp.splitA returns for the run is stripped from range, and
                // the run is appended after what remains.
                var aS = FunctionHelp.splitA(RangeFirst);
                foreach (string pos in aS)
                {
                    range=range.Replace("," + pos, "").Replace(pos + ",", "").Replace(pos, "");
                }

                RangeFirst = (range=="" ?"": range + "," )+ RangeFirst;
            }

            string rngA = "";
            string rngB = "";
            if (range != "")
            {
                myarr = FunctionHelp.f_split(range, ",");
                string first = myarr[0].ToString();
                // A second run is tried from the last remaining code when RangeFirst contains A or
                // B and either the first remaining code contains C or RangeFirst contains D; a
                // result without "-" is dropped.
                if (RangeFirst.IndexOf("A")>=0 ||RangeFirst.IndexOf("B")>=0)
                {
                    if (first.IndexOf("C")>=0 ||RangeFirst.IndexOf("D")>=0)
                    {
                        rngA = LgDis0(range, ref myarr, myarr[myarr.Count - 1].ToString());
                        if (rngA.IndexOf("-") < 0)
                            rngA = "";
                    }
                }
                //---------终点揣固定改动
                if (myarr.Count > 0)
                {
                    // Mirror case, only while codes remain in myarr: RangeFirst contains C or D
                    // and either the first remaining code contains A or RangeFirst contains B.
                    if (RangeFirst.IndexOf("C")>=0 ||RangeFirst.IndexOf("D") >= 0)
                    {
                        if (first.IndexOf("A")>=0 ||RangeFirst.IndexOf("B") >= 0)
                        {
                            rngB = LgDis0(range, ref myarr, myarr[myarr.Count - 1].ToString());
                            if (rngB.IndexOf("-") < 0)
                                rngB = "";
                        }
                    }
                }
            }
            // 将清理过的起点终点A,B的序列加入1型区段中
            if (rngA!="" || rngB!="")
            {
                // Codes covered by the extra runs are removed from RangeFirst, and the runs are
                // appended after it, each preceded by a comma.
                var aS = FunctionHelp.splitA(rngA);
                foreach (string pos in aS)
                {
                    RangeFirst=RangeFirst.Replace("," + pos, "").Replace(pos + ",", "").Replace(pos, "");
                }

                aS = FunctionHelp.splitA(rngB);
                foreach (string pos in aS)
                {
                    RangeFirst = RangeFirst.Replace("," + pos, "").Replace(pos + ",", "").Replace(pos, "");
                }
                return RangeFirst + (rngA == "" ? "" : "," + rngA) + (rngB == "" ? "" : "," + rngB);
            }
            else
            {
                return RangeFirst;
            }
        }

        /// <summary>
        /// FunctionHelp.CloseOpen is called for "ImagePrevPg" before a new ImagePrev for the
        /// parameter's text opens with myPage as owner.
        /// </summary>
        private void OnImg(object cmdParams)
        {
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            FunctionHelp.CloseOpen("ImagePrevPg");
            FunctionHelp.showInfo2(new ImagePrev(exc.Parameter.ToString()), myPage);
        }

        /// <summary>
        /// flag 1 replaces the type-"2" group's dictionary; any other value replaces the other
        /// group's.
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

        /// <summary>
        /// Edits one material array, chosen by mode add. 3 appends a new row for pos. 1 does
        /// nothing if some row's Pos already contains pos, else merges pos into the row with the
        /// same goods name, platform and model, or creates one. 2 does that merge without the
        /// containment check, and 0 strips pos from every row containing it. jtValue "1" selects
        /// Jt1Mate, anything else Jt0Mate, and the result is assigned back at the end.
        /// </summary>
        public void CollectMate(int add, string jtValue, string id, string pos, string goodsName, string jtPlat, string jtModel)
        {
            if (RecoverFlag != 0) return;

            Material[] JtMate = null;
            if (jtValue == "1")
            {
                JtMate = Jt1Mate;
            }
            else
            {
                JtMate = Jt0Mate;
            }

            int num = 0;
            Material itemF = null;
            // Containment is a substring test on Pos, so a range text such as "A1-B2" matches pos
            // "A1".
            itemF = JtMate.FindFirst(item => item.Pos.IndexOf(pos) >= 0);

            if (add == 3)
            {
                // New rows count teeth with FunctionHelp.ComputeNum and no exclusions, take
                // chi_type "2" when pos holds a range, and take CateName as top_cate.
                num = FunctionHelp.ComputeNum(pos, "");
                JtMate = JtMate.Append(new Material
                {
                    id = id,
                    uniid = DateTime.Now.ToString("HHmmss"),
                    Pos = pos,
                    GoodsName = goodsName,
                    GoodsNum = num,
                    JtPlat = jtPlat,
                    JtModel = jtModel,
                    chi_type = pos.IndexOf("-")>0?"2":"1",
                    exclude = "",
                    is_compensate = "0",
                    top_cate = CateName
                });
            }

            // Because of the itemF check, repeated mode-1 calls for a tooth already covered change
            // nothing.
            if (add == 1 && itemF == null)
            {
                itemF = JtMate.FindFirst(item => item.GoodsName == goodsName && item.JtPlat == jtPlat &&
                                                 item.JtModel == jtModel);
                if (itemF != null)
                {
                    itemF.Pos = itemF.Pos + "," + pos;
                    itemF.GoodsNum = FunctionHelp.ComputeNum(itemF.Pos, itemF.exclude);
                }
                else
                {
                    num = FunctionHelp.ComputeNum(pos, "");
                    JtMate = JtMate.Append(new Material
                    {
                        id = id,
                        uniid = DateTime.Now.ToString("HHmmss"),
                        Pos = pos,
                        GoodsName = goodsName,
                        GoodsNum = num,
                        JtPlat = jtPlat,
                        JtModel = jtModel,
                        chi_type = pos.IndexOf("-") > 0 ? "2" : "1",
                        exclude = "",
                        is_compensate = "0",
                        top_cate = CateName
                    });
                }

            }

            if (add == 0)
            {
                // Example: rows with Pos "A1,A2" and "A3" and pos "A2". The first row is removed,
                // becomes "A1", is recounted and re-appended at the end, giving "A3" then "A1". A
                // row whose Pos equals pos exactly is dropped, and the search repeats until no Pos
                // contains pos.
                while (itemF != null)
                {
                    JtMate = JtMate.Remove(itemF);
                    if (itemF.Pos != pos)
                    {
                        itemF.Pos = itemF.Pos.Replace("," + pos, "").Replace(pos + ",", "").Replace(pos, "");
                        itemF.GoodsNum = FunctionHelp.ComputeNum(itemF.Pos, itemF.exclude);
                        JtMate = JtMate.Append(itemF);
                    }

                    itemF = JtMate.FindFirst(item => item.Pos.IndexOf(pos) >= 0);
                }
            }

            // Mode 2 is what SetMat uses after cutting pos out of another row, so pos always lands
            // on some row here.
            if (add == 2)
            {
                itemF = JtMate.FindFirst(item => item.GoodsName == goodsName && item.JtPlat == jtPlat &&
                                                 item.JtModel == jtModel);
                if (itemF != null)
                {
                    itemF.Pos = itemF.Pos + "," + pos;
                    itemF.GoodsNum = FunctionHelp.ComputeNum(itemF.Pos, itemF.exclude);
                }
                else
                {
                    num = FunctionHelp.ComputeNum(pos, "");
                    JtMate = JtMate.Append(new Material
                    {
                        id = id,
                        uniid = DateTime.Now.ToString("HHmmss"),
                        Pos = pos,
                        GoodsName = goodsName,
                        GoodsNum = num,
                        JtPlat = jtPlat,
                        JtModel = jtModel,
                        chi_type = pos.IndexOf("-") > 0 ? "2" : "1",
                        exclude = "",
                        is_compensate = "0",
                        top_cate = CateName
                    });
                }
            }
            if (jtValue == "1")
            {
                Jt1Mate = JtMate;
            }
            else
            {
                Jt0Mate = JtMate;
            }
        }

        /// <summary>
        /// Sorts comma-separated codes by their first two characters. When either kqFlagHt half is
        /// "1", it also joins codes containing "1" (and no "-") within a flagged half into one
        /// "x-y" entry. OrderSave's kqFlagHt is used when OrderSave exists, else the working
        /// copy's.
        /// </summary>
        private string SortPos(string pos)
        {
            if (string.IsNullOrEmpty(pos))
            {
                return pos;
            }

            string[] pAry = pos.Split(',');
            // Ordering uses only the first two characters, so "A1-B2" sorts with "A1"; every code
            // must have at least two characters.
            pAry = pAry.OrderBy(i => i.Substring(0, 2)).ToArray();

            // JsonToModel parses the stored JSON text back into a Hashtable on each call.
            Hashtable kqFlagHt = FunctionHelp.JsonToModel<Hashtable>(OrderSaveTmp.kqFlagHt);
            if (OrderSave != null)
            {
                kqFlagHt = FunctionHelp.JsonToModel<Hashtable>(OrderSave.kqFlagHt);
            }
            //如果含有可取义齿处理的浮动范围
            if (kqFlagHt["AB"].ToString() == "1" || kqFlagHt["CD"].ToString() == "1")
            {
                string band = "AB";
                string flag=null;
                Hashtable Bmp = new Hashtable();
                string[] AB = {"", ""};
                // Example with "AB" flagged: "B1,A1,A3" sorts to A1, A3, B1. A1 is held, B1 joins
                // it as "A1-B1", both leave the list, and the pair is added back and re-sorted,
                // giving "A1-B1,A3".
                foreach (string unit in pAry)
                {
                    // Candidates are single codes containing the digit 1, such as "A1" or "C1";
                    // ranges are skipped.
                    if (unit.IndexOf("1") >= 0 && unit.IndexOf("-") < 0)
                    {
                        flag = (unit.ToString()).Substring(0, 1);
                        if (band == "AB")
                        {
                            if (flag == "C" || flag == "D")
                            {
                                band = "CD";
                                Bmp = new Hashtable();//如果从AB转换到CD，应该重新初始化
                            }
                        }
                        // Codes in a half whose flag is not "1" stay in place.
                        if (kqFlagHt[band].ToString() == "1")
                        {
                            if (!(Bmp.Contains(band)))
                            {
                                Bmp.Add(band, unit);
                                pAry = pAry.Remove(unit);
                            }
                            else
                            {
                                 string fix = Bmp[band].ToString();
                                 if (fix.IndexOf("-") > 0)
                                 {
                                     // A held entry that is already a range is cut to one endpoint
                                     // before joining: if its second character is "1", the two
                                     // characters from index 3 are kept, else the first two.
                                     fix = fix.Substring(1, 1) == "1" ? fix.Substring(3, 2) : fix.Substring(0, 2);
                                 }
                                Bmp[band]=fix;

                                fix = unit.ToString();
                                if (fix.IndexOf("-") > 0)
                                {
                                    fix = fix.Substring(1, 1) == "1" ? fix.Substring(3, 2) : fix.Substring(0, 2);
                                }

                                Bmp[band] += "-" + fix;

                                pAry = pAry.Remove(unit);
                                if (band == "CD")
                                {
                                    AB[1] = Bmp[band].ToString();
                                }
                                else
                                {
                                    AB[0] = Bmp[band].ToString();
                                }
                            }
                        }
                    }
                }
                // AB[0] holds the joined "AB" entry and AB[1] the "CD" one; blank slots are not
                // added back.
                foreach (string dw in AB)
                {
                    if(!string.IsNullOrWhiteSpace(dw))
                        pAry = pAry.Append(dw);
                }

                pAry = pAry.OrderBy(i => i.Substring(0, 2)).ToArray();
            }
            pos = String.Join(",", pAry);


            return pos;
        }
        /// <summary>
        /// Replaces the goods on the row of the rawGoodsName material that covers pos. jtValue "0"
        /// selects Jt0Mate, anything else Jt1Mate. Matching rows are edited in place or split
        /// through CollectMate; if the loop leaves isNew at 1, a new row is added at the end.
        /// </summary>
        public void SetMat(string pos, string rawGoodsName, int isNew, string jtValue, string id, string goodsName, string jtPlat, string jtModel)
        {
            // Returns during load (RecoverFlag 1); unlike CollectMate, any other value lets it
            // run.
            if (RecoverFlag == 1) return;

            Material[] JtMate;
            if (jtValue == "0")
            {
                JtMate = Jt0Mate;
            }
            else
            {
                JtMate = Jt1Mate;
            }

            foreach (Material mate in JtMate)
            {
                if (mate.GoodsName != rawGoodsName)
                {
                    continue;
                }
                

                string idx = "-1";

                if (pos.IndexOf("-")>0)//查pos是否与该位置合并区间相连
                {
                    // For a range pos, the element index is the number of commas before pos's
                    // first occurrence: Pos "A3,A1-B2" with pos "A1-B2" leaves "A3," and gives
                    // index "1".
                    string frt = mate.Pos.Split(pos)[0];
                    idx = (frt.Length - frt.Replace(",", "").Length).ToString();
                }
                else
                {
                    // A single code is located by FunctionHelp.checkIns from its letter and digit,
                    // and "-1" there means it is not in this row.
                    idx = FunctionHelp.checkIns(pos.Substring(0,1),mate.Pos,int.Parse(pos.Substring(1,1)),int.Parse(pos.Substring(1,1)));
                }

                if ("-1" != idx)
                {
                    // An unnamed row, or a row that is exactly pos while isNew is 0, simply takes
                    // the new goods, platform and model and is recounted.
                    if (mate.GoodsName == "" || (mate.Pos==pos && isNew==0))
                    {
                        mate.id = id;
                        mate.GoodsName = goodsName;
                        mate.JtPlat = jtPlat;
                        mate.JtModel = jtModel;
                        mate.GoodsNum = FunctionHelp.ComputeNum(mate.Pos, mate.exclude);
                        break;
                    }
                    // isNew is cleared so the check after the loop does not add a second row; the
                    // loop stops right after each CollectMate call, since CollectMate replaces the
                    // material array property.
                    if (isNew == 1)//隔开restore不起作用
                    {
                        CollectMate(3, jtValue, id, pos, goodsName, jtPlat, jtModel);
                        isNew = 0;
                        break;
                    }
                    if(mate.GoodsName==goodsName&&mate.JtPlat == jtPlat && mate.JtModel == jtModel)
                    {
                        return;//与pos相连的区间已行项目是相同的项目，并且tp tm也相同！保持状态不变！
                    }

                    // Otherwise pos is cut out of this row at index idx and the row is recounted;
                    // CollectMate mode 2 then moves pos to a row with the new goods or creates
                    // one.
                    if (mate.Pos != "")
                    {
                        ArrayList mtA = FunctionHelp.f_split(mate.Pos, ",");
                        //去掉与当前冲突的pos
                        mtA.RemoveAt(int.Parse(idx));
                        mate.Pos = string.Join(",", (string[])mtA.ToArray(typeof(string)));
                        mate.GoodsNum = FunctionHelp.ComputeNum(mate.Pos, mate.exclude);

                        CollectMate(2, jtValue, id, pos, goodsName, jtPlat, jtModel);
                        break;
                    }
                     mate.id = id;
                     mate.GoodsName = goodsName;
                     mate.JtPlat = jtPlat;
                     mate.JtModel = jtModel;
                     mate.GoodsNum = FunctionHelp.ComputeNum(mate.Pos, mate.exclude);
                     break;
                }
            }

            // No matching row used up isNew, so a fresh row is appended.
            if (isNew == 1)
            {
                CollectMate(3, jtValue, id, pos, goodsName, jtPlat, jtModel);
            }
        }

        /// <summary>
        /// Loads up to 1000 users of type "9" from page 1 into Auditors; the response data is a
        /// page object whose data holds the list. The return value is "" in every case, and a
        /// code-0 failure is left in ErrMsg.
        /// </summary>
        private async Task<string> GetUserList()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int myTimeout = 30;
            string[] strAry = { "type", "user_type", "is_reset", "page", "size" };
            string[] strAry1 = { "9", "0", "2", "1", "1000" };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;

            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);

                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    string s = JsonConvert.SerializeObject(rSlt.data);
                    s = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(s).data);
                    Auditors = JsonConvert.DeserializeObject<UserInfo[]>(s);
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("获取审核人员列表失败！" + e.Message);
            }

            if (rSlt.code == 0)
            {
                ErrMsg = rSlt.msg;
                return "";
            }

            return "";
        }

        /// <summary>
        /// Searches clinics by keywords (page 1, ten results, key_type "2") into Clinics, and sets
        /// OrderSave afterwards if it is still null, even when the request fails.
        /// </summary>
        public void GetClinic(string keywords)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int myTimeout = 30;
            string[] strAry = { "type", "user_type", "is_reset", "page", "size", "keywords", "clinic_id", "key_type" };
            string[] strAry1 = { "0", "0", "0", "1", "10", keywords, "0", "2" };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;

            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);

                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    string s = JsonConvert.SerializeObject(rSlt.data);
                    s = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(s).data);
                    Clinics = JsonConvert.DeserializeObject<AuditInfo[]>(s);
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("获取诊所失败！" + e.Message);
            }

            if (rSlt.code == 0)
            {
                ErrMsg = rSlt.msg;
            }

            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;
            }
        }

        /// <summary>
        /// 用于单项修改
        /// </summary>
        ///<param name="idx">字段索引号</param>
        public int EditSingle(int idx, string[] valA, string keytype)
        {
            // Only user types "0", "3" and "9" may edit; others get 0 without a request.
            if (!FunctionHelp.Contain(UserType, "0,3,9", ","))
            {
                return 0;
            }

            // -1 means CheckFlict found the order changed (user type "9" only) and has already
            // warned.
            if (CheckFlict(0))
            {
                return -1;
            }

            // idx indexes this key table: for example, 2 is color, 7 fid, 11 file_ks, 14 is_urgent
            // and 16 file_qt.
            string[] keyA = {"patient_name", "patient_age", "color", "type", "doctor_name", "doctor_phone", "sid", "fid","status","audit_msg","file_cbct","file_ks","file_bs","file_ds","is_urgent" , "marks", "file_qt", "is_test"};
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/order/editOrderPlate";
            int myTimeout = 30;
            string[] strAry = { "id", keyA[idx] };
            string[] strAry1 = { OId.ToString(), valA[0] };
            // "DocCol" sends color, doctor name and doctor phone together from valA[0..2] instead
            // of one field.
            if (keytype == "DocCol")
            {
                strAry = new string[] { "id", "color", "doctor_name", "doctor_phone" };
                strAry1 = new string[] { OId.ToString(), valA[0], valA[1], valA[2] };
            }
            if (PlatType != "0")
            {
                // plat_type is appended after the edited fields, in the DocCol form as well.
                strAry=strAry.Append("plat_type");
                strAry1 = strAry1.Append(PlatType);
            }
            
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    rSlt.msg = "修改成功！";
                    // Switching the type to "2" offers to clear the factory. A nested
                    // EditSingle(7, "0") runs, which reloads the detail because its idx is 7, and
                    // the outer call then returns its own code, skipping its message and edit-time
                    // steps below.
                    if (idx == 3)
                    {
                        OrderUpdate.type = valA[0];
                        if (strAry1[1] == "2")
                        {
                            if (FunctionHelp.showConfirm("目前为【仅设计】订单，确定要清除原加工厂吗?", (DependencyObject)myPage) == true)
                            {
                                EditSingle(7, new string[] { "0" },"7");
                                if (rSlt.code == 0)
                                {
                                    FunctionHelp.ShowMsgBox(rSlt.msg, 2);
                                }
                                return rSlt.code;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("修改失败！" + e.Message);
            }

            // Code 0 is shown. Success is shown only for idx below 10 other than 5, 6 and 9, so
            // file-list saves, urgency and the excluded fields stay silent. Example: idx 2 shows
            // "修改成功！" and idx 11 does not.
            if (rSlt.code == 0)
            {
                FunctionHelp.ShowMsgBox(rSlt.msg, 2);
            }
            else if (idx != 9 && idx != 5 && idx != 6 && idx < 10)
            {
                FunctionHelp.ShowMsgBox(rSlt.msg, 2);
            }

            // Taking the new edit time after the own change keeps the next CheckFlict from
            // treating it as a change made elsewhere.
            EditTime = GetEditTime();
            // A factory change reloads the detail so the factory fields and flags follow it.
            if (idx == 7)
            {
                GetDetail();
            }
            return rSlt.code;
        }

        /// <summary>
        /// Loads up to 1000 type "2" users; when OrderSave.fid is "0", the entry whose name equals
        /// OrderSave.factory_name supplies the fid, and an empty list or a set fid changes nothing.
        /// </summary>
        public async Task<string> GetFactoryCate()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int myTimeout = 30;
            string[] strAry = { "type", "user_type", "is_reset", "page", "size" };
            string[] strAry1 = { "2", "0", "0", "1", "1000" };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;

            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);

                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    string s = JsonConvert.SerializeObject(rSlt.data);
                    s = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(s).data);
                    FactoryCate[] FA = JsonConvert.DeserializeObject<FactoryCate[]>(s);
                    if (FA.Length != 0)
                    {
                        if (OrderSave.fid == "0")
                        {
                            FactoryCate fc = FA.FindFirst(item => (item.name == OrderSave.factory_name));
                            OrderSave.fid = fc.id;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("获取加工厂失败！" + e.Message);
            }

            if (rSlt.code == 0)
            {
                ErrMsg = rSlt.msg;
                return "";
            }

            return "";
        }

        /// <summary>
        /// Dispatches on the sender control's Name, read by reflection. When itg stays 1, the
        /// opener list is refreshed and the page is closed. File deletes and downloads set itg to
        /// 0, cancelled confirmations return early, and btnUrgent returns without closing.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter exc = (ExCommandParameter)cmdParams;
            string name = String.Empty;
            PropertyInfo[] props = exc.Sender.GetType().GetProperties();
            foreach (PropertyInfo p in props)
            {
                if (p.Name == "Name")
                {
                    name = p.GetValue(exc.Sender).ToString();
                    break;
                }
            }
            int itg = 1;
            switch (name)
            {
                case "btnAccept":
                    // Only an explicit false from showConfirm cancels accept and delete; the other
                    // confirmations need true.
                    bool? result = FunctionHelp.showConfirm("确定要接单吗?", exc.Sender);
                    if (result == false)
                    {
                        return;
                    }
                    SaveStatus(exc.Sender, "designAccept");
                    break;
                case "btnAudit1":
                    SaveAudit(exc.Sender, "1");
                    break;
                case "btnAudit3":
                    result = FunctionHelp.showConfirm("确定要作废该记录吗?", exc.Sender);

                    if (result == true)
                    {
                        SaveAudit(exc.Sender, "3");
                    }
                    else
                    {
                        return;
                    }

                    break;
                case "btnstop":
                    result = FunctionHelp.showConfirm("确定要暂停该记录吗?", exc.Sender);
                    
                    if (result == true)
                    {
                        SaveStatus(exc.Sender, "stop");
                    }
                    else
                    {
                        return;
                    }
                    break;
                case "btnask":
                    string toAsk = "setask";
                    if ((((exc.Sender as Button).Content).ToString()) == "取消待问")
                    {
                        toAsk = "cancelask";
                    }
                    SaveStatus(exc.Sender, toAsk);
                    break;
                case "btndel":
                    result = FunctionHelp.showConfirm("确定要删除该记录吗?", exc.Sender);
                    if (result == false)
                    {
                        return;
                    }
                    SaveStatus(exc.Sender, "del");
                    break;
                case "btnUrgent":
                    result = true;
                    // Toggles is_urgent, asking for confirmation only when turning it on; local
                    // state is updated after EditSingle regardless of the code it returns.
                    string newIsUrgent = OrderUpdate.is_urgent == "1" ? "0" : "1";
                    if (newIsUrgent == "1")
                    {
                        result = FunctionHelp.showConfirm("确定要设为加急吗?", exc.Sender);
                    }
                    if (result == true)
                    {
                        string[] valA = { newIsUrgent };
                        EditSingle(14, valA,"");
                        OrderUpdate.is_urgent = newIsUrgent;
                        ShowUrgent = newIsUrgent;
                    }
                    return;
                case "btnrevert":
                    result = FunctionHelp.showConfirm("确定要取消暂停吗?", exc.Sender);

                    if (result == true)
                    {
                        SaveStatus(exc.Sender, "revert");
                    }
                    else
                    {
                        return;
                    }
                    break;
                // exc.Parameter carries the auditor id.
                case "btnAssign":
                    SetAudit(exc.Sender, exc.Parameter.ToString());
                    break;
                case "btnDel1":
                    itg = 0;
                    // The "-" prefix tells SaveFile to delete this file id.
                    DelFile(exc, "cbct", "-" + exc.Parameter.ToString());
                    break;
                case "btnDel2":
                    itg = 0;
                    DelFile(exc, "des", "-" + exc.Parameter.ToString());
                    break;
                case "btnDel3":
                    itg = 0;
                    DelFile(exc, "ks", "-" + exc.Parameter.ToString());
                    break;
                case "btnDel4":
                    itg = 0;
                    DelFile(exc, "bs", "-" + exc.Parameter.ToString());
                    break;
                case "btnDel5":
                    itg = 0;
                    DelFile(exc, "qt", "-" + exc.Parameter.ToString());
                    break;

                default:
                    itg = 0;
                    // Any other sender name is treated as a file download request.
                    OnDown(exc.Sender, exc.Parameter);
                    break;
            }

            if (itg == 1)
            {
                RefOpener();
                    // The page type follows UserType: "9" uses OrderRDetail and any other
                    // OrderRDetailC.
                    if (UserType == "9")
                    {
                        ((OrderRDetail)myPage).CloseDeal();
                    }
                    else
                    {
                        ((OrderRDetailC)myPage).CloseDeal();
                    }
            }
        }

        /// <summary>
        /// Type "1" orders need a factory id other than empty or "0"; otherwise null is returned
        /// and no request is made. needUp is reset through its field before audit type "2" is
        /// posted.
        /// </summary>
        public Result PassAudit()
        {
            if (OrderUpdate.type == "1")
            {
                if (String.IsNullOrEmpty(OrderUpdate.fid) || OrderUpdate.fid == "0")
                {
                    return null;
                }
            }

            needUp = 0;
            return SaveAudit(null, "2");
        }

        /// <summary>
        /// Requires at least one design file. Posts the comma-joined ids of FileDs, shows the
        /// resulting message and returns true whenever a request was attempted.
        /// </summary>
        public bool SaveFileDs()
        {
            StringBuilder sb = new StringBuilder();
            foreach (File fi in FileDs)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append(fi.id);
            }

            if (sb.Length == 0)
            {
                FunctionHelp.ShowAlert("请先上传设计资料", 2);
                return false;
            }

            ErrMsg = "";
            string remark = OrderUpdate.audit_msg;
            if (string.IsNullOrEmpty(remark))
                remark = "";
            HttpValid.Init();
            string url = "/api/order/designSend";
            int myTimeout = 30;
            string[] strAry = { "id", "file_ds" };
            string[] strAry1 = { OId.ToString(), sb.ToString() };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    rSlt.msg = "提交成功！";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("提交失败！" + e.Message);
            }

            FunctionHelp.ShowMsgBox(rSlt.msg, 2);
            return true;
        }

        /// <summary>
        /// Posts the order id and desc; returns false only when the request throws, otherwise true
        /// after showing the message.
        /// </summary>
        public bool HandleBack(string desc)
        {
            ErrMsg = "";
            string remark = OrderUpdate.audit_msg;
            if (string.IsNullOrEmpty(remark))
                remark = "";
            HttpValid.Init();
            string url = "/api/order/handleBack";
            int myTimeout = 30;
            string[] strAry = { "id", "desc" };
            string[] strAry1 = { OId, desc };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    rSlt.msg = "退单成功！";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("退单失败！" + e.Message);
                FunctionHelp.ShowMsgBox(rSlt.msg, 2);
                return false;
            }

            FunctionHelp.ShowMsgBox(rSlt.msg, 2);
            return true;
        }

        /// <summary>
        /// Same pattern with ex_code: false only on an exception.
        /// </summary>
        public bool SaveMake(string ex_code)
        {
            ErrMsg = "";
            string remark = OrderUpdate.audit_msg;
            if (string.IsNullOrEmpty(remark))
                remark = "";
            HttpValid.Init();
            string url = "/api/order/factoryGetOrder";
            int myTimeout = 30;
            string[] strAry = { "id", "ex_code" };
            string[] strAry1 = { OId.ToString(), ex_code };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    rSlt.msg = "提交成功！";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("提交失败！" + e.Message);
                FunctionHelp.ShowMsgBox(rSlt.msg, 2);
                return false;
            }

            FunctionHelp.ShowMsgBox(rSlt.msg, 2);
            return true;
        }

        /// <summary>
        /// Acts only for user type "9", comparing the stored EditTime with the server's. closeFlag
        /// 9 adopts the new time and reports no conflict; any other flag warns and reports a
        /// conflict, and flag 1 also closes the page. Callers pass 0 from EditSingle, 1 from
        /// SaveAudit and 9 after editOrderPlate saves.
        /// </summary>
        public bool CheckFlict(int closeFlag)
        {
            if (UserType == "9")
            {
                if (EditTime != GetEditTime())
                {
                    if (closeFlag == 9)//审核通过时设置新的editTime
                    {
                        EditTime = GetEditTime();
                    }
                    else
                    {
                        FunctionHelp.ShowAlert("数据已变化！请重新进入该界面审核！", 2);
                        if (closeFlag == 1)
                        {
                            ((OrderRDetail)myPage).CloseDeal();
                        }

                        return true;
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// Posts the audit type with the order's sid and fid, taken from OrderUpdate, and returns
        /// the Result without showing it; null means CheckFlict stopped it.
        /// </summary>
        private Result SaveAudit(DependencyObject Sender, string type)
        {
            if (CheckFlict(1))
            {
                return null;
            }

            ErrMsg = "";

            string remark = OrderUpdate.audit_msg;
            if (string.IsNullOrEmpty(remark))
                remark = "";
            HttpValid.Init();
            string url = "/pc/audit/setOrder";
            int myTimeout = 30;
            string[] strAry = { "id", "type", "sid", "fid" };
            string[] strAry1 = { OId.ToString(), type, OrderUpdate.sid, OrderUpdate.fid };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    rSlt.msg = "提交成功！";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("修改状态失败！" + e.Message);
            }

            return rSlt;
        }

        /// <summary>
        /// Hands the order to audit_id and shows the resulting message with style 1.
        /// </summary>
        private void SetAudit(DependencyObject Sender, string audit_id)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/audit/assignAuditor";
            int myTimeout = 30;
            string[] strAry = { "id", "audit_id" };
            string[] strAry1 = { OId.ToString(), audit_id };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    rSlt.msg = "移交成功！";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("移交失败！" + e.Message);
            }

            FunctionHelp.ShowMsgBox(rSlt.msg, 1);
        }

        /// <summary>
        /// Maps the action name to its endpoint and posts only the order id; an unknown action
        /// leaves url empty.
        /// </summary>
        private void SaveStatus(DependencyObject Sender, string status)
        {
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
            int myTimeout = 30;
            string[] strAry = { "id" };
            string[] strAry1 = { OId.ToString() };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    rSlt.msg = "提交成功！";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("修改状态失败！" + e.Message);
            }

            FunctionHelp.ShowMsgBox(rSlt.msg, 1);
        }

        /// <summary>
        /// Downloads either the File given directly or, when the parameter text contains
        /// ExInvokeCommandAction, the File bound to the sender button's DataContext.
        /// </summary>
        private void OnDown(DependencyObject sender, object myParams)
        {
            if (myParams == null)
            {
                return;
            }

            File fk = null;
            if (myParams.ToString().IndexOf("ExInvokeCommandAction") < 0)
            {
                fk = (File)myParams;
            }

            try
            {
                if (fk == null)
                {
                    fk = (File)((sender as Button)!.DataContext);
                }

                if (fk != null)
                {
                    // Example: DownGet returning "" gives ".7z", and nothing is downloaded; "data"
                    // becomes "data.7z" and ".stl" stays ".stl", and both are downloaded.
                    string extx = FunctionHelp.DownGet(fk.name);
                    extx += (extx.IndexOf(".") < 0 ? ".7z" : "");

                    if (extx != "" && extx != ".7z")
                    {
                        FunctionHelp.DownFile(fk.filepath, extx, sender, FunctionHelp.GetWindow((DependencyObject)myPageM));
                        
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// PatientS openers refresh with DgRefresh(1); any other opener is cast to OrderAudit and
        /// searched with an empty keyword. A failed cast or call leaves the opener as it was.
        /// </summary>
        private void RefOpener()
        {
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
            catch (Exception)
            {
                
            }
        }
        
        
        
        /// <summary>
        /// Updates the nick_name of user oId; the outcome is reported only through ErrMsg.
        /// </summary>
        public void setNick(string oId, string nick_name)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/user/update";
            int myTimeout = 30;
            string[] strAry = { "id", "nick_name" };
            string[] strAry1 = { oId, nick_name };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    ErrMsg = "设置昵称信息成功!";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("设置昵称信息失败！" + e.Message);
            }

            if (rSlt.code == 0)
            {
                ErrMsg = rSlt.msg;
            }
        }

        /// <summary>
        /// Deletes one project by id; the outcome goes to ErrMsg.
        /// </summary>
        private void delProject(string id)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/order/deleteProject";
            int myTimeout = 30;
            string[] strAry = { "id" };
            string[] strAry1 = { id };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    ErrMsg = "删除成功!";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("删除失败！" + e.Message);
            }

            if (rSlt.code == 0)
            {
                ErrMsg = rSlt.msg;
            }
        }
        /// <summary>
        /// A blank tooth list deletes project id instead of editing it and returns "0". Otherwise
        /// the project fields are posted, and the id of the Material in the response comes back, or
        /// "0" when none is returned or the request fails.
        /// </summary>
        public string setProject(string jtvalue, string id, string pid, string num, string tooth, string chi_type, string system_zz, string system_xh)
        {
            string my_id = "0";

            if (tooth.Trim() == "")
            {
                delProject(id);
                return my_id;
            }

            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/order/editProject";
            int myTimeout = 30;
            string[] strAry = { "id", "oid", "pid", "num", "tooth", "chi_type", "system_zz", "system_xh" };
            string[] strAry1 = { id, OId, pid, num, tooth, chi_type, system_zz, system_xh };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    // data is read as Material only to take its id.
                    Material mate = JsonConvert.DeserializeObject<Material>(JsonConvert.SerializeObject(rSlt.data));
                    if (mate != null)
                    {
                        my_id = mate.id;
                    }
                    ErrMsg = "提交成功!";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("提交失败！" + e.Message);
            }

            if (rSlt.code == 0)
            {
                ErrMsg = rSlt.msg;
            }

            return my_id;
        }

        //获取编辑时间
        private int GetEditTime()
        {
            // Returns the server's edit_time parsed as int, or 0 when it is null or the request
            // fails; int.Parse requires a numeric string.
            ErrMsg = "";
            int my_edtTime = 0;
            HttpValid.Init();
            string url = "/api/order/getEditTime";
            int myTimeout = 30;
            string[] strAry = { "id" };
            string[] strAry1 = { OId };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    CommonMsg my_msg = JsonConvert.DeserializeObject<CommonMsg>(JsonConvert.SerializeObject(rSlt.data));
                    my_edtTime = my_msg.edit_time == null ? 0 : int.Parse(my_msg.edit_time);
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("取常用失败！" + e.Message);
            }

            if (rSlt.code == 0)
            {
                ErrMsg = rSlt.msg;
                return my_edtTime;
            }

            return my_edtTime;
        }

        //获取常用短语列表
        private async Task<string> GetcommonMsg()
        {
            ErrMsg = "";
            ComMsg = null;
            HttpValid.Init();
            string url = "/pc/chat/commonMsg";
            int myTimeout = 30;
            string[] strAry = { "use_type" };
            string[] strAry1 = { "1" };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    string s = JsonConvert.SerializeObject(rSlt.data);
                    ComMsg = JsonConvert.DeserializeObject<CommonMsg[]>(s);
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("取常用失败！" + e.Message);
            }

            if (rSlt.code == 0)
            {
                ErrMsg = rSlt.msg;
                return "";
            }

            return "";
        }

        

        /// <summary>
        /// Closes the page; the cast follows UserType as in OnCmd.
        /// </summary>
        private void OnEscape(object cmdParams)
        {
            if (UserType == "9")
            {
                ((OrderRDetail)myPage).CloseDeal();
            }
            else
            {
                ((OrderRDetailC)myPage).CloseDeal();
            }
        }

        /// <summary>
        /// Turns material rows into Project entries with id "0". Each Pos is normalised by SortPos
        /// and written back to the row. The count comes from ComputeNum and falls back to GoodsNum
        /// when that yields 0. Group 1 skips rows without a goods name and derives chi_type from a
        /// "-" in Pos; group 0 keeps every row and its own chi_type.
        /// </summary>
        private Project[] FormProDeal(Project[] JtProjects, Material[] jtMate, int jtValue)
        {
            int jtxh = 0;
            if (jtValue == 1)
            {
                foreach (Material mate1 in jtMate)
                {
                    string Pos = SortPos(mate1.Pos);
                    jtxh = FunctionHelp.ComputeNum(Pos,mate1.exclude);
                    if (jtxh == 0)
                    {
                        jtxh = mate1.GoodsNum;
                    }

                    mate1.Pos = Pos;
                    if (mate1.GoodsName != "")
                    {
                        JtProjects = JtProjects.Append(new Project
                        {
                            id = "0",
                            pid = mate1.id,
                            title = mate1.GoodsName,
                            tooth = Pos,
                            system_zz = mate1.JtPlat,
                            system_xh = mate1.JtModel,
                            chi_type = Pos.IndexOf("-") > 0 ? "2" : "1",
                            num = jtxh.ToString(),
                            exclude = mate1.exclude ,
                            is_compensate = mate1.is_compensate
                        });
                    }
                }
            }
            else
            {
                foreach (Material mate0 in jtMate)
                {
                    string Pos = SortPos(mate0.Pos);
                    jtxh = FunctionHelp.ComputeNum(Pos, mate0.exclude);
                    if (jtxh == 0)
                    {
                        jtxh = mate0.GoodsNum;
                    }

                    mate0.Pos = Pos;
                    JtProjects = JtProjects.Append(new Project
                    {
                        id = "0",
                        pid = mate0.id,
                        title = mate0.GoodsName,
                        tooth = Pos,
                        system_zz = mate0.JtPlat,
                        system_xh = mate0.JtModel,
                        chi_type = mate0.chi_type,
                        num = jtxh.ToString(),
                        exclude = mate0.exclude,
                        is_compensate = mate0.is_compensate
                    });
                }
            }

            return JtProjects;
        }

        /// <summary>
        /// Type-"2" group projects come first, then the other group; a null array is skipped.
        /// </summary>
        private Project[] FormProjects()
        {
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

        /// <summary>
        /// Moves one picture by filepath between FileQt and FileBs, where fileType names the
        /// destination, then saves both lists; the saves run even if the picture was not found.
        /// </summary>
        public void MovePic(string fileType, string fileurl)
        {
            if (!string.IsNullOrEmpty(fileurl))
            {
                File fileItem = null;
                switch (fileType)
                {
                    case "bs":
                        fileItem = FileQt.FindFirst(item => (item.filepath == fileurl));
                        if (fileItem != null)
                        {
                            FileBs = FileBs.Append(fileItem);
                            FileQt = FileQt.Remove(fileItem);
                        }
                        break;

                    case "qt":
                        fileItem = FileBs.FindFirst(item => (item.filepath == fileurl));
                        if (fileItem != null)
                        {
                            FileBs = FileBs.Remove(fileItem);
                            FileQt = FileQt.Append(fileItem);
                        }
                        break;
                }

                SaveFile("bs", "");
                SaveFile("qt", "");
            }
        }

        /// <summary>
        /// Posts the order id to returnToFormal; a message box appears only when the request
        /// throws.
        /// </summary>
        public void CvtToNew()
        {
            HttpValid.Init();
            string url = "/api/audit/returnToFormal";
            int myTimeout = 30;
            string[] strAry = { "id" };
            string[] strAry1 = { OId.ToString() };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    rSlt.msg = "转换成功！";
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("转换失败！" + e.Message);
                FunctionHelp.ShowMsgBox(rSlt.msg, 2);
            }
        }

        /// <summary>
        /// User types "1" and "2" report success without saving. Others rebuild OrderSave.project
        /// from the material arrays, which also rewrites each row's Pos through SortPos, and post
        /// it as JSON with the upinfor log text. Success sets needUp through its field and adopts
        /// the new edit time via CheckFlict(9); the return value is false only for code 0.
        /// </summary>
        public bool editOrderPlate(string upinfor)
        {
            if (UserType == "1" || UserType == "2")
                return true;
            ErrMsg = "";
            OrderSave.project = FormProjects();

            HttpValid.Init();
            string url = "/api/order/editOrderPlate";
            int myTimeout = 30;
            string[] strAry = { "id", "project", "log" };
            string[] strAry1 = { OId.ToString(), FunctionHelp.SerializeObject(OrderSave.project),upinfor };
            string myBody = FunctionHelp.f_get_postbody(strAry, strAry1);
            Result rSlt = null;
            try
            {
                rSlt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, myBody, myTimeout);
                if (rSlt != null && FunctionHelp.CheckOnLine(rSlt.code))
                {
                    rSlt.msg = "修改成功！";
                    needUp = 1;//修改成功,提示ds刷新；

                    CheckFlict(9);
                }
            }
            catch (Exception e)
            {
                rSlt = Result.Error("修改失败！" + e.Message);
            }

            if (rSlt.code == 0)
            {
                FunctionHelp.ShowMsgBox(rSlt.msg, 2);
                return false;
            }
            else
            {
                FunctionHelp.ShowMsgBox(rSlt.msg, 2);
                return true;
            }
        }
    }
}
