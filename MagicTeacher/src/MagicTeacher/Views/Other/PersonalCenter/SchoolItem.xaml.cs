/*
 * Code-behind for a school list entry that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.Other.PersonalCenter
{
    /// <summary>
    /// SchoolItem.xaml 的交互逻辑
    /// </summary>
    public partial class SchoolItem : UserControl
    {
        public SchoolItem()
        {
            InitializeComponent();
        }

       
    }
}
