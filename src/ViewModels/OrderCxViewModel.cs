/*
 * A view model for an order query window: it holds the search keyword, status filter, date range
 * and paging values that the view binds to, and it loads a page of orders from the server. OnCmd
 * works out which control was clicked from that control's Name property. A search resets to page 1
 * and calls OrderCx.DgRefresh. Cancel buttons ask for confirmation, pick an action from the button
 * caption, post it through SaveStatus, and then refresh the grid and show the result. myPage must
 * be set to an OrderCx window before commands run, because the handlers cast it and call it.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.ViewModels
{
    class OrderCxViewModel : BindableBase
    {
        private string keyWord;
        private string filter = null;
        private string errMsg;
        /// <summary>
        /// This field is assigned from outside the class. The handlers cast it with "as OrderCx",
        /// so if it holds any other window type the cast yields null and the next call throws a
        /// NullReferenceException.
        /// </summary>
        public Window myPage;
        public string KeyWord
        {
            get { return keyWord; }
            set { SetProperty(ref keyWord, value); }
        }
        public string Filter
        {
            get { return filter; }
            set { SetProperty(ref filter, value); }
        }
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        public string OId { get; set; }  //订单Id

        private string startTime = null;
        public string StartTime
        {
            get { return startTime; }
            set { SetProperty(ref startTime, value); }
        }
        private string endTime = null;
        public string EndTime
        {
            get { return endTime; }
            set { SetProperty(ref endTime, value); }
        }

        /// <summary>
        /// 订单列表
        /// </summary>
        private OrderInfo[] orderSh;
        public OrderInfo[] OrderSh
        {
            get { return orderSh; }
            set { SetProperty(ref orderSh, value); }
        }

        /// <summary>
        /// 按钮命令
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }

        public DelegateCommand<object> MyEscape { get; set; }

        public OrderCxViewModel(string _filter)
        {
            Filter = _filter;
            // PageSize goes straight into the size parameter of the MultiSearch URL, so it must be
            // set before the first query. With 12, page 3 asks for records 25 to 36.
            PageSize = 12;      //首次需要先初始化
            PageCur = 1;
            StartTime = "";
            EndTime = "";
            MyCmd = new DelegateCommand<object>(new Action<object>(OnCmd));
            MyEscape = new DelegateCommand<object>(new Action<object>(OnEscape));
        }

        /// <summary>
        /// Esc
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }
        /// <summary>
        /// 每页显示记录数
        /// </summary>
        public int PageSize { set; get; }
        public int PageCur { set; get; }    //当前页码

        /// <summary>
        /// 点击按钮操作
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnCmd(object cmdParams)
        {
            // A command parameter of any other type throws an InvalidCastException here.
            ExCommandParameter exCommand = (ExCommandParameter)cmdParams;
            string sType = "";
            // If the sender has no public Name property, sType stays empty, no case matches and
            // the click does nothing.
            foreach (System.Reflection.PropertyInfo propertyInfo in exCommand.Sender.GetType().GetProperties())
            {
                if (propertyInfo.Name == "Name")
                {
                    sType = propertyInfo.GetValue(exCommand.Sender).ToString();
                    break;
                }
            }
            switch (sType)
            {
                case "btnSearch":
                    // Starting a new search at page 1 keeps an old page number from pointing past
                    // the end of a smaller result set.
                    this.PageCur = 1;
                    (myPage as OrderCx).DgRefresh(1);
                    break;

                case "btnrevert":
                    // For row buttons, the command parameter carries the order id.
                    OId = exCommand.Parameter.ToString();
                    bool? result = FunctionHelp.showConfirm("确定要取消吗?", exCommand.Sender);
                    if (result == true)
                    {
                        string txt = "revert";
                        // The button caption chooses the server action, and any caption not listed
                        // falls back to a plain revert.
                        switch (((exCommand.Sender as Button).Content).ToString())
                        {
                            case "取消待问":
                                txt = "cancelAsk";
                                break;
                            case "取消删除":
                                txt = "cancelDel";
                                break;
                            default:
                                txt = "revert";
                                break;
                        }
                        SaveStatus(txt);
                    }
                    break;

                case "btnAudit1":
                    OId = exCommand.Parameter.ToString();
                    if (!string.IsNullOrEmpty(OId))
                    {
                        // The button's DataContext is expected to be the row's OrderInfo, which
                        // supplies its return and test flags to the detail view.
                        OrderInfo orderShow = ((exCommand.Sender as Button).DataContext as OrderInfo);
                        (myPage as OrderCx).ShowInfor(OId, orderShow.is_return, orderShow.is_testr);
                    }
                    break;
            }
        }

        /// <summary>
        /// 保存状态
        /// </summary>
        /// <param name="mystatus"></param>
        private void SaveStatus(string mystatus)
        {
            ErrMsg = "";
            HttpValid.Init();
            string myApi = "";
            // OnCmd only passes these three action names.
            switch (mystatus)
            {
                case "cancelAsk":
                    myApi = "/pc/order/cancelAsk"; //取消待问
                    break;
                case "cancelDel":
                    myApi = "/pc/audit/revertDel"; //取消删除
                    break;
                case "revert":
                    myApi = "/pc/audit/revert"; //恢复树脂
                    break;
            }

            int timeout = 30;
            // The post body is built from parallel key and value arrays, so it pairs "id" with the
            // current OId.
            string[] vs1 = { "id" }, vs2 = { this.OId };
            string Data = FunctionHelp.f_get_postbody(vs1, vs2);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(myApi, LoginInfo.CurrentUser.post_token, Data, timeout);
                // On success, the server's message is replaced with a fixed success text.
                // Otherwise the server's own message or the exception text is shown.
                if (result != null && FunctionHelp.CheckOnLine(result.code)) { result.msg = "操作成功！"; }
            }
            catch (Exception ex)
            {
                result = Result.Error("保存状态失败！" + ex.Message);
            }

            (myPage as OrderCx).DgRefresh(0);
            FunctionHelp.ShowMsgBox(result.msg, 1);
        }

        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <param name="pageCur"></param>
        /// <returns></returns>
        public int MultiSearch(int pageCur)
        {
            // 0 means keep the current page. For example, with PageCur 3, MultiSearch(0) queries
            // page 3 and MultiSearch(5) moves to page 5. A PageCur still at 0 is forced to 1.
            if (pageCur != 0) PageCur = pageCur;
            if (PageCur == 0) PageCur = 1;
            int vTotal = 0;
            ErrMsg = "";
            HttpValid.Init();
            // The values are concatenated as they are, so empty StartTime, EndTime or KeyWord
            // values send empty parameters.
            string url = "/pc/audit/getOrderList" + "?keywords=" + KeyWord + "&key_type=1" + "&size=" + PageSize + "&page=" + PageCur + "&sid=0" + "&status=" + Filter + "&start_time=" + StartTime + "&end_time=" + EndTime;
            int timeout = 30;
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, null, timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    // result.data arrives as an untyped object, so a JSON round trip converts it
                    // into PageList. A second round trip turns its data into OrderInfo[].
                    string str = JsonConvert.SerializeObject(result.data);
                    PageList pl = JsonConvert.DeserializeObject<PageList>(str);
                    str = JsonConvert.SerializeObject(pl.data);         //第二次序列化
                    OrderSh = JsonConvert.DeserializeObject<OrderInfo[]>(str);
                    vTotal = pl.total;
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取订单列表失败！" + ex.Message);
            }
            // A result code of 0 counts as failure: the message goes to ErrMsg and the method
            // returns 0. Otherwise it returns the server's total, which stays 0 if CheckOnLine
            // rejected the code.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return 0;
            }
            else
            {
                return vTotal;
            }
        }

    }

}
