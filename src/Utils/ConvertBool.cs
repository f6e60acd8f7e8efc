/*
 * Two one-way converters that work on the value's string form. ConvertBool maps null, "" and "0"
 * to false, and anything else to true. ConvertDes maps null or "" to an unspecified label, "1" to
 * a trial label, and anything else to a formal label.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PelroLor.Utils
{
    class ConvertBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value.ToString() == "")
            {
                return false;
            }
            if (value.ToString() == "0")
            {
                return false;
            }
            return true;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Writing back throws, so bindings that use this converter must stay one-way.
            throw new NotImplementedException();
        }
    }
    class ConvertDes : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || value.ToString() == "")
            {
                return "未指定";
            }
            if (value.ToString() == "1")
            {
                return "试用";
            }
            return "正式";
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
