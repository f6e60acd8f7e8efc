/*
 * A dialog that lets the user pick a factory, a designer and a status for one order, then writes
 * the choice back through one of three detail pages. The constructor picks which page type to hold
 * from IsRet ("2" OrderTDetail, "1" OrderRDetail, anything else OrderDetail) and seeds the view
 * model and the fid, sid and status fields. The radio-button handlers change those fields.
 * Ok_Click runs a model-image check when factory "12" is involved, then hands off to SaveT, SaveR
 * or SaveD by IsRet. With audit "1" each save calls PassAudit on the page's view model; otherwise
 * it sends the edits and refreshes the page's bound text boxes.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PelroLor.Views {
    /// <summary>
    /// PopAudit.xaml 的交互逻辑
    /// </summary>
    public partial class PopAudit: Window {
        /// <summary>
        /// The Old fields keep the values passed in, so SaveD can send only what changed. status
        /// starts at "-1", meaning no status radio has been clicked yet, and the save methods check
        /// for that before sending a status edit.
        /// </summary>
        public PopAudit(string _oid,object _myPage, string isRet,string _fid,string _sid,string _status,string _uid,string _audit,string _type,string _showDes,int _ks,string _hasUped) {
            myvm = new PopAuditViewModel(_oid, _uid, _type, _showDes,_fid);
            this.fid = _fid;
            this.sid = _sid;
            this.fidOld = _fid;
            this.sidOld = _sid;
            this.statusOld = _status;
            this.ks = _ks;
            this.hasUped = _hasUped;
            this.status = "-1";
            this.audit = _audit;
            myvm.FId = _fid;
            myvm.SId = _sid;
            myvm.Status = _status;
            this.IsRet = isRet;
            // A rework order (IsRet "1") with no designer (sid "0") forces ShowDes to "0" and sets
            // the notice. Otherwise the notice is set only when the view model already chose
            // ShowDes "0". OnShowDes turns it back to "1".
            if (this.sid == "0" && isRet == "1") {
                myvm.ShowInfor = "请注意！此返工单无设计师，若仍需选择，请点击此处!";
                myvm.ShowDes = "0";
            } else if (myvm.ShowDes == "0") {
                myvm.ShowInfor = "请注意！此类订单无需选择设计师，若仍需选择，请点击此处!";
            }
            // DataContext is set before InitializeComponent, so the XAML bindings resolve against
            // myvm when they are first created.
            myvm.myPage = this;
            this.DataContext = myvm;
            InitializeComponent();
            // With audit "1" the status grid is hidden, so no status radio can be clicked and
            // status stays "-1" through the save.
            if (audit == "1")
            {
                gridStatus.Visibility = Visibility.Collapsed;
            }
            // The cast must match IsRet. A mismatched type throws InvalidCastException, which the
            // empty catch swallows, leaving all three page fields null.
            if (_myPage != null) {
                try {
                    if (IsRet == "2") {
                        myPageT = (OrderTDetail)_myPage;
                    } else if (IsRet=="1") {
                        myPageR = (OrderRDetail)_myPage;
                    }else {
                        myPageD = (OrderDetail)_myPage;
                    }
                } catch { }
                
            }
            this.listR.PreviewMouseWheel += PreviewMouseWheel;
            this.listT.PreviewMouseWheel += PreviewMouseWheel;
        }
        int ks { set; get; }
        string hasUped = string.Empty;
        OrderDetail myPageD;
        OrderRDetail myPageR;
        OrderTDetail myPageT;
        PopAuditViewModel myvm;
        /// <summary>
        /// Raises a copy of the wheel event on the ListBox itself, so it bubbles from the list up
        /// to its ancestors and lets an enclosing scroll area scroll.
        /// </summary>
        private void PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            MouseWheelEventArgs args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            args.RoutedEvent = UIElement.MouseWheelEvent;
            args.Source = sender;
            (sender as ListBox).RaiseEvent(args);
        }
        public string RetMsg = string.Empty;
        /// <summary>
        /// For a rework order, declining the confirm rechecks the radio in the same ListBox whose
        /// Tag equals the current fid, restoring the previous choice. Clicking the factory that is
        /// already selected clears it: fid "12" clicked again becomes fid "0" with an empty
        /// Company. Otherwise fid and Company take the radio's Tag and Content.
        /// </summary>
        private void Factory_Click(object sender, RoutedEventArgs e) {
            RadioButton radio = (RadioButton)sender;
            if (radio != null && radio.Tag != null && myvm != null) {
                if (IsRet == "1") {
                    bool _confirm = false;
                    // showConfirm is compared with false, so this branch runs when the user
                    // declines.
                    if (FunctionHelp.showConfirm("此件是返工件，确定要重新指定加工厂吗？", this) == _confirm) {
                        radio.IsChecked = false;
                        var radios = ControlsSearchHelper.GetChildObjects<RadioButton>(ControlsSearchHelper.GetParentObject<ListBox>(radio, ""), "");
                        foreach (RadioButton r in radios) {
                            if (r.Tag.ToString() == this.fid) {
                                r.IsChecked = true;
                            }
                        }
                        return;
                    }
                }
                string t = radio.Tag.ToString();
                if (this.fid == t) {
                    this.fid = "0";
                    Company = "";
                    radio.IsChecked = false;
                    return;
                }
                this.fid = radio.Tag.ToString();
                Company = radio.Content.ToString();
            }
        }
        public string Company = string.Empty;
        public string Designor = string.Empty;
        /// <summary>
        /// Same confirm-and-restore rule as Factory_Click, matched against sid. Unlike factories,
        /// clicking the current designer again does not clear the choice.
        /// </summary>
        private void Design_Click(object sender, RoutedEventArgs e) {
            RadioButton radio = sender as RadioButton;
            if (radio.Tag != null && myvm != null) {
                if (IsRet == "1") {
                    bool _confirm = false;
                    if (FunctionHelp.showConfirm("此件是返工件，确定要重新指定设计师吗？", this) == _confirm) {
                        radio.IsChecked = false;
                        var radios = ControlsSearchHelper.GetChildObjects<RadioButton>(ControlsSearchHelper.GetParentObject<ListBox>(radio, ""), "");
                        foreach (RadioButton r in radios) {
                            if (r.Tag.ToString() == this.sid) {
                                r.IsChecked = true;
                            }
                        }
                        return;
                    }
                }
                this.sid = radio.Tag.ToString();
                Designor = radio.Content.ToString();
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        /// <summary>
        /// fid and sid hold the current selection as strings, with "0" meaning none. The Old copies
        /// are the values the dialog opened with.
        /// </summary>
        public string fid = string.Empty;
        public string sid = string.Empty;
        public string status = string.Empty;
        public string fidOld = string.Empty;
        public string sidOld = string.Empty;
        public string statusOld = string.Empty;
        public string statusName = string.Empty;
        public string audit = string.Empty;
        public string IsRet = string.Empty;
        /// <summary>
        /// Set to 1 while an OK run is queued or running, so a second click returns at once.
        /// </summary>
        int Loading = 0;
        /// <summary>
        /// preventSec is called with false on entry and with true on each early exit. The work runs
        /// through Dispatcher.BeginInvoke, so it executes on the UI thread after this handler has
        /// returned.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e) {
            FunctionHelp.preventSec(sender, false);
            if (Loading == 1) {
                FunctionHelp.preventSec(sender, true);
                return;
            }
            Loading = 1;

            this.Dispatcher.BeginInvoke(() => {
                // The image check applies only to factory "12", and only when the factory differs
                // from the view model's OldFid or the status is one of the listed values. For
                // example, fid "12" with OldFid "12" and Status "1" skips it.
                if (fid == "12" && (myvm.OldFid != fid || myvm.Status == "2" || myvm.Status == "3" || myvm.Status == "31" || myvm.Status == "4" || myvm.Status == "5" || myvm.Status == "6" || myvm.Status == "7")) {
                    int _cut = 0;
                    // The path is relative, so it resolves against the process's current working
                    // directory.
                    string path = $@"OrderImg\{myvm.oId}";
                    // _cut = 1 means the image counts as captured: the folder holds at least one
                    // file and, when hasUped is "1", was also written within the last hour. A last
                    // write 30 minutes ago gives 0.5 < 1 and counts; 2 hours ago does not.
                    if (Directory.Exists(path) && Directory.GetFiles(path).Length > 0) {
                        if (hasUped == "1") {
                            DateTime creationTime = Directory.GetLastWriteTime(path);
                            if (DateTime.Now.Subtract(creationTime).TotalHours < 1) {
                                _cut = 1;
                            }
                        }else {
                            _cut = 1;
                        }
                        
                    }
                    string isCut = string.Empty;
                    if (_cut == 0) {
                        // A missing image prompts only when hasUped is "0" or the order is rework.
                        // Otherwise, for example hasUped "1" with a stale folder, it goes on with
                        // an empty isCut and no question.
                        if (hasUped == "0" || IsRet == "1") {
                            bool _confirm = false;
                            if (FunctionHelp.showConfirm("未截取加工模型图！继续通过审核吗？", this) == _confirm) {
                                FunctionHelp.preventSec(sender, true);
                                Loading = 0;
                                return;
                            }
                            // A null msg is taken as a cancel and an empty data as no reason; both
                            // abort and reset Loading. A given reason is stored with SetNoPic and
                            // passed to RunPic.
                            Result _reason = FunctionHelp.ShowPrompt("请输入原因：", "", this);
                            if (_reason.msg == null) {
                                FunctionHelp.preventSec(sender, true);
                                Loading = 0;
                                return;
                            } else {
                                if (_reason.data.ToString() == "") {
                                    FunctionHelp.preventSec(sender, true);
                                    Loading = 0;
                                    return;
                                } else {
                                    isCut = _reason.data.ToString();
                                    myvm.SetNoPic(myvm.oId, isCut);
                                }
                            }
                        }
                    }
                    // RunPic goes to whichever page field the constructor set, with isCut either
                    // empty or the reason entered.
                    if (myPageD != null) {
                        myPageD.RunPic(myvm.oId, isCut);
                    }
                    if (myPageR != null) {
                        myPageR.RunPic(myvm.oId, isCut);
                    }
                    if (myPageT != null) {
                        myPageT.RunPic(myvm.oId, isCut);
                    }
                }
                // When CheckFlict(1) is true, the save is skipped and the window stays open.
                if (myvm.CheckFlict(1)) {
                    return;
                }
                if (audit == "1") {
                    FunctionHelp.showWait(this, "");
                }
                bool result = false;
                // An IsRet other than "0", "1" or "2" saves nothing and leaves result false, but
                // the window still closes.
                switch (IsRet) {
                    case "2":
                        result = SaveT();
                        break;
                    case "1":
                        result = SaveR();
                        break;
                    case "0":
                        result = SaveD();
                        break;
                }

               
                Loading = 0;
                if (audit == "1") {
                    if (result) {
                        FunctionHelp.hideWait(this, "提交成功！");
                    } else {
                        FunctionHelp.hideWait(this, "");
                    }
                }
                // The window closes whether or not the save succeeded; a failing save has already
                // shown its own message.
                this.Close();
            });
        }

        /// <summary>
        /// Copies sid and fid into OrderUpdate and the display names into MyDesInfo and MyFactory,
        /// creating either object when null. On the audit path, a null PassAudit result is treated
        /// as no factory chosen. On success it sends status edit 8 only if a status radio was
        /// clicked, marks the main audit window for refresh, and calls CloseDeal. The non-audit
        /// path saves through SetStatus, then either reloads the project or rebinds the designer
        /// and status boxes, and finally calls OnRefFC.
        /// </summary>
        private bool SaveT() {
            OrderTDetailViewModel orderTDetail = (OrderTDetailViewModel)(myPageT.DataContext);
            orderTDetail.OrderUpdate.sid = sid;
            orderTDetail.OrderUpdate.fid = fid;
            if (orderTDetail.MyDesInfo == null) {
                orderTDetail.MyDesInfo = new DesInfo();
            }
            orderTDetail.MyDesInfo.nick_name = this.Designor;
            if (orderTDetail.MyFactory == null) {
                orderTDetail.MyFactory = new Factory();
            }
            orderTDetail.MyFactory.company = this.Company;
            string[] _datas = new string[] { "0" };
            if (audit == "1") {
                Result _r = orderTDetail.PassAudit();
                if (_r ==null) {
                    FunctionHelp.ShowMsgBox("请选择加工厂", 2);
                    return false;
                }
                if (FunctionHelp.CheckOnLine(_r.code)) {
                    try {
                        //更换状态
                        if (status != "-1") {
                            _datas[0] = myvm.Status;
                            orderTDetail.EditSingle(8, _datas, "");
                        }
                        // Exceptions from the status edit or the main-window cast are swallowed,
                        // so CloseDeal still runs.
                        var w = (OrderAudit)this.myPageT.MainWin;
                        if (w != null) {
                            (w.DataContext as OrderAuditViewModel).NeedRef = 1;
                            w.ResetChatInfor();
                        }
                    } catch (Exception) {

                    }
                    myPageT.CloseDeal();                    
                } else {
                    FunctionHelp.ShowMsgBox(_r.msg, 2);
                    return false;
                }
            } else {

                myvm.SetStatus(myvm.oId, sid, fid, myvm.Status);
                var my = myPageT.DataContext as OrderTDetailViewModel;
                my.OrderUpdate.status = status;
                my.OrderUpdate.status_name = statusName;
                // Company is only set by Factory_Click, so a non-empty Company or a cleared
                // factory triggers a full refProj; otherwise only the two text boxes are rebound.
                if (this.Company != "" || this.fid == "0") {
                    myPageT.refProj();
                } else {
                    if ((this.Designor != "" || sid == "0")) {
                        myPageT.txtDesignor.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("nick_name") {
                            Source = orderTDetail.MyDesInfo
                        });
                    }
                    myPageT.txtStatus.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("status_name") {
                        Source = orderTDetail.OrderUpdate
                    });
                }
                myPageT.OnRefFC();
            }
            return true;
        }
        /// <summary>
        /// Same steps as SaveT, applied to the OrderRDetail page and its view model.
        /// </summary>
        private bool SaveR() {
            OrderRDetailViewModel orderTDetail = (OrderRDetailViewModel)(myPageR.DataContext);
            orderTDetail.OrderUpdate.sid = sid;
            orderTDetail.OrderUpdate.fid = fid;
            if (orderTDetail.MyDesInfo == null) {
                orderTDetail.MyDesInfo = new DesInfo();
            }
            orderTDetail.MyDesInfo.nick_name = this.Designor;
            if (orderTDetail.MyFactory == null) {
                orderTDetail.MyFactory = new Factory();
            }
            orderTDetail.MyFactory.company = this.Company;
            string[] _datas = new string[] { "0" };
            if (audit == "1") {
                Result _r = orderTDetail.PassAudit();
                if (_r == null) {
                    FunctionHelp.ShowMsgBox("请选择加工厂", 2);
                    return false;
                }
                if (FunctionHelp.CheckOnLine(_r.code)) {
                    try {
                        //更换状态
                        if (status != "-1") {
                            _datas[0] = myvm.Status;
                            orderTDetail.EditSingle(8, _datas, "");
                        }
                        var w = (OrderAudit)this.myPageR.MainWin;
                        if (w != null) {
                            (w.DataContext as OrderAuditViewModel).NeedRef = 1;
                            w.ResetChatInfor();
                        }
                    } catch (Exception) {

                    }
                    myPageR.CloseDeal();
                } else {
                    FunctionHelp.ShowMsgBox(_r.msg, 2);
                    return false;
                }
            } else {

                myvm.SetStatus(myvm.oId, sid, fid, myvm.Status);
                var my = myPageR.DataContext as OrderRDetailViewModel;
                my.OrderUpdate.status = status;
                my.OrderUpdate.status_name = statusName;
                if (this.Company != "" || this.fid == "0") {
                    myPageR.refProj();
                } else {
                    if ((this.Designor != "" || sid == "0")) {
                        myPageR.txtDesignor.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("nick_name") {
                            Source = orderTDetail.MyDesInfo
                        });
                    }
                    myPageR.txtStatus.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("status_name") {
                        Source = orderTDetail.OrderUpdate
                    });
                }
                myPageR.OnRefFC();
            }
            return true;
        }
        /// <summary>
        /// With no page, only SetStatus is called and true is returned; a null OrderUpdate returns
        /// false. The audit path matches SaveT except that only NeedRef is set. The non-audit path
        /// sends a separate EditSingle per change: 6 for designer, 7 for factory, 8 for status,
        /// each only when it differs from the Old value. For example, sid "3"→"5" with fid
        /// unchanged sends only code 6.
        /// </summary>
        private bool SaveD() {
            if (myPageD == null) {
                myvm.SetStatus(myvm.oId, sid, fid, myvm.Status);
                return true;
            }
            OrderDetailViewModel orderDDetail = (OrderDetailViewModel)(myPageD.DataContext);
            if (orderDDetail.OrderUpdate == null) {
                return false;
            }
            orderDDetail.OrderUpdate.sid = sid;
            orderDDetail.OrderUpdate.fid = fid;
            if (orderDDetail.MyDesInfo == null) {
                orderDDetail.MyDesInfo = new DesInfo();
            }
            orderDDetail.MyDesInfo.nick_name = this.Designor;
            if (orderDDetail.MyFactory == null) {
                orderDDetail.MyFactory = new Factory();
            }
            orderDDetail.MyFactory.company = this.Company;
            string[] _datas = new string[] { "0" };
            if (audit == "1") {
                Result _r = orderDDetail.PassAudit();
                if (_r == null) {
                    FunctionHelp.ShowMsgBox("请选择加工厂", 2);
                    return false;
                }
                if (FunctionHelp.CheckOnLine(_r.code)) {
                    try {
                        //更换状态
                        if (status != "-1") {
                            _datas[0] = myvm.Status;
                            orderDDetail.EditSingle(8, _datas, "");
                        }
                        var w = ((OrderAudit)myPageD.MainWin).DataContext as OrderAuditViewModel;
                        w.NeedRef = 1;
                    } catch (Exception) {

                    }
                    myPageD.CloseDeal();
                } else {
                    FunctionHelp.ShowMsgBox(_r.msg, 2);
                    return false;
                }
            } else {
                //排版设计
                if (sid != sidOld) {
                    _datas[0] = sid;
                    // A return of 0 from edit 6 or 7 stops the save with false, so later edits are
                    // not sent.
                    if (orderDDetail.EditSingle(6, _datas, "") == 0) {
                        return false;
                    }
                }
                //加工厂
                if (fid != fidOld) {
                    _datas[0] = fid;
                    if (orderDDetail.EditSingle(7, _datas, "") == 0) {
                        return false;
                    }
                }
                //更换状态
                if (status != "-1" && status != statusOld) {
                    _datas[0] = myvm.Status;
                    orderDDetail.EditSingle(8, _datas, "");
                }
                
                if (this.Company != "" || this.fid == "0") {
                    myPageD.refProj();
                } else {
                    if ((this.Designor != "" || sid == "0")) {
                        myPageD.txtDesignor.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("nick_name") {
                            Source = orderDDetail.MyDesInfo
                        });
                    }
                    myPageD.txtStatus.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("status_name") {
                        Source = orderDDetail.OrderUpdate
                    });
                }
                myPageD.OnRefFC();
            }
            return true;
        }

        /// <summary>
        /// myvm.Status is the value the save methods send with SetStatus and edit 8, and the value
        /// the factory-"12" check inspects.
        /// </summary>
        private void Status_Click(object sender, RoutedEventArgs e) {
            RadioButton radio = sender as RadioButton;
            this.status = radio.Tag.ToString();
            this.statusName = radio.Content.ToString();
            myvm.Status = status;
        }

        private void OnShowDes(object sender, MouseButtonEventArgs e) {
            myvm.ShowDes = "1";
        }

        /// <summary>
        /// Busy is set on the UI thread, RefDesigner runs on a thread-pool task, and Busy returns
        /// to 0 once it finishes.
        /// </summary>
        private void OnRefresh(object sender, RoutedEventArgs e) {
            myvm.Busy = 1;
            Task.Run(new Func<Task>(async () => {
                myvm.RefDesigner();
                myvm.Busy = 0;
            }));
        }
    }
}
