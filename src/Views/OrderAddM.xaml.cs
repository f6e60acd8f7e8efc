/*
 * Edits an existing order in a window. The constructor turns the passed submission's display text
 * into codes and seeds a view model, which then loads the color and doctor choices. The
 * radio-button handlers record the chosen color and doctor on the view model. The save handler
 * checks both before asking the view model to update the order, and on success it refreshes a
 * PatientS owner and closes.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderAddM.xaml 的交互逻辑
    /// </summary>
    public partial class OrderAddM : Window
    {
        private Result myres;
        private Canvas mycanvas;
        private Window myPageW;
        private OrderAddViewModel myvm;
        public OrderAddM(OrderDet _OrderUpdate, OrderSubmit _OrderSave)
        {
            // The id is parsed and negated before it reaches the view model, so "15" becomes -15;
            // a non-numeric id throws here.
            myvm = new OrderAddViewModel(-int.Parse(_OrderUpdate.id), 0);
            myPageW = this;
            myvm.myPageW = myPageW;
            this.DataContext = myvm;
            InitializeComponent();
            // This changes the caller's object in place: "男" becomes "1", and any other value,
            // null included, becomes "2".
            _OrderSave.patient_sex = _OrderSave.patient_sex == "男" ? "1" : "2";
            _OrderSave.type = _OrderSave.type == "全流程" ? "1" : "2";
            _OrderSave.is_test = _OrderUpdate.is_test;
            myvm.OrderSave = _OrderSave;
            myvm.OrderUpdate = _OrderUpdate;
            myvm.SelColor = _OrderSave.color;
            myvm.DoctorName = _OrderSave.doctor_name;
            myvm.DoctorPhone = _OrderSave.doctor_phone;
            // The current color and doctor are set before these lists load.
            myvm.GetColors();
            myvm.GetDoctors();
        }

        private void GoExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 更新订单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GoSave(object sender, RoutedEventArgs e)
        {
            //颜色处理
            if ("其他" == myvm.SelColor || "" == myvm.SelColor)
            {
                // When "其他" or no color is chosen, the trimmed free text becomes the color; if
                // that text is blank, saving stops.
                if (txtOther.Text.Trim() != "")
                {
                    myvm.SelColor = txtOther.Text.Trim();
                }
                else
                {
                    FunctionHelp.ShowMsgBox("请先录入颜色！", 2);
                    return;
                }
            }
            //医生处理
            if (myvm.DoctorName == "")
            {
                FunctionHelp.ShowMsgBox("请选择医生！", 2);
                return;
            }
            // If the update fails, the window stays open so the user can retry.
            if (myvm.UpdateOrder())
            {
                if(this.Owner is PatientS)
                { ((PatientS)this.Owner).DgRefresh(0); }
                this.Close();
            }
        }

        /// <summary>
        /// 选择颜色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rd_Click(object sender, RoutedEventArgs e)
        {
            myvm.SelColor = (sender as RadioButton).Content.ToString();
            if ("其他" == myvm.SelColor)
            { tdOther.Visibility = Visibility.Visible; }
            else
            { tdOther.Visibility = Visibility.Collapsed; }
        }

        /// <summary>
        /// 选择医生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Doc_Click(object sender, RoutedEventArgs e)
        {
            myvm.DoctorName = (sender as RadioButton).Content.ToString();
            // Each doctor button's Tag carries that doctor's phone.
            myvm.DoctorPhone = (sender as RadioButton).Tag.ToString();
        }
    }
}
