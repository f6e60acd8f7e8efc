/*
 * Shows the installed client version and publishes a next version number with a range to the
 * server. The constructor reads CurVersion from AutoUpdater.config in the application base
 * directory and proposes NewVersion by incrementing the last part through NextVersion and
 * AddVersion. It sets CanSet to 1 only for one specific login name. SetVersion posts NewVersion
 * and RangeVersion, and shows the msg of a result with code 0.
 */
using PelroLor.Utils;
using PelroLor.Views;
using ImTools;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;

namespace PelroLor.ViewModels
{
    class UserVersionViewModel : BindableBase
    {
        #region 变量

        private string curVersion;
        private string newVersion;
        private string rangeVersion;
        private string errMsg;
        private int canSet;
        private string userType;

        public string CurVersion
        {
            get { return curVersion; }
            set => SetProperty(ref curVersion, value);
        }
        public string NewVersion
        {
            get { return newVersion; }
            set => SetProperty(ref newVersion, value);
        }
        public string RangeVersion
        {
            get { return rangeVersion; }
            set => SetProperty(ref rangeVersion, value);
        }
        public string ErrMsg
        {
            get { return errMsg; }
            set => SetProperty(ref errMsg, value);
        }
        public int CanSet
        {
            get { return canSet; }
            set => SetProperty(ref canSet, value);
        }
        public string UserType
        {
            get { return userType; }
            set => SetProperty(ref userType, value);
        }
        #endregion

        public DelegateCommand<object> MyCmd { get; set; }
        #region 函数
        // 累加刷新
        private string[] AddVersion(string[] v1a, int i)
        {
            int k1 = CurVersion.Length - CurVersion.Replace(".", "").Length - 1;
            if (v1a[i] ==( (k1 == 1) ? "99" : "9"))
            {
                v1a[i] = "0"; 
                // Recursing on the part to the left carries the increment; the array is modified
                // in place, and the result is returned up the chain.
                v1a = AddVersion(v1a, (i - 1));
            }
            else
            {
                v1a[i] = (int.Parse(v1a[i]) + 1).ToString();
            }
            return v1a;
        }
        /// <summary>
        /// Splits on dots, increments starting from the last part with carry, then rejoins the
        /// parts with dots in their original order.
        /// </summary>
        private string NextVersion(string v1s)
        {
            string v1s_ = "";
            string[] v1a = v1s.Split('.');
            v1a = AddVersion(v1a, (v1a.Length - 1));
            v1s_ = "";
            for (int i = 0; i < v1a.Length; i++)
            {
                if (v1s_ != "") { v1s_ += "."; }
                v1s_ += v1a[i];
            }
            return v1s_;
        }
        /// <summary>
        /// CanSet is 1 only when the login name equals one fixed value. If the config has no
        /// CurVersion, both CurVersion and NewVersion stay null.
        /// </summary>
        public UserVersionViewModel()
        {
            this.UserType = LoginInfo.CurrentUser.UserType;
            if(LoginInfo.CurrentUser.log_name== "sh000")
            {
                this.CanSet = 1;
            }else
            {
                this.CanSet = 0;
            }
            Config config = Config.LoadConfig(System.AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
            if(config.CurVersion != null)
            {
                CurVersion = config.CurVersion;
                NewVersion = NextVersion(CurVersion);
            }
        }

        /// <summary>
        /// 设置版本号
        /// </summary>
        /// <returns></returns>
        public async Task<string> SetVersion()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/system/editVersion";
            var timeOut = 30;
            Result result = null;
            // Sends whatever NewVersion and RangeVersion currently hold; RangeVersion is not given
            // a value in this class.
            string postbody = FunctionHelp.f_get_postbody(new string[] { "version", "range" }, new string[] { NewVersion, RangeVersion });
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postbody, timeOut);
            }
            catch (Exception ex) { result = Result.Error("设置失败！" + ex.Message); }
            // A result with code 0 is shown in an alert and kept in ErrMsg. Every path returns an
            // empty string, so the return value carries no status.
            if (result.code == 0)
            {
                FunctionHelp.ShowAlert(result.msg, 2);
                this.ErrMsg = result.msg;
                return "";
            }
            return "";
        }
        #endregion
    }
}
