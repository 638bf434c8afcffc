using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace dorridex
{
    /// <summary>
    /// Visual tree, mouse and icon helpers for the windows.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The nearest ancestor of element in the visual tree that is of the given type, or null.
        /// </summary>
        public static DependencyObject getAncestor(DependencyObject element, Type type)
        {
            do
                element = VisualTreeHelper.GetParent(element);
            while (element != null && type.IsInstanceOfType(element) == false);
            return element;
        }

        /// <summary>
        /// True when the mouse is over a scroll bar of the element, so a press there starts no
        /// drag.
        /// </summary>
        public static bool IsMouseOverScrollbar(UIElement element)
        {
            HitTestResult hit = VisualTreeHelper.HitTest(element, Mouse.GetPosition(element));
            return hit != null && getAncestor(hit.VisualHit, typeof(ScrollBar)) != null;
        }

        /// <summary>
        /// The first element below parent, depth first, that the finder matches, or null.
        /// </summary>
        public static FrameworkElement SingleFindInTree(DependencyObject parent, FinderMatchName finder)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                FrameworkElement found = finder.IsMatch(child) ? (FrameworkElement)child : SingleFindInTree(child, finder);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The icon that the shell shows for the file.
        /// </summary>
        public static BitmapSource GetImageSourceFromIcon(string path)
        {
            using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Matches the element of a given name.
        /// </summary>
        public class FinderMatchName
        {
            private readonly string _name;

            public FinderMatchName(string name)
            {
                _name = name;
            }

            public bool IsMatch(DependencyObject element)
            {
                FrameworkElement frameworkElement = element as FrameworkElement;
                return frameworkElement != null && frameworkElement.Name == _name;
            }
        }

        public static class MouseUtilities
        {
            public static Point GetMousePosition(IInputElement relativeTo)
            {
                return Mouse.GetPosition(relativeTo);
            }
        }
    }
}
