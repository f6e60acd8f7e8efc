/*
 * Computes a left margin from a TreeViewItem's depth. It walks up the visual parents to the
 * TreeView and adds 10 for each TreeViewItem it passes, so a third-level item gets a Thickness of
 * 20 on the left.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PelroLor.Utils
{
    class IndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double indentStep = 10;
            double leftMargin = 0;
            UIElement element = value as TreeViewItem;
            // The value must be a TreeViewItem inside a TreeView. The exact type checks mean
            // subclasses of either type are not recognized.
            while (element.GetType() != typeof(TreeView))
            {
                element = (UIElement)VisualTreeHelper.GetParent(element);
                if (element.GetType() == typeof(TreeViewItem))
                {
                    leftMargin += indentStep;
                }
            }
            return new Thickness(leftMargin, 0, 0, 0);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
