/*
 * Loads meeting account data into a bindable view model. The constructor starts GetUsername
 * through FunctionHelp.InvokeAsyncMethod. GetUsername posts to the meeting endpoint with the
 * current user's post token and maps the response data into MeetInfo. Request failures are exposed
 * through the bindable ErrMsg property.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace PelroLor.ViewModels
{
    internal class MeetingViewModel : BindableBase
    {
        private string errMsg;        
        private MeetInfo myData;

        public DelegateCommand<object> MyEscape { get; set; }

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        public MeetInfo MyData
        {
            get { return myData; }
            set { SetProperty(ref myData, value); }
        }
        public MeetingViewModel()
        {
            FunctionHelp.InvokeAsyncMethod<string>(GetUsername);
       }

        public async Task<string> GetUsername()
        {
            // Clears any earlier error before a new request.
            ErrMsg = "";
            HttpValid.Init();
            var api = "/api/meet/getUsername";
            int times = 30;
            Result rs = null;
            try
            {
                rs = HttpValid.HttpPost(api, LoginInfo.CurrentUser.post_token, null, times);
                if (rs != null && FunctionHelp.CheckOnLine(rs.code))
                {
                    // The untyped payload is serialized back to JSON and then deserialized, which
                    // turns it into a MeetInfo.
                    string sdata = JsonConvert.SerializeObject(rs.data);
                    myData = JsonConvert.DeserializeObject<MeetInfo>(sdata);
                }
            }
            catch (System.Exception err)
            {
                rs = Result.Error("获取会议账号失败！" + err.Message);
            }
            // A code of 0 is treated as failure, and its message is copied to ErrMsg.
            if (rs.code == 0)
            {
                ErrMsg = rs.msg;
            }
            return "";
        }        
    }
}
