/*
 * A progress window with a spinning image and one line of text. Each public method queues its work
 * on the window's dispatcher with BeginInvoke, so callers on any thread can update the text, start
 * the spin or close the window without waiting. Queued work runs in call order, so a close queued
 * after updates runs after them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MagicTeacher.Views.Widgets
{
    /// <summary>
    ///旋转进度窗口
    /// </summary>
    public partial class RotateProgressWindow : Window
    {
        #region 成员变量
        //自身
        private Window m_ThisWindow;
        #endregion


        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public RotateProgressWindow()
        {
            InitializeComponent();

            // CloseEx closes the window through this reference.
            m_ThisWindow = this;
        }
        #endregion


        #region 公共函数

        /// <summary>
        /// 更新提示信息
        /// </summary>
        public void UpdateInfo(string sInfo)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.lblInfo.Text = sInfo;
            }));
        }
        /// <summary>
        /// 开始旋转
        /// </summary>
        public void BeginRotation()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Storyboard stbRotate = new Storyboard();
                // Repeats until the window closes. SpeedRatio 2 on a 2-second animation gives one
                // full turn per second.
                stbRotate.RepeatBehavior = RepeatBehavior.Forever;
                stbRotate.SpeedRatio = 2;

                DoubleAnimation oAnimation = new DoubleAnimation();

                oAnimation.From = 0d;
                oAnimation.To = 360d;
                oAnimation.Duration = new Duration(new TimeSpan(0, 0, 2));

                RotateTransform oRotate = new RotateTransform();
                // Each call installs a new RotateTransform, and the path RenderTransform.Angle
                // animates the transform just set.
                imgRotate.RenderTransform = oRotate;
                Storyboard.SetTarget(oAnimation, imgRotate);
                Storyboard.SetTargetProperty(oAnimation, new PropertyPath("RenderTransform.Angle"));

                stbRotate.Children.Add(oAnimation);

                stbRotate.Begin(imgRotate);
            }));
        }

        /// <summary>
        /// 关闭该窗口
        /// </summary>
        public void CloseEx()
        {
            // Queued, so it can be called from a worker thread and runs after any work already
            // queued.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_ThisWindow.Close();
            }));
        }
        #endregion
    }
}
