/*
 * Lets the user pick a product for an order from a two-level category tree for one factory, and
 * add a new product to the selected category. The constructor copies the factory and category from
 * the OrderSubmit and calls GetCategory("0", 1). That call loads the top level, chooses the
 * starting top category and calls itself again to load its children, with GetGoods filling MtGoods
 * for whichever category ends up selected. Clicks arrive through MyCmd and are routed by the
 * sending control's Name. Each request runs synchronously through HttpValid, clears ErrMsg first
 * and stores the server message in ErrMsg when the code is 0.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using PelroLor.Models;
using PelroLor.Utils;
using ImTools;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Reflection;

namespace PelroLor.ViewModels
{
    internal class SelMaterialViewModel : BindableBase
    {
        private string errMsg;
        public string ErrMsg
        {
            get => this.errMsg;
            set
            {
                this.SetProperty(ref this.errMsg, value);
            }
        }
        /// <summary>
        /// Id of the top-level category titled "固定修复", found while the top level loads; GetCategory
        /// and the btnCate0 branch of OnCmd both redirect "种植修复" and some "纯钛马龙桥" selections to it.
        /// </summary>
        public string cate_id4 { get; set; }
        private string cate_id;
        public string Cate_id
        {
            get => this.cate_id;
            set { this.SetProperty(ref this.cate_id, value); }
        }
        /// <summary>
        /// Cate_id0 holds the selected top-level category id and Cate_id the selected second-level
        /// one; a parent id of "0" asks the server for the top level.
        /// </summary>
        private string cate_id0;
        public string Cate_id0
        {
            get => this.cate_id0;
            set { this.SetProperty(ref this.cate_id0, value); }
        }
        private int cate0_show;
        public int Cate0_show
        {
            get => this.cate0_show;
            set { this.SetProperty(ref this.cate0_show, value); }
        }
        private string factory_id;
        public string FactoryId
        {
            get => this.factory_id;
            set
            { this.SetProperty(ref this.factory_id, value); }
        }
        private string factory_name;
        public string FactoryName
        {
            get => this.factory_name;
            set
            { this.SetProperty(ref this.factory_name, value); }
        }
        private string toothes;
        public string Toothes
        {
            get => this.toothes;
            set
            { this.SetProperty(ref this.toothes, value); }
        }
        private string chi_type;
        public string ChiType
        {
            get => this.chi_type;
            set
            { this.SetProperty(ref this.chi_type, value); }
        }
        private string cate_title;
        public string Cate_title
        {
            get => this.cate_title;
            set { this.SetProperty(ref this.cate_title, value); }
        }
        private string isEdit = "0";
        public string IsEdit
        {
            get => this.isEdit;
            set
            {
                this.SetProperty(ref this.isEdit, value);
            }
        }
        private string proType;
        public string ProType
        {
            get => this.proType;
            set
            {
                this.SetProperty(ref this.proType, value);
            }
        }
        public ObservableCollection<ComboList> ProTypeS { get; set; }
        private string proTitle;
        public string ProTitle
        {
            get => this.proTitle;
            set
            {
                this.SetProperty(ref this.proTitle, value);
            }
        }
        private string proDay;
        public string ProDay
        {
            get => this.proDay;
            set
            {
                this.SetProperty(ref this.proDay, value);
            }
        }
        private string create_price;
        public string CreatePrice
        {
            get => this.create_price;
            set
            {
                this.SetProperty(ref this.create_price, value);
            }
        }
        private string design_price;
        public string DesignPrice
        {
            get => this.design_price;
            set
            {
                this.SetProperty(ref this.design_price, value);
            }
        }
        private string sale_price;
        public string SalePrice
        {
            get => this.sale_price;
            set
            {
                this.SetProperty(ref this.sale_price, value);
            }
        }
        private string proDesc;
        public string ProDesc
        {
            get => this.proDesc;
            set
            {
                this.SetProperty(ref this.proDesc, value);
            }
        }
        /// <summary>
        /// MyCat holds the children of the selected top category, while MyCat0 holds the top-level
        /// list.
        /// </summary>
        public CateGory[] myCat;
        public CateGory[] MyCat
        {
            get => this.myCat;
            set
            {
                this.SetProperty(ref this.myCat, value);
            }
        }
        public CateGory[] MyCat0 { get; set; }
        private CateGory[] mtGoods;
        public DelegateCommand<object> MyCmd { get; set; }
        private OrderSubmit mySave;
        public OrderSubmit orderSave
        {
            get => this.mySave;
            set
            {
                this.SetProperty(ref this.mySave, value);
            }
        }
        private int _chi_hide;
        public int chi_hide
        {
            get => this._chi_hide;
            set { this.SetProperty(ref this._chi_hide, value); }
        }
        private int cateFlag;
        public int CateFlag
        {
            get => this.cateFlag;
            set { this.SetProperty(ref this.cateFlag, value); }
        }
        private string userType;
        public string UserType
        {
            get => this.userType;
            set { this.SetProperty(ref this.userType, value); }
        }

        public CateGory[] MtGoods
        {
            get => this.mtGoods;
            set
            {
                this.SetProperty(ref this.mtGoods, value);
            }
        }
        public string proid { get; set; }
        /// <summary>
        /// With an existing Material, ChiType, Toothes and proid come from it; otherwise ChiType
        /// "1" with empty Toothes and proid is used. These are set before GetCategory runs because
        /// it reads Toothes to decide whether to preselect a child category.
        /// </summary>
        public SelMaterialViewModel(OrderSubmit orderInfor, Material mydemand, int _chi_hide, int _cateFlag)
        {
            this.UserType = LoginInfo.CurrentUser.UserType;
            this.CateFlag = _cateFlag;
            this.orderSave = orderInfor;
            this.FactoryId = this.orderSave.fid;
            this.FactoryName = this.orderSave.factory_name;
            this.Cate_title = this.orderSave.cate_name;
            this.chi_hide = _chi_hide;
            // Defaults that GetCategory and GetGoodsCate overwrite once the server replies.
            this.Cate_id0 = "0";
            this.Cate_id = "0";
            this.Cate0_show = 0;
            if (mydemand == null)
            {
                this.ChiType = "1";
                this.Toothes = "";
                this.proid = "";
            }
            if (mydemand != null)
            {
                this.ChiType = mydemand.chi_type;
                this.Toothes = mydemand.Pos;
                this.proid = mydemand.proid;
                this.GetCategory("0", 1);
                // GetGoodsCate runs after GetCategory, so the product's own top category,
                // second-level category, title and type replace what GetCategory chose; with
                // CateFlag 1 it is skipped and GetCategory's choice stays.
                if (this.CateFlag != 1)
                {
                    this.GetGoodsCate(proid);
                }
            }
            else
            {
                this.GetCategory("0", 1);
                // Cate_id0 is the top category GetCategory settled on; when it differs from the
                // order's cate_id, for example after a redirect to the "固定修复" category, Toothes
                // becomes "hide". This runs after GetCategory, so that call still saw an empty
                // Toothes.
                if (this.orderSave.cate_id != this.Cate_id0)
                {
                    this.Toothes = "hide";
                }
            }
            // The value strings are what ProType holds and what SetGoods sends as "type".
            this.ProTypeS = new ObservableCollection<ComboList>()
            {
                new ComboList(){value="0",label="正常产品"},
                new ComboList(){value="1",label="数字服务"},
                new ComboList(){value="2",label="种植/基台类"},
                new ComboList(){value="3",label="马龙桥"},
                new ComboList(){value="4",label="导板"}
            };
            // MyCmd is assigned only after the constructor's requests have returned.
            this.MyCmd = new DelegateCommand<object>(this.OnCmd);
        }
        /// <summary>
        /// Adds a product under the selected second-level category (Cate_id) for FactoryId, sending
        /// id "0". Only CreatePrice and SalePrice go through ChkIsNumber before posting.
        /// </summary>
        public void SetGoods()
        {
            if (!FunctionHelp.ChkIsNumber(this.CreatePrice) || !FunctionHelp.ChkIsNumber(this.SalePrice))
            {
                FunctionHelp.ShowMsgBox("请录入正确价格！", 2);
                return;
            }
            this.ErrMsg = "";
            HttpValid.Init();
            string action = "/admin/goods/add";
            int post_timeout = 30;
            string[] post_keys = { "id", "uid", "cate_id", "title", "desc", "create_price", "design_price", "sale_price", "day", "type" };
            string[] post_values = { "0", this.FactoryId, this.Cate_id, this.ProTitle, this.ProDesc, this.CreatePrice, this.DesignPrice, this.SalePrice, this.ProDay, this.ProType };
            string post_body = FunctionHelp.f_get_postbody(post_keys, post_values);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(action, LoginInfo.CurrentUser.post_token, post_body, post_timeout);
            }
            catch (Exception errInfo)
            {
                result = Result.Error("添加失败！" + errInfo.Message);
            }
            // Success here is any code other than 0, not the CheckOnLine test the loaders use. On
            // success IsEdit goes back to "0" and the goods of Cate_id are reloaded so the new
            // product shows.
            if (result.code == 0)
            {// 获取失败                                      
                FunctionHelp.ShowMsgBox(result.msg, 2);
                return;
            }
            else
            {
                this.IsEdit = "0";
                FunctionHelp.ShowMsgBox("添加成功！", 2);
                this.GetGoods(this.Cate_id);
            }
        }
        /// <summary>
        /// The action is chosen by the sender's Name, read through reflection; a sender without a
        /// Name property leaves thisName empty and nothing happens.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter args = (ExCommandParameter)cmdParams;

            string thisName = string.Empty;
            foreach (PropertyInfo pi in args.Sender.GetType().GetProperties())
            { // 获得Name属性
                if (pi.Name == "Name")
                {
                    thisName = pi.GetValue(args.Sender).ToString() ?? "";
                    break;
                }
            }
            // Top-level click: the goods list is emptied, the clicked id and button text become
            // the top category, and the children are reloaded with getGoods 0. Example: clicking
            // "种植修复" switches to cate_id4 titled "固定修复"; GetCategory(cate_id4, 0) then fills MyCat
            // with its children and, since getGoods is 0, loads the goods of cate_id4 itself
            // instead of its first child.
            if (thisName == "btnCate0")
            {
                this.MtGoods = new CateGory[0];
                this.Cate_id0 = args.Parameter.ToString();
                this.Cate_title = ((System.Windows.Controls.Button)args.Sender).Content.ToString();
                if (this.Cate_title == "种植修复" || (this.orderSave.cate_gdxf == "固定修复" && this.Cate_title == "纯钛马龙桥"))
                {
                    this.Cate_id0 = this.cate_id4;
                    this.Cate_title = "固定修复";
                }
                // MyCat and Cate_id are cleared so no child of the previous top category stays
                // selected if the request fails.
                this.MyCat = null;
                this.Cate_id = "0";
                this.GetCategory(this.Cate_id0, 0);
            }
            else if (thisName == "btnCate")
            {
                // Second-level click: the clicked child becomes Cate_id and its goods are loaded;
                // GetGoods sets Cate_id again to the same value.
                this.Cate_id = args.Parameter.ToString();
                this.Cate_title = ((System.Windows.Controls.Button)args.Sender).Content.ToString();
                this.GetGoods(args.Parameter.ToString());
            }
            else if (thisName == "btnSave")
            {
                // SetGoods is synchronous, so the second preventSec call runs only after the add
                // request has finished.
                FunctionHelp.preventSec(args.Sender, false);
                this.SetGoods();
                FunctionHelp.preventSec(args.Sender, true);
            }
        }
        /// <summary>
        /// Replaces MtGoods with the goods of category pid for FactoryId and makes pid the selected
        /// Cate_id. MtGoods is emptied first, so a failed request leaves an empty list rather than
        /// the previous category's goods. Here result.data is read directly as an array, with no
        /// PageList wrapper.
        /// </summary>
        public void GetGoods(string pid)
        {
            this.MtGoods = new CateGory[0];
            this.Cate_id = pid;
            this.ErrMsg = "";
            HttpValid.Init();
            string action = "/pc/goods/getGoodsByCate";
            int post_timeout = 30;
            string[] post_keys = { "cate_id", "uid" };
            string[] post_values = { pid, this.FactoryId };
            string post_body = FunctionHelp.f_get_postbody(post_keys, post_values);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(action, LoginInfo.CurrentUser.post_token, post_body, post_timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    string ret_data = JsonConvert.SerializeObject(result.data);
                    this.MtGoods = JsonConvert.DeserializeObject<CateGory[]>(ret_data);
                }
            }
            catch (Exception errInfo)
            {
                result = Result.Error("获取类型失败！" + errInfo.Message);
            }
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                return;
            }
        }
        /// <summary>
        /// Looks up the category of product id and, when the reply holds one, selects its top
        /// category, second-level category, title and product type.
        /// </summary>
        private void GetGoodsCate(string id)
        {
            this.ErrMsg = "";
            HttpValid.Init();
            string action = "/pc/goods/getMyCate";
            int post_timeout = 30;
            string[] post_keys = { "id" };
            string[] post_values = { id };
            string post_body = FunctionHelp.f_get_postbody(post_keys, post_values);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(action, LoginInfo.CurrentUser.post_token, post_body, post_timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    string ret_data = JsonConvert.SerializeObject(result.data);
                    CateGory cateDate = JsonConvert.DeserializeObject<CateGory>(ret_data);
                    if (cateDate != null)
                    {
                        this.Cate_id0 = cateDate.top_cate;
                        this.Cate_id = cateDate.cate_id;
                        this.Cate_title = cateDate.title;
                        this.ProType = cateDate.type;
                    }
                }
            }
            catch (Exception errInfo)
            {
                result = Result.Error("获取类型失败！" + errInfo.Message);
            }
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                return;
            }
        }
        /// <summary>
        /// Loads the children of pid: pid "0" fills MyCat0 and any other value fills MyCat.
        /// getGoods 0 means the goods of pid itself are loaded; 1 lets the first child be selected
        /// and its goods loaded when children exist.
        /// </summary>
        private void GetCategory(string pid, int getGoods)
        {
            this.ErrMsg = "";
            HttpValid.Init();
            string action = "/pc/goods/getCateList";
            int post_timeout = 30;
            string[] post_keys = { "pid" };
            string[] post_values = { pid };
            string post_body = FunctionHelp.f_get_postbody(post_keys, post_values);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(action, LoginInfo.CurrentUser.post_token, post_body, post_timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {                    
                    string ret_data = JsonConvert.SerializeObject(result.data);
                    if (pid == "0") //一级列表
                        this.MyCat0 = JsonConvert.DeserializeObject<CateGory[]>(ret_data);
                    else
                        this.MyCat = JsonConvert.DeserializeObject<CateGory[]>(ret_data);
                    if (pid == "0")
                    {// 一级列表加载
                        if (this.MyCat0 == null)
                        {
                            return;
                        }                        
                        // Kept so later "种植修复" or "纯钛马龙桥" choices can be redirected to the "固定修复"
                        // category.
                        var item0 = this.MyCat0.FindFirst(item => item.title == "固定修复");
                        if (item0 != null)
                        {
                            this.cate_id4 = item0.id;
                        }
                        
                        // The order's own top category wins; an empty or "0" cate_id falls back to
                        // the first top-level entry.
                        if (!string.IsNullOrEmpty(this.orderSave.cate_id) && this.orderSave.cate_id != "0")
                        {
                            this.Cate_id0 = this.orderSave.cate_id;
                        }
                        else
                        {
                            this.Cate_id0 = this.MyCat0[0].id;
                        }
                        // 判断是不是种植固件
                        item0 = this.MyCat0.FindFirst(item => item.id == this.Cate_id0);
                        // oldChi marks a "纯钛马龙桥" selection to be shown under "固定修复" instead: when
                        // teeth are given, when the order is 固定修复 with that title, or when the
                        // order's category name differs from it.
                        bool oldChi = false;
                        if (item0.title == "纯钛马龙桥")
                        {
                            if (this.Toothes != "" || (this.orderSave.cate_gdxf == "固定修复" && this.Cate_title == "纯钛马龙桥"))
                                oldChi = true;
                            else if (this.orderSave.cate_name != item0.title)
                                oldChi = true;
                        }
                        // Cate_title usually already holds the order's cate_name from the
                        // constructor; only an empty title is filled from the chosen entry.
                        if (string.IsNullOrEmpty(this.Cate_title))
                        {
                            this.Cate_title = item0.title;
                        }
                        if (item0.title == "种植修复" | oldChi)
                        {
                            this.Cate_id0 = this.cate_id4;
                            this.Cate_title = "固定修复";
                        }
                        

                        // Example: a new demand has Toothes "" during this call, so hasTeeth is 0
                        // and the nested call keeps the goods of the top category; a demand with
                        // positions gives 1, so the first child is selected and its goods replace
                        // them.
                        int hasTeeth = 1;
                        if (this.Toothes == "")
                            hasTeeth = 0;
                        // The top category's goods load first; the nested GetCategory call then
                        // fills MyCat and, depending on hasTeeth, may replace MtGoods with a
                        // child's goods.
                        this.GetGoods(this.Cate_id0);
                        this.GetCategory(this.Cate_id0, hasTeeth);
                        if (item0.title == "活动修复")
                        {// 如果是活动义齿，要将人工修复删除
                            var item = this.MyCat.FindFirst(item => item.title == "人工牙");
                            if (item != null)
                            {
                                // With CateFlag 1 the "人工牙" goods replace MtGoods and MyCat
                                // becomes null so no children are offered; otherwise only that
                                // child is taken out of MyCat.
                                if (this.CateFlag == 1)
                                {// 如果固件有人工牙，就选人工牙
                                    this.GetGoods(item.id);
                                    this.MyCat = null;
                                }
                                else
                                {
                                    this.MyCat = this.MyCat.Remove(item);
                                }

                            }
                        }
                        // This runs after the 活动修复 handling, so a MyCat set to null there keeps
                        // the fallback from firing.
                        if ((this.MtGoods == null || this.MtGoods.Length == 0) && (this.MyCat != null && this.MyCat.Length != 0))
                        {// 有菜单无商品时，将菜单的第一个列表加载下来
                            this.Cate_id = this.MyCat[0].id;
                            this.Cate_title = this.MyCat[0].title;
                            this.ProType = this.MyCat[0].type;
                            this.GetGoods(this.Cate_id);
                        }
                    }
                    else
                    {// 二级列表加载产品
                        // With no children, or with getGoods 0, the goods of pid itself are loaded
                        // and no child is selected.
                        if (this.MyCat == null || this.MyCat.Length == 0 || getGoods == 0)
                        {
                            this.GetGoods(pid);
                            return;
                        }
                        // Otherwise the first child becomes the selection, with its title and
                        // product type.
                        this.Cate_id = this.MyCat[0].id;
                        this.Cate_title = this.MyCat[0].title;
                        this.ProType = this.MyCat[0].type;
                        this.GetGoods(this.Cate_id);
                    }
                }
            }
            catch (Exception errInfo)
            {
                result = Result.Error("获取类型失败！" + errInfo.Message);
            }
            // Each nested call handles its own result; this check covers only this call's request.
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                return;
            }
        }
    }
}
