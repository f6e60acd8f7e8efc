/*
 * Hosts settings pages in a frame inside a window that is centered on load. The constructor builds
 * UserSetViewModel and hands it this window before making it the DataContext. After each
 * navigation the frame's back history is emptied and the navigation's ExtraData is passed to the
 * loaded page if it implements IBasePage.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace PelroLor.Views
{
    /// <summary>
    /// UserSet.xaml 的交互逻辑
    /// </summary>
    public partial class UserSet : Window
    {
        private UserSetViewModel myvm;
        public UserSet()
        {
            InitializeComponent();

            myvm = new ();
            myvm.mywin = this;
            this.DataContext =myvm;
        }
        public LoginInfo userInfo { get; set; }
        
        private void Frame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                // RemoveBackEntry returns null once the journal is empty, so the loop drops every
                // back entry; any exception is ignored.
                JournalEntry je = this.UserSetFrame.RemoveBackEntry();
                while (je != null)
                {
                    je = this.UserSetFrame.RemoveBackEntry();
                }
            }
            catch
            {

            }
            // Pages that don't implement IBasePage don't receive the ExtraData.
            IBasePage bp = e.Content as IBasePage;
            if (bp != null)
            {
                bp.SetExtraData(e.ExtraData);
            }
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close(); //关闭窗口
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }
    }
}
