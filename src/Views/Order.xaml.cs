/*
 * A page that loads two child pages, one in each frame, from its incoming extra data and passes
 * each page its own piece of that data once it has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PelroLor.Utils;
using System.Collections;

namespace PelroLor.Views
{
    /// <summary>
    /// Order.xaml 的交互逻辑
    /// </summary>
    public partial class Order : Page,IBasePage
    {
        public Order()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ExtraData must be a string array of two comma-separated lists: page names under
        /// ../Views/, then the data for each page. For example, {"A.xaml,B.xaml","x,y"} sends x to
        /// A.xaml on the left and y to B.xaml on the right.
        /// </summary>
        public void SetExtraData(object ExtraData)
        {
            ArrayList Okey = FunctionHelp.f_split(((string[])ExtraData)[0].ToString(), ",");
            ArrayList Konten = FunctionHelp.f_split(((string[])ExtraData)[1].ToString(), ",");
            this.leftFrame.Navigate(new Uri("../Views/" + Okey[0].ToString(), UriKind.Relative), Konten[0]);
            this.rightFrame.Navigate(new Uri("../Views/" + Okey[1].ToString(), UriKind.Relative), Konten[1]);
        }

        /// <summary>
        /// Empties this frame's back history, ignoring any exception, then forwards the extra data
        /// to the loaded page, which must implement IBasePage because the cast result is used
        /// unchecked.
        /// </summary>
        private void leftFrame_loaded(object sender, NavigationEventArgs e)
        {
            try
            {
                JournalEntry entry = leftFrame.RemoveBackEntry();
                while (entry != null)
                {
                    entry = leftFrame.RemoveBackEntry();
                }
            }
            catch
            {
            }
            (e.Content as IBasePage).SetExtraData(e.ExtraData);
        }

        private void rightFrame_loaded(object sender, NavigationEventArgs e)
        {
            try
            {
                JournalEntry entry = rightFrame.RemoveBackEntry();
                while (entry != null)
                {
                    entry = rightFrame.RemoveBackEntry();
                }
            }
            catch
            {
            }
            (e.Content as IBasePage).SetExtraData(e.ExtraData);
        }
    }
}
