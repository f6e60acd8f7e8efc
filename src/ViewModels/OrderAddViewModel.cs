/*
 * Drives an order-entry window: it gathers patient, clinic, doctor, factory, category, attached
 * files and per-tooth material rows into one OrderSubmit, then posts it as a draft or posts a
 * reduced header set to edit an existing order. The constructor uses the login user's type and the
 * Wt flag to pick defaults, wires the commands, and hands RefVM and usually GetFactory to
 * FunctionHelp.InvokeAsyncMethod. RefVM resets the working arrays and clears RecoverFlag. SetMat
 * and CollectMate edit the Jt0Mate and Jt1Mate rows only while RecoverFlag is not 1, and SaveOrder
 * turns those rows into Project entries through FormProjects.
 */
using ImTools;
using Microsoft.Expression.Interactivity.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// Derives from Prism's BindableBase, so each property below that goes through SetProperty
    /// raises a change notification only when the new value differs from the stored one. For
    /// arrays, that means only when a different array instance is assigned.
    /// </summary>
    class OrderAddViewModel : BindableBase
    {
        private string errMsg;
        /// <summary>
        /// Holds the failure text from the latest lookup. GetCategory, GetClinic, GetColors,
        /// GetFactory, GetDoctors, GetHide and checkReturn each reset it to empty before posting.
        /// Each of them stores the server or exception message here when the result code is 0.
        /// </summary>
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        /// <summary>
        /// 文档修改ID
        /// </summary>
        private string upId;
        /// <summary>
        /// Starts as "0", and RefVM resets it to "0". Any other value makes UpFile open its file
        /// dialog in the "Scan" folder under the application base directory.
        /// </summary>
        public string UpId
        {
            get { return upId; }
            set { SetProperty(ref upId, value); }
        }
        /// <summary>
        /// 修改订单ID
        /// </summary>
        private int _oid;
        /// <summary>
        /// Nonzero only when the constructor received a negative argument; for example, -42 gives
        /// 42. UpdateOrder posts it as the id of the order being edited.
        /// </summary>
        public int OId
        {
            get { return _oid; }
            set { SetProperty(ref _oid, value); }
        }

        /// <summary>
        /// 工厂列表
        /// </summary>
        private UserInfo[] myFactory;
        /// <summary>
        /// Filled by GetFactory, which makes its first entry the default factory in OrderSave.
        /// </summary>
        public UserInfo[] MyFactory
        {
            get { return myFactory; }
            set { SetProperty(ref myFactory, value); }

        }

        /// <summary>
        /// 订类型数据
        /// </summary>
        public CateGory[] MyCat { get; set; }

        /// <summary>
        /// 返工单列表
        /// </summary>
        private OrderDet[] returnList;
        /// <summary>
        /// Filled by checkReturn with earlier orders for the same patient name and clinic. Each
        /// order's text is extended with its tooth positions.
        /// </summary>
        public OrderDet[] ReturnList
        {
            get { return returnList; }
            set { SetProperty(ref returnList, value); }

        }

        /// <summary>
        /// 工厂要求
        /// </summary>
        private string facDis;
        /// <summary>
        /// Label text shown with the factory. The constructor switches this label and DemandDis to
        /// alternate wording when a non-clinic user works with Wt 1.
        /// </summary>
        public string FacDis
        {
            get { return facDis; }
            set { SetProperty(ref facDis, value); }

        }

        /// <summary>
        /// 医生要求
        /// </summary>
        private string demandDis;
        public string DemandDis
        {
            get { return demandDis; }
            set { SetProperty(ref demandDis, value); }

        }
        /// <summary>
        /// 是否充许添加皮秀
        /// </summary>
        private int added;
        public int Added
        {
            get { return added; }
            set { SetProperty(ref added, value); }

        }

        /// <summary>
        /// 提示信息
        /// </summary>
        private CommonMsg hideMsg;
        /// <summary>
        /// Filled by GetHide. OnCategory requests it only while it is still null, so after one
        /// successful load, choosing "种植导板" again makes no request.
        /// </summary>
        public CommonMsg HideMsg
        {
            get { return hideMsg; }
            set { SetProperty(ref hideMsg, value); }

        }
        /// <summary>
        /// 打开窗口
        /// </summary>
        public int OpenWin { get; set; }

        /// <summary>
        /// 个人信息
        /// </summary>
        private UserInfo myUserInfo;
        public UserInfo MyUserInfo
        {
            get { return myUserInfo; }
            set { SetProperty(ref myUserInfo, value); }

        }

        /// <summary>
        /// 设计师
        /// </summary>
        private string designor;
        public string Designor
        {
            get { return designor; }
            set { SetProperty(ref designor, value); }
        }

        /// <summary>
        /// 设计师信息
        /// </summary>
        private int desInfoRPage;
        /// <summary>
        /// desInfoRPage and desInfoRCur page through DesInfoRAll six entries at a time in
        /// GetDesInfo. The constructor sets the page count to 1 and the current page to 0, so one
        /// forward step or a reset with isNext 9 reaches page 1.
        /// </summary>
        private int desInfoRCur;
        private DesInfo[] desInfoRAll;
        public DesInfo[] DesInfoRAll
        {
            get { return desInfoRAll; }
            set { SetProperty(ref desInfoRAll, value); }
        }

        /// <summary>
        /// The visible slice of DesInfoRAll, which GetDesInfo rebuilds on every page move.
        /// </summary>
        private DesInfo[] desInfoR;
        public DesInfo[] DesInfoR
        {
            get { return desInfoR; }
            set { SetProperty(ref desInfoR, value); }
        }

        /// <summary>
        /// 技师设计师信息
        /// </summary>
        private int desInfoTPage;
        /// <summary>
        /// Technician-side counterpart of the paging fields above. GetDesInfo gives this side no
        /// reset-to-first option.
        /// </summary>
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

        /// <summary>
        /// 用户类型
        /// </summary>
        private string userType;
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }

        /// <summary>
        /// 诊所编号
        /// </summary>
        private int clinic_idx;
        /// <summary>
        /// Index of the chosen clinic in Clinics, with -1 meaning none. RefVM sets it to -1, and
        /// GetClinic sets it to 0 when exactly one clinic comes back.
        /// </summary>
        public int ClinicIdx
        {
            get { return clinic_idx; }
            set { SetProperty(ref clinic_idx, value); }
        }

        /// <summary>
        /// 工厂
        /// </summary>
        private int fidx;
        /// <summary>
        /// Index of the chosen factory in MyFactory. RefVM and GetFactory both set it to 0.
        /// </summary>
        public int FIdx
        {
            get { return fidx; }
            set { SetProperty(ref fidx, value); }
        }

        /// <summary>
        /// 选定的设计
        /// </summary>
        private DesInfo myDesInfo;
        public DesInfo MyDesInfo
        {
            get { return myDesInfo; }
            set { SetProperty(ref myDesInfo, value); }
        }

        /// <summary>
        /// 订单类型-名称
        /// </summary>
        private string cateName;
        /// <summary>
        /// Starts as "固定修复" from RefVM, and recoverProject changes it to "种植修复" when it restores a
        /// type "2" project. GetCategory and OnCategory match it against MyCat titles to set
        /// cate_id. AddSpec copies it into each new row's top_cate.
        /// </summary>
        public string CateName
        {
            get { return cateName; }
            set { SetProperty(ref cateName, value); }
        }

        /// <summary>
        /// 草稿Id
        /// </summary>
        public string DraftId { get; set; }

        /// <summary>
        /// 项目是否发生重大变化
        /// </summary>
        private int projectFlag;
        public int ProjectFlag
        {
            get { return projectFlag; }
            set { SetProperty(ref projectFlag, value); }

        }

        /// <summary>
        /// 订单保存
        /// </summary>
        private OrderSubmit orderSave;
        /// <summary>
        /// The draft payload. The constructor creates it with is_test "0", and the lookups fill its
        /// clinic, factory, marks and category fields. SaveOrder then serializes the whole object
        /// as the "content" value.
        /// </summary>
        public OrderSubmit OrderSave
        {
            get { return orderSave; }
            set { SetProperty(ref orderSave, value); }

        }

        /// <summary>
        /// 订单更新
        /// </summary>
        private OrderDet orderUpdate;
        /// <summary>
        /// Read only by UpdateOrder, which adds is_test to the request when this order's is_test is
        /// "0" or "1".
        /// </summary>
        public OrderDet OrderUpdate
        {
            get { return orderUpdate; }
            set { SetProperty(ref orderUpdate, value); }

        }

        /// <summary>
        /// Tooth maps keyed by the first character of a position, with the rest of the position
        /// stored in the list; recoverProject turns "A3" into key "A" holding "3". SaveOrder
        /// serializes jtB0 and then jtB1 into OrderSave.toothes, separated by ";".
        /// </summary>
        public Dictionary<string, ArrayList> jtB1;
        public Dictionary<string, ArrayList> jtB0;

        private FactoryCate[] factorys;
        public FactoryCate[] Factorys
        {
            get { return factorys; }
            set { SetProperty(ref factorys, value); }

        }

        /// <summary>
        /// 可选诊所
        /// </summary>
        private AuditInfo[] clinics;
        /// <summary>
        /// Filled by GetClinic; when it returns a single clinic, that clinic is selected
        /// automatically.
        /// </summary>
        public AuditInfo[] Clinics
        {
            get { return clinics; }
            set { SetProperty(ref clinics, value); }

        }

        /// <summary>
        /// 诊所名称
        /// </summary>
        private string clinicName;
        public string ClinicName
        {
            get { return clinicName; }
            set { SetProperty(ref clinicName, value); }

        }

        /// <summary>
        /// 其他颜色名称
        /// </summary>
        private string otherColor;
        /// <summary>
        /// Receives the current SelColor when GetColors finds no dictionary label equal to it.
        /// </summary>
        public string OtherColor
        {
            get { return otherColor; }
            set { SetProperty(ref otherColor, value); }

        }

        /// <summary>
        /// 可选颜色
        /// </summary>
        private DictData[] myColors;
        public DictData[] MyColors
        {
            get { return myColors; }
            set { SetProperty(ref myColors, value); }
        }

        /// <summary>
        /// 医生集合
        /// </summary>
        private AuditInfo[] doctors;
        public AuditInfo[] Doctors
        {
            get { return doctors; }
            set { SetProperty(ref doctors, value); }

        }

        private string doctor_name;
        public string DoctorName
        {
            get { return doctor_name; }
            set { SetProperty(ref doctor_name, value); }
        }

        private string doctor_phone;
        public string DoctorPhone
        {
            get { return doctor_phone; }
            set { SetProperty(ref doctor_phone, value); }
        }

        /// <summary>
        /// The color that UpdateOrder posts. GetColors replaces it with "其他" when it matches none
        /// of the dictionary labels.
        /// </summary>
        private string sel_color;
        public string SelColor
        {
            get { return sel_color; }
            set { SetProperty(ref sel_color, value); }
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

        /// <summary>
        /// Material rows for side "0". FormProDeal keeps every row of this array and copies its
        /// chi_type, whereas unnamed Jt1Mate rows are dropped and Jt1Mate rows take chi_type from
        /// their position.
        /// </summary>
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

        /// <summary>
        /// Nested holder pairing two string ids with an untyped content value.
        /// </summary>
        public class MyContent
        {
            public string id { get; set; }
            public string oid { get; set; }

            public object content { get; set; }
        }

        /// <summary>
        /// 文件-口腔扫描
        /// </summary>
        private File[] fileKs;
        /// <summary>
        /// RefVM empties all five file kinds. UpFile appends a parsed upload to the kind named by
        /// the command parameter, SaveFile removes entries by id, and SaveOrder copies all five
        /// kinds into OrderSave.
        /// </summary>
        public File[] FileKs
        {
            get { return fileKs; }
            set { SetProperty(ref fileKs, value); }

        }

        /// <summary>
        /// 文件-相关照片
        /// </summary>
        private File[] fileBs;
        public File[] FileBs
        {
            get { return fileBs; }
            set { SetProperty(ref fileBs, value); }

        }

        /// <summary>
        /// 文件-其他
        /// </summary>
        private File[] fileQt;
        public File[] FileQt
        {
            get { return fileQt; }
            set { SetProperty(ref fileQt, value); }

        }

        /// <summary>
        /// 文件-设计资料
        /// </summary>
        private File[] fileDs;
        public File[] FileDs
        {
            get { return fileDs; }
            set { SetProperty(ref fileDs, value); }

        }


        /// <summary>
        /// 文件-Cbct
        /// </summary>
        private File[] fileCbct;
        public File[] FileCbct
        {
            get { return fileCbct; }
            set { SetProperty(ref fileCbct, value); }

        }

        private int _step;
        public int step
        {
            get { return _step; }
            set { SetProperty(ref _step, value); }

        }

        private int wt;
        /// <summary>
        /// Copied from the constructor argument but forced to 1 for user type "2". When it is 1,
        /// SaveOrder requires neither a clinic nor a doctor, and GetFactory lists users instead of
        /// the clinic's factories for user types "9" and "4".
        /// </summary>
        public int Wt
        {
            get { return wt; }
            set { SetProperty(ref wt, value); }

        }

        /// <summary>
        /// The constructor stores a non-negative order-kind argument minus one, and RefVM posts
        /// TypeParam + 1 as the order type. For example, argument 1 gives TypeParam 0, type "1"
        /// and, in SaveOrder, is_return "1", while argument 2 gives type "2" and is_return "0".
        /// Negative arguments leave it at 0 unless the Wt 1 branch sets it to 1.
        /// </summary>
        public int TypeParam;
        public ICommand MyChange { get; set; }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> SendFile { get; set; }

        public DelegateCommand<object> MyImg { get; set; }

        public DelegateCommand<object> MyEscape { get; set; }

        /// <summary>
        /// The currently highlighted category label, which OnCategory greys out before coloring the
        /// newly chosen one.
        /// </summary>
        public TextBlock lastT;

        /// <summary>
        /// Starts at 1, and RefVM sets it to 0. While it is 1, SetMat and CollectMate return
        /// without changes and recoverEnd keeps waiting.
        /// </summary>
        public int RecoverFlag = 1;
        /// <summary>
        /// The owning window object. OnEscape and SaveOrder cast it to OrderAdd, UpdateOrder casts
        /// it to OrderAddM, and OnImg hands it to showInfo2, so it must be set before any of those
        /// run.
        /// </summary>
        public object myPageW;
        /// <summary>
        /// A negative _typeParam opens an existing order for editing (for example, -17 sets OId to
        /// 17), while zero or a positive value starts a new order. The user type, Wt and the login
        /// user decide which of OrderSave's clinic and factory fields are filled here, before any
        /// loader is queued.
        /// </summary>
        public OrderAddViewModel(int _typeParam, int _wt)
        {
            if (_typeParam < 0)
            {
                OId = -_typeParam;
            }
            else
            {
                OId = 0;
                TypeParam = (_typeParam - 1);
            }
            FactoryName = "";
            Added = 0;
            OpenWin = 0;
            desInfoRPage = 1;
            desInfoRCur = 0;
            desInfoTPage = 1;
            desInfoTCur = 0;
            UpId = "0";
            step = 1;
            UserType = LoginInfo.CurrentUser.UserType;
            OrderSave = new OrderSubmit();
            OrderSave.is_test = "0";
            DemandDis = "医生要求：";
            FacDis = "承接工厂：";
            Wt = _wt;
            // User type "2" is always treated as Wt 1, so SaveOrder skips the clinic and doctor
            // checks for it.
            if (UserType == "2")
            {
                Wt = 1;
            }

            // Types "0" and "3" act as their own clinic: the clinic id and name come from the
            // login user. GetMe is called directly to copy the clinic's description into marks.
            if (UserType == "0" || UserType == "3")
            {
                ClinicName = LoginInfo.CurrentUser.company;
                OrderSave.clinic_id = LoginInfo.CurrentUser.id;
                GetMe();
            }
            else
            {
                ClinicName = "";
                OrderSave.clinic_id = "0";
                // Any other user with Wt 1 becomes the factory: fid is set to the user's own id.
                // TypeParam 1 makes RefVM's computed type "2" as well, and the labels switch to
                // the alternate wording.
                if (Wt == 1)
                {
                    OrderSave.fid = LoginInfo.CurrentUser.id;
                    TypeParam = 1;
                    OrderSave.type = "2";
                    DemandDis = "委托要求：";
                    FacDis = "委托工厂：";
                }
            }
            SendFile = new DelegateCommand<object>(UpFile);
            MyImg = new DelegateCommand<object>(OnImg);
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyChange = new ActionCommand(OnChange);
            FunctionHelp.InvokeAsyncMethod<string>(RefVM);
            // GetFactory is skipped only for user type "9" with Wt other than 1. For those users,
            // GetClinic calls it once a single clinic is found.
            if (Wt == 1 || UserType != "9")
            {
                FunctionHelp.InvokeAsyncMethod<string>(GetFactory);
            }
            MyEscape = new DelegateCommand<object>(OnEscape);
        }

        /// <summary>
        /// Posts OrderSave.clinic_id to the user view endpoint and copies the returned desc into
        /// OrderSave.marks. A failure, a non-online code or a null reply leaves marks untouched and
        /// ErrMsg empty.
        /// </summary>
        public void GetMe()
        {
            this.ErrMsg = "";
            HttpValid.Init();

            int postTime = 30;

            string url = "";
            string[] postNames;
            string postBody = "";
            url = "/admin/user/view";
            postNames = new string[]
            {
                    "id"
            };
            postBody = FunctionHelp.f_get_postbody(postNames, new string[]
                          {
                                OrderSave.clinic_id
                          });
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, postTime);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    // Serializing res.data and parsing it back converts the untyped payload into
                    // an AuditInfo; the loaders below use the same round trip.
                    AuditInfo myInfo = JsonConvert.DeserializeObject<AuditInfo>(JsonConvert.SerializeObject(res.data));
                    if (myInfo != null)
                    {
                        OrderSave.marks = myInfo.desc;
                    }
                }
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Closes the owning window, which requires myPageW to be an OrderAdd.
        /// </summary>
        private void OnEscape(object cmdParams)
        {
            OrderAdd d = (myPageW as OrderAdd);
            d.Close();
        }

        /// <summary>
        /// Queues RefVM again through FunctionHelp.InvokeAsyncMethod and returns an empty string
        /// without awaiting it.
        /// </summary>
        public async Task<string> RefVMAsync()
        {
            FunctionHelp.InvokeAsyncMethod<string>(RefVM);
            return "";
        }

        /// <summary>
        /// Resets the working state for one order: the selection indexes, empty material and file
        /// arrays, category "固定修复", sex "1", color "无", and the order type computed from TypeParam.
        /// Setting RecoverFlag to 0 lets material edits proceed. Clinics load for every user type
        /// except "0", and GetCategory then resolves cate_id for CateName.
        /// </summary>
        public async Task<string> RefVM()
        {
            UpId = "0";
            ProjectFlag = 0;
            ClinicIdx = -1;
            FIdx = 0;
            Jt0Mate = new Material[0];
            Jt1Mate = new Material[0];
            FileCbct = new File[0];
            FileDs = new File[0];
            FileBs = new File[0];
            FileQt = new File[0];
            FileKs = new File[0];
            CateName = "固定修复";
            OrderSave.patient_sex = "1";
            OrderSave.type = (TypeParam + 1) + "";
            OrderSave.color = "无";
            try
            {
                // A failure reading the "sys_order_type" dictionary is swallowed, and MyType keeps
                // its previous value.
                MyType = Common.GetDictData("sys_order_type");
            }
            catch (Exception e)
            { }

            RecoverFlag = 0;
            if (UserType != "0")
            {
                FunctionHelp.InvokeAsyncMethod<string>(InitClinic);
            }
            FunctionHelp.InvokeAsyncMethod<string>(GetCategory);
            return "";
        }

        /// <summary>
        /// Rebuilds the tooth maps and material rows from OrderSave.project: type "2" projects go
        /// into jtB1 and the jt1 rows, and all others go into jtB0 and the jt0 rows. The target map
        /// must already hold a key for every leading character in a project's tooth list, because
        /// the Dictionary indexer throws for a missing key.
        /// </summary>
        private void recoverProject()
        {
            Material[] DbMate = null;
            // The lengths are taken before the loop. Rebuilt rows replace OrderSave's array only
            // when that array was empty or null at the start, so materials already saved on the
            // order take precedence.
            int jt1_len = OrderSave.jt1Mate == null ? 0 : OrderSave.jt1Mate.Length;
            int jt0_len = OrderSave.jt0Mate == null ? 0 : OrderSave.jt0Mate.Length;
            foreach (Project pro in OrderSave.project)
            {
                Dictionary<string, ArrayList> mytb = null;
                if (pro.type == "2")
                {
                    mytb = jtB1;
                    // DbMate is reread from OrderSave on each pass. When the array started empty,
                    // the previous pass stored its result there, so rows from successive projects
                    // accumulate in one array.
                    DbMate = OrderSave.jt1Mate;
                    if (CateName == "固定修复")
                    {
                        CateName = "种植修复";
                    }
                }
                else
                {
                    mytb = jtB0;
                    DbMate = OrderSave.jt0Mate;
                }
                // Each comma-separated tooth such as "B12" is filed under its first character with
                // that character removed, so key "B" gets "12".
                foreach (string pi in FunctionHelp.f_split(pro.tooth, ","))
                {
                    string tp = pi.Substring(0, 1);
                    mytb[tp].Add(pi.Replace(tp, ""));
                }
                // The row's count comes from FunctionHelp.ComputeNum, given the tooth list and the
                // project's exclude value, while the restored row itself gets an empty exclude.
                int goods_num = FunctionHelp.ComputeNum(pro.tooth, pro.exclude);
                DbMate = DbMate.Append<Material>(new Material
                {
                    id = pro.pid,
                    proid = pro.id,
                    Pos = pro.tooth,
                    GoodsName = pro.title,
                    GoodsNum = goods_num,
                    chi_type = pro.chi_type,
                    JtPlat = pro.system_zz,
                    JtModel = pro.system_xh,
                    exclude = "",
                    is_compensate = "0"
                }
                );
                if (pro.type == "2")
                {
                    jtB1 = mytb;
                    if (jt1_len == 0)
                    {
                        OrderSave.jt1Mate = DbMate;
                    }
                }
                else
                {
                    jtB0 = mytb;
                    if (jt0_len == 0)
                    {
                        OrderSave.jt0Mate = DbMate;
                    }
                }
            }
        }

        /// <summary>
        /// 删除草稿
        /// </summary>
        public async Task<string> DelDraft()
        {
            this.ErrMsg = "";
            HttpValid.Init();

            string uri = "/pc/order/delDraft";
            int postTime = 30;

            string[] postNames = new string[]
            {
                    "id"
            };
            string[] postValues = new string[]
                          {
                                DraftId
                          };

            string postBody = FunctionHelp.f_get_postbody(postNames, postValues);
            try
            {
                HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, postBody, postTime);
            }
            catch (Exception ex)
            {
                Result.Error("删除失败！" + ex.Message);
            }

            return "";
        }

        /// <summary>
        /// Closes any open "ImagePrevPg" window, then builds ImagePrev from the command parameter's
        /// text and shows it through showInfo2 with myPageW.
        /// </summary>
        private void OnImg(object cmdParams)
        {
            ExCommandParameter myeo = (ExCommandParameter)cmdParams;
            FunctionHelp.CloseOpen("ImagePrevPg");
            string f_idx = myeo.Parameter.ToString();
            ImagePrev myPg = new ImagePrev(f_idx);
            FunctionHelp.showInfo2(myPg, myPageW);
        }

        /// <summary>
        /// Copies the selected doctor's phone into OrderSave. A null parameter or one whose text is
        /// "3" is ignored; any other parameter is read as an AuditInfo.
        /// </summary>
        private void OnChange(object cmdParams)
        {
            if (cmdParams == null)
            {
                return;
            }
            if (cmdParams.ToString() == "3")
            {
                return;
            }
            OrderSave.doctor_phone = (cmdParams as AuditInfo).phone;
        }

        /// <summary>
        /// Blocks the caller and polls every 100 ms until RecoverFlag leaves 1 or 100 polls pass,
        /// so the wait lasts at most about 10 seconds.
        /// </summary>
        public void recoverEnd()
        {
            int i = 0;
            while (RecoverFlag == 1 && i < 100)
            {
                i++;
                Task.Delay(100).Wait();
            }
        }
        /// <summary>
        /// A flag of 1 replaces jtB1; any other value replaces jtB0.
        /// </summary>
        public void SetJtB(int flag, Dictionary<string, ArrayList> jtB)
        {
            if (flag == 1)
            {
                this.jtB1 = jtB;
            }
            else
            {
                this.jtB0 = jtB;
            }
        }

        /// <summary>
        /// Updates one side's rows for one position: jtValue "1" selects Jt1Mate, and anything else
        /// selects Jt0Mate. Mode 3 always appends a new row. Mode 1 adds the position only when no
        /// row already contains it, while mode 2 adds it regardless; both merge into a row with the
        /// same name, platform and model, or else append. Mode 0 strips the position from every row
        /// containing it. Nothing happens unless RecoverFlag is 0.
        /// </summary>
        public void CollectMate(int add, string jtValue, string id, string pos, string goodsName, string jtPlat, string jtModel)
        {
            if (RecoverFlag != 0)
            {
                return;
            }
            Material[] DbMate = null;
            if (jtValue == "1")
            {
                DbMate = Jt1Mate;
            }
            else
            {
                DbMate = Jt0Mate;
            }
            // tooth_num counts the position alone and is used only for newly appended rows; merged
            // rows are recounted from their combined Pos.
            int tooth_num = FunctionHelp.ComputeNum(pos, "");
            // Matches any row whose Pos contains pos as a substring, so a row "A1,A2" matches
            // "A2".
            Material findC = DbMate.FindFirst(item => item.Pos.IndexOf(pos) >= 0);
            if (add == 3)
            {
                DbMate = DbMate.Append<Material>(new Material
                {
                    id = id,
                    Pos = pos,
                    GoodsName = goodsName,
                    GoodsNum = tooth_num,
                    JtPlat = jtPlat,
                    JtModel = jtModel,
                    chi_type = pos.IndexOf("-") > 0 ? "2" : "1",
                    exclude = "",
                    is_compensate = "0"
                });
            }
            if (add == 1 && findC == null)
            {
                findC = DbMate.FindFirst(item => item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel);
                if (findC != null)
                {
                    // For example, a row with Pos "A1" and the same product that receives "A3"
                    // becomes "A1,A3", and its count is recomputed from the joined string and its
                    // exclude.
                    findC.Pos += "," + pos;
                    findC.GoodsNum = FunctionHelp.ComputeNum(findC.Pos, findC.exclude);
                }
                else
                {
                    DbMate = DbMate.Append<Material>(new Material
                    {
                        id = id,
                        Pos = pos,
                        GoodsName = goodsName,
                        GoodsNum = tooth_num,
                        JtPlat = jtPlat,
                        JtModel = jtModel,
                        chi_type = pos.IndexOf("-") > 0 ? "2" : "1",
                        exclude = "",
                        is_compensate = "0"
                    });
                }
            }
            if (add == 0)
            {
                // Each pass removes the first row containing pos. If that row held more than pos,
                // the position and one adjoining comma are cut out and the row is appended again,
                // so "A1,A2,A3" minus "A2" becomes "A1,A3". Rows equal to pos are dropped, and the
                // search repeats until no row contains pos.
                while (findC != null)
                {
                    DbMate = DbMate.Remove<Material>(findC); //注意：这次修改不仅能删除相同的材料包，还能自动清除重复数据
                    if (findC.Pos != pos)
                    {
                        findC.Pos = findC.Pos.Replace("," + pos, "").Replace(pos + ",", "").Replace(pos, "");
                        findC.GoodsNum = FunctionHelp.ComputeNum(findC.Pos, findC.exclude);
                        DbMate = DbMate.Append<Material>(findC);
                    }
                    findC = DbMate.FindFirst(item => item.Pos.IndexOf(pos) >= 0);
                }
            }
            if (add == 2)
            {
                findC = DbMate.FindFirst(item => item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel);
                if (findC != null)
                {
                    findC.Pos += "," + pos;
                    findC.GoodsNum = FunctionHelp.ComputeNum(findC.Pos, findC.exclude);
                }
                else
                {
                    DbMate = DbMate.Append<Material>(new Material
                    {
                        id = id,
                        Pos = pos,
                        GoodsName = goodsName,
                        GoodsNum = tooth_num,
                        JtPlat = jtPlat,
                        JtModel = jtModel,
                        chi_type = pos.IndexOf("-") > 0 ? "2" : "1",
                        exclude = "",
                        is_compensate = "0"
                    });
                }
            }
            // Storing the array back notifies bindings only when Append or Remove produced a
            // different array. Edits that only changed an existing row's Pos keep the same
            // instance.
            if (jtValue == "1")
            {
                this.Jt1Mate = DbMate;
            }
            else
            {
                this.Jt0Mate = DbMate;
            }
        }

        /// <summary>
        /// Orders comma-separated positions by their first two characters, so "B2,A1" becomes
        /// "A1,B2". Entries sharing those two characters keep their order because OrderBy is
        /// stable. Null or empty input is returned as is, and if any entry is shorter than two
        /// characters, Substring throws and the original string comes back unsorted.
        /// </summary>
        private string SortPos(string pos)
        {

            if (string.IsNullOrEmpty(pos))
            {
                return pos;
            }
            string[] pos_arr = pos.Split(',');
            try
            {
                pos_arr = pos_arr.OrderBy<string, string>(i => i.Substring(0, 2)).ToArray<string>();
            }
            catch
            {
                return pos;
            }
            pos = string.Join(",", pos_arr);
            return pos;
        }

        /// <summary>
        /// Posts the editable header of order OId: the type, patient name, sex and marks from
        /// OrderSave, plus the SelColor, DoctorName and DoctorPhone properties. It shows the
        /// outcome in a message box and returns false only for a result code of 0. On success,
        /// myPageW is cast to OrderAddM, so a different window type throws and is reported as a
        /// save failure.
        /// </summary>
        public bool UpdateOrder()
        {
            this.ErrMsg = "";
            HttpValid.Init();

            string uri = "/api/order/editOrderPlate";
            int postTime = 30;

            string[] postNames = new string[]
            {
                    "id",
                    "type",
                    "patient_name",
                    "patient_sex",
                    "marks",
                    "color",
                    "doctor_name",
                    "doctor_phone"
            };
            string[] postValues = new string[]
                          {
                                OId+"",
                                OrderSave.type,
                                OrderSave.patient_name,
                                OrderSave.patient_sex,
                                OrderSave.marks,
                                SelColor,
                                DoctorName,
                                DoctorPhone
                          };
            if (OrderUpdate != null)
            {
                // is_test is sent only when the loaded order carries "0" or "1", and the value
                // sent is OrderSave's flag, not OrderUpdate's.
                if (OrderUpdate.is_test == "0" || OrderUpdate.is_test == "1")
                {
                    postNames = postNames.Append<string>("is_test");
                    postValues = postValues.Append<string>(OrderSave.is_test);
                }
            }
            string postBody = FunctionHelp.f_get_postbody(postNames, postValues);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, postBody, postTime);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        res.msg = "保存成功！";
                        OrderAddM myOs = (OrderAddM)myPageW;
                    }
                }
                else
                {
                    res = Result.Error("保存失败！");
                }
            }
            catch (Exception e)
            {
                res = Result.Error("保存失败！" + e.Message);
            }
            if (res != null)
            {
                FunctionHelp.ShowMsgBox(res.msg, 2);
            }
            // Exceptions and null replies have already become an error Result by this point. Any
            // nonzero code returns true.
            if (res.code == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates, assembles and posts OrderSave as a draft. The checks run in order: a clinic
        /// unless Wt is 1, then a patient name, then a doctor unless Wt is 1. The first failure
        /// shows its message and returns false before any request is made.
        /// </summary>
        public bool SaveOrder()
        {
            string info = "";
            if (info == "")
            {
                if (OrderSave.clinic_id == "0" && Wt != 1)
                {
                    info = "请选择诊所！";
                }
            }
            if (info != "")
            {
                FunctionHelp.ShowMsgBox(info, 2);
                return false;
            }
            if (string.IsNullOrEmpty(OrderSave.patient_name))
            {
                info = @"请输入患者姓名！";
            }
            // For user type "3", the login user becomes the doctor before the doctor check, so
            // that check passes whenever the login name is set. This step runs even when the
            // patient name is missing.
            if (UserType == "3")
            {
                OrderSave.doctor_name = LoginInfo.CurrentUser.name;
                OrderSave.doctor_phone = LoginInfo.CurrentUser.log_name;
            }
            if (info == "")
            {
                if (Wt != 1)
                {
                    if (string.IsNullOrEmpty(OrderSave.doctor_name))
                    {
                        info = "请选择医生！";
                    }
                }
            }
            if (info != "")
            {
                FunctionHelp.ShowMsgBox(info, 2);
                return false;
            }
            this.ErrMsg = "";
            HttpValid.Init();

            string uri = "/pc/order/createDraft";
            int postTime = 30;

            string[] postNames = new string[]
            {
                    "content",
                    "type"
            };
            string[] postValues = new string[]
                          {
                            "","1"
                          };

            // The project list is rebuilt from the current material rows on every save, and
            // FormProjects also writes sorted positions back into those rows.
            OrderSave.project = FormProjects();
            OrderSave.file_cbct = FileCbct;
            OrderSave.file_bs = FileBs;
            OrderSave.file_qt = FileQt;
            OrderSave.file_ks = FileKs;
            OrderSave.file_ds = FileDs;
            OrderSave.jt0Mate = Jt0Mate;
            OrderSave.jt1Mate = Jt1Mate;
            // toothes takes the form "<jtB0 json>;<jtB1 json>", with an empty side for each null
            // map, so two null maps give ";".
            OrderSave.toothes = jtB0 == null ? "" : FunctionHelp.SerializeObject(jtB0);
            OrderSave.toothes += ";" + (jtB1 == null ? "" : FunctionHelp.SerializeObject(jtB1));
            OrderSave.clinic_name = ClinicName;
            // is_return is "1" only when TypeParam is 0.
            OrderSave.is_return = (TypeParam == 0 ? "1" : "0");
            postValues[0] = FunctionHelp.SerializeObject(OrderSave);
            string postBody = FunctionHelp.f_get_postbody(postNames, postValues);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, postBody, postTime);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        res.msg = "保存成功！";
                        // On success, the owner window is refreshed: Main for user type "9" and
                        // MainM for everyone else. myPageW must be an OrderAdd here.
                        Window w = ((OrderAdd)myPageW).Owner;
                        if (w != null)
                        {
                            if (UserType == "9")
                            {
                                ((Main)w).RefMsg();
                            }
                            else
                            {
                                ((MainM)w).RefMsg();
                            }
                        }
                    }
                }
                else
                {
                    res = Result.Error("保存失败！");
                }
            }
            catch (Exception e)
            {
                res = Result.Error("保存失败！" + e.Message);
            }
            if (res != null)
            {
                FunctionHelp.ShowMsgBox(res.msg, 2);
            }
            if (res.code == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 添加种植产品
        /// </summary>
        /// <param name="GoodName"></param>
        public void AddSpec(string GoodName, string GoodId)
        {

            // Appends a row with no position for the given product to Jt0Mate, and does nothing
            // when Jt0Mate is null. The new row's chi_type depends on existing rows: any Pos
            // containing "A" or "B" gives "3", and any containing "C" or "D" gives "4". Both
            // together give "5" with GoodsNum 2, and neither leaves chi_type empty with GoodsNum
            // 1.
            if (Jt0Mate == null)
            {
                return;
            }

            string chi_type = "";

            Material tmp = Jt0Mate.FindFirst(item => item.Pos.IndexOf("A") >= 0 || item.Pos.IndexOf("B") >= 0);
            if (tmp != null)
            {
                chi_type = "3";
            }
            tmp = Jt0Mate.FindFirst(item => item.Pos.IndexOf("C") >= 0 || item.Pos.IndexOf("D") >= 0);
            if (tmp != null)
            {
                if (chi_type == "3")
                {
                    chi_type = "5";
                }
                else
                {
                    chi_type = "4";
                }
            }
            Jt0Mate = Jt0Mate.Append<Material>(new Material
            {
                id = GoodId,
                proid = "0",
                Pos = "",
                GoodsName = GoodName,
                GoodsNum = (chi_type == "5") ? 2 : 1,
                chi_type = chi_type,
                JtPlat = "",
                JtModel = "",
                exclude = "",
                is_compensate = "0",
                top_cate = CateName
            });
        }

        /// <summary>
        /// Appends one Project per material row to JtProjects, returns the grown array, and sorts
        /// each row's Pos in place. The count is ComputeNum over the sorted positions and exclude,
        /// falling back to the stored GoodsNum when that gives 0, as for AddSpec rows with an empty
        /// Pos. Side 1 skips unnamed rows and derives chi_type from "-"; side 0 keeps every row
        /// with its stored chi_type.
        /// </summary>
        private Project[] FormProDeal(Project[] JtProjects, Material[] jtMate, int jtValue)
        {
            int goods_num = 0;
            if (jtValue == 1)
            {
                foreach (Material mat in jtMate)
                {
                    string pos = SortPos(mat.Pos);
                    goods_num = FunctionHelp.ComputeNum(pos, mat.exclude);
                    if (goods_num == 0)
                    {
                        goods_num = mat.GoodsNum;
                    }
                    mat.Pos = pos;
                    if (mat.GoodsName != "")
                    {
                        JtProjects = JtProjects.Append<Project>(new Project
                        {
                            id = "0",
                            pid = mat.id,
                            title = mat.GoodsName,
                            tooth = pos,
                            system_zz = mat.JtPlat,
                            system_xh = mat.JtModel,
                            chi_type = pos.IndexOf("-") > 0 ? "2" : "1",
                            num = goods_num + "",
                            exclude = mat.exclude,
                            top_str = mat.top_cate
                        });
                    }
                }
            }
            else
            {
                foreach (Material mat in jtMate)
                {
                    string pos = SortPos(mat.Pos);
                    goods_num = FunctionHelp.ComputeNum(pos, mat.exclude);
                    if (goods_num == 0)
                    {
                        goods_num = mat.GoodsNum;
                    }
                    mat.Pos = pos;
                    JtProjects = JtProjects.Append<Project>(new Project
                    {
                        id = "0",
                        pid = mat.id,
                        title = mat.GoodsName,
                        tooth = pos,
                        system_zz = mat.JtPlat,
                        system_xh = mat.JtModel,
                        chi_type = mat.chi_type,
                        num = goods_num + "",
                        exclude = mat.exclude,
                        top_str = mat.top_cate
                    });
                }

            }
            return JtProjects;
        }

        /// <summary>
        /// Jt1Mate rows come first, then Jt0Mate rows. A null array contributes nothing, so two
        /// null arrays yield an empty array.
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
        /// Loads the top-level categories (pid "0") into MyCat and sets OrderSave.cate_id to the id
        /// of the one titled CateName. When no title matches, cate_id is left unchanged.
        /// </summary>
        private async Task<string> GetCategory()
        {
            this.ErrMsg = "";
            HttpValid.Init();

            string uri = "/pc/goods/getCateList";
            int postTime = 30;

            string[] postNames = new string[]
            {
                    "pid"
            };
            string[] postValues = new string[]
                          {
                                "0"
                          };

            string postBody = FunctionHelp.f_get_postbody(postNames, postValues);
            Result myRes = null;
            try
            {
                myRes = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, postBody, postTime);
                if (myRes != null)
                {
                    if (FunctionHelp.CheckOnLine(myRes.code))
                    {
                        string ss = JsonConvert.SerializeObject(myRes.data);
                        MyCat = JsonConvert.DeserializeObject<CateGory[]>(ss);
                        if (MyCat != null)
                        {
                            var cat = MyCat.FindFirst(item => item.title == CateName);
                            if (cat == null)
                            {
                                return "";
                            }
                            OrderSave.cate_id = cat.id;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                myRes = Result.Error("获取订单类型失败！" + e.Message);
            }
            // Every path that does not return early reaches this check, and a code of 0 puts the
            // message into ErrMsg.
            if (myRes.code == 0)
            {
                this.ErrMsg = myRes.msg;
                return "";
            }
            return "";
        }

        /// <summary>
        /// Flag 1 pages the DesInfoR set, and any other flag pages the DesInfoT set. isNext 0 steps
        /// back and stops at page 1, isNext 1 steps forward and stops at the last page, and isNext
        /// 9 (DesInfoR only) jumps to page 1. Each page holds six entries; for example, page 2
        /// covers indexes 6 to 11, trimmed at the end of the array.
        /// </summary>
        private void GetDesInfo(int flag, int isNext)
        {
            int sizes = 6;
            if (flag == 1)
            {
                //nextP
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
                DesInfoR = new DesInfo[0];
                int j = (desInfoRCur - 1) * 6;
                for (int i = j; i < j + sizes; i++)
                {
                    if (i < (DesInfoRAll).Length)
                    {
                        // Each entry shown gets excel_arr rebuilt from excel_txt split on "、".
                        DesInfoRAll[i].excel_arr = FunctionHelp.ArrToStrA(FunctionHelp.f_split(DesInfoRAll[i].excel_txt, "、"));
                        DesInfoR = DesInfoR.Append<DesInfo>(DesInfoRAll[i]);
                    }
                }

            }
            else
            {
                //nextP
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
                // The technician list is cleared through its backing field, so the reset raises no
                // notification of its own; the appends below go through DesInfoT.
                desInfoT = new DesInfo[0];
                int j = (desInfoTCur - 1) * 6;
                for (int i = j; i < j + sizes; i++)
                {
                    if (i < (DesInfoTAll).Length)
                    {
                        DesInfoTAll[i].excel_arr = FunctionHelp.ArrToStrA(FunctionHelp.f_split(DesInfoTAll[i].excel_txt, "、"));
                        DesInfoT = DesInfoT.Append<DesInfo>(DesInfoTAll[i]);
                    }
                }

            }
        }

        /// <summary>
        /// Wraps GetClinic with no keyword in the Task-returning shape that
        /// FunctionHelp.InvokeAsyncMethod accepts.
        /// </summary>
        private async Task<string> InitClinic()
        {
            this.GetClinic("");
            return "";
        }

        /// <summary>
        /// Loads the selectable clinics for the login user's type. Type "2" returns at once, "3"
        /// reads the doctor's clinic list, and "4" reads relations and keeps each non-null clinic.
        /// Every other type searches the user list for the keywords, first page of 10, with null
        /// keywords treated as empty.
        /// </summary>
        public void GetClinic(string keywords)
        {
            if (UserType == "2")
            {
                return;
            }
            if (keywords == null)
            {
                keywords = "";
            }
            this.ErrMsg = "";
            HttpValid.Init();

            int postTime = 30;

            string uri = "";
            string[] postNames;
            string postBody = "";

            // Types "3" and "4" send an empty body; only the user-list search sends paging and
            // keyword fields.
            if (UserType == "3" || UserType == "4")
            {
                if (UserType == "3")
                {
                    uri = "/api/doctor/getClinicList";
                }
                else
                {
                    uri = "/api/Operater/getRelation";
                }
            }
            else
            {
                uri = "/pc/user/getUserList";
                postNames = new string[]
                {
                    "type",
                    "user_type",
                    "is_reset",
                    "page",
                    "size",
                    "keywords",
                    "clinic_id",
                    "key_type"
                };
                postBody = FunctionHelp.f_get_postbody(postNames, new string[]
                          {
                                "0",
                                "0",
                                "2",
                                "1",
                                "10",
                                 keywords,
                                 "0",
                                 "2"
                          });
            }

            Result res = null;
            try
            {
                res = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, postBody, postTime);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string data = JsonConvert.SerializeObject(res.data);
                        // The user-list reply is a page wrapper, so its inner data is reserialized
                        // before the AuditInfo parse below. Type "4" builds Clinics itself and
                        // skips that parse.
                        if (UserType != "3")
                        {
                            if (UserType == "4")
                            {
                                RelPay[] myRels = JsonConvert.DeserializeObject<RelPay[]>(data);
                                Clinics = new AuditInfo[0];
                                if (myRels != null)
                                {
                                    foreach (RelPay myRl in myRels)
                                    {
                                        if (myRl.clinic != null)
                                        {
                                            Clinics = Clinics.Append<AuditInfo>(myRl.clinic);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                PageList myJt = JsonConvert.DeserializeObject<PageList>(data);
                                data = JsonConvert.SerializeObject(myJt.data);
                            }
                        }
                        if (UserType != "4")
                        {
                            Clinics = JsonConvert.DeserializeObject<AuditInfo[]>(data);
                        }
                    }
                    // A single clinic is selected automatically along with its name and
                    // description, and GetFactory then loads that clinic's factories. With zero or
                    // several clinics, types other than "0" and "3" lose any earlier clinic
                    // choice.
                    if (Clinics.Length == 1)
                    {
                        ClinicIdx = 0;
                        OrderSave.clinic_id = Clinics[ClinicIdx].id;
                        ClinicName = Clinics[ClinicIdx].name;
                        OrderSave.marks = Clinics[ClinicIdx].desc;
                        this.GetFactory();
                    }
                    else
                    {
                        if (UserType != "0" && UserType != "3")
                        {
                            ClinicIdx = -1;
                            OrderSave.clinic_id = "0";
                            OrderSave.marks = "";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取诊所失败！" + e.Message);
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
            }
        }

        /// <summary>
        /// Looks up earlier orders for the patient name within the selected clinic and returns
        /// their count as text. It returns an empty string for an empty name, no results, or a
        /// failure. Each order found has "，牙位:" and its projects' teeth appended to its text; for
        /// example, teeth "A1" and "B2,B3" give "，牙位:A1,B2,B3".
        /// </summary>
        public string checkReturn(string _patient_name)
        {
            if (string.IsNullOrEmpty(_patient_name))
            {
                return "";
            }
            this.ErrMsg = "";
            HttpValid.Init();

            string uri = "/pc/order/getRefundByName";
            int postTime = 30;

            string[] postNames = new string[]
            {
                    "patient_name",
                    "uid"
            };
            string[] postValues = new string[]
                          {
                                _patient_name,
                                OrderSave.clinic_id
                          };

            string postBody = FunctionHelp.f_get_postbody(postNames, postValues);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, postBody, postTime);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string data = JsonConvert.SerializeObject(res.data);
                    ReturnList = JsonConvert.DeserializeObject<OrderDet[]>(data);
                    if (ReturnList != null)
                    {

                        foreach (OrderDet od in ReturnList)
                        {
                            StringBuilder myTooth = new StringBuilder();
                            if (od.project != null)
                            {
                                foreach (Project pj in od.project)
                                {
                                    if (myTooth.Length > 0)
                                    {
                                        myTooth.Append(",");
                                    }
                                    myTooth.Append(pj.tooth);
                                }
                            }
                            od.order = od.order + "，牙位:" + myTooth;
                        }
                        return ReturnList.Length + "";
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取可能的返工检查信息失败！" + e.Message);
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                return "";
            }
            return "";
        }

        /// <summary>
        /// Empties both material arrays and drops both tooth maps, so the next save writes ";" as
        /// toothes unless SetJtB installs new maps first.
        /// </summary>
        public void InitMat()
        {
            Jt0Mate = new Material[0];
            Jt1Mate = new Material[0];
            jtB1 = null;
            jtB0 = null;
        }

        /// <summary>
        /// Assigns a product to position pos on one side: jtValue "0" selects Jt0Mate, and anything
        /// else selects Jt1Mate. Only rows whose current name is rawGoodsName and that contain pos
        /// are considered. Such a row is overwritten when it is unnamed or equals pos with isNew 0;
        /// with isNew 1, a new row is appended; otherwise pos moves out of the row and merges
        /// through CollectMate mode 2. When no row matches and isNew is 1, a new row is also
        /// appended. Nothing happens while RecoverFlag is 1.
        /// </summary>
        public void SetMat(string pos, string rawGoodsName, int isNew, string jtValue, string id, string goodsName, string jtPlat, string jtModel)
        {
            if (RecoverFlag == 1)
            {
                return;
            }
            Material[] currMateD;
            if (jtValue == "0")
            {
                currMateD = Jt0Mate;
            }
            else
            {
                currMateD = Jt1Mate;
            }
            foreach (Material mat in currMateD)
            {
                if (mat.GoodsName != rawGoodsName)
                {
                    continue;
                }
                string check_idx = "-1";
                // For a position containing "-", the index is the number of commas before its
                // first occurrence in the row, so Pos "A1,A2-A4" with pos "A2-A4" gives 1. Single
                // positions use FunctionHelp.checkIns with the first character and the second
                // character read as a digit, and a result of "-1" skips the row.
                if (pos.IndexOf("-") > 0)
                {
                    string[] s = mat.Pos.Split(pos);
                    check_idx = (s[0].Length - s[0].Replace(",", "").Length) + "";
                }
                else
                {
                    check_idx = FunctionHelp.checkIns(pos.Substring(0, 1), mat.Pos, int.Parse(pos.Substring(1, 1)), int.Parse(pos.Substring(1, 1)));
                }
                if (check_idx == "-1")
                {
                    continue;
                }
                if (mat.GoodsName == "" || (mat.Pos == pos && isNew == 0))
                {
                    mat.id = id;
                    mat.GoodsName = goodsName;
                    mat.JtPlat = jtPlat;
                    mat.JtModel = jtModel;
                    break;
                }
                else if (isNew == 1)
                {
                    CollectMate(3, jtValue, id, pos, goodsName, jtPlat, jtModel);
                    // isNew is cleared so that the append after the loop does not add a second
                    // row.
                    isNew = 0;
                    break;
                }
                else
                {
                    if (mat.GoodsName == goodsName && mat.JtPlat == jtPlat && mat.JtModel == jtModel)
                    {
                        // The row already carries this product, so nothing changes.
                        return;
                    }
                    if (mat.Pos != "")
                    {
                        ArrayList tooth_Jts = FunctionHelp.f_split(mat.Pos, ",");
                        // check_idx is the position's index in the row's comma list. Removing it
                        // and recounting leaves the row with its other teeth before pos joins a
                        // row for the new product.
                        tooth_Jts.RemoveAt(int.Parse(check_idx));
                        mat.Pos = string.Join(",", (string[])tooth_Jts.ToArray(typeof(string)));
                        mat.GoodsNum = FunctionHelp.ComputeNum(mat.Pos, mat.exclude);
                        CollectMate(2, jtValue, id, pos, goodsName, jtPlat, jtModel);
                        break;
                    }
                    else
                    {
                        mat.id = id;
                        mat.GoodsName = goodsName;
                        mat.JtPlat = jtPlat;
                        mat.JtModel = jtModel;
                        mat.GoodsNum = FunctionHelp.ComputeNum(mat.Pos, mat.exclude);
                        break;
                    }
                }
            }
            if (isNew == 1)
            {
                CollectMate(3, jtValue, id, pos, goodsName, jtPlat, jtModel);
            }
        }

        public void InitCategory(DependencyObject sender, object myParams)
        {
            // Runs the same highlighting and category lookup as the command path, for the given
            // label and title.
            OnCategory(sender, myParams);
        }

        private void OnCategory(DependencyObject sender, object myParams)
        {
            // On first use, the first TextBlock in the ancestor UniformGrid counts as the previous
            // choice. The previous label turns #666666 and the label in the sender's parent Grid
            // turns #438EF7. The title equal to myParams then sets cate_id, cate_name and
            // CateName; an unknown title stops after the recolor.
            Grid parentD = sender.GetParentObject<Grid>();
            if (lastT == null)
            {
                UniformGrid wrapP = sender.GetParentObject<UniformGrid>();
                TextBlock freeT = wrapP.GetChildObjects<TextBlock>()[0];
                lastT = freeT;
            }
            lastT.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#666666"));
            lastT = parentD.GetChildObject<TextBlock>();
            lastT.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#438EF7"));
            CateGory cat = MyCat.FindFirst(item => item.title == myParams.ToString());
            if (cat == null)
            {
                return;
            }
            OrderSave.cate_id = cat.id;
            OrderSave.cate_name = myParams.ToString();
            CateName = OrderSave.cate_name;
            // Choosing "种植导板" triggers GetHide, but only while HideMsg is still null.
            if (CateName == "种植导板" && HideMsg == null)
            {
                this.GetHide();
            }
        }

        /// <summary>
        /// Sends a GET for the special-goods notice with cate_id -1 and stores the reply in
        /// HideMsg. It returns 0 on every path because the local added is never changed.
        /// </summary>
        public int GetHide()
        {
            this.ErrMsg = "";
            HttpValid.Init();

            string uri = "/api/goods/getSpecial?cate_id=-1";
            int postTime = 30;

            int added = 0;

            Result res = null;
            try
            {
                res = HttpValid.HttpGet(uri, LoginInfo.CurrentUser.post_token, postTime);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string data = JsonConvert.SerializeObject(res.data);
                    HideMsg = JsonConvert.DeserializeObject<CommonMsg>(data);
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取订单列表失败！" + e.Message);
                return 0;
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                return 0;
            }
            return added;
        }

        /// <summary>
        /// Finds the sender's Name by reflection and dispatches on it. The search box reloads
        /// clinics with the trimmed text, and the five delete buttons confirm and then remove a
        /// file of one kind. Any other sender, including one without a Name property, downloads a
        /// file. The "-" prefix marks the id as a removal for SaveFile.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter mya = (ExCommandParameter)cmdParams;
            string senderName = string.Empty;
            PropertyInfo[] pi = mya.Sender.GetType().GetProperties();
            foreach (PropertyInfo p in pi)
            {
                if (p.Name == "Name")
                {
                    senderName = p.GetValue(mya.Sender).ToString();
                    break;
                }
            }
            switch (senderName)
            {
                case "txtSearchC":
                    this.GetClinic(mya.Parameter.ToString().Trim());
                    break;
                case "btnDel1":
                    DelFile(mya, "cbct", "-" + mya.Parameter.ToString());
                    break;
                case "btnDel2":
                    DelFile(mya, "des", "-" + mya.Parameter.ToString());
                    break;
                case "btnDel3":
                    DelFile(mya, "ks", "-" + mya.Parameter.ToString());
                    break;
                case "btnDel4":
                    DelFile(mya, "bs", "-" + mya.Parameter.ToString());
                    break;
                case "btnDel5":
                    DelFile(mya, "qt", "-" + mya.Parameter.ToString());
                    break;
                default:
                    this.OnDown(mya.Sender, mya.Parameter);
                    break;
            }
        }

        /// <summary>
        /// Requires a patient name, lets the user pick a file, uploads it, and appends the parsed
        /// File to the array for the kind in the command parameter. Paths with no "." are ignored.
        /// The server path is "order/" plus today's date. The file name is a kind prefix, the
        /// patient name, the time as HHmmss in parentheses, and the extension; for example, kind
        /// "ks" at 14:05:09 with ".stl" gives "口扫数据-&lt;name&gt;(140509).stl", while kind "qt" gets
        /// no prefix.
        /// </summary>
        public void UpFile(object cmdParams)
        {
            if (string.IsNullOrEmpty(orderSave.patient_name))
            {
                FunctionHelp.ShowMsgBox("请先输入患者姓名！", 2);
                return;
            }
            ExCommandParameter mya = (ExCommandParameter)cmdParams;
            string uptStr = string.Empty;
            OpenFileDialog fileDialog = new OpenFileDialog();
            //如果是扫描文档修改则打开扫描目录
            if (UpId != "0")
            {
                fileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory + "Scan";
            }
            bool? result = fileDialog.ShowDialog();
            if (result != true)
            {
                return;
            }
            uptStr = fileDialog.FileName;
            //检验文件类型
            if (uptStr.LastIndexOf(".") < 0)
            {
                return;
            }
            string suffix = uptStr.Substring(uptStr.LastIndexOf("."));
            string fileType = mya.Parameter.ToString();
            //上传
            string posturi = "/api/common/upload";
            int timeOut = 30;
            string nowday = "order/" + DateTime.Now.ToString("yyyy-MM-dd");
            string newname = "";
            switch (fileType)
            {
                case "cbct":
                    newname = "CbCT-";
                    break;
                case "des":
                    newname = "设计资料-";
                    break;
                case "ks":
                    newname = "口扫数据-";
                    break;
                case "bs":
                    newname = "相关照片-";
                    break;
            }
            newname += orderSave.patient_name + "(" + DateTime.Now.ToString("HHmmss") + ")" + suffix;
            string para = "?serverPath=" + nowday + "&name=" + newname;
            try
            {
                OpenWin = 1;
                string results = FunctionHelp.UpFile(posturi + para, uptStr, newname, timeOut, mya.Sender);
                OpenWin = 1;
                // An empty reply from FunctionHelp.UpFile leaves the arrays unchanged; otherwise,
                // the reply's data becomes one File.
                if (results != "")
                {
                    Result ret = JsonConvert.DeserializeObject<Result>(results);
                    File myf = JsonConvert.DeserializeObject<File>(JsonConvert.SerializeObject(ret.data));
                    switch (fileType)
                    {
                        case "cbct":
                            FileCbct = FileCbct.Append<File>(myf);
                            break;
                        case "des":
                            FileDs = FileDs.Append<File>(myf);
                            break;
                        case "ks":
                            FileKs = FileKs.Append<File>(myf);
                            break;
                        case "bs":
                            FileBs = FileBs.Append<File>(myf);
                            break;
                        case "qt":
                            FileQt = FileQt.Append<File>(myf);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Result.Error("上传失败！" + e.Message);
            }
        }

        /// <summary>
        /// Asks for confirmation relative to the sender, and only then passes the "-"-prefixed id
        /// to SaveFile.
        /// </summary>
        private void DelFile(ExCommandParameter exc, string fileType, string id)
        {
            OpenWin = 1;
            bool w1 = FunctionHelp.showConfirm("确定要删除该记录吗?", exc.Sender).GetValueOrDefault();
            OpenWin = 1;
            if (w1)
            {
                SaveFile(fileType, id);
            }

        }
        /// <summary>
        /// 删除或者增加订单时上传时的附件
        /// </summary>
        /// <param name="fileType"></param>
        /// <param name="fileId"></param>
        private void SaveFile(string fileType, string fileId)
        {
            // A fileId starting with "-" removes the file whose id equals the rest and then
            // returns; for example, "-12" removes id "12". Any other id is appended to the comma
            // list of the remaining ids collected in fIds.
            File[] myFile = null;
            switch (fileType)
            {
                case "cbct":
                    myFile = FileCbct;
                    break;
                case "des":
                    myFile = FileDs;
                    break;
                case "ks":
                    myFile = FileKs;
                    break;
                case "bs":
                    myFile = FileBs;
                    break;
                case "qt":
                    myFile = FileQt;
                    break;
            }
            StringBuilder fIds = new StringBuilder();
            File myDelF = null;
            foreach (File myf in myFile)
            {
                if (fileId.IndexOf("-") == 0 && fileId.Replace("-", "") == myf.id)
                {
                    myDelF = myf;
                    continue;
                }
                if (fIds.Length > 0)
                {
                    fIds.Append(",");
                }
                fIds.Append(myf.id);
            }
            if (fileId.IndexOf("-") == 0)
            {
                switch (fileType)
                {
                    case "cbct":
                        FileCbct = FileCbct.Remove<File>(myDelF);
                        break;
                    case "des":
                        FileDs = FileDs.Remove<File>(myDelF);
                        break;
                    case "ks":
                        FileKs = FileKs.Remove<File>(myDelF);
                        break;
                    case "bs":
                        FileBs = FileBs.Remove<File>(myDelF);
                        break;
                    case "qt":
                        FileQt = FileQt.Remove<File>(myDelF);
                        break;
                }
                return;
            }
            if (fileId != "")
            {
                if (fIds.Length > 0)
                {
                    fIds.Append(",");
                }
                fIds.Append(fileId);
            }
        }

        /// <summary>
        /// Takes the File from the parameter unless the parameter's text contains
        /// "ExInvokeCommandAction", in which case the sender Button's DataContext supplies it.
        /// FunctionHelp.DownGet returns a string for the file name, and a non-empty result is
        /// handed with filepath to FunctionHelp.DownFile.
        /// </summary>
        private void OnDown(DependencyObject sender, object myParams)
        {
            if (myParams == null)
            {
                return;
            }

            File mf = null;
            if (myParams.ToString().IndexOf("ExInvokeCommandAction") < 0)
            {
                mf = (File)myParams;
            }
            if (mf == null)
            {
                mf = (File)((Button)sender).DataContext;
            }
            if (mf != null)
            {
                string ss = FunctionHelp.DownGet(mf.name);
                if (ss != "")
                {
                    FunctionHelp.DownFile(mf.filepath, ss, sender, null);
                }
            }
        }

        /// <summary>
        /// Loads the "order_color_default" dictionary, appends a "其他" entry with an empty value,
        /// and publishes the list as MyColors. A SelColor that matches no label moves to OtherColor
        /// and SelColor becomes "其他", so SelColor "X" gives OtherColor "X". A matching SelColor
        /// clears OtherColor.
        /// </summary>
        public async Task<string> GetColors()
        {
            this.ErrMsg = "";
            HttpValid.Init();

            string uri = "/pc/index/getDictData";
            int postTime = 30;

            string[] postNames = new string[]
            {
                    "type"
            };
            string[] postValues = new string[]
                          {
                                "order_color_default"
                          };

            string postBody = FunctionHelp.f_get_postbody(postNames, postValues);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, postBody, postTime);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string data = JsonConvert.SerializeObject(res.data);
                    // The dictionary reply is a page wrapper, so its data is parsed twice: first
                    // as a page, then as DictData entries.
                    PageList myPage = JsonConvert.DeserializeObject<PageList>(data);
                    myPage.data = JsonConvert.DeserializeObject<DictData[]>(JsonConvert.SerializeObject(myPage.data));
                    DictData[] myDds = (DictData[])myPage.data;
                    myDds = myDds.Append<DictData>(new DictData
                    {
                        label = "其他",
                        value = ""
                    });
                    MyColors = myDds;
                    DictData myD = myDds.FindFirst(item => item.label == SelColor);
                    if (myD == null)
                    {
                        OtherColor = SelColor;
                        SelColor = "其他";
                    }
                    else
                    {
                        OtherColor = "";
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取数据字典失败！" + e.Message);
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
            }
            return "";
        }

        /// <summary>
        /// Picks the factory lookup by login user type: "0" sends its own id and "3" its puid.
        /// Types "9" and "4" send the chosen clinic id and return early when no clinic is chosen;
        /// other types send "0". With Wt 1, types "9" and "4" instead list users of type "2", first
        /// page of up to 1000. A non-empty result selects the first factory and overwrites
        /// OrderSave.fid, including the id the constructor set for Wt 1.
        /// </summary>
        public async Task<string> GetFactory()
        {
            this.ErrMsg = "";
            HttpValid.Init();

            string uri = "/api/user/getFactory";
            int postTime = 30;

            string[] postNames = new string[]
            {
                    "id"
            };
            string[] postValues = new string[]
                          {
                                "0"
                          };
            switch (LoginInfo.CurrentUser.UserType)
            {
                case "0":
                    postValues[0] = LoginInfo.CurrentUser.id;
                    break;
                case "3":
                    postValues[0] = LoginInfo.CurrentUser.puid;
                    break;
                case "9":
                case "4":
                    if (Wt != 1)
                    {
                        if (OrderSave.clinic_id == "0")
                        {
                            return "";
                        }
                        postValues[0] = OrderSave.clinic_id;
                    }
                    else
                    {
                        {
                            uri = "/pc/user/getUserList";
                            postNames = new string[]
                            {
                                "type", "user_type", "is_reset", "page", "size"
                            };
                            postValues = new string[]
                            {
                                "2","0", "2", "1", "1000"
                            };
                        }
                    }
                    break;
            }
            string postBody = FunctionHelp.f_get_postbody(postNames, postValues);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, postBody, postTime);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string datas = JsonConvert.SerializeObject(res.data);
                    // Only the user-list request has five values, so this length marks a
                    // page-wrapped reply whose inner data must be unwrapped.
                    if (postValues.Length == 5)
                    {
                        datas = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(datas).data);

                    }
                    MyFactory = JsonConvert.DeserializeObject<UserInfo[]>(datas);
                    if (MyFactory.Length > 0)
                    {
                        foreach (UserInfo my in MyFactory)
                        {
                            // Factories with an empty company get a fixed fallback name, which
                            // also becomes FactoryName when that factory is first in the list.
                            if (string.IsNullOrEmpty(my.company))
                            {
                                my.company = "示例科技";
                            }
                        }
                        FIdx = 0;
                        OrderSave.fid = MyFactory[0].id;
                        OrderSave.factory_name = MyFactory[0].company;
                        OrderSave.business_id = MyFactory[0].business_id;
                        FactoryName = OrderSave.factory_name;
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取产品目录失败！" + e.Message);
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                return "";
            }
            return "";
        }

        /// <summary>
        /// Lists up to 100 doctors for the login user's id, page 1, and unwraps the page into
        /// Doctors. Failures leave Doctors unchanged and set ErrMsg when the code is 0.
        /// </summary>
        public async Task<string> GetDoctors()
        {
            this.ErrMsg = "";
            HttpValid.Init();

            string uri = "/pc/doctor/list";
            int postTime = 30;

            string[] postNames = new string[]
            {
                    "id",
                    "page",
                    "size"
            };
            string[] postValues = new string[]
                          {
                                LoginInfo.CurrentUser.id,"1","100"
                          };

            string postBody = FunctionHelp.f_get_postbody(postNames, postValues);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, postBody, postTime);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string data = JsonConvert.SerializeObject(res.data);
                    PageList myPage = JsonConvert.DeserializeObject<PageList>(data);
                    data = JsonConvert.SerializeObject(myPage.data);
                    Doctors = JsonConvert.DeserializeObject<AuditInfo[]>(data);
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取医生失败！" + e.Message);
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return "";
            }
            return "";
        }
    }
}
