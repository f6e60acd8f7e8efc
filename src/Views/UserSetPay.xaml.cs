/*
 * Page that lists clinics in a grid and opens the per-clinic recharge window. A mouse handler
 * stores the clicked row's text brush in the grid's Tag. After the recharge window call returns,
 * the pay handler asks the view model to reload its data.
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
    /// UserSetPay.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetPay : Page, IBasePage
    {
        UserSetPayViewModel myvm;
        public UserSetPay()
        {

            myvm = new UserSetPayViewModel();
            this.DataContext = myvm;
            InitializeComponent();
        }
        public void SetExtraData(object ExtraData)
        {

        }

        /// <summary>
        /// Climbs the visual tree from the hit-tested element to the nearest DataGridRow and writes
        /// its Foreground brush, as text, to the grid's Tag. A click outside every row leaves Tag
        /// unchanged.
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
        private void OnPay(object sender, RoutedEventArgs e)
        {
            // The clicked button carries the clinic id in TabIndex and the clinic name in Tag. A
            // null Tag would throw on ToString.
            FunctionHelp.showInfo(new UserSetPayM((sender as Button).TabIndex.ToString(), (sender as Button).Tag.ToString()), this, FunctionHelp.GetWindow(this));
            // GetRel is called only once showInfo has returned.
            myvm.GetRel();
        }
    }
}
