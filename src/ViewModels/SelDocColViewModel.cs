/*
 * Backs a dialog for choosing a doctor and a color for an order. The constructor stores the clinic
 * id, the preset color and the product type. It then hands GetDoctors (skipped for user type "3")
 * and GetDictData to FunctionHelp.InvokeAsyncMethod. GetDictData fills MyColors from the
 * "order_color_default" dictionary, ending with a "其他" entry, and moves a preset color that
 * matches no label into OtherColor. SaveDoctor posts a new doctor for the same clinic and, on
 * success, reloads Doctors through GetDoctors; each request clears ErrMsg and calls HttpValid.Init
 * before posting with the current user's token.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using PelroLor.Models;
using PelroLor.Utils;
using ImTools;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PelroLor.ViewModels
{
    internal class SelDocColViewModel : BindableBase
    {
        private string errMsg;
        public string ErrMsg
        {
            get => this.errMsg;
            set
            { this.SetProperty(ref this.errMsg, value); }
        }
        private string otherColor;
        public string OtherColor
        {
            get => this.otherColor;
            set
            { this.SetProperty(ref this.otherColor, value); }
        }
        private DictData[] myColors;
        public DictData[] MyColors
        {
            get => this.myColors;
            set
            { this.SetProperty(ref this.myColors, value); }
        }
        private AuditInfo[] doctors;
        public AuditInfo[] Doctors
        {
            get => this.doctors;
            set
            { this.SetProperty(ref this.doctors, value); }
        }
        private string userType;
        public string UserType
        {
            get => this.userType;
            set
            { this.SetProperty(ref this.userType, value); }
        }
        /// <summary>
        /// clinic_id is sent as "pid" when adding a doctor and as "id" when listing doctors, so
        /// both calls act on the same clinic.
        /// </summary>
        public string clinic_id { get; set; }
        private string doctor_name;
        public string DoctorName
        {
            get => this.doctor_name;
            set
            { this.SetProperty(ref this.doctor_name, value); }
        }
        private string doctor_phone;
        public string DoctorPhone
        {
            get => this.doctor_phone;
            set
            { this.SetProperty(ref this.doctor_phone, value); }
        }
        private string sel_color;
        public string SelColor
        {
            get => this.sel_color;
            set
            { this.SetProperty(ref this.sel_color, value); }
        }

        /// <summary>
        /// Not null after construction: the constructor turns a null or empty product type into "",
        /// which lets GetDictData call IndexOf on it directly.
        /// </summary>
        public string pro_type { get; set; }

        /// <summary>
        /// Returns "" in every case; the outcome is reported only through message boxes. A reply
        /// that fails FunctionHelp.CheckOnLine shows nothing here, while an exception shows "保存失败！"
        /// followed by its message.
        /// </summary>
        public async Task<string> SaveDoctor(string name, string phone)
        {
            this.ErrMsg = "";
            HttpValid.Init();
            string action = "/admin/doctor/add";
            int post_timeout = 30;
            string[] post_keys = { "pid", "name", "phone" };
            string[] post_values = { this.clinic_id, name, phone };
            string post_body = FunctionHelp.f_get_postbody(post_keys, post_values);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(action, LoginInfo.CurrentUser.post_token, post_body, post_timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    FunctionHelp.ShowMsgBox("添加成功！", 1);
                    // Reloads the list so the new doctor appears in Doctors.
                    FunctionHelp.InvokeAsyncMethod<string>(this.GetDoctors);
                }
            }
            catch (Exception errInfo)
            {
                result = Result.Error("保存失败！" + errInfo.Message);
                FunctionHelp.ShowMsgBox(result.msg, 1);
            }
            return "";
        }
        public SelDocColViewModel(string _clinic_id, string _sel_color, string _pro_type)
        {
            this.clinic_id = _clinic_id;
            this.SelColor = _sel_color;
            this.UserType = LoginInfo.CurrentUser.UserType;
            if (string.IsNullOrEmpty(_pro_type))
            {
                _pro_type = "";
            }
            this.pro_type = _pro_type;
            if (LoginInfo.CurrentUser.UserType != "3")
            { // 用户端不读医生
                FunctionHelp.InvokeAsyncMethod<string>(this.GetDoctors);
            }
            
            // The dictionary load is started whatever the user type.
            FunctionHelp.InvokeAsyncMethod<string>(this.GetDictData);
        }
        private async Task<string> GetDictData()
        {
            this.ErrMsg = "";
            HttpValid.Init();
            string action = "/pc/index/getDictData";
            int post_timeout = 30;
            string[] post_keys = { "type", "size" };
            string[] post_values = { "order_color_default", "100" };
            string post_body = FunctionHelp.f_get_postbody(post_keys, post_values);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(action, LoginInfo.CurrentUser.post_token, post_body, post_timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    // The loosely typed result.data becomes typed objects through a JSON round
                    // trip: serialize it, read it as a PageList, serialize that list's data, then
                    // read that as a DictData array.
                    string ret_data = JsonConvert.SerializeObject(result.data);
                    ret_data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(ret_data).data);
                    var temp1 = JsonConvert.DeserializeObject<DictData[]>(ret_data);
                    // For product types containing "固定修复" or "种植修复" the "无" entry is dropped;
                    // FindFirst gives null when no label matches, and the Remove is then skipped.
                    if (this.pro_type.IndexOf("固定修复") >= 0 || this.pro_type.IndexOf("种植修复") >= 0)
                    {
                        DictData first_data = temp1.FindFirst(item => item.label == "无");
                        if (first_data != null)
                        {
                            temp1 = temp1.Remove(first_data);
                        }
                    }
                    // Append and Remove return new arrays, so temp1 is reassigned each time; the
                    // added "其他" entry carries an empty value.
                    temp1 = temp1.Append(new DictData() { label = "其他", value = "" });
                    this.MyColors = temp1;
                    // Example: with labels A1, A2 and 其他, a preset "A2" stays selected and
                    // OtherColor becomes ""; a preset "X9" matches nothing, so OtherColor becomes
                    // "X9" and SelColor becomes "其他".
                    if (temp1.FindFirst(item => item.label == this.SelColor) == null)
                    {
                        this.OtherColor = this.SelColor;
                        this.SelColor = "其他";
                    }
                    else
                    {
                        this.OtherColor = "";
                    }
                }
            }
            catch (Exception errInfo)
            {
                // On any exception the preset color is moved into OtherColor and 其他 is selected,
                // the same as when it matches no dictionary label.
                this.OtherColor = this.SelColor;
                this.SelColor = "其他";
                FunctionHelp.Log("seldoccol", errInfo.Message);
                result = Result.Error("获取数据字典失败！" + errInfo.Message);
            }
            // A code of 0 marks failure, both for a server reply and for the Result.Error built in
            // the catch; only then is the message stored in ErrMsg and shown.
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                FunctionHelp.ShowMsgBox(this.ErrMsg, 3);
            }
            return "";
        }
        /// <summary>
        /// Requests page 1 with a size of 100 for the current clinic and replaces Doctors with what
        /// comes back.
        /// </summary>
        public async Task<string> GetDoctors()
        {
            this.ErrMsg = "";
            HttpValid.Init();
            string action = "/pc/doctor/list";
            int post_timeout = 30;
            string[] post_keys = { "id", "page", "size" };
            string[] post_values = { this.clinic_id, "1", "100" };
            string post_body = FunctionHelp.f_get_postbody(post_keys, post_values);
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(action, LoginInfo.CurrentUser.post_token, post_body, post_timeout);
                if (result != null && FunctionHelp.CheckOnLine(result.code))
                {
                    string ret_data = JsonConvert.SerializeObject(result.data);
                    ret_data = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<PageList>(ret_data).data);
                    // Same JSON round trip as in GetDictData, ending in an AuditInfo array.
                    this.Doctors = JsonConvert.DeserializeObject<AuditInfo[]>(ret_data);
                }
            }
            catch (Exception errInfo)
            {
                result = Result.Error("获取医生失败！" + errInfo.Message);
            }
            // Failure only sets ErrMsg; unlike GetDictData no message box is shown. Every path
            // returns "".
            if (result.code == 0)
            {
                this.ErrMsg = result.msg;
                return "";
            }
            return "";
        }
    }
}
