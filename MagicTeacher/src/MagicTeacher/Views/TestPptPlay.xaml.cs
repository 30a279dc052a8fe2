/*
 * A test window that drives the shared PptOperator singleton. Four buttons each call OpenFile with
 * the path typed in their matching text box. Two buttons set its m_IsOffice flag. The close-all
 * button and closing the window both call Close on it. Every handler goes through GetInstance, so
 * the flag set here stays on that one instance between clicks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MagicTeacher.Models.PPT;

namespace MagicTeacher.Views
{
    public partial class TestPptPlay : Window
    {
        public TestPptPlay()
        {
            InitializeComponent();
        }

        private void btnFile1_Click(object sender, RoutedEventArgs e)
        {
            // Each open button passes false as the second argument, and the text box content is
            // passed as is without any check.
            PptOperator.GetInstance().OpenFile(tbFile1.Text, false);
        }

        private void btnFile2_Click(object sender, RoutedEventArgs e)
        {
            PptOperator.GetInstance().OpenFile(tbFile2.Text, false);
        }

        private void btnOffice_Click(object sender, RoutedEventArgs e)
        {
            PptOperator.GetInstance().m_IsOffice = true;
        }

        private void btnWPS_Click(object sender, RoutedEventArgs e)
        {
            PptOperator.GetInstance().m_IsOffice = false;
        }

        private void btnFile3_Click(object sender, RoutedEventArgs e)
        {
            PptOperator.GetInstance().OpenFile(tbFile3.Text, false);
        }

        private void btnFile4_Click(object sender, RoutedEventArgs e)
        {
            PptOperator.GetInstance().OpenFile(tbFile4.Text, false);
        }

        private void btnCloseAll_Click(object sender, RoutedEventArgs e)
        {
            PptOperator.GetInstance().Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the window makes the same Close call as the close-all button.
            PptOperator.GetInstance().Close();
        }

    }
}
