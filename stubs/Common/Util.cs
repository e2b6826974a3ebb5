// Stand-in for the vendor's Common library: visual tree helpers.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common
{
    public static class Util
    {
        /// <summary>The panel that hosts the items of an ItemsControl.</summary>
        public static Panel GetItemsControlPanel(ItemsControl itemsControl)
        {
            ItemsPresenter presenter = Find<ItemsPresenter>(itemsControl);
            return presenter != null && VisualTreeHelper.GetChildrenCount(presenter) > 0 ? VisualTreeHelper.GetChild(presenter, 0) as Panel : null;
        }

        private static T Find<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? Find<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
