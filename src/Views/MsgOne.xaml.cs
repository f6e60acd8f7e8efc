/*
 * Code-behind for a one-to-one chat window. It builds its view model from the ids passed in, makes
 * it the DataContext and hooks a paste handler on txtVal. When the recent list, the Others list or
 * the tab index changes, and after ResetMsgInfor, it rewires the InitMsg event of every UserIMsg
 * child, so clicking a contact loads that conversation and clears its unread count. Image, video,
 * revoke, face and batch-download handlers work on the clicked element's nearest Grid and pass the
 * work to the view model. Loaded images are queued in myarr and polled from timer threads until
 * they have a width.
 */
namespace PelroLor.Views;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Documents;
using PelroLor.Utils;
using System.Windows;
using System.Windows.Controls;
using PelroLor.ViewModels;
using PelroLor.Models;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Collections;
using System.Windows.Media;
using ImTools;
using Bitmap = System.Drawing.Bitmap;

public partial class MsgOne : Window
{
    private MsgOneViewModel myvm;
    /// <summary>
    /// Owner passed to the constructor; RefAlertMsg may replace a Main with the OrderLeft page it
    /// holds.
    /// </summary>
    public object MainWin = null;
    /// <summary>
    /// Image sources picked in download mode; null until the first BeginDown click, which sets
    /// Downing to 1 and assigns a new list.
    /// </summary>
    public List<string> DownUrls;

    private string OrderEnter;

    private int IsFirst { get; set; }

    /// <summary>
    /// Queue of loaded Image elements waiting for dealPic to check their rendered width.
    /// </summary>
    private ArrayList myarr = new ArrayList();


    public MsgOne(string _mId, string _FullName, object _MainWin)
    {
        IsFirst = 1;

        this.MainWin = _MainWin;

        myvm = new MsgOneViewModel(_mId, _FullName);
        // Back-reference is set before DataContext so the view model can reach this window from
        // its first binding.
        myvm.mywin = this;
        this.DataContext = myvm;
        //最近联系人、搜索结果刷新或换标签后绑定点击
        myvm.PropertyChanged += (s, e) =>
        {
            // Only these three property changes rebuild the item controls, so every other change
            // returns at once.
            if (e.PropertyName != nameof(myvm.RecentMsgOne) && e.PropertyName != nameof(myvm.Others) && e.PropertyName != nameof(myvm.TabIndex)) return;
            // Background priority runs after layout has generated the new item controls, so the
            // visual-tree search can find them.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
            {
                foreach (UserCtrl.UserIMsg obj in ControlsSearchHelper.GetChildObjects<UserCtrl.UserIMsg>(this, ""))
                {
                    // Removing before adding keeps one InitMsg subscription per control, even when
                    // a control survives several refreshes.
                    obj.InitMsg -= InitMsg;
                    obj.InitMsg += InitMsg;
                }
                myvm.CheckLoaded(); // 所显示标签的列表滚到底取下一页
            }));
        };

        this.InitializeComponent();
        // Registered after InitializeComponent because txtVal exists only from then on.
        DataObject.AddPastingHandler(this.txtVal, PastingEvent);
    }

    //窗口内容加载事件
    private void InitMsg(string mid, string username)
    {
        myvm.initVM(mid, username);

        // After the view model reloads, the clicked contact is looked up in the recent list to
        // clear its unread badge.
        MsgInfo item = myvm.RecentMsgOne.FindFirst(item => item.user.id == myvm.ToUserId);
        if (item == null)
        {
            return;
        }
        if (!string.IsNullOrEmpty(item.read))
        {
            // The read field holds that contact's unread count, e.g. MsgNum "12" and read "3" give
            // "9"; int.Parse throws on non-numeric text.
            myvm.MsgNum = (int.Parse(myvm.MsgNum) - int.Parse(item.read)).ToString();
        }
        // Set to zero so a second click on the same contact subtracts nothing.
        item.read = "0";
    }

    public string ResetMsgInfor(string mid)
    {
        if (myvm.MId == mid)
        {
            // The open conversation is reloaded only when the changed id matches it, but the
            // recent list and the rebinding poll always restart.
            myvm.GetMessage();
        }
        myvm.GetRecent();
        this.beginOnceNum = 0;
        this.beginOnce();
        if (this.MainWin is OrderLeft)
        {
            (this.MainWin as OrderLeft).ResetMsgInfor();
        }
        return myvm.MsgNum;
    }

    /// <summary>
    /// Retry counter for theout; ResetMsgInfor sets it to 0 before each new poll.
    /// </summary>
    int beginOnceNum;
    void beginOnce()
    {
        System.Timers.Timer aTimer = new System.Timers.Timer();
        aTimer.Elapsed += new System.Timers.ElapsedEventHandler(theout);
        aTimer.Interval = 100;
        // One-shot timer; its Elapsed runs on a pool thread, so theout marshals to the dispatcher,
        // and each retry builds a new timer.
        aTimer.AutoReset = false;
        aTimer.Enabled = true;
    }

    UserCtrl.UserIMsg.InitMsgDelegate mybind;
    public void theout(object source, System.Timers.ElapsedEventArgs e)
    {
        if (mybind == null)
        {
            // Built once and reused for both removal and addition below.
            mybind = new UserCtrl.UserIMsg.InitMsgDelegate(InitMsg);
        }

        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(async () =>
        {
            List<UserCtrl.UserIMsg> objs = ControlsSearchHelper.GetChildObjects<UserCtrl.UserIMsg>(this, "");
            try
            {
                // While no UserIMsg controls exist it retries up to 30 times at 100 ms, about 3 s;
                // after that it binds whatever it finds, possibly nothing.
                if (this.beginOnceNum < 30 && objs.Count == 0)
                {
                    this.beginOnceNum++;
                    beginOnce();
                    return;
                }
                foreach (UserCtrl.UserIMsg obj in objs)
                {
                    obj.InitMsg -= mybind;
                    obj.InitMsg += mybind;
                }
            }
            catch (Exception ss)
            {
                string aa = ss.Message;
            }
        }));
    }

    public string RefAlertMsg(string title, string time)
    {

        // The work runs later on the UI thread, and the method returns an empty string at once.
        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(async () =>
        {
            if (this.MainWin is Main)
            {
                try
                {
                    // A Main owner is replaced by the page its view model holds; any failure here
                    // is ignored, and later calls skip this branch.
                    this.MainWin = ((this.MainWin as Main).DataContext as MainViewModel).myPageLM.myPage;
                    (this.MainWin as OrderLeft).MsgUser = myvm.ToUserId;
                }
                catch { }
            }
            if (this.MainWin is OrderLeft)
            {
                (this.MainWin as OrderLeft).RefAlertMsg(title, time);
            }

        }));

        return "";
    }

    private Bitmap ToBitmap(System.Windows.Media.Imaging.BitmapSource source)
    {
        // Encodes the source as BMP in memory, then builds a GDI+ Bitmap from that stream.
        using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
        {
            BitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
            enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(source));
            enc.Save(outStream);
            return new Bitmap(outStream);
        }
    }

    public System.Windows.Media.Imaging.BitmapImage ToBitmapImage(System.Drawing.Bitmap ImageOriginal)
    {
        System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ImageOriginal);
        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
        {
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            System.Windows.Media.Imaging.BitmapImage bmpsrc = new System.Windows.Media.Imaging.BitmapImage();
            bmpsrc.BeginInit();
            bmpsrc.StreamSource = ms;
            // OnLoad reads the whole stream during EndInit, and Freeze lets other threads use the
            // image.
            bmpsrc.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bmpsrc.EndInit();
            bmpsrc.Freeze();
            return bmpsrc;
        }
    }

    /// <summary>
    /// txtVal 粘贴事件 判断成功则上传
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PastingEvent(object sender, DataObjectPastingEventArgs e)
    {
        IDataObject obj = Clipboard.GetDataObject();
        var test = obj.GetFormats();

        // Only bitmap clipboard content is handled; other formats fall through to the normal text
        // paste.
        if (obj.GetFormats().Contains(DataFormats.Dib))
        {
            var bmpsource = Clipboard.GetImage();
            Bitmap bitmap = new Bitmap(
                           bmpsource.PixelWidth,
                           bmpsource.PixelHeight,
                           System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
                new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size),
                System.Drawing.Imaging.ImageLockMode .WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the whole source into the locked buffer, whose size is height
            // times stride.
            bmpsource.CopyPixels(Int32Rect.Empty,
                                     data.Scan0,
                                     data.Height * data.Stride,
                                     data.Stride);
            bitmap.UnlockBits(data);

            // Wraps the bitmap in the same parameter shape that command bindings pass to UpFile.
            ExCommandParameter param = new ExCommandParameter();
            param.Sender = sender as DependencyObject;
            param.EventArgs = e;
            param.Parameter = bitmap;

            myvm.UpFile(param);
            // Stops the image itself from being pasted into the text box.
            e.CancelCommand();
        }
    }

    private void OnExit(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void Image_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left) //判断左键
        {
            Image img = sender as Image;
            string filePath = img.Source.ToString();
            // In download mode a click toggles selection, e.g. Tag "0" adds the path and becomes
            // "1", and a second click removes it and sets "0"; otherwise it opens a preview.
            if (myvm.Downing == 1)
            {
                Grid myParent = ControlsSearchHelper.GetParentObject<Grid>(img, "");
                string tagv = myParent.Tag.ToString();
                //加到下载记录
                if (tagv == "1")
                {
                    DownUrls.Remove(filePath);
                }
                else
                {
                    DownUrls.Add(filePath);
                }

                myParent.Tag = tagv == "1" ? "0" : "1";
            }
            else
            {
                FunctionHelp.CloseOpen("ImagePrevPg");
                FunctionHelp.showInfo2(new ImagePrev(filePath), MainWin);
            }
            // Keeps the click from bubbling to the window's drag and other handlers.
            e.Handled = true;
        }

    }

    private void window_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            this.DragMove();
        }
    }

    private void showDel(object sender, MouseEventArgs e)
    {
        List<Button> objs = ControlsSearchHelper.GetChildObjects<Button>(sender as DependencyObject, "");
        if (objs.Count > 0)
        {
            // Width 16 shows the first button inside the hovered item, and hideDel collapses it to
            // 0.
            objs[0].Width = 16;
        }
    }

    private void hideDel(object sender, MouseEventArgs e)
    {
        List<Button> objs = ControlsSearchHelper.GetChildObjects<Button>(sender as DependencyObject, "");
        if (objs.Count > 0)
        {
            objs[0].Width = 0;
        }
    }

    private void BeginDown(object sender, RoutedEventArgs e)
    {
        // The first click enters selection mode; the second downloads the selection, zips it and
        // leaves the mode.
        if (myvm.Downing == 0)
        {
            myvm.Downing = 1;
            (sender as Button).Opacity = 0.5;
            (sender as Button).ToolTip = "开始下载";
        }
        else
        {
            //表示已经启动
            if (DownUrls.Count > 0)
            {
                // A time suffix such as 143005 names both the folder and the zip.
                string fileNo = DateTime.Now.ToString("HHmmss");
                string path = FunctionHelp.DownGet(myvm.FullName + fileNo);
                if (path == "")
                {
                    // An empty path returns before the mode and selection reset, so both stay as
                    // they were.
                    return;
                }
                if (!Directory.Exists(path))//如果不存在就创建file文件夹
                {
                    Directory.CreateDirectory(path);
                }
                FunctionHelp.showWait(this, "开始批量下载");
                foreach (string v in DownUrls)
                {
                    ArrayList arr = FunctionHelp.f_split(v, "/");
                    // Each file keeps the last "/" segment of its URL as its name.
                    PelroLor.Utils.DownloadFile.Download(v, path + @"\" + arr[arr.Count - 1]);
                }
                FunctionHelp.hideWait(this, "");
                //压缩当前文件夹
                string nwFn = "在线沟通-" + myvm.FullName + "(" + fileNo + ").zip";
                // The zip sits beside the folder, e.g. ...\Name143005 becomes
                // ...\在线沟通-Name(143005).zip.
                string newFn = path.Replace(myvm.FullName + fileNo, nwFn);
                FunctionHelp.ZipFolder(path, newFn);
            }

            myvm.Downing = 0;
            (sender as Button).Opacity = 1;
            (sender as Button).ToolTip = "批量下载";
        }
        // Runs after either branch, so each toggle starts with an empty selection.
        DownUrls = new List<string>();
    }

    private void mediaEnded(object sender, RoutedEventArgs e)
    {
        Grid myParent = ControlsSearchHelper.GetParentObject<Grid>(sender as DependencyObject, "");
        Button pb = ControlsSearchHelper.GetChildObject<Button>(myParent, "");
        // Shows the play button again in the finished video's Grid.
        pb.Visibility = Visibility.Visible;
    }

    private void PlayVideo(object sender, RoutedEventArgs e)
    {
        Grid myParent = ControlsSearchHelper.GetParentObject<Grid>(sender as DependencyObject, "");
        MediaElement me = ControlsSearchHelper.GetChildObject<MediaElement>(myParent, "");
        // Rewinds to the start so replaying a finished video starts from the beginning.
        me.Position = new TimeSpan(0);
        me.Play();
        (sender as Button).Visibility = Visibility.Hidden;
    }

    private void OnRevoke(object sender, RoutedEventArgs e)
    {
        // Tag carries the message id; a button without one does nothing.
        if ((sender as Button).Tag == null)
        {
            return;
        }
        string tagv = (sender as Button).Tag.ToString();
        if (FunctionHelp.showConfirm("确定要撤回该消息吗?", this) == true)
        {
            myvm.RetractMsgOne(null, tagv);
        }
    }

    private void OnLoad(object sender, RoutedEventArgs e)
    {
        //初始化窗口位置
        FunctionHelp.SetCenter(this);
        //最近联系人，同 MsgM 从第一页取
        myvm.CurPageR = 1;
        myvm.CheckLoaded();
        FunctionHelp.InvokeAsyncMethod(myvm.GetRecent);
    }

    /// <summary>
    /// Scroll position is tracked here in steps of 20 and is not read back from txtVal.
    /// </summary>
    public double offset = 0;

    private void OnWheel(object sender, MouseWheelEventArgs e)
    {
        if (e.Delta > 0)
        {
            // The position falls only when at least 20 remains, e.g. at 10 scrolling up leaves 10;
            // scrolling down adds 20 without a limit.
            if (offset >= 20)
            {
                offset = offset - 20;
            }
        }
        else
        {
            offset = offset + 20;
        }

        this.txtVal.ScrollToVerticalOffset(offset);
    }

    private void SetFace(object sender, RoutedEventArgs e)
    {
        ExCommandParameter param = new ExCommandParameter();
        param.Sender = sender as DependencyObject;
        param.EventArgs = e;
        // Tag carries the face code that is sent.
        param.Parameter = (sender as Button).Tag.ToString();

        myvm.FaceSend(param);
    }

    private void PopLxr_Click(object sender, RoutedEventArgs e)
    {
        myvm.SmsSend();
    }


    private async void dealPic(object source, System.Timers.ElapsedEventArgs e)
    {
        // Runs on a timer thread, and several runs can work on the shared queue, one per loaded
        // image.
        if (myarr.Count == 0)
        {
            return;
        }
        //一段时间后看看图片有没有加载出来
        try
        {

            Image img = myarr[0] as Image;
            // Non-Image entries are dropped without a check.
            if (img == null)
            {
                if (myarr.Count > 0)
                { myarr.RemoveAt(0); };

                return;
            }
            // Width 400 or more switches the image to Uniform stretch, 1 or less means not yet
            // laid out and retries after 200 ms, and any width in between is left as is.
            double b = this.Dispatcher.Invoke(() => img.RenderSize.Width);
            if (b >= 400)
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    if (img != null)
                    {
                        img.Stretch = Stretch.Uniform;
                    };
                }));
            }
            else if (b <= 1)
            {
                //回圈再做检测
                await Task.Delay(200);
                dealPic(null, null);
                return;
            }
            //结算
            myarr.RemoveAt(0);
        }
        catch (Exception ss)
        {
            // An out-of-range error means another run emptied the queue, so this run stops; other
            // errors retry after 200 ms.
            if (ss.Message.IndexOf("out of range") < 0)
            {
                //回圈再做检测
                await Task.Delay(200);
                dealPic(null, null);
                return;
            }
        }
        // Continues with the next queued image until the queue is empty.
        if (myarr.Count > 0)
        {
            dealPic(null, null);
        }
    }


    private void Image_Loaded(object sender, RoutedEventArgs e)
    {
        // Queues the image and checks it after a single 100 ms delay.
        myarr.Add(sender as Image);
        System.Timers.Timer aTimer = new System.Timers.Timer();
        aTimer.Elapsed += new System.Timers.ElapsedEventHandler(dealPic);
        aTimer.Interval = 100;
        aTimer.AutoReset = false;
        aTimer.Enabled = true;
    }

    private void PopFace_Click(object sender, RoutedEventArgs e)
    {
        PopFace.IsOpen = true;
    }
}
