/*
 * Chooses the compact chat template in the same way as the bubble selector, but with ChatMiniSend
 * and ChatMiniRecv keys. Non-ChatInfo items yield null, and a msg_type that Contain rejects is
 * reset to "0" on the item itself.
 */
using System.Diagnostics.Metrics;
using System.Windows.Controls;
using System.Windows;
using PelroLor.Models;

namespace PelroLor.Utils
{
    class ChatMiniSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if (!(item is ChatInfo h))
            {
                return null;
            }
            if (!FunctionHelp.Contain(h.msg_type,"0,1,2,3,4,5", ","))
            {
                h.msg_type = "0";
            }

            if (h.isSend)
            {
                // FindResource searches upward from the container and throws if the key is not
                // found; it does not return null.
                return element.FindResource("ChatMiniSend" + h.msg_type) as DataTemplate;
            }
            return element.FindResource("ChatMiniRecv" + h.msg_type) as DataTemplate;
        }
    }
}
