/*
 * Fills two option lists, MyDic0 and MyDic1, for a pair of radio-style choices. The constructor
 * walks the type codes in order and hands each one, with its position, to GetDic. For a non-empty
 * code, GetDic loads a named dictionary through Common.GetDictData. For an empty code, it parses
 * the matching entry of param into value/label pairs with GetDictData. Position 0 feeds MyDic0 and
 * every later position feeds MyDic1.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.ViewModels
{
    class Radio2ViewModel : BindableBase
    {

        private string errMsg;
        private string[] atype;

        private DictData[] myDic1;
        private DictData[] myDic0;

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }
        
        public string[] AType
        {
            get { return atype; }
            set { SetProperty(ref atype, value); }
        }

        public string[] retVal { get; set; }
        public string[] retTxt { get; set; }
        public string[] param { get; set; }
        public string[] myTitle { get; set; }

        public DictData[] MyDic1
        {
            get { return myDic1; }
            set { SetProperty(ref myDic1, value); }
        }

        public DictData[] MyDic0
        {
            get { return myDic0; }
            set { SetProperty(ref myDic0, value); }
        }


        /// <summary>
        /// The arrays are matched by index, so param needs an entry at each position whose type
        /// code is empty.
        /// </summary>
        public Radio2ViewModel(string[] _atype, string[] _title, string[] _value, string[] _text, string[] _param)
        {
            param = _param;
            myTitle = _title;
            retTxt = _text;
            retVal = _value;
            int i = 0;
            foreach (string tp in _atype)
            {
                // GetDic contains no await, so each call runs to completion before the loop moves
                // on; the returned task is not used.
                var tmp = GetDic(tp, i);
                i++;
            }
        }

        /// <summary>
        /// Expects myarr[0] to hold comma-separated values and myarr[1] the labels at the same
        /// positions. For example, "1,2" and "Yes,No" give {Yes:1} and {No:2}. The label list needs
        /// at least as many items as the value list.
        /// </summary>
        private DictData[] GetDictData(ArrayList myarr)
        {
            DictData[] mydic = new DictData[] { };
            ArrayList aValue = FunctionHelp.f_split(myarr[0].ToString(), ",");
            ArrayList aText = FunctionHelp.f_split(myarr[1].ToString(), ",");
            for (int i = 0; i < aValue.Count; i++)
            {
                mydic = ImTools.ArrayTools.Append<DictData>(mydic, new DictData
                {
                    label = aText[i].ToString(),
                    value = aValue[i].ToString()
                });
            }
            return mydic;
        }

        async Task<string> GetDic(string orderType,int num)
        {
            if (orderType != "")
            {
                // With three or more type codes, each position after 0 writes MyDic1 again, so the
                // last one wins.
                if (num == 0)
                {
                    MyDic0 = Common.GetDictData(orderType);
                }
                else
                {
                    MyDic1 = Common.GetDictData(orderType);
                }
            }
            else
            {
                //解析
                ArrayList tmpList = FunctionHelp.f_split(param[num], "|");
                if (num == 0)
                {
                    MyDic0 = GetDictData(tmpList);
                }
                else
                {
                    MyDic1 = GetDictData(tmpList);
                }
            }         
            return "";
        }

    }
}
