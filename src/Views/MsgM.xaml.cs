/*
 * Drives a chat window whose MsgMViewModel is created from a message id and a full name.
 * Recent-contact items (UserIMsg) are found in the visual tree and their InitMsg events are
 * re-bound. This happens whenever RecentMsgM changes, and also through a 100 ms one-shot timer
 * chain (beginOnce to theout) that retries until items exist. Clicking a contact reloads the view
 * model, deducts that contact's unread count from the total and asks the main window to refresh.
 * The window also turns pasted images into uploads and batch-downloads selected images into a zip.
 * It plays videos, revokes messages and inserts emoji, and it queues loaded images so that dealPic
 * can switch wide ones to uniform stretch.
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
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Image = System.Windows.Controls.Image;

namespace PelroLor.Views;

/// <summary>
/// MsgM.xaml 的交互逻辑
/// </summary>
public partial class MsgM
{
    /// <summary>是否首次点开消息界面</summary>
    private int IsFirst
    {
        // Starts at 1. The first completed theout pass only clears it, and later passes also ask
        // the main window to reload its recent list.
        get;
        set;
    }

    private MsgMViewModel myvm;
    /// <summary>
    /// This is only used when it is a MainM, since every refresh call checks the type first.
    /// </summary>
    public object MainWin;
    /// <summary>
    /// Null until BeginDown first runs. BeginDown ends by assigning a new list, so each selection
    /// mode starts empty.
    /// </summary>
    public List<string> DownUrls;
    private string OrderEnter;
    /// <summary>
    /// Filled from InitMsgM on the first theout pass and reused for every unsubscribe/subscribe
    /// pair.
    /// </summary>
    private UserIMsg.InitMsgDelegate mybind;

    /// <summary>
    /// A queue of loaded Image controls waiting for a width check in dealPic, with the head at
    /// index 0.
    /// </summary>
    ArrayList myarr = new();

    /// <summary>点击时控制器，用于定时器</summary>
    private int beginOnceNum;

    /// <summary>
    /// The DataContext is set before InitializeComponent, so bindings see the view model on
    /// creation.
    /// </summary>
    public MsgM(string _MId, string _FullName, object _MainWin)
    {
        IsFirst = 1;
        MainWin = _MainWin;
        myvm = new MsgMViewModel(_MId, _FullName);
        myvm.mywin = this;
        DataContext = myvm;
        //最近联系人每次刷新后重新绑定点击
        myvm.PropertyChanged += (s, e) =>
        {
            // Only refreshes of the recent-contact list need re-binding, so other property changes
            // are ignored.
            if (e.PropertyName != nameof(myvm.RecentMsgM)) return;
            // Background priority runs this after pending layout, so the new UserIMsg items are
            // already in the visual tree.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                foreach (UserIMsg myitem in ControlsSearchHelper.GetChildObjects<UserIMsg>(this, ""))
                {
                    // Removing before adding keeps one subscription per item when the same item
                    // survives several refreshes.
                    myitem.InitMsg -= InitMsgM;
                    myitem.InitMsg += InitMsgM;
                }
            }));
        };

        InitializeComponent();

        //设置粘贴事件
        DataObject.AddPastingHandler(txtVal, PastingEvent);
    }

    /// <summary>
    /// lxr点击时触发
    /// </summary>
    private void InitMsgM(string mid, string username)
    {
        myvm.MId = mid;
        myvm.initVM(mid, username);

        // Any other open tab is switched back to the first one, in both the control and the view
        // model.
        if (myvm.TabIndex != 0)
        {
            mytba.SelectedIndex = 0;
            myvm.TabIndex = 0;
        }

        //处理最近联系人消息数
        var recentModel = ImTools.ArrayTools.FindFirst(myvm.RecentMsgM,item=>item.user.id==myvm.ToUserId);

        // A contact that is not on the loaded recent page leaves the counts untouched.
        if (recentModel == null)return;

        if (!string.IsNullOrEmpty(recentModel.read))
        {
            // For example, MsgMNum "7" and read "3" give "4". Both strings must parse as integers.
            myvm.MsgMNum = (int.Parse(myvm.MsgMNum) - int.Parse(recentModel.read)).ToString();
        }

        // Zeroing it makes a second click on the same contact subtract nothing.
        recentModel.read = "0";

        if (MainWin is MainM mainM)
        {
            (mainM.DataContext as MainMViewModel).GetRecent();
        }
    }


    /// <summary>
    /// 更新最近联系人窗口消息数
    /// </summary>
    public void RefAlertMsgM(string title, string time)
    {
        // Send priority runs this ahead of other queued UI work, so the list reflects the new
        // message quickly.
        this.Dispatcher.BeginInvoke(priority: System.Windows.Threading.DispatcherPriority.Send,
            method: new ThreadStart(() =>
            {
                var myitems = ControlsSearchHelper.GetChildObjects<UserIMsg>(this,"");

                // Items are matched by OffId against the current conversation's user id.
                var my = myitems.Find(item => item.OffId.ToString() == myvm.ToUserId);

                if (my != null)
                {
                    my.MsgNum = "0";
                    if (title != "")
                    {
                        // Titles containing "http" are shown as the fixed non-text label instead
                        // of the raw link.
                        my.Title = title.IndexOf("http") >= 0 ? "非文字资料":title;
                    }
                    if (time != "")
                    {
                        my.Time = time;
                    }
                }
                else
                {
                    // When the contact is missing, the recent list is reloaded from its first
                    // page.
                    myvm.CurPageR = 1;
                    myvm.GetRecent();
                }
            }));

        // This runs on the caller's thread right away, not inside the dispatched block, so the
        // main window may update first.
        if (MainWin is MainM win)
        {
            win.RefAlertMsgM(myvm.ToUserId,title,time);
        }

    }

    /// <summary>
    /// This is the Elapsed handler of a one-shot System.Timers.Timer. It runs on a pool thread, so
    /// all control access is sent to the Dispatcher.
    /// </summary>
    public void theout(object source, System.Timers.ElapsedEventArgs e)
    {
        if (mybind == null)
        {
            mybind = InitMsgM;
        }

        this.Dispatcher.BeginInvoke(priority: System.Windows.Threading.DispatcherPriority.Send, method: new ThreadStart(async () =>
        {
            var my = ControlsSearchHelper.GetChildObjects<UserIMsg>(this, "");

            try
            {
                // If no items exist yet, another 100 ms timer is scheduled, up to 30 times (about
                // 3 seconds). OnLoad and ResetMsgInfor reset the counter.
                if (beginOnceNum < 30 && my.Count == 0)
                {
                    beginOnceNum += 1;
                    beginOnce();
                    return;
                }

                foreach (UserIMsg myitem in my)
                {
                    myitem.InitMsg -= mybind;
                    myitem.InitMsg += mybind;
                }
            }
            catch (Exception exception)
            {
                var msg = exception.Message;
            }

            // The refresh is only reached after items are bound or retries run out, because
            // retries return early above.
            if (IsFirst == 0)
            {
                if (MainWin is MainM win)
                {
                    (win.DataContext as MainMViewModel).GetRecent();
                }
            }
            else
            {
                IsFirst = 0;
            }

        }
        ));
            
    }

    /// <summary>
    /// Converts WPF pixels to a GDI+ Bitmap by encoding them as BMP into memory and decoding that
    /// stream.
    /// </summary>
    private Bitmap ToBitmap(BitmapSource source)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            encoder.Save(stream);
            Bitmap bitmap = new Bitmap(stream);
            return bitmap;
        }
    }

    /// <summary>
    /// Copies the bitmap, saves it as PNG and loads it with OnLoad caching so the stream can be
    /// disposed. Freeze lets the result be used from other threads.
    /// </summary>
    public BitmapImage ToBitmapImage(System.Drawing.Bitmap ImageOriginal)
    {
        System.Drawing.Bitmap BImageOriginal = new System.Drawing.Bitmap(ImageOriginal);
        System.Windows.Media.Imaging.BitmapImage BitmapImageThumb = new System.Windows.Media.Imaging.BitmapImage();
        using (System.IO.MemoryStream MStream = new System.IO.MemoryStream()) //创建一个内存流空间
        {
            BImageOriginal.Save(MStream, System.Drawing.Imaging.ImageFormat.Png);
            BitmapImageThumb.BeginInit();
            BitmapImageThumb.StreamSource = MStream; //指定文件流为数据流源
            BitmapImageThumb.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad; //表示加载图像后即刻释放图像源文件
            BitmapImageThumb.EndInit();
            BitmapImageThumb.Freeze();
        }
        return BitmapImageThumb;
    }


    /// <summary>
    /// 重写粘贴
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PastingEvent(object sender, DataObjectPastingEventArgs e)
    {
        // Reads the system clipboard directly rather than the pasting event's data object.
        var data = Clipboard.GetDataObject();
        data.GetFormats();

        //对粘贴对象是否属于图片，进行判断
        if (data.GetFormats().Contains(DataFormats.Dib))
        {
            // Only bitmap (DIB) content is intercepted, and any other paste goes into the text box
            // normally.
            var obj = Clipboard.GetImage();

            // This is a 32bpp premultiplied ARGB buffer. For example, a 100×50 image has a
            // 400-byte stride and 20000 bytes are copied.
            Bitmap pastebmp = new Bitmap(obj.PixelWidth, obj.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.BitmapData data2 = pastebmp.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, pastebmp.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            obj.CopyPixels(Int32Rect.Empty, data2.Scan0, data2.Height * data2.Stride, data2.Stride);
            pastebmp.UnlockBits(data2);

            var onepara = new ExCommandParameter();
            onepara.Sender = sender as DependencyObject;
            onepara.EventArgs = e;
            onepara.Parameter = pastebmp;

            //这次粘贴，就是上传文件
            myvm.UpFile(onepara);

            // Cancelling keeps the paste from also inserting anything into txtVal.
            e.CancelCommand();
        }
    }
        
    

    private void ScrollToB(object sender, TextChangedEventArgs e)
    {
        txtVal.ScrollToEnd();
    }

    private void OnExit(object sender, RoutedEventArgs e)
    {
        Close();
    }



    /// <summary>
    /// 下载图片
    /// </summary>
    private void Image_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Only the left button selects or previews.
        if (e.ChangedButton != MouseButton.Left)
        {
            return;
        }

        var image = sender as Image;
        var url = image.Source.ToString();

        // In download mode, the parent Grid's Tag toggles between "1" (selected) and "0", and the
        // URL is added or removed to match. Otherwise a preview opens.
        if (myvm.Downing == 1)
        {
            var grid = ControlsSearchHelper.GetParentObject<Grid>(image, "");
            var tag = grid.Tag.ToString();
            if (tag == "1")
            {
                DownUrls.Remove(url);
            }
            else
            {
                DownUrls.Add(url);
            }
            grid.Tag = tag == "1" ? "0" : "1";
        }
        else
        {
            FunctionHelp.CloseOpen("ImagePrevPg");

            FunctionHelp.showInfo2(new ImagePrev(url), this.MainWin);
        }

        // Marking the event handled stops it from routing further up the tree.
        e.Handled = true;

    }

    private void window_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            this.DragMove();
        }
    }

    /// <summary>显示缩回</summary>
    private void showDel(object sender, MouseEventArgs e)
    {
        // Hovering reveals the first Button inside the sender by giving it width 16, and hideDel
        // collapses it back to 0.
        var imgs = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");

        if (imgs.Count > 0)
        {
            imgs[0].Width = 16;
        }
    }

    /// <summary>显示缩回</summary>
    private void hideDel(object sender, MouseEventArgs e)
    {
        var imgs = ControlsSearchHelper.GetChildObjects<Button>((DependencyObject)sender, "");

        if (imgs.Count > 0)
        {
            imgs[0].Width = 0;
        }
    }

    /// <summary>
    /// The first press enters selection mode. The second press downloads the selected URLs into a
    /// timestamped folder, zips it and leaves the mode.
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
                // For example, 14:05:09 gives "140509", which is appended to FullName for the
                // folder name.
                var st = DateTime.Now.ToString("HHmmss");
                var cachePath = FunctionHelp.DownGet(this.myvm.FullName + st);
                // An empty path returns here, so the window stays in download mode and keeps the
                // selection.
                if (cachePath == "") return;
                if (!Directory.Exists(cachePath))
                {
                    Directory.CreateDirectory(cachePath);
                }

                FunctionHelp.showWait(this, "开始批量下载");
                foreach (var url in DownUrls)
                {
                    // The file name is the last "/" segment, so ".../a/b.png" saves as "b.png".
                    ArrayList resArray = FunctionHelp.f_split(url, "/");

                    Utils.DownloadFile.Download(url, cachePath + @"\" + resArray[resArray.Count - 1]);
                }
                FunctionHelp.hideWait(this, "");

                var fileName = "在线沟通-" + this.myvm.FullName+ "(" + st + ").zip";
                // The folder name is replaced by the zip name, so the archive sits next to the
                // folder.
                var pathReal = cachePath.Replace(this.myvm.FullName + st, fileName);

                FunctionHelp.ZipFolder(cachePath, pathReal);
            }

            // The mode is left even when nothing was selected.
            myvm.Downing = 0;
            (sender as Button).Opacity = 1;
            (sender as Button).ToolTip = "批量下载";
        }

        // Both branches end with an empty selection list.
        DownUrls = new();
    }

    private void mediaEnded(object sender, RoutedEventArgs e)
    {
        // When a video ends, the play button in the same Grid appears again.
        ControlsSearchHelper.GetChildObject<Button>(ControlsSearchHelper.GetParentObject<Grid>(sender as DependencyObject, ""), "").Visibility = Visibility.Visible;
    }


    private void PlayVideo(object sender, RoutedEventArgs e)
    {
        var media = ControlsSearchHelper.GetChildObject<MediaElement>(ControlsSearchHelper.GetParentObject<Grid>(sender as Control, ""), "");

        // The video rewinds to the start on every play, and the button hides until mediaEnded.
        media.Position= TimeSpan.Zero;
        media.Play();
        (sender as Button).Visibility = Visibility.Collapsed;
    }

    

    private void OnRevoke(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the id of the message to revoke, and no tag means no action.
        var tag = (sender as Button).Tag;
        if (tag == null) return;
        var revokeMid = tag.ToString();

        var ret = FunctionHelp.showConfirm("确定要撤回该消息吗?", this);
        if (ret == true)
        {
            myvm.RetractMsgM(null,revokeMid);
        }
            
    }



    /// <summary>
    /// 重置消息状态,并返回消息总数
    /// </summary>
    /// <param name="mid"></param>
    /// <returns></returns>
    public string ResetMsgInfor(string mid)
    {
        // Messages are reloaded only when the changed conversation is the one open.
        if (myvm.MId == mid)
        {
            myvm.GetMessage();
        }

        myvm.GetRecent();
        // Restarts the rebinding retries with a fresh count of 30.
        this.beginOnceNum = 0;
        beginOnce();
        return myvm.MsgMNum;
    }

    /// <summary>
    /// Each call creates a separate timer that fires theout once after 100 ms.
    /// </summary>
    private void beginOnce()
    {
        System.Timers.Timer myt = new System.Timers.Timer();
        myt.Interval = 100;
        myt.Elapsed += new System.Timers.ElapsedEventHandler(theout);
        myt.AutoReset = false;//设置是执行一次（false）还是一直执行(true)； 
        myt.Enabled = true;//是否执行System.Timers.Timer.Elapsed事件；
    }

    private void ClearTxt(object sender, RoutedEventArgs e)
    {
        txtSearch.Text = "";
    }


    /// <summary>
    /// A self-tracked scroll position that is never read back from the control. It moves in steps
    /// of 20 and is never lowered below 0, so 30 goes to 10 and then stays at 10 on further upward
    /// scrolls.
    /// </summary>
    public double offset = 0;
    private void OnWheel(object sender, MouseWheelEventArgs e)
    {
        if (e.Delta > 0)
        {
            //向上滚动
            if (offset >= 20)
            {
                offset -= 20;
            }
        }
        else
        {
            //向下滚动
            offset += 20;
        }
        txtVal.ScrollToVerticalOffset(offset);
    }

    private void OnLoad(object sender, RoutedEventArgs e)
    {
        // Loading starts the rebinding retries from zero.
        beginOnceNum = 0;
        beginOnce();
        myvm.CheckLoaded(); // 最近联系人滚到底取下一页

        FunctionHelp.SetCenter(this);
    }

    /// <summary>
    /// 将输入表情输入到文本框中
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SetFace(object sender, RoutedEventArgs e)
    {
        var exCmParam = new ExCommandParameter();
        exCmParam.Sender = sender as DependencyObject;
        exCmParam.EventArgs = e;
        // The button's Tag holds the emoji code passed to FaceSend.
        exCmParam.Parameter = ((sender as Button).Tag).ToString();
        myvm.FaceSend(exCmParam);
    }


    /// <summary>
    /// 选择文件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PopLxr_Click(object sender, RoutedEventArgs e)
    {
        myvm.SmsSend();
    }

    /// <summary>
    /// Handles the head of myarr. Null entries are dropped, widths of 400 or more get Uniform
    /// stretch, and widths of 1 or less mean not yet rendered, so the pass retries after 200 ms
    /// without removing the entry. It recurses until the queue is empty, and several passes can run
    /// at once over the same list.
    /// </summary>
    private async void dealPic(object source, ElapsedEventArgs e)
    {
        if(myarr.Count == 0)
        {
            return;
        }

        try
        {
            var img = myarr[0] as Image;
            if(img == null)
            {
                if (myarr.Count > 0)
                {
                    myarr.RemoveAt(0);
                }
                return;
            }

            // This runs on a timer thread, so the width is read through the Dispatcher.
            var width = Dispatcher.Invoke(() => img.RenderSize.Width);
            if (width >= 400)
            {
                Dispatcher.Invoke(() =>
                {
                    img.Stretch = Stretch.Uniform;
                });
            }
            else if (width <= 1)
            {
                //内容没有被渲染出来，等到渲染完成时再执行一次高度判断
                await Task.Delay(200);
                dealPic(null, null);
                return;
            }
            myarr.RemoveAt(0);
        }
        catch(Exception ex)
        {
            // Exceptions whose message lacks "out of range" are retried after 200 ms, and the
            // others end this pass.
            if(ex.Message.IndexOf("out of range")<0)
            {
                //内容没有被渲染出来，等到渲染完成时再执行一次高度判断
                await Task.Delay(200);
                dealPic(null, null);
                return;
            }
        }

        if (myarr.Count > 0)
        {
            dealPic(null, null);
        }
    }


    /// <summary>
    /// Every loaded image joins the queue and starts its own 100 ms one-shot dealPic pass.
    /// </summary>
    private void Image_Loaded(object sender, RoutedEventArgs e)
    {
        //加一个限制，开启一个定时器循环检查值，这样可以检查到值的变化，然后就可以在值改变过后进行其他操作了。
        myarr.Add(sender as Image);
        System.Timers.Timer myt = new System.Timers.Timer();
        myt.Interval = 100;
        myt.Elapsed += new ElapsedEventHandler(dealPic);
        myt.AutoReset = false;//设置是执行一次（false）还是一直执行(true)； 
        myt.Enabled = true;//是否执行System.Timers.Timer.Elapsed事件；
    }


    private void PopFace_Click(object sender, RoutedEventArgs e)
    {
        PopFace.IsOpen = true;
    }
}
