/*
 * Drives a return-order search window. The constructor starts loading three filter sources
 * (factories, designers and order statuses), sets the filters to defaults and wires the commands.
 * MultiSearch posts the filters and page to the return-list endpoint, stores the rows in OrderSh
 * and returns the total count. Each loader posts with the login token and unwraps the paged data
 * when CheckOnLine accepts the code. When the result code is 0, it copies the message into ErrMsg
 * instead.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.ViewModels
{
    class ReturnCxViewModel : BindableBase
    {
        private string keyWord;
        private string errMsg;
        /// <summary>
        /// Set by the owning window. OnEscape closes it, and OnCmd casts it to ReturnCx, so it must
        /// be that type for the search button to work.
        /// </summary>
        public Window myPage;

        private string isAsk;
        private string startTime;
        private string endTime;
        private string status;
        private string desId;

        private DesInfo[] desInfoAll;
        private string factoryId;

        private AuditInfo[] factorys;

        private DictData[] myStatus;
        private OrderInfo[] orderSh;

        public string KeyWord
        {
            get { return keyWord; }
            set { SetProperty(ref keyWord, value); }
        }

        

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        public string IsAsk
        {
            get { return isAsk; }
            set { SetProperty(ref isAsk, value); }
        }
        public string StartTime
        {
            get { return startTime; }
            set { SetProperty(ref startTime, value); }
        }

        public string EndTime
        {
            get { return endTime; }
            set { SetProperty(ref endTime, value); }
        }

        public string Status
        {
            get { return status; }
            set { SetProperty(ref status, value); }
        }
        public string DesId
        {
            get { return desId; }
            set { SetProperty(ref desId, value); }
        }

        public DesInfo[] DesInfoAll
        {
            get { return desInfoAll; }
            set { SetProperty(ref desInfoAll, value); }
        }

        public string FactoryId
        {
            get { return factoryId; }
            set { SetProperty(ref factoryId, value); }
        }

        public AuditInfo[] Factorys
        {
            get { return factorys; }
            set { SetProperty(ref factorys, value); }
        }

        public DictData[] MyStatus
        {
            get { return myStatus; }
            set { SetProperty(ref myStatus, value); }
        }



        public OrderInfo[] OrderSh
        {
            get { return orderSh; }
            set { SetProperty(ref orderSh, value); }
        }



        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }

        public ReturnCxViewModel()
        {
            FunctionHelp.InvokeAsyncMethod<string>(GetFactoryAsync);
            FunctionHelp.InvokeAsyncMethod<string>(GetDesignerAsync);
            FunctionHelp.InvokeAsyncMethod<string>(GetStatus);
            // Twelve rows per page. Filters of "0" and empty dates mean no restriction, and "0"
            // matches the 全部 status entry added by GetStatus.
            PageSize = 12;
            PageCur = 1;
            FactoryId = "0";
            // Assigns the backing field directly, so no change notification is raised for DesId
            // here.
            desId = "0";
            Status = "0";
            IsAsk = "0";
            StartTime = "";
            EndTime = "";
            
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }

        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }



        public int PageSize { get; set; }

        public int PageCur { get; set; }


        /// <summary>
        /// Finds the triggering control by reading its Name property through reflection, so the
        /// sender is expected to expose one. Only btnSearch has an action.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            //****************//****************//****************//****************//****************
            //**************** DelegateCommand参数传递值 方式 partameter ****************//****************
            //****************//****************//****************//****************//****************
            ExCommandParameter arg = (ExCommandParameter)cmdParams;

            string objectName = string.Empty;

            foreach (PropertyInfo Property in arg.Sender.GetType().GetProperties())
            {
                if (Property.Name == "Name")
                {
                    objectName = Property.GetValue(arg.Sender).ToString();
                    break;
                }
            }


            switch (objectName)
            {

                case "btnSearch":
                    // Resetting PageCur first means a new search always starts from the first
                    // page.
                    PageCur = 1;
                    (myPage as ReturnCx).DgRefresh(1);
                    break;

            }


        }



        /// <summary>
        /// A pageCur of 0 keeps the current page, and any other value replaces it. For example,
        /// MultiSearch(0) with PageCur 3 fetches page 3, while MultiSearch(5) fetches page 5. A
        /// stored page of 0 is raised to 1.
        /// </summary>
        public int MultiSearch(int pageCur)
        {
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0)
            {
                PageCur = 1;
            }
            int totalSize = 0;
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/order/return_list";
            int outTime = 30;
            // Keys and values are paired by position, so both arrays must keep the same order;
            // type is fixed at "0".
            string postBody = FunctionHelp.f_get_postbody(new string[] { "type", "page", "size", "keywords", "status", "sid", "fid", "start_time", "end_time" }, new string[] { "0", PageCur.ToString(), PageSize.ToString(), KeyWord, Status, DesId, FactoryId, StartTime, EndTime });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, outTime);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string tmp = Newtonsoft.Json.JsonConvert.SerializeObject(result.data);
                        PageList pager =
                            Newtonsoft.Json.JsonConvert.DeserializeObject<PageList>(tmp);

                        tmp = Newtonsoft.Json.JsonConvert.SerializeObject(pager.data);
                        OrderSh =
                            Newtonsoft.Json.JsonConvert.DeserializeObject<OrderInfo[]>(tmp);

                        // Returns the server's total for paging, not the number of rows on this
                        // page.
                        totalSize = pager.total;
                    }

                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取加工厂失败！" + ex.Message);
            }
            // A result code of 0 is treated as failure: its message goes to ErrMsg and the count
            // returned is 0. This includes the error result built after an exception.
            if(result.code == 0)
            {
                ErrMsg = result.msg;
                return 0;
            }    
            return totalSize;
        }



        /// <summary>
        /// 获取加工厂
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetFactoryAsync()
        {

            // Loads with an empty keyword, which gives the unfiltered first 20 factories.
            GetFactory("");
            return "";
        }

        public void GetFactory(string keywords)
        {
            // A null keyword becomes an empty string before the body is built.
            if(keywords == null)
            {
                keywords = "";
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = $"/pc/user/getUserList";
            // Requests the first page of 20 users of type "2", matched on keywords with key_type
            // "2".
            string postBody = FunctionHelp.f_get_postbody(new string[] { "type", "keywords", "page", "size" , "key_type" }, new string[] { "2", keywords, "1", "20" ,"2"});
            int outTime = 30;
            Result result = null;

            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, outTime);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {


                        string tmp = Newtonsoft.Json.JsonConvert.SerializeObject(result.data);
                        PageList pager = Newtonsoft.Json.JsonConvert.DeserializeObject<PageList>(tmp);
                        tmp = Newtonsoft.Json.JsonConvert.SerializeObject(pager.data);
                        Factorys =
                            Newtonsoft.Json.JsonConvert.DeserializeObject<AuditInfo[]>(tmp);
                        
                    }
                    // When exactly one factory comes back, its id is preselected; otherwise the
                    // filter falls back to "0". This check runs on whatever Factorys holds, even
                    // when CheckOnLine rejected the code. It writes the field directly, so no
                    // FactoryId change notification is raised.
                    if( Factorys != null && Factorys.Length == 1)
                    {
                        factoryId = factorys[0].id;
                    }
                    else
                    {
                        factoryId = "0";
                    }    

                }

            }
            catch (Exception ex)
            {
                result = Result.Error("获取加工厂失败！" + ex.Message);

            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
            }
         
        }



        /// <summary>
        /// 获取订单状态
        /// </summary>
        /// <returns></returns>
        async Task<string> GetStatus()
        {

                // Reads sys_order_status through Common rather than a request here; a null
                // dictionary leaves MyStatus unset.
                DictData[] myStatus = Common.GetDictData("sys_order_status");
                if (myStatus == null)
                {
                    return "";
                }
                // The appended 全部 entry carries value "0", matching the Status default.
                myStatus = ImTools.ArrayTools.Append<DictData>(myStatus, new DictData
                {
                    label = "全部",
                    @status = "1",
                    value = "0"
                });
                MyStatus = myStatus;
           
            return "";
        }



        public async Task<string> GetDesignerAsync()
        {

            // Loads the first 20 designers with an empty name filter.
            GetDesigner("");
            return "";
        }

        public void GetDesigner(string keywords)
        {
            Result result = null;
            ErrMsg = "";
            HttpValid.Init();
            string url = $"/pc/audit/getDesignerPageList";
            int outTime = 30;
            // keywords goes in unchanged as the name filter; unlike GetFactory, a null is not
            // replaced.
            string postBody = FunctionHelp.f_get_postbody(new string[] { "page", "size", "name" }, new string[] { "1", "20", keywords });
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, outTime);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {


                        string tmp = Newtonsoft.Json.JsonConvert.SerializeObject(result.data);
                        PageList pager = Newtonsoft.Json.JsonConvert.DeserializeObject<PageList>(tmp);
                        tmp = Newtonsoft.Json.JsonConvert.SerializeObject(pager.data);
                        DesInfoAll =
                            Newtonsoft.Json.JsonConvert.DeserializeObject<DesInfo[]>(tmp);



                    }

                }

            }
            catch (Exception ex)
            {
                result = Result.Error("获取设计师列表失败！" + ex.Message);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return;
            }
        }
    }
}
