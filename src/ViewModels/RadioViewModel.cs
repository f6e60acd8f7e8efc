/*
 * Backs a single radio-style choice. The constructor stores the title, text, param and initial
 * value, turning a blank value into "0". For type codes "1" and "3" it starts GetStatus, which
 * loads the sys_order_status dictionary and trims or extends it before publishing it as MyStatus.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Prism.Commands;
using Prism.Mvvm;
using System.Threading.Tasks;
using System.Windows;

namespace PelroLor.ViewModels
{
    class RadioViewModel : BindableBase
    {

        private string errMsg;
        private string atype;

        private DictData[] myStatus;

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        
        public string AType
        {
            get { return atype; }
            set { SetProperty(ref atype, value); }
        }


        public string retVal { get; set; }
        public string retTxt { get; set; }
        public string param { get; set; }
        public string myTitle { get; set; }

        public DictData[] MyStatus
        {
            get { return myStatus; }
            set { SetProperty(ref myStatus, value); }
        }

        public RadioViewModel( string _atype,string _title,string _value,string _text,string _param)
        {
            AType = _atype;
            param = _param;
            myTitle = _title;
            retTxt = _text;
            
            if(string.IsNullOrWhiteSpace(_value))
            {
                _value = "0";
            }    
            retVal = _value;
            // Any other type code leaves MyStatus null.
            if (AType == "1" || AType == "3")
            {
                FunctionHelp.InvokeAsyncMethod<string>(GetStatus);
            }
    
        }
      

        async Task<string> GetStatus()
        {
            if (AType == "1" || AType == "3")
            {
                DictData[] myStatus = Common.GetDictData("sys_order_status");
                if (myStatus == null)
                {
                    return "";
                }
                // foreach reads the array captured when the loop starts, so i stays the 1-based
                // position in the loaded list even while myStatus is being replaced.
                int i = 0;
                foreach (DictData tp in myStatus)
                {
                    i++;
                    if (AType == "1")
                    {
                        // For type "1", the entries at positions 1, 2 and 11 onward are dropped;
                        // with 12 entries, positions 3 to 10 remain.
                        if ( i <= 2 || i >= 11 )
                        {
                            myStatus = ImTools.ArrayTools.Remove<DictData>(myStatus, tp);
                        }
                    }
                   
                }
                // Type "3" keeps every status and adds a 全部 entry with value "0", which matches
                // the default retVal.
                if (AType == "3")
                {
                    myStatus = ImTools.ArrayTools.Append<DictData>(myStatus, new DictData
                    {
                        label = "全部",
                        @status = "1",
                        value = "0"
                    });
                }
                MyStatus = myStatus;
            }

            return "";
        }
    }
}
