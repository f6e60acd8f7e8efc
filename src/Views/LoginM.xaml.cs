/*
 * Login window. Before it is built, it compares the update history log with today's date and asks
 * the user to run the updater if the date is missing. It also saves the screen DPI scale for
 * FunctionHelp and hands the work to a LoginViewModel that holds a reference back to the window.
 * When the window closes, files staged in UpReplace are moved over the application's files.
 */
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Window = System.Windows.Window;

namespace PelroLor.Views
{
    /// <summary>
    /// LoginM.xaml 的交互逻辑
    /// </summary>
    public partial class LoginM : Window
    {
        LoginViewModel myvm;
        public LoginM()
        {
            if (File.Exists(@"Log\AutoUpHis.txt"))
            {
                // Only the entry just before the last split element is checked; if it lacks
                // today's yyyy-MM-dd date, the user is told to run the updater.
                ArrayList spltw = FunctionHelp.f_split(File.ReadAllText(@"Log\AutoUpHis.txt"), "\r\n");
                string nowtime = System.DateTime.Now.ToString("yyyy-MM-dd");
                if (spltw.Count > 1 && spltw[spltw.Count - 2].ToString().IndexOf(nowtime) < 0)
                {
                    try
                    {
                        MessageBox.Show("请运行安装目录下的【示例口腔数字化平台.exe】,以便完成应用自动升级。");
                    }
                    catch (Exception ex)
                    {
                        FunctionHelp.Log("检查更新日期失败", ex.Message);
                    }
                }
            }
            // The DPI is read before InitializeComponent and stored in the shared
            // FunctionHelp.dpi.
            var info = System.Windows.Media.VisualTreeHelper.GetDpi(this);
            FunctionHelp.dpi = info.PixelsPerDip;
            InitializeComponent();
            this.Closed += Close_Check;
            myvm = new LoginViewModel();
            myvm.mywin = this;
            myvm.IsM = 1;
            this.DataContext = myvm;
        }

        /// <summary>
        /// Each file in UpReplace replaces the file of the same name one level up, for example
        /// BaseDir\UpReplace\a.dll becomes BaseDir\a.dll. Files whose path contains
        /// AutoUpdater.config are deleted instead of moved, and subfolders are moved through
        /// FunctionHelp.MoveFolder. The non-recursive Directory.Delete throws if anything is left,
        /// and every exception is ignored.
        /// </summary>
        private void Close_Check(object sender, EventArgs e)
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpReplace");
                if (Directory.Exists(path))
                {
                    foreach (string fi in Directory.GetFiles(path))
                    {
                        if (fi.IndexOf("AutoUpdater.config") > 0)
                            File.Delete(fi);
                        else
                        {
                            if (File.Exists(fi.Replace(@"\UpReplace", "")))
                                File.Delete(fi.Replace(@"\UpReplace", ""));
                            File.Move(fi, fi.Replace(@"\UpReplace", ""));
                        }
                    }
                    foreach (string dif in Directory.GetDirectories(path))
                    {
                        FunctionHelp.MoveFolder(dif, dif.Replace(@"\UpReplace", ""));
                    }
                    Directory.Delete(path);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void askPwd(object sender, RoutedEventArgs e)
        {
            FunctionHelp.ShowMsgBox("服务热线：400-000-0000", 60);
        }

        /// <summary>
        /// The sender must be a TextBox. The chat and audit caches are cleared each time; initPwd
        /// runs only when the typed login name differs from MyLogName.
        /// </summary>
        private void checkSaved(object sender, RoutedEventArgs e)
        {
            myvm.cachenum = 0;
            FunctionHelp.f_del_dir("Chat", 0);
            FunctionHelp.ClearCache("AuditOrder");
            FunctionHelp.ClearCache("Chat1");
            FunctionHelp.ClearCache("Chat2");
            string nowta = (sender as TextBox).Text;
            if (myvm.MyLogName != nowta)
                myvm.initPwd(nowta);
        }
        /// <summary>
        /// 验证码计时
        /// </summary>
        /// <returns></returns>
        public async Task SmsInter()
        {
            string tmpStr = btnGetSms.Content.ToString();
            btnGetSms.IsEnabled = false;
            //使用异步延迟执行
            for (int sec = 59; sec >= 0; sec--)
            {
                //用Dispatcher对象的BeginInvoke方法在控件中执行异步操作
                this.Dispatcher.BeginInvoke(new System.Action(async () =>
                {
                    btnGetSms.Content = $"还剩{sec}秒";
                }));
                //延迟1秒
                await Task.Delay(TimeSpan.FromSeconds(1));
                if (sec == 0)
                {
                    btnGetSms.IsEnabled = true;
                    btnGetSms.Content = tmpStr;
                    MessageBox.Show("若未收到短信信息，请拨打服务热线：400-000-0000");
                    return;
                }
            }
            btnGetSms.IsEnabled = true;
            btnGetSms.Content = tmpStr;
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

        private void OnSign(object sender, RoutedEventArgs e)
        {
            // Toggles IsSign: 1 becomes 0, and any other value becomes 1.
            myvm.IsSign = myvm.IsSign == 1 ? 0 : 1;
        }
    }
}
