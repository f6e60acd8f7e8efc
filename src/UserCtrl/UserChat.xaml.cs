using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Views;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// UserChat.xaml 的交互逻辑：订单详情内嵌的沟通记录（ChatViewModel 取 /pc/chat/getHistoryList）
    /// </summary>
    public partial class UserChat : UserControl
    {
        private ChatViewModel myvm;

        public static readonly DependencyProperty OIdProperty =
            DependencyProperty.Register("OId", typeof(string), typeof(UserChat), new PropertyMetadata(null, OnOIdChanged));

        public string OId
        {
            get { return (string)GetValue(OIdProperty); }
            set { SetValue(OIdProperty, value); }
        }

        public UserChat()
        {
            InitializeComponent();
        }

        private static void OnOIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UserChat).OnRefFC();
        }

        /// <summary>
        /// 订单变更后重新读取沟通记录
        /// </summary>
        public void OnRefFC()
        {
            if (string.IsNullOrEmpty(OId))
            {
                return;
            }
            myvm = new ChatViewModel(OId, "0");
            myList.DataContext = myvm;
        }

        /// <summary>
        /// 关闭详情时如 Chat 窗口一样缓存记录并通知主窗口
        /// </summary>
        public void OnExit(int switching)
        {
            if (myvm == null)
            {
                return;
            }
            if (myvm.MessagesNew != null && myvm.MessagesNew.Length != 0)
            {
                FunctionHelp.SetChat(myvm.OId, myvm.startTime, myvm.MessagesNew);
            }
            Main main = Application.Current.Windows.OfType<Main>().FirstOrDefault();
            if (main != null)
            {
                main.resetChatW(switching);
            }
        }
    }
}
