/*
 * Performs two edits on one order from a popup, both keyed by the order id given to the
 * constructor: ClearPro asks the server to reset the order and SetCheck saves a has_check value.
 * Each posts a form body with the user's token; when the result code is 0 it shows the message and
 * returns false, otherwise it returns true.
 */
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;
using PelroLor.Models;
using PelroLor.Utils;

namespace PelroLor.ViewModels
{
    internal class PopCroplViewModel : BindableBase
    {
		private string OId;
		
		private string errMsg;
        public string ErrMsg
        {
            get => errMsg;
            set => SetProperty(ref errMsg, value);
        }

        /// <summary>
        /// Initial has_check value for binding; SetCheck sends its own argument and does not update
        /// this property.
        /// </summary>
        private string hsCheck;
        public string HsCheck
        {
            get => hsCheck;
            set => SetProperty(ref hsCheck, value);
        }

       
        public PopCroplViewModel(string oid, string hasCheck)
        {
            OId = oid;
            HsCheck = hasCheck;
        }


        public bool ClearPro()
        {
            ErrMsg = "";

            HttpValid.Init();
            string geturl = "/pc/audit/clearPro";
            int svRetTimeout1 = 30;

            string[] paramNames1 = new string[1] { "id" };
            // A null OId throws here, before any request is made.
            string[] paramValues1 = new string[1] { OId.ToString() };
            string mypostbody = FunctionHelp.f_get_postbody(paramNames1, paramValues1);

            Result ret = null;
            try
            {

                ret = HttpValid.HttpPost(geturl, LoginInfo.CurrentUser.post_token, mypostbody, svRetTimeout1);
                if (ret != null && FunctionHelp.CheckOnLine(ret.code))
                {
                    ret.msg = "重置成功！";
                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("重置失败！" + ex.Message);
            }
            // Only a code of exactly 0 counts as failure; any other code, including an offline
            // one, returns true.
            if (ret.code == 0)
            {
                FunctionHelp.ShowMsgBox(ret.msg,2);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same flow as ClearPro with has_check added; if the display depends on HsCheck, the
        /// caller must update it.
        /// </summary>
        public bool SetCheck(string hasCheck)
        {
            ErrMsg = "";

            HttpValid.Init();
            string geturl = "/api/audit/editHasCheck";
            int svRetTimeout1 = 30;

            string[] paramNames1 = new string[2] { "id", "has_check" };
			string[] paramValues1 = new string[2] { OId.ToString(), hasCheck };
            string mypostbody = FunctionHelp.f_get_postbody(paramNames1, paramValues1);

            Result ret = null;
            try
            {

                ret = HttpValid.HttpPost(geturl, LoginInfo.CurrentUser.post_token, mypostbody, svRetTimeout1);
                if (ret != null && FunctionHelp.CheckOnLine(ret.code))
                {
                    ret.msg = "保存成功！";
                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("保存失败！" + ex.Message);
            }
            if (ret.code == 0)
            {
                FunctionHelp.ShowMsgBox(ret.msg, 2);
                return false;
            }

            return true;
        }

    }
}
