/*
 * Lets the user browse a factory's goods through a two-level category tree and add new goods,
 * keeping the current choice in bindable Prism properties. The constructor calls GetCategory("0",
 * 1). That call picks a default top category, loads its sub-categories through a recursive call,
 * and fills MtGoods through GetGoods. Button clicks arrive through MyCmd and OnCmd, which tell
 * top-level buttons from sub-level buttons by the sender's Name and rerun the same loaders. Each
 * server call posts a form body with the logged-in user's token and puts a failure message into
 * ErrMsg. SetGoods posts a new item and then reloads the goods of the current category.
 */
using Newtonsoft.Json;
using System;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using PelroLor.Utils;
using PelroLor.Models;

namespace PelroLor.ViewModels
{
    class OrderSMaterialViewModel : BindableBase
    {
        private string errMsg;

        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        /// <summary>
        /// Set by GetCategory to the id of the top-level category titled "固定修复", which is used to
        /// steer away from a "种植修复" default. It stays unset if the server returns no such title.
        /// </summary>
        public string cate_id4 { get; set; }

        private string cate_id;

        /// <summary>
        /// Id of the selected second-level category. GetGoods overwrites it whenever it is given an
        /// id other than "0", and reads it when given "0".
        /// </summary>
        public string Cate_id
        {
            get { return cate_id; }
            set { SetProperty(ref cate_id, value); }
        }

        private string cate_id0;

        /// <summary>
        /// Id of the selected top-level category. It is the pid sent by the second-level
        /// GetCategory request.
        /// </summary>
        public string Cate_id0
        {
            get { return cate_id0; }
            set { SetProperty(ref cate_id0, value); }
        }
        private int cate0_show;

        public int Cate0_show
        {
            get { return cate0_show; }
            set { SetProperty(ref cate0_show, value); }
        }


        private string factory_id;

        public string FactoryId
        {
            get { return factory_id; }
            set { SetProperty(ref factory_id, value); }
        }

        private string factory_name;

        public string FactoryName
        {
            get { return factory_name; }
            set { SetProperty(ref factory_name, value); }
        }

        private string toothes;

        public string Toothes
        {
            get { return toothes; }
            set { SetProperty(ref toothes, value); }
        }
        private string chi_type;

        public string ChiType
        {
            get { return chi_type; }
            set { SetProperty(ref chi_type, value); }
        }

        private string cate_title;

        public string Cate_title
        {
            get { return cate_title; }
            set { SetProperty(ref cate_title, value); }
        }


        /// <summary>
        /// Reset to "0" by SetGoods after a successful add.
        /// </summary>
        private string isEdit = "0";

        public string IsEdit
        {
            get { return isEdit; }
            set { SetProperty(ref isEdit, value); }
        }
        private string proType;

        public string ProType
        {
            get { return proType; }
            set { SetProperty(ref proType, value); }
        }

        /// <summary>
        /// Fixed options built in the constructor. ProType, which SetGoods posts as "type", is also
        /// set by GetCategory from a sub-category's type.
        /// </summary>
        public ObservableCollection<ComboList> ProTypeS { get; set; }

        //作品属性
        private string proTitle;

        public string ProTitle
        {
            get { return proTitle; }
            set { SetProperty(ref proTitle, value); }
        }

        private string proDay;

        public string ProDay
        {
            get { return proDay; }
            set { SetProperty(ref proDay, value); }
        }

        private string create_price;

        public string CreatePrice
        {
            get { return create_price; }
            set { SetProperty(ref create_price, value); }
        }

        private string design_price;

        public string DesignPrice
        {
            get { return design_price; }
            set { SetProperty(ref design_price, value); }
        }

        private string sale_price;

        public string SalePrice
        {
            get { return sale_price; }
            set { SetProperty(ref sale_price, value); }
        }

        private string proDesc;

        public string ProDesc
        {
            get { return proDesc; }
            set { SetProperty(ref proDesc, value); }
        }

        public CateGory[] myCat;

        /// <summary>
        /// Sub-categories of Cate_id0. Every GetCategory call with a pid other than "0" replaces
        /// this list, and a top-level button click sets it to null.
        /// </summary>
        public CateGory[] MyCat
        {
            get { return myCat; }
            set { SetProperty(ref myCat, value); }

        }

        /// <summary>
        /// Top-level categories, filled only by GetCategory("0", ...). As a plain auto property it
        /// raises no change notification.
        /// </summary>
        public CateGory[] MyCat0 { get; set; }
        public DelegateCommand<object> MyCmd { get; set; }

        private int _chi_hide;

        public int chi_hide
        {
            get { return _chi_hide; }
            set
            {
                SetProperty(ref _chi_hide, value);
            }
        }

        private int cateFlag;

        public int CateFlag
        {
            get { return cateFlag; }
            set { SetProperty(ref cateFlag, value); }
        }

        private string userType;

        public string UserType
        {
            get { return userType; }
            set { SetProperty(ref userType, value); }
        }


        private CateGory[] mtGoods;
        /// <summary>
        /// Goods shown for the current category. GetGoods empties this before each request, so a
        /// failed request leaves an empty array rather than the old list.
        /// </summary>
        public CateGory[] MtGoods
        {
            get { return mtGoods; }
            set { SetProperty(ref mtGoods, value); }
        }

        public string proid { get; set; }

        //要生产什么材料的套餐
        private string selT;

        public string SelT
        {
            get { return selT; }
            set { SetProperty(ref selT, value); }
        }
        /// <summary>
        /// Comma-separated ids of goods that are already chosen, supplied by the caller. GetGoods
        /// uses it to set IsSelected on each loaded item.
        /// </summary>
        public string SelV { get; set; }
        public OrderSMaterialViewModel(string fid, string factory_name, string selT, string selV)
        {
            UserType = LoginInfo.CurrentUser.UserType;
            // Any value other than 1 makes GetCategory drop the "人工牙" sub-category from MyCat
            // under a default "活动修复" top category.
            CateFlag = 4;//默认4
            FactoryId = fid;
            FactoryName = factory_name;
            // Preset because GetCategory fills Cate_title only when it is empty, so this title
            // survives the first load.
            Cate_title = "固定修复";
            chi_hide = _chi_hide;
            Cate_id0 = "0";
            Cate_id = "0";
            Cate0_show = 0;
            SelT = selT;
            SelV = selV;

            // Runs synchronously, so the top categories, a default sub-category and its goods are
            // all requested before the constructor returns.
            GetCategory("0", 1);

            ProTypeS = new ObservableCollection<ComboList>()
            {
                 new ComboList(){value="0",label="正常产品"},
                 new ComboList(){value="1",label="数字服务"},
                 new ComboList(){value="2",label="种植/基台类"},
                 new ComboList(){value="3",label="马龙桥"},
                 new ComboList(){value="4",label="导板"}
            };

            MyCmd = new DelegateCommand<object>(OnCmd);
        }
        public void SetGoods()
        {
            // Only CreatePrice and SalePrice must pass FunctionHelp.ChkIsNumber before anything is
            // sent.
            if (!FunctionHelp.ChkIsNumber(CreatePrice) || !FunctionHelp.ChkIsNumber(SalePrice))
            {
                FunctionHelp.ShowMsgBox("请录入正确价格！", 2);
                return;
            }

            ErrMsg = "";

            HttpValid.Init();

            string uri = "/admin/goods/add";
            int timeout = 30;

            // Keys and values are matched by position, so both arrays must keep the same order and
            // length. The id is always posted as "0" and uid carries the factory id.
            string[] k = { "id", "uid", "cate_id", "title", "desc", "create_price", "design_price", "sale_price", "day", "type" };
            string[] v = { "0", FactoryId, Cate_id, ProTitle, ProDesc, CreatePrice, DesignPrice, SalePrice, ProDay, ProType };

            string post = FunctionHelp.f_get_postbody(k, v);
            Result ret = null;

            try
            {
                ret = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, post, timeout);
            }
            catch (Exception ex)
            {
                // A thrown exception becomes an error Result, so the code check below still has a
                // result to read.
                ret = Result.Error("添加失败！" + ex.Message);
            }

            // A code of 0 counts as failure and its msg is shown. Any other code counts as
            // success.
            if (ret.code == 0)
            {
                FunctionHelp.ShowMsgBox(ret.msg, 2);
                return;
            }
            IsEdit = "0";
            FunctionHelp.ShowMsgBox("添加成功！", 2);
            // Reloads the current category's goods so that the added item appears in the list.
            GetGoods(Cate_id);
        }

        private void OnCmd(object cmdParams)
        {
            // The sender's Name is read by reflection, so any control type can raise the command.
            // If there is no Name property, cn stays empty and nothing happens. Both handled cases
            // then cast Sender to Button to read its Content.
            ExCommandParameter ep = (ExCommandParameter)cmdParams;
            string cn = string.Empty;
            foreach (var itemprop in ep.Sender.GetType().GetProperties())
            {
                if (itemprop.Name == "Name")
                {
                    cn = itemprop.GetValue(ep.Sender).ToString();
                    break;
                }
            }
            switch (cn)
            {
                case "btnCate0":
                    // Goods and sub-categories are cleared first. GetCategory(..., 0) then loads
                    // the new sub-categories, and because getGoods is 0 it loads the goods filed
                    // under the top category itself rather than under its first sub-category.
                    MtGoods = new CateGory[0];
                    Cate_id0 = ep.Parameter.ToString();
                    Cate_title = ((Button)ep.Sender).Content.ToString();
                    MyCat = null;
                    Cate_id = "0";
                    GetCategory(Cate_id0, 0);
                    break;
                case "btnCate":
                    // A sub-category click reloads only the goods, and MyCat is left as it is.
                    Cate_id = ep.Parameter.ToString();
                    Cate_title = ((Button)ep.Sender).Content.ToString();
                    GetGoods(Cate_id);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 获取产品
        /// </summary>
        /// <param name="pid"></param>
        public void GetGoods(string pid)
        {
            // A pid of "0" reuses the current Cate_id. Any other pid becomes the new Cate_id, so
            // loading goods also changes the selection. For example, GetGoods("3") sets Cate_id to
            // "3" and posts cate_id=3.
            MtGoods = new CateGory[0];
            if (pid == "0")
                pid = Cate_id;
            else
                Cate_id = pid;
            ErrMsg = "";

            HttpValid.Init();

            string uri = "/pc/goods/getGoodsByCate";
            int timeout = 30;

            string[] k = { "cate_id", "uid" };
            string[] v = { pid, FactoryId };

            string post = FunctionHelp.f_get_postbody(k, v);
            Result ret = null;

            try
            {
                ret = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, post, timeout);
                if (ret != null)
                {
                    if (FunctionHelp.CheckOnLine(ret.code))
                    {
                        // ret.data is serialized and parsed again to turn the loosely typed
                        // payload into CateGory objects.
                        string s = JsonConvert.SerializeObject(ret.data);
                        MtGoods = JsonConvert.DeserializeObject<CateGory[]>(s);
                        // Selection is rebuilt from SelV on every load. An item ticked in the view
                        // but absent from SelV comes back unselected.
                        foreach (var item in MtGoods)
                        {
                            if (FunctionHelp.Contain(item.id, SelV, ","))
                                item.IsSelected = true;
                            else
                                item.IsSelected = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("获取类型失败！" + ex.Message);
            }

            if (ret.code == 0)
            {
                // Only a code of 0 writes ErrMsg. A successful load leaves it empty.
                ErrMsg = ret.msg;
                return;
            }
        }

        private void GetGoodsCate(string id)
        {
            // Fetches one goods record by id and copies its top category, sub-category, title and
            // type into the selection properties. It does not reload MyCat or MtGoods.
            ErrMsg = "";

            HttpValid.Init();

            string uri = "/pc/goods/getMyCate";
            int timeout = 30;

            string[] k = { "id" };
            string[] v = { id };

            string post = FunctionHelp.f_get_postbody(k, v);
            Result ret = null;

            try
            {
                ret = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, post, timeout);
                if (ret != null)
                {
                    if (FunctionHelp.CheckOnLine(ret.code))
                    {
                        CateGory pro = JsonConvert.DeserializeObject<CateGory>(JsonConvert.SerializeObject(ret.data));
                        if (pro != null)
                        {
                            Cate_id0 = pro.top_cate;
                            Cate_id = pro.cate_id;
                            Cate_title = pro.title;
                            ProType = pro.type;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("获取类型失败！" + ex.Message);
            }

            if (ret.code == 0)
            {
                ErrMsg = ret.msg;
                return;
            }
        }

        /// <summary>
        /// 获取分类
        /// </summary>
        /// <param name="pid"></param>
        private void GetCategory(string pid, int getGoods)
        {
            // A pid of "0" loads the top level into MyCat0 and then makes a recursive call for the
            // chosen top category. Any other pid loads sub-categories into MyCat. The getGoods
            // flag matters only at that second level: 0 loads the goods of pid itself, and any
            // other value loads those of the first sub-category.
            ErrMsg = "";

            HttpValid.Init();

            string uri = "/pc/goods/getCateList";
            int timeout = 30;

            string[] k = { "pid" };
            string[] v = { pid };

            string post = FunctionHelp.f_get_postbody(k, v);
            Result ret = null;

            try
            {
                ret = HttpValid.HttpPost(uri, LoginInfo.CurrentUser.post_token, post, timeout);
                if (ret != null)
                {
                    if (FunctionHelp.CheckOnLine(ret.code))
                    {
                        string s = JsonConvert.SerializeObject(ret.data);
                        if (pid == "0")
                            MyCat0 = JsonConvert.DeserializeObject<CateGory[]>(s);
                        else
                            MyCat = JsonConvert.DeserializeObject<CateGory[]>(s);

                        if (pid == "0")
                        {
                            // Returning here skips the ErrMsg check at the end of the method.
                            if (MyCat0 == null)
                                return;

                            CateGory c = ImTools.ArrayTools.FindFirst(MyCat0, item => item.title == "固定修复");
                            if (c != null)
                            {
                                cate_id4 = c.id;
                            }

                            //规定以 固定修复 为默认选项
                            Cate_id0 = MyCat0[0].id;

                            // This finds the first entry again, so c is MyCat0[0]. An empty MyCat0
                            // throws at MyCat0[0] above, and the catch block turns that into an
                            // error Result.
                            c = ImTools.ArrayTools.FindFirst(MyCat0, item => item.id == Cate_id0);

                            // The title is filled only when blank, so the constructor's preset
                            // keeps "固定修复" on the first load even when another category comes
                            // first.
                            if (string.IsNullOrEmpty(Cate_title))
                                Cate_title = c.title;

                            // Example: with MyCat0 = [{id "7", "种植修复"}, {id "3", "固定修复"}],
                            // cate_id4 becomes "3" and Cate_id0 starts as "7". This branch then
                            // switches Cate_id0 to "3" and the title to "固定修复".
                            if (c.title == "种植修复")
                            {
                                Cate_id0 = cate_id4;
                                Cate_title = "固定修复";
                            }
                            // iii becomes the getGoods flag of the recursive call. It is 0 only
                            // when Toothes is exactly the empty string, and null keeps 1.
                            int iii = 1;
                            if (Toothes == "")
                            { iii = 0; }

                            // Loads the top category's own goods, which also sets Cate_id to
                            // Cate_id0. The recursive call below may replace both MtGoods and
                            // Cate_id.
                            GetGoods(Cate_id0);

                            // The pid is not "0", so the call takes the else branch and fills
                            // MyCat before the "活动修复" check below reads it.
                            GetCategory(Cate_id0, iii);

                            //免费活动， 隐藏人工牙
                            if (c.title == "活动修复")
                            {
                                // c is still the first entry, so this check uses the first top
                                // category's title, not the one switched to above. A CateFlag of 1
                                // loads the "人工牙" goods and clears the sub-category list. Any
                                // other CateFlag removes that entry from MyCat.
                                CateGory cc = ImTools.ArrayTools.FindFirst(MyCat, item => item.title == "人工牙");
                                if (cc != null)
                                {
                                    if (CateFlag == 1)//新增时需要显示；
                                    {
                                        GetGoods(cc.id);
                                        MyCat = null;
                                    }
                                    else
                                        MyCat = ImTools.ArrayTools.Remove(MyCat, cc);
                                }
                            }
                            // Fallback for when no goods were loaded: the first remaining
                            // sub-category is selected and its goods are shown.
                            if ((MtGoods == null || MtGoods.Length == 0) && (MyCat != null && MyCat.Length > 0))
                            {
                                Cate_id = MyCat[0].id;
                                Cate_title = MyCat[0].title;
                                ProType = MyCat[0].type;
                                GetGoods(Cate_id);
                            }
                        }
                        else
                        {
                            // Covers a top category with no sub-categories, and a getGoods of 0 as
                            // sent after a top-level button click. In both cases the goods of pid
                            // itself are loaded.
                            if ((MyCat == null || MyCat.Length == 0) || getGoods == 0)//当没有分类时
                            {
                                GetGoods(pid);
                                return;
                            }

                            // Otherwise the first sub-category becomes the selection, and its type
                            // is copied into ProType.
                            Cate_id = MyCat[0].id;
                            Cate_title = MyCat[0].title;
                            ProType = MyCat[0].type;
                            GetGoods(Cate_id);
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("获取类型失败！" + ex.Message);
            }

            // Reached after the catch block or after a request that did not return early. Only a
            // code of 0 writes ErrMsg.
            if (ret.code == 0)
            {
                ErrMsg = ret.msg;
                return;
            }
        }
    }
}
