/*
 * Backs a paged order search dialog. btnSearch stores the keywords, resets to page 1 and asks the
 * SelPatient window in myPage to refresh through DgRefresh(1). GetOrder fetches one page of orders
 * into orderInfo and returns the total count. myPage must be set before any command runs, because
 * OnCmd and OnEscape both use it.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Reflection;
using System.Windows;

namespace PelroLor.ViewModels
{
    internal class SelPatientViewModel : BindableBase
    {
        private string patient_name;
        public string Patient_name
        {
            get => this.patient_name;
            set
            {
                this.SetProperty(ref this.patient_name, value);
            }
        }
        private string errMsg;
        public string ErrMsg
        {
            get => this.errMsg;
            set
            {
                this.SetProperty(ref this.errMsg, value);
            }
        }
        public Window myPage;
        public int PageCur { get; set; }
        public int PageSize { get; set; }
        public string OId { get; set; }
        public string keywords { get; set; }
        public OrderInfo[] orderInfo { get; set; }
        public DelegateCommand<object> MyCmd { get; set; }        
        public DelegateCommand<object> MyEscape { get; set; }

        public SelPatientViewModel()
        {
            // Nine orders per page; the value goes into the size query parameter.
            this.PageSize = 9;
            this.MyCmd = new DelegateCommand<object>(this.OnCmd);
            this.MyEscape = new DelegateCommand<object>(this.OnEscape);
        }
        private void OnEscape(object cmdParams)
        {
            this.myPage.Close();
        }
        public System.Collections.ArrayList mySelVal = new System.Collections.ArrayList();
        private string selCheck = "";
        public string SelCheck
        {
            get => this.selCheck;
            set { this.SetProperty(ref this.selCheck, value); }
        }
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
            if (thisName == "btnSearch")
            {
                this.PageCur = 1; // 有可能搜索之前不在第1页
                // Parameter must be non-null because ToString is called on it; the text is used as
                // given in the query string of each later GetOrder call.
                this.keywords = args.Parameter.ToString();                
                ((SelPatient)this.myPage).DgRefresh(1);
            }
        }
        /// <summary>
        /// Returns the server's total count of matching orders, not the number on this page; 0
        /// comes back on an exception or when the code is 0. A pageCur of 0 keeps the current
        /// PageCur.
        /// </summary>
        public int GetOrder(int pageCur)
        {
            if (pageCur != 0)
                this.PageCur = pageCur;
            this.ErrMsg = "";
            HttpValid.Init();
            string action = "";
            // User type "0" reads the order list and every other type the audit order list; the
            // two use different status filters, and the audit one adds key_type and sid. All
            // parameters travel in the URL because this is a GET with no body.
            if (LoginInfo.CurrentUser.UserType == "0")
            {
                action = "/pc/order/getList?keywords=" + this.keywords + "&size=" + this.PageSize.ToString() + "&page=" + this.PageCur + "&status=6,7,9&type=1&start_time=&end_time=";
                
            }
            else
            {
                action = "/pc/audit/getOrderList?keywords=" + this.keywords + "&key_type=1&size=" + this.PageSize.ToString() + "&page=" + this.PageCur + "&sid=0&type=1&status=12&start_time=&end_time=";
            }
            int post_timeout = 30;
            int ret = 0;
            Result result = null;
            try
            {
                result = HttpValid.HttpGet(action, LoginInfo.CurrentUser.post_token, post_timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    OrderM order = JsonConvert.DeserializeObject<OrderM>(JsonConvert.SerializeObject(result.data));
                    ret = order.total;
                    this.orderInfo = order.data;
                }
            }
            catch (Exception errInfo)
            {
                // An exception returns 0 at once without setting ErrMsg.
                result = Result.Error("获取订单列表失败！" + errInfo.Message);
                return 0;
            }
            if (result.code == 0)
            {// 获取订单失败
                this.ErrMsg = result.msg;
                return 0;
            }
            return ret;
        }
    }
}
