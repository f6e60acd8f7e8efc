/*
 * Shows a paged list of DesignLv levels with one edit form bound to Mypro. GetLevels loads a page
 * by GET using PageSize, PageCur and keywords, and Levels receives the rows. Button commands are
 * routed by the sender's Name property: search, edit, delete and save. After search, delete or
 * save, the DesignLevel window's DgRefresh is asked to reload. SetLevel and DelLevel post Mypro's
 * fields and report the outcome in a message box.
 */
using PelroLor.Utils;
using PelroLor.Models;
using PelroLor.Views;
using System;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using Prism.Mvvm;
using Newtonsoft.Json;
using Prism.Commands;

namespace PelroLor.ViewModels
{
    class DesignLevelViewModel : BindableBase
    {
        #region 属性
        private string errMsg = "";
        public string ErrMsg
        {
            get { return errMsg; }
            set
            {
                SetProperty(ref errMsg, value);
            }
        }
        
        /// <summary>
        /// Must be a DesignLevel window, because search, delete and save cast it to call DgRefresh.
        /// </summary>
        public Window myPage;
        /// <summary>
        /// 搜索
        /// </summary>
        public string keywords { get; set; }

        private string isEdit = "0";
        public string IsEdit
        {
            get { return isEdit; }
            set
            {
                SetProperty(ref isEdit, value);
            }
        }
        /// <summary>
        /// The level in the edit form. After btnUpdate or btnDel it holds the clicked grid row
        /// object itself, not a copy, since DesignLv is a reference type.
        /// </summary>
        private DesignLv mypro;

        public DesignLv Mypro
        {
            get { return mypro; }
            set { SetProperty(ref mypro, value); }
        }

        private DesignLv[] levels;

        public DesignLv[] Levels
        {
            get { return levels; }
            set { SetProperty(ref levels, value); }
        }

        public DelegateCommand<object> MyCmd { get; set; }

        public DelegateCommand<object> MyEscape { get; set; }

        /// <summary>
        /// Reuses the current object when there is one, so anything else holding the same reference
        /// sees these reset values. An id of "0" marks a level that has not been saved.
        /// </summary>
        public void InitMypro()
        {
            if (Mypro == null)
            {
                Mypro = new DesignLv();
            }
            Mypro.title = "";
            Mypro.type = "1";
            Mypro.level = "1";
            Mypro.desc = "";
            Mypro.sort = "0";
            Mypro.rates = "1";
            Mypro.id = "0";
        }

        #endregion

        #region 命令
        #endregion

        #region 初始化
        public DesignLevelViewModel()
        {

            //设置每页记录数
            PageSize = 8;
            // PageSize 8 and PageCur 1 are set before GetLevels(0), which keeps the current page
            // when given 0.
            PageCur = 1;
            InitMypro();
            GetLevels(0);

            
            //命令
            this.MyCmd = new DelegateCommand<object>(this.OnCmd);
            this.MyEscape = new DelegateCommand<object>(this.OnEscape);
        }

        private void OnEscape(object cmdParams)
        {
           myPage.Close();
        }

        public int PageSize { get; set; }
        public int PageCur { get; set; }
        private void OnCmd(object cmdParams)
        {
            ExCommandParameter parm = (ExCommandParameter)cmdParams;
            string cmdName = string.Empty;
            foreach (PropertyInfo cInfo in parm.Sender.GetType().GetProperties())
            {
                if (cInfo.Name == "Name")
                {
                    cmdName = cInfo.GetValue(parm.Sender, null).ToString();
                    break;
                }
            }

            switch (cmdName)
            {
                case "btnSearch":
                    PageCur = 1;
                    // Searching always restarts at page 1 with the new keywords.
                    keywords = parm.Parameter.ToString();
                    (myPage as DesignLevel).DgRefresh(1);
                    break;
                case "btnUpdate":
                    object item = ((FrameworkElement)(parm.Sender as Button)).DataContext;
                    Mypro = (DesignLv)item;
                    // Edit mode starts with Mypro pointing at the clicked row.
                    IsEdit = "1";
                    break;
                case "btnDel":
                    object item2 = ((FrameworkElement)(parm.Sender as Button)).DataContext;
                    Mypro = (DesignLv)item2;
                    // If the confirmation is declined, Mypro still points at the row but nothing
                    // is sent. Otherwise the refresh to page 1 runs whether or not DelLevel
                    // succeeded.
                    if (FunctionHelp.showConfirmRed("确定删除吗？", null, parm.Sender) == false)
                        break;
                    DelLevel();
                    (myPage as DesignLevel).DgRefresh(1);
                    break;
                case "btnSave":
                    // On failure the form stays open with its values. On success the current page
                    // is reloaded (0) and edit mode ends.
                    if (!SetLevel())
                        break;
                    (myPage as DesignLevel).DgRefresh(0);
                    IsEdit = "0";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 设置制作师级别
        /// </summary>
        /// <returns></returns>
        public bool SetLevel()
        {
            if (keywords == null)
                keywords = "";
            ErrMsg = "";
            HttpValid.Init();
            // New and existing levels both go to this endpoint. The id field carries "0" from
            // InitMypro for a new level, or the row's id after btnUpdate.
            string url = "/admin/level/add";
            string[] paramKeys = { "id", "title", "type", "level", "rates", "sort", "desc" };
            string[] paramVals = { Mypro.id, Mypro.title, Mypro.type, Mypro.level, Mypro.rates, Mypro.sort, Mypro.desc };

            string posBody = FunctionHelp.f_get_postbody(paramKeys, paramVals);
            int timeout = 30;

            

            Result req = null;
            try
            {
                req = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, posBody, timeout);
            }
            catch (Exception ex)
            {
                req = Result.Error("提交失败！" + ex.Message);
            }
            // Any code other than 0 counts as success. Code 0, from the server or from the catch
            // block, shows its message and returns false.
            if (req.code == 0)
            {
                ErrMsg = req.msg;

                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return false;
            }

            FunctionHelp.ShowMsgBox("提交成功!", 2);
            return true;
        }

        /// <summary>
        /// 删除制作师级别
        /// </summary>
        /// <returns></returns>
        public bool DelLevel()
        {
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/level/del";
            string[] paramKeys = { "id"};
            // Only Mypro.id is sent. Success and failure are reported the same way as in SetLevel.
            string[] paramVals = { Mypro.id};

            string posBody = FunctionHelp.f_get_postbody(paramKeys, paramVals);
            int timeout = 30;



            Result req = null;
            try
            {
                req = HttpValid.HttpPost(url, LoginInfo.CurrentUser.post_token, posBody, timeout);
            }
            catch (Exception ex)
            {
                req = Result.Error("删除失败！" + ex.Message);
            }
            if (req.code == 0)
            {
                ErrMsg = req.msg;

                FunctionHelp.ShowMsgBox(ErrMsg, 2);
                return false;
            }

            FunctionHelp.ShowMsgBox("删除成功!", 2);
            return true;
        }
        #endregion

        /// <summary>
        /// 获取制作师级别列表
        /// </summary>
        /// <param name="pageCur">第几页，0：刷新当前页</param>
        /// <returns></returns>
        public int GetLevels(int pageCur)
        {
            // A pageCur of 0 keeps PageCur, and a PageCur still at 0 is forced to 1. For example,
            // GetLevels(0) from the constructor with PageCur 1 requests page 1 with size 8.
            if (pageCur != 0)
            {
                PageCur = pageCur;
            }
            if (PageCur == 0)
            {
                PageCur = 1;
            }
            ErrMsg = "";
            HttpValid.Init();
            string url = "/admin/level/index?size=" + PageSize +"&page=" + PageCur + "&keywords=" + keywords;
            int timeout = 30;

            int total = 0;

            Result req = null;
            try
            {
                req = HttpValid.HttpGet(url, LoginInfo.CurrentUser.post_token, timeout);
                // Levels is emptied before the response is checked, so a failed or offline
                // response leaves the grid empty.
                Levels = new DesignLv[0];
                if (req != null && FunctionHelp.CheckOnLine(req.code))
                {
                    string body = Newtonsoft.Json.JsonConvert.SerializeObject(req.data);
                    // req.data is parsed as PageList to get the total, then list.data is parsed
                    // again as DesignLv rows.
                    PageList list = Newtonsoft.Json.JsonConvert.DeserializeObject<PageList>(body);
                    total = list.total;
                    body = Newtonsoft.Json.JsonConvert.SerializeObject(list.data);
                    Levels = Newtonsoft.Json.JsonConvert.DeserializeObject<DesignLv[]>(body);
                }
            }
            catch (Exception ex)
            {
                req = Result.Error("获取列表失败！" + ex.Message);
                return 0;
            }
            if (req.code == 0)
            {
                ErrMsg = req.msg;
                return 0;
            }
            // Returns the server's total row count, or 0 on any failure.
            return total;
        }
    }
}
