/*
 * A dialog window that collects an operator's name, user name and password and hands them back
 * through its public properties together with DialogResult. OK trims the fields, keeps the window
 * open while either name is empty, and fills in a fixed default password when none was typed.
 * Cancel reports false and Exit leaves the result null, so callers can tell the two apart. A
 * toggle button swaps the password box between two styles and flips its own icon.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using PelroLor.Utils;

namespace PelroLor.Views
{
    /// <summary>
    /// OperatorM.xaml 的交互逻辑
    /// </summary>
    public partial class OperatorM : Window
    {
        public String Password { get; set; }
        public String UserName { get; set; }
        public String Name { get; set; }
        public String Phone { get; set; }
        public OperatorM()
        {
            Name = "";
            Phone = "";
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = default(Boolean?);
            this.Close();
        }
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.Name = txtname.Text.Trim();
            this.UserName = txtusername.Text.Trim();
            // Both names are required, and DialogResult is set only after this check passes.
            if (string.IsNullOrEmpty(this.UserName) || string.IsNullOrEmpty(this.Name))
            {
                FunctionHelp.ShowMsgBox("请先录入基本信息！", 2);
                return;
            }

            this.Password = txtSignPwd.Text.Trim();
            if (string.IsNullOrEmpty(Password))
            {
                this.Password = "111111";
            }
            DialogResult = true;
            this.Close();
        }



        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// OnObj flips the button Tag first, so the style follows the new value: Tag "0" becomes
        /// "1", the icon becomes Images/pwd1.png and searchPwdbox is applied. If the style resource
        /// is not found, the box keeps its current style.
        /// </summary>
        private void OnShowPwd(object sender, RoutedEventArgs e)
        {
            this.OnObj(sender);
            string styleName = ((Button)sender).Tag.ToString() == "1" ? "searchPwdbox" : "searchTextbox";
            Style myStyle = System.Windows.Application.Current.TryFindResource(styleName) as Style;
            if (myStyle != null)
            {
                txtSignPwd.Style = myStyle;
            }

        }
        private void OnObj(object sender)
        {
            Button btn = (Button)sender;
            ImageBrush myBrush = new ImageBrush();
            btn.Tag = (btn.Tag.ToString() == "1" ? "0" : "1");
            BitmapImage myBitmapImage = new BitmapImage(new Uri("Images/pwd" + (btn.Tag?.ToString()) + ".png", UriKind.Relative));
            myBrush.ImageSource = myBitmapImage;
            ((Button)sender).Background = myBrush;
        }
    }
}
