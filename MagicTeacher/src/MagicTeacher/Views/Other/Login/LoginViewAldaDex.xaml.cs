/*
 * Code-behind for a user control that only loads its XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MagicTeacher.Componets;

namespace MagicTeacher.Views.Other.Login
{
    public partial class LoginViewAldaDex : UserControl
    {
        public LoginViewAldaDex()
        {
            InitializeComponent();
        }  
    }
}
