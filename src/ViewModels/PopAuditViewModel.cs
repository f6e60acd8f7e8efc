/*
 * Backs a popup for choosing a designer (SId) and factory (FId) for an order and setting its
 * status. The constructor stores the order id, starts loading designers, factories and status
 * entries, then fetches the order's edit time synchronously; CheckFlict later compares that stored
 * time with a fresh one before a change is accepted. Designers come in two groups, regular and
 * trial, each kept whole in an *All array and sliced into the bound array by GetDesInfo, whose
 * page state lives in the desInfo*Page and desInfo*Cur fields. Most server calls post a form body
 * with the user's token and report a zero result code through ErrMsg.
 */
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;

namespace PelroLor.ViewModels
{
    internal class PopAuditViewModel : BindableBase
    {
        private string errMsg;
        public string ErrMsg
        {
            get => errMsg;
            set => SetProperty(ref errMsg, value);
        }

        private string showDes;
        public string ShowDes
        {
            get => showDes;
            set => SetProperty(ref showDes, value);
        }

        private string showInfor;
        public string ShowInfor
        {
            get => showInfor;
            set => SetProperty(ref showInfor, value);
        }

        private string sid;
        public string SId
        {
            get => sid;
            set => SetProperty(ref sid, value);
        }
        private int busy;
        public int Busy
        {
            get => busy;
            set => SetProperty(ref busy, value);
        }

        private string fid;
        public string FId
        {
            get => fid;
            set => SetProperty(ref fid, value);
        }

        private string oldFid;
        public string OldFid
        {
            get => oldFid;
            set => SetProperty(ref oldFid, value);
        }

        private string status;
        public string Status
        {
            get => status;
            set => SetProperty(ref status, value);
        }


        /// <summary>
        /// Status options bound to the view, filled by GetStatus with entries 2 through 10 of the
        /// status dictionary.
        /// </summary>
        private DictData[] myStatus;
        public DictData[] MyStatus
        {
            get => myStatus;
            set => SetProperty(ref myStatus, value);
        }

        /// <summary>
        /// Edit time the server reported when the popup opened; CheckFlict compares it with a fresh
        /// value to detect edits made elsewhere.
        /// </summary>
        private int editTime;
        public int EditTime
        {
            get => editTime;
            set => SetProperty(ref editTime, value);
        }

        public DelegateCommand<object> MyCmd { get; set; }
        /// <summary>
        /// Selects which designer list GetDesInfo rebuilds: 1 for the regular list, 0 for the trial
        /// list, set from the tab control in OnCmd.
        /// </summary>
        public int TabIdx
        {
            get;
            set;
        }


        /// <summary>
        /// Page count and 1-based current page for the regular designer list; the count comes from
        /// GetDesigner and GetDesInfo moves the cursor.
        /// </summary>
        private int desInfoRPage;
        private int desInfoRCur;

        private DesInfo[] desInfoRAll;
        public DesInfo[] DesInfoRAll
        {
            get => desInfoRAll;
            set => SetProperty(ref desInfoRAll, value);
        }

        private DesInfo[] desInfoR;
        public DesInfo[] DesInfoR
        {
            get => desInfoR;
            set => SetProperty(ref desInfoR, value);
        }



        /// <summary>
        /// Same pair of page count and current page for the trial designer list.
        /// </summary>
        private int desInfoTPage;
        private int desInfoTCur;

        private DesInfo[] desInfoTAll;
        public DesInfo[] DesInfoTAll
        {
            get => desInfoTAll;
            set => SetProperty(ref desInfoTAll, value);
        }

        private DesInfo[] desInfoT;
        public DesInfo[] DesInfoT
        {
            get => desInfoT;
            set => SetProperty(ref desInfoT, value);
        }


        private FactoryCate[] factorys;
        public FactoryCate[] Factorys
        {
            get => factorys;
            set => SetProperty(ref factorys, value);
        }

        private string _oId;


        public string oId
        {
            get => _oId;
            set => SetProperty(ref _oId, value);
        }

        private string _oType;
        public string OType
        {
            get => _oType;
            set => SetProperty(ref _oType, value);
        }

        /// <summary>
        /// Window closed on Escape or on a detected conflict; the constructor does not set it, so
        /// the view must assign it before either happens.
        /// </summary>
        public PopAudit myPage;

        public DelegateCommand<object> MyEscape { get; set; }



        private string uid = "";
        public PopAuditViewModel(string _oId, string _uid, string _type, string _showDes, string _fid)
        {
            oId = _oId;
            uid = _uid;
            OType = _type;
            OldFid = _fid;
            desInfoRPage = 1;
            desInfoRCur = 0;
            desInfoTPage = 1;
            desInfoTCur = 0;
            ShowDes = _showDes;
            TabIdx = 1;
            Busy = 0;

            // GetDesigner resets both designer lists to page 1 itself, so no initial page call is
            // needed here.
            FunctionHelp.InvokeAsyncMethod<string>(GetDesigner);
            FunctionHelp.InvokeAsyncMethod<string>(GetFactory);
            FunctionHelp.InvokeAsyncMethod<string>(GetStatus);

            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
            // Fetched at construction so a baseline exists before any save; 0 if the server gives
            // no edit_time.
            EditTime = this.GetEditTime();
        }

        /// <summary>
        /// Posts the order id and returns edit_time as an int. A null edit_time, an offline result
        /// or a failed call all give 0; a non-numeric edit_time throws inside the try and also
        /// yields 0. A zero result code copies the message into ErrMsg.
        /// </summary>
        private int GetEditTime()
        {

            ErrMsg = "";

            HttpValid.Init();
            string geturl = "/api/order/getEditTime";
            int svRetTimeout1 = 30;

            string[] paramNames1 = new string[1] { "id" };
            string[] paramValues1 = new string[1] { oId };
            string mypostbody = FunctionHelp.f_get_postbody(paramNames1, paramValues1);

            Result ret = null;
            int mEditTime = 0;
            try
            {
                ret = HttpValid.HttpPost(geturl, LoginInfo.CurrentUser.post_token, mypostbody, svRetTimeout1);
                if (ret != null && FunctionHelp.CheckOnLine(ret.code))
                {
                    // The response data is an untyped object, so it is round-tripped through JSON
                    // to bind it to CommonMsg.
                    var nextlistJson = JsonConvert.SerializeObject(ret.data);
                    var myData = JsonConvert.DeserializeObject<CommonMsg>(nextlistJson);
                    mEditTime = myData.edit_time == null ? 0 : int.Parse(myData.edit_time);

                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("取常用失败！" + ex.Message);
            }
            if (ret.code == 0)
            {
                ErrMsg = ret.msg;
                return mEditTime;
            }
            return mEditTime;
        }



        private void OnEscape(object cmdParams)
        {
            myPage.Close();
        }
        /// <summary>
        /// The sender's Name property is read by reflection, so any control type with a Name works;
        /// only the tab control named "mytbc" triggers work.
        /// </summary>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter cmdParam = (ExCommandParameter)cmdParams;

            string myCommand = string.Empty;
            foreach (PropertyInfo p in cmdParam.Sender.GetType().GetProperties())
            {
                if (p.Name == "Name")
                {
                    myCommand = p.GetValue(cmdParam.Sender).ToString();
                    break;
                }
            }

            if (myCommand == "mytbc")
            {
                // Maps the tab to a list: tab 0 gives TabIdx 1 (regular), tab 1 gives TabIdx 0
                // (trial), any other gives 2, which GetDesInfo handles like 0 because it only
                // tests for 1. The chosen list is then rebuilt from page 1.
                Selector textBox = (Selector)(cmdParam.Sender as TabControl);
                TabIdx = 2;
                if (textBox.SelectedIndex == 0)
                    TabIdx = 1;

                if (textBox.SelectedIndex == 1)
                    TabIdx = 0;

                GetDesInfo(TabIdx, 9);
            }
        }

        /// <summary>
        /// Has no await, so it runs to completion synchronously when called. Keeps entries 2
        /// through 10: foreach walks the array captured at loop start, so reassigning tmpsts inside
        /// the loop does not shift the count; with 12 entries, nine remain. Remove returns a new
        /// array, which is why its result is assigned back.
        /// </summary>
        private async Task<string> GetStatus()
        {

            DictData[] tmpsts = GetDictData();
            // A null result leaves MyStatus at its previous value.
            if (tmpsts == null) return "";
            int mynum = 0;
            foreach (DictData dt in tmpsts)
            {
                mynum += 1;
                if (mynum <= 1 || mynum >= 11)
                {
                    tmpsts = tmpsts.Remove(dt);
                }
            }
            MyStatus = tmpsts;
            return "";
        }

        /// <summary>
        /// Posts the order id and nopic_mark flag; the outcome stays in the local result and is
        /// neither returned nor displayed.
        /// </summary>
        public void SetNoPic(string OId, string nopic_mark)
        {
            ErrMsg = "";

            HttpValid.Init();
            string geturl = "/api/audit/setNopicMark";
            int svRetTimeout1 = 30;

            string[] paramNames1 = new string[2] { "id", "nopic_mark" };
            string[] paramValues1 = new string[2] { OId, nopic_mark };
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

        }

        /// <summary>
        /// Posts order id, designer id, factory id and status together, then shows ret.msg in a
        /// message box: the success text, or the error text when the call throws.
        /// </summary>
        public void SetStatus(string OId, string sid, string fid, string mystatus)
        {
            ErrMsg = "";

            HttpValid.Init();
            string geturl = "/pc/audit/setStatus";
            int svRetTimeout1 = 30;

            string[] paramNames1 = new string[4] { "id", "sid", "fid", "status" };
            string[] paramValues1 = new string[4] { OId, sid, fid, mystatus };
            string mypostbody = FunctionHelp.f_get_postbody(paramNames1, paramValues1);

            Result ret = null;
            try
            {
                ret = HttpValid.HttpPost(geturl, LoginInfo.CurrentUser.post_token, mypostbody, svRetTimeout1);
                if (ret != null && FunctionHelp.CheckOnLine(ret.code))
                {
                    ret.msg = "指派成功！";
                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("指派失败！" + ex.Message);
            }
            FunctionHelp.ShowMsgBox(ret.msg, 1);

        }


        /// <summary>
        /// Returns true when the server's edit time differs from EditTime, meaning the order
        /// changed since the popup opened. closeFlag 9 instead adopts the new time and returns
        /// false; any other flag shows an alert, and flag 1 also closes the window. Example: stored
        /// 100, server 105, flag 1 gives alert, close and true; flag 9 sets EditTime to 105 and
        /// returns false.
        /// </summary>
        public bool CheckFlict(int closeFlag)
        {
            if (EditTime != GetEditTime())
            {
                if (closeFlag == 9)
                {
                    // A second request; if the time changed again between the two calls, the later
                    // value is stored.
                    EditTime = GetEditTime();
                }
                else
                {
                    FunctionHelp.ShowAlert("数据已变化！请重新进入该界面审核！", 2);
                    if (closeFlag == 1)
                    {
                        myPage.Close();
                    }
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Returns order-status dictionary entries, preferring the "DictStatus" cache; only a cache
        /// miss reaches the server, whose data is a paged wrapper holding the entry array in its
        /// own data field. Returns null when the request is offline or throws.
        /// </summary>
        private DictData[] GetDictData()
        {
            Result ret = null;
            DictData[] tmpVal = null;

            string jsonStr = FunctionHelp.GetCache("DictStatus");
            // Any non-empty cached string is deserialized directly, with no expiry check here.
            if (jsonStr != "")
            {
                tmpVal = JsonConvert.DeserializeObject<DictData[]>(jsonStr);
                return tmpVal;
            }

            ErrMsg = "";
            HttpValid.Init();
            string geturl = "/pc/index/getDictData";
            int svRetTimeout1 = 30;

            string[] paramNames1 = new string[1] { "type" };
            string[] paramValues1 = new string[1] { "sys_order_status" };
            string mypostbody = FunctionHelp.f_get_postbody(paramNames1, paramValues1);

            try
            {
                ret = HttpValid.HttpPost(geturl, LoginInfo.CurrentUser.post_token, mypostbody, svRetTimeout1);
                if (ret != null && FunctionHelp.CheckOnLine(ret.code))
                {
                    var nextlistJson = JsonConvert.SerializeObject(ret.data);
                    var nextData = JsonConvert.DeserializeObject<PageList>(nextlistJson);
                    nextlistJson = JsonConvert.SerializeObject(nextData.data);
                    tmpVal = JsonConvert.DeserializeObject<DictData[]>(nextlistJson);
                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("获取数据字典失败！" + ex.Message);
            }
            if (ret.code == 0)
            {
                tmpVal.Append(new DictData());
                ErrMsg = ret.msg;
            }
            return tmpVal;

        }


        /// <summary>
        /// Public so RefDesigner can reload it. Uses the same cache-first pattern with the
        /// "FactoryAll" key, otherwise requesting up to 1000 users of type 2 on page 1 and binding
        /// the inner data of the paged result to Factorys.
        /// </summary>
        public async Task<string> GetFactory()
        {
            Result ret = null;

            string jsonStr = FunctionHelp.GetCache("FactoryAll");
            if (jsonStr != "")
            {
                Factorys = JsonConvert.DeserializeObject<FactoryCate[]>(jsonStr);
                return ("");
            }

            ErrMsg = "";
            HttpValid.Init();
            string geturl = "/pc/user/getUserList";
            int svRetTimeout1 = 30;

            string[] paramNames1 = new string[5] { "type", "user_type", "is_reset", "page", "size" };
            string[] paramValues1 = new string[5] { "2", "0", "2", "1", "1000" };
            string mypostbody = FunctionHelp.f_get_postbody(paramNames1, paramValues1);

            try
            {
                ret = HttpValid.HttpPost(geturl, LoginInfo.CurrentUser.post_token, mypostbody, svRetTimeout1);
                if (ret != null && FunctionHelp.CheckOnLine(ret.code))
                {
                    var nextlistJson = JsonConvert.SerializeObject(ret.data);
                    var nextData = JsonConvert.DeserializeObject<PageList>(nextlistJson);
                    nextlistJson = JsonConvert.SerializeObject(nextData.data);
                    Factorys = JsonConvert.DeserializeObject<FactoryCate[]>(nextlistJson);


                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("获取加工厂失败！" + ex.Message);
            }
            if (ret.code == 0)
            {
                ErrMsg = ret.msg;
                return "";
            }
            return "";
        }


        /// <summary>
        /// Both calls run synchronously because neither method awaits anything; the returned tasks
        /// are discarded. GetFactory returns early on a cached list, so a cached factory list is
        /// not refetched.
        /// </summary>
        public void RefDesigner()
        {
            GetDesigner();
            GetFactory();
        }

        /// <summary>
        /// Fetches designers, splits them into regular and trial groups, sets both page counts and
        /// rebuilds both bound lists from page 1. An empty "[]" response sets SId to "0" before
        /// deserialization continues.
        /// </summary>
        private async Task<string> GetDesigner()
        {
            Result ret = null;

            ErrMsg = "";
            HttpValid.Init();
            string geturl = "/pc/audit/getDesignerList";
            int svRetTimeout1 = 30;

            string[] paramNames1 = new string[2] { "name", "excel" };
            string[] paramValues1 = new string[2] { "", "" };
            string mypostbody = FunctionHelp.f_get_postbody(paramNames1, paramValues1);

            try
            {

                ret = HttpValid.HttpPost(geturl, LoginInfo.CurrentUser.post_token, mypostbody, svRetTimeout1);
                if (ret != null && FunctionHelp.CheckOnLine(ret.code))
                {
                    var nextlistJson = JsonConvert.SerializeObject(ret.data);
                    if (nextlistJson == "[]")
                    {
                        SId = "0";
                    }



                    Designer designData = JsonConvert.DeserializeObject<Designer>(nextlistJson);
                    DesInfoRAll = designData.design_regular;
                    DesInfoTAll = designData.design_try;
                    // Page counts in groups of six: 13 designers give 12/6+1 = 3, 6 give 1, and 0
                    // give -1/6+1 = 1 because integer division truncates toward zero.
                    desInfoRPage = (DesInfoRAll.Length - 1) / 6 + 1;
                    desInfoTPage = (DesInfoTAll.Length - 1) / 6 + 1;
                    GetDesInfo(1, 9);
                    GetDesInfo(0, 9);

                }
            }
            catch (Exception ex)
            {
                ret = Result.Error("获取设计师列表失败！" + ex.Message);
            }
            if (ret.code == 0)
            {
                ErrMsg = ret.msg;
                return "";
            }
            return "";
        }

        /// <summary>
        /// Rebuilds DesInfoR (flag 1) or DesInfoT (any other flag) from the matching *All array.
        /// isNext 0 steps back one page unless on page 1, 1 steps forward unless on the last page,
        /// 9 resets to page 1. Any exception is swallowed, leaving whatever was appended before it.
        /// </summary>
        private void GetDesInfo(int flag, int isNext)
        {
            // Slice size: a page starts at (cur-1)*1000, so page 2 covers indices 1000 to 1999,
            // and the slice stops at the array's end.
            int onePageNum = 1000;
            try
            {

                if (flag == 1)
                {
                    if (isNext == 0)
                    {
                        if (desInfoRCur == 1) { return; }
                        desInfoRCur += -1;
                    }
                    if (isNext == 1)
                    {
                        if (desInfoRCur == desInfoRPage) { return; }
                        desInfoRCur += 1;
                    }
                    if (isNext == 9)
                    {
                        desInfoRCur = 1;
                    }


                    // Cleared first so an empty or null source leaves an empty list rather than
                    // the previous page.
                    DesInfoR = new DesInfo[0];

                    int starI = (desInfoRCur - 1) * onePageNum;
                    if (DesInfoRAll != null)
                    {
                        for (int i = starI; i < starI + onePageNum; i++)
                        {
                            if (i < DesInfoRAll.Length)
                            {
                                // Decorates the source entry in place: excel_arr from excel_txt
                                // split on "、", and nameAll as name[nick_name]{total with a fixed
                                // label removed}. Repeated calls recompute the same values on the
                                // shared *All entries.
                                DesInfoRAll[i].excel_arr = FunctionHelp.ArrToStrA(FunctionHelp.f_split(DesInfoRAll[i].excel_txt, "、"));
                                DesInfoRAll[i].nameAll = DesInfoRAll[i].name + "[" + DesInfoRAll[i].nick_name + "]{" + DesInfoRAll[i].total.Replace("今日接单数据", "") + "}";
                                // Append returns a new array, so each step reassigns the property
                                // and raises one change notification per entry.
                                DesInfoR = DesInfoR.Append(DesInfoRAll[i]);
                            }

                        }
                    }
                        


                }
                else
                {
                    if (isNext == 0)
                    {
                        if (desInfoTCur == 1) { return; }
                        desInfoTCur += -1;
                    }
                    if (isNext == 1)
                    {
                        if (desInfoTCur == desInfoTPage) { return; }
                        desInfoTCur += 1;
                    }
                    if (isNext == 9)
                    {
                        desInfoTCur = 1;
                    }
                    // Writes the backing field, so this reset raises no notification; the first
                    // Append below does.
                    desInfoT = new DesInfo[0];

                    int starI = (desInfoTCur - 1) * onePageNum;
                    for (int i = starI; i < starI + onePageNum; i++)
                    {
                        if (i < DesInfoTAll.Length)
                        {
                            DesInfoTAll[i].excel_arr = FunctionHelp.ArrToStrA(FunctionHelp.f_split(DesInfoTAll[i].excel_txt, "、"));
                            DesInfoTAll[i].nameAll = DesInfoTAll[i].name + "[" + DesInfoTAll[i].nick_name + "]{" + DesInfoTAll[i].total.Replace("今日接单数据", "") + "}";
                            DesInfoT = DesInfoT.Append(DesInfoTAll[i]);
                        }

                    }
                }
            }
            catch { }
        }

        public class refnum
        {
            public string id { get; set; }
            public string num { get; set; }

        }

    }
}
