/*
 * Code-behind for a compact chat window. It builds a ChatViewModel for one conversation id,
 * reports alert and latest-message updates back to the owning main window, and turns UI events
 * (paste, popups, image clicks, video, downloads, revoke, links) into view-model calls. The owner
 * it talks to depends on UserType: "9" means a Main with MainViewModel, anything else a MainM with
 * MainMViewModel. A System.Timers.Timer, the list's scroll events and the first field form a small
 * state machine. After the item containers are first generated, the timer waits for scrolling to
 * settle, jumps to the newest message, then scans visible items to swap placeholder images for
 * network images; since Elapsed fires off the UI thread, its UI work is sent through the
 * Dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Microsoft.Web.WebView2.Core;
using Brushes = System.Drawing.Brushes;
using Button = System.Windows.Controls.Button;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using IDataObject = System.Windows.IDataObject;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Panel = System.Windows.Controls.Panel;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Windows.Point;
using ProgressBar = System.Windows.Controls.ProgressBar;
using RadioButton = System.Windows.Controls.RadioButton;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using WebView2 = Microsoft.Web.WebView2.Wpf.WebView2;
using System.Windows.Documents;

namespace PelroLor.Views
{
    /// <summary>
    /// ChatMini.xaml 的交互逻辑
    /// </summary>
    public partial class ChatMini : Window
    {
        /// <summary>
        /// View model for this window; it is also the DataContext, so XAML bindings and the code
        /// here share its state.
        /// </summary>
        private ChatViewModel myvm;
        /// <summary>
        /// Owner used for alert and chat-list refreshes; an OrderS passed in is replaced by its
        /// Owner in the constructor.
        /// </summary>
        public object MainWin;
        /// <summary>
        /// Startup phase: 3 until the list first reports ContainersGenerated, 1 while the timer
        /// waits for the scroll offset to stop changing, 0 once the list has been scrolled to the
        /// last message and visible-item scans are active.
        /// </summary>
        private int first { get; set; }
        /// <summary>
        /// indexS and indexL are the lower and upper index of the visible run found by the last
        /// scan, and the next scan starts from one of them.
        /// </summary>
        private int indexS { get; set; }
        private int indexF { get; set; }
        /// <summary>
        /// Set to 1 by CheckVisibleItemd when a scan passes the end of the visible run; the scan
        /// loops break on it.
        /// </summary>
        private int indexL { get; set; }
        /// <summary>
        /// Drives both the startup settling check and the scan requests; its interval starts at 100
        /// ms and becomes 1000 ms after a deferred re-scan.
        /// </summary>
        private System.Timers.Timer t = new System.Timers.Timer();


        
        /// <summary>
        /// Sets DataContext before InitializeComponent so bindings resolve on first load, and
        /// attaches the pasting handler only afterwards because txtVal exists only once
        /// InitializeComponent has run.
        /// </summary>
        public ChatMini(string _OId, int _pageH,string _IsReturn, object _MainWin)
        {
            Loaded += Window_Loaded;
            myvm = new ChatViewModel(_OId,_IsReturn);
            myvm.myWindow = this;
            myvm.OId = _OId;
            myvm.IsMini = 1;
            myvm.PageH = _pageH;
            first = 3;
            MainWin = _MainWin;
            this.DataContext = myvm;
            InitializeComponent();
            DataObject.AddPastingHandler(txtVal, (PastingEvent));
            // Swapping an OrderS for its Owner leaves MainWin as the window whose view model holds
            // the alert counts used below and in RefAlertMsg.
            if (MainWin is OrderS)
            { MainWin = (MainWin as OrderS).Owner; }
            if (myvm.UserType == "9")
            {
                ((MainWin as Main).DataContext as MainViewModel).RefAlertNum(myvm.OId);
            }
            else
            {
                ((MainWin as MainM).DataContext as MainMViewModel).RefAlertNum(myvm.OId);
            }
            myList.ItemContainerGenerator.StatusChanged += OnItemContainerGenerated;
        }

        /// <summary>
        /// Only the first ContainersGenerated while first is 3 matters: it moves to phase 1 and
        /// starts the timer at 100 ms with AutoReset so OnSecond polls until scrolling settles.
        /// Later status changes fail the first == 3 test, which also keeps OnSecond from being
        /// attached to Elapsed twice.
        /// </summary>
        void OnItemContainerGenerated(object sender, EventArgs e)
        {
            if (first == 3 && myList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                first = 1;
                t.Interval = 100;
                t.Elapsed += OnSecond;
                t.AutoReset = true;
                t.Enabled = true;
            }
        }
        
        /// <summary>
        /// True when container i exists, has nonzero size and overlaps the band from 0 to
        /// viewportHeight in myList coordinates; containers not generated yet count as hidden.
        /// Example: top Y -50 with height 40 ends at -10, so it is hidden; with height 60 it ends
        /// at 10 and counts as visible. There are no awaits, so it completes synchronously.
        /// </summary>
        private async Task<bool> CheckVisibleItemi(int i, double viewportHeight)
        {
            ListBoxItem itemContainer = myList.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
            if (itemContainer == null)
            {
                return false;
            }
            if (itemContainer.IsVisible && itemContainer.ActualWidth > 0 && itemContainer.ActualHeight > 0)
            {
                bool isUp = false;
                Point relativePoint = itemContainer.TranslatePoint(new Point(0, 0), myList);
                if (relativePoint.Y + itemContainer.ActualHeight < 0 ||
                    relativePoint.Y > viewportHeight)
                {
                    isUp = false;
                }
                else
                {
                    isUp = true;
                }
                return isUp;
            }
            return false;
        }
        /// <summary>
        /// One scan step. A visible item widens the recorded run: scanning upward the first visible
        /// index becomes indexL and later ones overwrite indexS; scanning downward the first
        /// becomes indexS and later ones indexL. A visible item still showing the placeholder path
        /// gets its real image loaded and sized. A hidden item after a visible one sets indexF to
        /// end the scan. The returned string is always empty.
        /// </summary>
        private async Task<string> CheckVisibleItemd(bool isUp, int i, double viewportHeight)
        {
            // Upward scans may start at Items.Count, one past the end, and that index is skipped
            // here.
            if (i >= myList.Items.Count)
            {
                return "";
            }
            object item = myList.Items[i];
            if (await CheckVisibleItemi(i, viewportHeight))
            {
                if (isUp)
                {
                    if (indexL == 0)
                    {
                        indexL = i;
                    }
                    else
                    {
                        indexS = i;
                    }
                }
                else
                {
                    if (indexS == 0)
                    {
                        indexS = i;
                    }
                    else
                    {
                        indexL = i;
                    }
                }
                // Only items still pointing at the placeholder need work.
                if ((item as ChatInfo).contentPath != "../images/ref.png")
                {
                    return "";
                }
                ListBoxItem itemContainer = myList.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                Image imageControl = FunctionHelp.FindVisualChild<Image>(itemContainer);
                if (imageControl != null && imageControl.Tag.ToString() != "")
                {
                    string uri = (item as ChatInfo).content;
                    // contentPath is switched to the URL, so this item fails the placeholder check
                    // on later scans and is loaded only once.
                    int imgWidth = await FunctionHelp.GetNetworkImageWidthAsync(uri);
                    (item as ChatInfo).contentPath = uri;
                    // Narrow images keep their own width, wider ones are capped. With MaxWidth
                    // 400, a 300-pixel image gets Width 300 and Stretch None; an 800-pixel one
                    // gets Width 400 and Stretch Uniform.
                    if (imgWidth < imageControl.MaxWidth)
                    {
                        imageControl.Width = imgWidth;
                        imageControl.Stretch = Stretch.None;
                    }
                    else
                    {
                        imageControl.Width = imageControl.MaxWidth;
                        imageControl.Stretch = Stretch.Uniform;
                    }
                    // An image loaded in the last message sets imgScroll so OnSecond can bring the
                    // bottom of the list back into view.
                    if (imgScroll == false && indexL == myList.Items.Count - 1)
                    {
                        imgScroll = true;
                    }
                }
            }
            else
            {
                // A nonzero bound in the scan direction means a visible item was already found, so
                // this hidden one lies past the viewport.
                if ((isUp && indexL != 0) || (!isUp && indexS != 0))
                {
                    indexF = 1;
                }
            }   
            return "";
        }
        /// <summary>
        /// Scans items around the viewport and loads on-screen placeholder images. imgLoading makes
        /// it non-reentrant: a call made while an earlier scan is still awaiting image widths
        /// returns at once. Being async void, callers do not wait for it.
        /// </summary>
        private async void CheckVisibleItems(bool isUp)
        {
            if (imgLoading)
            {
                return;
            }
            if (myList.ItemContainerGenerator == null)
            {
                return;
            }
            ScrollViewer scrollViewer = FunctionHelp.FindChildOfType<ScrollViewer>(myList);
            if (scrollViewer == null)
            {
                return;
            }
            imgLoading = true;
            indexF = 0;
            // The list's own height serves as the viewport height for the visibility test.
            var viewportHeight = myList.ActualHeight;
            int cindex = 0;
            // For a downward request with the list away from the top, the direction comes from the
            // previous scan. If the old indexL item is still visible, the scan runs downward from
            // indexS; otherwise it runs upward from indexL. If neither old bound is visible,
            // indexL is reset to the last item so the upward scan starts at the bottom.
            if (!isUp && scrollViewer.VerticalOffset>0)
            {
                isUp = await CheckVisibleItemi(indexL, viewportHeight);
                if(isUp == false)
                {
                    bool isSmall = await CheckVisibleItemi(indexS, viewportHeight);
                    if (isSmall == false)
                    {
                        indexL = myList.Items.Count - 1;
                    }
                }
                isUp = !isUp;
            }
            // Upward: walks from indexL (or Items.Count when indexL is 0) toward 0, rebuilding
            // both bounds from zero and stopping once indexF is set.
            if (isUp)
            {
                cindex = indexL;
                if (cindex == 0)
                {
                    cindex = myList.Items.Count;
                }
                indexL = 0;
                indexS = 0;
                for (int i=cindex;i>=0;i--)
                {
                    if (indexF ==1 )
                    {
                        break;
                    }
                    string bl = await CheckVisibleItemd(isUp, i, viewportHeight);
                    if (indexF == 1)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Downward: walks from the old indexS to the end. indexS is cleared so the first
                // visible item becomes the lower bound; indexL is preset to Items.Count and
                // overwritten by later visible items.
                cindex = indexS;
                indexS = 0;
                indexL = myList.Items.Count;
                for (int i= cindex;i<myList.Items.Count; i++)
                {
                    if (indexF == 1)
                    {
                        break;
                    }
                    string bl = await CheckVisibleItemd(isUp, i, viewportHeight);
                    if (indexF == 1)
                    {
                        break;
                    }
                }
            }
            // Cleared only after the loop, so the guard covers every awaited image load of this
            // scan.
            imgLoading = false;
        }
        /*访客聊天需要* 实时显示消息内容和消息数需要*/
        public void RefAlertMsg(string _title,string _time)
        {
            // Runs on the UI thread at Send priority and forwards id, title and time to the
            // owner's view model; exceptions in the dispatched call are logged under ChatMini
            // instead of propagating.
            this.Dispatcher.BeginInvoke(
            DispatcherPriority.Send,
            new ThreadStart(() => { 
                try
                {
                    if (myvm.UserType == "9")
                    {
                        ((MainWin as Main).DataContext as MainViewModel).RefAlertMsg(myvm.OId, _title, _time);
                    }
                    else
                    {
                        ((MainWin as MainM).DataContext as MainMViewModel).RefAlertMsg(myvm.OId, _title, _time);
                    }
                }
                catch (Exception e)
                {
                    FunctionHelp.Log("ChatMini", "RefAlertMsg:" + e.Message);
                }
            }));
        }
        /*医生聊天，需要*/
        public void RefAlertMsgM()
        {
            // Makes the owner rebuild its chat list: RefLeft is set to 2 and then ResetChatInfor
            // is called, on the MainViewModel for UserType 9 and on the MainM window otherwise.
            this.Dispatcher.BeginInvoke(
            DispatcherPriority.Send,
            new ThreadStart(() => {
                if (myvm.UserType == "9")
                {
                    Main main = MainWin as Main;
                    (main.DataContext as MainViewModel).RefLeft = 2;
                    main.ResetChatInfor();
                    return;
                }
                (MainWin as MainM).RefLeft = 2;
                (MainWin as MainM).ResetChatInfor();
            }));
        }
        /// <summary>
        /// For other user types nothing happens; the reset is dispatched to the UI thread at Send
        /// priority.
        /// </summary>
        public void resetMark()
        {
            //是医生端的全屏聊天窗口
            if (myvm.UserType == "9")
            { this.Dispatcher.BeginInvoke(
                DispatcherPriority.Send,
                new ThreadStart(()=>{(MainWin as Main).resetMark(); }));
            }
        }
        /// <summary>
        /// A view-model error shows a message box and closes the window right after it opens; any
        /// exception here is swallowed so it does not leave the Loaded handler.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (myvm.ErrMsg != "")
                {
                    FunctionHelp.ShowMsgBox(myvm.ErrMsg,2);
                    this.Close();
                }
            }
            catch
            {
            }
           
        }

        /// <summary>
        /// Converts a WPF BitmapSource to a GDI+ Bitmap by encoding it as BMP into a memory stream
        /// and decoding that stream.
        /// </summary>
        private Bitmap ToBitmap(BitmapSource source)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                var bitmapEncoder = new BmpBitmapEncoder();
                bitmapEncoder.Frames.Add(BitmapFrame.Create(source));
                bitmapEncoder.Save(outStream);
                return new Bitmap(outStream);
            }
        }
        /// <summary>
        /// Converts a GDI+ Bitmap to a WPF BitmapImage through an in-memory PNG, working on a copy
        /// of the input. CacheOption OnLoad makes EndInit read the whole stream, so the image
        /// survives the stream's disposal, and Freeze allows use from other threads.
        /// </summary>
        public BitmapImage ToBitmapImage(System.Drawing.Bitmap ImageOriginal)
        {
            System.Drawing.Bitmap _Bitmap = new System.Drawing.Bitmap(ImageOriginal);
            BitmapImage _BitmapImage = new BitmapImage();
            using (MemoryStream ms = new MemoryStream())
            {
                _Bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                _BitmapImage .BeginInit();
                _BitmapImage .StreamSource = ms;
                _BitmapImage .CacheOption = BitmapCacheOption.OnLoad;
                _BitmapImage .EndInit();
                _BitmapImage .Freeze();
            }
            return _BitmapImage;
        }
        /// <summary>
        /// When the clipboard holds a device-independent bitmap, its pixels go into a 32bpp
        /// premultiplied-ARGB GDI+ Bitmap that is handed to UpFile. The paste command is then
        /// cancelled so nothing is inserted into the text box. Other clipboard formats paste
        /// normally.
        /// </summary>
        private void PastingEvent(object sender, DataObjectPastingEventArgs e)
        {
            IDataObject d = System.Windows.Clipboard.GetDataObject();
            string[] s = d.GetFormats();
            if (d.GetFormats().Contains(DataFormats.Dib))
            {
                BitmapSource source = System.Windows.Clipboard.GetImage();
                System.Drawing.Bitmap ImgTemp = new System.Drawing.Bitmap(source.PixelWidth, source.PixelHeight, PixelFormat.Format32bppPArgb);
                BitmapData data = ImgTemp.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, ImgTemp.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
                // Int32Rect.Empty copies the whole image; the buffer size is the row count times
                // the locked stride, matching the Bitmap's memory layout.
                source.CopyPixels(System.Windows.Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
                ImgTemp.UnlockBits(data);
                
                ExCommandParameter excommand = new ExCommandParameter()
                {
                    Sender = sender as DependencyObject,
                    EventArgs = e,
                    Parameter = ImgTemp,
                };
                myvm.UpFile(excommand);
                e.CancelCommand();
            }
        }

        //空闲回复、评价 弹窗
        private void PopComm_Click(object sender, RoutedEventArgs e)
        {
            PopComm.IsOpen = true;
        }
        //禁忌 弹窗
        private void PopLxr_Click(object sender, RoutedEventArgs e)
        {
            PopLxr.IsOpen = true;
        }
        //表情 弹窗
        private void PopFace_Click(object sender, RoutedEventArgs e)
        {
            PopFace.IsOpen = true;
        }
        //点击空闲回复 
        private void SetMsg(object sender, RoutedEventArgs e)
        {
            // The button's Tag string is the parameter passed to CommSend.
            ExCommandParameter excommand = new ExCommandParameter()
            {
                Sender = sender as DependencyObject,
                EventArgs = e,
                Parameter = (sender as Button).Tag.ToString(),
            };
            myvm.CommSend(excommand);
        }
        //点击选择表情
        private void SetFace(object sender, RoutedEventArgs e)
        {
            // The button's Tag string is the parameter passed to FaceSend.
            ExCommandParameter excommand = new ExCommandParameter()
            {
                Sender = sender as DependencyObject,
                EventArgs = e,
                Parameter = (sender as Button).Tag.ToString(),
            };
            myvm.FaceSend(excommand);
        }

        //弹出的中 搜出到的禁忌类型人员 发送@消息
        private void SetLxr(object sender, RoutedEventArgs e)
        {
            // Appends "@" and the button's Tag to the rich text content when Tag is set. TabIndex
            // is stored as AtType and CommandParameter as AtId, both as strings, then the popup
            // closes.
            Button  t = (Button )sender;
            if (t.Tag != null)
            {
                myvm.SetRich(txtVal, myvm.GetRich(txtVal) + "@" + t.Tag.ToString());
            }
            var atType = t.TabIndex;
            myvm.AtType = atType.ToString();
            myvm.AtId = t.CommandParameter.ToString();
            PopLxr.IsOpen = false;
        }
        //内容超出输入框大小后 光标焦点滚动在最后位置
        private void ScrollToB(System.Object sender, TextChangedEventArgs e)
        {
            txtVal.ScrollToEnd();
        }
        public void CloseDeal()
        {
            this.Close();
        }
        /// <summary>
        /// Left clicks only; the image Tag is its URL. With Downing 1 the click toggles selection:
        /// the enclosing Grid's Tag flips between "1" and "0" and the URL is removed from or added
        /// to DownUrls to match. Otherwise CloseOpen is called with "ImagePrevPg" and a new
        /// ImagePrev opens for the URL. Handled stops the click reaching parent elements.
        /// </summary>
        private void Image_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var image = sender as Image;
                if (image == null)
                {
                    return;
                }
                var imgP = image.Tag.ToString();
                //批量下载时，当前选择的图片
                if (myvm.Downing == 1)
                {
                    var uCard = ControlsSearchHelper.GetParentObject<Grid>(image, "");
                    var state = uCard.Tag.ToString();
                    if (state == "1")
                    {
                        DownUrls.Remove(imgP);
                    }
                    else
                    {
                        DownUrls.Add(imgP);
                    }
                    uCard.Tag = state == "1" ? "0" : "1";
                }
                else
                {
                    FunctionHelp.CloseOpen("ImagePrevPg");
                    FunctionHelp.showInfo2(new ImagePrev(imgP), this.MainWin);
                }
                e.Handled = true;
            }
        }


        //拖动窗口
        private void window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove only works while the left button is down, hence the check.
                this.DragMove();
            }
        }

        //鼠标经过显示j删除按钮
        private void showDel(object sender, MouseEventArgs e)
        {
            // Widening the first Button under the hovered Grid to 16 shows it; hideDel collapses
            // it back to width 0 instead of changing Visibility.
            Grid g = (Grid)sender;
            var delBtn = ControlsSearchHelper.GetChildObjects<Button>(g, "");
            if (delBtn.Count > 0)
            {
                delBtn[0].Width = 16;
            }
        }
        //鼠标离开隐藏删除按钮
        private void hideDel(object sender, MouseEventArgs e)
        {
            Grid g = (Grid)sender;
            var delBtn = ControlsSearchHelper.GetChildObjects<Button>(g, "");
            if (delBtn.Count > 0)
            {
                delBtn[0].Width = 0;
            }
        }
        

        //点开始批量下载
        private void BeginDown(object sender, RoutedEventArgs e)
        {
            // Two clicks on the same button. The first enters selection mode and dims the button.
            // The second downloads DownUrls into a folder named from PatientName plus the HHmmss
            // time, zips it and leaves selection mode. If DownGet returns an empty string, the
            // early return keeps selection mode and the selected URLs.
            if (myvm.Downing == 0)//开始批量下载，回图片前打对钩
            {
                myvm.Downing = 1;
                (sender as Button).Opacity = 0.5;
                (sender as Button).ToolTip = "开始下载";
            }
            else
            {
                if (DownUrls.Count > 0)
                {
                    var timeBatch = DateTime.Now.ToString("HHmmss");
                    var folderName = FunctionHelp.DownGet(myvm.PatientName+ timeBatch);
                    if (folderName == "")
                    {
                        return;
                    }
                    if (!Directory.Exists(folderName))//如果不存在就创建file文件夹
                    {
                        Directory.CreateDirectory(folderName);
                    }

                    FunctionHelp.showWait(this, "开始批量下载");
                    foreach (string imgUrl in DownUrls)
                    {
                        // The file name is the last '/'-separated URL segment, so two URLs ending
                        // in the same name target the same path.
                        ArrayList items = FunctionHelp.f_split(imgUrl, "/");

                        DownloadFile.Download(imgUrl, folderName + "\\" + items[items.Count - 1]);
                    }
                    FunctionHelp.hideWait(this, "");
                    string zipName = "在线沟通-" + myvm.PatientName + "(" + timeBatch + ").zip";
                    // The zip path replaces the name-plus-time segment of the folder path, e.g. a
                    // folder ending in {name}143005 gives a zip ending in 在线沟通-{name}(143005).zip.
                    string sourceDirectory = folderName.Replace(myvm.PatientName + timeBatch, zipName);//压缩文件命名
                    FunctionHelp.ZipFolder(folderName, sourceDirectory);
                }
                myvm.Downing = 0;
                (sender as Button).Opacity = 1;
                (sender as Button).ToolTip = "批量下载";
            }
            // Selection is emptied after the first click too, so each batch starts with no images
            // chosen.
            DownUrls = new List<string>();
        }

        //视频播放结束 显示播放按钮
        private void mediaEnded(object sender, RoutedEventArgs e)
        {
            // Shows the first Button in the Grid that holds the media element, i.e. the play
            // button that PlayVideo hid.
            Grid g = ControlsSearchHelper.GetParentObject<Grid>((DependencyObject)sender, "");
            Button btn = ControlsSearchHelper.GetChildObject<Button>(g, "");
            btn.Visibility = Visibility.Visible;
        }
        //播放视频
        private void PlayVideo(object sender, RoutedEventArgs e)
        {
            // Restarts the MediaElement in the same Grid from position zero and hides the play
            // button until mediaEnded shows it again.
            Grid g = ControlsSearchHelper.GetParentObject<Grid>((DependencyObject)sender, "");
            MediaElement me = ControlsSearchHelper.GetChildObject<MediaElement>(g, "");
            me.Position = TimeSpan.Zero;
            me.Play();
            (sender as Button).Visibility = Visibility.Hidden;
        }
        //下载视频
        private void DownVideo(object sender, RoutedEventArgs e)
        {
            Button d = sender as Button;
            myvm.OnDown(d, d.Tag.ToString());
        }
        //撤回消息
        private void OnRevoke(object sender, RoutedEventArgs e)
        {
            // The button Tag is the message id; RetractMsg runs only when the confirm dialog
            // returns true, with null as its first argument.
            var id = (sender as Button).Tag.ToString();
            dynamic result = FunctionHelp.showConfirm("确定要撤回该消息吗?", this);
            if (result == true)
            {
                myvm.RetractMsg(null,id);
            }
        }
        //下载文件
        private void OnDownLoad(object sender, RoutedEventArgs e)
        {
            var text = (sender as Button).Tag.ToString();
            myvm.OnDown(sender as DependencyObject, text);
        }

        //沟通列表点条目刷新当前沟通窗口
        public void refMsg(string oid)
        {
            // OId "0" marks a conversation left through ExitDeal(0); only then is the new id
            // adopted and MessagesNew cleared. Otherwise oid is ignored and the current
            // conversation is reloaded.
            if (myvm.OId == "0")
            {
                myvm.OId = oid;
                myvm.MessagesNew = new ChatInfo[] { };
            }
            myvm.GetMessage();
        }
        //退出当前聊天窗口
        public void ExitDeal(int switching)//0 退出聊天窗口 1退出继续聊天窗口
        {
            // Buffered new messages are handed to SetChat with the conversation id and startTime
            // before the buffer is cleared.
            if (myvm.MessagesNew.Length > 0)
            {
                FunctionHelp.SetChat(myvm.OId, myvm.startTime, myvm.MessagesNew);
            }
            if (switching == 0)
            {
                myvm.OId = "0";
            }
            myvm.MessagesNew = new ChatInfo[] { };
            // If MainWin is not a Main, the cast yields null and the exception is swallowed, so
            // Close still runs.
            try
            { 
                (MainWin as Main).resetChatW(switching);
            }
            catch { }
            this.Close();
            
        }
        private void OnExit2(object sender, RoutedEventArgs e)
        {
            ExitDeal(0);
        }

        //鼠标滚动
        public double offset = 0;
        /// <summary>
        /// Scrolls txtVal by hand in steps of 20 using the offset field. Example: at 10 a wheel-up
        /// leaves 10 because it is below 20; a wheel-down makes it 30. offset is not capped here.
        /// </summary>
        private void OnWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)//向上
            {
                if (offset >= 20)
                {
                    offset -= 20;
                }
            }
            else
            {
                offset += 20;
            }
            txtVal.ScrollToVerticalOffset(offset);
        }
        //操作打开URL链接
        private void OnHref(object sender, RoutedEventArgs e)
        {
            // The button Tag is the link. A true result opens it in a ReadHttp window; false or
            // null passes it to OnDown.
            var menuDataValue = (sender as Button).Tag.ToString();
            bool? result = FunctionHelp.showConfirmRed("直接打开该链接吗?",new string[]{"直接打开","下载"},this);
            if (result == true)
            {
                FunctionHelp.showInfo2(new ReadHttp(menuDataValue, ""),this);
            }
            else
            {
                myvm.OnDown(this, menuDataValue);
            }
        }

        //点卡片显示用户资料
        private void onDblClick(object sender, MouseButtonEventArgs e)
        {
            // The Tag is the other user's id and is parsed with the current user's id as int, so
            // non-numeric values throw. On the UI thread, a window found as "MsgPg" is reused as
            // MsgOne and switched to the conversation; otherwise a new MsgM opens with the
            // button's ToolTip text and this window.
            var toUserId = (sender as Button).Tag.ToString();
            this.Dispatcher.BeginInvoke((Delegate)new Action(() =>
            {
                Window w = FunctionHelp.FindWin("MsgPg");
                if (w != null)
                {
                    string oid = FunctionHelp.GetOId(int.Parse(toUserId), int.Parse(LoginInfo.CurrentUser.id));
                    (w as MsgOne).ResetMsgInfor(oid);
                }
                else
                {
                    FunctionHelp.showInfo2(new MsgM(FunctionHelp.GetOId(int.Parse(toUserId), int.Parse(LoginInfo.CurrentUser.id)), (sender as Button).ToolTip.ToString(),this), this);
                }
            }));
        }
        //知悉回执
        private void Response(object sender, RoutedEventArgs e)
        {
            // Sends the fixed text 已知悉 through the same CommSend path as quick replies.
            ExCommandParameter excommand = new ExCommandParameter()
            {
                Sender = sender as DependencyObject,
                EventArgs = e,
                Parameter = "已知悉",
            };
            myvm.CommSend(excommand);
        }
        //点击播放音频
        private void OnPlay(object sender, RoutedEventArgs e)
        {

            FunctionHelp.PlayAudio((sender as Button).Tag.ToString());
        }
        //翻页
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Ignored until startup ends. Afterwards offset changes add up in _subscroll, and a
            // scan is requested once the sum exceeds 95 in either direction or the list reaches
            // the top. Example: changes of 40, 30 and 30 sum to 100, which requests a scan and
            // resets the sum. While a scan block is running, reDealing is set instead of starting
            // the timer.
            if (first != 0)
            {
                return;
            }
            double now = e.VerticalOffset;
            double last = _lastScrollOffset;
            _subscroll += (e.VerticalOffset - _lastScrollOffset);
            if (e.VerticalOffset != 0 && Math.Abs(_subscroll) > 95)
            {
                _subscroll = 0;
                if (first == 0)
                {
                    // Only a crossing while _checkAgain is 0 starts the timer; OnSecond sets it
                    // back to 0 after dispatching the scan, so further crossings before that start
                    // nothing.
                    if (_checkAgain == 0)
                    {
                        _checkAgain = _lastScrollOffset;
                        if (isDealing == true)
                        {
                            reDealing = true;
                            return;
                        }
                        t.Start();
                    }
                }
            }
            // Offset 0 is not stored, so _lastScrollOffset keeps the last nonzero position.
            if (e.VerticalOffset != 0)
            {
                _lastScrollOffset = e.VerticalOffset;
            }
            if (first == 0 && e.VerticalOffset == 0)
            {
                _checkAgain = -1;
                if (isDealing == true)
                {
                    reDealing = true;
                    return;
                }
                t.Start();
            }
        }
        /// <summary>
        /// OnSecond compares this with _tmpScrollOffset during startup to detect that scrolling has
        /// stopped.
        /// </summary>
        private double _lastScrollOffset = 0;
        /// <summary>
        /// Value of _lastScrollOffset at the previous startup tick.
        /// </summary>
        private double _tmpScrollOffset = 0;
        /// <summary>
        /// Image URLs chosen in batch download mode.
        /// </summary>
        public  List<string> DownUrls = new List<string>();

        private double _checkAgain = 0;    //是否再检查一次
        /// <summary>
        /// Guard making CheckVisibleItems non-reentrant across its awaits.
        /// </summary>
        private bool imgLoading = false;
        private bool imgScroll = false;    //是否下滚到图片加载结束
        /// <summary>
        /// Sum of offset changes since the last scan request.
        /// </summary>
        private double _subscroll = 0;
        /// <summary>
        /// isDealing is true while OnSecond's dispatched block runs scans; reDealing records a
        /// scroll request that arrived meanwhile.
        /// </summary>
        private bool isDealing = false;
        private bool reDealing = false;
        //时间限制间歇
        private void OnSecond(object source, System.Timers.ElapsedEventArgs e)
        {
            // In phase 0 each tick stops the timer and, on the UI thread, issues a downward scan
            // request, repeats it while reDealing is set, moves the interval to 1000 ms on a
            // repeat, then clears isDealing and _checkAgain.
            if (first == 0)
            {
                t.Stop();
                this.Dispatcher.BeginInvoke((Delegate)new Action(() =>
                { 
                    isDealing = true;
                    CheckVisibleItems(false);
                    while (reDealing)
                    { 
                        isDealing = true;
                        CheckVisibleItems(false);
                        t.Interval = 1000;
                        reDealing = false;
                    }
                    isDealing = false;
                    _checkAgain = 0;
                }));
                return;
            } 
            
            //if滚动没有反应 停止计时器
            if (_tmpScrollOffset == _lastScrollOffset)
            {
                t.Stop();
                if (first != 0)
                {
                    this.Dispatcher.BeginInvoke((Delegate)new Action(() =>
                    {
                        first = 0;
                        if (myList.Items.Count > 0)
                        {
                            myList.ScrollIntoView(myList.Items[myList.Items.Count - 1]);
                        }
                        t.Start();
                    }));
                }

                return;
            }
            else
            {
                _tmpScrollOffset = _lastScrollOffset;
            }
            //绑定图片生成结束后滚动到底部
            if (imgScroll == true)
            {
                imgScroll = false;
                this.Dispatcher.InvokeAsync(async () =>
                {
                    myList.ScrollIntoView(myList.Items[myList.Items.Count - 1]);
                });
            }
        }
    }
}
