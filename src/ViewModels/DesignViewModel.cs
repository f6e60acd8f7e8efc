/*
 * Lists designers (DesInfo) page by page and reorders them. The list is filtered by Keywords and
 * IsTryout. GetDesigner posts page, size, name and is_tryout, and DesInfoAll receives the rows.
 * Sort buttons call SetSort with the designer id and a type code. On success SetSort reloads the
 * current page through GetDesigner(0). Search asks the Design window's DgRefresh to reload from
 * page 1.
 */
using PelroLor.Utils;
using PelroLor.Models;
using PelroLor.Views;
using System;
using System.Collections;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using Prism.Mvvm;
using Newtonsoft.Json;
using Prism.Commands;

namespace PelroLor.ViewModels
{
    class DesignViewModel : BindableBase
    {
        #region 属性
        private string patient_name;

        public string Patient_name
        {
            get { return patient_name; }
            set { SetProperty(ref patient_name, value); }
        }
        private int is_tryout;

        /// <summary>
        /// Sent as is_tryout with both the list request and the sort request.
        /// </summary>
        public int IsTryout
        {
            get { return is_tryout; }
            set { SetProperty(ref is_tryout, value); }
        }
        /// <summary>
        /// 搜索关键词
        /// </summary>
        public string key_words;

        /// <summary>
        /// 一次通过时，使用的单号
        /// </summary>
        public string OId { get; set; }

        public ArrayList mySelVal = new ArrayList();

        /// <summary>
        /// 页码
        /// </summary>
        public int PageCur { get; set; }
        /// <summary>
        /// 每页记录数
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Wraps the public key_words field; writing the field directly skips the change
        /// notification. Its value is sent as name in GetDesigner.
        /// </summary>
        public string Keywords
        {
            get { return key_words; }
            set
            {
                SetProperty(ref key_words, value);
            }
        }

        private DesInfo[] desInfoAll;

        public DesInfo[] DesInfoAll
        {
            get { return desInfoAll; }
            set
            {
                SetProperty(ref desInfoAll, value);
            }
        }

        /// <summary>
        /// 错误提示
        /// </summary>
        private string errMsg = "";
        public string ErrMsg
        {
            get { return errMsg; }
            set
            {
                SetProperty(ref errMsg, value);
            }
        }

        public DelegateCommand<object> MyCmd { get; set; }

        private string selCheck = "";
        public string SelCheck
        {
            get { return selCheck; }
            set
            {
                SetProperty(ref selCheck, value);
            }
        }
        public Window myPage;
        /// <summary>
        /// 标题
        /// </summary>
        private string myTitle = "";
        public string MyTitle
        {
            get { return myTitle; }
            set
            {
                SetProperty(ref myTitle, value);
            }
        }

        public DelegateCommand<object> MyEscape { get; set; }
        #endregion

        #region 命令
        #endregion

        #region 初始化
        /// <summary>
        /// Only PageSize is set and nothing is loaded here. PageCur stays 0 until GetDesigner
        /// receives a nonzero page.
        /// </summary>
        public DesignViewModel()
        {

            //设置每页记录数
            PageSize = 10;
            //命令
            this.MyCmd = new DelegateCommand<object>(this.OnCmd);
            this.MyEscape = new DelegateCommand<object>(this.OnEscape);
        }

        private void OnEscape(object cmdParams)
        {
           myPage.Close();
        }

        /// <summary>
        /// 设置设计师的接单状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        private void SetSort(string id, string type)
        {
            Result req = null;
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/audit/setUserSort";
            int timeout = 30;
            string[] paramKeys = { "id", "type", "is_tryout" };
            string[] paramVals = { id, type, IsTryout.ToString() };

            string posBody = FunctionHelp.f_get_postbody(paramKeys, paramVals);

            try
            {
                req = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, posBody, timeout);
                // On success the list is reloaded with 0, which keeps the current page.
                if (req != null && FunctionHelp.CheckOnLine(req.code))
                {
                    //刷新列表
                    GetDesigner(0);
                }
            }
            catch (Exception ex)
            {
                req = Result.Error("排序失败！" + ex.Message);
            }
            // Code 0, from the server or the catch block, shows an alert. Success shows nothing
            // beyond the reload.
            if (req.code == 0)
            {
                FunctionHelp.ShowAlert(req.msg, 2);
            }
        }

        /// <summary>
        /// 指定页码显示数据集合
        /// </summary>
        /// <param name="pageCur">页码,为0时，刷新当前页</param>
        public int GetDesigner(int pageCur)
        {
            int total = 0;
            // A pageCur of 0 keeps PageCur. For example, GetDesigner(2) sends page 2 with size 10,
            // and a later GetDesigner(0) sends page 2 again. A PageCur of 0 is sent as is.
            if (pageCur != 0) { PageCur = pageCur; }

            Result req = null;
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/audit/getDesignerPageList";
            int timeout = 30;
            string[] paramKeys = { "page", "size", "name" ,"is_tryout"};
            string[] paramVals = { PageCur.ToString(), PageSize.ToString(), Keywords, IsTryout.ToString() };

            string posBody = FunctionHelp.f_get_postbody(paramKeys, paramVals);

            

            try
            {
                req = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, posBody, timeout);
                if (req != null && FunctionHelp.CheckOnLine(req.code))
                {
                    // req.data is parsed as PageList to get the total, then list.data is parsed as
                    // DesInfo rows. On failure DesInfoAll keeps its previous rows.
                    string body = Newtonsoft.Json.JsonConvert.SerializeObject(req.data);
                    PageList list = Newtonsoft.Json.JsonConvert.DeserializeObject<PageList>(body);
                    total = list.total;
                    body = Newtonsoft.Json.JsonConvert.SerializeObject(list.data);
                    DesInfoAll = Newtonsoft.Json.JsonConvert.DeserializeObject<DesInfo[]>(body);
                }
            }
            catch (Exception ex)
            {
                req = Result.Error("获取设计师列表失败！" + ex.Message);
            }
            // Both branches return total, which stays 0 unless the parse succeeded.
            if (req.code == 0)
            {
                ErrMsg = req.msg;
                return total;
            }

            return total;

        }

        private void OnCmd(object cmdParams)
        {
            ExCommandParameter parm = (ExCommandParameter)cmdParams;
            string cmdName = string.Empty;
            foreach (PropertyInfo cInfo in parm.Sender.GetType().GetProperties())
            {
                if (cInfo.Name == "Name")
                {
                    cmdName = cInfo.GetValue(parm.Sender, null).ToString();
                    break;
                }
            }

            switch (cmdName)
            {
                // Search only asks the window to reload from page 1, using Keywords as currently
                // set.
                case "btnSearch":
                    (myPage as Design).DgRefresh(1);
                    break;
                // parm.Parameter carries the designer id. btnUp1, btnUp0 and btnDown0 send type
                // "1", "2" and "3" to setUserSort.
                case "btnUp1":
                    this.SetSort(parm.Parameter.ToString(), "1");
                    break;
                case "btnUp0":
                    this.SetSort(parm.Parameter.ToString(), "2");
                    break;
                case "btnDown0":
                    this.SetSort(parm.Parameter.ToString(), "3");
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
