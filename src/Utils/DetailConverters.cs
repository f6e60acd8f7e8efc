using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PelroLor.Utils
{
    /// <summary>
    /// 标志值：有 ConverterParameter（以|分隔）时值在其中为真，否则非空且非"0"为真；目标为 Visibility 时转成显示/折叠
    /// </summary>
    public class FlagConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string val = value == null ? "" : value.ToString();
            bool on = parameter == null ? (val != "" && val != "0") : Array.IndexOf(parameter.ToString().Split('|'), val) >= 0;
            if (targetType == typeof(Visibility))
            {
                return on ? Visibility.Visible : Visibility.Collapsed;
            }
            return on;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 订单状态码转名称
    /// </summary>
    public class StatusNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FunctionHelp.GetStatusName(value == null ? "" : value.ToString());
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 牙位连桥显示（FunctionHelp.lgDis）
    /// </summary>
    public class LgDisConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FunctionHelp.lgDis(value == null ? "" : value.ToString());
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 时间只显示日期
    /// </summary>
    public class DateStrConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime dt;
            if (value != null && DateTime.TryParse(value.ToString(), out dt))
            {
                return dt.ToString("yyyy-MM-dd");
            }
            return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// "0"显示为空；设了 Text 时非零显示 Text（如"已读"）
    /// </summary>
    public class ZeroEmptyConverter : IValueConverter
    {
        public string Text { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.ToString() == "" || value.ToString() == "0")
            {
                return "";
            }
            return Text ?? value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
