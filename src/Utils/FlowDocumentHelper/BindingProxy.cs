/*
 * A Freezable whose Data property can carry a value, such as a DataContext, into resources outside
 * the visual tree. CreateInstanceCore lets WPF clone it.
 */
using System.Resources;
using System.Windows;

namespace PelroLor.Utils
{
    public class BindingProxy : System.Windows.Freezable
    {
        #region Overrides of Freezable
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
        #endregion
        public static readonly DependencyProperty DataProperty =
                DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));

        public object Data
        {
            get { return base.GetValue(DataProperty); }
            set { base.SetValue(DataProperty, value); }
        }
    }
}
