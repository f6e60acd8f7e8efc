/*
 * Backs a message panel by loading data over HTTP POST through HttpValid and publishing it as
 * Prism-bound properties: an auditor list, the duty auditor, a paged recent-message list and two
 * chat lists, where type "1" feeds Messages1 and type "2" first fills Messages2. GetMessages turns
 * each chat response into ChatInfo arrays, keeping an unread-first copy in Messages0 and a
 * newest-first copy in Messages3, then either replaces a list or merges into Messages1 through
 * RefMsg. GetMessage is the polling entry: it always refreshes type "1" and refreshes type "2" on
 * a counter cycle or while that tab is open, then ComputeMsgNum rebuilds the badge counts.
 * TabIndex, CurPage, startTime and OId are shared by these methods and decide which list a
 * request, merge or removal touches. The OrderLeft view held in myPage is called back to reset its
 * loading state, show alerts, scroll and supply message controls for counting.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PelroLor.Models;
using Newtonsoft.Json;
using Prism.Mvvm;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Prism.Commands;
using PelroLor.Utils;
using PelroLor.Views;
using System.Collections;
using ImTools;
using System.Reflection;
using PelroLor.UserCtrl;
using System.Collections.Generic;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// View model bound to the OrderLeft view; every public property raises change notification
    /// through SetProperty so bound lists refresh when a whole array is reassigned.
    /// </summary>
    class OrderLeftViewModel : BindableBase
    {
        #region ViewModel
        string errMsg;//错误信息
        /// <summary>
        /// Id of the duty auditor, filled by GetDuty and read by GetAudit to pick which auditor
        /// gets the duty icon.
        /// </summary>
        string dutyUserId;//值班审核号
        string selTime;//预约时间
        public string ErrMsg
        {
            get => errMsg;
            set
            {
                SetProperty(ref errMsg, value);
            }
        }
        public string DutyUserId
        {
            get => dutyUserId;
            set
            {
                SetProperty(ref dutyUserId, value);
            }
        }
        public string SelTime
        {
            get => selTime;
            set
            {
                SetProperty(ref selTime, value);
            }
        }
        /// <summary>
        /// 订单oid
        /// </summary>
        string oId;
        /// <summary>
        /// Id of the order whose conversation is open; "0" means none, and the methods taking an
        /// oid return early on "0".
        /// </summary>
        public string OId
        {
            get => oId;
            set
            {
                SetProperty(ref oId, value);
            }
        }
        /// <summary>
        /// 历史消息当前页
        /// </summary>
        int curPageR;
        /// <summary>
        /// Page number sent to GetRecent; page 1 replaces RecentMsg, higher pages are merged into
        /// it.
        /// </summary>
        public int CurPageR
        {
            get => curPageR;
            set
            {
                SetProperty(ref curPageR, value);
            }
        }
        /// <summary>
        /// 上次时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 最近消息开始时间
        /// </summary>
        public string startRecent { get; set; }
        AuditInfo[] auditors;
        /// <summary>
        /// Auditors shown for reassignment, built by GetAudit with the duty and current-user
        /// entries adjusted.
        /// </summary>
        public AuditInfo[] Auditors
        {
            get => auditors;
            set
            {
                SetProperty(ref auditors, value);
            }
        }
        AuditInfo[] others;
        /// <summary>
        /// Search result list of users, filled by GetOthers from a keyword search.
        /// </summary>
        public AuditInfo[] Others
        {
            get => others;
            set
            {
                SetProperty(ref others, value);
            }
        }
        MsgInfo[] recentMsg;
        /// <summary>
        /// Recent messages kept with nonzero read values first, then newest create_time first,
        /// after any merge in RefMsgM.
        /// </summary>
        public MsgInfo[] RecentMsg
        {
            get => recentMsg;
            set
            {
                SetProperty(ref recentMsg, value);
            }
        }
        string companyId;
        public string CompanyId
        {
            get => companyId;
            set
            {
                SetProperty(ref companyId, value);
            }
        }
       
        
        /// <summary>
        /// Latest chat batch from GetMessages sorted with nonzero read first and then by newest
        /// create_time; it is the array assigned to Messages1 or Messages2.
        /// </summary>
        ChatInfo[] Messages0;
        /// <summary>
        /// Same latest batch sorted only by newest create_time; RefMsg walks it in this order to
        /// merge into Messages1.
        /// </summary>
        ChatInfo[] Messages3;//历史消息，直接改值,未已读改已读
        /// <summary>
        /// 消息数量
        /// </summary>
        int msgNum;
        /// <summary>
        /// Sum of the read values in RecentMsg, computed by ComputeMsgMNum.
        /// </summary>
        public int MsgNum
        {
            get => msgNum;
            set
            {
                SetProperty(ref msgNum, value);
            }
        }
        /// <summary>
        /// 最近消息数量
        /// </summary>
        int msgNum1;
        /// <summary>
        /// Count for the type "1" tab, rebuilt by ComputeMsgNum from UserMsg controls or from
        /// Messages1.
        /// </summary>
        public int MsgNum1
        {
            get => msgNum1;
            set
            {
                SetProperty(ref msgNum1, value);
            }
        }
        /// <summary>
        /// 历史消息数量
        /// </summary>
        int msgNum2;
        /// <summary>
        /// Length of Messages2, set by ChatMark and ComputeMsgNum.
        /// </summary>
        public int MsgNum2
        {
            get => msgNum2;
            set
            {
                SetProperty(ref msgNum2, value);
            }
        }
        ChatInfo[] messages1;
        ChatInfo[] messages2;
        /// <summary>
        /// Set to 1 while a scroll-triggered page load runs and back to 0 after it, so the view can
        /// show it is loading.
        /// </summary>
        int busy;//忙碌
        /// <summary>
        /// Page number sent by GetMessages; reset to 1 on polling, tab switch and clearing, raised
        /// by 1 on each scroll.
        /// </summary>
        int curPage;//最近消息当前页
        public int Busy
        {
            get => busy;
            set
            {
                SetProperty(ref busy, value);
            }
        }
        public int CurPage
        {
            get => curPage;
            set
            {
                SetProperty(ref curPage, value);
            }
        }
        public ChatInfo[] Messages1
        {
            get => messages1;
            set
            {
                SetProperty(ref messages1, value);
            }
        }
        public ChatInfo[] Messages2
        {
            get => messages2;
            set
            {
                SetProperty(ref messages2, value);
            }
        }
        public TjNumInfo[] tjNum;//按小时统计
        public TjNumInfo[] TjNum
        {
            get => tjNum;
            set
            {
                SetProperty(ref tjNum, value);
            }
        }
        /// <summary>
        /// Bound command for scroll and button or tab events, handled by OnCmd.
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }
        /// <summary>
        /// The view this model calls back into; GetAudit, RefAlertMsg and ComputeMsgNum use it to
        /// reset loading, show alerts, scroll and find message controls.
        /// </summary>
        public OrderLeft myPage;
        #endregion

        public OrderLeftViewModel()
        {
            Messages0 = null;
            Messages3 = null;
            messages1 = null;
            messages2 = null;
            OId = "0";
            CompanyId = "3";
            SelTime = "当日";
            startTime = "";
            startRecent = "";
            Busy = 0;
            CurPage = 1;
            CurPageR = 1;
            // TabIndex must be set before the loads start, because GetMessage and GetMessages read
            // it to choose which lists to fetch and fill.
            TabIndex = 1;
            // Starts the initial chat, recent-message, auditor and duty loads through
            // FunctionHelp.InvokeAsyncMethod; GetAudit reads DutyUserId, so the duty icon is set
            // only if GetDuty has already stored it.
            FunctionHelp.InvokeAsyncMethod<string>(GetMessage);
            FunctionHelp.InvokeAsyncMethod<string>(GetRecent);
            FunctionHelp.InvokeAsyncMethod<string>(GetAudit);
            FunctionHelp.InvokeAsyncMethod<string>(GetDuty);
            MyCmd = new DelegateCommand<object>(OnCmd);
        }
        
        /// <summary>
        /// 强制下线
        /// </summary>
        /// <returns></returns>
        public async Task<string> SetOffLine(int userid)
        {
            // Nothing is sent unless the user confirms in the dialog owned by myPage; declining
            // returns an empty string.
            if (FunctionHelp.showConfirm("确定要强制下线该审核员?", myPage) == false)
            {
                return "";
            }
            ErrMsg = "";

            HttpValid.Init();
            string url = "/pc/audit/setOffLine";
            int timeout = 30;
            // Posts the auditor id with type "0"; the server's meaning of the type value is not
            // defined here.
            string body = FunctionHelp.f_get_postbody(new string[] {
                "id",
                "type"}, new string[] {
                userid.ToString(),
                "0"});
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, timeout);
            }
            catch (Exception ex)
            {
                // A thrown exception is turned into an error Result so the code check below still
                // runs instead of the exception escaping.
                result = Result.Error($"强制下线该审核员失败！{ex.Message}");
            }
            // A code of 0 is treated as failure and the server message is shown; any other code is
            // reported as success and the auditor list is reloaded so the change is visible.
            if (result.code == 0)
            {
                FunctionHelp.ShowMsgBox(result.msg, 2);
            }
            else
            {
                FunctionHelp.ShowMsgBox("成功强制下线", 2);
                GetAudit();
            }
            return "";
        }
        /// <summary>
        /// 获取值班审核员
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetDuty()
        {

            ErrMsg = "";

            HttpValid.Init();
            string url = "/pc/audit/getDuty";
            int timeout = 30;
            string body = FunctionHelp.f_get_postbody(new string[] {
                "id"}, new string[] {
                LoginInfo.CurrentUser.id});
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        // The data payload is reserialized to JSON and read back as CommonMsg, a
                        // round trip that converts the loosely typed data into the typed model.
                        CommonMsg tmpCM = JsonConvert.DeserializeObject<CommonMsg>(JsonConvert.SerializeObject(result.data));
                        DutyUserId = tmpCM.id;
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error($"获取值班审核员失败！{ex.Message}");
            }
            // Only code 0 writes an error into ErrMsg; other codes leave it empty.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
            }
            return "";
        }
        /// <summary>
        /// Panel tab as a 1-based number: 1 latest messages, 2 system messages, 3 history, matching
        /// SelectedIndex + 1 of the tab control.
        /// </summary>
        private int TabIndex;//1最新消息 2系统消息 3历史消息
        
        /// <summary>
        /// 滚动翻页,标签切换反应
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnCmd(object cmdParams)
        {
            // A null parameter means a scroll event and anything else a button or tab event;
            // casting null succeeds, so the null check below is what separates the two.
            ExCommandParameter cmdParameters = (ExCommandParameter)cmdParams;
            if (cmdParameters == null)
            {
                //滚动
                if (TabIndex != 1 || Messages1 == null)
                {
                    return;
                }
                // Scroll paging only runs on tab 1 after Messages1 has loaded; the page number is
                // raised first so GetMessages requests the next page, which it appends to
                // Messages2 before merging into Messages1 with RefMsg(1).
                CurPage += 1;
                Busy = 1;
                Task.Run(async delegate
                {
                    GetMessages(TabIndex.ToString());
                    Busy = 0;
                });
                return;
            }
            string btnName = string.Empty;
            // The sender's Name is read by reflection, so any control type with a Name property
            // can drive the switch below.
            foreach (PropertyInfo item in cmdParameters.Sender.GetType().GetProperties())
            {
                if (item.Name == "Name")
                {
                    btnName = item.GetValue(cmdParameters.Sender).ToString();
                    break;
                }
            }
            switch(btnName)
            {
                case "btnSearch0":
                case "btnSearch1":
                case "btnSearch2":
                    // Each search button carries the user type in its Tag and the keywords in the
                    // command parameter, which together become the GetOthers query.
                    string utype= ((System.Windows.Controls.Button)(cmdParameters.Sender as Button)).Tag.ToString();
                    //审核员个人搜索
                    GetOthers(utype, cmdParameters.Parameter.ToString());
                    break;
                case "mytbc":
                    //标签切换
                    TabControl tc = (cmdParameters.Sender as TabControl);

                    // Acts only when the selected tab actually changed, so re-selecting the same
                    // tab does not reload.
                    if (TabIndex != tc.SelectedIndex + 1) //系统默认值0
                    {
                        //刷新最近消息
                        TabIndex = tc.SelectedIndex + 1;
                        // Tab 3 reloads the recent-message list from its first page and returns
                        // without touching the chat lists or counts.
                        if (TabIndex == 3)
                        {
                            CurPageR = 1;
                            GetRecent();
                            return;
                        } 
                        // Other tabs restart at page 1 and fetch their own message type on a
                        // worker task; ComputeMsgNum runs right away and does not wait for that
                        // fetch.
                        CurPage = 1;
                        Task.Run(delegate
                        {
                            GetMessages(TabIndex.ToString());
                        });
                        ComputeMsgNum(0);
                    }
                    break;
            }
        }
        /// <summary>
        /// 获取可调配审核员列表
        /// </summary>
        public async Task<string> GetAudit()
        {
            ErrMsg = "";

            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int timeout = 30;
            // Requests the first page of 12 users with type "9" and user_type "0"; paging beyond
            // 12 is not requested here.
            string body = FunctionHelp.f_get_postbody(new string[] {
                "type",
                "user_type",
                "is_reset",
                "page",
                "size"}, new string[] { "9", "0","0", "1","12"});
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string sjon = JsonConvert.SerializeObject(result.data);
                        PageList tmpPL = JsonConvert.DeserializeObject<PageList>(sjon);

                        sjon = JsonConvert.SerializeObject(tmpPL.data);
                        AuditInfo[] tmpMI = JsonConvert.DeserializeObject<AuditInfo[]>(sjon);
                        // Marks the duty auditor by swapping in the duty icon; with no DutyUserId
                        // match nothing changes.
                        AuditInfo tmpUI = tmpMI.FindFirst(item => item.id == DutyUserId);
                        if (tmpUI != null)
                        {
                            tmpUI.headimgurl = "../images/dutyon.png";
                        }
                        // Each auditor's showOff flag copies the current user's is_show setting,
                        // so the offline action shows for all or for none.
                        foreach(AuditInfo item in tmpMI)
                        {
                            if(LoginInfo.CurrentUser.is_show == "1")
                            {
                                item.showOff = "1";
                            }
                            else
                            {
                                item.showOff = "0";
                            }
                        }
                        // Runs after the loop on purpose: the current user's entry is relabelled
                        // and its showOff forced to "0", which the loop would otherwise overwrite.
                        tmpUI = tmpMI.FindFirst(item => item.id == LoginInfo.CurrentUser.id);
                        if (tmpUI != null)
                        {
                            tmpUI.nick_name = "本人";
                            tmpUI.showOff = "0";
                        }
                        Auditors = tmpMI;

                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error($"获取审核员列表失败！{ex.Message}");
            }
            // Resets the view's loading counter and signals source 1 whether the request succeeded
            // or failed.
            myPage.beginOnceNum = 0;
            myPage.beginOnce(1);

            // Returns the server message for code 0, "203" for code 203, and otherwise ErrMsg,
            // which is empty when the call succeeded.
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return ErrMsg;
            }
            else if (result.code == 203) return "203";
            return ErrMsg;
        }
        /// <summary>
        /// 获取审核员最近消息列表
        /// </summary>
        public async Task<string> GetRecent()
        {
            ErrMsg = "";

            HttpValid.Init();
            string url = "/pc/msg/getList";
            int timeout = 30;
            // Requests 20 recent messages per page, using CurPageR as the page.
            string body = FunctionHelp.f_get_postbody(new string[] {
                "page",
                "size",
                "start_time"}, new string[] { CurPageR.ToString(), "20",  startRecent});
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string sjon = JsonConvert.SerializeObject(result.data);
                        PageList tmpPL = JsonConvert.DeserializeObject<PageList>(sjon);

                        sjon = JsonConvert.SerializeObject(tmpPL.data);
                        MsgInfo[] tmpMI = JsonConvert.DeserializeObject<MsgInfo[]>(sjon);
                        foreach (MsgInfo item in tmpMI)
                        {
                            // Any content containing "http" is shown as "非文字资料" (non-text
                            // material) instead of the raw text.
                            item.content = item.content.IndexOf("http") >= 0 ? "非文字资料" : item.content;
                        }
                        // Page 1 replaces the list in server order; later pages go through
                        // RefMsgM, which updates existing entries and re-sorts.
                        if (CurPageR == 1)
                        {
                            RecentMsg = tmpMI;
                        }
                        else
                        {
                            RefMsgM(tmpMI);
                        }
                        ComputeMsgMNum();
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error($"获取人员列表失败！{ex.Message}");
            }
            // Resets the view's loading counter and signals source 2, skipped while myPage is not
            // set yet.
            if (myPage != null)
            {
                myPage.beginOnceNum = 0;
                myPage.beginOnce(2);
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return ErrMsg;
            }
            else if (result.code == 203) return "203";
            return ErrMsg;
        }
        /// <summary>
        /// 最近消息数量统计
        /// </summary>
        public void ComputeMsgMNum()
        {
            // Sums the read values until the first entry whose read is "0"; this relies on
            // RefMsgM's order putting every nonzero entry first, e.g. reads "3","2","0","5" give 5
            // because the loop stops at "0".
            int total = 0;
            for (int i = 0; i < RecentMsg.Length; i++)
            {
                if (RecentMsg[i].read == "0")
                {
                    break;
                }
                // Empty or null read values add nothing; any other non-numeric value makes
                // int.Parse throw.
                if (!string.IsNullOrEmpty(RecentMsg[i].read))
                {
                    total+= int.Parse(RecentMsg[i].read);
                }
            }
            MsgNum = total;
        }
        /// <summary>
        /// 更新审核员最近消息列表
        /// </summary>
        private void RefMsgM(MsgInfo[] tmpMsgMI)
        {
            // Merges a later page into RecentMsg: entries whose id is already present are updated
            // in place, the rest are collected here and added in front before the sort.
            MsgInfo[] tmpMsgInfos = new MsgInfo[0];
            for (int i = 0; i < tmpMsgMI.Length; i++)
            {
                MsgInfo rcMI = RecentMsg.FindFirst(item => item.id == tmpMsgMI[i].id);
                if (rcMI == null)
                {
                    tmpMsgInfos = tmpMsgInfos.Append(tmpMsgMI[i]);
                }
                else
                {
                    rcMI.create_time = tmpMsgMI[i].create_time;
                    rcMI.create_time_dis = tmpMsgMI[i].create_time_dis;
                    rcMI.content = tmpMsgMI[i].content;
                    // The entry for the open order (ids equal to OId) is forced to read "0", on
                    // both the stored and the incoming item, so the open conversation adds nothing
                    // to the counts.
                    if (rcMI.ids == OId)
                    {
                        rcMI.read = "0";
                        tmpMsgMI[i].read = "0";
                    }
                    else
                    {
                        rcMI.read = tmpMsgMI[i].read;
                    }
                }
            }
            if (tmpMsgInfos.Length > 0)
            {
                // Sorts on a "1"/"0" key descending, so nonzero read entries come first, then
                // newest create_time first; with the yyyy-MM-dd HH:mm:ss layout ShowTime expects,
                // string order matches time order.
                RecentMsg = tmpMsgInfos.Append(RecentMsg).OrderByDescending(a => {
                    if (a.read == "0")
                    {
                        return "0";
                    }
                    return "1";
                }).ThenByDescending(d => d.create_time).ToArray();
            }
            else
            {
                RecentMsg = RecentMsg.OrderByDescending(o => {
                    if (o.read == "0")
                    {
                        return "0";
                    }
                    return "1";
                }).ThenByDescending(p => p.create_time).ToArray();
            }
        }
        /// <summary>
        /// 获取审核员最近消息个人列表
        /// </summary>
        public async Task<string> GetOthers(string utype,string keywords)
        {
            ErrMsg = "";

            HttpValid.Init();
            string url = "/pc/user/getUserList";
            int timeout = 30;
            // Keyword search returning at most 4 users of the given type, with key_type "1".
            string body = FunctionHelp.f_get_postbody(new string[] {
                "type",
                "user_type",
                "is_reset",
                "page",
                "size",
                "key_type",
                "keywords"}, new string[] { utype, "0","0", "1","4","1",keywords});
            Result result = null;
            try
            {
                result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, timeout);
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        string sjon = JsonConvert.SerializeObject(result.data);
                        PageList tmpPL = JsonConvert.DeserializeObject<PageList>(sjon);

                        sjon = JsonConvert.SerializeObject(tmpPL.data);
                        Others = JsonConvert.DeserializeObject<AuditInfo[]>(sjon);
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error($"获取人员列表失败！{ex.Message}");
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return ErrMsg;
            }
            else if (result.code == 203) return "203";
            return ErrMsg;
        }
        /// <summary>
        /// 打开项目界面
        /// </summary>
        public void SetOId(string _oid)
        {
            // Stores the open order and, unless it is "0", calls RefAlertMsg with empty title and
            // time, which only resets that chat's read value and notifies the view without
            // reloading.
            OId = _oid;
            if (OId != "0")
            {
                RefAlertMsg(_oid, "", "");
            }
        }
        /// <summary>
        /// 标记项目
        /// </summary>
        public void ChatMark(string _oid, string _type)
        {
            if (_oid == "0")
            {
                return;
            }
            // Works only once Messages2 exists; marking with type "1" copies a chat from Messages1
            // into Messages2, type "0" removes it from Messages2.
            if (Messages2 == null)
            {
                return;
            }
            ChatInfo tmpChat = null;
            try
            {
                tmpChat = Messages2.FindFirst(item => item.oid == _oid);
                if (tmpChat == null)
                {
                    tmpChat = Messages1?.FindFirst(item => item.oid == _oid); // 标记的会话取自最近消息
                    // A chat already in Messages2 is left alone when marked again, and unmarking a
                    // chat that is not in Messages2 changes nothing.
                    if(_type=="1" && tmpChat != null)
                    {
                        Messages2 = Messages2.Append(tmpChat);
                    }
                }
                else
                {
                    if (_type == "0")
                    {
                        Messages2 = Messages2.Remove(tmpChat);
                    }
                }
                // MsgNum2 is recounted after every attempted mark so the badge follows the list
                // length.
                MsgNum2 = Messages2.Length;
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
            }
        }
        /// <summary>
        /// 撤回消息
        /// </summary>
        public void DelMsg(string _oid)
        {
            if (_oid == "0")
            {
                return;
            }
            ChatInfo tmpChat = null;
            try
            {
                // Looks in Messages1 first and then Messages2, but the list it removes from is
                // chosen by TabIndex, not by which list held the chat.
                if (Messages1 != null)
                {
                    tmpChat = Messages1.FindFirst(item => item.oid == _oid);
                }
                if (Messages2 != null)
                {
                    if(tmpChat == null) tmpChat = Messages2.FindFirst(item => item.oid == _oid);
                }
                if (tmpChat != null)
                {
                    if (TabIndex == 1)
                    {
                        Messages1 = Messages1.Remove(tmpChat);
                    }
                    else
                    {
                        Messages2 = Messages2.Remove(tmpChat);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
            }
        }
        /// <summary>
        /// 更新项目提示信息，最近消息与会话中
        /// </summary>
        public async Task<string> RefAlertMsg(string _oid, string _title, string _time)
        {
            // Handles two cases: a non-empty title is a new message for the order, an empty title
            // comes from SetOId opening the order.
            if (_oid == "0")
            {
                return "";
            }
            //标记会话中消息
            ChatInfo tmpChat = null;
            int setMsg = 0;
            try
            {
                // Only the list shown on the current tab is searched: Messages1 on tab 1,
                // Messages2 otherwise.
                if (TabIndex == 1)
                {
                    if (Messages1 != null)
                    {
                        tmpChat = Messages1.FindFirst(item => item.oid == _oid);
                    }
                } 
                else
                {
                    if (Messages2 != null)
                    {
                        tmpChat = Messages2.FindFirst(item => item.oid == _oid);
                    }
                }
                if (tmpChat != null)
                {
                    if (_title != "")
                    {
                        tmpChat.content = _title.IndexOf("http") >= 0 ? "非文字资料" : _title;
                    }
                    if (_time != "")
                    {
                        tmpChat.create_time_dis = _time;
                    }
                    // The found chat's read is reset to "0", so it adds nothing to the counts
                    // ComputeMsgNum builds from Messages1.
                    tmpChat.read = "0";
                    setMsg = 1;
                }
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
            }
            if (_title != "")
            {
                try
                {
                    // A new message for a chat not in the visible list triggers a reload of the
                    // current tab's type (from page 1 on tab 1); a chat already shown is passed to
                    // the view's RefAlertMsg instead.
                    if (setMsg == 0)
                    {
                        if (TabIndex == 1) CurPage = 1;
                        Task.Run(delegate
                        {
                            GetMessages(TabIndex.ToString());
                        });
                    }
                    else
                    {
                        myPage.RefAlertMsg(_oid, _title, _time);
                    }
                }
                catch (Exception ex)
                {
                    ErrMsg = ex.Message;
                }
            }
            else
            {
                // With an empty title the view is notified only when the chat was found; nothing
                // is reloaded.
                if (setMsg == 1)
                {
                    myPage.RefAlertMsg(_oid, _title, _time);
                }
            }
            ComputeMsgNum(0);
            // When a new message arrives after the user has paged beyond page 1, the view scrolls
            // back to the top.
            if (CurPage > 1 && _title !="")
            {
                myPage.ScrollFirst();
            }
            return "";
        }
        /// <summary>
        /// 会话消息转换为合理时间
        /// </summary>
        /// <param name="tmpChat"></param>
        private void ShowTime(ChatInfo tmpChat)
        {
            try
            {
                // Expects create_time in the yyyy-MM-dd HH:mm:ss layout: characters 0–9 give the
                // date and 11–18 the time.
                string tmpTimeStr = tmpChat.create_time.Substring(0, 10);
                // A message from today shows its HH:mm:ss part, one from yesterday shows "昨天", and
                // every older date shows its weekday name, however far back it is.
                if (tmpTimeStr == DateTime.Now.ToString("yyyy-MM-dd"))
                {
                    tmpChat.create_time_dis = tmpChat.create_time.Substring(11,8);
                }
                else
                {
                    tmpTimeStr = tmpChat.create_time.Substring(0, 10);
                    if (tmpTimeStr == DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"))
                    {
                        tmpChat.create_time_dis = "昨天";
                    }
                    else
                    {
                        DayOfWeek week = DateTime.Parse(tmpChat.create_time.Substring(0, 10)).DayOfWeek;
                        switch (week.ToString())
                        {
                            case "Monday":
                                tmpChat.create_time_dis = "星期一";
                                break;
                            case "Tuesday":
                                tmpChat.create_time_dis = "星期二";
                                break;
                            case "Wednesday":
                                tmpChat.create_time_dis = "星期三";
                                break;
                            case "Thursday":
                                tmpChat.create_time_dis = "星期四";
                                break;
                            case "Friday":
                                tmpChat.create_time_dis = "星期五";
                                break;
                            case "Saturday":
                                tmpChat.create_time_dis = "星期六";
                                break;
                            case "Sunday":
                                tmpChat.create_time_dis = "星期日";
                                break;
                        }
                    }
                }
                // Applies only when the display value starts with a dash, in which case the text
                // from its third character on is appended to it.
                if(tmpChat.create_time_dis.IndexOf("-")==0)
                {
                    tmpChat.create_time_dis += tmpChat.create_time_dis.Substring(2);
                }
            }
            catch
            {
                // If any substring or date parse fails, HH:mm of create_time is appended to
                // whatever display value is already there.
                tmpChat.create_time_dis += tmpChat.create_time.Substring(11, 5);
            }
        }
        /// <summary>
        /// 清除已读
        /// </summary>
        public void OnClear(int clear)
        {
            // With clear == 1 the server is asked to clear read state first; a failing post is
            // caught and the reload below still runs.
            if(clear == 1)
            {
                ErrMsg = "";

                // 耗时的操作
                HttpValid.Init();
                string url = "/api/chat/clearRead";
                int timeout = 30;
                Result result = null;
                try
                {
                    result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, "", timeout);
                }
                catch (Exception ex)
                {
                    Result.Error($"清除失败！{ex.Message}");
                }
            }
            // Resetting the page and the startTime cursor makes the following GetMessage a full
            // reload from page 1.
            CurPage = 1;
            startTime = "";
            GetMessage();
        }
        /// <summary>
        /// 获取最近消息List
        /// </summary>
        /// <param name="msgtype">类型 1最近 2唯一</param>
        private int GetMessages(string msgtype)
        {
            // Returns the number of items in the response, counting items without an order object;
            // this count is what lets GetMessage skip the recount when nothing came back.
            int ret = 0;
            ChatInfo[] arrM = null;
            ErrMsg = "";
            // An empty cursor means a full reload, so Messages1 is dropped and later rebuilt from
            // page 1 instead of being merged.
            if (startTime == "")
            {
                Messages1 = null;
            }
            Result result = null;
            try
            {
                // A cached response for this type, if present, is used instead of the network and
                // its cache file is deleted so it is read only once.
                string sjon = FunctionHelp.GetCache("Chat"+ msgtype);
                if (sjon != "")
                {
                    result = JsonConvert.DeserializeObject<Result>(sjon);
                    if (System.IO.File.Exists("Cache\\Chat" + msgtype + ".config"))
                    {
                        System.IO.File.Delete("Cache\\Chat" + msgtype + ".config");
                    }
                }
                else
                {
                    string pagesize;
                    if (msgtype == "1")
                    {
                        // Type "1" asks for 9 items on a full load and 10 on a cursor-based poll;
                        // type "2" asks for 100.
                        pagesize = startTime == "" ? "9" : "10";
                    } 
                    else
                    {
                        pagesize = "100";
                    }
                    HttpValid.Init();
                    string url = "/api/process/UP_ChatS";
                    // start_time is sent only for type "1" on page 1, so paging through older
                    // items is not limited by the cursor; only_num is "1" for users whose UserType
                    // is "9".
                    string body = FunctionHelp.f_get_postbody(new string[] {
                        "page",
                        "size",
                        "type",
                        "start_time",
                        "uid",
                        "only_num"}, new string[] { CurPage.ToString(), pagesize,
                        msgtype,(msgtype == "1" && CurPage==1) ? startTime : "",
                        LoginInfo.CurrentUser.id,
                        LoginInfo.CurrentUser.UserType=="9" ? "1" : "0"
                    });
                    int timeout = 30;

                    result = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, body, timeout);
                }
                if (result != null)
                {
                    if (FunctionHelp.CheckOnLine(result.code))
                    {
                        PageList tmpPL = JsonConvert.DeserializeObject<PageList>(JsonConvert.SerializeObject(result.data, Formatting.None));
                        // The server time plus one second becomes the next cursor, e.g. a reported
                        // time ending 10:00:05 gives a next start_time ending 10:00:06.
                        if(msgtype == "1" && !string.IsNullOrEmpty(tmpPL.time))
                        {
                            DateTime tmpDT = DateTime.Parse(tmpPL.time);
                            tmpDT = tmpDT.AddSeconds(1);
                            startTime = tmpDT.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        
                        MessageList[] messtmp = JsonConvert.DeserializeObject<MessageList[]>(JsonConvert.SerializeObject(tmpPL.data));
                        if (messtmp == null || messtmp.Length == 0)
                        {
                            return ret;
                        }
                        ret = messtmp.Length;
                        // Each response item wraps its order; the item's id, oid, read, mark, time
                        // and status fields are copied onto the order's ChatInfo so the list works
                        // with one object per chat.
                        foreach (MessageList tmpmess in messtmp)
                        {
                            ChatInfo tmpmesg = tmpmess.order;
                            if (tmpmesg != null)
                            {
                                //messages增加字段
                                tmpmesg.create_time = tmpmess.create_time;
                                tmpmesg.id = tmpmess.id;
                                tmpmesg.mark = tmpmess.mark;
                                tmpmesg.oid = tmpmess.oid;
                                tmpmesg.read = tmpmess.read;
                                tmpmesg.send_id = tmpmess.send_id;
                                tmpmesg.total = tmpmess.total;
                                tmpmesg.status = tmpmess.status;
                                tmpmesg.audit_handle = tmpmess.audit_handle;
                                if (tmpmess.order != null)
                                {
                                    tmpmesg.is_return = tmpmess.order.is_return;
                                    tmpmesg.is_testr = tmpmess.order.is_testr;
                                }
                                else
                                {
                                    tmpmesg.is_return = "1";
                                    tmpmesg.is_testr = "0";
                                }
                                // Status "2" replaces the text with "撤回了一条消息" (a message was
                                // withdrawn); otherwise only the first line before "\r" is kept,
                                // with "http" content shown as non-text material.
                                if (tmpmess.status != null && tmpmess.status == "2")
                                {
                                    tmpmess.content = "撤回了一条消息";
                                    tmpmesg.content = "撤回了一条消息";
                                }
                                else if (string.IsNullOrEmpty(tmpmess.content))
                                {
                                    tmpmess.content = "";
                                    tmpmesg.content = "";
                                }
                                else
                                {
                                    ArrayList tmpNL1 = FunctionHelp.f_split(tmpmess.content, "\r");
                                    tmpmesg.content = tmpNL1[0].ToString().IndexOf("http") >= 0 ? "非文字资料" : tmpNL1[0].ToString();
                                }
                                ShowTime(tmpmesg);

                                tmpmesg.full_name = tmpmesg.patient_name + " " + tmpmesg.company;

                                arrM = arrM.Append(tmpmesg);
                            }
                        }
                        // If every item lacked an order object nothing is assigned and the lists
                        // keep their previous contents.
                        if (arrM == null)
                        {
                            return ret;
                        }
                        Messages0 = arrM.OrderByDescending(i => {
                            if (i.read == "0")
                            {
                                return "0";
                            }
                            return "1";
                        }).ThenByDescending(i => i.create_time).ToArray();
                        Messages3 = arrM.OrderByDescending(i => i.create_time).ToArray();
                        // Page 1 of type "1" either fills an empty Messages1 or merges through
                        // RefMsg(0); page 1 of type "2" replaces Messages2.
                        if (CurPage == 1)
                        {
                            if(msgtype == "1")
                            {
                                if (Messages1 == null || Messages1.Length == 0)
                                {
                                    Messages1 = Messages0;
                                }
                                else
                                {
                                    RefMsg(0);
                                }
                            }
                            else
                            {
                                Messages2 = Messages0;
                            }
                        }
                        else
                        {
                            // Any page after the first, of either type, is appended to Messages2
                            // and then merged into Messages1 through RefMsg(1).
                            Messages2 = Messages2.Append(Messages0);
                            if (Messages1 != null)
                            {
                                RefMsg(1);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.Error($"获取信息列表失败！{ex.Message}");
            }
            if (result.code == 0)
            {
                ErrMsg = result.msg;
                return ret;
            }

            return ret;
        }
        /// <summary>
        /// 更新消息
        /// </summary>
        private void RefMsg(int Append)
        {
            // Merges Messages3 into Messages1 by oid; Append 0 is the page-1 poll, Append 1 the
            // merge after a later page.
            if (Messages1 == null)
            {
                return;
            }
            // Uses the create_time of Messages1's first entry, which after the unread-first sort
            // is the newest of the nonzero read entries rather than necessarily the newest
            // overall.
            string lastm = Messages1[0].create_time;

            // Skips the merge when the newest incoming item has the same time as lastm, is not
            // withdrawn and has audit_handle other than "0".
            if (Append == 0 && lastm == Messages3[0].create_time && Messages3[0].status!="2" && Messages3[0].audit_handle != "0")
            {
                return;
            }
            ChatInfo[] arrM = new ChatInfo[0];
            for (int i = 0; i < Messages3.Length; i++)
            {
                if(Append == 0)
                {
                    // Stops at the first incoming item older than lastm when the newest item's
                    // audit_handle is not "0": with lastm at 10:00:05 and same-day items at
                    // 10:00:09, 10:00:07 and 10:00:01, the first two are merged and the loop stops
                    // at the third.
                    if (Messages3[0].audit_handle != "0" && DateTime.Compare(DateTime.Parse(lastm), DateTime.Parse(Messages3[i].create_time)) > 0)
                    {
                        break;
                    }
                }
                ChatInfo tmpChat = Messages1.FindFirst(item=>item.oid == Messages3[i].oid);
                if (tmpChat == null)
                {
                    arrM = arrM.Append(Messages3[i]);
                }
                else
                {
                    tmpChat.create_time = Messages3[i].create_time;
                    tmpChat.create_time_dis = Messages3[i].create_time_dis;
                    tmpChat.content = Messages3[i].content;
                    // A chat whose id equals oId gets read "0" on both copies and keeps its mark;
                    // any other chat takes read and mark from the incoming item.
                    if (tmpChat.id == oId)
                    {
                        tmpChat.read = "0";
                        Messages3[i].read = "0";
                    }
                    else
                    {
                        tmpChat.read = Messages3[i].read;
                        tmpChat.mark = Messages3[i].mark;
                    }
                }
            }
            if (arrM.Length > 0)
            {
                // New chats are put in front, then the whole list is sorted with nonzero read
                // first and newest create_time next, matching Messages0's order.
                Messages1 = arrM.Append(Messages1).OrderByDescending(e => {
                    if (e.read == "0")
                    {
                        return "0";
                    }
                    return "1";
                }).ThenByDescending(o => o.create_time).ToArray();
            }
            else
            {
                Messages1 = Messages1.OrderByDescending(p => {
                    if (p.read == "0")
                    {
                        return "0";
                    }
                    return "1";
                }).ThenByDescending(s => s.create_time).ToArray();
            }
        }
        /// <summary>
        /// 数量统计
        /// </summary>
        public void ComputeMsgNum(int delNum)
        {
            // On tab 1 the count starts at -delNum so a caller can subtract messages it just
            // handled; on other tabs delNum is ignored.
            MsgNum1 = 0; MsgNum2 = 0;
            if (TabIndex == 1)
            {
                MsgNum1 = -delNum;
            }
            
            if (Messages2 != null)
            {
                MsgNum2 = Messages2.Length;
            }
            string classname = "List1";
            try
            {
                // Prefers the MsgNum shown by UserMsg controls under "List1" in the view; e.g.
                // delNum 2 with controls showing "3", "0" and "1" gives -2 + 3 + 1 = 2.
                List<UserMsg> tmpBtn = myPage.GetChildObjects<UserMsg>(classname);
                // With no such controls, the read values in Messages1 are summed instead.
                if (tmpBtn.Count == 0)
                {
                    if (Messages1 != null)
                    {
                        foreach (ChatInfo item in Messages1)
                        {
                            if (item.read != "0")
                            {
                                MsgNum1 += int.Parse(item.read);
                            }
                        }
                    }
                }
                else
                {
                    foreach (UserMsg item in tmpBtn)
                    {
                        if (item.MsgNum != "0")
                        {
                            MsgNum1 += int.Parse(item.MsgNum);
                        }
                    }
                }

            }
            catch
            {
                // If reading the controls throws, for example while myPage is null, the count is
                // built from Messages1's read values, added to whatever MsgNum1 had already
                // reached.
                if (Messages1 != null)
                {
                    foreach (ChatInfo item in Messages1)
                    {
                        if (item.read != "0")
                        {
                            MsgNum1 += int.Parse(item.read);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Time the latest GetMessage call started.
        /// </summary>
        DateTime dt1 = DateTime.Now;

        /// <summary>
        /// 定时获取数据
        /// </summary>
        public async Task<string> GetMessage()
        {
            dt1 = DateTime.Now;
            
            int count2 = 0;
            // Type "2" is fetched when csnum is 0 or while tab 2 is open; csnum climbs from 0 to
            // 25 and then resets, so away from tab 2 it is fetched once every 26 calls.
            if(csnum  == 0 || TabIndex == 2)
            {
                count2 = GetMessages("2");
            }
            if(csnum >24)//2分钟抽查消息
            {
                csnum = 0;
            }
            else
            {
                csnum += 1;
            }
            // Polling always asks for page 1 of type "1", so a poll after scrolling brings the
            // page back to 1.
            CurPage = 1;
            int count1 = GetMessages("1");
            await Task.Yield();

            // Counts are recomputed only when either fetch returned items.
            if (count1 + count2 > 0)
            {
                ComputeMsgNum(0);
            }
            return "";
        }
        int csnum = 0;

        /// <summary>
        /// 定时获取数据唯一消息
        /// </summary>
        public async Task<string> GetMessage2()
        {
            // Refreshes only type "2" at the current CurPage and always recounts, whether or not
            // anything arrived.
            GetMessages("2");
            ComputeMsgNum(0);
            return "";
        }

        /// <summary>
        /// 定时获取数据最近消息
        /// </summary>
        public async Task<string> GetMessage1()
        {
            // Refreshes only type "1" at the current CurPage and always recounts; unlike
            // GetMessage it does not reset the page first.
            GetMessages("1");
            ComputeMsgNum(0);
            return "";
        }
        
    }
}
