using System.Windows;
using System.Windows.Media;

namespace ChonkRevit2026.DockablePane;

public partial class DockablePane
{
    /// <summary>
    /// The nearest ancestor of type T in the visual tree, or null.
    /// </summary>
    private static T FindParent<T>(DependencyObject child) where T : DependencyObject
    {
        // The search starts at the parent, so the child itself never matches even when it is a T.
        DependencyObject parent = VisualTreeHelper.GetParent(child);
        while (parent != null && parent is not T)
        {
            parent = VisualTreeHelper.GetParent(parent);
        }
        return parent as T;
    }

    /// <summary>
    /// The descendant of type T with the given name in the visual tree; named objects that are no visuals,
    /// such as a transform, come from the name scope of the template that holds the parent. Null if none.
    /// </summary>
    private static T FindChild<T>(DependencyObject parent, string name) where T : DependencyObject
    {
        // Depth first, in child order, so the first match found wins.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            if (child is T match && child is FrameworkElement element && element.Name == name)
            {
                return match;
            }
            if (FindChild<T>(child, name) is T descendant)
            {
                return descendant;
            }
        }
        // Reached when no visual descendant matches. It lets named objects that are not visuals,
        // such as a RotateTransform, be found through the name scope.
        return (parent as FrameworkElement)?.FindName(name) as T;
    }
}
