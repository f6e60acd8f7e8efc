/*
 * Searches the WPF visual tree for FrameworkElements of a type, optionally filtered by Name. It
 * can search upward for the nearest ancestor, depth-first downward for the first descendant, or
 * downward collecting every match. An empty name matches any element of the type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PelroLor.Utils
{
    class ControlsSearchHelper
    {
        public static T GetParentObject<T>(DependencyObject obj, string name = "") where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);

            while (parent != null)
            {
                // The starting object is never tested. The walk begins at its parent and returns
                // null once the root is passed.
                if (parent is T && (((T)parent).Name == name | string.IsNullOrEmpty(name)))
                {
                    return (T)parent;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
        public static T GetChildObject<T>(DependencyObject obj, string name = "") where T : FrameworkElement
        {
            if (obj == null)
            {
                return null;
            }
            DependencyObject child = null;
            T grandChild = null;
            int vcount = 0;
            try
            {
                // GetChildrenCount throws for objects that are not visuals, so such nodes count as
                // having no match.
                vcount= VisualTreeHelper.GetChildrenCount(obj);
            }
            catch
            {
                return null;
            }
            for (int i = 0; i <= vcount - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                
                // A matching child is returned before its later siblings are checked. A
                // non-matching child's whole subtree is searched before the next sibling, and a
                // match's own descendants are not searched.
                if (child is T && (((T)child).Name == name | string.IsNullOrEmpty(name)))
                {
                    return (T)child; 
                }
                else
                {
                    grandChild = GetChildObject<T>(child, name);
                    if (grandChild != null)
                        return grandChild;
                }
            }
            return null;
        }
        public static List<T> GetChildObjects<T>(DependencyObject obj, string name = "") where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();
            int vcount = 0;
            try
            {
                vcount= VisualTreeHelper.GetChildrenCount(obj);
            }catch
            {
                return childList;
            }
            for (int i = 0; i <= vcount- 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    if (((T)child).Name == name||string.IsNullOrEmpty(name))
                    {
                        childList.Add((T)child); 
                    }
                }
                // Every child's subtree is searched even when the child itself matched, so nested
                // matches are all collected in pre-order.
                childList.AddRange(GetChildObjects<T>(child, name));
            }
            return childList;
        }
    }
}
