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
    /// <summary>
    /// 患者下单列表：按调用方给的状态取订单
    /// </summary>
    internal class PatientSViewModel : BindableBase
    {
        private string status;
        public string Status
        {
            get { return status; }
            set { SetProperty(ref status, value); }
        }

        private OrderInfo[] orderList;
        public OrderInfo[] OrderList
        {
            get { return orderList; }
            set { SetProperty(ref orderList, value); }
        }

        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        public string UserType { get; set; }
        public string OId { get; set; }
        public string IsReturn { get; set; }
        public int PageCur { get; set; }
        public int PageSize { get; set; }
        public string keywords { get; set; }
        public Window myPage;
        public DelegateCommand<object> MyCmd { get; set; }

        public PatientSViewModel(string status)
        {
            this.Status = status;
            this.PageCur = 1;
            this.PageSize = 15;
            this.keywords = "";
            this.UserType = LoginInfo.CurrentUser.UserType;
            this.MyCmd = new DelegateCommand<object>(this.OnCmd);
        }

        private void OnCmd(object cmdParams)
        {
            ExCommandParameter args = (ExCommandParameter)cmdParams;
            string btnName = string.Empty;
            foreach (PropertyInfo pi in args.Sender.GetType().GetProperties())
            {
                if (pi.Name == "Name")
                {
                    btnName = pi.GetValue(args.Sender).ToString();
                    break;
                }
            }
            if (btnName == "btnSearch")
            {
                this.PageCur = 1;
                this.keywords = args.Parameter.ToString();
                ((PatientS)this.myPage).DgRefresh(1);
            }
        }

        /// <summary>
        /// 切换状态，从第1页开始
        /// </summary>
        public void Ref(string status)
        {
            this.Status = status;
            this.PageCur = 1;
        }

        /// <summary>
        /// 取一页订单，返回总条数
        /// </summary>
        public int GetOrder(int pageCur)
        {
            if (pageCur != 0)
                this.PageCur = pageCur;
            this.ErrMsg = "";
            string url = "/api/order/getList";
            switch (this.UserType)
            {
                case "1":
                    url = "/api/designer/getOrderList";
                    break;
                case "2":
                    url = "/api/factory/getOrderList";
                    break;
            }
            url += "?keywords=" + this.keywords + "&size=" + this.PageSize + "&page=" + this.PageCur + "&status=" + this.Status;
            int total = 0;
            Result res = null;
            try
            {
                HttpValid.Init();
                res = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, 30);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    OrderM obj = JsonConvert.DeserializeObject<OrderM>(JsonConvert.SerializeObject(res.data));
                    total = obj.total;
                    this.OrderList = obj.data;
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取订单列表失败！" + ex.Message);
                return 0;
            }
            if (res.code == 0)
            {
                this.ErrMsg = res.msg;
                return 0;
            }
            return total;
        }
    }
}
