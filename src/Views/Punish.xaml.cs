/*
 * Edits one penalty record in a window bound to a PunishViewModel built from the three constructor
 * arguments. Picking a violation type copies its reason, result, content and amount into the view
 * model. OK submits a new record when Id is "0" and an update otherwise, showing a wait indicator
 * during the call. The window closes whatever the outcome.
 */
using PelroLor.Utils;
using PelroLor.Models;
using PelroLor.ViewModels;
using System;
using System.Windows;


using ZXing;
using System.Drawing.Imaging;
using ZXing.QrCode;

namespace PelroLor.Views
{
    public partial class Punish : System.Windows.Window
    {
        private PunishViewModel myvm;
        public string RetMsg = string.Empty;
        /// <summary>
        /// Set to 1 while a submission runs; Ok_Click returns at once while it is set, so a second
        /// click cannot submit twice.
        /// </summary>
        private int Loading;
        public Punish(string _oId, string _illegal_design, string _id)
        {
            myvm = new PunishViewModel(_oId, _illegal_design, _id);
            this.DataContext = myvm;
            InitializeComponent();
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (Loading == 1)
            {
                return;
            }
            Loading = 1;
            FunctionHelp.showWait(this, "");
            bool res = true;
            // Id "0" marks a record that has not been saved yet, so it is created; any other id is
            // edited.
            if (myvm.Id == "0")
            {
                res = myvm.SetPunish();
            }
            else
            {
                res = myvm.EditPunish();
            }

            Loading = 0;
            // The success text is passed to hideWait only when the call returned true; a false
            // result passes empty text.
            if (res)
            {
                FunctionHelp.hideWait(this, "提交成功！");
            }
            else
            {
                FunctionHelp.hideWait(this, "");
            }
            Close();
        }

        private void setWgpd(object sender, EventArgs e)
        {
            VioConfig _vio = (sender as System.Windows.Controls.ComboBox).SelectedItem as VioConfig;
            // Returns when the selection is cleared or is not a VioConfig, leaving the current
            // fields as they are.
            if (_vio == null)
            {
                return;
            }
            myvm.PResaon = _vio.resaon;
            myvm.PResult = _vio.result;
            myvm.PContent = _vio.content;
            myvm.PAmount = _vio.amount;
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }
    }
}
