/*
 * Shows one rule article in the ReadWeb window. The constructor stores a rule flag and the page
 * URL, replacing an empty URL with about:blank. Read maps the flag to a search keyword and posts
 * it to the article list endpoint, asking for a single item. It passes the first article's content
 * to the page's SetInfor, and failures are shown in a message box. The view must set myPage before
 * Read or the escape command runs.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Web;
using System.Windows;
using System.Windows.Forms;

namespace PelroLor.ViewModels
{
    class ReadWebViewModel : BindableBase
    {

        public ReadWeb myPage;

        private int ReadFlag;
        private string errMsg;
        private string myUrl;
        private string keywords;
        /// <summary>
        /// Shape of one article in the response; only content is used.
        /// </summary>
        private class InforRes
        {
            public string title { get; set; }
            public string content { get; set; }
        }
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        public string MyUrl
        {
            get { return myUrl; }
            set { SetProperty(ref myUrl, value); }
        }
        public string KeyWords
        {
            get { return keywords; }
            set { SetProperty(ref keywords, value); }
        }



        public DelegateCommand<object> MyEscape { get; set; }

        public ReadWebViewModel(int flag,string url)
        {
            ReadFlag = flag;
            MyUrl = url == "" ? "about:blank" : url;
            MyEscape = new DelegateCommand<object>(OnEscape);
        }

        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }



        public void Read()
        {
   
            ErrMsg = "";
            // Flags other than 1, 2 and 3 leave KeyWords as it was, so the request goes out with
            // the earlier keyword.
            switch (ReadFlag)
            {
                case 1:
                    KeyWords = "下单规则";
                    break;
                case 2:
                    KeyWords = "接单规则";
                    break;
                case 3:
                    KeyWords = "处罚标准";
                    break;
            }
            HttpValid.Init();
            string url = "/api/article/getArticleList";
            int outTime = 30;
            // Page "1" with size "1" requests only the first matching article.
            string postBody = FunctionHelp.f_get_postbody(new string[] { "page", "size", "keywords" }, new string[] { "1" , "1",KeyWords });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, outTime);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                         
                        // result.data is re-serialized so it can be read as a PageList; its data
                        // part is then parsed as the article array.
                        string tmp = JsonConvert.SerializeObject(result.data);
                        PageList pager = JsonConvert.DeserializeObject<PageList>(tmp);
                        tmp = pager.data.ToString();
                        InforRes[] objList = JsonConvert.DeserializeObject<InforRes[]>(tmp);

                        // An empty list leaves the page content untouched.
                        if (objList.Length > 0)
                        {
                            myPage.SetInfor(objList[0].content);
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                result = Result.Error("加载规则失败！" + ex.Message);
                FunctionHelp.ShowMsgBox(result.msg, 1);
            }

        }
    }


}
