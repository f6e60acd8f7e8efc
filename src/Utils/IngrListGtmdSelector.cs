using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelroLor.ViewModels;

namespace PelroLor.Utils
{
    /// <summary>
    /// 材料列表模板：订单可由当前用户修改（OrderDetailViewModel.canShowDel）时用带编辑/删除按钮的 ListMine，否则只读的 ListGtmd
    /// </summary>
    public class IngrListGtmdSelector : DataTemplateSelector
    {
        public DataTemplate ListGtmd { get; set; }
        public DataTemplate ListMine { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DependencyObject parent = container;
            while (parent != null && !(parent is ListView))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            OrderDetailViewModel myvm = parent == null ? null : (parent as ListView).DataContext as OrderDetailViewModel;
            return myvm != null && myvm.canShowDel ? ListMine : ListGtmd;
        }
    }
}
