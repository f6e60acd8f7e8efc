/*
 * A dialog that picks a shade colour and a doctor for a clinic. The caller reads the outcome from
 * DialogResult (true for OK, false for cancel, null for exit) and the public sel_color,
 * doctor_name and doctor_phone properties. Radio-button clicks update both those properties and
 * the view model. Adding a doctor goes through a DoctorM dialog and SelDocColViewModel.SaveDoctor.
 */
using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.Views
{
    /// <summary>
    /// SelDocCol.xaml 的交互逻辑
    /// </summary>
    public partial class SelDocCol : Window
    {
        public string sel_color { get; set; }
        public string doctor_name { get; set; }
        public string doctor_phone { get; set; }
        private SelDocColViewModel myvm { get; set; }
        public SelDocCol(string clinic_id, string _sel_color, string _doctor_name, string _doctor_phone, string _pro_type)
        {
            doctor_name = _doctor_name;
            doctor_phone = _doctor_phone;
            sel_color = _sel_color;
            // The caller's initial colour and doctor are copied into the view model so its
            // bindings start from them.
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
            myvm = new SelDocColViewModel(clinic_id, sel_color, _pro_type);
            myvm.DoctorName = doctor_name;
            myvm.DoctorPhone = doctor_phone;
            myvm.SelColor = sel_color;
            this.DataContext = myvm;
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = null;
            this.Close();
        }
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The "其他" choice or an empty colour needs the free-text box. A blank box shows a
            // message and keeps the dialog open; otherwise the trimmed text becomes the colour.
            if ("其他" == sel_color || "" == sel_color)
            {
                if (txtOther.Text.Trim() != "")
                {
                    sel_color = txtOther.Text.Trim();
                    myvm.SelColor = sel_color;
                }
                else
                {
                    FunctionHelp.ShowMsgBox("请先录入颜色！", 2);
                    return;
                }
            }
            // If no doctor was chosen, the view model's DoctorName and DoctorPhone are taken
            // instead.
            if (string.IsNullOrEmpty(doctor_name))
            {
                doctor_name = myvm.DoctorName;
                doctor_phone = myvm.DoctorPhone;
            }
            FunctionHelp.showWait(this, "");
            // Setting DialogResult on a modal window already ends ShowDialog, so Close only
            // completes the shutdown.
            this.DialogResult = true;
            FunctionHelp.hideWait(this, "");
            this.Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void Rd_Click(object sender, RoutedEventArgs e)
        {
            // The radio button's caption is the colour value, and the free-text row is visible
            // only while "其他" is selected.
            sel_color = ((RadioButton)sender).Content.ToString();
            myvm.SelColor = sel_color;
            if ("其他" == sel_color)
            {
                tdOther.Visibility = Visibility.Visible;
            }
            else
            {
                tdOther.Visibility = Visibility.Collapsed;
            }
        }
        private void Doc_Click(object sender, RoutedEventArgs e)
        {
            doctor_name = ((RadioButton)sender).Content.ToString();
            // Each doctor radio button carries the phone number in its Tag, so a button without a
            // Tag throws here.
            doctor_phone = ((RadioButton)sender).Tag.ToString();
            myvm.DoctorName=doctor_name;
            myvm.DoctorPhone=doctor_phone;
        }
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            DoctorM DocM = new DoctorM();
            // The doctor is saved only when the DoctorM dialog returns true.
            if (FunctionHelp.showInfo(DocM, this, this) == true)
            {
                myvm.SaveDoctor(DocM.Name, DocM.Phone);
            }
        }
    }
}
