/*
 * Department maintenance window. DepartLViewModel holds the selected department and the edit
 * state, and LVDisplay1 shows its DeptS list as a tree built from id and pid under RootId.
 * Choosing a node raises SaveData, and SaveDataEvent copies that Depart into the view model and
 * the name box. The view model reaches this window through myPage and calls Deal to apply a change
 * to the matching tree node. Choosing a parent opens DepartS on the same view model and reads back
 * its SelId and ParTitle.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace PelroLor.Views
{
    public partial class DepartL : Window
    {
        private DepartLViewModel myvm;

        // 公共变量
        public string Name { get; set; }

        public string SelId { get; set; }

        public DepartL()
        {
            // Starts with no selection; "0" is also the id that Update_Click treats as nothing
            // selected.
            Name = "";
            SelId = "0";
            myvm = new DepartLViewModel();
            DataContext = myvm;
            // Gives the view model a reference to this window, through which it can call Deal.
            myvm.myPage = this;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }

        private void Ref()
        {
            // When DeptS is null the tree stays empty. The lambdas give each item's label, key and
            // parent key, and RootId is the parent value of the top-level nodes.
            if (myvm.DeptS != null)
            {
                LVDisplay1.SetItemsSourceData<Depart, string>(myvm.DeptS, p => p.title, p => p.id, p => p.pid, myvm.RootId);
            }
        }

        public void Deal(int flag, string pars, string parsNew)
        {
            // Builds a Depart from the view model's current fields to store on the tree node, and
            // SaveDataEvent later reads that tag back as a Depart.
            Depart tp = new Depart();
            tp.id = myvm.Id;
            tp.title = myvm.DepTitle;
            tp.pid = myvm.PId;
            tp.leader_id = myvm.Leader_Id;

            // Only flag 2 also refreshes the name text box; other flags change the tree alone.
            if (flag == 2)
            {
                txtname.Text = myvm.DepTitle;
            }
            LVDisplay1.DealTreeNode(flag, myvm.Id, myvm.DepTitle, tp, pars, parsNew);
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // 所有控件加载后，所有操作
            LVDisplay ctrl = ControlsSearchHelper.GetChildObject<LVDisplay>(this, "");
            // Without a found LVDisplay the SaveData handler is never attached, so choosing a node
            // would not fill the form.
            if (ctrl != null)
            {
                // 获取已创建的实例，根据名称
                ctrl.SaveData += new LVDisplay.DgRefDelegate(SaveDataEvent);   // 绑定子窗口事件到Mian刷新
            }
            Ref();
        }

        public void SaveDataEvent(object mytag, string pTitle)
        {
            // The cast assumes every node tag is a Depart, as built in Deal.
            Depart tpItem = mytag as Depart;

            txtname.Text = tpItem.title;
            SelId = tpItem.id;

            myvm.Id = tpItem.id;
            myvm.DepTitle = tpItem.title;
            myvm.Leader_Id = tpItem.leader_id;
            // Leader is optional; when it is absent, Leader_Name keeps its previous value.
            if (tpItem.leader != null)
            {
                myvm.Leader_Name = tpItem.leader.name;
            }
            myvm.PId = tpItem.pid;
            myvm.Remark = tpItem.remark;

            // An empty parent title means a top-level department, so the root caption MyTitle is
            // shown as its parent.
            if (pTitle == "")
            {
                myvm.ParTitle = myvm.MyTitle;
            }
            else
            {
                myvm.ParTitle = pTitle;
            }
        }

        #region //按钮控制

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            // An empty title or an id of "0" means no department is loaded, so an alert is shown
            // and edit mode stays off.
            if (myvm.DepTitle == "" || myvm.Id == "0")
            {
                FunctionHelp.ShowAlert("请先选择需要修改的部门！", 2);
                return;
            }
            // Parent ids are gathered before edit mode is switched on; the view model uses the
            // strings "1" and "0" as its edit flag.
            myvm.ParIds = myvm.GetPars();
            myvm.IsEdit = "1";
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            myvm.IsEdit = "0";
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Prepares the view model for adding. When no parent title is left, the new department
            // defaults to the root, using RootId and MyTitle.
            myvm.initEdit(1);
            if (String.IsNullOrEmpty(myvm.ParTitle))
            {
                myvm.ParTitle = myvm.MyTitle;
                myvm.PId = myvm.RootId;
            }

            // The name box is cleared directly as well as through the view model.
            myDepName.Text = "";
            myvm.IsEdit = "1";
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region //选择

        private void AUserKeyUp(object sender, KeyEventArgs e)
        {
            string EdtTxt = (sender as System.Windows.Controls.ComboBox).Text.Trim();
            (sender as System.Windows.Controls.ComboBox).IsDropDownOpen = true;
            // The drop-down is opened first so that the list fetched by GetAUserList is visible
            // while typing.
            myvm.GetAUserList();
        }

        // 上级部门选择 ///////////////////////////////////////////////

        private void OnSelPar(object sender, RoutedEventArgs e)
        {
            // Reloads the department list so the picker shows current data.
            myvm.GetDepartment();
            if (String.IsNullOrEmpty(myvm.ParTitle))
            {
                myvm.ParTitle = myvm.MyTitle;
                myvm.PId = myvm.RootId;
            }
            // DepartS shares this view model and takes its PId and ParTitle as its starting
            // selection.
            DepartS myPg = new DepartS(myvm);
            myPg.Owner = ControlsSearchHelper.GetParentObject<Window>(this, "");
            myPg.ShowDialog();
            // Read back without checking how the picker closed. If it closed without OK, SelId and
            // ParTitle still hold their starting values, so the parent is unchanged.
            myvm.PId = myPg.SelId;
            myvm.ParTitle = myPg.ParTitle;
        }

        #endregion
    }
}
