/*
 * Drives a two-level category and goods screen for the logged-in user. Top-level categories (pid
 * "0") go into MyCat0, the children of a chosen top category go into MyCat, and the goods of a
 * chosen child category go into MtGoods. MyCmd routes button clicks by the sender's Name: btnCate0
 * selects a top category and reloads its children, and btnCate selects a child and loads its
 * goods. SetGoods and DelGoods post a change and, on success, reload the list through GetGoods.
 * Every request is a direct HttpPost call, and they share Goods_id, Cate_id, Cate_id0 and
 * FactoryId as form values.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Controls;
using PelroLor.Utils;
using PelroLor.Models;
using Newtonsoft.Json;
using System;

namespace PelroLor.ViewModels
{
    class GoodsMViewModel : BindableBase
    {
        /// <summary>
        /// Only GetGoods and GetCategory write a message here; DelGoods and SetGoods clear it and
        /// report through message boxes instead.
        /// </summary>
        private string errMsg;
        public string ErrMsg
        {
            get
            {
                return errMsg;
            }
            set
            {
                SetProperty(ref errMsg, value);
            }
        }

        /// <summary>
        /// Sent as id by DelGoods and SetGoods. GetGoods and GetCategory reset it to "0" at their
        /// start.
        /// </summary>
        private string goods_id;
        public string Goods_id
        {
            get
            {
                return goods_id;
            }
            set
            {
                SetProperty(ref goods_id, value);
            }
        }

        /// <summary>
        /// Parent category id sent as pid; "0" selects the top level and routes the result into
        /// MyCat0.
        /// </summary>
        private string cate_id0;
        public string Cate_id0
        {
            get
            {
                return cate_id0;
            }
            set
            {
                SetProperty(ref cate_id0, value);
            }
        }

        /// <summary>
        /// Selected child category, sent as cate_id. It is reset to "0" whenever a different top
        /// category is picked.
        /// </summary>
        private string cate_id;
        public string Cate_id
        {
            get
            {
                return cate_id;
            }
            set
            {
                SetProperty(ref cate_id, value);
            }
        }

        private string cate_title;
        public string Cate_title
        {
            get
            {
                return cate_title;
            }
            set
            {
                SetProperty(ref cate_title, value);
            }
        }

        /// <summary>
        /// Set from the logged-in user's id and sent as uid when goods are loaded or submitted.
        /// </summary>
        private string factory_id;
        public string FactoryId
        {
            get
            {
                return factory_id;
            }
            set
            {
                SetProperty(ref factory_id, value);
            }
        }

        public CateGory[] myCat;
        public CateGory[] MyCat
        {
            get
            {
                return myCat;
            }
            set
            {
                SetProperty(ref myCat, value);
            }
        }

        /// <summary>
        /// Filled whenever GetCategory runs with Cate_id0 "0". It is a plain auto-property, so
        /// assigning it raises no change notification.
        /// </summary>
        public CateGory[] MyCat0 { get; set; }

        private CateGory[] mtGoods;
        public CateGory[] MtGoods
        {
            get
            {
                return mtGoods;
            }
            set
            {
                SetProperty(ref mtGoods, value);
            }
        }

        public DelegateCommand<object> MyCmd { get; set; }     //类型

        /// <summary>
        /// FactoryId and Cate_id0 are set before GetCategory, so the first load uses pid "0" and
        /// fills MyCat0.
        /// </summary>
        public GoodsMViewModel()
        {
            FactoryId = LoginInfo.CurrentUser.id;
            Cate_id0 = "0";
            Goods_id = "0";
            GetCategory(0);  //获取分类信息
            MyCmd = new DelegateCommand<object>(OnCmd);            //类型
        }

        private void OnCmd(object cmdParams)
        {
            // The command parameter must be an ExCommandParameter carrying both the clicked
            // control and its parameter.
            ExCommandParameter para = (ExCommandParameter)cmdParams;
            string _name = string.Empty;
            // The sender's Name is read by reflection; if the sender has no Name property, _name
            // stays empty and neither case matches.
            foreach (System.Reflection.PropertyInfo pi in para.Sender.GetType().GetProperties())
            {
                if (pi.Name == "Name")
                {
                    _name = pi.GetValue(para.Sender).ToString();
                    break;
                }
            }
            switch (_name)
            {
                // Example: a parameter of "5" empties MtGoods and MyCat, sets Cate_id to "0", then
                // posts pid 5 and fills MyCat. A parameter of "0" refills MyCat0 instead, and
                // MyCat stays null.
                case "btnCate0":
                    MtGoods = new CateGory[] { };
                    Cate_id0 = para.Parameter.ToString();
                    MyCat = null;
                    Cate_id = "0";
                    GetCategory(0);
                    break;
                case "btnCate":
                    Cate_id = para.Parameter.ToString();
                    // This cast needs the sender to be a Button; its caption becomes Cate_title.
                    Cate_title = ((Button)para.Sender).Content.ToString();
                    GetGoods();
                    break;
            }
        }

        //删除
        public void DelGoods()
        {
            // Posts the current Goods_id as id.
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/goods/del";
            int time_out = 30;
            string[] keys = new string[] { "id" };
            string[] values = new string[] { Goods_id };
            string body = FunctionHelp.f_get_postbody(keys, values);
            Result rslt = null;
            try
            {
                rslt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, time_out);
            }
            catch (Exception ex)
            {
                rslt = Result.Error("删除失败！" + ex.Message);
            }
            // A code of 0 shows the returned message and stops. Any other code shows the success
            // text and reloads through GetGoods, which also resets Goods_id to "0".
            if (rslt.code == 0)
            {
                FunctionHelp.ShowMsgBox(rslt.msg,2);
                return;
            }
            FunctionHelp.ShowMsgBox("删除成功！", 2);
            GetGoods();
        }
        //提交
        public void SetGoods(string _title)
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/api/goods/add";
            int time_out = 30;
            string[] keys = new string[] { "id", "uid", "cate_id", "title", "desc", "create_price", "design_price", "sale_price", "day" };
            // Only id, uid, cate_id and title carry values; the price, desc and day fields are
            // sent as empty strings. Goods_id holds whatever was last set, and it is "0" after any
            // reload.
            string[] values = new string[] { Goods_id, FactoryId, Cate_id, _title, "", "", "", "", "" };
            string body = FunctionHelp.f_get_postbody(keys, values);
            Result rslt = null;
            try
            {
                rslt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, time_out);
            }
            catch (Exception ex)
            {
                rslt = Result.Error("提交失败！" + ex.Message);
            }
            if (rslt.code == 0)
            {
                FunctionHelp.ShowMsgBox(rslt.msg, 2);
                return;
            }
            FunctionHelp.ShowMsgBox("提交成功！", 2);
            GetGoods();
        }

        //获取商品信息
        public void GetGoods()
        {
            // The list and Goods_id are cleared before the request, so a failed request leaves
            // MtGoods empty rather than showing the previous category's goods.
            Goods_id = "0";
            MtGoods = new CateGory[] { };
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/goods/getGoodsByCate";
            int time_out = 30;
            string[] keys = new string[] { "cate_id", "uid" };
            string[] values = new string[] { Cate_id ,FactoryId};
            string body = FunctionHelp.f_get_postbody(keys, values);

            Result rslt =null;
            try
            {
                rslt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, time_out);
                if (rslt != null && FunctionHelp.CheckOnLine(rslt.code))
                {
                    var res = JsonConvert.SerializeObject(rslt.data);
                    // The response data is parsed directly as a CateGory array, with no paging
                    // wrapper.
                    MtGoods = JsonConvert.DeserializeObject<CateGory[]>(res);
                }
            }
            catch (Exception ex)
            {
                rslt = Result.Error("获取类型失败！" + ex.Message);
            }
            if (rslt.code == 0)
            {
                ErrMsg = rslt.msg;
                return;
            }
        }

        //获取分类信息
        private void GetCategory(int getGoods)
        {
            Goods_id = "0";
            ErrMsg = "";
            HttpValid.Init();
            string url = "/pc/goods/getCateList";
            int time_out = 30;
            string[] keys = new string[] { "pid" };
            string[] values = new string[] { Cate_id0 };
            string body = FunctionHelp.f_get_postbody(keys, values);

            Result rslt = null;
            try
            {
                rslt = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, time_out);
                if (rslt != null && FunctionHelp.CheckOnLine(rslt.code))
                {
                    var res = JsonConvert.SerializeObject(rslt.data);
                    // The same endpoint serves both levels; Cate_id0 alone decides whether the
                    // result goes into MyCat0 or MyCat.
                    if (Cate_id0 == "0")
                        MyCat0 = JsonConvert.DeserializeObject<CateGory[]>(res);
                    else
                        MyCat = JsonConvert.DeserializeObject<CateGory[]>(res);
                }
            }
            catch (Exception ex)
            {
                rslt = Result.Error("获取类型失败！" + ex.Message);
            }
            // A code of 0 puts the returned message into ErrMsg; the target array is then left as
            // it was before the call.
            if (rslt.code == 0)
            {
                ErrMsg = rslt.msg;
                return;
            }
        }
    }
}
