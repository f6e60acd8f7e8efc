/*
 * Shows the wallet log for one account and tops it up. The id passed to the constructor is kept in
 * ClinicId and sent as uid by both calls. GetLine fills MyRels from the paged log response, and
 * SaveMoney posts Money to the top-up endpoint. After an accepted top-up the log is reloaded, and
 * the outcome is shown in an alert.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;

namespace PelroLor.ViewModels
{
    internal class UserSetPayMViewModel : BindableBase
    {
        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        /// <summary>
        /// 公共提示信息
        /// </summary>
        private string commonMsg;
        public string CommonMsg
        {
            get { return commonMsg; }
            set { SetProperty(ref commonMsg, value); }
        }


        private string money;
        public string Money
        {
            get { return money; }
            set { SetProperty(ref money, value); }
        }

        private string userType;
        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }

        private string clinicId;
        public string ClinicId
        {
            get { return clinicId; }
            set { SetProperty(ref clinicId, value); }
        }

        public string ClinicName { get; set; }

        private PayMoney[] pays;
        public PayMoney[] Pays
        {
            get { return pays; }
            set { SetProperty(ref pays, value); }
        }

        private RelPay[] myRels;
        public RelPay[] MyRels
        {
            get { return myRels; }
            set { SetProperty(ref myRels, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }

        public class TmpUser
        {
            public UserInfo user { get; set; }

        }

        /// <summary>
        /// _clinicId selects the account whose log is loaded and topped up; UserType comes from the
        /// login session.
        /// </summary>
        public UserSetPayMViewModel(string _clinicId)
        {
            ClinicId = _clinicId;
            UserType = LoginInfo.CurrentUser.UserType;
            FunctionHelp.InvokeAsyncMethod(() => GetLine());
        }


        public ArrayList mySelVal = new ArrayList();


        /// <summary>
        /// Posts uid=ClinicId to the wallet log endpoint. It unwraps the paged data through
        /// PageList and reads the rows as RelPay[] into MyRels.
        /// </summary>
        private async Task<string> GetLine()
        {
            ErrMsg = "";
            HttpValid.Init();
            var url = "/api/business/walletLog";
            var timeOut = 30;
            Result res = null;
            var parm = FunctionHelp.f_get_postbody(new string[] { "uid" }, new string[] { ClinicId });
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, parm, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    var str = JsonConvert.SerializeObject(res.data);
                    str =JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(str).data);
                    MyRels = JsonConvert.DeserializeObject<RelPay[]>(str);
                }
            }
            catch (Exception ex)
            {
                res = Result.Error("获取列表失败！" + ex.Message);

            }
            if (res.code == 0)
            {
                ErrMsg = res.msg;
                return "";
            }
            return "";
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="Add"></param>
        public void SaveMoney(int Add)
        {
            if (!FunctionHelp.ChkIsNumber(Money))
            {
                FunctionHelp.ShowAlert("请输入正确的金额！", 2);
                return;
            }
            //init 初始化 
            HttpValid.Init();

            var url = "/api/business/topUp";
            var timeOut = 30;
            var parm = FunctionHelp.f_get_postbody(new string[] { "uid", "money" }, new string[] { ClinicId,Money });
            Result res = null;
            try
            {
                res = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, parm, timeOut);
                if (res != null && FunctionHelp.CheckOnLine(res.code))
                {
                    res.msg = "充值成功！";                         
                    // GetLine contains no await, so the log reload finishes before the alert below
                    // is shown.
                    GetLine();

                }
            }
            catch (Exception ex)
            {
                res = Result.Error("充值失败！" + ex.Message);
            }
            // res stays null only if HttpPost returned null without throwing, and in that case no
            // alert appears.
            if (res != null)
            {
                FunctionHelp.ShowAlert(res.msg, 2);
            }

        }


    }
}
