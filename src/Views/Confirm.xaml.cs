/*
 * Modal three-way prompt: the constructor shows the given text, and each button handler sets
 * DialogResult to true, false or null before closing, so a ShowDialog caller can tell Ok, Cancel
 * and Exit apart. theout fits a System.Timers.Timer Elapsed handler and closes the prompt after a
 * delay.
 */
using PelroLor.Utils;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.Views
{
    public partial class Confirm : Window
    {
        private string filename;

        public Confirm(string infor)
        {
            // CenterOwner applies only when the caller sets Owner before showing; OnLoad also
            // centres the window through FunctionHelp.SetCenter.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            txtInfor.Text = infor;
        }

        public void theout(object source, ElapsedEventArgs e)
        {
            // Elapsed is raised on a worker thread, so Close has to be marshalled onto the
            // window's UI thread through the Dispatcher.
            Dispatcher.Invoke(new Action(() =>
            {
                Close();
            }));
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Null separates Exit from an explicit Cancel, which returns false.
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
