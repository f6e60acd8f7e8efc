/*
 * Recharge window for one clinic. The clinic id builds the view model and the clinic name is
 * handed to it for display. A typed amount is passed to the view model and saved with SaveMoney.
 * The grid handler records the clicked row's text brush in the grid's Tag, and the return button
 * closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Models;

namespace PelroLor.Views
{
    /// <summary>
    /// UserSetPayM.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetPayM : Window
    {
        UserSetPayMViewModel myvm;


        public UserSetPayM(string clinicId,string clinicName)
        {

            myvm = new UserSetPayMViewModel(clinicId);
            // ClinicName is set before DataContext and InitializeComponent, so the first binding
            // pass already sees it.
            myvm.ClinicName = clinicName;
            this.DataContext = myvm;
            InitializeComponent();
        }
        private void OnAdd(object sender, RoutedEventArgs e)
        {
            // The prompt opens with "0" as its default text.
            Result result = FunctionHelp.ShowPrompt("请输入充值金额:", "0", this);

            // A null msg ends the handler without saving anything.
            if (result.msg == null)
            {
                return;
            }
            // Any non-empty text goes to Money unparsed, for example "50" or "abc". SaveMoney(1)
            // then runs; empty text skips both steps.
            if (result.data.ToString() != "")
            {
                myvm.Money = result.data.ToString();
                myvm.SaveMoney(1);
            }
        }
        /// <summary>
        /// Same row lookup as the page: the nearest enclosing DataGridRow's Foreground is stored in
        /// the grid's Tag, and misses leave Tag unchanged.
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
        private void OnReturn(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
