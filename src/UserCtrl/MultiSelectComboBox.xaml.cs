using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// 多选下拉：ItemsSource 为 值→名称 字典，SelectedValue 为勾选值的逗号串（双向）
    /// </summary>
    public partial class MultiSelectComboBox : UserControl
    {
        private ObservableCollection<MultiSelectItem> nodes = new ObservableCollection<MultiSelectItem>();
        private bool inSelf = false;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
            typeof(Dictionary<string, object>), typeof(MultiSelectComboBox), new PropertyMetadata(null, OnItemsChanged));
        public Dictionary<string, object> ItemsSource
        {
            get { return (Dictionary<string, object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue",
            typeof(string), typeof(MultiSelectComboBox),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public MultiSelectComboBox()
        {
            InitializeComponent();
            MultiSelectCombo.ItemsSource = nodes;
        }

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiSelectComboBox me = (MultiSelectComboBox)d;
            me.nodes.Clear();
            if (me.ItemsSource != null)
            {
                foreach (var kv in me.ItemsSource)
                {
                    me.nodes.Add(new MultiSelectItem { Id = kv.Key, Title = kv.Value == null ? "" : kv.Value.ToString() });
                }
            }
            me.initSels(0);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiSelectComboBox me = (MultiSelectComboBox)d;
            if (!me.inSelf)
            {
                me.initSels(0);
            }
        }

        /// <summary>
        /// 按 SelectedValue 重新勾选（宿主换了编辑对象后调用；调用方都传 0）
        /// </summary>
        public void initSels(int flag)
        {
            var sels = (SelectedValue ?? "").Split(',');
            foreach (MultiSelectItem node in nodes)
            {
                node.IsSelected = sels.Contains(node.Id);
            }
            ShowText();
        }

        private void ShowText()
        {
            MultiSelectCombo.Text = string.Join(",", nodes.Where(n => n.IsSelected).Select(n => n.Title));
        }

        private void OnCheck(object sender, RoutedEventArgs e)
        {
            inSelf = true;
            SelectedValue = string.Join(",", nodes.Where(n => n.IsSelected).Select(n => n.Id));
            inSelf = false;
            ShowText();
        }

        /// <summary>
        /// 点中行（不在勾选框上）时也切换勾选
        /// </summary>
        private void OnRowSelected(object sender, SelectionChangedEventArgs e)
        {
            MultiSelectItem node = MultiSelectCombo.SelectedItem as MultiSelectItem;
            if (node == null)
            {
                return;
            }
            node.IsSelected = !node.IsSelected;
            MultiSelectCombo.SelectedIndex = -1;
            OnCheck(sender, e);
        }
    }

    public class MultiSelectItem : INotifyPropertyChanged
    {
        private bool isSelected;
        public event PropertyChangedEventHandler PropertyChanged;
        public string Id { get; set; }
        public string Title { get; set; }
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
    }
}
