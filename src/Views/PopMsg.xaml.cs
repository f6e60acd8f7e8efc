/*
 * Shows a draggable topmost message box whose title and text are copied into the view on Loaded.
 * Every close path sets DialogResult to true, so the window must be opened with ShowDialog, since
 * WPF throws when DialogResult is set on a window that was not shown modally.
 */
using System.Windows;
using System.Windows.Input;

namespace PelroLor.Views
{
    public partial class PopMsg : Window
    {
        public double TopFrom { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }

        public PopMsg(string title, string content)
        {
            Title = title;
            Content = content;

            InitializeComponent();

            this.Topmost = true;
            this.Loaded += this.NotificationWindow_Loaded;
            // Lets the user drag the window by pressing on the grid.
            grid.MouseLeftButtonDown += (o, e) => { DragMove(); }; // 额外处理鼠界面外的点击拖动
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void NotificationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Title and Content are read at Loaded, so values set after construction but before
            // showing are still used.
            tbTitle.Text = Title;
            tbContent.Text = Content;
        }

        // 绑定esc事件
        private void MyEscape(object sender, CanExecuteRoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
