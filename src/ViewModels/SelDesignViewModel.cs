/*
 * Supports choosing a doctor and a colour for a clinic. The constructor stores the clinic id and
 * the current colour, then starts GetDoctors and GetDictData. Doctors fills from the first loader;
 * the second fills MyColors from the colour dictionary plus an extra 其他 entry. When the stored
 * colour is not a dictionary label, it moves into OtherColor and the selection switches to 其他, so
 * a free-text colour is kept. Both loaders put the server message into ErrMsg when the result code
 * is 0.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using WebSocket4Net;

namespace PelroLor.ViewModels
{
    class SelDesignViewModel : BindableBase
    {
        private string errMsg;
        /// <summary>
        /// Holds a colour that is not in the dictionary list; it is empty when SelColor matches a
        /// listed label.
        /// </summary>
        private string otherColor;
   

        private DictData[] myColors;
        private AuditInfo[] doctors;
        private string doctor_name;
        private string doctor_phone;
        private string sel_color;

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
    
        public string OtherColor
        {
            get { return otherColor; }
            set { SetProperty(ref otherColor, value); }
        }
     

        public DictData[] MyColors
        {
            get { return myColors; }
            set { SetProperty(ref myColors, value); }
        }
        public AuditInfo[] Doctors
        {
            get { return doctors; }
            set { SetProperty(ref doctors, value); }
        }
        public string clinic_id { get; set; }

        public string DoctorName
        {
            get { return doctor_name; }
            set { SetProperty(ref doctor_name, value); }
        }
        public string DoctorPhone
        {
            get { return doctor_phone; }
            set { SetProperty(ref doctor_phone, value); }
        }
        public string SelColor
        {
            get { return sel_color; }
            set { SetProperty(ref sel_color, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }

        public SelDesignViewModel( string _clinic_id,string _sel_color)
        {
            clinic_id = _clinic_id;
            // Set before the dictionary loads so GetDictData can compare it with the labels.
            SelColor = _sel_color;
            MyCmd = new DelegateCommand<object>(OnCmd);
            FunctionHelp.InvokeAsyncMethod<string>(GetDoctors);
            FunctionHelp.InvokeAsyncMethod<string>(GetDictData);
        }

        /// <summary>
        /// Reads the sender's Name through reflection, but takes no action on the value.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter arg = (ExCommandParameter)cmdParams;

            string objectName = string.Empty;

            foreach (PropertyInfo Property in arg.Sender.GetType().GetProperties())
            {
                if (Property.Name == "Name")
                {
                    objectName = Property.GetValue(arg.Sender).ToString();
                    break;
                }
            }

        }

        async Task<string> GetDictData()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = $"/pc/index/getDictData";
            int outTime = 30;
            // Requests the order_color_default dictionary type.
            string postBody = FunctionHelp.f_get_postbody(new string[] { "type" }, new string[] { "order_color_default" });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, outTime);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string tmp = Newtonsoft.Json.JsonConvert.SerializeObject(result.data);
                         // Unwraps the PageList wrapper in one step by re-serializing only its
                         // data part.
                         tmp = Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.JsonConvert.DeserializeObject<PageList>(tmp).data);
                        DictData[] mydict =Newtonsoft.Json.JsonConvert.DeserializeObject<DictData[]>(tmp);
                        // The appended 其他 entry has an empty value, so choosing it supplies no
                        // dictionary value of its own.
                        mydict = ImTools.ArrayTools.Append<DictData>(mydict, new DictData
                        {
                            label = "其他",
                            value = ""
                        });
                        MyColors = mydict;
                        // The search includes the 其他 entry just added, so a SelColor already equal
                        // to 其他 counts as found and clears OtherColor. For example, SelColor "A3"
                        // absent from the list gives OtherColor "A3" and SelColor 其他.
                        if (ImTools.ArrayTools.FindFirst(mydict, item => item.label == SelColor) == null)
                        {
                            OtherColor = SelColor;
                            SelColor = "其他";
                        }
                        else
                        {
                            OtherColor = "";
                        }
                    }    
                   
                }

            }
            catch (Exception ex)
            {
                result = Result.Error("获取数据字典失败！" + ex.Message);

            }
            // A code of 0, from the server or after an exception, copies the message into ErrMsg;
            // any other failure leaves ErrMsg empty from the reset above.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                
            }

            return "";
        }

    

        public async Task<string> GetDoctors()
        {
      
            ErrMsg = "";
            HttpValid.Init();
            string url = $"/pc/doctor/list";
            int outTime = 30;
            // Asks for up to 100 doctors of this clinic on a single page.
            string postBody = FunctionHelp.f_get_postbody(new string[] { "id", "page", "size" }, new string[] { clinic_id, "1", "100" });
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, outTime);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string tmp = Newtonsoft.Json.JsonConvert.SerializeObject(result.data);
                        tmp = Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.JsonConvert.DeserializeObject<PageList>(tmp).data);
                         Doctors = Newtonsoft.Json.JsonConvert.DeserializeObject<AuditInfo[]>(tmp);
                        
                    }
               
                }

            }
            catch (Exception ex)
            {
                result = Result.Error("获取医生失败！" + ex.Message);
              
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return "";
            }
         
            return "";
        }

    }
}
