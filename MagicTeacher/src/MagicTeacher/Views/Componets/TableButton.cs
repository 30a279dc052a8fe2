using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.Componets
{
    /// <summary>
    /// A tab of a tab bar: one of the buttons in the same panel is checked at a time.
    /// </summary>
    public class TableButton : RadioButton
    {
        public TableButton()
        {
            Cursor = System.Windows.Input.Cursors.Hand;
            Margin = new Thickness(4, 0, 4, 0);
        }
    }
}
