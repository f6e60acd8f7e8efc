/*
 * Works like Confirm, returning true, false or null from Ok, Cancel and Exit through DialogResult.
 * It also stays topmost and can take caller-supplied captions for its two buttons. theout closes
 * it from a timer thread.
 */
using PelroLor.Utils;
using System;
using System.Timers;
using System.Windows;

namespace PelroLor.Views
{
    public partial class ConfirmRed : Window
    {
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        private string filename;

        public ConfirmRed(string infor, string[] tsInfor)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            txtInfor.Text = infor;
            // Keeps the prompt above other windows even when its owner is not active.
            Topmost = true;
            // Captions are applied only when exactly two are given, and in crossed order:
            // tsInfor[0] labels btn1 and tsInfor[1] labels btn0. For example, {"A","B"} puts "B"
            // on btn0 and "A" on btn1. Any other array, or null, keeps the captions from XAML.
            if (tsInfor != null && tsInfor.Length == 2)
            {
                btn0.Content = tsInfor[1];
                btn1.Content = tsInfor[0];
            }
        }

        public void theout(object source, ElapsedEventArgs e)
        {
            // Close must run on the UI thread, because Timers.Timer raises Elapsed on a worker
            // thread.
            Dispatcher.Invoke(new Action(() =>
            {
                Close();
            }));
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = null;
            Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
            // 所有控件加载后，所有操作
        }
    }
}
