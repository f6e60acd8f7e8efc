/*
 * Shows a message in a text colour parsed from a string. When a nonzero number of seconds is
 * given, it starts a DispatcherTimer that closes the window on its first tick. Every button
 * handler stops the timer before closing, with a dialog result of true, false or null.
 */
using PelroLor.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PelroLor.Views;

/// <summary>
/// MsgBox.xaml 的交互逻辑
/// </summary>
public partial class MsgBox
{
    private DispatcherTimer dispatcherTimer;
    private string filename;

    /// <summary>
    /// The sec parameter is the auto-close delay in whole seconds, and 0 disables it. The myColor
    /// parameter is anything ColorConverter accepts, such as a colour name or "#FF0000".
    /// </summary>
    public MsgBox(string infor,int sec,string myColor)
    {
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        InitializeComponent();

        txtInfor.Text = infor;

        txtInfor.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(myColor));

        // With sec 0 the timer stays null, which is why every handler checks it before stopping
        // it.
        if (sec == 0)
        {
            return;
        }

        dispatcherTimer = new DispatcherTimer();
        dispatcherTimer.Tick += dispatcherTimer_Tick;
        // For example, sec 3 gives a three-second interval.
        dispatcherTimer.Interval = new TimeSpan(0, 0, sec);
        dispatcherTimer.Start();
    }

    private void dispatcherTimer_Tick(object sender, EventArgs e)
    {
        // Stopping, unsubscribing and clearing the field makes the timer fire only once.
        if (dispatcherTimer != null)
        {
            dispatcherTimer.Stop();
            dispatcherTimer.Tick -= dispatcherTimer_Tick;
            dispatcherTimer = null;
        }
        if (DialogResult != null)
        {
            DialogResult = true;
        }
        Close();
    }
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        if (dispatcherTimer != null)
        {
            dispatcherTimer.Stop();
        }
        DialogResult = null;
        Close();
    }
    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (dispatcherTimer != null)
        {
            dispatcherTimer.Stop();
        }
        DialogResult = true;
        Close();
    }
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        dispatcherTimer?.Stop();
        DialogResult = false;
        Close();
    }
    private void MyEscape(object sender, CanExecuteRoutedEventArgs e)
    {
        dispatcherTimer?.Stop();
        Close();
    }

    private void OnLoad(object sender, RoutedEventArgs e)
    {
        FunctionHelp.SetCenter(this);
    }
}
