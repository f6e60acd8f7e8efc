using PelroLor.Models;
using PelroLor.Utils;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// PosBtn.xaml 的交互逻辑：牙位按钮，右键菜单把牙位、材料和操作（isNew）交给订单窗口（OrderAdd.RefBtnEvent）
    /// 内容为牙位，Tag 为 JtValue（0-修复 1-种植），DataContext 为所属材料
    /// </summary>
    public partial class PosBtn : Button
    {
        public delegate void DgRefDelegate(string myName, string jtValue, string rawGoodsName, string rawPos, string chiType, string proid, int isNew);
        public event DgRefDelegate ReadData;

        public PosBtn()
        {
            InitializeComponent();
        }

        private void OnMenu(object sender, RoutedEventArgs e)
        {
            Material mat = this.DataContext as Material;
            if (mat == null || ReadData == null)
            {
                return;
            }
            string myName = this.Content == null ? mat.Pos : this.Content.ToString();
            int isNew = int.Parse(((MenuItem)sender).Tag.ToString());
            if (isNew == 8)
            {//牙位/除：RefBtnEvent 从“/”后取需排除的牙位
                if (string.IsNullOrEmpty(myName)) return;
                string exclude = FunctionHelp.ShowPrompt("请输入需排除的牙位", myName.Substring(0, 1), this).data as string;
                if (string.IsNullOrEmpty(exclude)) return;
                myName += "/" + exclude;
            }
            ReadData(myName, this.Tag == null ? "0" : this.Tag.ToString(), mat.GoodsName, mat.Pos, mat.chi_type, mat.proid, isNew);
        }
    }
}
