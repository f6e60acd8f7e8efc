// Stand-in for Microsoft.Expression.Interactions (Blend SDK, not served here): ChangePropertyAction,
// which sets a property of the named element (or of the element the trigger sits on) to Value.
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactions", "Microsoft.Expression.Interactivity.Core")]

namespace Microsoft.Expression.Interactivity.Core
{
    public class ChangePropertyAction : TriggerAction<DependencyObject>
    {
        public string PropertyName { get; set; }

        public string TargetName { get; set; }

        public object Value { get; set; }

        protected override void Invoke(object parameter)
        {
            object target = AssociatedObject;
            if (!string.IsNullOrEmpty(TargetName))
                target = (AssociatedObject as FrameworkElement)?.FindName(TargetName);
            var property = target?.GetType().GetProperty(PropertyName);
            if (property == null)
                return;
            object value = Value;
            if (value is string text && property.PropertyType != typeof(string))
                value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text);
            property.SetValue(target, value);
        }
    }
}
