using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace PelroLor.Utils
{
    /// <summary>
    /// 扩展的命令参数：触发事件的控件、事件参数和 CommandParameter
    /// </summary>
    public class ExCommandParameter
    {
        public DependencyObject Sender { get; set; }
        public EventArgs EventArgs { get; set; }
        public object Parameter { get; set; }
    }

    /// <summary>
    /// 事件触发时以 ExCommandParameter 执行 Command
    /// </summary>
    public class ExInvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(ExInvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(ExInvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            var exParameter = new ExCommandParameter
            {
                Sender = AssociatedObject,
                EventArgs = parameter as EventArgs,
                Parameter = CommandParameter
            };
            if (Command != null && Command.CanExecute(exParameter))
            {
                Command.Execute(exParameter);
            }
        }
    }
}
