// Stands in for the host framework's NationalInstruments.Core.VisualTreeWalker: finds the descendants of a type in an
// element's visual tree, depth first, each element before its children.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.Core
{
    public static class VisualTreeWalker
    {
        public static T FindVisualChild<T>(this DependencyObject parent)
            where T : DependencyObject
        {
            return FindVisualChildren<T>(parent).FirstOrDefault();
        }

        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent)
            where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                {
                    yield return match;
                }
                foreach (var descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
