using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PelroLor.Utils
{
    /// <summary>
    /// 带背景色的弹出层：打开时把 Background 给未设背景的内容
    /// </summary>
    public class PopupEx : Popup
    {
        public static readonly DependencyProperty BackgroundProperty = Panel.BackgroundProperty.AddOwner(typeof(PopupEx));

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            if (Child is Panel panel && panel.Background == null)
            {
                panel.Background = Background;
            }
            else if (Child is Border border && border.Background == null)
            {
                border.Background = Background;
            }
            else if (Child is Control control && control.Background == null)
            {
                control.Background = Background;
            }
        }
    }
}
