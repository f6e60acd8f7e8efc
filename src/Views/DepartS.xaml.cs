/*
 * Parent-department picker working on the DepartLViewModel that DepartL passes in. It starts from
 * the view model's PId and ParTitle and shows DeptS in the LVRadio1 tree with that id preselected.
 * On OK it writes the chosen id and title into SelId and ParTitle for the caller to read after
 * ShowDialog returns.
 */
using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;
using System.Collections;
using PelroLor.Models;

namespace PelroLor.Views
{
    public partial class DepartS : Window
    {
        private DepartLViewModel myvm;

        // 公共变量
        public string ParTitle { get; set; }

        public string SelId { get; set; }

        public DepartS(object _myvm)
        {
            // The argument is typed as object but must be a DepartLViewModel; anything else leaves
            // myvm null, and the next line then throws.
            myvm = _myvm as DepartLViewModel;
            SelId = myvm.PId;
            ParTitle = myvm.ParTitle;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            rootRd.Content = myvm.MyTitle;
            // When the current parent is the root, the separate root radio button is checked
            // instead of a tree node.
            if (SelId == myvm.RootId)
            {
                rootRd.IsChecked = true;
            }
        }

        private void Ref()
        {
            if (myvm.DeptS != null)
            {
                LVRadio1.SetItemsSourceData<Depart, string>(myvm.DeptS, p => p.title, p => p.id, p => p.pid, myvm.RootId, SelId);
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // 所有控件加载后，所有操作
            Ref();
        }

        #region "数据列表选择菜单相应"

        private void Update_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
        public class PersonIdIsString
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string ParentId { get; set; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // GetSelId gives the selected id at index 0 and its title at index 1. An id of "0" is
            // mapped to RootId and MyTitle, so choosing it makes the root the parent.
            ArrayList tpA = LVRadio1.GetSelId();
            SelId = tpA[0].ToString();
            if (SelId == "0")
            {
                SelId = myvm.RootId;
                ParTitle = myvm.MyTitle;
            }
            else
            {
                ParTitle = tpA[1].ToString();
            }
            Close();
        }
    }
}
