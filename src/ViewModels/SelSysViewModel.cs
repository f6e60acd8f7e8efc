/*
 * A Prism view model for a form that adds a product under a chosen category for one factory, and
 * for listing the goods already in that category. The constructor copies the order and optional
 * material data, then loads the root categories and the goods list. Button clicks reach OnCmd,
 * which picks an action from the sender's Name. Every server call posts key/value pairs with the
 * current user's token. It reads a Result, where code 0 is the failure branch whose msg is shown
 * or stored in ErrMsg.
 */
using PelroLor.Models;
using PelroLor.Utils;
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace PelroLor.ViewModels
{
    class SelSysViewModel : BindableBase
    {
        string _ErrMsg;
        public string ErrMsg { get => _ErrMsg; set => SetProperty(ref _ErrMsg, value); }

        /// <summary>
        /// Kept as a string flag; SetGoods resets it to "0" after a successful add.
        /// </summary>
        string _IsEdit = "0";
        public string IsEdit { get => _IsEdit; set => SetProperty(ref _IsEdit, value); }

        string _ProType;
        public string ProType { get => _ProType; set => SetProperty(ref _ProType, value); }

        public ObservableCollection<ComboList> ProTypeS { get; set; }

        string _ProTitle;
        public string ProTitle { get => _ProTitle; set => SetProperty(ref _ProTitle, value); }

        string _ProDay;
        public string ProDay { get => _ProDay; set => SetProperty(ref _ProDay, value); }

        string _create_price;
        public string CreatePrice { get => _create_price; set => SetProperty(ref _create_price, value); }

        string _design_price;
        public string DesignPrice { get => _design_price; set => SetProperty(ref _design_price, value); }

        string _sale_price;
        public string SalePrice { get => _sale_price; set => SetProperty(ref _sale_price, value); }

        string _proDesc;
        public string ProDesc { get => _proDesc; set => SetProperty(ref _proDesc, value); }

        string _cate_id;
        public string Cate_id { get => _cate_id; set => SetProperty(ref _cate_id, value); }

        string _cate_title;
        public string Cate_title { get => _cate_title; set => SetProperty(ref _cate_title, value); }

        string _factory_id;
        public string FactoryId { get => _factory_id; set => SetProperty(ref _factory_id, value); }

        string _goods_id;
        public string GoodsId { get => _goods_id; set => SetProperty(ref _goods_id, value); }

        string _goods_plat;
        public string GoodsPlat { get => _goods_plat; set => SetProperty(ref _goods_plat, value); }

        string _goods_model;
        public string GoodsModel { get => _goods_model; set => SetProperty(ref _goods_model, value); }

        string _toothes;
        public string Toothes { get => _toothes; set => SetProperty(ref _toothes, value); }

        /// <summary>
        /// Plain auto-property, so replacing the array raises no change notification, unlike
        /// MtGoods.
        /// </summary>
        public CateGory[] MyCat { get; set; }

        int _chi_hide;
        /// <summary>
        /// Taken unchanged from the constructor argument of the same name.
        /// </summary>
        public int chi_hide { get => _chi_hide; set => SetProperty(ref _chi_hide, value); }

        public DelegateCommand<object> MyCmd { get; set; }

        OrderSubmit mySave;
        public OrderSubmit orderSave { get => mySave; set => SetProperty(ref mySave, value); }

        CateGory[] mtGoods;
        public CateGory[] MtGoods { get => mtGoods; set => SetProperty(ref mtGoods, value); }

        string userType;
        public string UserType { get => userType; set => SetProperty(ref userType, value); }

        public SelSysViewModel(OrderSubmit orderInfor, Material mydemand, int _chi_hide)
        {
            UserType = LoginInfo.CurrentUser.UserType;
            this.chi_hide = _chi_hide;
            orderSave = orderInfor;
            // Without material data only Toothes is set; GoodsId, GoodsPlat and GoodsModel stay
            // null.
            if (mydemand == null)
            {
                Toothes = "";
            }
            else
            {
                GoodsId = mydemand.id;
                Toothes = mydemand.Pos;
                GoodsPlat = mydemand.JtPlat;
                GoodsModel = mydemand.JtModel;
            }
            ProTypeS = new ObservableCollection<ComboList>
            {
                new ComboList { value = "0",  label = "正常产品" },
                new ComboList { value = "1",  label = "数字服务" },
                new ComboList { value = "2",  label = "种植/基台类" },
                new ComboList { value = "3",  label = "马龙桥" },
                new ComboList { value = "4",  label = "导板" },
            };
            // MyCmd is created before the server calls below, so the command exists even if they
            // fail.
            MyCmd = new DelegateCommand<object>(this.OnCmd);
            FactoryId = orderSave.fid;
            // The type list is fixed, and value "2" is preselected as the product type.
            ProType = "2";
            // Cate_id has not been set yet at this point, so this branch runs. It writes cate_name
            // before GetCategory("0"), because GetCategory matches root categories against that
            // title.
            if (Cate_id == null)
            {
                orderSave.cate_name = "种植修复";
                GetCategory("0");
            }
            // Runs after GetCategory, so the goods request uses the Cate_id it picked.
            FunctionHelp.InvokeAsyncMethod<string>(GetGoods);
        }

        public void SetGoods()
        {
            // Only the create and sale prices are checked; DesignPrice and ProDay are posted as
            // they are.
            if (!FunctionHelp.ChkIsNumber(CreatePrice) || !FunctionHelp.ChkIsNumber(SalePrice))
            {
                FunctionHelp.ShowMsgBox("请录入正确价格！", 2);
                return;
            }
            ErrMsg = "";
            HttpValid.Init();
            var url = "/admin/goods/add";
            int timeout = 30;
            // keyArr and valArr pair up by index, so both must keep the same order and length;
            // "id" is "0" for a new record.
            string[] keyArr = { "id", "uid", "cate_id", "title", "desc", "create_price", "design_price", "sale_price", "day", "type" };
            string[] valArr = { "0", FactoryId, Cate_id, ProTitle, ProDesc, CreatePrice, DesignPrice, SalePrice, ProDay, ProType };
            string post_body = FunctionHelp.f_get_postbody(keyArr, valArr);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, post_body, timeout);
            }
            catch (Exception ex)
            {
                // An exception is turned into an error Result carrying the exception text, so the
                // code check below still runs.
                result = Result.Error("添加失败！" + ex.Message);
            }
            if (result.code == 0)
            {
                FunctionHelp.ShowMsgBox(result.msg, 2);
                return;
            }
            IsEdit = "0";
            FunctionHelp.ShowMsgBox("添加成功！", 2);
            // Refreshes the goods list for the current category, so the new product shows up.
            GetGoods();
        }

        private void OnCmd(object cmdParams)
        {
            ExCommandParameter kk = (ExCommandParameter)cmdParams;
            var sderit = "";
            // The sender's Name is read by reflection, so a sender with no Name property leaves
            // sderit empty, and neither branch runs.
            PropertyInfo[] pi = kk.Sender.GetType().GetProperties();
            foreach (PropertyInfo p in pi)
            {
                if (p.Name == "Name")
                {
                    sderit = p.GetValue(kk.Sender).ToString();
                    break;
                }
            }
            if (sderit == "btnCate")
            {
                // The command parameter carries the category id, and the button's Content supplies
                // the title.
                Cate_id = kk.Parameter.ToString();
                var mInst = (Button)kk.Sender;
                Cate_title = mInst.Content.ToString();
                FunctionHelp.InvokeAsyncMethod<string>(GetGoods);
            }
            else if (sderit == "btnSave")
            {
                // Wraps the synchronous save, with preventSec called with false before it and with
                // true after it.
                FunctionHelp.preventSec(kk.Sender, false);
                SetGoods();
                FunctionHelp.preventSec(kk.Sender, true);
            }
        }

        public async Task<string> GetGoods()
        {
            ErrMsg = "";
            HttpValid.Init();
            var url = "/pc/goods/getGoodsByCate";
            int timeout = 30;
            string[] keyArr = { "cate_id", "uid" };
            string[] valArr = { Cate_id, FactoryId };
            string post_body = FunctionHelp.f_get_postbody(keyArr, valArr);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, post_body, timeout);
                // result.data is serialized and then read back as CateGory[], since its shape in
                // Result is not typed.
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    var jsonStr = JsonConvert.SerializeObject(result.data);
                    MtGoods = JsonConvert.DeserializeObject<CateGory[]>(jsonStr)!;
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取类型失败！" + ex.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            // The method always returns an empty string; its outcome shows only in MtGoods and
            // ErrMsg.
            return "";
        }

        private void GetCategory(string pid)
        {
            ErrMsg = "";
            HttpValid.Init();
            var url = "/pc/goods/getCateList";
            int timeout = 30;
            string[] keyArr = { "pid" };
            string[] valArr = { pid };
            string post_body = FunctionHelp.f_get_postbody(keyArr, valArr);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, post_body, timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    var jsonStr = JsonConvert.SerializeObject(result.data);
                    MyCat = JsonConvert.DeserializeObject<CateGory[]>(jsonStr)!;
                    if (MyCat != null)
                    {
                        // For the root list (pid "0"), the category whose title equals
                        // orderSave.cate_name is chosen. With no match, the first category is
                        // used. For example, "种植修复" picks that entry if it is present.
                        if (pid == "0")
                        {
                            var myTarget = MyCat.FindFirst(item => item.title == orderSave.cate_name);
                            if (myTarget != null)
                            {
                                this.Cate_id = myTarget.id;
                            }
                            else
                                Cate_id = MyCat[0].id;
                        }
                        else
                        {
                            // For a child list, the first entry becomes the selection, and its
                            // goods are loaded right away. If the list is empty, MyCat[0] throws,
                            // and the catch turns this into an error Result.
                            Cate_id = MyCat[0].id;
                            Cate_title = MyCat[0].title;
                            GetGoods();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取类型失败！" + ex.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return;
            }
            return;
        }
    }
}
