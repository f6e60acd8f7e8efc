/*
 * Shows a printable order sheet for one order id, bound to an OrderPrintViewModel created in the
 * constructor, and tiles a rotated text watermark over it once content is rendered. RefPage fills
 * a photo-status note and a barcode through the dispatcher and, when Print is non-zero, starts a
 * one-shot timer whose handler opens a print dialog for printGrid. The rest paints tooth images
 * and connector lines on canvases by building control names from a quadrant letter A–D and a digit
 * 1–8, turning entries like "3" or "2-5" into images, lines and table entries. beginBtn and endBtn
 * are shared state that DrawLg and DrawLp read, so callers set both before calling DrawLg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderPrint2.xaml 的交互逻辑
    /// </summary>
    public partial class OrderPrint2 : Window
    {
        public DispatcherTimer dispatcherTimer = new DispatcherTimer();
        public string OId;
        public string PassFlag;
        /// <summary>
        /// Name suffix of the first tooth of a pending range, a quadrant letter then one digit such
        /// as "A3"; DrawLg reads its first character, and an empty string means no start is
        /// pending.
        /// </summary>
        private string beginBtn;
        /// <summary>
        /// End suffix paired with beginBtn; DrawLg reads it together with beginBtn.
        /// </summary>
        private string endBtn;
        private Result myres;
        private Canvas mycanvas;
        private Window myPageW;
        private OrderPrintViewModel myvm;
        /// <summary>
        /// Counts finished RecoverSet runs; dispatcherTimer_Tick saves the sheet image only once
        /// this is above zero, and resets it to zero when TaskIdx is negative.
        /// </summary>
        public int num;
        private Tooth[] myTooth;
        private Hashtable myLines;
        /// <summary>
        /// When non-null, maps each tooth suffix covered by a drawn range to the beginBtn value at
        /// the time it was added.
        /// </summary>
        private Hashtable myLgs;
        /// <summary>
        /// When non-null, maps a range's start suffix to its end suffix; DrawLg adds on Add 1 and
        /// removes on Add 0.
        /// </summary>
        private Hashtable myLge;
        private Dictionary<string, ArrayList> jtB1;
        private Dictionary<string, ArrayList> jtB0;
        public string JtValue { get; set; }
        public string LgValue { get; set; }
        /// <summary>
        /// Zero makes RefPage return before starting the automatic print timer.
        /// </summary>
        public int Print { get; set; }
        private int selTooth;
        private int manualSet;
        /// <summary>
        /// Holds keys "AB" and "CD" set to 1 or 0 by lgKq, and is handed to the view model on each
        /// change.
        /// </summary>
        private Hashtable kqFlag;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// Set to 1 while a tick's work is running; later ticks return at once until RecoverSet's
        /// finally block or the order-id "0" branch sets it back to 0.
        /// </summary>
        private int loading;
        public string ChatEnter = "0";
        /// <summary>
        /// InitializeComponent runs first so named controls exist, myPage2 lets the view model
        /// reach this window, and RefVM runs before RefPage, which reads myvm.OrderUpdate.
        /// </summary>
        public OrderPrint2(string _OId, int _print)
        {
            Print = _print;
            InitializeComponent();
            myvm = new OrderPrintViewModel(_OId);
            myvm.myPage2 = this;
            DataContext = myvm;
            myvm.RefVM();
            RefPage();
        }

        /// <summary>
        /// The watermark is built here because ActualWidth and ActualHeight have been laid out by
        /// now; at construction both are zero, which would give no rows or columns.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            InitWatermark("示例科技");
        }
        /// <summary>
        /// Example: ft.Width 200 needs 300, which beats 150·√3 ≈ 259.8, so distanceConst becomes
        /// 300 and span 300/√3 ≈ 173.2. With ActualWidth 1000, col = ceil(3.33) − 1 = 3; with
        /// ActualHeight 800 and offset 100, row = ceil(700/173.2) − 1 = 4, giving 12 text blocks,
        /// each rotated −30 degrees about its top-left corner.
        /// </summary>
        private void  InitWatermark(string watermark)
        {
            // Clearing first means a repeated call replaces the watermark instead of stacking a
            // second copy.
            canvas.Children.Clear(); 
            FormattedText ft = new FormattedText(watermark,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
            FontSize,
            System.Windows.Media.Brushes.Black, new NumberSubstitution(), TextFormattingMode.Display);

            double span = 150; //横向间隔，包含文本宽度 
            //保证每个观察角度的文本横向间隔一致
            double distanceConst = span * Math.Sqrt(3);//指定间距
            if (distanceConst < ft.Width + 100)
            {
                distanceConst = ft.Width + 100;//若文本太长，则加宽
                span = distanceConst / Math.Sqrt(3);
            }
            //水印的参数 
            double multimer = 1;//扩大绘制范围倍速, 基于布局之外的  
            double offset = ft.Width / 2;//水印 左右偏移  
            // The trailing − 1 keeps the last column, which starts 100 to the right plus its
            // spacing, from running past the window edge.
            int col = (int)Math.Ceiling(ActualWidth / distanceConst) - 1;//创建列数  
            int row = (int)Math.Ceiling(((ActualHeight - offset) * multimer / span)) - 1;//创建行数  

            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < col; j++)
                {
                    TextBlock tb = new TextBlock();
                    tb.Text = watermark;
                    Canvas.SetTop(tb, offset + i * span);
                    Canvas.SetLeft(tb, 100 + j * distanceConst);
                    var rotate = new RotateTransform(-30, 0, 0);
                    tb.RenderTransform = rotate;
                    canvas.Children.Add(tb);
                }
            }
        }
        /// <summary>
        /// The block passed to BeginInvoke is queued on the UI thread, so the Print check and timer
        /// start below run before it executes.
        /// </summary>
        public void RefPage()
        {
            base.Dispatcher.BeginInvoke((Action)(() =>
            {
                RecoverSet();
                // The note starts from the colour-match photo state, adds the production-photo
                // note joined by a comma only when something precedes it, then appends the no-scan
                // reason after a semicolon only when the note is non-empty.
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
                    myvm.NoPicsm = myvm.NoPicsm + (myvm.NoPicsm == "" ? "" : "，") + "有制作照片";
                }
                myvm.NoPicsm += string.IsNullOrEmpty(myvm.OrderUpdate.nopic_mark) ? "" : ((string.IsNullOrEmpty(myvm.NoPicsm) ? "" : "；") + "无牙模截图原因：" + myvm.OrderUpdate.nopic_mark);
                // The barcode encodes "ECM" followed by the order id, drawn 200 by 60.
                imageBar.Source = FunctionHelp.BitmapToBitmapImage(FunctionHelp.GeneratorBar("ECM" + myvm.OId, 200, 60));
            }));
            if (Print == 0)
            {
                return; 
            }
                // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why theout
                // marshals back through the Dispatcher; AutoReset false makes it fire once, one
                // second after RefPage.
                System.Timers.Timer aTimer = new System.Timers.Timer();
                aTimer.Interval = 1000;
                aTimer.AutoReset = false;
                //此方法表示在托管线程池线程上引发的Elapsed()事件，此时事件引发
                aTimer.Elapsed += new ElapsedEventHandler(theout);
                //启动或关闭引发事件的系统定时器。正确起始值是 true 或 false。
                aTimer.Enabled = true;
        }
        /// <summary>
        /// Runs off the UI thread, so all control access sits inside BeginInvoke; a cancelled
        /// dialog prints nothing.
        /// </summary>
        public void theout(object source, System.Timers.ElapsedEventArgs e)
        {
            base.Dispatcher.BeginInvoke((Action)(() =>
            {
                PrintDialog pdia = new PrintDialog();
                if (pdia.ShowDialog() == true)
                {
                    try
                    {
                        pdia.PrintVisual(printGrid, "加工单");
                    }
                    catch (Exception)
                    {
                        // Fallback path: printGrid is rendered at its actual width and a fixed
                        // height of 960 at 96 DPI, so content below 960 units is cut off, then
                        // encoded as PNG in memory and reloaded as a System.Drawing.Bitmap for
                        // FunctionHelp.PrintImg.
                        double sizew = printGrid.ActualWidth;
                        double sizeh = 960;

                        RenderTargetBitmap bmp = new RenderTargetBitmap((int)(sizew), (int)(sizeh), 96, 96, PixelFormats.Default);
                        bmp.Render(printGrid);
                        MemoryStream memoryStream = new MemoryStream();
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bmp));
                        encoder.Save(memoryStream);
                        System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(memoryStream);
                        FunctionHelp.PrintImg("", bitmap, this);
                    }
                }
            }));
        }
        /// <summary>
        /// Resets quadrant _area: for suffixes 1 to 8 each Btn image goes back to the Teeth0
        /// picture and each Lq marker is hidden, then drawn lines are removed from that quadrant's
        /// canvas.
        /// </summary>
        private void ClearArea(string _area)
        {
            for (int i = 1; i < 9; i++)
            {
                string btname2 = _area + i.ToString();
                Image myImage = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + btname2);
                if (myImage != null)
                {
                    myImage.Source = new BitmapImage(new Uri(@"../Images/Teeth0/T0" + btname2 + ".png", UriKind.Relative)); ;
                }
                btname2 = "Lq" + btname2;
                Image myImage2 = ControlsSearchHelper.GetChildObject<Image>(this, btname2);
                if (myImage2 != null)
                {
                    myImage2.Visibility = Visibility.Hidden;
                }
            }
            mycanvas = ControlsSearchHelper.GetChildObject<Canvas>(this, "Canvas" + _area);


            // Walks backwards because Remove shifts later indices; the two cross-quadrant lines
            // LqAB and LqCD are kept and only hidden or shown by lgKq.
            for (int x = mycanvas.Children.Count - 1; x >= 0; x--)
            {
                System.Windows.UIElement child = mycanvas.Children[x];

                // The full type name "System.Windows.Shapes.Line" contains "Line" past index 0;
                // the match is case-sensitive.
                if (child.GetType().ToString().IndexOf("Line") > 0)
                {
                    if (((Line)child).Name != "LqAB" && ((Line)child).Name != "LqCD")
                    {
                        mycanvas.Children.Remove(child);
                    }
                }
            }
        }
        /// <summary>
        /// A negative TaskIdx resets num and raises RecoverFlag; otherwise the first tick for a
        /// real order runs RecoverSet and redraws the barcode, and ticks after num becomes positive
        /// save printGrid as Order.png at 760 by 900.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (myvm.TaskIdx < 0)
            {
                num = 0;
                myvm.RecoverFlag = 1;
                ClearMemory.FlushMemory();
            }
            else
            {
                if (loading == 1)
                {
                    return;
                }
                loading = 1;
                try
                {

                    if (num > 0)
                    {
                        FunctionHelp.SaveToImage(printGrid, "Order.png", 760, 900, 1f);
                    }
                    else
                    {
                        if (myvm.OId != "0")
                        {
                            RecoverSet();
                            imageBar.Source = FunctionHelp.BitmapToBitmapImage(FunctionHelp.GeneratorBar("ECM" + myvm.OId, 200, 60));
                        }
                        else
                        {
                            loading = 0;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Task.Yield returns control to the caller before any work, then RecoverFlag is polled
        /// every 100 ms for at most 50 rounds, about five seconds, and the dictionaries are copied
        /// whether or not the flag cleared.
        /// </summary>
        private async void RecoverSet()
        {
            await Task.Yield();
            int c;
            for (c = 0; myvm.RecoverFlag == 1 && c < 50; c++)
            {
                await Task.Delay(100);
            }
            try
            {
                jtB1 = myvm.jtB1;
                jtB0 = myvm.jtB0;
            }
            catch
            {
            }
            finally
            {
                // Runs even if the copy throws, so num always advances and loading always clears
                // once the method ends.
                num++;
                loading = 0;
            }
        }

        /// <summary>
        /// Example: sender BtnA3 with JtValue "0" loads ../Images/TeethPic1/T1A3.png; any other
        /// JtValue loads ../Images/Teeth2/T2A3.png. Internal callers pass a null RoutedEventArgs
        /// and a possibly null image.
        /// </summary>
        private void DrawTooth(object sender, RoutedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            Uri myUri = null;
            var myImg = sender as Image;
            string Tooth = myImg.Name.Replace("Btn", "");

            if (JtValue == "0")
            {
                myUri = new Uri(@"../Images/TeethPic1/T1" + Tooth + ".png", UriKind.Relative);
            }
            else
            {
                myUri = new Uri(@"../Images/Teeth2/T2" + Tooth + ".png", UriKind.Relative);
            }
            myImg.Source = new BitmapImage(myUri);
        }
        private void jtClick(object sender, RoutedEventArgs e)
        {
            string jtValue = ((Button)sender).Tag.ToString();
            jtChangeVm(jtValue);
        }

        /// <summary>
        /// Only "0" clears the pending start and sets LgValue to "1"; other values just store
        /// JtValue.
        /// </summary>
        public void jtChangeVm(string jtValue)
        {
            JtValue = jtValue;

            if (JtValue == "0")
            {
                beginBtn = "";
                LgValue = "1";
            }
        }

		/// <summary>
		/// Repaints the pending start tooth through DrawTooth before forgetting it.
		/// </summary>
		public void clearBeginBtn()
		{
            if (beginBtn != "")
            {
                Image myBtn = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + beginBtn);
                DrawTooth(myBtn, null);
                beginBtn = "";
            }
        }

        /// <summary>
        /// Switching to "0" with a start pending repaints that tooth; the pending start is cleared
        /// either way.
        /// </summary>
        private void setlgImg(object sender, RoutedEventArgs e)
        {
            LgValue = ((RadioButton)sender).Tag.ToString();
            if(beginBtn!="" && LgValue == "0")
			{
                clearBeginBtn();
			}
            beginBtn = "";
        }
        /// <summary>
        /// Example: btnName "B4" with Add 1 loads ../Images/Teeth1/T1B4.png; Add 0 loads the same
        /// Teeth0 picture ClearArea restores.
        /// </summary>
        private void lgTooth(string btnName, int Add)
        {
            var myImage = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + btnName);
            Uri _myUri = new Uri(@"../Images/Teeth" + Add.ToString() + "/T" + Add + btnName + ".png", UriKind.Relative);
            if (myImage != null)
            {
                myImage.Source = new BitmapImage(_myUri);
            }
        }
        /// <summary>
        /// Draws one segment between the Lq markers of two neighbouring teeth on the canvas that
        /// holds the start marker, and shows both markers.
        /// </summary>
        private void DrawLine(string FName, string TName, int Add)
        {
            var _FImage = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + FName);
            var _TImage = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + TName);
            if (_FImage == null || _TImage == null)
            {
                return;
            }
            // Overwrites the shared mycanvas field.
            mycanvas = ControlsSearchHelper.GetParentObject<Canvas>(_FImage, "");
            Line oLine = new Line();
            oLine.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2E6DD9"));
            oLine.StrokeThickness = 2;
            double f_left = 0;
            double f_top = (double)_FImage.GetValue(Canvas.TopProperty);
            double t_left = 0;
            double t_top = (double)_TImage.GetValue(Canvas.TopProperty);
            // Y2 takes the sign of the vertical direction, so the line runs down when the target
            // marker sits lower.
            int DirV = (f_top < t_top) ? 1 : -1;
            int DirH = 0;
            oLine.SetValue(Canvas.TopProperty, f_top + 4);
            // Targets in quadrants A and C are positioned by Canvas.Right, where larger values lie
            // further left, so the direction test is inverted. Example: Right 50 to 30 gives DirH
            // 1, line Right 57 and X2 +20.
            if (TName.IndexOf("A") >= 0 || TName.IndexOf("C") >= 0)
            {
                f_left = (double)_FImage.GetValue(Canvas.RightProperty);
                t_left = (double)_TImage.GetValue(Canvas.RightProperty);
                DirH = f_left < t_left ? -1 : 1;
                if (DirH == 1)
                {
                    oLine.SetValue(
                        Canvas.RightProperty, f_left + 7);
                }
                else
                {
                    oLine.SetValue(Canvas.RightProperty,
                        f_left + 4);
                }
            }
            else
            {
                // Example for B and D quadrants: Left 40 to 60 gives DirH 1, line Left 45 and X2
                // +20.
                f_left = (double)_FImage.GetValue(Canvas.LeftProperty);
                t_left = (double)_TImage.GetValue(Canvas.LeftProperty);
                DirH = f_left < t_left ? 1 : -1;
                if (DirH == 1)
                {
                    oLine.SetValue(Canvas.LeftProperty, f_left + 5);
                }
                else
                {
                    oLine.SetValue(Canvas.LeftProperty,
                        f_left + 8);
                }
            }
            oLine.X1 = 0;
            oLine.Y1 = 0;
            oLine.X2 = DirH * Math.Abs(t_left - f_left);
            oLine.Y2 = DirV * Math.Abs(t_top - f_top);
            mycanvas.Children.Add(oLine);
            _TImage.Visibility = Visibility.Visible;
            _FImage.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Same quadrant draws one run. Otherwise A pairs with B and C with D, crossing through
        /// tooth 1 on each side: "A3" to "B2" draws A3 to A1, then B1 to B2, then shows the cross
        /// line through lgKq. An unpaired combination such as "A3" to "C2" returns false without
        /// drawing and keeps beginBtn.
        /// </summary>
        private bool DrawLg(int Add)
        {
            string Begin_mod = beginBtn.Substring(0, 1);
            string End_mod = endBtn.Substring(0, 1);
            if (Begin_mod == End_mod)
            {
                DrawLp(beginBtn, endBtn, Add);
            }
            else
            {
                string _tmp1 = "";
                string _tmp2 = "";
                switch (Begin_mod)
                {
                    case "A":
                        _tmp1 = "A1";
                        _tmp2 = "B1";
                        break;
                    case "B":
                        _tmp1 = "B1";
                        _tmp2 = "A1";
                        break;
                    case "C":
                        _tmp1 = "C1";
                        _tmp2 = "D1";
                        break;
                    case "D":
                        _tmp1 = "D1";
                        _tmp2 = "C1";
                        break;
                }
                string _tt = _tmp2.Substring(0, 1);
                if (_tt != End_mod.Substring(0, 1))
                {
                    return false;
                }
                // A run is drawn only when the endpoint is not already tooth 1, since tooth 1
                // itself is covered by the cross line.
                if (beginBtn != _tmp1)
                {
                    DrawLp(beginBtn, _tmp1, Add);
                }
                if (_tmp2 != endBtn)
                {
                    DrawLp(_tmp2, endBtn, Add);
                }

                lgKq(Begin_mod, Add, _tmp2);
            }
            if (myLge != null && myLge.Contains(beginBtn) == false && Add == 1)
            {
                myLge.Add(beginBtn, endBtn);
            }
            if (myLge != null && myLge.Contains(beginBtn) == true && Add == 0)
            {
                myLge.Remove(beginBtn);
            }
            // Clearing the start only on success lets the caller see the failed start afterwards.
            beginBtn = "";
            return true;
        }

        /// <summary>
        /// Pre "A" or "B" selects line LqAB and key "AB", otherwise LqCD and "CD"; the flag table
        /// goes to the view model with the current JtValue before the line is shown for Add 1 or
        /// hidden for Add 0.
        /// </summary>
        private void lgKq(string Pre, int Add, string toTooth)
        {
            string _mod = "";
            if (Pre == "A" || Pre == "B")
            {
                _mod = "LqAB";
            }
            else
            {
                _mod = "LqCD";
            }
            kqFlag[_mod.Substring(2, 2)] = Add;
            myvm.SetkqFlag(kqFlag, JtValue);
            var myLDKQ = ControlsSearchHelper.GetChildObject<Line>(this, _mod);
            if (myLDKQ != null)
            {
                if (Add == 1)
                {
                    myLDKQ.Visibility = Visibility.Visible;
                }
                else
                {
                    myLDKQ.Visibility = Visibility.Hidden;
                }
            }
            var _Img = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + Pre + "1");
            if (Add == 0 && _Img.Visibility != Visibility.Hidden)
            {
                _Img.Visibility = Visibility.Hidden;
            }
            // An empty toTooth stops after the hide step, so only the Pre side marker is touched.
            if (toTooth == "")
            {
                return;
            }
            var _ToImg = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + toTooth);
            if (Add == 1)
            {
                if (_Img.Visibility != Visibility.Visible)
                {
                    _Img.Visibility = Visibility.Visible;
                }
                if (_ToImg.Visibility != Visibility.Visible)
                {
                    _ToImg.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Only the single digit after the letter is read. Equal digits force Add to 0, so "A3" to
        /// "A3" paints Teeth0 and removes A3 from myLgs. Reversed bounds are swapped: "A5" to "A2"
        /// paints A2 to A5 and draws segments A2–A3, A3–A4 and A4–A5.
        /// </summary>
        private bool DrawLp(string bBtn, string eBtn, int Add)
        {
            if (bBtn == null)
            {
                return false;
            }
            string tmp0 = bBtn.Substring(0, 1);
            int tmp1 = int.Parse(bBtn.Substring(1, 1));
            int tmp2 = int.Parse(eBtn.Substring(1, 1));
            int j1 = tmp2 - tmp1;
            if (tmp2 - tmp1 == 0)
            {
                Add = 0;
            }
            if (j1 < 0)
            {
                tmp1 = tmp2;
                tmp2 = int.Parse(bBtn.Substring(1, 1));
            }
            for (int i = tmp1; i <= tmp2; i++)
            {
                lgTooth(tmp0 + i.ToString(), Add);
                if (i < tmp2)
                {
                    DrawLine(tmp0 + i.ToString(), tmp0 + (1 + i).ToString(), Add);
                }
                if (Add == 0)
                {
                    if (myLgs != null && myLgs.Contains(tmp0 + i.ToString()) == true)
                    {
                        myLgs.Remove(tmp0 + i.ToString());
                    }
                }
                else
                {
                    if (myLgs != null && myLgs.Contains(tmp0 + i.ToString()) == false)
                    {
                        // The stored value is the beginBtn field, not bBtn, so both halves of a
                        // cross-quadrant range map to the overall start.
                        myLgs.Add(tmp0 + i.ToString(), beginBtn);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// A one-character name is a single tooth, skipped when it is already the pending start
        /// under LgValue "1"; a three-character name like "2-5" under JtValue "0" becomes a range
        /// drawn with DrawLg(1), first repainting its start tooth when jtFirst is 0. Other lengths
        /// draw nothing, and the result is always true.
        /// </summary>
        private bool DealJt(string pre, string jtName, int jtFirst)
        {
            int names = jtName.Length;
            if (names == 1)
            {
                if (beginBtn == pre + jtName && LgValue == "1")
                {
                    return true;
                }
                LgValue = "0";
                Image myBtn = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + pre + jtName);
                DrawTooth(myBtn, null);
            }
            if (names == 3 && JtValue == "0")
            {
                ArrayList jtState_In = FunctionHelp.f_split(jtName, "-");
                Image myBtnf = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + pre + jtState_In[0].ToString());
                if (jtFirst == 0 && myBtnf != null)
                {
                    LgValue = "0";
                    DrawTooth(myBtnf, null);
                }
                LgValue = "1";
                beginBtn = pre + jtState_In[0].ToString();
                endBtn = pre + jtState_In[1].ToString();
                DrawLg(1);
            }
            return true;
        }

        /// <summary>
        /// Compares old and new entry lists by ToString and returns [first differing index, flag,
        /// new length minus steps scanned from the end]. Example: ["1","2","3"] to ["1","4","3"]
        /// gives [1,1,1]; ["1"] to ["1","2"] gives [-1,-1,2]; ["2"] to ["1","2"] gives [0,-1,0].
        /// </summary>
        private ArrayList GetDiff(ArrayList oldA, ArrayList newA)
        {
            var _newlen = newA.Count;
            var jtDiff_idx = -1;
            var jtDiff_flag = -1;
            int _edit = 0;
            // Empty old list yields flag −3 with index 0, and a third value of the new length
            // minus one.
            if (oldA.Count == 0)
            {
                jtDiff_idx = 0;
                jtDiff_flag = -3;
                _edit = 1;
            }
            // An empty new list forces the index to −1, even when the old list was also empty,
            // giving [-1,-3,-1].
            if (newA.Count == 0)
            {
                jtDiff_idx = -1;
            }
            if (oldA.Count > 0 && newA.Count > 0)
            {
                for (int i = 0; i < oldA.Count; i++)
                {
                    if (i == _newlen)
                    {
                        break;
                    }
                    if (oldA[i].ToString() != newA[i].ToString())
                    {
                        // Flag −2 marks a range like "2-5" replaced by its start "2" at the same
                        // position, and skips the backward scan.
                        if (oldA[i].ToString().IndexOf("-") > 0)
                        {
                            if (FunctionHelp.f_split(oldA[i].ToString(), "-")[0].ToString() == newA[i].ToString())
                            {
                                jtDiff_flag = -2;
                            }
                        }
                        jtDiff_idx = i;
                        break;
                    }
                }
                if (jtDiff_idx != -1 && jtDiff_flag != -2)
                {
                    // The backward scan aligns both lists at their ends and stops at the first
                    // mismatch, recording the old index as the flag.
                    for (int i = oldA.Count - 1; i >= 0; i--)
                    {
                        _edit += 1;
                        if (_newlen - _edit < 0 || _newlen - _edit == newA.Count)
                        {
                            break;
                        }
                        if (oldA[i].ToString() != newA[_newlen - _edit].ToString())
                        {
                            jtDiff_flag = i;
                            break;
                        }
                    }
                }

            }
            return new ArrayList() { jtDiff_idx, jtDiff_flag, _newlen - _edit };
        }

        /// <summary>
        /// The change is recorded through CollectMat before anything is drawn, so it is recorded
        /// even when DrawLg then rejects an unpaired range and false is returned.
        /// </summary>
        private bool DelAdd(string Pre, string myVal, int add)
        {
            CollectMat(Pre, myVal, add);
            if (add == 0)
            {
                if (myVal.IndexOf("-") > 0)
                {
                    ArrayList _jtState = FunctionHelp.f_split(myVal, "-");
                    beginBtn = Pre + _jtState[0].ToString();
                    endBtn = Pre + _jtState[1].ToString();
                    DrawLg(0);
                }
                else
                {
                    Image myBtne = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + Pre + myVal);
                    DrawTooth(myBtne, null);
                }
            }
            else
            {
                if (myVal.IndexOf("-") > 0)
                {
                    ArrayList _jtState = FunctionHelp.f_split(myVal, "-");
                    beginBtn = Pre + _jtState[0].ToString();
                    endBtn = Pre + _jtState[1].ToString();
                    if (DrawLg(1) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    Image myBtnf = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + Pre + myVal);
                    DrawTooth(myBtnf, null);
                }
            }
            return true;
        }
        /// <summary>
        /// Setting Handled blocks the typed text when it holds any character outside the class:
        /// digits 1 to 8, comma, whitespace, and the hyphen unless JtValue is "1". Example: "9" is
        /// blocked, "3-5" passes under JtValue "0". Only characters are checked, not their order.
        /// </summary>
        private void checkJt(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^-1-8,\\s]");
            if (JtValue == "1")
            {
                regex = new Regex("[^1-8,\\s]");
            }
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Each number gets the quadrant prefix: Pre "A" with "2-5" sends "A2-A5" and "3" sends
        /// "A3"; add picks 0 or 1 as the first argument.
        /// </summary>
        private bool CollectMat(string Pre, string myVal, int add)
        {
            if (add == 0)
            {
                myvm.CollectMate(0, JtValue,"0", Pre + myVal.Replace("-", "-" + Pre), "", "","");
            }
            else
            {
                myvm.CollectMate(1, JtValue, "0", Pre + myVal.Replace("-", "-" + Pre), "", "","");
            }
            return true;
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            // Loading is set before Close so the view model's state is updated while the window
            // still exists.
            myvm.Loading = 1;
            this.Close();
        }

        /// <summary>
        /// Setting null first forces each list to rebind even when the view model returns the same
        /// collection instance.
        /// </summary>
        private void ListBind()
        {
            listJt.ItemsSource = null;
            listJt.ItemsSource = myvm.Jt1Mate;
            listMt.ItemsSource = null;
            listMt.ItemsSource = myvm.Jt0Mate;
        }
        /// <summary>
        /// Centres the window once it has loaded.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

    }
}
