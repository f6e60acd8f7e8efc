/*
 * Declares six string dependency properties for a card control: a menu name, a tag label and its
 * content, a navigation target, an icon path and a selection flag. Each CLR property only forwards
 * to GetValue and SetValue. Values set from markup, styles or bindings therefore land in the same
 * property-system store, and the framework can set them without calling the wrappers. No default
 * metadata or change callback is registered, so every property starts as null and the code-behind
 * never reacts when one changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// FuncCard.xaml 的交互逻辑
    /// </summary>
    public partial class FuncCard : UserControl
    {
        public FuncCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 菜单名称
        /// </summary>
        public string MenuName
        {
            get { return (string)GetValue(MenuNameProperty); }
            set { SetValue(MenuNameProperty, value); }
        }
        public static readonly DependencyProperty MenuNameProperty = DependencyProperty.Register("MenuName", typeof(string), typeof(FuncCard));

        /// <summary>
        /// 标签名
        /// </summary>
        public string TagName
        {
            get { return (string)GetValue(TagNameProperty); }
            set { SetValue(TagNameProperty, value); }
        }
        public static readonly DependencyProperty TagNameProperty = DependencyProperty.Register("TagName", typeof(string), typeof(FuncCard));

        /// <summary>
        /// 标签内容
        /// </summary>
        public string CNum
        {
            get { return (string)GetValue(CNumProperty); }
            set { SetValue(CNumProperty, value);  }
        }
        public static readonly DependencyProperty CNumProperty = DependencyProperty.Register("CNum", typeof(string), typeof(FuncCard));

        /// <summary>
        /// 跳转
        /// </summary>
        public string UrIDirect
        {
            get { return (string)GetValue(UrIDirectProperty); }
            set { SetValue(UrIDirectProperty, value); }
        }
        /// <summary>
        /// The target is kept as a plain string; nothing here parses or checks it.
        /// </summary>
        public static readonly DependencyProperty UrIDirectProperty = DependencyProperty.Register("UrIDirect", typeof(string), typeof(FuncCard));
        
        /// <summary>
        /// 图标
        /// </summary>
        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(string), typeof(FuncCard));
        
        /// <summary>
        /// 是否选中
        /// </summary>
        public string SelTed
        {
            get { return (string)GetValue(SelTedProperty); }
            set { SetValue(SelTedProperty, value);  }
        }
        /// <summary>
        /// The selected state is held as text rather than a Boolean, so any test of it compares
        /// strings.
        /// </summary>
        public static readonly DependencyProperty SelTedProperty = DependencyProperty.Register("SelTed", typeof(string), typeof(FuncCard));
        
    }
}
