/*
 * Colors calendar day numbers. Given the CalendarDayButton itself, it returns a red brush for
 * Saturdays and Sundays in their idle state and a dark gray brush otherwise.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace PelroLor.Utils
{
    public class DateConvertToColor:IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a CalendarDayButton whose DataContext is a DateTime; any other
            // input throws InvalidCastException.
            var dayButton = (System.Windows.Controls.Primitives.CalendarDayButton)values;
            DateTime dt = (DateTime)dayButton.DataContext;
            // Weekend days that are hovered, selected or blacked out keep the default gray.
            if (!dayButton.IsMouseOver && !dayButton.IsSelected && !dayButton.IsBlackedOut)
            { //日历中的星期六或星期日设为红色
                if (dt.DayOfWeek == DayOfWeek.Saturday || dt.DayOfWeek == DayOfWeek.Sunday)
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 47, 47));
                }
            }
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 51, 51, 51));
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
