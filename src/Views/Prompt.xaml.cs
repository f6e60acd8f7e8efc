/*
 * Shows a titled text box as a dialog and reports the outcome through ret_value and DialogResult.
 * OK stores the trimmed text with true, Cancel clears it with false, and Exit clears both. A
 * one-shot timer closes the window by itself after three minutes if no button is used.
 */
using PelroLor.Utils;
using System;
using System.Media;
using System.Windows;

using System.Timers;

namespace PelroLor.Views
{
    /// <summary>
    /// Prompt.xaml 的交互逻辑
    /// </summary>
    public partial class Prompt : Window
    {
        System.Windows.Threading.DispatcherTimer dispatcherTimer;
        public Prompt(string _prompt_title ,string _prompt_value)
        {
            // ret_value starts null, so a window closed by the timer or from the title bar reports
            // no value.
            ret_value = null;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
            txtTitle.Text = _prompt_title;
            txtValue.Text= _prompt_value;

            Timer aTimer = new Timer();
            // Interval is in milliseconds: 180000 / 1000 = 180 seconds, or three minutes.
            // AutoReset false makes it fire only once.
            aTimer.Interval = 180000;
            aTimer.Elapsed += new ElapsedEventHandler(theout);
            aTimer.AutoReset = false;
            aTimer.Enabled = true;
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so Close is run on the
        /// window's own thread through Dispatcher.Invoke.
        /// </summary>
        public void theout(object source, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.Close();
            }));
        }
        public string ret_value { get; set; }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = null;
            ret_value = null;
            Close();
        }
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ret_value = txtValue.Text.Trim();
            DialogResult = true;
            Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ret_value = null;
            DialogResult = false;
            Close();
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }
    }
}
