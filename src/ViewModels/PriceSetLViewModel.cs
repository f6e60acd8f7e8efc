/*
 * Backs a window that lists the products of a chosen factory, one page at a time. The constructor
 * sets the page size to 12, starts on page 1 with no factory chosen (FactoryId "0", FactoryIdx
 * -1), and loads the factory list before it returns. The search button stores the typed keywords,
 * resets to page 1 and calls DgRefresh on the PriceSetL window. GetProducts fetches one page using
 * the keywords, PageCur and FactoryId held here, and returns the total row count the server
 * reports.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;

namespace PelroLor.ViewModels
{
    class PriceSetLViewModel : BindableBase
    {
        /// <summary>
        /// Search text set by the search command and added unchanged to the product query URL. It
        /// stays null until the first search.
        /// </summary>
        public string keywords { get; set; }

        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        /// <summary>
        /// The window this view model drives. OnEscape closes it and OnCmd casts it to PriceSetL,
        /// so the view must assign it before either command runs.
        /// </summary>
        public Window myPage;

        private AuditInfo[] factorys;
        public AuditInfo[] Factorys
        {
            get { return factorys; }
            set { SetProperty(ref factorys, value); }
        }

        private string myTitle = "";
        public string MyTitle
        {
            get { return myTitle; }
            set { SetProperty(ref myTitle, value); }
        }

        private int factory_Idx;
        public int FactoryIdx
        {
            get { return factory_Idx; }
            set { SetProperty(ref factory_Idx, value); }
        }

        private string factoryName;
        public string FactoryName
        {
            get { return factoryName; }
            set { SetProperty(ref factoryName, value); }
        }

        private string factoryId;
        public string FactoryId
        {
            get { return factoryId; }
            set { SetProperty(ref factoryId, value); }
        }

        private Product[] products;
        public Product[] Products
        {
            get { return products; }
            set { SetProperty(ref products, value); }
        }

        private int myType;
        public int MyType
        {
            get { return myType; }
            set { SetProperty(ref myType, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> MyEscape { get; set; }

        /// <summary>
        /// Sent as the size and page query values. GetProducts treats a current page of 0 as page
        /// 1.
        /// </summary>
        public int PageSize { get; set; }
        public int PageCur { get; set; }

        public PriceSetLViewModel()
        {
            MyType = 2;
            PageSize = 12;
            PageCur = 1;
            // -1 means no factory is picked. GetFactory sets it to 0 only when exactly one factory
            // comes back.
            FactoryIdx = -1;
            // "0" is sent as the uid filter until a factory is chosen.
            FactoryId = "0";
            MyTitle = "请输入加工厂名称";
            this.MyCmd = new DelegateCommand<object>(this.OnCmd);
            this.MyEscape = new DelegateCommand<object>(this.OnEscape);
            // HttpPost returns a Result directly, so the factory request has finished by the time
            // the constructor returns.
            GetFactory("");
        }
        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }

        private void OnCmd(object cmdParams)
        {
            // The action is chosen by the sender's public Name property, read through reflection.
            // A sender without that property leaves the name empty, and no branch runs.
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
            if (bntCmd == "btnSearch")
            {
                // A new search always restarts at page 1 before the grid is refreshed.
                PageCur = 1;
                keywords = cmd.Parameter.ToString();
                (myPage as PriceSetL).DgRefresh(1);
            }
        }

        public int GetProducts(int pageCur)
        {
            // A pageCur of 0 keeps the current page. For example, GetProducts(0) after page 3
            // fetches page 3 again, while GetProducts(5) moves to page 5. If the stored page is
            // also 0, it becomes 1.
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0)
            {
                PageCur = 1;
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/goods/datalist?size=" + PageSize.ToString() + "&page=" + PageCur.ToString() + "&uid=" + FactoryId + "&keywords=" + keywords;
            int timeOut = 30;
            int total = 0;
            Result res = null;
            try
            {
                res = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeOut);
                // Cleared before parsing, so a rejected or failed request leaves an empty grid
                // instead of the previous page.
                Products = new Product[] { };
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    // res.data is serialized again and parsed as PageList to reach total and the
                    // nested data array. That array is then parsed a second time as Product[].
                    string dataString = JsonConvert.SerializeObject(res.data);
                    PageList pageList = JsonConvert.DeserializeObject<PageList>(dataString);
                    total = pageList.total;
                    dataString = JsonConvert.SerializeObject(pageList.data);
                    Products = JsonConvert.DeserializeObject<Product[]>(dataString);
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取列表失败！" + e.Message);
                // On an exception the method returns a count of 0, and Products stays empty.
                return 0;
            }
            // A code of 0 marks a server-side failure. Its message goes to ErrMsg and the method
            // returns 0.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return 0;
            }
            return total;
        }

        public void GetFactory(string keywords)
        {
            // A null keyword becomes empty, so the post body still carries a keywords value.
            if (keywords == null)
            {
                keywords = "";
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/user/get_user_list";
            string[] paras = { "type", "keywords" };
            // The user list is filtered by type "2", the same value the constructor puts in
            // MyType.
            string[] values = { "2", keywords };
            string postBody = FunctionHelp.f_get_postbody(paras, values);
            int timeOut = 30;
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, timeOut);
                if (res != null)
                {
                    if (FunctionHelp.CheckOnLine(res.code))
                    {
                        string dataString = JsonConvert.SerializeObject(res.data);
                        Factorys = JsonConvert.DeserializeObject<AuditInfo[]>(dataString);
                    }
                    // Exactly one match is selected automatically, copying its id and name into
                    // FactoryId and FactoryName. Zero or several matches set the index to -1 but
                    // leave FactoryId as it was.
                    if (Factorys != null && Factorys.Length == 1)
                    {
                        FactoryIdx = 0;
                        FactoryId = Factorys[FactoryIdx].id;
                        FactoryName = Factorys[FactoryIdx].name;
                    }
                    else
                    {
                        FactoryIdx = -1;
                    }
                }
            }
            catch (Exception e)
            {
                res = Result.Error("获取失败！" + e.Message);
            }
            // A code of 0 puts the message into ErrMsg, and Factorys keeps whatever value it
            // already had.
            if (res.code == 0)
            {
                ErrMsg = res.msg;
            }
        }

        private class UserRes
        {
            public int total { get; set; }
            public int last_page { get; set; }
            public Product[] data { get; set; }
        }
    }
}
