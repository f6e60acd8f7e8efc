/*
 * Data board window whose view model reloads whenever either of its two DateTimePicker controls
 * reports a change. OnLoad finds the pickers by name and hooks their RefData events to
 * RefDataEvent, which calls RefAll on the view model. Escape closes the window, and a left-button
 * drag moves it.
 */
using PelroLor.Utils;
using PelroLor.ViewModels;
using DTTran.View;
using System.Windows;
using System.Windows.Input;

namespace PelroLor.Views
{
    public partial class DataBoard : Window
    {
        private System.Windows.Threading.DispatcherTimer _showTimer;

        private DataBoardViewModel myvm;

        public DataBoard()
        {
            InitializeComponent();
            myvm = new DataBoardViewModel();
            DataContext = myvm;
            // Attached in code so that any KeyDown that reaches the window is checked for Escape.
            KeyDown += Escape_KeyDown;
        }

        private void Escape_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.ToString() == "Escape")
                Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be held, which this event ensures. It lets the
            // window be dragged by its body.
            this.DragMove();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
            // The lookup runs after load, when the visual tree exists. A picker that is not found
            // is skipped, and its changes will not refresh the board.
            var ctrl = ControlsSearchHelper.GetChildObject<DateTimePicker>(this, "dateTimePicker1");
            if (ctrl != null)
            {
                // 获取已创建的实例，根据名称
                ctrl.RefData += new DateTimePicker.DgRefDelegate(RefDataEvent);   // 绑定子窗口事件到Mian刷新
            }
            ctrl = ControlsSearchHelper.GetChildObject<DateTimePicker>(this, "dateTimePicker2");
            if (ctrl != null)
            {
                // 获取已创建的实例，根据名称
                ctrl.RefData += new DateTimePicker.DgRefDelegate(RefDataEvent);   // 绑定子窗口事件到Mian刷新
            }
            // 所有控件加载后，所有操作
        }

        public void RefDataEvent()
        {
            // Both pickers route here, so a change in either one reloads all of the view model's
            // data.
            myvm.RefAll();
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
