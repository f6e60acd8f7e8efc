// Stand-in for the DTSel and DTTran date picker assemblies (not served here): a DatePicker that shows
// the string DateText the view models bind to as it is given (e.g. "yyyy-MM-dd 23:59"); only when the
// user picks another day does it write DateText (that day, keeping the time of day) and raise RefData.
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

        /// <summary>The chosen day as "yyyy-MM-dd", with the time of day it was given; empty when none.</summary>
        public string DateText
        {
            get => (string)GetValue(DateTextProperty);
            set => SetValue(DateTextProperty, value);
        }

        private bool showing;

        private static void OnDateTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DateTimePicker)d;
            picker.showing = true;
            picker.SelectedDate = DateTime.TryParse((string)e.NewValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day)
                ? day : (DateTime?)null;
            picker.showing = false;
            picker.ShowText();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShowText();
        }

        private void ShowText()
        {
            if (GetTemplateChild("PART_TextBox") is TextBox box)
                box.Text = DateText;
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            if (showing)
                return;
            DateText = SelectedDate == null ? "" : SelectedDate.Value.ToString("yyyy-MM-dd") + (DateText?.Length > 10 ? DateText.Substring(10) : "");
            RefData?.Invoke();
        }
    }
}
