using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// 工具条图标按钮：图标 + 标题
    /// </summary>
    public partial class picToolbar : UserControl
    {
        public picToolbar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(picToolbar));

        /// <summary>
        /// 图标路径（相对程序资源根目录）
        /// </summary>
        public string picUrl
        {
            get { return (string)GetValue(picUrlProperty); }
            set { SetValue(picUrlProperty, value); }
        }
        public static readonly DependencyProperty picUrlProperty = DependencyProperty.Register("picUrl", typeof(string), typeof(picToolbar),
            new PropertyMetadata(null, (d, e) =>
            {
                var tb = (picToolbar)d;
                tb.img.Source = string.IsNullOrEmpty((string)e.NewValue) ? null : new BitmapImage(new Uri("pack://application:,,,/" + e.NewValue));
            }));
    }
}
