/*
 * Page showing a grid backed by its own view model. Its one handler hit-tests the mouse position,
 * climbs to the enclosing DataGridRow and stores that row's Foreground brush, as text, in the
 * grid's Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelroLor.Utils;
using PelroLor.ViewModels;

namespace PelroLor.Views
{
    /// <summary>
    /// UserSetRClinic.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetRClinic : Page, IBasePage
    {
        UserSetRClinicViewModel myvm;
        public UserSetRClinic()
        {

            myvm = new UserSetRClinicViewModel();
            this.DataContext = myvm;
            InitializeComponent();
        }
        public void SetExtraData(object ExtraData)
        {

        }
        /// <summary>
        /// If the point hits nothing, or hits a part outside every row such as a header, the loop
        /// runs out at the root and Tag keeps its previous value.
        /// </summary>
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(dgDataSource);
            DependencyObject dependencyObj = dgDataSource.InputHitTest(point) as DependencyObject;
            while (dependencyObj != null)
            {
                if (dependencyObj is DataGridRow)
                {
                    Brush color = ((Control)dependencyObj).Foreground;
                    dgDataSource.Tag = color.ToString();
                    return;
                }
                dependencyObj = VisualTreeHelper.GetParent(dependencyObj);
            }
        }

    }
}
