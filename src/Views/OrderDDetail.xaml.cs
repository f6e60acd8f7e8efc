/*
 * Shows one order's treatment-plan detail in a window bound to an OrderDDetailViewModel, which
 * RefPage builds from the order id, detail type and IsSus flag. The constructor stores its
 * arguments and then calls RefPage, which starts the async RecoverSet. RecoverSet waits while the
 * view model's RecoverFlag is 1, then copies the plan texts into text boxes through drawJt and
 * binds the two lists. Page_UnLoaded clears the view model's data and drops it unless OpenWin is
 * 1. Exiting either closes this window or, when IsSus is "1", calls closeRepeat on the parent
 * window instead.
 */
using PelroLor.Utils;
using PelroLor.ViewModels;
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Action = System.Action;
using Control = System.Windows.Controls.Control;
using DataFormats = System.Windows.DataFormats;
using Line = System.Windows.Shapes.Line;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderDDetail.xaml 的交互逻辑
    /// </summary>
    public partial class OrderDDetail : Window
    {
        /// <summary>
        /// Order id, used to build the view model and passed on to the PopRaw and Chat windows.
        /// </summary>
        public String OId;
        //父窗口
        public object MainWin;
        public String PassFlag;
        //订单消息状态，1需要查看
        public int xgMsg;
        //订单造表状态,1需要查看
        public int xgProject;

        //牙弓类型
        public String JtValue { get; set; }
        public string LgValue { get; set; }
        /// <summary>
        /// Overwritten by the constructor before RefPage passes it to the view model.
        /// </summary>
        public string DetailType= "1" ;
        /// <summary>
        /// When "1", OnExit calls the parent's closeRepeat instead of closing this window.
        /// </summary>
        public string IsSus = "0";
        //按钮操作开始
        private string beginBtn;
        //按钮操作结束
        private string endBtn;

        private string audit = "1";

        //保存结果对象
        private Result myres;
        //获取画布
        private Canvas mycanvas;
        //当前父窗体对象
        private Window myPageW;
        //主界面
        private Window MainW;
        //对齐线
        //上颌
        private Hashtable myLines;
        //上颌
        private Hashtable myLgs;
        //下颌
        private Hashtable myLge;
        //矫治方案
        private Dictionary<String, ArrayList> jtB1;
        private Dictionary<String, ArrayList> jtB0;

        /// <summary>
        /// Set to null on unload, so each method that runs later checks it before use.
        /// </summary>
        private OrderDDetailViewModel myvm;

        public int num;

        private Models.Tooth[] myTooth;

        public OrderDDetail(string _OId, String _DetailType, Object _MainWin, Window _MainW, String _IsSus)
        {
            this.DetailType = _DetailType;
            this.IsSus= _IsSus;

            // The Unloaded handler is attached before InitializeComponent.
            this.Unloaded += new RoutedEventHandler(Page_UnLoaded);
            InitializeComponent();

            this.MainWin = _MainWin;
            this.MainW = _MainW;
            this.OId = _OId;

            // RefPage must run after OId and MainWin are set, because it builds the view model
            // from OId and looks up the window from MainWin.
            RefPage();

            // Pressing the left mouse button on gridD moves the window through DragMove.
            this.gridD.MouseLeftButtonDown += (o, e) => { this.DragMove(); };
        }
        /// <summary>
        /// When OpenWin is 1, the flag is reset once and the view model is kept; otherwise its data
        /// is cleared and the reference dropped.
        /// </summary>
        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (myvm == null) { return; }
                if (myvm.OpenWin == 1)
                {
                    myvm.OpenWin = 0;
                    return;
                }
                myvm.Loading = 0;
                // Puts RecoverFlag back to 1, the value that RecoverSet waits on.
                myvm.RecoverFlag = 1;
                myvm.OrderUpdate = null;
                myvm.MyFactory = null;
                myvm.MyDesInfo = null;
                myvm.MyUserInfo = null;
                myvm.OrderSave = null;
                // With the field null, a RecoverSet that is still awaiting returns at its next
                // null check.
                myvm = null;
            }catch(Exception)
            {
            }
        }

        public void RefPage()
        {

            this.myvm = new OrderDDetailViewModel(this.OId, this.DetailType, IsSus);
            // MainWin is cast to DependencyObject, so a parent of another type throws
            // InvalidCastException here.
            this.myPageW = FunctionHelp.GetWindow((DependencyObject)MainWin);
            this.myvm.myPageW = this.MainWin;
            this.myvm.myPage = this;
            this.DataContext = this.myvm;
            this.myBorder.DataContext = this.myvm;

            this.myvm.Loading = 0;
            // RecoverSet is async void and not awaited, so RefPage returns before the text boxes
            // and lists are filled.
            this.RecoverSet();
        }

        /// <summary>
        /// jtValue "1" reads JtB1Dis and any other value reads JtB0Dis; pre "AB" uses index 0, "CD"
        /// uses index 1, and any other pre writes nothing. For example, drawJt("1", "CD") puts
        /// JtB1Dis[1] into txtZzwzCD.
        /// </summary>
        private void drawJt(string jtValue, string pre)
        {
            this.JtValue = jtValue;
            if (myvm == null)
            {
                return;
            }
            // RecoverFlag is 2 while the boxes are written and 0 afterwards.
            myvm.RecoverFlag = 2;
            switch (pre)
            {
                case "AB":
                    if (this.JtValue == "1")
                    {
                        this.txtZzwzAB.Text = myvm.JtB1Dis[0];
                    }
                    else
                    {
                        this.txtXfwzAB.Text = myvm.JtB0Dis[0];
                    }
                    break;
                case "CD":
                    if (this.JtValue == "1")
                    {
                        this.txtZzwzCD.Text = myvm.JtB1Dis[1];
                    }
                    else
                    {
                        this.txtXfwzCD.Text = myvm.JtB0Dis[1];
                    }
                    break;
            }
            myvm.RecoverFlag = 0;
        }

        //复位
        private async void RecoverSet()
        {
            // The yield lets RefPage and the constructor finish first; the rest runs later on the
            // UI thread.
            await Task.Yield();

            int i = 0;
            if (myvm == null) { return; }
            // Polls every 100 ms for at most 50 rounds, about five seconds, then goes on even if
            // RecoverFlag is still 1.
            while (myvm != null && myvm.RecoverFlag == 1 && i < 50)
            {
                await Task.Delay(100);
                i++;
            };
            if (myvm == null) { return; }
            //矫治方案
            jtB1 = myvm.jtB1;
            jtB0 = myvm.jtB0;
            // These four calls fill the AB and CD boxes for both plans.
            this.drawJt("0", "AB");
            this.drawJt("0", "CD");
            this.drawJt("1", "AB");
            this.drawJt("1", "CD");
            this.ListBind();

            if (myvm.MyUserInfo != null)
            {
                // Reads OrderUpdate whenever user info exists; a null ex_code shows as empty text
                // after the address and a line break.
                myvm.AddrDh = "地址:" + myvm.MyUserInfo.address + ";\r\n快递单号:" + (myvm.OrderUpdate.ex_code == null ? "" : myvm.OrderUpdate.ex_code);
            }
            else
            {
                // With no user info, the address button is hidden.
                this.btnAddr.Visibility = Visibility.Hidden;
            }
        }

        private void ListBind()
        {
            // Clearing ItemsSource first makes the list rebind even when the view model returns
            // the same collection instance.
            this.listJt.ItemsSource = null;
            this.listJt.ItemsSource = myvm.Jt1Mate;
            this.listMt.ItemsSource = null;
            this.listMt.ItemsSource = myvm.Jt0Mate;
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            if(IsSus == "1")
            {
                try
                {
                    // Each parent type is checked on its own. Any exception is swallowed, and this
                    // branch never closes this window itself.
                    if(this.MainWin is OrderDetail)
                    {
                        (this.MainWin as OrderDetail).closeRepeat();
                    }
                    if (this.MainWin is OrderRDetail)
                    {
                        (this.MainWin as OrderRDetail).closeRepeat();
                    }
                    if (this.MainWin is OrderTDetail)
                    {
                        (this.MainWin as OrderTDetail).closeRepeat();
                    }
                    if (this.MainWin is OrderDetailC)
                    {
                        (this.MainWin as OrderDetailC).closeRepeat();
                    }
                    if (this.MainWin is OrderRDetailC)
                    {
                        (this.MainWin as OrderRDetailC).closeRepeat();
                    }
                    if (this.MainWin is OrderTDetailC)
                    {
                        (this.MainWin as OrderTDetailC).closeRepeat();
                    }
                    if (this.MainWin is OrderBack)
                    {
                        (this.MainWin as OrderBack).closeRepeat();
                    }
                }
                catch { }
            }
            else
            {
                Close();
            }
        }
        private void OnClinicDemand(object sender, RoutedEventArgs e)
        {
            this.PopClinicDemand.IsOpen = true;
        }
        private void PopAddr_Click(object sender, RoutedEventArgs e)
        {
            this.PopAddr.IsOpen = true;
        }

        private void PopParam2_Click(object sender, RoutedEventArgs e)
        {
            this.PopParam2.IsOpen = true;
        }

        private void PopParam_Click(object sender, RoutedEventArgs e)
        {
            this.PopParam.IsOpen = true;
        }

        private void PopAddl_Click(object sender, RoutedEventArgs e)
        {
            this.PopAddl.IsOpen = true;
        }

        private void PopDemand_Click(object sender, RoutedEventArgs e)
        {
            this.PopDemand.IsOpen = true;
        }

        private void GoRaw(object sender, RoutedEventArgs e)
        {
            // When ActivateOpen returns true, no new PopRaw window is created.
            if (FunctionHelp.ActivateOpen("PopRawPg")) { return; }
            FunctionHelp.showInfo2(new PopRaw(this.OId, this.myvm.OrderUpdate.hj_id), this.MainW);
        }

        private void GoChat(object sender, RoutedEventArgs e)
        {
            // Closes any open chat windows before a new Chat is shown, then closes PopCropPg and
            // this window.
            FunctionHelp.CloseOpen("ChatPg");
            FunctionHelp.CloseOpen("ChatMiniPg");
            FunctionHelp.showInfo2(new Chat(this.OId, myvm.OrderUpdate.is_testr, myvm.OrderUpdate.is_return,this.MainW), this.MainW);
            FunctionHelp.CloseOpen("PopCropPg");
            this.Close();
        }
    }
}
