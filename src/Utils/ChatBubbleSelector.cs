/*
 * Picks a chat bubble DataTemplate for a ChatInfo item by joining a direction prefix with
 * msg_type. A sent item of type "3" looks up chatSend3, and a received one looks up chatRecv3. Any
 * item that is not a ChatInfo gets null.
 */
using PelroLor.Models;
using LiveCharts.Defaults;
using Prism.Commands;
using System.Diagnostics.Metrics;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.Utils
{
    class ChatBubbleSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if (!(item is ChatInfo h))
            {
                return null;
            }
            // When Contain returns false for msg_type against "0,1,2,3,4,5", the item's own
            // msg_type is overwritten with "0", so the key becomes chatSend0 or chatRecv0.
            if (!FunctionHelp.Contain(h.msg_type, "0,1,2,3,4,5", ","))
            {
                h.msg_type = "0";
            }
            if (h.isSend)
            {
                return element.FindResource("chatSend"+ h.msg_type) as DataTemplate;
            }
            return element.FindResource("chatRecv" + h.msg_type) as DataTemplate;
        }
    }
}
