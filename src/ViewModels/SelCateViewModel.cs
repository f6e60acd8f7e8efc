/*
 * Loads the factory catalogue for one clinic. The constructor stores the clinic id and factory
 * value, then starts GetFactory. GetFactory posts the clinic id to the factory endpoint and binds
 * the returned list to Factorys. When the result code is 0, it puts the server message into ErrMsg
 * instead.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace PelroLor.ViewModels
{
    class SelCateViewModel : BindableBase
    {

        private string errMsg;

        private FactoryCate[] factorys;

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }


        /// <summary>
        /// Set only by the constructor and sent as the id in the request.
        /// </summary>
        private string clinic_id { get; set; }
        public string factory { get; set; }
        /// <summary>
        /// A plain property with no change notification, unlike Factorys.
        /// </summary>
        public FactoryCate[] MyCat { get; set; }
        public FactoryCate[] Factorys
        {
            get { return factorys; }
            set { SetProperty(ref factorys, value); }
        }

        public SelCateViewModel(string _clinic_id,string _factory)
        {
            clinic_id = _clinic_id;
            factory = _factory;
            FunctionHelp.InvokeAsyncMethod<string>(GetFactory);
           
        }

        /// <summary>
        /// Contains no await, so it completes on the calling thread before its task is returned.
        /// </summary>
        public async Task<string> GetFactory()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = $"/pc/user/getFactory";
            int outTime = 30;
            string postBody = FunctionHelp.f_get_postbody(new string[] { "id" }, new string[] { clinic_id});
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, postBody, outTime);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {


                        // Unlike the other loaders, result.data is parsed straight into a
                        // FactoryCate array, with no paging wrapper to unwrap.
                        string tmp = Newtonsoft.Json.JsonConvert.SerializeObject(result.data);
                        Factorys =
                            Newtonsoft.Json.JsonConvert.DeserializeObject<FactoryCate[]>(tmp);
                     

                    }

                }

            }
            catch (Exception ex)
            {
                result = Result.Error("获取产品目录失败！" + ex.Message);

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
