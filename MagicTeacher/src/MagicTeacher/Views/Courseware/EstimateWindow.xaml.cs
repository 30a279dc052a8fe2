/*
 * A rating window for one courseware. Opening it clears the image list of the EvaluateToServer
 * singleton, and each picked picture's bytes are appended to that list. Submit builds an
 * EvaluateMsg from the three slider values and the message text. It passes that message and the
 * window itself to EvaluateToServer, which calls CloseWindow when the upload ends.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace MagicTeacher.Views.Courseware
{
    /// <summary>
    /// Courseware rating: three scores of 1 to 5, a message and optional screenshots, sent through
    /// EvaluateToServer, which closes the window when the upload ends.
    /// </summary>
    public partial class EstimateWindow : Window
    {
        private CoursewareBean m_CoursewareBean;

        public EstimateWindow(CoursewareBean oCoursewareBean)
        {
            InitializeComponent();
            m_CoursewareBean = oCoursewareBean;
            // The image list belongs to a singleton, so without this clear, pictures from an
            // earlier rating would be sent again.
            EvaluateToServer.Instance.ClearImages();
            tbImageCount.Text = "0";
        }

        /// <summary>
        /// Called by EvaluateToServer from a worker thread.
        /// </summary>
        public void CloseWindow()
        {
            // BeginInvoke runs Close on the window's own thread, because a worker thread cannot
            // touch the window directly.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Close();
            }));
        }

        private void btnAddImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "图片|*.jpg;*.jpeg;*.png;*.bmp";
            if (ofd.ShowDialog() == true)
            {
                EvaluateToServer.Instance.m_ImageList.Add(File.ReadAllBytes(ofd.FileName));
                // The count shown is the total in the shared list, which the constructor reset to
                // zero.
                tbImageCount.Text = EvaluateToServer.Instance.m_ImageList.Count.ToString();
            }
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // The int cast truncates slider values, so 4.7 becomes 4.
            EvaluateMsg oEvaluateMsg = new EvaluateMsg((int)sldOperateEasy.Value, (int)sldDesignStyle.Value, (int)sldUseInClass.Value, tbInput.Text);
            EvaluateToServer.Instance.SendAllInfoToServer(m_CoursewareBean, oEvaluateMsg, this);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
