/*
 * Loads an order's history for a read-only popup: log entries by OId and progress entries by HId.
 * Both loads start from the constructor; progress is requested only when HId is neither empty nor
 * "0", so Progresses stays null otherwise. Each loader posts its id with the user's token, binds
 * the response array to its property, and copies the message into ErrMsg when the result code is
 * 0.
 */
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using File = PelroLor.Models.File;

namespace PelroLor.ViewModels
{
    internal class PopRawViewModel : BindableBase
    {
        private string errMsg;
        public string ErrMsg
        {
            get => errMsg;
            set => SetProperty(ref errMsg, value);
        }

        /// <summary>
        /// Window closed by Escape; the constructor does not set it, so the view must assign it.
        /// </summary>
        public PopRaw myPage;

        private Log[] logs;
        public Log[] Logs
        {
            get => logs;
            set => SetProperty(ref logs, value);
        }

        private Pregress[] progresses;
        public Pregress[] Progresses
        {
            get => progresses;
            set => SetProperty(ref progresses, value);
        }

        public DelegateCommand<object> MyEscape { get; set; }
		
		public string OId
        {
            get;
            set;
        }
		
		public string HId
        {
            get;
            set;
        }


        public PopRawViewModel(string _oId,string _hId)
        {
			
            OId = _oId;
			HId = _hId;
            MyEscape = new DelegateCommand<object>(OnEscape);
            FunctionHelp.InvokeAsyncMethod<string>(GetLogs);
            // A HId of "0" is handled like a missing one, so no progress request is made.
            if (!string.IsNullOrEmpty(HId) && HId!="0")
                FunctionHelp.InvokeAsyncMethod<string>(GetProcess);
            
        }

        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }


       

        /// <summary>
        /// Has no await, so it runs synchronously when invoked; the untyped response data is
        /// round-tripped through JSON to produce the Log array.
        /// </summary>
        private async Task<string> GetLogs()
        {
            ErrMsg = "";

            HttpValid.Init();
            string geturl = "/api/order/getLog";
            int svRetTimeout1 = 30;

            string[] paramNames1 = new string[1] { "id" };
			string[] paramValues1 = new string[1] {OId};
            string mypostbody = FunctionHelp.f_get_postbody(paramNames1, paramValues1);

            Result ret = null;
            try
            {

                ret = HttpValid.HttpPost(geturl, LoginInfo.CurrentUser.post_token, mypostbody, svRetTimeout1);
                if (ret != null && FunctionHelp.CheckOnLine(ret.code))
                {
                    // An offline or failed call leaves Logs at its previous value, null on first
                    // load.
                    var nextlistJson = JsonConvert.SerializeObject(ret.data);
                    Logs = JsonConvert.DeserializeObject<Log[]>(nextlistJson);


                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("取日志详情失败！" + ex.Message);
            }
            if (ret.code == 0)
            {
                ErrMsg = ret.msg;
                return "";
            }

            return "";
        }

        /// <summary>
        /// Same pattern as GetLogs against the progress endpoint, keyed by HId; both use the same
        /// failure message text.
        /// </summary>
        private async Task<string> GetProcess()
        {
            ErrMsg = "";

            HttpValid.Init();
            string geturl = "/api/DraraVo/getProc";
            int svRetTimeout1 = 30;

            string[] paramNames1 = new string[1] { "id" };
            string[] paramValues1 = new string[1] { HId };
            string mypostbody = FunctionHelp.f_get_postbody(paramNames1, paramValues1);

            Result ret = null;
            try
            {

                ret = HttpValid.HttpPost(geturl, LoginInfo.CurrentUser.post_token, mypostbody, svRetTimeout1);
                if (ret != null && FunctionHelp.CheckOnLine(ret.code))
                {
                    var nextlistJson = JsonConvert.SerializeObject(ret.data);
                    Progresses = JsonConvert.DeserializeObject<Pregress[]>(nextlistJson);


                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("取日志详情失败！" + ex.Message);
            }
            if (ret.code == 0)
            {
                ErrMsg = ret.msg;
                return "";
            }

            return "";
        }

    }
}
