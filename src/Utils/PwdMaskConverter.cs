using System;
using System.Windows.Data;

namespace PelroLor.Utils
{
    /// <summary>
    /// 密码显示为同样长度的圆点（App 的 searchPwdbox 样式使用）
    /// </summary>
    class PwdMaskConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new string('●', (value?.ToString() ?? "").Length);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
