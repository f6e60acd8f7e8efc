/*
 * Manages a factory's product catalogue: it lists products by category, adds or edits one, sets
 * design prices and deletes. The constructor decides whose catalogue this is: the signed-in user's
 * own id when UserType is "2", otherwise the id passed in. It then fills the fixed product-type
 * choices, loads categories synchronously, and starts GetProducts through
 * FunctionHelp.InvokeAsyncMethod. OnCmd maps button names to actions: two edit variants copy a row
 * into the form, two save variants post it, and every successful change reloads the list. UserType
 * "9" switches delete and SetGoods to /admin endpoints.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.ViewModels
{
    class ProductLViewModel : BindableBase
    {
        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        public Window myPage;

        public CateGory[] cateGoryS;
        public CateGory[] CateGoryS
        {
            get { return cateGoryS; }
            set { SetProperty(ref cateGoryS, value); }
        }

        /// <summary>
        /// "1" while a product is loaded into the form for editing. Each successful save sets it
        /// back to "0".
        /// </summary>
        private string isEdit = "0";
        public string IsEdit
        {
            get { return isEdit; }
            set { SetProperty(ref isEdit, value); }
        }

        /// <summary>
        /// The uid sent with product queries and saves. It is fixed in the constructor and not
        /// changed afterward in this class.
        /// </summary>
        private string factory_id;
        public string FactoryId
        {
            get { return factory_id; }
            set { SetProperty(ref factory_id, value); }
        }
        private string cate_id;
        public string Cate_id
        {
            get { return cate_id; }
            set { SetProperty(ref cate_id, value); }
        }
        private string proid;
        public string ProId
        {
            get { return proid; }
            set { SetProperty(ref proid, value); }
        }
        private string proType;
        public string ProType
        {
            get { return proType; }
            set { SetProperty(ref proType, value); }
        }

        private Product[] products;
        public Product[] Products
        {
            get { return products; }
            set { SetProperty(ref products, value); }
        }

        /// <summary>
        /// Fixed product-type choices. Each value, "0" to "4", is the form that ProType holds and
        /// that SetGoods posts as type.
        /// </summary>
        public ObservableCollection<ComboList> ProTypeS { get; set; }

        private string proTitle;
        public string ProTitle
        {
            get { return proTitle; }
            set { SetProperty(ref proTitle, value); }
        }
        private string proDay;
        public string ProDay
        {
            get { return proDay; }
            set { SetProperty(ref proDay, value); }
        }
        
        private string create_price;
        public string CreatePrice
        {
            get { return create_price; }
            set { SetProperty(ref create_price, value); }
        }

        private string design_price;
        public string DesignPrice
        {
            get { return design_price; }
            set { SetProperty(ref design_price, value); }
        }

        private string sale_price;
        public string SalePrice
        {
            get { return sale_price; }
            set { SetProperty(ref sale_price, value); }
        }
        private string proDesc;
        public string ProDesc
        {
            get { return proDesc; }
            set { SetProperty(ref proDesc, value); }
        }

        private string userType;
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }


        public ProductLViewModel(string _fId)
        {
            UserType = LoginInfo.CurrentUser.UserType;
            // A user of type "2" always works on their own catalogue, and _fId is ignored.
            if (UserType == "2")
            {
                FactoryId = LoginInfo.CurrentUser.id;
            }
            else
            {
                FactoryId = _fId;
            }
            ProTypeS = new ObservableCollection<ComboList>()
                {
                    new ComboList(){value="0",label="正常产品"},
                    new ComboList(){value="1",label="数字服务"},
                    new ComboList(){value="2",label="种植/基台类"},
                    new ComboList(){value="3",label="马龙桥"},
                    new ComboList(){value="4",label="导板"},
                };
                // Category "0" is the starting filter for GetProducts. SetGoods2 also posts it as
                // cate_id when ProId is "0".
                Cate_id = "0";
            // Categories are fetched synchronously before the product request starts.
            this.GetCategory();
            FunctionHelp.InvokeAsyncMethod<string>(this.GetProducts);
            this.MyCmd = new DelegateCommand<object>(this.OnCmd);
            this.MyEscape = new DelegateCommand<object>(this.OnEscape);
        }
        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }

        private void OnCmd(object cmdParams)
        {
            // The command name comes from the sender's Name property, read by reflection. A sender
            // without it matches no branch below.
            ExCommandParameter cmd = (ExCommandParameter)cmdParams;
            System.Reflection.PropertyInfo[] infos = cmd.Sender.GetType().GetProperties();
            string bntCmd = string.Empty;
            foreach (System.Reflection.PropertyInfo info in infos)
            {
                if (info.Name == "Name")
                {
                    bntCmd = info.GetValue(cmd.Sender).ToString();
                    break;
                }
            }
            if (bntCmd == "btnDel")
            {
                bool? boolean = FunctionHelp.showConfirm("确定要删除该产品吗?", cmd.Sender);
                if (boolean == true)
                {
                    // The button parameter holds the product id. Nothing is deleted unless the
                    // confirmation returns true.
                    DelGoods(cmd.Parameter.ToString());
                }
            }
            else if (bntCmd == "btnUpdate")
            {
                // btnUpdate fills the form from the row but leaves DesignPrice as it was.
                // btnUpdate2 below copies the same fields plus DesignPrice.
                Product product = (Product)(((FrameworkElement)(cmd.Sender as Button)).DataContext);
                this.ProId = product.id;
                this.ProTitle = product.title;
                this.ProDay = product.day;
                this.CreatePrice = product.create_price;
                this.SalePrice = product.sale_price;
                this.ProDesc = product.desc;
                this.ProType = product.type;
                this.IsEdit = "1";
            }
            else if (bntCmd == "btnUpdate2")
            {
                Product product = (Product)(((FrameworkElement)(cmd.Sender as Button)).DataContext);
                this.ProId = product.id;
                this.ProTitle = product.title;
                this.ProDay = product.day;
                this.CreatePrice = product.create_price;
                this.DesignPrice = product.design_price;
                this.SalePrice = product.sale_price;
                this.ProDesc = product.desc;
                this.ProType = product.type;
                this.IsEdit = "1";
            }
            else if (bntCmd == "btnSave")
            {
                // The save runs synchronously, with preventSec called with false on the clicked
                // control before it and with true after it.
                FunctionHelp.preventSec(cmd.Sender, false);
                this.SetGoods();
                FunctionHelp.preventSec(cmd.Sender, true);
            }
            else if (bntCmd == "btnSave2")
            {
                FunctionHelp.preventSec(cmd.Sender, false);
                this.SetGoods2();
                FunctionHelp.preventSec(cmd.Sender, true);
            }

        }
        public void DelGoods(string delId)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/goods/del";
            // Admins delete through the /admin endpoint; everyone else uses /api.
            if (UserType == "9")
            {
                url = "/admin/goods/del";
            }
            int timeOut = 30;
            string[] paras = { "id" };
            string[] values = { delId };
            string postBody = FunctionHelp.f_get_postbody(paras, values);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
            }
            catch (Exception e)
            {
                res = Result.Error("删除失败！" + e.Message);
            }
            // Code 0 shows the server's message. Any other code reports success and reloads the
            // list.
            if (res.code == 0)
            {
                FunctionHelp.ShowMsgBox(res.msg, 2);
            }
            else
            {
                FunctionHelp.ShowMsgBox("删除成功！", 2);
                this.GetProducts();
            }
        }
        public void SetGoods2()
        {
            // Only the design price is checked. A value that fails ChkIsNumber stops here with a
            // message, and nothing is posted.
            if (!FunctionHelp.ChkIsNumber(this.DesignPrice))
            {
                FunctionHelp.ShowMsgBox("请录入正确价格！", 2);
                return;
            }
            ErrMsg = "";
            HttpValid.Init();
            int timeOut = 30;
            string[] paras = { "id", "design_price" };
            string[] values = new string[2];
            string url = "/admin/goods/edit";
            // When ProId is "0", the design price is posted against the category Cate_id to
            // setGoodsDesignPrice. Otherwise it goes to the single product ProId through
            // /admin/goods/edit. For example, ProId "0" with Cate_id "5" sends cate_id 5 and
            // design_price.
            if (ProId == "0")
            {
                url = "/api/goodsCate/setGoodsDesignPrice";
                paras[0] = "cate_id";
                paras[1] = "design_price";
                values[0] = this.Cate_id;
            }
            else
            {
                values[0] = this.ProId;
            }
            // design_price is always the second pair, whichever key comes first.
            values[1] = this.DesignPrice;
            string postBody = FunctionHelp.f_get_postbody(paras, values);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
            }
            catch (Exception e)
            {
                res = Result.Error("提交失败！" + e.Message);
            }
            if (res.code == 0)
            {
                FunctionHelp.ShowMsgBox(res.msg, 2);
            }
            else
            {
                IsEdit = "0";
                FunctionHelp.ShowMsgBox("提交成功！", 2);
                this.GetProducts();
            }
        }
        public void SetGoods()
        {
            // Both the create price and the sale price must pass ChkIsNumber before anything is
            // sent.
            if (!FunctionHelp.ChkIsNumber(this.CreatePrice) || !FunctionHelp.ChkIsNumber(this.SalePrice))
            {
                FunctionHelp.ShowMsgBox("请录入正确价格！", 2);
                return;
            }

            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/goods/add";
            // Non-admin users always post to /api/goods/add, with ProId in the id field either
            // way. Admins go to add or edit depending on whether ProId is "0".
            if (UserType == "9")
            {
                if (ProId=="0")
                {
                    url = "/admin/goods/add";
                }
                else
                {
                    url = "/admin/goods/edit";
                }
            }
            int timeOut = 30;
            // Field names and values are matched by index; for example, paras[2] "cate_id" pairs
            // with values[2], Cate_id. A new field must go at the same position in both arrays.
            string[] paras = { "id", "uid", "cate_id", "title", "desc", "create_price", "sale_price", "day", "type" };
            string[] values = { ProId, FactoryId,  Cate_id, ProTitle, ProDesc, CreatePrice, SalePrice, ProDay, ProType };
            string postBody = FunctionHelp.f_get_postbody(paras, values);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
            }catch(Exception e)
            {
                res = Result.Error("提交失败！" + e.Message);
            }
            if (res.code == 0)
            {
                FunctionHelp.ShowMsgBox(res.msg, 2);
            }
            else
            {
                // Edit mode ends and the list reloads only on success, so a rejected save keeps
                // the form as entered.
                IsEdit = "0";
                FunctionHelp.ShowMsgBox("提交成功！",2);
                this.GetProducts();
            }
        }

        private void GetCategory()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/goodsCate/getAllList";
            int timeOut = 30;
            Result res = null;
            try
            {
                // The request is posted with a null body, and the reply's data is parsed directly
                // as the category array.
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, null, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string dataString = JsonConvert.SerializeObject(res.data);
                    CateGoryS = JsonConvert.DeserializeObject<CateGory[]>(dataString);
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取类型失败！" + e.Message);
            }
            // On failure, CateGoryS keeps its earlier value and the message goes to ErrMsg. The
            // constructor still goes on to load products.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return;
            }
        }

        public async Task<string> GetProducts()
        {
            // Cleared first, so a failed request shows an empty list instead of stale rows.
            Products = new Product[] { };
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/goods/getGoodsByCate";
            int timeOut = 30;
            string[] paras = { "cate_id", "uid" };
            // Filters by the current category and factory. The constructor's first load uses the
            // starting category "0".
            string[] values = { Cate_id, FactoryId };
            string postBody = FunctionHelp.f_get_postbody(paras, values);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    // Unlike the paged lists that wrap rows in a PageList, res.data here is the
                    // product array itself.
                    string data = JsonConvert.SerializeObject(res.data);
                    Products = JsonConvert.DeserializeObject<Product[]>(data);
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取类型失败！" + e.Message);
            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return "";
            }
            // The string result is always empty. Errors reach the view only through ErrMsg.
            return "";
        }

        private class UserRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public UserInfo[] data { get; set; }
        }

    }
}
