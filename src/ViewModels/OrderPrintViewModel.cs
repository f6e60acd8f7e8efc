/*
 * Loads one order by OId from the order-detail endpoint and keeps the raw reply in OrderUpdate. It
 * copies that reply into the editable OrderSaveTmp, which the view binds to. RefVM must run first
 * on each load: it resets arrays and labels, awaits GetDetail, builds the return-type label, and
 * only then clears RecoverFlag so SetMat starts acting. GetDetail sorts each project's position
 * codes into the jtB0 or jtB1 buckets keyed "AB" and "CD", compresses some lists into ranges with
 * LgDis and LgDis0, and builds the Jt0Mate and Jt1Mate material arrays. CollectMate, SetMat,
 * SetJtB and SetkqFlag then edit those arrays, the buckets and the serialized kqFlag table, and
 * the escape command and loading timer close the hosting window.
 */
using ImTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// Most state sits in properties that call SetProperty, so bound controls refresh on
    /// assignment. Jt0Mate, Jt1Mate, OId, OpenWin and the public fields raise no change
    /// notification.
    /// </summary>
    class OrderPrintViewModel : BindableBase
    {
        public int MyWidth;
        public ICommand MyChange { get; set; }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyImg { get; set; }
        public event JtSetDelegate JtSet;

        /// <summary>
        /// Only seeds defaults and makes no network call, so _OId is just stored until RefVM runs.
        /// Both bucket dictionaries must start with the "AB" and "CD" keys, because GetDetail
        /// indexes them with exactly those two keys and never adds any. The two display lists start
        /// with two empty strings so both slots exist before any data arrives.
        /// </summary>
        public OrderPrintViewModel(string _OId)
        {
            TaskIdx = -1;
            Loading = 0;
            // UserType is read once from the current login; RefVM shows the import option only
            // when it is not "1".
            UserType = LoginInfo.CurrentUser.user_type;
            OpenWin = 0;
            RetIndex = 1;
            IsDesign = 0;
            RetShow = 0;
            RetFlag = "0";
            // TaskDate holds today's local date as a four-digit year, month and day joined by
            // hyphens.
            TaskDate = DateTime.Now.ToString("yyyy-MM-dd");
            TaskTime = "最近获取时间：";
            Progress = "";
            AllNum = 0;
            LastOId = "0";
            OId = _OId;
            // jtB1 collects the codes of type "2" projects and jtB0 those of every other type,
            // each split into an "AB" and a "CD" list.
            jtB1 = new Dictionary<string, System.Collections.ArrayList>()
            {
                { "AB", new System.Collections.ArrayList() },
                { "CD", new System.Collections.ArrayList() }
            };
            jtB0 = new Dictionary<string, System.Collections.ArrayList>()
            {
                { "AB", new System.Collections.ArrayList() },
                { "CD", new System.Collections.ArrayList() }
            };
            JtB0Dis = new List<string> { "", "" };
            JtB1Dis = new List<string> { "", "" };
            // MyEscape is the only command wired here; it closes whichever page is attached.
            MyEscape = new DelegateCommand<object>(OnEscape);
        }

        /**
         * 页面加载-初始化参数
         */
        public async Task<string> RefVM()
        {
            // Each call starts from a fresh OrderSubmit. GetDetail keeps its clinic_id of "0" when
            // the order carries no user, so that value is the fallback.
            ProjectFlag = 1;
            ClinicIdx = 0;
            OrderSaveTmp = new OrderSubmit();
            OrderSaveTmp.clinic_id = "0";
            Jt0Projects = new Project[0];
            Jt1Projects = new Project[0];
            Jt0Mate = new Material[0];
            Jt1Mate = new Material[0];
            Jt1Demand = new Material[0];
            Jt0Demand = new Material[0];
            // These labels are reset on every load. GetDetail switches CateName only while it
            // still equals "固定修复", so this reset lets the switch happen again on a reload.
            SelName = "清 空";
            CateName = "固定修复";
            Designor = "待指定";

            // GetDetail reports a failed request through ErrMsg and returns an empty string on
            // both of its paths. The OrderUpdate null check below is what stops this method when
            // no order has been loaded.
            string strErr = await GetDetail();
            if (strErr != "")
            {
                return strErr;
            }
            else if (OrderUpdate == null)
            {
                return strErr;
            }

            // ShowImport is 1 only for fid "12" combined with a user type other than "1"; every
            // other case hides it.
            if (OrderUpdate.fid == "12" && UserType != "1")
            {
                ShowImport = 1;
            }
            else
            {
                ShowImport = 0;
            }

            // Runs after GetDetail has copied the order's color, so a blank color is shown as "无".
            if (string.IsNullOrEmpty(OrderSaveTmp.color))
            {
                OrderSaveTmp.color = "无";
            }
            // OrderSave is set only when it is still null. A later reload keeps pointing at the
            // older object unless GetClinic reassigns it, and SortPos reads OrderSave in
            // preference to OrderSaveTmp.
            if (OrderSave == null)
            {
                OrderSave = OrderSaveTmp;
            }
            // Only the exact value "0" counts as the first branch; any other is_return, including
            // null, sets RetFlag to "1".
            if (OrderUpdate.is_return == "0")
            {
                RetType = "正做件";
                RetFlag = "0";
            }
            else
            {
                RetType = "返工件";
                RetFlag = "1";
            }

            // For example, is_return "0" with type "1" gives "(正做件—全流程)"; any type other than "1"
            // gives the "仅设计" suffix.
            RetType = "(" + RetType + "—" + (OrderUpdate.type == "1" ? "全流程" : "仅设计") + ")";
            // Clearing RecoverFlag last means SetMat stays inert until a load reaches this point,
            // including when this method returned early above.
            RecoverFlag = 0;

            return "";
        }
        /// <summary>
        /// Fetches a second order's detail, passing the is_return value as the order id. It returns
        /// the first file_pro path with every "list" replaced by "list2", so a/list/b.jpg becomes
        /// a/list2/b.jpg. It returns an empty string when the reply fails, has no file_pro entries,
        /// or the first path is empty. Any exception is swallowed, so the caller gets an empty
        /// string in that case too.
        /// </summary>
        public async Task<string> GetRawPic(string is_return)
        {
            string MyPic = "";
            string apiPath = "/api/order/getDetail";
            int submitTimeout = 30;
            string[] keys = new string[] { "id", "type" };
            string[] values = new string[] { is_return, "1" };
            string body = FunctionHelp.f_get_postbody(keys, values);
            Result myres = null;
            try
            {
                myres = HttpValid.HttpPost(apiPath, LoginInfo.CurrentUser.post_token, body, submitTimeout);
                if (myres != null && FunctionHelp.CheckOnLine(myres.code))
                {
                    var json = JsonConvert.SerializeObject(myres.data);
                    OrderDet saveData = JsonConvert.DeserializeObject<OrderDet>(json);
                    if (saveData.file_pro != null && saveData.file_pro.Length > 0 && saveData.file_pro[0].filepath != "")
                    {
                        MyPic = saveData.file_pro[0].filepath.Replace("list", "list2");
                    }
                }
            }
            catch (Exception)
            {
            }
            return MyPic;
        }

        /**
         * 加载订单详情
         */
        public async Task<string> GetDetail()
        {
            // Clears ErrMsg so an error from an earlier call is not shown after this one.
            ErrMsg = "";
            HttpValid.Init();
            string apiPath = "/api/order/getDetail";
            int submitTimeout = 30;
            string[] keys = new string[] { "id", "type" };
            // The body is the same id/type pair GetRawPic sends, here with this window's OId.
            string[] values = new string[] { OId.ToString(), "1" };
            string body = FunctionHelp.f_get_postbody(keys, values);
            Result myres;
            try
            {
                myres = HttpValid.HttpPost(apiPath, LoginInfo.CurrentUser.post_token, body, submitTimeout);
                if (myres != null && FunctionHelp.CheckOnLine(myres.code))
                {
                    var json = JsonConvert.SerializeObject(myres.data);
                    // Each successful call deserializes a new OrderDet, so the operator-name edit
                    // below applies once per load rather than piling up.
                    OrderUpdate = JsonConvert.DeserializeObject<OrderDet>(json);
                    // A blank sid becomes "0" before it is copied into OrderSaveTmp.
                    if (string.IsNullOrEmpty(OrderUpdate.sid))
                    {
                        OrderUpdate.sid = "0";
                    }
                    MyUserInfo = OrderUpdate.user;
                    MyDesInfo = OrderUpdate.design;
                    MyFactory = OrderUpdate.factory;
                    MyOperator = OrderUpdate.operater;
                    if (MyOperator != null)
                    {
                        // A name X with mobile Y becomes "X(Y)"; a null operator is skipped.
                        MyOperator.name += "(" + MyOperator.mobile + ")";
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


                    // Both row flags are reset to 0 on each load. SortPos merges codes only for a
                    // row whose flag is "1", and SetkqFlag replaces this table later.
                    Hashtable kqFlagHt = new Hashtable();
                    kqFlagHt.Add("AB", 0);
                    kqFlagHt.Add("CD", 0);
                    OrderSaveTmp.kqFlagHt = FunctionHelp.SerializeObject(kqFlagHt);

                    Material[] jt0Mat = null, jt1Mat = null;
                    // The lengths are taken before the loop. A material array that started empty
                    // is filled with the entries built below. One that already had entries is left
                    // as it was, and the built entries are dropped.
                    int mate1Len = OrderSaveTmp.jt1Mate == null ? 0 : OrderSaveTmp.jt1Mate.Length;
                    int mate0Len = OrderSaveTmp.jt0Mate == null ? 0 : OrderSaveTmp.jt0Mate.Length;
                    Dictionary<string, System.Collections.ArrayList> jtB = null;
                    // width works only as a marker: it becomes 290 once any type "2" project is
                    // seen, and the check after the loop reads it.
                    int width = 350;
                    // A null project list throws here, and the catch below turns that into an
                    // error result.
                    foreach (var p in OrderSaveTmp.project)
                    {
                        if (p.type == "2")
                        {
                            // jt1Mat is reread from OrderSaveTmp on each pass. Accumulation across
                            // projects therefore works only because the end of the previous pass
                            // stored the grown array back when mate1Len was 0.
                            jtB = jtB1;
                            jt1Mat = OrderSaveTmp.jt1Mate;
                            // The switch happens at most once per load, on the first type "2"
                            // project.
                            if (CateName == "固定修复")
                                CateName = "种植修复";
                            width = 290;
                        }
                        else
                        {
                            jtB = jtB0;
                            jt0Mat = OrderSaveTmp.jt0Mate;
                            // SystemXh takes the first non-empty system_zz found among projects
                            // whose type is not "2".
                            if (!string.IsNullOrEmpty(p.system_zz) && string.IsNullOrEmpty(SystemXh))
                                SystemXh = p.system_zz;
                        }
                        // The Append calls below need a non-null source array.
                        if (jt0Mat == null)
                            jt0Mat = new Material[0];
                        if (jt1Mat == null)
                            jt1Mat = new Material[0];
                        // Any chi_type other than "1" or "0", including null or empty, sends the
                        // tooth list through LgDis, which may rewrite it into ranges.
                        if (p.chi_type != "1" && p.chi_type != "0")
                            p.tooth = LgDis(p.tooth);
                        foreach (string mySel in FunctionHelp.f_split(p.tooth, ","))
                        {
                            // The bucket is chosen by the first character only. "B3" goes to "AB",
                            // "C2" to "CD", and a range such as "A2-B2" to "AB".
                            string sel = ("AB".IndexOf(mySel.Substring(0, 1)) == -1 ? "CD" : "AB");
                            // An ArrayList accepts duplicates, so this check keeps each code once
                            // per bucket even when several projects name it.
                            if (!jtB[sel].Contains(mySel))
                            {
                                jtB[sel].Add(mySel);
                            }
                        }
                        // The default is "2" when a "-" appears after the first character, as in
                        // "A1-A3", and "1" otherwise.
                        if (string.IsNullOrEmpty(p.chi_type))
                            p.chi_type = p.tooth.IndexOf("-") > 0 ? "2" : "1";
                        if (p.type == "2")
                        {
                            // int.Parse throws on a non-numeric num; the whole load then ends in
                            // the catch below. Pos is built by FunctionHelp.lgDis from the tooth
                            // list and the project type.
                            jt1Mat = jt1Mat.Append(new Material()
                            {
                                id = p.pid,
                                uniid = "pro" + p.id,
                                proid = p.id,
                                Pos = FunctionHelp.lgDis(p.tooth, p.type),
                                GoodsName = p.title,
                                GoodsNum = int.Parse(p.num),
                                chi_type = p.chi_type,
                                JtPlat = p.system_zz,
                                JtModel = p.system_xh,
                                exclude = p.exclude,
                                is_compensate = "0"
                            }).ToArray();
                        }
                        else
                        {
                            jt0Mat = jt0Mat.Append(new Material()
                            {
                                id = p.pid,
                                uniid = "pro" + p.id,
                                proid = p.id,
                                Pos = FunctionHelp.lgDis(p.tooth, p.type),
                                GoodsName = p.title,
                                GoodsNum = int.Parse(p.num),
                                chi_type = p.chi_type,
                                JtPlat = p.system_zz,
                                JtModel = p.system_xh,
                                exclude = p.exclude,
                                is_compensate = "0"
                            }).ToArray();
                        }
                        // jtB already refers to this field's dictionary, so this assignment keeps
                        // the same buckets.
                        if (p.type == "2")
                        {
                            jtB1 = jtB;
                            if (mate1Len == 0)
                                OrderSaveTmp.jt1Mate = jt1Mat;
                        }
                        else
                        {
                            jtB0 = jtB;
                            if (mate0Len == 0)
                                OrderSaveTmp.jt0Mate = jt0Mat;
                        }
                    }

                    // When any type "2" project exists, SystemXh is cleared even if an earlier
                    // project had set it.
                    if (width == 290 && !string.IsNullOrEmpty(SystemXh))
                    {
                        SystemXh = "";
                    }

                    // toothes holds the serialized jtB0 and jtB1, in that order, separated by a
                    // semicolon.
                    OrderSaveTmp.toothes = FunctionHelp.SerializeObject(jtB0) + ";" + FunctionHelp.SerializeObject(jtB1);

                    OrderSaveTmp.cate_name = orderUpdate.pro_types;
                    OrderSaveTmp.file_cbct = orderUpdate.file_cbct;
                    OrderSaveTmp.file_ds = orderUpdate.file_ds;
                    OrderSaveTmp.file_ks = orderUpdate.file_ks;
                    OrderSaveTmp.file_bs = orderUpdate.file_bs;
                    OrderSaveTmp.color = orderUpdate.color;
                    OrderSaveTmp.clinic_name = orderUpdate.user?.nick_name ?? "";

                    if (OrderUpdate.file_pro != null && OrderUpdate.file_pro.Length > 0 && OrderUpdate.file_pro[0].filepath != "")
                    {
                        MyPic = OrderUpdate.file_pro[0].filepath.Replace("list", "list2");
                    }
                    // Only for fid "12": a return order without its own image borrows one through
                    // GetRawPic. A path that FunctionHelp.CheckServerFile rejects is then cleared,
                    // so the view sees an empty MyPic.
                    if (OrderUpdate.fid == "12")
                    {
                        if (MyPic == "" && OrderUpdate.is_return != "0")
                        {
                            MyPic = await GetRawPic(OrderUpdate.is_return);
                        }
                        if (!string.IsNullOrEmpty(MyPic) && !FunctionHelp.CheckServerFile(MyPic))
                        {
                            MyPic = "";
                        }
                    }

                    // Publishes the arrays built above. These two properties raise no change
                    // notification, so the display lists assigned next are what announce the
                    // change.
                    Jt0Mate = OrderSaveTmp.jt0Mate;
                    Jt1Mate = OrderSaveTmp.jt1Mate;
                    // Each list holds the "AB" codes and then the "CD" codes, joined with commas
                    // by FunctionHelp.ArrToStr.
                    JtB0Dis = new List<string> {
                        FunctionHelp.ArrToStr(jtB0["AB"], ","),
                        FunctionHelp.ArrToStr(jtB0["CD"], ",")
                    };
                    JtB1Dis = new List<string> {
                        FunctionHelp.ArrToStr(jtB1["AB"], ","),
                        FunctionHelp.ArrToStr(jtB1["CD"], ",")
                    };

                    // These conversions come last because everything above reads the raw codes.
                    // After this point, OrderSaveTmp.patient_sex and type hold display labels
                    // rather than codes.
                    OrderSaveTmp.status = orderUpdate.status;
                    OrderSaveTmp.illegal_design = orderUpdate.illegal_design;
                    // Only "1" maps to "男"; any other value, including an empty one, maps to "女".
                    OrderSaveTmp.patient_sex = OrderSaveTmp.patient_sex == "1" ? "男" : "女";
                    OrderSaveTmp.type = OrderSaveTmp.type == "1" ? "全流程" : "仅设计";
                }
            }
            catch (Exception e)
            {
                // A thrown exception becomes an error result whose message carries the exception
                // text.
                myres = Result.Error("取订单详情失败！" + e.Message);
            }
            // A code of 0 moves the result message into ErrMsg.
            if (myres.code == 0)
            {
                ErrMsg = myres.msg;
                return "";
            }

            return "";
        }

        /// <summary>
        /// Closes myPage2 when myPage is null and myPage otherwise; with neither attached, this
        /// throws a NullReferenceException.
        /// </summary>
        private void OnEscape(object cmdParams)
        {
            if (myPage == null)
            {
                myPage2.Close();
            }
            else
            {
                myPage.Close();
            }
        }

        public CateGory[] MyCat { get; set; }
        private Project[] Jt0Projects { get; set; }
        private Project[] Jt1Projects { get; set; }

        public Material[] Jt0Mate { get; set; }
        /// <summary>
        /// The backing field is public, so writing it directly skips the change notification that
        /// Jt0Demand raises; jt1Demand is the same.
        /// </summary>
        public Material[] jt0Demand;

        public Material[] Jt0Demand
        {
            get { return jt0Demand; }
            set { SetProperty(ref jt0Demand, value); }
        }

        public Material[] Jt1Mate { get; set; }
        public Material[] jt1Demand;

        public Material[] Jt1Demand
        {
            get { return jt1Demand; }
            set { SetProperty(ref jt1Demand, value); }
        }

        private string progress;

        public string Progress
        {
            get { return progress; }
            set { SetProperty(ref progress, value); }
        }

        private string taskTime;

        public string TaskTime
        {
            get { return taskTime; }
            set { SetProperty(ref taskTime, value); }
        }

        private int showImport;

        public int ShowImport
        {
            get { return showImport; }
            set { SetProperty(ref showImport, value); }
        }

        /// <summary>
        /// LoadingTimer_Tick stops this timer and detaches itself from it once loading is no longer
        /// 1.
        /// </summary>
        public DispatcherTimer loadingTimer = new DispatcherTimer();

        private string nopicsm;

        public string NoPicsm
        {
            get { return nopicsm; }
            set { SetProperty(ref nopicsm, value); }
        }

        private string myPic;

        public string MyPic
        {
            get { return myPic; }
            set { SetProperty(ref myPic, value); }
        }

        private string detailType;

        public string DetailType
        {
            get { return detailType; }
            set { SetProperty(ref detailType, value); }
        }

        private string retFlag;

        public string RetFlag
        {
            get { return retFlag; }
            set { SetProperty(ref retFlag, value); }
        }

        private string retType;

        public string RetType
        {
            get { return retType; }
            set { SetProperty(ref retType, value); }
        }

        private string systemxh;

        public string SystemXh
        {
            get { return systemxh; }
            set { SetProperty(ref systemxh, value); }
        }

        private string userType;

        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }

        private int retShow;

        public int RetShow
        {
            get { return retShow; }
            set { SetProperty(ref retShow, value); }
        }

        private int loading;

        public int Loading
        {
            get { return loading; }
            set { SetProperty(ref loading, value); }
        }

        private Log[] logs;

        public Log[] Logs
        {
            get { return logs; }
            set { SetProperty(ref logs, value); }
        }

        private Factory myFactory;

        public Factory MyFactory
        {
            get { return myFactory; }
            set { SetProperty(ref myFactory, value); }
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

        private string Return_reason3;
        private string Return_reason2;
        private string Return_reason1;
        private string return_reason;

        public string Return_reason
        {
            get { return return_reason; }
            set { SetProperty(ref return_reason, value); }
        }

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

        private int clinic_idx;

        public int ClinicIdx
        {
            get { return clinic_idx; }
            set { SetProperty(ref clinic_idx, value); }
        }

        private int allNum;

        public int AllNum
        {
            get { return allNum; }
            set { SetProperty(ref allNum, value); }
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
        private string punishCause;

        public string PunishCause
        {
            get { return punishCause; }
            set { SetProperty(ref punishCause, value); }
        }

        private string punishResult;

        public string PunishResult
        {
            get { return punishResult; }
            set { SetProperty(ref punishResult, value); }
        }

        private string punishContent;

        public string PunishContent
        {
            get { return punishContent; }
            set { SetProperty(ref punishContent, value); }
        }

        private string punishMoney;

        public string PunishMoney
        {
            get { return punishMoney; }
            set { SetProperty(ref punishMoney, value); }
        }

        private List<string> jtB0Dis;

        public List<string> JtB0Dis
        {
            get { return jtB0Dis; }
            set { SetProperty(ref jtB0Dis, value); }
        }

        private List<string> jtB1Dis;

        public List<string> JtB1Dis
        {
            get { return jtB1Dis; }
            set { SetProperty(ref jtB1Dis, value); }
        }

        public Dictionary<string, System.Collections.ArrayList> jtB1;
        public Dictionary<string, System.Collections.ArrayList> jtB0;
        public TextBlock lastT;
        public string OId { get; set; }
        /// <summary>
        /// LastOId starts at "0" in the constructor.
        /// </summary>
        public string LastOId { get; set; }

        private int projectFlag;

        public int ProjectFlag
        {
            get { return projectFlag; }
            set { SetProperty(ref projectFlag, value); }
        }

        private int RetIndex;
        private OrderSubmit orderSaveTmp;

        public OrderSubmit OrderSaveTmp
        {
            get { return orderSaveTmp; }
            set { SetProperty(ref orderSaveTmp, value); }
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

        private AuditInfo[] clinics;

        public AuditInfo[] Clinics
        {
            get { return clinics; }
            set { SetProperty(ref clinics, value); }
        }

        private IdName[] tasks;

        public IdName[] Tasks
        {
            get { return tasks; }
            set { SetProperty(ref tasks, value); }
        }

        private int taskIdx;

        public int TaskIdx
        {
            get { return taskIdx; }
            set { SetProperty(ref taskIdx, value); }
        }

        private UserInfo[] auditors;

        public UserInfo[] Auditors
        {
            get { return auditors; }
            set { SetProperty(ref auditors, value); }
        }

        /// <summary>
        /// TaskDate is set only in the constructor.
        /// </summary>
        private string TaskDate;
        /// <summary>
        /// OnEscape closes whichever of these two pages is set, and LoadingTimer_Tick uses myPage.
        /// </summary>
        public OrderPrint myPage;
        public OrderPrint2 myPage2;

        /// <summary>
        /// Grows a run of consecutive codes around first and removes every code it uses from myarr,
        /// so the caller can see what is left. It walks down in first's area to index 1 and up to
        /// 8. It crosses into the paired area (A with B, C with D) only after the walk down reaches
        /// 1. With [A2,A1,B1,B2] and first "A2" it removes all four and returns "A2-B2"; with
        /// [A1,A2,A3] and first "A1" it returns "A3-A1". When no other code joins first, it returns
        /// range unchanged.
        /// </summary>
        public string LgDis0(string range, ref System.Collections.ArrayList myarr, string first)
        {
            int start = 0;
            int stop = 0;
            int reachMid = 0;
            string area = first.Substring(0, 1);
            string crossArea = "";
            int i = int.Parse(first.Substring(1, 1));
            // First walk: remove the current code and step down while the next lower code in the
            // same area is present, stopping at index 1 or at the first gap.
            while (true)
            {
                myarr.Remove(area + i);
                if (i == 1)
                    break;
                if (!myarr.Contains(area + (i - 1)))
                    break;
                i--;
            }
            // Reaching index 1 is the only way the run may continue into the paired area.
            if (i == 1)
                reachMid = 1;
            // For B and D the run continues in A or C from index 1 upward, and that far end
            // becomes start. If the paired area has no index-1 code, crossArea is cleared and
            // start falls back to index 1 of the own area.
            if (area == "B" || area == "D")
            {
                if (reachMid == 1)
                {
                    crossArea = area == "B" ? "A" : "C";
                    i = 0;
                    while (true)
                    {
                        myarr.Remove(crossArea + i);
                        if (i == 8)
                            break;
                        if (!myarr.Contains(crossArea + (i + 1)))
                            break;
                        i++;
                    }
                    if (i == 0)
                    {
                        crossArea = "";
                        i = 1;
                    }
                }
            }
            start = i;
            // Second walk restarts at first's digit and climbs to 8. Removing first again does
            // nothing, because ArrayList.Remove ignores an absent item.
            i = int.Parse(first.Substring(1, 1));
            while (true)
            {
                myarr.Remove(area + i);
                if (i == 8)
                    break;
                if (!myarr.Contains(area + (i + 1)))
                    break;
                i++;
            }
            // For A and C the upward end becomes start, and the cross walk into B or D sets stop;
            // for B and D, stop is the upward end in the own area.
            if (area == "A" || area == "C")
            {
                if (reachMid == 1)
                {
                    start = i;
                    crossArea = area == "A" ? "B" : "D";
                    i = 0;
                    while (true)
                    {
                        myarr.Remove(crossArea + i);
                        if (i == 8)
                            break;
                        if (!myarr.Contains(crossArea + (i + 1)))
                            break;
                        i++;
                    }
                    if (i == 0)
                    {
                        crossArea = "";
                        i = 1;
                    }
                }
            }
            stop = i;
            // otherArea is the area of start's side: the paired area when the run crossed, the own
            // area otherwise.
            string otherArea = crossArea == "" ? area : crossArea;
            // Matching ends mean only first was found, so the caller's text is kept.
            if (otherArea + start == area + stop)
                return range;
            // The A or C side is written first, as in "A2-B2", and the B or D side last, as in
            // "A1-B2".
            if (area == "A" || area == "C")
                return area + start + "-" + otherArea + stop;
            return otherArea + start + "-" + area + stop;
        }

        /// <summary>
        /// Compresses a comma list of codes into ranges. Text that already has a "-" or has no
        /// comma is returned as is, for example "A1-A3" or "B2". Otherwise LgDis0 runs from the
        /// first code. If it forms a range, each item FunctionHelp.splitA yields for that range is
        /// cut out of range, and any remainder goes in front of the range. One more range may then
        /// be formed from the last remaining code.
        /// </summary>
        public string LgDis(string range)
        {
            if (range.IndexOf("-") >= 0 || range.IndexOf(",") < 0)
                return range;
            System.Collections.ArrayList posArr = FunctionHelp.f_split(range, ",");
            // posArr is passed by reference, so after this call it holds only the codes LgDis0 did
            // not consume.
            string result = LgDis0(range, ref posArr, posArr[0].ToString());
            string upper, lower;
            if (result.IndexOf("-") >= 0)
            {
                foreach (string item in FunctionHelp.splitA(result))
                {
                    // All three Replace forms run so the item is removed whether it sits in the
                    // middle, at the start, or stands alone.
                    range = range.Replace("," + item, "").Replace(item + ",", "").Replace(item, "");
                }
                result = (range == "" ? "" : range + ",") + result;
            }
            upper = "";
            lower = "";
            if (range != "")
            {
                // posArr is rebuilt from the leftover text before the second pass.
                posArr = FunctionHelp.f_split(range, ",");
                string firstPos = posArr[0].ToString();
                // The upper pass runs when result mentions A or B and either the first leftover
                // contains C or result mentions D. It starts from the last leftover code, and its
                // output is kept only if it is a range.
                if (result.IndexOf("A") >= 0 || result.IndexOf("B") >= 0)
                {
                    if (firstPos.IndexOf("C") >= 0 || result.IndexOf("D") >= 0)
                    {
                        upper = LgDis0(range, ref posArr, posArr[posArr.Count - 1].ToString());
                        if (upper.IndexOf("-") < 0)
                            upper = "";
                    }
                }
                // Skipped when the upper pass consumed every leftover. The lower pass applies the
                // mirrored test and also starts from the last remaining code.
                if (posArr.Count > 0)
                {
                    if (result.IndexOf("C") >= 0 || result.IndexOf("D") >= 0)
                    {
                        if (firstPos.IndexOf("A") >= 0 || result.IndexOf("B") >= 0)
                        {
                            lower = LgDis0(range, ref posArr, posArr[posArr.Count - 1].ToString());
                            if (lower.IndexOf("-") < 0)
                                lower = "";
                        }
                    }
                }
            }
            // The codes of any extra range are cut out of result, and the ranges are appended
            // after a comma.
            if (upper != "" || lower != "")
            {
                foreach (string item in FunctionHelp.splitA(upper))
                {
                    result = result.Replace("," + item, "").Replace(item + ",", "").Replace(item, "");
                }
                foreach (string item in FunctionHelp.splitA(lower))
                {
                    result = result.Replace("," + item, "").Replace(item + ",", "").Replace(item, "");
                }
                return result + (upper == "" ? "" : "," + upper) + (lower == "" ? "" : "," + lower);
            }
            return result;
        }

        /// <summary>
        /// Replaces the bucket reference for type "2" when flag is 1 and for the other bucket
        /// otherwise. toothes and the display lists are not rebuilt here.
        /// </summary>
        public void SetJtB(int flag, Dictionary<string, System.Collections.ArrayList> jtB)
        {
            if (flag == 1)
                this.jtB1 = jtB;
            else
                this.jtB0 = jtB;
        }

        /// <summary>
        /// Edits the material list picked by jtValue ("1" for Jt1Mate, anything else for Jt0Mate).
        /// add 1 places a code, add 0 takes one out, and add 2 groups a code under a matching
        /// product. The edited array is always written back, because Append and Remove return new
        /// arrays.
        /// </summary>
        public void CollectMate(int add, string jtValue, string id, string pos, string goodsName, string jtPlat, string jtModel)
        {
            Material[] jtMat = null;
            if (jtValue == "1")
                jtMat = Jt1Mate;
            else
                jtMat = Jt0Mate;
            // This is a substring match, so "A1" also finds a material whose Pos is "A1,A2" or
            // contains "A1" inside a longer code.
            Material jtM = jtMat.FindFirst(item => item.Pos.IndexOf(pos) >= 0);
            if (add == 1 && jtM == null)
            {
                // When a code is added and materials exist, it joins the first material's Pos in
                // place, for example "A1" plus "A3" gives "A1,A3"; a new material is created only
                // when the list is empty.
                if (jtMat.Length > 0)
                {
                    jtMat[0].Pos = jtMat[0].Pos + "," + pos;
                }
                else
                {
                    jtMat = jtMat.Append(new Material()
                    {
                        id = id,
                        proid = id,
                        Pos = pos,
                        GoodsName = goodsName,
                        JtPlat = jtPlat,
                        JtModel = jtModel,
                        exclude = "",
                        is_compensate = "0"
                    });
                }
            }
            // The matched material is taken out of the array. If its Pos held more than this code,
            // the code is stripped and the material is re-added at the end, so "A1,A2" without
            // "A2" comes back as "A1". An exact match is dropped entirely.
            if (add == 0 && jtM != null)
            {
                jtMat = jtMat.Remove(jtM);
                if (jtM.Pos != pos)
                {
                    jtM.Pos = jtM.Pos.Replace("," + pos, "").Replace(pos + ",", "");
                    jtMat = jtMat.Append(jtM);
                }
            }
            // add 2 ignores the substring match above and looks for the same product, platform and
            // model. If one is found, the code is appended to its Pos; otherwise a new material
            // without a proid is added.
            if (add == 2)
            {
                jtM = jtMat.FindFirst(item => item.GoodsName == goodsName && item.JtPlat == jtPlat && item.JtModel == jtModel);
                if (jtM != null)
                {
                    jtM.Pos = jtM.Pos + "," + pos;
                }
                else
                {
                    jtMat = jtMat.Append(new Material()
                    {
                        id = id,
                        Pos = pos,
                        GoodsName = goodsName,
                        JtPlat = jtPlat,
                        JtModel = jtModel,
                        exclude = "",
                        is_compensate = "0"
                    });
                }
            }
            if (jtValue == "1")
                Jt1Mate = jtMat;
            else
                Jt0Mate = jtMat;
        }

        /// <summary>
        /// Sorts comma-separated codes by their first two characters. When either row flag in the
        /// kqFlag table is "1", pairs of codes containing "1" in that row are merged into one
        /// range.
        /// </summary>
        private string SortPos(string pos)
        {
            if (string.IsNullOrEmpty(pos))
            {
                return pos;
            }
            var posSet = pos.Split(',');
            // Sorting on the first two characters orders codes by area letter and then by digit.
            posSet = posSet.OrderBy(i => i.Substring(0, 2)).ToArray();
            // The table on OrderSave takes precedence over the one on OrderSaveTmp whenever
            // OrderSave exists.
            Hashtable kqFlag = FunctionHelp.JsonToModel<Hashtable>(OrderSaveTmp.kqFlagHt);
            if (OrderSave != null)
            {
                kqFlag = FunctionHelp.JsonToModel<Hashtable>(OrderSave.kqFlagHt);
            }
            if (kqFlag["AB"].ToString() == "1" || kqFlag["CD"].ToString() == "1")
            {
                string kqRow = "AB", area = null;
                Hashtable tmpKqFlag = new Hashtable();
                string[] strings = new string[2];
                // foreach keeps walking the array it began with, because Remove returns a new
                // array and does not change that one.
                foreach (string v in posSet)
                {
                    // Only codes containing the character "1" take part in merging.
                    if (v.IndexOf("1") >= 0)
                    {
                        area = v.ToString().Substring(0, 1);
                        if (kqRow == "AB")
                        {
                            // The row switches from "AB" to "CD" at the first C or D code and
                            // never switches back; the pending entry is discarded at that point.
                            if (area == "C" || area == "D")
                            {
                                kqRow = "CD";
                                tmpKqFlag = new Hashtable();
                            }
                        }
                        if (kqFlag[kqRow].ToString() == "1")
                        {
                            // The first matching code of a row is held back and removed from
                            // posSet until a partner arrives.
                            if (!tmpKqFlag.Contains(kqRow))
                            {
                                tmpKqFlag.Add(kqRow, v);
                                posSet = posSet.Remove(v);
                            }
                            else
                            {
                                // Each side is reduced to one endpoint: a range whose first index
                                // is 1 keeps its second endpoint, otherwise its first two
                                // characters are kept. For example, "A1" and "B1" merge into
                                // "A1-B1", and "A1-A4" with "B1" gives "A4-B1".
                                string areaTemp = tmpKqFlag[kqRow].ToString();
                                if (areaTemp.IndexOf("-") > 0)
                                    areaTemp = (areaTemp.Substring(1, 1) == "1" ? areaTemp.Substring(3, 2) : areaTemp.Substring(0, 2));
                                tmpKqFlag[kqRow] = areaTemp;
                                areaTemp = v.ToString();
                                if (areaTemp.IndexOf("-") > 0)
                                    areaTemp = (areaTemp.Substring(1, 1) == "1" ? areaTemp.Substring(3, 2) : areaTemp.Substring(0, 2));
                                tmpKqFlag[kqRow] = tmpKqFlag[kqRow] + "-" + areaTemp;
                                posSet = posSet.Remove(v);
                                // strings[0] holds the merged "AB" row and strings[1] the merged
                                // "CD" row.
                                if (kqRow == "CD")
                                    strings[1] = tmpKqFlag[kqRow].ToString();
                                else
                                    strings[0] = tmpKqFlag[kqRow].ToString();
                            }
                        }
                    }
                }
                // Merged ranges are added back and the whole set is sorted again on the first two
                // characters.
                foreach (string v in strings)
                {
                    if (!string.IsNullOrWhiteSpace(v))
                    {
                        posSet = posSet.Append(v);
                    }
                }
                posSet = posSet.OrderBy(i => i.Substring(0, 2)).ToArray();
            }
            pos = string.Join(",", posSet); //数组变字符串
            return pos;
        }

        /// <summary>
        /// Assigns a product to the material holding code pos, using Jt0Mate for jtValue "0" and
        /// Jt1Mate otherwise. It does nothing while RecoverFlag is 1, which lasts until RefVM
        /// finishes a load.
        /// </summary>
        public void SetMat(string pos, string jtValue, string id, string goodsName, string jtPlat, string jtModel)
        {
            if (RecoverFlag == 1)
                return;
            Material[] jtMat = null;
            if (jtValue == "0")
                jtMat = Jt0Mate;
            else
                jtMat = Jt1Mate;
            foreach (Material mate in jtMat)
            {
                // pos must be at least two characters: an area letter and then a digit.
                // FunctionHelp.checkIns gets the letter, the material's Pos and the digit twice.
                // Its result is used as an index into Pos split on commas, with "-1" meaning no
                // match.
                string idx = FunctionHelp.checkIns(pos.Substring(0, 1), mate.Pos, int.Parse(pos.Substring(1, 1)), int.Parse(pos.Substring(1, 1)));
                if ("-1" != idx)
                {
                    // A material with no product yet, or one that holds exactly this code, is
                    // overwritten in place.
                    if (mate.GoodsName == "" || mate.Pos == pos)
                    {
                        mate.id = id;
                        mate.GoodsName = goodsName;
                        mate.JtPlat = jtPlat;
                        mate.JtModel = jtModel;
                        return;
                    }
                    // The code already belongs to the same product, platform and model, so nothing
                    // changes.
                    if (mate.GoodsName == goodsName && mate.JtPlat == jtPlat && mate.JtModel == jtModel)
                    {
                        return;
                    }
                    // Otherwise the code is cut out of this material's Pos. CollectMate mode 2
                    // then files it under a material with the same product or under a new one, and
                    // the scan stops after this first material that holds the code.
                    var posArr = FunctionHelp.f_split(mate.Pos, ",");
                    posArr.RemoveAt(int.Parse(idx));
                    mate.Pos = string.Join(",", (string[])posArr.ToArray(typeof(string)));
                    CollectMate(2, jtValue, id, pos, goodsName, jtPlat, jtModel);
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the same serialized table to both OrderSaveTmp and, when present, OrderSave. This
        /// keeps SortPos consistent, since it prefers the copy on OrderSave.
        /// </summary>
        public void SetkqFlag(Hashtable kqFlag, string jtValue)
        {
            OrderSaveTmp.kqFlagHt = FunctionHelp.SerializeObject(kqFlag);
            if (OrderSave != null)
                OrderSave.kqFlagHt = FunctionHelp.SerializeObject(kqFlag);
        }

        public DelegateCommand<object> MyEscape { get; set; }

        /// <summary>
        /// Counts codes in a comma list. A single code counts 1, a range within one area counts
        /// both ends inclusive, and a range across areas adds its two indexes. "A1,A2-A4,A2-B3"
        /// gives 1 + 3 + 5 = 9. Only the second character of each endpoint is read as its index.
        /// </summary>
        private int ComputeNum(string _val)
        {
            int totalNum = 0;
            foreach (string subVal in FunctionHelp.f_split(_val, ","))
            {
                if (subVal.IndexOf("-") == -1)
                {
                    totalNum++;
                }
                else
                {
                    var subValS = FunctionHelp.f_split(subVal, "-");
                    int start = int.Parse(subValS[0].ToString().Substring(1, 1));
                    int stop = int.Parse(subValS[1].ToString().Substring(1, 1));
                    if (subValS[0].ToString().Substring(0, 1) == subValS[1].ToString().Substring(0, 1))
                    {
                        totalNum += Math.Abs(start - stop) + 1;
                    }
                    else
                    {
                        totalNum += start + stop;
                    }
                }
            }

            return totalNum;
        }

        /// <summary>
        /// Waits while loading is 1, then stops the timer, detaches this handler and hides the wait
        /// message. It then closes myPage with a true DialogResult.
        /// </summary>
        private void LoadingTimer_Tick(object sender, EventArgs e)
        {
            if (loading == 1)
                return;
            loadingTimer.Stop();
            loadingTimer.Tick -= LoadingTimer_Tick;
            FunctionHelp.hideWait(myPage, "下载成功！");
            // WPF throws when DialogResult is set on a window that was not opened with ShowDialog,
            // so myPage must have been shown that way.
            myPage.DialogResult = true;
            myPage.Close();

        }

        /// <summary>
        /// Searches users by keywords through the user-list endpoint, requesting page 1 with up to
        /// 10 entries. Failures set ErrMsg. When the method completes, OrderSave refers to the same
        /// object as OrderSaveTmp.
        /// </summary>
        public void GetClinic(string keywords)
        {
            ErrMsg = "";
            HttpValid.Init();
            string apiPath = "/pc/user/getUserList";
            int submitTimeout = 30;
            string[] keys = new string[] { "type", "user_type", "is_reset", "page", "size", "keywords", "clinic_id", "key_type" };
            string[] values = new string[] { "0", "0", "0", "1", "10", keywords, "0", "2" };
            string body = FunctionHelp.f_get_postbody(keys, values);
            Result myres = null;
            try
            {
                myres = HttpValid.HttpPost(apiPath, LoginInfo.CurrentUser.post_token, body, submitTimeout);
                if (myres != null && FunctionHelp.CheckOnLine(myres.code))
                {
                    var json = JsonConvert.SerializeObject(myres.data);
                    // The list sits in the page wrapper's data field, so the reply is unwrapped
                    // through PageList before Clinics is filled.
                    json = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(json).data);
                    Clinics = JsonConvert.DeserializeObject<AuditInfo[]>(json);
                }
            }
            catch (Exception e)
            {
                myres = Result.Error("获取诊所失败！" + e.Message);
            }
            if (myres.code == 0)
            {
                ErrMsg = myres.msg;
            }
            OrderSave = OrderSaveTmp;
        }

        public System.Windows.Threading.DispatcherTimer dispatcherTimert = new DispatcherTimer();
        /// <summary>
        /// timeSpan1 is one second and timeSpan2 one minute.
        /// </summary>
        private TimeSpan timeSpan1 = new TimeSpan(0, 0, 1);
        private TimeSpan timeSpan2 = new TimeSpan(0, 1, 0);
        public delegate void JtSetDelegate(string jtValue);
        /// <summary>
        /// RecoverFlag starts at 1 so SetMat ignores calls until RefVM completes a load and sets it
        /// to 0.
        /// </summary>
        public int RecoverFlag = 1;

        /// <summary>
        /// MyContent wraps a single object in its content property.
        /// </summary>
        public class MyContent
        {
            public object content { get; set; }
        }
    }
}
