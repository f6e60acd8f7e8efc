using PelroLor.Views;

namespace PelroLor.ViewModels
{
    /// <summary>
    /// 牙模图上传页（Main 的 runFrame）：订单详情与加工单相同，另有对颌提示
    /// </summary>
    class OrderPicUpViewModel : OrderPrintViewModel
    {
        public OrderPicUpViewModel(string _OId) : base(_OId)
        {
        }

        private string hsCheck;

        public string HsCheck
        {
            get { return hsCheck; }
            set { SetProperty(ref hsCheck, value); }
        }

        public new OrderPicUp myPage;
    }
}
