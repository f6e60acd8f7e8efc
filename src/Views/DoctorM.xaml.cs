using System.Windows;

namespace PelroLor.Views
{
    /// <summary>
    /// DoctorM.xaml 的交互逻辑：录入新医生的姓名和电话（SelDocCol 添加医生）
    /// </summary>
    public partial class DoctorM : Window
    {
        /// <summary>
        /// 医生姓名
        /// </summary>
        public new string Name { get; set; }

        /// <summary>
        /// 医生电话
        /// </summary>
        public string Phone { get; set; }

        public DoctorM()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Name = txtName.Text.Trim();
            Phone = txtPhone.Text.Trim();
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
