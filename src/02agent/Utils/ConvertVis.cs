using System;
using System.Windows;
using System.Windows.Data;

namespace PelroLor.Utils
{
    /// <summary>
    /// 字符串标志转可见性：值等于参数之一（逗号分隔，缺省为 "1"）时显示，否则折叠
    /// </summary>
    public class ConvertVis : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string flag = value == null ? "" : value.ToString();
            string shows = parameter == null ? "1" : parameter.ToString();
            return Array.IndexOf(shows.Split(','), flag) >= 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
