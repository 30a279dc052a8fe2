// UICommon is the maker's own small WPF library; its source is not part of this repository, so
// this is a stand-in written from its callers: the bound helpers DragControlHelper moves by.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UICommon.Utils
{
    public static class ElementBounds
    {
        /// <summary>
        /// The element's place in its Canvas (an unset Left/Top counts as 0) and its laid-out size.
        /// </summary>
        public static Rect Get(FrameworkElement oElement)
        {
            double dLeft = Canvas.GetLeft(oElement);
            double dTop = Canvas.GetTop(oElement);
            return new Rect(double.IsNaN(dLeft) ? 0 : dLeft, double.IsNaN(dTop) ? 0 : dTop,
                oElement.ActualWidth, oElement.ActualHeight);
        }

        /// <summary>
        /// The direct child of oPanel that holds oSource, or null when oSource lies outside the
        /// panel's children or in oExcept.
        /// </summary>
        public static FrameworkElement FindChild(Panel oPanel, DependencyObject oSource, UIElement oExcept)
        {
            while (oSource != null)
            {
                DependencyObject oParent = VisualTreeHelper.GetParent(oSource);
                if (oParent == oPanel)
                {
                    return oSource == oExcept ? null : oSource as FrameworkElement;
                }
                oSource = oParent;
            }
            return null;
        }
    }
}
