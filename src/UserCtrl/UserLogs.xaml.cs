/*
 * Holds a single string dependency property, OId, for XAML binding, and otherwise only initializes
 * its component.
 */
using PelroLor.Utils;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// UserLogs.xaml 的交互逻辑
    /// </summary>
    public partial class UserLogs : UserControl
    {

        /// <summary>
        /// OId is registered without metadata, so its default value is null.
        /// </summary>
        public static readonly DependencyProperty OIdProperty =
    DependencyProperty.Register("OId", typeof(string), typeof(UserLogs));


        public string OId
        {
            get { return (string)GetValue(OIdProperty); }
            set { SetValue(OIdProperty, value); }
        }
    

    public UserLogs()
        {
            InitializeComponent();
        }


    }
}
