/*
 * Defines three dependency properties for an image button control: a title, a colour held as a
 * string, and an ImageSource icon. Each wrapper only forwards to GetValue and SetValue, with no
 * default value or change callback. All three therefore start null, and the code-behind does
 * nothing when they change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// ImgBtnV.xaml 的交互逻辑
    /// </summary>
    public partial class ImgBtnV : UserControl
    {
        public ImgBtnV()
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
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ImgBtnV));
        
        /// <summary>
        /// 标题颜色
        /// </summary>
        public string ForeColor
        {
            get { return (string)GetValue(ForeColorProperty); }
            set { SetValue(ForeColorProperty, value); }
        }
        /// <summary>
        /// The colour stays as text; nothing here converts it to a Brush.
        /// </summary>
        public static readonly DependencyProperty ForeColorProperty = DependencyProperty.Register("ForeColor", typeof(string), typeof(ImgBtnV));        
        
        /// <summary>
        /// 图标
        /// </summary>
        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }        
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImgBtnV));

    }
}
