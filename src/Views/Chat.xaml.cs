/*
 * Implements a WPF chat window for one conversation. The constructor builds a ChatViewModel, makes
 * it the DataContext, and most button, paste, mention, revoke and download handlers pass their
 * data on to it. Placeholder images are swapped for real ones lazily. Once the list's item
 * containers exist, a 100 ms timer waits for the scroll offset to stop changing and then jumps to
 * the last message. After that, each scroll of more than 95 units queues a visibility walk on the
 * dispatcher, and the walk resolves placeholder images that are on screen. The scroll handler, the
 * timer callback and the walk share the fields first, indexS, indexL, indexF, isDealing, reDealing
 * and _checkAgain. Notifications go to the owner window, which is cast to Main when UserType is
 * "9" and to MainM otherwise.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using Page = System.Windows.Controls.Page;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;

namespace PelroLor.Views
{
    /// <summary>
    /// Interaction logic for Chat.xaml
    /// </summary>
    public partial class Chat : Window
    {   
        /// <summary>
        /// View model created in the constructor and used as the window's DataContext; every
        /// handler reads or drives conversation state through it.
        /// </summary>
        ChatViewModel myvm;
        /// <summary>
        /// Owner window that receives alert and reset calls. If a PatientS is passed in, the
        /// constructor replaces it with that window's Owner.
        /// </summary>
        public object MainWin = null; 
        /// <summary>
        /// Image paths chosen while batch-download mode is on; BeginDown gives it a fresh list on
        /// every click.
        /// </summary>
        public List<string> DownUrls;
        /// <summary>
        /// Passed unchanged to the order-detail helpers in showInfo.
        /// </summary>
        private string IsTestr="";
        /// <summary>
        /// Drives both the initial settle-and-scroll and the later visibility walks. Elapsed fires
        /// on a thread-pool thread, so OnSecond sends all UI work through the Dispatcher.
        /// </summary>
        private System.Timers.Timer t = new System.Timers.Timer();
        /// <summary>
        /// Stays 0 unless showInfo sets it to 1; OnExit2 passes it to Main.resetChatW.
        /// </summary>
        private int switching { get; set; }
        /// <summary>
        /// Phase flag: 3 until the containers are first generated, 1 while waiting for the initial
        /// scroll to settle, then 0. OnScrollChanged ignores events until it reaches 0.
        /// </summary>
        private int first { get; set; }
        /// <summary>
        /// Lower bound of the visible index range found by the last walk, with 0 meaning unset.
        /// </summary>
        private int indexS { get; set; }
        /// <summary>
        /// Set to 1 when a walk passes the end of the visible run; both walk loops stop on it.
        /// </summary>
        private int indexF { get; set; }
        /// <summary>
        /// Upper bound of the visible index range, with 0 meaning unset; an upward walk starts from
        /// it.
        /// </summary>
        private int indexL { get; set; }

        /// <summary>
        /// Re-entrancy guard that CheckVisibleItems holds across its awaits.
        /// </summary>
        private bool imgLoading=false;

        /// <summary>
        /// Set when the last item's placeholder image was resolved; the next timer tick scrolls to
        /// the bottom because the resized image changes the list height.
        /// </summary>
        private bool imgScroll = false;


        /// <summary>
        /// DataContext is assigned before InitializeComponent so bindings resolve during XAML load.
        /// The paste handler is attached afterwards because txtVal exists only then.
        /// </summary>
        public Chat(string _OId, string _IsTestr, string _IsReturn, object _MainWin)
        {
            IsTestr = _IsTestr;
            myvm = new ChatViewModel(_OId, _IsReturn);
            myvm.myWindow = this;
            myvm.OId = _OId;
            myvm.IsMini = 0;
            switching = 0;
            first = 3;
            MainWin = _MainWin; 
            DataContext = myvm;
            InitializeComponent();

            //处理粘贴新发
            DataObject.AddPastingHandler(this.txtVal, new DataObjectPastingEventHandler(PastingEvent));
            // Refreshes the unread-alert count for this conversation in the owner's view model. A
            // PatientS owner is only swapped for its own Owner and gets no refresh.
            try
            {
                if (MainWin is PatientS)
                {
                    MainWin = (MainWin as PatientS).Owner; 
                }
                else if (myvm.UserType == "9")
                {
                    (((Main)MainWin).DataContext as MainViewModel).RefAlertNum(myvm.OId);
                }
                else
                {
                    (((MainM)MainWin).DataContext as MainMViewModel).RefAlertNum(myvm.OId);
                }
            }
            catch (Exception e)
            {
                // Any failure here, such as MainWin not being of the cast type, is caught and only
                // its message is kept in a local, so construction carries on.
                string error11 = e.Message;
            }
            // Generator status changes start the timer the first time containers exist.
            this.myList.ItemContainerGenerator.StatusChanged += OnItemContainerGenerated;
        }

        /// <summary>
        /// Vertical offset that OnWheel applies to txtVal, moved in steps of 20.
        /// </summary>
        public double offset;

        /// <summary>
        /// Last non-zero vertical offset of the message list, which is the reference for the scroll
        /// delta.
        /// </summary>
        private double _lastScrollOffset;

        /// <summary>
        /// Snapshot that OnSecond compares with _lastScrollOffset during settling; equal values on
        /// one tick mean scrolling has stopped.
        /// </summary>
        private double _tmpScrollOffset;
        /// <summary>
        /// 0 when no walk is pending. Otherwise it holds the offset that triggered the walk, or -1
        /// when the list reached the top; OnSecond clears it after dispatching.
        /// </summary>
        private double _checkAgain;
        /// <summary>
        /// Scroll distance summed since the last triggered walk; it is reset once its magnitude
        /// passes 95.
        /// </summary>
        private double _subscroll;

        /// <summary>
        /// True while OnSecond's dispatched walk is running; scroll triggers then set reDealing and
        /// skip starting the timer.
        /// </summary>
        private bool isDealing;
        /// <summary>
        /// Asks the running dispatch to repeat the walk because scrolling happened during it.
        /// </summary>
        private bool reDealing;

        /// <summary>
        /// Runs on every status change, but only the first ContainersGenerated with first == 3
        /// starts the timer. Setting first to 1 means OnSecond is subscribed only once.
        /// </summary>
        private void OnItemContainerGenerated(object sender, EventArgs e)
        {
           
            if (this.first == 3 && this.myList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                this.first = 1;
                t.Interval = 100;
                t.Elapsed += OnSecond;
                t.AutoReset = true;
                t.Enabled = true;
            }
        }

        /// <summary>
        /// Returns true only if the container at index i is realized, visible, has a non-zero size
        /// and its vertical span overlaps 0 to viewportHeight relative to the list. For example,
        /// with a viewport of 500, an item at Y = -80 with height 60 ends at -20 and is hidden,
        /// while one at Y = 480 is visible. Containers removed by virtualization give false.
        /// </summary>
        private async Task<bool> CheckVisibleItemi(int i,double viewportHeight)
        {
            if (myList.ItemContainerGenerator.ContainerFromIndex(i) is ListBoxItem itemContainer)
            {
                if (itemContainer.IsVisible && itemContainer.ActualWidth > 0 && itemContainer.ActualHeight > 0)
                {
                    bool isVisible = false;
                    Point itemPosition = itemContainer.TranslatePoint(new Point(0, 0), myList);
                    if (itemPosition.Y + itemContainer.ActualHeight < 0 || itemPosition.Y > viewportHeight)
                        isVisible = false; // 条目不可见
                    else
                        isVisible = true; // 条目可见
                    return isVisible;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks one index for a walk. A visible item fills one bound of indexS/indexL, and later
        /// visible items move the other bound. The first invisible item after a visible run sets
        /// indexF so the walk stops. A visible item still showing the placeholder image is also
        /// resolved here. The result is always an empty string.
        /// </summary>
        private async Task<string> CheckVisibleItemd(bool isUp, int i, double viewportHeight)
        {
            // An index past the end, such as the Count used as an upward start, is skipped.
            if (i >= myList.Items.Count) return "";
            var item = myList.Items[i];
            if (await CheckVisibleItemi(i, viewportHeight))
            {
                if (isUp)
                {
                    // Walking upward visits higher indices first, so the first visible item
                    // becomes the last bound and later ones push indexS down.
                    if (indexL == 0) indexL = i;
                    else indexS = i;
                }
                else
                {
                    // Walking downward, the first visible item becomes the start bound and later
                    // ones move indexL up.
                    if (indexS == 0) indexS = i;
                    else indexL = i;
                }
                //处理长图片
                if ((item as ChatInfo).contentPath == "../images/ref.png")
                {
                    var containerLast = myList.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                    var imageControl = FunctionHelp.FindVisualChild<Image>(containerLast);
                    // Acts only when an Image is found inside the container and its Tag text is
                    // non-empty.
                    if (imageControl != null &&  imageControl.Tag.ToString()!="")
                    {
                        var uri = (item as ChatInfo).content;
                        // Replacing contentPath with the URL marks the item as resolved, so a
                        // later walk does not fetch its width again.
                        int w = await FunctionHelp.GetNetworkImageWidthAsync(uri);
                        (item as ChatInfo).contentPath = uri;
                        // Sizing rule: with MaxWidth 400, a 300-pixel image gets Width 300 at
                        // natural size, and a 1200-pixel image gets Width 400, scaled with
                        // Uniform.
                        if (w < imageControl.MaxWidth)
                        {
                            imageControl.Width = w;
                            imageControl.Stretch = Stretch.None;
                        }
                        else
                        {
                            imageControl.Width = imageControl.MaxWidth;
                            imageControl.Stretch = Stretch.Uniform;
                        }
                        // When the last item's image was resolved, OnSecond is asked to scroll to
                        // the bottom again.
                        if (!imgScroll&&((indexL==myList.Items.Count-1)))
                        {
                            imgScroll = true;
                        }
                    }
                }
            }
            else
            {
                // Invisible after a visible run was already recorded in this direction means the
                // run has ended.
                if ((isUp && indexL != 0)||(!isUp && indexS != 0))
                {
                    indexF = 1;
                }
            }
            return "";
        }

        /// <summary>
        /// Finds the visible range and resolves placeholder images in it. It returns at once while
        /// another call is still awaiting, and also when no ScrollViewer is found.
        /// </summary>
        private async void CheckVisibleItems(bool isUp)
        {
            if (imgLoading) return;
            var fc = myList.ItemContainerGenerator;
            if (fc == null) return;
            var scrollViewer = FunctionHelp.FindChildOfType<ScrollViewer>(myList); ;
            if (scrollViewer == null) return;
            imgLoading = true;
            indexF = 0;
            // 获取视图的高度和宽度
            double viewportHeight = myList.ActualHeight;


            int i;
            int j;var isv = false;
            // For a downward call when not at the top, the walk runs upward unless the previous
            // upper bound is still visible. If neither previous bound is visible, the upper bound
            // is reset to the last item so the upward walk starts from the bottom.
            if (!isUp && scrollViewer.VerticalOffset > 0)
            {
                isv = await CheckVisibleItemi(indexL, viewportHeight);
                if (!isv)
                {
                    if (!await CheckVisibleItemi(indexS, viewportHeight))
                    {
                        indexL = myList.Items.Count - 1;
                    }
                }
                isUp = !isv;
            }
            if (isUp)
            {
                // An unset upper bound starts from Count, one past the end, which
                // CheckVisibleItemd skips. Both bounds are cleared so the walk records them again.
                i = indexL;if (i == 0) i = myList.Items.Count;
                indexL= 0;
                indexS= 0;
                for (j = i; j >=0; j--)
                {
                    if (indexF == 1)
                        break;
                    await CheckVisibleItemi(indexL, viewportHeight);
                    await CheckVisibleItemd(isUp, j, viewportHeight);
                    if (indexF == 1)
                        break;
                }
            }
            else
            {
                // A downward walk starts at the previous lower bound. For example, with 50 items
                // and indexS 40, it checks 40 to 49, stopping early once the visible run ends.
                i= indexS;
                indexS = 0;
                indexL = myList.Items.Count;
                for (j = i; j < myList.Items.Count; j++)
                {
                    if (indexF == 1)
                    break;
                    await CheckVisibleItemd(isUp, j, viewportHeight);
                    if (indexF == 1)
                        break;
                }
            }
            // Released only after every awaited check has finished.
            imgLoading = false;
        }

        /// <summary>
        /// 切换模式
        /// </summary>
        /// <param name="granted"></param>
        public void SetGranted(int granted)
        {
        }

        /// <summary>
        /// 刷新最近通知
        /// </summary>
        public void RefAlertMsg(string _title, string _time)
        {
            // Marshalled to the UI thread, so callers on other threads can use it. The title and
            // time go to the owner's view model for this conversation, and any failure is logged
            // under "Chat".
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    if (myvm.UserType == "9")
                    {
                        (((Main)MainWin).DataContext as MainViewModel).RefAlertMsg(myvm.OId, _title, _time);
                    }
                    else
                    {
                        (((MainM)MainWin).DataContext as MainMViewModel).RefAlertMsg(myvm.OId, _title, _time);
                    }
                }
                catch (Exception e)
                {
                    FunctionHelp.Log("Chat", "RefAlertMsg:" + e.Message);
                }
            }));
        }

        /// <summary>
        /// Sets the owner's RefLeft to 2 and makes it reset its chat list, on the UI thread.
        /// </summary>
        public void RefAlertMsgM()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (myvm.UserType == "9")
                {
                    Main mainWindow = (Main)MainWin;
                    (mainWindow.DataContext as MainViewModel).RefLeft = 2;
                    mainWindow.ResetChatInfor();
                }
                else
                {
                    ((MainM)MainWin).RefLeft = 2;
                    ((MainM)MainWin).ResetChatInfor();
                }
            }));
        }

        /// <summary>
        /// 刷新最近通知
        /// </summary>
        public void resetMark()
        {
            // Only a Main owner, used when UserType is "9", has its mark reset.
            if (myvm.UserType == "9")
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    ((Main)MainWin).resetMark();
                }));
            }
        }

        /// <summary>
        /// Encodes the WPF image as BMP into memory and builds a GDI+ Bitmap from that stream.
        /// </summary>
        private Bitmap ToBitmap(BitmapSource source)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                return new Bitmap(stream);
            }
        }
        /// <summary>
        /// Copies the bitmap, encodes it as PNG and loads it with OnLoad caching, so the pixels are
        /// read before the stream is disposed. Freeze makes the result usable from other threads.
        /// </summary>
        public BitmapImage ToBitmapImage(Bitmap ImageOriginal)
        {
            Bitmap ImageNew = new Bitmap(ImageOriginal);

            BitmapImage OutPutIamge = new BitmapImage();
            using (MemoryStream MStream = new MemoryStream())
            {
                ImageNew.Save(MStream, System.Drawing.Imaging.ImageFormat.Png);

                OutPutIamge.BeginInit();
                OutPutIamge.StreamSource = MStream;
                OutPutIamge.CacheOption = BitmapCacheOption.OnLoad;
                OutPutIamge.EndInit();
                OutPutIamge.Freeze();
            };
            return OutPutIamge;
        }

        // 粘贴事件处理方法
        private void PastingEvent(object sender, DataObjectPastingEventArgs e)
        {
            // Handles only pastes whose clipboard contains a DIB, and leaves text pastes to the
            // text box. The image is copied into a 32bpp ARGB bitmap and uploaded through the view
            // model. CancelCommand stops the image from also being inserted into txtVal.
            IDataObject data = Clipboard.GetDataObject();
            var cc = data.GetFormats(); 
            if (data.GetFormats().Contains(DataFormats.Dib))
            {
                BitmapSource image = Clipboard.GetImage();
                Bitmap bitmap = new Bitmap(image.PixelWidth, image.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                System.Drawing.Imaging.BitmapData data2 = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                // Int32Rect.Empty copies the whole image into the locked buffer of Height × Stride
                // bytes; for example, a 100×50 image has stride 400 and 20000 bytes.
                image.CopyPixels(Int32Rect.Empty, data2.Scan0, data2.Height * data2.Stride, data2.Stride);
                bitmap.UnlockBits(data2);
                var par = new ExCommandParameter();
                par.Sender = sender as DependencyObject;
                par.EventArgs = e;
                par.Parameter = bitmap;
                myvm.UpFile(par);
                e.CancelCommand();
            }
        }
        #region 消息按钮时间
        /// <summary>
        /// Opens the quick-phrase popup.
        /// </summary>
        private void PopComm_Click(object sender, RoutedEventArgs e)
        {
            PopComm.IsOpen = true;
        }

        /// <summary>
        /// Opens the contact popup used for @-mentions.
        /// </summary>
        private void PopLxr_Click(object sender, RoutedEventArgs e)
        {
            PopLxr.IsOpen = true;
        }

        /// <summary>
        /// Opens the emoji popup.
        /// </summary>
        private void PopFace_Click(object sender, RoutedEventArgs e)
        {
            PopFace.IsOpen = true;
        }

        /// <summary>
        /// Sends the quick phrase stored in the clicked button's Tag.
        /// </summary>
        private void SetMsg(object sender, RoutedEventArgs e)
        {
            var par = new ExCommandParameter();
            par.Sender = sender as DependencyObject;
            par.EventArgs = e;
            par.Parameter = (sender as System.Windows.Controls.Button).Tag.ToString();
            myvm.CommSend(par);
        }

        /// <summary>
        /// Sends the emoji stored in the clicked button's Tag.
        /// </summary>
        private void SetFace(object sender, RoutedEventArgs e)
        {
            var par = new ExCommandParameter();
            par.Sender = sender as DependencyObject;
            par.EventArgs = e;
            par.Parameter = (sender as System.Windows.Controls.Button).Tag.ToString();
            myvm.FaceSend(par);
        }

        /// <summary>
        /// Appends "@" plus the contact name to the rich text box. The mention type is taken from
        /// the button's TabIndex and the target id from its CommandParameter.
        /// </summary>
        private void SetLxr(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            if (button.Tag != null)
            {
                myvm.SetRich(txtVal, myvm.GetRich(txtVal) + "@" + button.Tag.ToString());
            }
            myvm.AtType = button.TabIndex.ToString();
            myvm.AtId = button.CommandParameter.ToString();
            PopLxr.IsOpen = false;
        }
        #endregion
        
        /// <summary>
        /// Keeps the end of the input box in view as text changes.
        /// </summary>
        private void ScrollToB(object sender, TextChangedEventArgs e)
        {
            txtVal.ScrollToEnd();
        }

        /// <summary>
        /// 查看详情
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void showInfo(object sender, RoutedEventArgs e)
        {
            // Closes any open order-detail windows, then opens the detail window that fits the
            // user type.
            FunctionHelp.CloseOpen("OrderDetailPg");
            FunctionHelp.CloseOpen("OrderTDetailPg");
            FunctionHelp.CloseOpen("OrderRDetailPg");
            object _mwMain = null;
            // Tells OnExit2 to pass 1 to Main.resetChatW.
            switching = 1;
           
            if (myvm.UserType == "9")
            {
                _mwMain = FunctionHelp.showOrderDRT(myvm.OId, myvm.DetailType, "0", MainWin, myvm.IsReturn, IsTestr);
            }
            else
            {
                _mwMain = FunctionHelp.showOrderDRTC(myvm.OId, myvm.DetailType, MainWin, myvm.IsReturn, IsTestr);
            }
            // A MainM owner becomes the parent for the detail window, and its PatientOpen is 2
            // while this chat closes and 1 afterwards.
            if (MainWin is MainM)
            {
                sender = MainWin;
                (MainWin as MainM).PatientOpen = 2;
            }
            FunctionHelp.showInfo2(_mwMain, sender);
             this.Close();
            if (MainWin is MainM)
            {
                (MainWin as MainM).PatientOpen = 1;
            }
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            // "0" marks the conversation as closed, so a later refMsg adopts the id it is given.
            myvm.OId = "0";
            CloseDeal();
        }

        #region 关闭处置
        public void CloseDeal()
        {
            // Only a Main owner is told the chat window is gone, with 0.
            if(MainWin is Main)
            {
                ((Main)MainWin).resetChatW(0);
            }
            this.Close();
        }
        #endregion

        /// <summary>
        /// 查看大图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Left click only. In download mode, the parent Grid's Tag toggles between "1"
            // (selected) and "0", and the image path is added to or removed from DownUrls.
            // Otherwise a preview window opens. Handled stops the click from bubbling.
            if (e.ChangedButton == MouseButton.Left)
            {
                Image img = sender as Image;
                var detailpath = img.Tag.ToString();
                if (myvm.Downing == 1)
                {
                    Grid gd = ControlsSearchHelper.GetParentObject<Grid>(img);
                    string selec = gd.Tag.ToString();
                    if (selec == "1")
                        DownUrls.Remove(detailpath);
                    else 
                        DownUrls.Add(detailpath);
                    gd.Tag = selec == "1" ? "0" : "1";
                }
                else
                {
                    FunctionHelp.CloseOpen("ImagePrevPg");
                    FunctionHelp.showInfo2(new ImagePrev(detailpath), MainWin);
                }
                e.Handled = true;
            }
        }

        //move拖拽
        private void window_MouseMove(object sender, MouseEventArgs e)
        {
            // Lets the borderless window be dragged while the left button is held.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Shows the first button inside the hovered element by giving it a width of 16.
        /// </summary>
        private void showDel(object sender, MouseEventArgs e)
        {
            List<Button> images = ControlsSearchHelper.GetChildObjects<Button>(sender as DependencyObject);
            if (images.Count > 0)
            {
                images[0].Width = 16;
            }
        }

        /// <summary>
        /// Hides that button again by setting its width to 0.
        /// </summary>
        private void hideDel(object sender, MouseEventArgs e)
        {
            List<Button> images = ControlsSearchHelper.GetChildObjects<Button>(sender as DependencyObject);
            if (images.Count > 0)
            {
                images[0].Width = 0;
            }
        }

        /// <summary>
        /// Two-state toggle. The first click enters selection mode. The second click downloads the
        /// selected images into a new folder named from the patient name and time, zips that
        /// folder, and leaves the mode. For example, name X at 14:30:05 gives folder X143005 and
        /// zip 在线沟通-X(143005).zip beside it.
        /// </summary>
        private void BeginDown(object sender, RoutedEventArgs e)
        {
            
            if (myvm.Downing == 0)
            {
                myvm.Downing = 1;
                (sender as Button).Opacity = 0.5;
                (sender as Button).ToolTip = "开始下载";
            }
            else
            {
                if (DownUrls.Count > 0)
                {
                    string posttime = DateTime.Now.ToString("HHmmss");
                    string downP = FunctionHelp.DownGet(myvm.PatientName + posttime);
                    // An empty path returns early, which keeps download mode and the current
                    // selection.
                    if (downP == "") return;
                    if (!Directory.Exists(downP))
                    {
                        Directory.CreateDirectory(downP);
                    }
                    FunctionHelp.showWait(this,"开始批量下载");
                    foreach (string path in DownUrls)
                    {
                        // Each file is saved under the last "/" segment of its URL.
                        ArrayList p = FunctionHelp.f_split(path, @"/");
                        DownloadFile.Download(path, downP + "\\" + p[p.Count - 1]);
                    }
                    FunctionHelp.hideWait(this);
                    var fileName = "在线沟通-" + myvm.PatientName + "(" + posttime + ")" + ".zip";
                    // Swapping the folder name for the zip name puts the archive next to the
                    // folder.
                    var path1= downP.Replace(myvm.PatientName + posttime, fileName);
                    FunctionHelp.ZipFolder(downP, path1);
                }
                
                myvm.Downing = 0;
                (sender as Button).Opacity = 1;
                (sender as Button).ToolTip = "批量下载";
            }
            DownUrls = new List<string>();
        }

        /// <summary>
        /// Shows the play button again in the Grid that holds the finished video.
        /// </summary>
        private void mediaEnded(object sender, RoutedEventArgs e)
        {
            (ControlsSearchHelper.GetChildObject<Button>(ControlsSearchHelper.GetParentObject<Grid>(sender as DependencyObject))).Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rewinds and plays the video in the same Grid, and hides the play button while it runs.
        /// </summary>
        private void PlayVideo(object sender, RoutedEventArgs e)
        {
            MediaElement mediaElement = ControlsSearchHelper.GetChildObject<MediaElement>(ControlsSearchHelper.GetParentObject<Grid>(sender as DependencyObject));
            mediaElement.Position = TimeSpan.Zero;
            mediaElement.Play();
            (sender as Button).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 撤回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRevoke(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the message id; nothing happens without one or if the
            // confirmation is declined.
            if((sender as Button).Tag == null) { return; }
           

            string msgid = (sender as Button).Tag.ToString();
            if (FunctionHelp.showConfirm("确定要撤回该消息吗?", this) == true)
            {
                myvm.RetractMsg(null,msgid);
            }
        }

        /// <summary>
        /// 刷新消息
        /// </summary>
        /// <param name="oid"></param>
        public void refMsg(string oid)
        {
            // A closed conversation (OId "0") takes the given id and drops pending new messages
            // before fetching.
            if (myvm.OId == "0")
            {

                myvm.OId = oid;
                myvm.MessagesNew = new ChatInfo[0];
            }
            myvm.GetMessage();
        }

        private void OnExit2(object sender, RoutedEventArgs e)
        {
            // Saves any unsaved new messages with the view model's start time, clears them, then
            // tells the owner the chat closed. A Main owner also receives the switching flag.
            if (myvm.MessagesNew.Length != 0)
            {
                FunctionHelp.SetChat(myvm.OId, myvm.startTime, myvm.MessagesNew);
            }
            myvm.MessagesNew = new ChatInfo[0];
            try
            {
                if (myvm.UserType == "9")
                {
                    (MainWin as Main).resetChatW(switching);
                }
                else
                {
                    (MainWin as MainM).resetChatW();
                }
            }
            catch { }
        }

        /// <summary>
        /// 滚轮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls the input box 20 units per wheel notch. Up only applies when at least 20
            // remain, so the offset never goes negative; for example, 30 becomes 10 and then stays
            // 10. Down has no upper cap.
            if (e.Delta > 0)
            {
                // 处理向上滚动事件
                if (offset >= 20)
                {
                    offset = offset - 20;
                }
            }
            else
            {
                offset = offset + 20;
                // 处理向下滚动事件
            }
            this.txtVal.ScrollToVerticalOffset(offset);
        }

        /// <summary>
        /// 跳转外连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnHref(object sender, RoutedEventArgs e)
        {
            string path = (sender as System.Windows.Controls.Button).Tag.ToString();
            if (FunctionHelp.showConfirmRed("直接打开该链接吗?" ,new string[] { "直接打开", "下载" }, this) == true)
            {
                FunctionHelp.showInfo2(new ReadHttp(path, ""), this);
            }
            else
            {
                myvm.OnDown(this, path);
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            try
            {
                // Non-"9" users get a 730-high window. A load error from the view model is shown
                // and the window closes.
                if (myvm.UserType != "9")
                {
                    this.Height = 730;
                }
                if (myvm.ErrMsg != "")
                {
                    FunctionHelp.ShowMsgBox(myvm.ErrMsg, 2);
                    this.Close();
                }
            }
            catch { }
            FunctionHelp.SetCenter(this);
        }

        /// <summary>
        /// 打开沟通
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onDblClick(object sender, MouseButtonEventArgs e)
        {
            // The button's Tag holds the other user's id, which is combined with the current
            // user's id to get the conversation id. An open MsgPg window is reused; otherwise a
            // MsgM opens with the button's ToolTip text.
            string toUserId = (sender as System.Windows.Controls.Button).Tag.ToString();
            Dispatcher.BeginInvoke(new Action(() => {
                var win = FunctionHelp.FindWin("MsgPg");
                if (win != null)
                {
                    string oid = FunctionHelp.GetOId(int.Parse(toUserId), int.Parse(LoginInfo.CurrentUser.id));
                    (win as MsgOne).ResetMsgInfor(oid);
                }
                else
                {
                    FunctionHelp.showInfo2(new MsgM(FunctionHelp.GetOId(int.Parse(toUserId), int.Parse(LoginInfo.CurrentUser.id)), (sender as System.Windows.Controls.Button).ToolTip.ToString(), this), this);
                }
            }));
        }

        /// <summary>
        /// 清空聊天
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearChat(object sender, RoutedEventArgs e)
        {
            // Deletes the stored chat, then clears startTime and sets chatType to "0" before
            // reloading, so the fetch starts fresh.
            FunctionHelp.DelChat(myvm.OId);
            myvm.startTime = "";
            myvm.chatType = "0";
            myvm.GetMessage();
            FunctionHelp.ShowMsgBox("已成功清除！", 2);
        }

        /// <summary>
        /// 视频下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownVideo(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the video URL to download.
            Button bt = sender as Button;
            myvm.OnDown(bt, bt.Tag.ToString());
        }

        private void OnConsult(object sender, RoutedEventArgs e)
        {
            // Without a consultation token, one is created. With a token, an open RemoteMeetPg
            // window is brought forward, or a new one is built with ServerE from
            // AutoUpdater.config.
            if (string.IsNullOrEmpty(myvm.ConsultToken))
            {
                myvm.CreateConsult();
            }
            else
            {
                var remoteMeet = FunctionHelp.FindWin("RemoteMeetPg");
                if (remoteMeet != null)
                {
                    FunctionHelp.ActivateOpen("RemoteMeetPg");
                }
                else
                {
                    var config = Config.LoadConfig(AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");  
                    FunctionHelp.showInfo2(new RemoteMeet(myvm.UserId, myvm.UserName, config.ServerE, myvm.ConsultToken, FunctionHelp.GenerateVerifiedNumber()),FunctionHelp.GetWindow(this));
                }
            }
        }

        /// <summary>
        /// Sends the fixed acknowledgement reply through the same path as quick phrases.
        /// </summary>
        private void Response(object sender, RoutedEventArgs e)
        {
            var par = new ExCommandParameter();
            par.Sender = sender as DependencyObject;
            par.EventArgs = e;
            par.Parameter = "已知悉";
            myvm.CommSend(par);
        }

        /// <summary>
        /// Queues a visibility walk once the scroll distance passes 95 units, for example three
        /// steps of 40 from offset 1000 add up to 120. Reaching the top always queues one with
        /// _checkAgain set to -1. While a walk is running, reDealing is set instead of starting the
        /// timer.
        /// </summary>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // 获取当前滚动偏移量
            var offset = e.VerticalOffset;
            if (this.first > 0)
                return;
            double step = e.VerticalOffset - _lastScrollOffset;
            _subscroll += step;
            if (offset != 0 && Math.Abs(_subscroll) > 95)
            {
                this._subscroll = 0;
                if (this.first > 0)
                    return;
                if (this._checkAgain == 0)
                {
                    this._checkAgain = this._lastScrollOffset;
                    if (this.isDealing)
                    {
                        this.reDealing = true;
                        return;
                    }
                    this.t.Start();
                }
            }
            // 更新上一次滚动偏移量
            if(offset !=0)this._lastScrollOffset = offset;
            if (this.first==0 && offset == 0)
            {
                this._checkAgain = -1;
                if (this.isDealing)
                {
                    this.reDealing = true;
                    return;
                }
                this.t.Start();
            }

        }

        /// <summary>
        /// Runs on a timer thread. After settling (first == 0), it stops the timer and runs the
        /// walk on the UI thread, repeating it while reDealing is set. Before that, two ticks with
        /// the same offset end settling and scroll to the last message.
        /// </summary>
        private void OnSecond(object source, ElapsedEventArgs e)
        {
            if (this.first == 0)
            {
                t.Stop();
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.isDealing = true;
                    CheckVisibleItems(false);
                    while (this.reDealing)
                    {
                        this.isDealing = true;
                        CheckVisibleItems(false);
                        // Later timer ticks run every 1000 ms once a repeat has happened.
                        t.Interval = 1000;
                        this.reDealing = false;
                    }
                    this.isDealing = false;
                    this._checkAgain = 0;
                }));
            }
            else
            {
                if (this._tmpScrollOffset == this._lastScrollOffset)
                {
                    t.Stop();
                    if (this.first != 0)
                    {
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            this.first = 0;
                            if (myList.Items.Count > 0)
                                this.myList.ScrollIntoView(this.myList.Items[myList.Items.Count - 1]);
                            // Restarting the timer with first now 0 makes the next tick run the
                            // first visibility walk.
                            t.Start();
                        }));
                    }


                }
                else
                {
                    // The offset is still changing, so it is kept for comparison on the next tick.
                    this._tmpScrollOffset = this._lastScrollOffset;
                }
            }
            // Scrolls to the bottom again after the last item's image was resized.
            if (this.imgScroll)
            {
                this.imgScroll = false;
                Dispatcher.InvokeAsync(async () => {
                    this.myList.ScrollIntoView(this.myList.Items[myList.Items.Count - 1]);
                });
            }
        }

    }

}
