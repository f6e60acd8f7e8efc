/*
 * Code-behind for an operator list grouped by department. On load it fills LVDisplay1 from DeptS
 * using title, id and pid below RootId, and subscribes to SaveData so that picking a department
 * sets the label, Id and Members and reloads the users. GoAdd opens SelOperator with this window
 * as owner; it calls back DealSels, which merges the chosen ids into Members and saves through
 * UpdateBelong.
 */
namespace PelroLor.Views;

using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

public partial class OperatorL : Window
{
    OperatorLViewModel myvm;

    public string RetMsg = string.Empty;

    public OperatorL()
    {
        RetMsg = "";
        myvm = new OperatorLViewModel();
        this.DataContext = myvm;
        myvm.myPage = this;
        this.InitializeComponent();
    }

    private void OnExit(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void GetForColor(object sender, MouseButtonEventArgs e)
    {
        var point = e.GetPosition(dgDataSource);
        // Walks up from the clicked element to its DataGridRow and stores that row's Foreground in
        // the grid's Tag; clicks outside a row leave Tag unchanged.
        for (DependencyObject aVar = dgDataSource.InputHitTest(point) as DependencyObject; aVar != null; aVar = VisualTreeHelper.GetParent(aVar))
        {
            if (aVar is DataGridRow)
            {
                Brush bgc = ((DataGridRow)aVar).Foreground;
                dgDataSource.Tag = bgc.ToString();
                break;
            }
        }
    }

    private void OnLoad(object sender, RoutedEventArgs e)
    {
        //初始化窗口位置
        FunctionHelp.SetCenter(this);

        // Without department data the tree is left empty.
        if (myvm.DeptS != null)
        {
            this.LVDisplay1.SetItemsSourceData(myvm.DeptS, p => p.title, p => p.id, p => p.pid, myvm.RootId);
        }

        //得到Lvdisplay的引用,再强制指定他的选中事件
        LVDisplay thisObj = ControlsSearchHelper.GetChildObject<LVDisplay>(this, "");
        if (thisObj != null)
        {
            thisObj.SaveData += SaveDataEvent;
        }
    }

    public void SaveDataEvent(object mytag, string pTitle)
    {
        // The tag is expected to be a Depart; its member list becomes the set whose users are
        // loaded.
        Models.Depart item = mytag as Models.Depart;
        this.lblDepart.Text = item.title;
        myvm.Id = item.id;

        myvm.Members = item.member;
        myvm.GetUsers();
    }


    private void GoUser(object sender, RoutedEventArgs e)
    {
        FunctionHelp.CloseOpen("UserLPg");
        FunctionHelp.showInfo2(new UserL(), this);
    }

    private void GoAdd(object sender, RoutedEventArgs e)
    {
        // Id "0" means no department has been picked yet.
        if (myvm.Id == "0") { FunctionHelp.ShowAlert("请先选择归属部门！", 2); return; }
        FunctionHelp.CloseOpen("SelOperatorPg");
        FunctionHelp.showInfo2(new SelOperator(this), this);
    }

    public void DealSels(string Ids, int add)
    {
        // Only add 1 merges the ids; any other value saves the current Members unchanged.
        if (add == 1)
        {
            myvm.Members = FunctionHelp.Emerge(Ids, myvm.Members, ",", 1);
        }
        myvm.UpdateBelong();
    }
}
