/*
 * Loads the file named by fixedDocFile into the document viewer when the window loads, so the
 * caller must set it before showing.
 */
using System.Windows;

namespace PelroLor.Views
{
    public partial class PrintWindow : Window
    {
        public string fixedDocFile;

        public PrintWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Utils.FileHelper.LoadDocumentViewer(this.fixedDocFile, docViewer);
        }
    }
}
