/*
 * Lets the user choose the top-level categories they specialize in and saves the choice on their
 * profile as a comma-separated id list. GetInfo reads the stored list from /api/user/info into
 * ExcelIds. GetCate waits for GetInfo, loads categories from /pc/goodsCate/getTopList, marks each
 * one IsSelected when its id appears in ExcelIds, then publishes them through MyCates. A click on
 * btnSave sends ExcelIds back to /api/user/update. ExcelIds is the state shared between loading,
 * the bound view and saving.
 */
using System.Reflection;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows;
using System.Security.Policy;
using System.Threading.Tasks;

namespace PelroLor.ViewModels
{
    internal class UserSetSpecialityViewModel : BindableBase
    {
        private string errMsg;
        private string commonMsg;
        /// <summary>
        /// Comma-separated ids of the chosen categories; it starts as "0" until GetInfo replaces it
        /// with the stored value.
        /// </summary>
        private string excelIds;
        private CateGory[] myCates;
        public string ErrMsg
        {
            get { return errMsg; }
            set
            {
                SetProperty<string>(ref errMsg, value, "ErrMsg");
            }
        }
        public string CommonMsg
        {
            get { return commonMsg; }
            set
            {
                SetProperty<string>(ref commonMsg, value, "CommonMsg");
            }
        }
        public string ExcelIds
        {
            get { return excelIds; }
            set
            {
                SetProperty<string>(ref excelIds, value, "ExcelIds");
            }
        }
        public CateGory[] MyCates
        {
            get { return myCates; }
            set
            {
                SetProperty<CateGory[]>(ref myCates, value, "MyCates");
            }
        }
        public DelegateCommand<object> MyCmd { get; set; }
        public UserSetSpecialityViewModel()
        {
            ExcelIds = "0";
            FunctionHelp.InvokeAsyncMethod<string>(GetInfo);
            MyCmd = new DelegateCommand<object>(OnCmd);
            FunctionHelp.InvokeAsyncMethod<string>(GetInfo);
            FunctionHelp.InvokeAsyncMethod<string>(GetCate);
        }
        /// <summary>
        /// 获取擅长分类
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetCate()
        {
            await GetInfo();//先取已存的 ExcelIds，再标出已选分类
            ErrMsg = "";
            HttpValid.Init();
            string reqServiceUrl2 = "/pc/goodsCate/getTopList";
            int serviceTimeoutS2 = 30;
            // The category type is sent under the key "type".
            string f_get_bodystr = FunctionHelp.f_get_postbody(new string[] { "type" }, new string[] { "9", null, null, null, null });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(reqServiceUrl2, LoginInfo.CurrentUser.post_token, f_get_bodystr, serviceTimeoutS2);
                // Categories are published only when a response exists and
                // FunctionHelp.CheckOnLine accepts its code.
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    string getDataStr2 = JsonConvert.SerializeObject(result.data);
                    CateGory[] cates = JsonConvert.DeserializeObject<CateGory[]>(getDataStr2);
                    // Each category is checked against the split list; for example ExcelIds "3,7"
                    // marks the categories whose id matches "3" or "7" and leaves the rest
                    // unselected.
                    Array.ForEach(cates, c => c.IsSelected = FunctionHelp.f_split(ExcelIds, ",").Contains(c.id));
                    // Assigned after marking, so the view receives the array with its selection
                    // already set.
                    MyCates = cates;
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取列表失败！" + ex.Message);
            }
            // Code 0 counts as failure and its message goes to ErrMsg.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }
        public async Task<string> GetInfo()
        {
            ErrMsg = "";
            HttpValid.Init();
            string reqServiceUrl2 = "/api/user/info";
            int serviceTimeoutS2 = 30;
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(reqServiceUrl2, LoginInfo.CurrentUser.post_token, "", serviceTimeoutS2);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    // data is expected to hold a user object, so it is re-serialized and parsed
                    // into the TmpUser wrapper to reach user.excel.
                    TmpUser auditors = JsonConvert.DeserializeObject<TmpUser>(JsonConvert.SerializeObject(result.data));
                    // If data has no user, reading auditors.user throws, and the catch below turns
                    // that into an error result.
                    ExcelIds = auditors.user.excel;
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("获取失败！" + ex.Message);
            }
            // On a code of 0 the message is shown through ErrMsg and ExcelIds keeps its previous
            // value.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
            return "";
        }
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter p = (ExCommandParameter)cmdParams;
            string btnName = string.Empty;
            var q = p.Sender.GetType().GetProperties();
            foreach (PropertyInfo d in q)
            {
                if (d.Name == "Name")
                {
                    btnName = d.GetValue(p.Sender).ToString();
                    break;
                }
            }
            if (btnName == "btnSave")
            {
                // preventSec is called with false before the save and with true after it,
                // bracketing the synchronous SaveExcel on the clicked control.
                FunctionHelp.preventSec(((DependencyObject)p.Sender),false);
                SaveExcel();
                FunctionHelp.preventSec(((DependencyObject)p.Sender),true);
            }
        }

        /// <summary>
        /// 保存擅长分类
        /// </summary>
        public void SaveExcel()
        {
            HttpValid.Init();
            string reqServiceUrl2 = "/api/user/update";
            int serviceTimeoutS2 = 30;
            // The whole current ExcelIds string is sent as the "excel" field.
            string f_get_bodystr = FunctionHelp.f_get_postbody(new string[] { "excel"}, new string[] { ExcelIds });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(reqServiceUrl2, LoginInfo.CurrentUser.post_token, f_get_bodystr, serviceTimeoutS2);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    // The server message is replaced with a fixed success text.
                    result.msg = "保存成功！";
                }
            }
            catch (Exception ex)
            {
                result = Result.Error("保存失败！" + ex.Message);
            }
            // Shows either the success text or the error text produced in the catch.
            FunctionHelp.ShowMsgBox(result.msg, 2);
        }
        /// <summary>
        /// Wrapper matching the /api/user/info response, whose data holds a user object.
        /// </summary>
        public class TmpUser
        {
            public UserInfo user { get; set; }
        }
    }
}
