/*
 * Makes a RichTextBox document bindable and sizes the box to its text. Each new Document value is
 * pushed into the inherited RichTextBox.Document. Then the plain text is measured with the box's
 * font, and the width is set to that measurement plus 30.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelroLor.Utils
{
    public class BindableRichTextBox : System.Windows.Controls.RichTextBox
    {
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(FlowDocument), typeof(BindableRichTextBox),
        new FrameworkPropertyMetadata(null, OnDucumentChanged));
        public FlowDocument Document
        {
            get { return (FlowDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }
        private static void OnDucumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Casting to the base type makes rtb.Document refer to the inherited property, not
            // this class's dependency property, which avoids re-entering this callback.
            System.Windows.Controls.RichTextBox rtb = (System.Windows.Controls.RichTextBox)d;
            rtb.Document = (FlowDocument)e.NewValue;
            var size = MeasureString(new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Text, rtb);
            // For example, text measuring 120 device-independent pixels wide gives the box a Width
            // of 150.
            rtb.Width = size.Width + 30;
        }
        private static Size MeasureString(string candidate, System.Windows.Controls.RichTextBox rtb)
        {
            var formattedText = new FormattedText(candidate, System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(rtb.FontFamily, rtb.FontStyle, rtb.FontWeight, rtb.FontStretch),
                rtb.FontSize,
                Brushes.Black);

            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
