/*
 * Static helpers over WPF element trees: detaching a child, climbing to the nearest ancestor of a
 * type, and gathering every descendant of a type. Climbing prefers visual parents and falls back
 * to logical ones, while gathering follows logical children only.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ArduinoVP.Utils
{
    public static class WpfUtils
    {
        /// <summary>
        /// Takes a child out of whatever panel or content control holds it.
        /// </summary>
        public static void RemoveChild(DependencyObject parent, UIElement child)
        {
            Panel panel = parent as Panel;
            // A panel drops the child from its collection; content controls and decorators are
            // cleared only when they hold this exact child, and any other parent is left alone.
            if (panel != null)
            {
                panel.Children.Remove(child);
                return;
            }
            ContentControl content = parent as ContentControl;
            if (content != null && content.Content == child)
            {
                content.Content = null;
                return;
            }
            Decorator decorator = parent as Decorator;
            if (decorator != null && decorator.Child == child)
            {
                decorator.Child = null;
            }
        }

        public static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            // The start element is returned if it is already a T; running out of parents yields
            // null.
            while (element != null && !(element is T))
            {
                element = VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            }
            return (T)element;
        }

        public static ICollection<T> FindTypedElements<T>(DependencyObject root) where T : DependencyObject
        {
            List<T> found = new List<T>();
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                DependencyObject element = child as DependencyObject;
                if (element != null)
                {
                    if (element is T)
                    {
                        found.Add((T)element);
                    }
                    // Recursion descends below every child, matching or not, so each match
                    // precedes its own nested matches.
                    found.AddRange(FindTypedElements<T>(element));
                }
            }
            return found;
        }
    }
}
