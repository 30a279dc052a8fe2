/*
 * Shows a combined courseware in a borderless, maximized window owned by the main window. InitData
 * stores the bean, closes the material library popup, logs the screen, then fills the background,
 * title, optional section and knowledge lines and a row of material tiles. Tile size scales with
 * the primary screen width relative to 1920. Each activation hides the floating toolbar and paint
 * menu if they are topmost, then maximizes the window again. The back button shuts down the Unity
 * and PPT players before the window closes. A prompt line turns off mouse input to the window
 * until the WaitSecond callback hides it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BraneTor;
using System.Windows.Threading;
using System.Drawing;
using MagicTeacher.Views.Other.Tools;
using MagicTeacher.Views.Other.FloatingWindow;
using CefSharp;
using MagicTeacher.CombinedWare;
using MagicTeacher.Models.PPT;

namespace MagicTeacher.Views.CombinedWare
{
    /// <summary>
    /// 播放组合课件窗口
    /// </summary>
    public partial class CombinedCoursewarePlayer : Window
    {
        public Button curButtonItem{ set; get;}
        private CombinedWareBean m_CombinedWareBean = null;
        /// <summary>
        /// Scale factor for tile sizes: primary screen width divided by 1920. For example, 1280 px
        /// gives about 0.667, so 130-unit tiles become about 87 units; 3840 px gives 2.0 and 260
        /// units.
        /// </summary>
        private double m_PerSize = 0.0;
        private Window m_ThisWindow;

        public CombinedCoursewarePlayer()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            Owner = MainWindow.instance;
            WindowStyle = WindowStyle.None;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            m_PerSize = System.Windows.SystemParameters.PrimaryScreenWidth / 1920;
            this.m_ThisWindow = this;
        }
        /// <summary>
        /// Runs on every activation. It applies the borderless, maximized and hidden-from-taskbar
        /// state again, which also removes the taskbar entry that minimizing turned on.
        /// </summary>
        public void BringToFront()
        {
            ShowInTaskbar = false;
            Top = 0;
            Left = 0;
            WindowStyle = WindowStyle.None;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Queues the change on the window's dispatcher with BeginInvoke, so any thread may call
        /// it, and it returns before the value is applied; the comparison skips writing an
        /// unchanged value.
        /// </summary>
        private void SetIsHitTestVisible( bool bVisible )
        {
            m_ThisWindow.Dispatcher.BeginInvoke(new Action( ()=>
            {
                if( m_ThisWindow.IsHitTestVisible != bVisible )
                {
                    m_ThisWindow.IsHitTestVisible = bVisible;
                }
            }));
        }

        /// <summary>
        /// Needs m_CombinedWareBean to be set first, as InitData does. The tile row is cleared and
        /// rebuilt on each call, so repeated calls do not duplicate tiles.
        /// </summary>
        private void UpdateShowData()
        {
            int index = m_CombinedWareBean.backGroundPicId;
            string imagePath = EnvironmentPath.GetResourcePath() + "Images/CombinedWare/";
            // Only id 1 selects the first background; every other id, including 0, uses the
            // second.
            string strImageName = index == 1 ? "CW_BackGroundPic_1.png" : "CW_BackGroundPic_2.png";
            BitmapImage backGroundImage = new BitmapImage();
            backGroundImage.BeginInit();
            backGroundImage.UriSource = new Uri(imagePath + strImageName, UriKind.Relative);
            backGroundImage.EndInit();
            imgBackGround.Source = backGroundImage;
            tbTitle.Text = m_CombinedWareBean.title;
            DoShowSection(); ;

            stpMaterials.Children.Clear();
            var materialount = m_CombinedWareBean.elements.Count;
            for (int i = 0; i < m_CombinedWareBean.elements.Count; i++)
            {
                CombinedCoursewareMaterialItem oCombinedCoursewareMaterialItem = new CombinedCoursewareMaterialItem();
                oCombinedCoursewareMaterialItem.InitData(m_CombinedWareBean.elements[i]);
                oCombinedCoursewareMaterialItem.Width = 130.0f * m_PerSize;
                oCombinedCoursewareMaterialItem.Height = 130.0f * m_PerSize;
                // Tiles are separated by a 45-unit right margin that the last tile drops, e.g.
                // three tiles get 45, 45 and 0, so the row has no trailing gap; the gap is not
                // multiplied by m_PerSize.
                Thickness oThickness = new Thickness(0, 0, 45, 0);
                if (i == (m_CombinedWareBean.elements.Count - 1))
                {
                    oThickness.Right = 0;
                }
                oCombinedCoursewareMaterialItem.Margin = oThickness;
                stpMaterials.Children.Add(oCombinedCoursewareMaterialItem);
            }
        }

        /// <summary>
        /// A line whose flag is off is collapsed, so it takes no layout space; its text is updated
        /// only when it is shown.
        /// </summary>
        private void DoShowSection()
        {
            tbSection.Visibility = m_CombinedWareBean.isShowSubsection ? Visibility.Visible : Visibility.Collapsed;
            if (m_CombinedWareBean.isShowSubsection)
            {
                tbSection.Text = m_CombinedWareBean.sectionTitle;
            }
            tbKnowledge.Visibility = m_CombinedWareBean.isShowKnowledge ? Visibility.Visible : Visibility.Collapsed;
            if (m_CombinedWareBean.isShowKnowledge)
            {
                tbKnowledge.Text = m_CombinedWareBean.knowledge;
            }
        }

        /// <summary>
        /// The library popup is closed before the bean is stored. The screen log reads bookId and
        /// title from the bean, and UpdateShowData reads the rest of it.
        /// </summary>
        public void InitData(CombinedWareBean oCombinedWareBean)
        {
            WindowStyle = WindowStyle.None;
            MaterialLibraryView.GetInstance()?.ShowOrHidePanel();
            m_CombinedWareBean = oCombinedWareBean;
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_智汇组合, " 播放 " + this.m_CombinedWareBean.bookId, " " + this.m_CombinedWareBean.title);
            UpdateShowData();
        }

        /// <summary>
        /// Turns the taskbar entry on so the minimized window can be restored from it; BringToFront
        /// turns it off again on the next activation.
        /// </summary>
        private void MinWindowBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = true;
            WindowState = WindowState.Minimized;
            WindowStyle = WindowStyle.None;
        }

        /// <summary>
        /// Shuts down the Unity and PPT players before closing this window, then clears
        /// CombinedwarePlayer's record of the open window.
        /// </summary>
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            DirectorToCoursewarePlayer.Instance.CloseUnity();
            PptOperator.GetInstance().Close();
            this.Close();
            CombinedwarePlayer.Instance.curOpenWindow = null;
        }

        /// <summary>
        /// Hides the gridOpen overlay that Button_Click shows.
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            gridOpen.Visibility = Visibility.Hidden;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            gridOpen.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// After rendering, passes a rectangle for the screen snapshot that starts at the origin
        /// and is sized by the window's Width and Height, truncated to int.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Rectangle oActivePptArea = new Rectangle(0, 0, (int)(Width), (int)(Height));
            DirectorToCoursewarePlayer.Instance.GetScreenSnapshot(oActivePptArea);
        }

        /// <summary>
        /// Mouse input to the whole window stays off while the message is visible; WaitTimerEnd,
        /// handed to WaitSecond, hides the message and turns input back on.
        /// </summary>
        public void ShowPromptLine(string sMsg)
        {
            stpPromptLine.Visibility = Visibility.Visible;
            tbPromptText.Text = sMsg;
            SetIsHitTestVisible(false);
            WaitSecond oWaitSecond = new WaitSecond(2.0f, new WaitSecond.WaitSecondEnd(WaitTimerEnd));
        }

        /// <summary>
        /// The hide is queued on the dispatcher and SetIsHitTestVisible queues its change too, so
        /// both run on the UI thread in this order, whatever thread calls this method.
        /// </summary>
        private void WaitTimerEnd()
        {
            this.Dispatcher.BeginInvoke(new Action(()=>
            {
                stpPromptLine.Visibility = Visibility.Hidden;
            }));
            SetIsHitTestVisible( true );
        }

        /// <summary>
        /// The floating window and paint menu are hidden only when they are topmost; the player is
        /// then made borderless and maximized again.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (FloatingWindow.instance.Topmost == true)
            {
                FloatingWindow.instance.HideFloating();
            }
            if (PaintMenu.instance.Topmost == true)
            {
                PaintMenu.instance.HideMenu();
            }
            this.BringToFront();
        }
    }
}
