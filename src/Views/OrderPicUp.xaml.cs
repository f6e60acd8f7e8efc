/*
 * Page that builds an order's printable summary. CreatePic constructs the view model on a
 * background task, then on the dispatcher binds it, builds a note naming which photo kinds exist
 * plus any reason a tooth-model screenshot is missing, and calls RefPage. RefPage draws a barcode
 * for the order id, loads up to two local images from OrderImg\<OId>\ and starts a 1.5-second
 * one-shot timer. theout then renders the tooth-model area and the print grid to PNG files and
 * starts an upload in the background. It skips both steps when no tooth image was saved and the
 * note is empty.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Microsoft.Web.WebView2.Core;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System;
using File = System.IO.File;

namespace PelroLor.Views
{
    public partial class OrderPicUp : Page
    {
        public DispatcherTimer dispatcherTimer = new();

        public string OId, PassFlag, ChatEnter = "0";
        private string beginBtn, endBtn;
        private Result myres;
        private Canvas mycanvas;
        private Page myPageW;
        private OrderPicUpViewModel myvm;
        public int num;
        private Tooth[] myTooth;
        private System.Collections.Hashtable myLines, myLgs, myLge;
        private System.Collections.Generic.Dictionary<string, System.Collections.ArrayList> jtB1, jtB0;
        private int selTooth = 0;
        private int manualSet = 0;
        private int hasPic = 0;
        private System.Collections.Hashtable kqFlag;
        private System.Windows.Forms.NotifyIcon notifyIcon;

        public string JtValue { get; set; }
        public string LgValue { get; set; }

        public OrderPicUp()
        {
            InitializeComponent();
        }

        public void CreatePic(string _OId, string _nopicsm)
        {
            if (myvm != null)
            {
                myvm = null;
            }
            Task.Run(async () =>
            {
                // Only the view model is built off the UI thread; DataContext and every control
                // are touched inside the BeginInvoke that follows.
                myvm = new OrderPicUpViewModel(_OId);
                myvm.myPage = this;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    this.DataContext = this.myvm;
                    // A non-empty result from RefVM stops the page build here, so no note, images
                    // or timer are produced.
                    if (myvm.RefVM().Result != "")
                    {
                        return;
                    }
                    // The note is built in steps. With both photo kinds present and a reason "X",
                    // it becomes "有比色照片，有制作照片；无牙模截图原因：X". With no photos it is just "无牙模截图原因：X",
                    // with no leading semicolon.
                    if (myvm.OrderUpdate.file_bs == null || myvm.OrderUpdate.file_bs.Length == 0)
                    {
                        myvm.NoPicsm = "";
                    }
                    else
                    {
                        myvm.NoPicsm = "有比色照片";
                    }
                    if (myvm.OrderUpdate.file_qt == null || myvm.OrderUpdate.file_qt.Length == 0)
                    {
                        myvm.NoPicsm = myvm.NoPicsm ?? "";
                    }
                    else
                    {
                        myvm.NoPicsm += (myvm.NoPicsm == "" ? "" : "，") + "有制作照片";
                    }
                    myvm.NoPicsm += (string.IsNullOrEmpty(_nopicsm) ? "" : ((string.IsNullOrEmpty(myvm.NoPicsm) ? "" : "；") + "无牙模截图原因：" + _nopicsm));
                    RefPage();
                }));
            });
        }

        public void RefPage()
        {
            // The barcode encodes "ECM" followed by the order id, drawn at 200 by 60.
            imageBar.Source = FunctionHelp.BitmapToBitmapImage(FunctionHelp.GeneratorBar("ECM" + myvm.OId, 200, 60));
            hasPic = 0;
            pic1.Source = null;
            pic2.Source = null;
            string bimgs = AppDomain.CurrentDomain.BaseDirectory + "OrderImg";
            if (Directory.Exists(bimgs))
            {
                bimgs = bimgs + "\\" + myvm.OId + "\\";
                // pic1 may use 340 of height when it is the only image, and is capped at 180 when
                // a second image shares the space.
                if (File.Exists(bimgs + "1.png"))
                {
                    if (!File.Exists(bimgs + "2.png"))
                    {
                        pic1.MaxHeight = 340;
                    }
                    else
                    {
                        pic1.MaxHeight = 180;
                    }

                    pic1.Source = FunctionHelp.GetBitmapImage(bimgs + "1.png");
                    hasPic++;
                }
                if (File.Exists(bimgs + "2.png"))
                {
                    pic2.Source = FunctionHelp.GetBitmapImage(bimgs + "2.png");
                    hasPic++;
                }
            }
            // hasPic counts the loaded images, from 0 to 2. Any loaded image sets HsCheck when
            // has_check is "1" and clears MyPic.
            if (hasPic != 0)
            {
                if (myvm.OrderUpdate.has_check == "1")
                {
                    myvm.HsCheck = "有对颌";
                }
                myvm.MyPic = "";
            }
            // theout runs once after 1500 ms on a timer thread and marshals back to the dispatcher
            // before touching controls.
            System.Timers.Timer myt = new System.Timers.Timer{ Interval = 1500 };
            myt.Elapsed += new System.Timers.ElapsedEventHandler(theout);
            myt.AutoReset = false;
            myt.Enabled = true;
        }

        public void theout(object source, System.Timers.ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                jtB1 = myvm.jtB1;
                jtB0 = myvm.jtB0;

                //保存成牙模图
                string bimgs = "OrderUpTooth";
                // These folder names are relative, so they resolve against the process's current
                // directory, unlike the BaseDirectory path used in RefPage.
                if (!Directory.Exists(bimgs)) Directory.CreateDirectory(bimgs);
                bimgs = "OrderUpImg";
                if (!Directory.Exists(bimgs)) Directory.CreateDirectory(bimgs);
                // Both output files share one name, OId_<OId>_<patient name>.png, placed in
                // OrderUpImg and, through the Replace, in OrderUpTooth.
                bimgs = bimgs + "\\OId_" + myvm.OId + "_" + myvm.OrderUpdate.patient_name + ".png";
                bool tip = false;
                // myPic is saved at 470 by 390 when images were loaded or MyPic is non-empty. tip
                // records whether SaveToImage returned a non-null result.
                if (hasPic != 0)
                {
                    if (FunctionHelp.SaveToImage(myPic, bimgs.Replace("OrderUpImg", "OrderUpTooth"), 470, 390, 1f) != null)
                    {
                        tip = true;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(myvm.MyPic))
                    {
                        if (FunctionHelp.SaveToImage(myPic, bimgs.Replace("OrderUpImg", "OrderUpTooth"), 470, 390, 1f) != null)
                        {
                            tip = true;
                        }
                    }
                }

                if (tip == false && string.IsNullOrEmpty(myvm.NoPicsm))
                {
                    return;
                }
                // The full print grid is saved to OrderUpImg at 760 by 900.
                FunctionHelp.SaveToImage(printGrid, bimgs, 760, 900, 1f);

                // UpPics runs on a thread-pool task so the upload does not block the UI; the
                // lambda has no await, so it runs synchronously inside that task.
                Task.Run(async () =>
                {
                    FunctionHelp.UpPics();
                });
            }));
        }

    }
}
