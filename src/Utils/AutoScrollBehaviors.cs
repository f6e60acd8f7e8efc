/*
 * Keeps a ListBox's selected item in view. Attaching subscribes to SelectionChanged and detaching
 * unsubscribes. Each change that leaves a non-null selection queues a layout update and then a
 * ScrollIntoView call on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace PelroLor.Utils
{
    public class AutoScrollBehavior : Behavior<ListBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }
        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox)
            {
                var listbox = sender as ListBox;
                if (listbox.SelectedItem != null)
                {
                    // BeginInvoke defers the scroll until after the current selection handling
                    // finishes. UpdateLayout runs first so ScrollIntoView works from current item
                    // positions.
                    listbox.Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                            {
                                listbox.UpdateLayout();
                                listbox.ScrollIntoView(listbox.SelectedItem);
                            }));
                }
            }
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }
    }
}
