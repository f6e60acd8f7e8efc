// Stand-in for the DTSel and DTTran date picker assemblies (not served here): a DatePicker whose
// chosen day is also the string Text ("yyyy-MM-dd") the view models bind to, raising RefData when
// the user picks another day.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

#if DTTRAN
namespace DTTran.View
#else
namespace DTSel.View
#endif
{
    public class DateTimePicker : DatePicker
    {
        public delegate void DgRefDelegate();

        /// <summary>Raised when the chosen day changes.</summary>
        public event DgRefDelegate RefData;

        public static readonly DependencyProperty DateTextProperty = DependencyProperty.Register(
            "DateText", typeof(string), typeof(DateTimePicker),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDateTextChanged));

        /// <summary>The chosen day as "yyyy-MM-dd"; empty when none.</summary>
        public string DateText
        {
            get => (string)GetValue(DateTextProperty);
            set => SetValue(DateTextProperty, value);
        }

        private static void OnDateTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DateTimePicker)d;
            picker.SelectedDate = DateTime.TryParse((string)e.NewValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day)
                ? day : (DateTime?)null;
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            string text = SelectedDate?.ToString("yyyy-MM-dd") ?? "";
            if (text == DateText)
                return;
            DateText = text;
            RefData?.Invoke();
        }
    }
}
