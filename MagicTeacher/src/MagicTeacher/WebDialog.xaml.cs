/*
 * A window that places a WebPageViewer for a given URL at the front of MainGrid's children. Its
 * close button tears the viewer down: the page is closed, the grid emptied and the field cleared.
 * Only after that does the window close and raise OnCloseClick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MoonPdfLib;

namespace MagicTeacher
{
    /// <summary>
    /// Callback type for the close notification; it carries no data.
    /// </summary>
    public delegate void WebDialogDelegate();
    public partial class WebDialog : Window
    {
        public event WebDialogDelegate OnCloseClick;
        #region 成员变量
        private WebPageViewer m_WebViewer;
        #endregion
        //=====================构造函数=========================//
        #region 构造函数
        public WebDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parameterless constructor leaves no viewer, so closing that window skips the
        /// teardown.
        /// </summary>
        public WebDialog(string sUrl)
            : this()
        {
            m_WebViewer = new WebPageViewer(sUrl);
            // Index 0 puts the viewer first in the grid, so grid children declared in XAML draw
            // above it.
            this.MainGrid.Children.Insert(0, m_WebViewer);
        }
      
        #endregion
        //==================内部关闭，资源回收处理======================//
        #region 内部关闭
        //资源回收并关闭 
        private void DoCloseWebViewer()
        {
            // The null check together with clearing the field makes the teardown run at most once.
            if (m_WebViewer != null)
            {
                m_WebViewer.ClosePage();
                // Clear removes every child of MainGrid, not only the viewer.
                this.MainGrid.Children.Clear();
                m_WebViewer = null;
            }
        }
        #endregion
        //========================事件处理=========================//
        #region 事件处理

        //关闭该窗口
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DoCloseWebViewer();
            this.Close();
           
            // Raised after Close, so listeners are told once the window has already been asked to
            // close.
            if (OnCloseClick != null)
            {
                OnCloseClick();
            }
        }
        #endregion
    }
}
