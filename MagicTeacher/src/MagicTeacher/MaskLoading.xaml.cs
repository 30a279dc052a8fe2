/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher
{
    /// <summary>
    /// MaskLoading.xaml 的交互逻辑
    /// </summary>
    public partial class MaskLoading : UserControl
    {
        public MaskLoading()
        {
            InitializeComponent();
        }
    }
}
