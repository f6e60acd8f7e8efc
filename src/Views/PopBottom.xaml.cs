/*
 * A topmost notification window that slides in at the right edge of the work area to show a title
 * and text. It slides back out and closes when its button is clicked or five minutes after
 * loading. Dragging the grid moves the window.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PelroLor.Views {
    /// <summary>
    /// PopBottom.xaml 的交互逻辑
    /// </summary>
    public partial class PopBottom : Window {
        /// <summary>
        /// The caller sets this before showing the window; on load the window's Top becomes TopFrom
        /// - 160, so 1040 gives 880.
        /// </summary>
        public double TopFrom { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public PopBottom(string title, string content) {
            Title = title;
            Content = content;
            InitializeComponent();
            this.Topmost = true;
            this.Loaded += NotificationWindow_Loaded;
            this.grid.MouseLeftButtonDown += (o, e) =>
            {
                this.DragMove();
            };
        }

        /// <summary>
        /// Slides the window from fully visible to just past the right edge over 500 ms, then
        /// closes it when the animation completes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            Window self = this;
            double from = SystemParameters.WorkArea.Right;
            DoubleAnimation animation = new DoubleAnimation();
            animation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            animation.Completed += (a, b) => { self.Close(); };
            animation.From = from - self.ActualWidth;
            animation.To = from;
            BeginAnimation(Window.LeftProperty, animation);
        }

        private void NotificationWindow_Loaded(object sender, RoutedEventArgs e) {
            tbTitle.Text = Title;
            tbContent.Text = Content;

            Window self = sender as Window;
            if (self == null) {
                return;
            }
            // The resting position sits 10 units in from the right edge. With Right 1920 and width
            // 300, Left animates from 1910 to 1610.
            double to = SystemParameters.WorkArea.Right - 10;
            self.Top = TopFrom - 160;
            DoubleAnimation animation = new DoubleAnimation();
            animation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
            animation.From = to;
            animation.To = to - self.ActualWidth;
            self.BeginAnimation(Window.LeftProperty, animation);

            // A background task sleeps five minutes, then uses Dispatcher.Invoke so the slide-out
            // animation runs on the UI thread.
            Task.Factory.StartNew(() => {
                System.Threading.Thread.Sleep(TimeSpan.FromMinutes(5));
                this.Dispatcher.Invoke(() => {
                    DoubleAnimation animation = new DoubleAnimation();
                    animation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(500));
                    animation.Completed += (a, b) => { self.Close(); };
                    animation.From = to - self.ActualWidth;
                    animation.To = to;
                    self.BeginAnimation(Window.LeftProperty, animation);
                });
            });
        }

        /// <summary>
        /// Closes the window as soon as the command's CanExecute is queried.
        /// </summary>
        private void MyEscape(object sender, CanExecuteRoutedEventArgs e) {
            this.Close();
        }
    }
}
