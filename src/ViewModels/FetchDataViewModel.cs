/*
 * Pages through a server-side file list filtered by a keyword and file types, and downloads a
 * chosen file into a user-picked folder. Each GetDownLoads call posts the page number, page size,
 * FType and KeyWord, then takes the rows and the total count from the response. OnCmd treats the
 * search button as a new query and any other sender as a download whose parameter is the file URL.
 * OnDown runs the download on a worker task while a one-second DispatcherTimer polls Loading, then
 * reports success and closes the window once it drops to 0.
 */
using PelroLor.Models;
using PelroLor.Utils;
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// myPage must hold a Views.FetchData window, since search, escape and the success path all
    /// cast it and call into it.
    /// </summary>
    class FetchDataViewModel : BindableBase
    {
        /// <summary>
        /// Set to 1 when a download starts and to 0 once the file is saved; LoadingTimer_Tick reads
        /// this backing field.
        /// </summary>
        private int loading;

        /// <summary>
        /// 是否进度条 1-是 2-否
        /// </summary>
        public int Loading
        {
            get { return loading; }
            set { SetProperty(ref loading, value); }
        }

        private int needRef;

        /// <summary>
        /// 是否需要刷新 1-重新初始化列表 2-更新列表
        /// </summary>
        public int NeedRef
        {
            get { return needRef; }
            set { SetProperty(ref needRef, value); }
        }

        private string retMsg;

        /// <summary>
        /// 当前传递的内容
        /// </summary>
        public string RetMsg
        {
            get { return retMsg; }
            set { SetProperty(ref retMsg, value); }
        }

        private string errMsg;

        /// <summary>
        /// 客户端接口返回错误内容
        /// </summary>
        public string ErrMsg
        {
            get { return errMsg; }
            set { SetProperty(ref errMsg, value); }
        }

        /// <summary>
        /// Starts as the patient name, so the first list is filtered by that patient; a search
        /// replaces it.
        /// </summary>
        private string keyWord;

        /// <summary>
        /// 搜索关键字
        /// </summary>
        public string KeyWord
        { 
            get { return keyWord; } 
            set { SetProperty(ref keyWord, value); } 
        }

        /// <summary>
        /// 患者信息
        /// </summary>
        private string patient_name;
        public string Patient_name
        {
            get { return patient_name; }
            set { SetProperty(ref patient_name, value); }
        }

        /// <summary>
        /// 附件类型
        /// </summary>
        private string fType;

        /// <summary>
        /// Comma-separated type codes sent as the type field of every list request.
        /// </summary>
        public string FType
        {
            get { return fType; }
            set { SetProperty(ref fType,value); }
        }

        /// <summary>
        /// 附件ids
        /// </summary>
        private string fids;
        /// <summary>
        /// Set from the constructor argument; nothing in this class reads it.
        /// </summary>
        public string FIds
        {
            get { return fids; } set { SetProperty(ref fids, value); }
        }

        /// <summary>
        /// 当前页面列表内容
        /// </summary>
        private FetchData[] myData;
        /// <summary>
        /// Holds only the page the server returned for the last request.
        /// </summary>
        public FetchData[] MyData
        {
            get { return myData; }
            set { SetProperty(ref myData, value); }
        }

        /// <summary>
        /// 本页窗口对象句柄
        /// </summary>
        public Window myPage;

        /// <summary>
        /// 当前页长
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 当前页码
        /// </summary>
        public int PageCur { get; set; }

        /// <summary>
        /// 总记录数
        /// </summary>
        public int totalRec { get; set; }

        /// <summary>
        /// 截取数据函数
        /// </summary>
        public DelegateCommand<object> MyCmd { get; set; }

        /// <summary>
        /// 关闭页面事件
        /// </summary>
        public DelegateCommand<object> MyEscape { get; set; }

        /// <summary>
        /// 下载分类附件列表
        /// </summary>
        public string FileInfor { get; set; }

        /// <summary>
        /// 分类字典表
        /// </summary>
        private Dictionary<string, object>? items;
        /// <summary>
        /// Maps each dictionary value to its label for display; filled once in the constructor.
        /// </summary>
        public Dictionary<string, object>? Items
        {
            get { return items; }
            set { SetProperty(ref items, value); }
        }

        /// <summary>
        /// 进度条监控时钟
        /// </summary>
        public DispatcherTimer loadingTimer = new DispatcherTimer();

        /// <summary>
        /// 类构造函数
        /// </summary>
        /// <param name="_patient_name"></param>
        public FetchDataViewModel(string _patient_name, string _FIds)
        {
            FIds = _FIds;
            Patient_name = _patient_name;
            KeyWord = _patient_name;
            Loading = 0;
            // Four rows per page; paging is done by the server, so PageCur goes out with each
            // request.
            PageSize = 4;
            PageCur = 1;
            totalRec = 0;
            NeedRef = 1;
            FType = "1,2,3,4";          //图纸,指引单-病历,患者信息及资料,其它附件
            FileInfor = "";
            Items = new Dictionary<string, object>();
            // Loads the "ks_set" dictionary and also publishes it through Common.DataGets; a value
            // appearing twice would make Dictionary.Add throw here.
            DictData[] dictInfor = Common.GetDictData("ks_set");
            Common.DataGets = dictInfor;
            foreach (DictData item in dictInfor)
            {
                Items.Add(item.value, item.label);
            }
            //客户端分类需要转换才能显示出来
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnEscape(object cmdParams)
        {
            Views.FetchData myWin = myPage as Views.FetchData;
            // Closing goes through the window's OnExit handler, the same route the success path
            // takes.
            myWin.OnExit(null, null);
        }

        /// <summary>
        /// 截取错误
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter myParams = (ExCommandParameter)cmdParams;

            string cmdName = string.Empty;
            // The Name property is found by reflection; a sender without one leaves cmdName empty
            // and is treated as a download.
            Type myType = myParams.Sender.GetType();
            PropertyInfo[] myProps = myType.GetProperties();
            foreach (PropertyInfo prop in myProps)
            {
                if (prop.Name == "Name")
                {
                    cmdName = prop.GetValue(myParams.Sender).ToString();
                    break;
                }
            }
            if (cmdName == "btnSearch")
            {
                // A search restarts at page 1, takes the keyword from the parameter and asks the
                // window to reload its grid through DgRefresh.
                PageCur = 1;
                KeyWord = myParams.Parameter.ToString();
                Views.FetchData myWin = myPage as Views.FetchData;
                myWin.DgRefresh(1);
                return;
            }
            OnDown(myParams.Sender, myParams.Parameter);
        }

        /// <summary>
        /// 获取要抓取的前三个页面的内容
        /// </summary>
        /// <returns></returns>
        public int GetDownLoads(int pageCur)
        {
            // pageCur 0 keeps the stored page, and a stored 0 becomes 1.
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0)
            {
                PageCur = 1;
            }

            MyData = new FetchData[0];
            ErrMsg = "";
            HttpValid.Init();
            string apiAddr = "/api/file/getList";
            // Example body: page "2", size "4", type "1,2,3,4" and the keyword, combined by
            // f_get_postbody.
            string[] bodyKey = new string[] { "page", "size", "type", "keywords" };
            string[] bodyVal = new string[4] { PageCur.ToString(), PageSize.ToString(), FType, KeyWord };
            string postBody = FunctionHelp.f_get_postbody(bodyKey, bodyVal);
            int tm = 30;
            Result? myResult = null;
            try
            {
                MyData = new FetchData[0];
                myResult = HttpValid.HttpPost(apiAddr, LoginInfo.CurrentUser.post_token, postBody, tm);
                if (myResult != null && FunctionHelp.CheckOnLine(myResult.code))
                {
                    string dataStr = JsonConvert.SerializeObject(myResult.data);
                    // data is a PageList: total gives the overall count, and its data part is
                    // re-serialized and parsed into the FetchData rows for this page.
                    PageList allData = JsonConvert.DeserializeObject<PageList>(dataStr);
                    dataStr = JsonConvert.SerializeObject(allData.data);
                    totalRec = allData.total;
                    MyData = JsonConvert.DeserializeObject<FetchData[]>(dataStr);
                }
            }
            catch (Exception ex)
            {
                myResult = Result.Error("获取抓取列表失败！" + ex.Message);
            }
            // On code 0 ErrMsg gets the message and 0 is returned, while totalRec keeps its
            // previous value.
            if (myResult.code == 0)
            {
                ErrMsg = myResult.msg;
                return 0;
            }
            // An empty page forces totalRec to 0 even when the server reported a larger total.
            if (MyData.Length == 0)
            {
                totalRec = 0;
            }
            return totalRec;
        }

        /// <summary>
        /// 文件下载处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="myParams"></param>
        private void OnDown(DependencyObject sender, object myParams)
        {
            if (myParams == null)
            {
                return;
            }
            // sub makes each saved name unique per second, e.g. "P(101530).7z".
            string sub = DateTime.Now.ToString("HHmmss");
            string folderName = FunctionHelp.DownFolder();
            if (folderName == "")
            {
                return;
            }
            Loading = 1;
            FunctionHelp.showWait(myPage, "");
            //启动加载定时器
            loadingTimer.Tick += LoadingTimer_Tick;
            loadingTimer.Interval = new TimeSpan(0, 0, 1);
            loadingTimer.Start();
            //使用异步方法获取文件内容
            Task.Run(async () =>
            {
                try
                {
                    string downUrl = myParams.ToString();
                    // The default name ends in .7z; when FileInfor does not start with "2" and the
                    // URL has no "download" in it, GetFileExt supplies the extension from the URL
                    // instead.
                    string downFile = folderName + "\\" + Patient_name + "(" + sub + ").7z";
                    if (FileInfor.IndexOf("2") != 0 && downUrl.IndexOf("download") < 0)
                    {
                        //添加后缀
                        downFile = folderName + "\\" + Patient_name + "(" + sub + ")" + FunctionHelp.GetFileExt(downUrl);
                    }
                    // The download is waited on with .Result on the worker thread; on failure the
                    // timer is stopped and unhooked here, because the tick only reports success.
                    if (DownloadFile.Download(downUrl, downFile).Result == false)
                    {
                        loadingTimer.Stop();
                        loadingTimer.Tick -= LoadingTimer_Tick;
                        FunctionHelp.hideWait(myPage, "下载失败！");
                        return;
                    }
                    // Clearing Loading lets the next tick report success and close the window,
                    // which can happen while extraction below still runs.
                    Loading = 0;
                    //解压文件(FileInfor=2-人脸数据)
                    if (FileInfor.IndexOf("2") != 0)
                    {
                        return;
                    }
                    // Files with none of the three archive extensions are left as downloaded.
                    if (downFile.ToLower().IndexOf(".7z") < 0 && downFile.ToLower().IndexOf(".rar") < 0 && downFile.ToLower().IndexOf(".zip") < 0)
                    {
                        return;
                    }
                    //解压文件到当前目录
                    try { 
                        // Extraction errors are only logged and never turn into a failure message.
                        if (downFile.ToLower().IndexOf(".7z") > 0)
                        {
                            FunctionHelp.UnSevenFolder(downFile);
                        }
                        if (downFile.ToLower().IndexOf(".rar") > 0 || downFile.ToLower().IndexOf(".zip") > 0)
                        {
                            FunctionHelp.UnZipFolder(downFile);
                        }
                    }
                    catch(Exception unex)
                    {
                        FunctionHelp.Log("UnZip", downFile.ToLower() + "/" + unex.Message);
                    }
                }
                catch (Exception)
                {
                    // Any exception in the download ends the wait with a failure message and
                    // unhooks the timer.
                    loadingTimer.Stop();
                    loadingTimer.Tick -= LoadingTimer_Tick;
                    FunctionHelp.hideWait(myPage, "下载失败！");
                }
            });
        }

        /// <summary>
        /// 进度条监控任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadingTimer_Tick(object? sender, EventArgs e)
        {
            // Polls the field each second; at 0 it stops and unhooks the timer, reports success,
            // then closes the window through OnExit.
            if (loading == 1)
            {
                return;
            }
            loadingTimer.Stop();
            loadingTimer.Tick -= LoadingTimer_Tick;
            FunctionHelp.hideWait(myPage, "下载成功！");
            Views.FetchData myWin = myPage as Views.FetchData;
            myWin.OnExit(null,null);
        }
    }
}
