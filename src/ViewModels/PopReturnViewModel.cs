/*
 * Backs a popup showing an order's four file arrays (file_cbct, file_ks, file_bs, file_ds) taken
 * from the OrderDet passed in, with commands to preview an image and download a file. Downloads
 * find the File in the command parameter or in the sending button's DataContext, ask FunctionHelp
 * for a local path and hand it the transfer. RefUpdate copies the four arrays back onto the parent
 * view model's OrderUpdate.
 */
using ImTools;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.Views;
using File = PelroLor.Models.File;

namespace PelroLor.ViewModels
{
    internal class PopReturnViewModel : BindableBase
    {
        private string errMsg;
        public string ErrMsg
        {
            get => errMsg;
            set => SetProperty(ref errMsg, value);
        }

        /// <summary>
        /// Owner window for image previews and downloads; must be set by the view before either
        /// command runs.
        /// </summary>
        public PopReturn myPage;

        private int desInfoRPage;
        private int desInfoRCur;

        public DelegateCommand<object> MyImg { get; set; }
        public DelegateCommand<object> MyCmd { get; set; }
        public DelegateCommand<object> SendFile { get; set; }


        private File[] fileCbct;
        public File[] FileCbct
        {
            get => fileCbct; set => SetProperty(ref fileCbct, value);
        }
        private File[] fileKs;
        public File[] FileKs
        {
            get => fileKs; set => SetProperty(ref fileKs, value);
        }

        private File[] fileBs;
        public File[] FileBs
        {
            get => fileBs; set => SetProperty(ref fileBs, value);
        }


        private File[] fileDs;
        public File[] FileDs
        {
            get => fileDs; set => SetProperty(ref fileDs, value);
        }
        public int TabIdx { get; set; }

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

        /// <summary>
        /// Parent view model written by RefUpdate; must be set before that call.
        /// </summary>
        public OrderDetailViewModel myPageR;

        private OrderDet orderUpdate;
        public OrderDet OrderUpdate
        {
            get => orderUpdate;
            set => SetProperty(ref orderUpdate, value);
        }



        private string OId;

        /// <summary>
        /// _orderUpdate must be non-null, since its file arrays are read at once; the arrays are
        /// shared by reference, not copied.
        /// </summary>
        public PopReturnViewModel(string _oId, OrderDet _orderUpdate)
        {
            OId = _oId;
            OrderUpdate = _orderUpdate;
            FileCbct = OrderUpdate.file_cbct;
            FileDs = OrderUpdate.file_ds;
            FileKs = OrderUpdate.file_ks;
            FileBs = OrderUpdate.file_bs;

            MyCmd = new DelegateCommand<object>(OnCmd);
            MyImg = new DelegateCommand<object>(OnImg);

        }

        /// <summary>
        /// The sender's Name is resolved, but every command goes to OnDown whatever the name.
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


            OnDown(cmdParam.Sender, cmdParam.Parameter);

        }

        /// <summary>
        /// Closes the preview registered as "ImagePrevPg" before opening a new one for the
        /// parameter's string value, owned by myPage.
        /// </summary>
        private void OnImg(object cmdParams)
        {
            ExCommandParameter cmdParam = (ExCommandParameter )cmdParams;
            
            FunctionHelp.CloseOpen("ImagePrevPg");
            FunctionHelp.showInfo2(new ImagePrev((string)cmdParam.Parameter.ToString()), myPage);
        }

        /// <summary>
        /// A null parameter does nothing. A parameter whose string form contains
        /// "ExInvokeCommandAction" carries no file, so the File comes from the sending Button's
        /// DataContext; any other parameter is cast to File directly. An empty path from DownGet
        /// skips the download.
        /// </summary>
        private void OnDown(DependencyObject sender, object myParams)
        {
            if (myParams == null)
            {
                return;
            }

            File down_file = null;
            if (myParams.ToString().IndexOf("ExInvokeCommandAction") < 0)
            {
                down_file = (File)myParams;

            }
            if (down_file == null)
            {
                Button button= (Button)sender;
                // The sender must be a Button whose DataContext is a File; anything else throws an
                // InvalidCastException.
                down_file = (File)(object)((FrameworkElement)button).DataContext;
            }

            if (down_file != null)
            {
                string downPath = FunctionHelp.DownGet(down_file.name);
                
                if (downPath != "")
                    FunctionHelp.DownFile(down_file.filepath, downPath, sender, myPage);
            }

        }


        /// <summary>
        /// Writes back the same array references received in the constructor unless the File
        /// properties were replaced in between.
        /// </summary>
        public void RefUpdate()
        {
            myPageR.OrderUpdate.file_ds = FileDs;
            myPageR.OrderUpdate.file_ks = FileKs;
            myPageR.OrderUpdate.file_bs = FileBs;
            myPageR.OrderUpdate.file_cbct = FileCbct;
        }

    }
}
