/*
 * Colors a project-type label from its ProTypes text. When the control loads, the text is matched
 * against a fixed set of project names, each with a background and foreground hex color, and both
 * brushes are set on lblProp.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// UserProType.xaml 的交互逻辑
    /// </summary>
    public partial class UserProType : UserControl
    {
        public static readonly DependencyProperty ProTypesProperty =
DependencyProperty.Register("ProTypes", typeof(string), typeof(UserProType));
        public UserProType()
        {
            InitializeComponent();
            this.Loaded += UC_Loaded;
        }

        /// <summary>
        /// Runs on Loaded rather than on a property change, so the colors come from whatever
        /// ProTypes holds at load time. An unmatched or null value falls to the default case, which
        /// uses the same pair as "DSD".
        /// </summary>
        private void UC_Loaded(object sender, RoutedEventArgs e)
        {
            string bcolor;
            string fcolor;
            switch (this.ProTypes)
            {
                case "种植修复":
                    bcolor = "#DCEBFF";
                    fcolor = "#438EF7";
                    break;
                case "固定修复":
                    bcolor = "#DADBF4";
                    fcolor = "#6067EC";
                    break;
                case "种植导板":
                    bcolor = "#D9F0DD";
                    fcolor = "#56BC65";
                    break;
                case "数据化服务":
                    bcolor = "#DDF2F4";
                    fcolor = "#10D3E2";
                    break;
                case "DSD":
                    bcolor = "#FFEFE8";
                    fcolor = "#F2AD8E";
                    break;
                default:
                    bcolor = "#FFEFE8";
                    fcolor = "#F2AD8E";
                    break;
            }
            // ColorConverter parses each hex string into a Color, and the cast unboxes its object
            // result before a new brush is created for each side.
            this.lblProp.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(bcolor));
            this.lblProp.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(fcolor));
        }

        /// <summary>
        /// 项目类型
        /// </summary>
        public string ProTypes
        {
            get { return (string)GetValue(ProTypesProperty); }
            set { SetValue(ProTypesProperty, value); }
        }        
    }
}
