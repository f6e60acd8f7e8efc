/*
 * Edits the per-clinic prices of one product for a factory. The constructor receives the product
 * and the factory id, then starts GetList through FunctionHelp.InvokeAsyncMethod to load every
 * price row for that product. Row buttons go through OnCmd. Delete asks for confirmation and posts
 * the id. Edit loads the row's clinic and prices into the form and sets IsEdit to "1". Save posts
 * the form. A successful delete or save reloads the list. When UserType is "9", the list, clinic
 * and save requests use the /admin endpoints, and the list and clinic queries also carry
 * FactoryId.
 */
using PelroLor.Models;
using PelroLor.Utils;
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.ViewModels
{
    class ProductCLViewModel : BindableBase
    {
        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        public Window myPage;

        /// <summary>
        /// "1" while a row is being edited. A successful save sets it back to "0".
        /// </summary>
        private string isEdit = "0";
        public string IsEdit
        {
            get { return isEdit; }
            set { SetProperty(ref isEdit, value); }
        }
        private string proid;
        public string ProId
        {
            get { return proid; }
            set { SetProperty(ref proid, value); }
        }
        /// <summary>
        /// Position of the selected clinic in Clinics, or -1 when none is selected.
        /// </summary>
        private int myIdx;
        public int MyIdx
        {
            get { return myIdx; }
            set { SetProperty(ref myIdx, value); }
        }

        private AuditInfo[] clinics;
        public AuditInfo[] Clinics
        {
            get { return clinics; }
            set { SetProperty(ref clinics, value); }
        }
        private string clinicName;
        public string ClinicName
        {
            get { return clinicName; }
            set { SetProperty(ref clinicName, value); }
        }
        /// <summary>
        /// "0" means no clinic is chosen, and SetGoods refuses to post until it changes.
        /// </summary>
        private string clinic_Id;
        public string Clinic_Id
        {
            get { return clinic_Id; }
            set { SetProperty(ref clinic_Id, value); }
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

        private string sale_price;
        public string SalePrice
        {
            get { return sale_price; }
            set { SetProperty(ref sale_price, value); }
        }

        private Product[] products;
        public Product[] Products
        {
            get { return products; }
            set { SetProperty(ref products, value); }
        }

        private Product nyProduct;
        public Product MyProduct
        {
            get { return nyProduct; }
            set { SetProperty(ref nyProduct, value); }
        }

        private string userType;
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }

        /// <summary>
        /// The factory the prices belong to. It is sent only in the admin list and clinic requests.
        /// </summary>
        private string FactoryId;

        public ProductCLViewModel(Product _product,string _factoryId)
        {
            UserType = LoginInfo.CurrentUser.UserType;
            MyProduct = _product;
            FactoryId = _factoryId;
            MyIdx = -1;
            Clinic_Id = "0";
            // GetList reads MyProduct.id, so MyProduct has to be assigned before this call.
            FunctionHelp.InvokeAsyncMethod<string>(this.GetList);
            this.MyCmd = new DelegateCommand<object>(this.OnCmd);
            this.MyEscape = new DelegateCommand<object>(this.OnEscape);
        }
        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }

        private void OnCmd(object cmdParams)
        {
            // The sender's Name property, found by reflection, is the command name. A sender
            // without one matches no branch.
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
                // cmd.Parameter carries the id of the price row. The delete goes ahead only if the
                // dialog returns true; false or null cancels it.
                bool? boolean = FunctionHelp.showConfirm("确定要删除该诊所对应的此产品吗?", cmd.Sender);
                if (boolean == true)
                {
                    DelGoods(cmd.Parameter.ToString());
                }
            }
            else if (bntCmd == "btnUpdate")
            {
                // The clicked button's DataContext is the Product row it sits in.
                Product product = (Product)(((FrameworkElement)(cmd.Sender as Button)).DataContext);
                // GetClinic runs first and searches clinics by the row's company. If it finds
                // exactly one, it sets Clinic_Id and MyIdx. Clinic_Id is then overwritten with the
                // row's uid below, so the row's own clinic takes precedence.
                GetClinic(product.company);
                this.ProId = product.id;
                this.CreatePrice = product.create_price;
                this.SalePrice = product.sale_price;
                Clinic_Id = product.uid;
                if (Clinics != null)
                {
                    // Looks for the row's uid among the fetched clinics. On a match, MyIdx and
                    // ClinicName follow it, with ClinicName taken from company here rather than
                    // from name as in GetClinic. If nothing matches, MyIdx keeps whatever
                    // GetClinic set.
                    for (int i = 0; i < Clinics.Length; i++)
                    {
                        if (Clinics[i].id == Clinic_Id)
                        {
                            MyIdx = i;
                            ClinicName = Clinics[i].company;
                            break;
                        }
                    }
                }
                else
                {
                    MyIdx = -1;
                }
                this.IsEdit = "1";
            }
            else if (bntCmd == "btnSave")
            {
                // preventSec is called with false before the synchronous save and with true after
                // it, on the clicked control.
                FunctionHelp.preventSec(cmd.Sender, false);
                this.SetGoods();
                FunctionHelp.preventSec(cmd.Sender, true);
            }
        }
        public void DelGoods(string delId)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/factory/delPrice";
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
            // A code of 0 shows the server's message, and any other code counts as success.
            // GetList contains no await, so calling it without awaiting still runs it to
            // completion before returning.
            if (res.code == 0)
            {
                FunctionHelp.ShowMsgBox(res.msg, 2);
            }
            else
            {
                FunctionHelp.ShowMsgBox("删除成功！", 2);
                this.GetList();
            }
        }

        public void SetGoods()
        {
            // With no clinic chosen, a message is shown and nothing is posted.
            if (this.Clinic_Id == "0")
            {
                FunctionHelp.ShowMsgBox("请先选择诊所！", 2);
                return;
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/factory/setGoodsPrice";
            if (UserType == "9")
            {
                url = "/admin/factory/setGoodsPrice";
            }
            int timeOut = 30;
            // Names and values are paired by position, so both arrays must stay in the same order.
            string[] paras = { "uid", "gid", "create_price", "sale_price" };
            string[] values = { this.Clinic_Id, this.MyProduct.id, this.CreatePrice, this.SalePrice };
            // When ProId differs from "0", an id pair is added. ImTools' Append returns a new
            // array rather than changing the old one, which is why each result is assigned back.
            if (ProId != "0")
            {
                paras = paras.Append("id");
                values = values.Append(this.ProId);
            }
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
                // Leaving edit mode and reloading happen only on success, so a rejected save keeps
                // the form filled in.
                IsEdit = "0";
                FunctionHelp.ShowMsgBox("提交成功！", 2);
                this.GetList();
            }
        }

        public async Task<string> GetList()
        {
            // Cleared first, so a failed request shows an empty list instead of stale rows.
            Products = new Product[] { };
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/factory/getPriceList";
            int timeOut = 30;
            string[] paras = { "page", "size", "gid" };
            // Page 1 with size 10000 asks for all of this product's price rows in one request.
            string[] values = { "1", "10000", this.MyProduct.id };
            if (UserType == "9")
            {
                url = "/admin/factory/getPriceList";
                // Admin requests add the factory as an extra id field, appended to the end of both
                // arrays.
                paras = paras.Append("id");
                values = values.Append(this.FactoryId);
            }
            
            string postBody = FunctionHelp.f_get_postbody(paras, values);
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
                // The reply's data is parsed as PageList, and its inner data array is parsed again
                // as Product[].
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string dataString = JsonConvert.SerializeObject(res.data);
                    PageList pageList = JsonConvert.DeserializeObject<PageList>(dataString);
                    dataString = JsonConvert.SerializeObject(pageList.data);
                    Products = JsonConvert.DeserializeObject<Product[]>(dataString);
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
            // The string result carries no data. Errors reach the view only through ErrMsg.
            return "";
        }
        public void GetClinic(string keywords)
        {
            if (keywords == null)
            {
                keywords = "";
            }
            ErrMsg = "";
            HttpValid.Init();
            int timeOut = 30;
            // Keywords go into the query string as given, and only the first 40 matching clinics
            // are fetched.
            string url = "/api/factory/getClinic?keywords=" + keywords + "&size=40&page=1";
            if (UserType == "9")
            {
                url = "/admin/factory/getClinic?keywords=" + keywords + "&size=40&page=1&id=" + FactoryId;
            }
            Result res = null;
            try
            {
                res = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    string dataString = JsonConvert.SerializeObject(res.data);
                    PageList pageList = JsonConvert.DeserializeObject<PageList>(dataString);
                    dataString = JsonConvert.SerializeObject(pageList.data);
                    Clinics = JsonConvert.DeserializeObject<AuditInfo[]>(dataString);
                    // A single result is selected automatically. Otherwise MyIdx becomes -1 and
                    // Clinic_Id keeps its previous value.
                    if (Clinics.Length == 1)
                    {
                        MyIdx = 0;
                        Clinic_Id = Clinics[MyIdx].id;
                        ClinicName = Clinics[MyIdx].name;
                    }
                    else
                    {
                        MyIdx = -1;
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取诊所失败！" + e.Message);
            }
            // Errors here go to ErrMsg instead of a message box, unlike delete and save.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
            }
        }

    }
}
