using System.Collections.Specialized;
using System.Windows.Controls;

namespace PelroLor.Utils
{
    /// <summary>
    /// 消息列表：内容变化后滚到最后一条
    /// </summary>
    public class ScrollingListBox : ListBox
    {
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (Items.Count > 0)
            {
                ScrollIntoView(Items[Items.Count - 1]);
            }
        }
    }
}
