/*
 * Lists scan cases from one of three remote sources, chosen by the selected tab, and downloads a
 * chosen case's files into a folder named after the patient. GetDownLoads fetches a tab's list
 * once into AllData and stores its length in totalRec. SetPage cuts the current page into MyData,
 * and later page changes only re-slice until a tab switch resets totalRec to 0. OnCmd sends UI
 * events either to a tab switch or to OnDown, which runs the matching GetFiles method on a worker
 * task and then extracts archives and zips the folder. A one-second DispatcherTimer polls Loading
 * to report success.
 */
using PelroLor.Models;
using PelroLor.Utils;
using ImTools;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// Holds list, paging and message state for the bound window; myPage must be set by the window
    /// before commands run, since closing and the wait indicator go through it.
    /// </summary>
    class FetchDataBakViewModel : BindableBase
    {
        /// <summary>
        /// Set to 1 when OnDown starts a download and back to 0 after a successful fetch or in its
        /// catch path; LoadingTimer_Tick reads this backing field.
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

        /// <summary>
        /// 1-based tab number that selects the list endpoint, the row mapping in GetDownLoads and
        /// the download method in OnDown; only 1, 2 and 3 have branches.
        /// </summary>
        private int tabIndex;

        /// <summary>
        /// 当前页面
        /// </summary>
        public int TabIndex
        {
            get { return tabIndex; }
            set { SetProperty(ref tabIndex, value); }
        }

        /// <summary>
        /// Set to 1 on construction and on each tab switch; nothing in this class reads it back, so
        /// it only serves the bound view.
        /// </summary>
        private int needRef;

        /// <summary>
        /// 是否需要刷新 1-重新初始化列表 2-更新列表
        /// </summary>
        public int NeedRef
        {
            get { return needRef; }
            set { SetProperty(ref needRef, value); }
        }

        /// <summary>
        /// GetFilesD stores here the JSON of the file entry it is about to download.
        /// </summary>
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

        private string patient_name;

        /// <summary>
        /// 患者姓名
        /// </summary>
        public string Patient_name
        {
            get { return patient_name; }
            set { SetProperty(ref patient_name, value); }
        }

        /// <summary>
        /// Slice of AllData for the current page, rebuilt by SetPage; GetFilesD looks rows up here,
        /// so it only finds cases on the page being shown.
        /// </summary>
        private FetchDataBak[] myData;

        /// <summary>
        /// 当前页面列表内容
        /// </summary>
        public FetchDataBak[] MyData
        {
            get { return myData; }
            set { SetProperty(ref myData, value); }
        }

        /// <summary>
        /// Full list for the current tab, filled by GetDownLoads; SetPage indexes it below
        /// totalRec, so the two must change together.
        /// </summary>
        private FetchDataBak[] allData;

        /// <summary>
        /// 全部数据
        /// </summary>
        public FetchDataBak[] AllData
        {
            get { return allData; }
            set { SetProperty(ref allData, value); }
        }

        /// <summary>
        /// 本页窗口对象句柄
        /// </summary>
        public Window myPage;

        /// <summary>
        /// 客户端个性化编码
        /// </summary>
        private string clinic_id;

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
        /// 进度条监控时钟
        /// </summary>
        public DispatcherTimer loadingTimer = new DispatcherTimer();

        /// <summary>
        /// 类构造函数
        /// </summary>
        /// <param name="_patient_name"></param>
        public FetchDataBakViewModel(string _patient_name)
        {
            Patient_name = _patient_name;
            TabIndex = 1;
            Loading = 0;
            // Eight rows per page, so PageCur 2 covers AllData indices 8 to 15.
            PageSize = 8;
            PageCur = 1;
            // totalRec 0 makes the first GetDownLoads call fetch from the server instead of
            // slicing cached rows.
            totalRec = 0;
            NeedRef = 1;
            MyCmd = new DelegateCommand<object>(OnCmd);
            MyEscape = new DelegateCommand<object>(OnEscape);
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnEscape(object cmdParams)
        {
            // The cast needs a Views.FetchDataBak window; any other window gives null and Close
            // then fails.
            Views.FetchDataBak myWin = myPage as Views.FetchDataBak;
            myWin.Close();
        }

        /// <summary>
        /// 截取错误
        /// </summary>
        /// <param name="cmdParams"></param>
        private void OnCmd(object cmdParams)
        {
            // The command parameter must be an ExCommandParameter, since a direct cast throws
            // otherwise.
            ExCommandParameter myParams = (ExCommandParameter)cmdParams;

            string cmdName = string.Empty;
            // The sender's Name is read through reflection, so any control with a Name property
            // can raise the command; if none is found, cmdName stays empty and the event counts as
            // a download.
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
            if (cmdName == "mytbc")
            {
                // SelectedIndex is 0-based, so the second tab (index 1) gives TabIndex 2; clearing
                // totalRec forces the next GetDownLoads to refetch instead of paging the old tab's
                // rows.
                TabControl myTabs = myParams.Sender as TabControl;
                TabIndex = myTabs.SelectedIndex + 1;
                totalRec = 0;
                NeedRef = 1;
                return;
            }
            // Any other sender is a download request whose Parameter is passed on as the case
            // uuid.
            OnDown(myParams.Sender, myParams.Parameter);
        }

        /// <summary>
        /// 下载外网口扫文件
        /// </summary>
        /// <param name="foldername"></param>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private async Task<bool> GetFilesA(string foldername, string uuid)
        {
            //循环等到人脸识别停止
            while (FunctionHelp.waitPause == true)
            {
                // Task.Yield hands control back and resumes on a later turn, so the loop polls the
                // flag without blocking the thread.
                await Task.Yield();
            }
            ErrMsg = "";
            HttpValid.Init();
            string apiAddr = "/api/medit/getMdtCaseDetail";
            int tm = 30;
            string[] bodyKey = new string[] { "caseUuid" };
            string[] bodyVal = new string[1] { uuid };
            string postBody = FunctionHelp.f_get_postbody(bodyKey, bodyVal);
            Result? myResult = null;
            try
            {
                myResult = HttpValid.HttpPost(apiAddr, LoginInfo.CurrentUser.post_token, postBody, tm);
                if (myResult != null && FunctionHelp.CheckOnLine(myResult.code))
                {
                    // data is re-serialized and parsed as FileMeditDet to turn the untyped payload
                    // into a typed file list; each file uuid then goes to GetFilesB.
                    FileMeditDet myInfor = JsonConvert.DeserializeObject<FileMeditDet>(JsonConvert.SerializeObject(myResult.data));
                    foreach (File myFile in myInfor.files)
                    {
                        // Files download one after another; the first failure ends the loop and
                        // the remaining files are not fetched.
                        if (GetFilesB(foldername, myFile.uuid).Result == false)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Turns any exception into an error Result carrying the message, so the code check
                // below can copy it into ErrMsg.
                myResult = Result.Error("获取美的特附件失败！" + ex.Message);
            }
            // Only code 0 counts as failure here; a response that fails CheckOnLine with another
            // code still returns true with nothing downloaded.
            if (myResult.code == 0)
            {
                ErrMsg = myResult.msg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 下载美的特
        /// </summary>
        /// <param name="foldername"></param>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private async Task<bool> GetFilesB(string foldername, string uuid)
        {
            // GetFilesA returns without touching ErrMsg when a file fails, so the message the user
            // sees is the one set in this method.
            ErrMsg = "";
            HttpValid.Init();
            string apiAddr = "/api/medit/getMdtCaseFiles";
            int tm = 30;
            string[] bodyKey = new string[] { "fileUuid" };
            string[] bodyVal = new string[1] { uuid };
            string postBody = FunctionHelp.f_get_postbody(bodyKey, bodyVal);
            Result? myResult = null;
            try
            {
                myResult = HttpValid.HttpPost(apiAddr, LoginInfo.CurrentUser.post_token, postBody, tm);
                // This lookup requires code exactly 1, unlike the CheckOnLine test used for the
                // case detail.
                if (myResult != null && myResult.code == 1)
                {
                    FileMedit myInfor = JsonConvert.DeserializeObject<FileMedit>(JsonConvert.SerializeObject(myResult.data));
                    if (myInfor != null)
                    {
                        //部分没有带后缀的文件，需要补充
                        ArrayList bs = FunctionHelp.f_split(myInfor.downloadFileName, ".");
                        // Example: if the last piece f_split returns for downloadFileName is "stl"
                        // and items[0].name is "upper", the name lacks "stl" and becomes
                        // "upper.stl"; a name already containing that text is kept. Only items[0]
                        // is used.
                        if (myInfor.items[0].name.IndexOf(bs[bs.Count - 1].ToString()) < 0)
                        {
                            myInfor.items[0].name = myInfor.items[0].name + "." + bs[bs.Count - 1].ToString();
                        }
                        // GetFileName drops any directory part of the item name, so the file lands
                        // directly in foldername.
                        if (DownloadFile.Download(myInfor.url, foldername + "\\" + System.IO.Path.GetFileName(myInfor.items[0].name)).Result == false)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myResult = Result.Error("获取下载明细信息失败！" + ex.Message);
            }
            if (myResult.code == 0)
            {
                ErrMsg = myResult.msg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 下载先临附件
        /// </summary>
        /// <param name="foldername"></param>
        /// <param name="uuid"></param>
        /// <returns></returns>
        private async Task<bool> GetFilesC(string foldername, string uuid)
        {
            //循环等到人脸识别停止
            while (FunctionHelp.waitPause == true)
            {
                await Task.Yield();
            }
            ErrMsg = "";
            HttpValid.Init();
            string apiAddr = "/api/xianLin/getDownloadUrl";
            int tm = 30;
            string[] bodyKey = new string[] { "id" };
            string[] bodyVal = new string[1] { uuid };
            string postBody = FunctionHelp.f_get_postbody(bodyKey, bodyVal);
            Result? myResult = null;
            try
            {
                myResult = HttpValid.HttpPost(apiAddr, LoginInfo.CurrentUser.post_token, postBody, tm);
                if (myResult != null && myResult.code == 1)
                {
                    // The payload is an array; each entry carries its own download URL and file
                    // name, and entries download in order until one fails.
                    FileXl[] myInfors = JsonConvert.DeserializeObject<FileXl[]>(JsonConvert.SerializeObject(myResult.data));
                    foreach (FileXl myInfor in myInfors)
                    {
                        if (DownloadFile.Download(myInfor.downloadURL, foldername + "\\" + System.IO.Path.GetFileName(myInfor.filename)).Result == false)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myResult = Result.Error("获取先临附件失败！" + ex.Message);
            }
            if (myResult.code == 0)
            {
                ErrMsg = myResult.msg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 下载拼台
        /// </summary>
        /// <param name="foldername"></param>
        /// <param name="uuid"></param>
        /// <returns></returns> 
        private async Task<bool> GetFilesD(string foldername, string uuid)
        {
            while(FunctionHelp.waitPause == true)
            {
                await Task.Yield();
            }
            // Looks the case up in MyData, the current page only; myFiles holds the single file
            // GetDownLoads attached for tab 2.
            FetchDataBak myInfor = MyData.FindFirst(item => item.Id == uuid);
            RetMsg = JsonConvert.SerializeObject(myInfor.myFiles[0]);
            // A file named "scan" fetched at 10:15:30 is saved as "scan(101530).7z" straight in
            // the given folder, so repeated downloads do not collide.
            if (DownloadFile.Download(myInfor.myFiles[0].filepath, foldername + "\\" + System.IO.Path.GetFileName(myInfor.myFiles[0].name) + DateTime.Now.ToString("(HHmmss)") + ".7z").Result == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置内存分页
        /// </summary>
        private void SetPage()
        {
            // Nothing to slice while totalRec is 0; MyData keeps whatever the caller set.
            if (totalRec == 0)
            {
                return;
            }
            FetchDataBak[] items = new FetchDataBak[0];
            // Worked case: PageCur 2, PageSize 8, totalRec 13 give b1 8 and bj 16; the loop copies
            // indices 8 to 12 and stops at 13, so the last page has 5 rows.
            int b1 = (PageCur - 1) * PageSize;
            int bj = PageCur * PageSize;
            for (int i = b1; i < bj; i++)
            {
                if (i >= totalRec)
                {
                    break;
                }
                // Rows are read from AllData by index, so AllData must hold at least totalRec
                // entries.
                items = ArrayTools.Append(items, AllData[i]);
            }
            MyData = ArrayTools.Copy(items);
        }

        /// <summary>
        /// 获取要抓取的前三个页面的内容
        /// </summary>
        /// <returns></returns>
        public int GetDownLoads(int pageCur)
        {
            // pageCur 0 keeps the stored page, and a stored page of 0 becomes 1 so slicing starts
            // at index 0.
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0)
            {
                PageCur = 1;
            }

            // MyData is emptied first, so after a failed fetch the view shows no rows.
            MyData = new FetchDataBak[0];
            // Cached path: once a tab's list is loaded, paging only re-slices AllData and returns
            // the stored count without a request.
            if (totalRec != 0)
            {
                //内存分页
                SetPage();
                return totalRec;
            }
            // A fresh fetch always starts on page 1, whatever page was asked for.
            PageCur = 1;
            ErrMsg = "";
            HttpValid.Init();

            string apiAddr = string.Empty;
            string[] bodyKey = new string[] { "page", "size" };
            string[] bodyVal = new string[2] { PageCur.ToString(), PageSize.ToString() };
            string postBody = FunctionHelp.f_get_postbody(bodyKey, bodyVal);
            // The built body is discarded, so the list request is posted with an empty body and
            // paging happens afterwards in memory through SetPage.
            postBody = "";
            switch (TabIndex)
            {
                case 1:
                    apiAddr = "/api/xianLin/getOrderList";
                    break;
                case 2:
                    apiAddr = "/api/pintai/getList";
                    break;
                case 3:
                    apiAddr = "/api/medit/getMdtCaseList";
                    break;
                default:
                    break;
            }
            int tm = 30;
            Result? myResult = null;
            try
            {
                // AllData is reset before the request so rows from the previous tab never mix into
                // the new list.
                AllData = new FetchDataBak[0];
                myResult = HttpValid.HttpPost(apiAddr, LoginInfo.CurrentUser.post_token, postBody, tm);
                if (myResult != null && FunctionHelp.CheckOnLine(myResult.code))
                {
                    // data is re-serialized to a string so it can be parsed into the row type that
                    // matches the tab.
                    string dataStr = JsonConvert.SerializeObject(myResult.data);
                    switch (TabIndex)
                    {
                        case 3:
                            //美的特
                            Views.FetchData1[] infor_1 = JsonConvert.DeserializeObject<Views.FetchData1[]>(dataStr);
                            foreach (Views.FetchData1 item in infor_1)
                            {
                                // Entries without a name are skipped and never reach AllData.
                                if (item.name != null)
                                {
                                    item.dateUpdated = FunctionHelp.utc2beijing(item.dateUpdated);
                                    // The case name is the only source of patient, doctor and
                                    // hospital here: dashes and the full-width parenthesis become
                                    // spaces and the "病例" marker is dropped before splitting on
                                    // spaces.
                                    item.name = item.name.Replace("--", " ").Replace("-", " ").Replace("病例", "").Replace("（", " ");
                                    ArrayList bs = FunctionHelp.f_split(item.name, " ");
                                    // Padding to three parts keeps the indexes below in range; a
                                    // name that splits into two parts gets an empty hospital.
                                    while (bs.Count < 3)
                                    {
                                        bs.Add("");
                                    }
                                    FetchDataBak tmpAdd = new FetchDataBak()
                                    {
                                        Id = item.uuid,
                                        patient = bs[0].ToString().Replace("患者：", ""),
                                        doctor = bs[1].ToString().Replace("医生：",""),
                                        hospital = bs[2].ToString(),
                                        changeOn = item.dateUpdated
                                    };
                                    AllData = ArrayTools.Append(AllData, tmpAdd);
                                }
                            }
                            break;
                        case 1:
                            //先临
                            Views.FetchData2[] infor_2 = JsonConvert.DeserializeObject<Views.FetchData2[]>(dataStr);
                            foreach (Views.FetchData2 item in infor_2)
                            {
                                // changeOn is converted with utc2beijing; patient, doctor and
                                // hospital come from nested objects, so each must be present in
                                // the response.
                                item.changeOn = FunctionHelp.utc2beijing(item.changeOn);
                                FetchDataBak tmpAdd = new FetchDataBak()
                                {
                                    Id = item.id,
                                    patient = item.patient.name,
                                    doctor = item.doctor.name,
                                    hospital = item.hospital.name,
                                    changeOn = item.changeOn,
                                };
                                AllData = ArrayTools.Append(AllData, tmpAdd);
                            }
                            break;
                        case 2:
                            //拼台
                            Views.FetchData3[] infor_3 = JsonConvert.DeserializeObject<Views.FetchData3[]>(dataStr);
                            foreach (Views.FetchData3 item in infor_3)
                            {
                                // Tab 2 rows keep create_time as received and carry their single
                                // file in myFiles for GetFilesD.
                                FetchDataBak tmpAdd = new FetchDataBak() { Id = item.id, patient = item.patientName, doctor = item.doctorName, hospital = item.sourceName, changeOn = item.create_time};
                                //File[]  单个附件信息
                                tmpAdd.myFiles = new File[] { item.file };
                                AllData = ArrayTools.Append(AllData, tmpAdd);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, a failed parse included, becomes an error Result; rows appended
                // before it stay in AllData.
                myResult = Result.Error("获取抓取列表失败！" + ex.Message);
            }
            // On code 0 the method returns 0 with totalRec still 0, so the next call tries the
            // fetch again.
            if (myResult.code == 0)
            {
                ErrMsg = myResult.msg;
                return 0;
            }
            if (AllData != null)
            {
                totalRec = AllData.Length;
            }
            else
            {
                totalRec = 0;
            }
            // With rows present the first page is sliced at once; the return value is the total
            // row count for the pager.
            if (totalRec != 0)
            {
                SetPage();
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
            // A null parameter means no case id was passed, so nothing happens.
            if (myParams == null)
            {
                return;
            }
            
            // sub (HHmmss, e.g. "101530" at 10:15:30) keeps each download folder and zip name
            // distinct.
            string sub = DateTime.Now.ToString("HHmmss");
            // DownGet receives the patient name plus sub as a suggested name; an empty result
            // stops the download before any state changes.
            string folderName = FunctionHelp.DownGet(Patient_name + sub);
            if (folderName == "")
            {
                return;
            }
            //如果希望选中文件则加上文件的名称
            folderName = folderName.Replace(sub, "");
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
                    //如果窗口有变更的话有变更
                    folderName = folderName.Replace(Patient_name + "\\" + Patient_name, Patient_name);
                    // Tabs 1 and 3 download into the folder plus sub, created here; tab 2 writes
                    // into the parent folder instead.
                    if (TabIndex != 2 && !System.IO.Directory.Exists(folderName + sub))
                    {
                        System.IO.Directory.CreateDirectory(folderName + sub);
                    }
                    //下载后进行解压操作
                    bool bl = false;
                    if (TabIndex == 3)
                    {
                        //美的特
                        bl = GetFilesA(folderName + sub, myParams.ToString()).Result;
                    }
                    if (TabIndex == 1)
                    {
                        //先临
                        bl = GetFilesC(folderName + sub, myParams.ToString()).Result;
                    }
                    if (TabIndex == 2)
                    {
                        //拼台
                        folderName = folderName.Replace("\\" + Patient_name, "");
                        bl = GetFilesD(folderName, myParams.ToString()).Result;
                    }
                    // A failed download stops and unhooks the timer here, because the tick only
                    // ever reports success.
                    if (bl == false)
                    {
                        loadingTimer.Stop();
                        loadingTimer.Tick -= LoadingTimer_Tick;
                        FunctionHelp.hideWait(myPage, "下载失败！");
                        return;
                    }
                    // Clearing Loading lets the next tick report success; tab 2 ends here, while
                    // tabs 1 and 3 still extract and zip after that message may already show.
                    Loading = 0;
                    //拼台数据是3中合一的
                    if (TabIndex == 2)
                    {
                        return;
                    }
                    //解压文件
                    foreach (string fl in System.IO.Directory.GetFiles(folderName + sub))
                    {
                        try
                        {
                            //解压文件到当前目录
                            if (fl.ToLower().IndexOf(".7z") > 0)
                            {
                                FunctionHelp.UnSevenFolder(fl);
                            }
                            if (fl.ToLower().IndexOf(".rar") > 0 || fl.ToLower().IndexOf(".zip") > 0)
                            {
                                FunctionHelp.UnZipFolder(fl);
                            }
                        }
                        catch (Exception unex)
                        {
                            FunctionHelp.Log("UnZip", fl.ToLower() + "/" + unex.Message);
                        }
                    }
                    //打包文件成一个zip
                    string zipName = "口扫数据-" + Patient_name + "(" + sub + ").zip";
                    // Example: with patient "P" and sub "101530", "D:\out\P101530" becomes
                    // "D:\out\口扫数据-P(101530).zip", next to the download folder.
                    string toFolderName = (folderName + sub).Replace(Patient_name + sub, zipName);
                    FunctionHelp.ZipFolder(folderName + sub, toFolderName);
                }
                catch (Exception)
                {
                    // Any exception ends the wait the same way as a failed download, after
                    // clearing Loading.
                    Loading = 0;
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
            // While Loading is 1 the tick keeps waiting; at 0 it stops and unhooks itself so a
            // later download starts with a clean timer.
            if (loading == 1)
            {
                return;
            }
            loadingTimer.Stop();
            loadingTimer.Tick -= LoadingTimer_Tick;
            FunctionHelp.hideWait(myPage, "下载成功！");
        }
    }
}
