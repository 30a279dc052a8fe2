/*
 * Shows an exception in a small dialog with a one-line title and a stack trace, which stays hidden
 * until the details button expands the window. The Exception constructor also stores a
 * type-prefixed message and the stack trace, while the object constructor only displays the
 * object's ToString text. The close button always reports to the server through ExceptionToServer.
 * It sends the stored message and stack when both are non-empty, and otherwise a fixed placeholder
 * for both. Both constructors hook SourceInitialized to capture the window's HwndSource, and
 * MouseMove to reset the cursor.
 */
using MagicTeacher;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;


namespace MagicTeacher.Views.Other.Prompt
{
    /// <summary>
    /// Interaction logic for ExceptionDialog.xaml
    /// </summary>
    public partial class ExceptionDialog : Window
    {
        public ExceptionDialog()
        {
            InitializeComponent();
            // An HwndSource exists only once the native window has been created, so it is captured
            // in SourceInitialized rather than in the constructor.
            this.SourceInitialized += (sender, e) => {
                if (sender is System.Windows.Media.Visual)
                    this.m_HwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
            };
            this.MouseMove += Window_MouseMove;
        }
                
        /// <summary>
        /// Chaining to this() runs the shared setup first, so the text blocks exist before they are
        /// filled.
        /// </summary>
        public ExceptionDialog(System.Exception oEx):this()
        {
            this.tbExceptionTitle.Text = "系统运行有误： " + oEx.Message;

            // For example, an InvalidOperationException with message "x" gives
            // "[System.InvalidOperationException]: x".
            m_ExMsg = GetExceptionName(oEx) + oEx.Message;
            this.tbExceptionStackTrace.Text = oEx.StackTrace;
            // StackTrace is null for an exception that was never thrown; in that case the close
            // button sends the placeholder instead.
            m_ExStack = oEx.StackTrace;
            this.m_ShowDetail = false;
            RefreshDetailUI();
        }
        /// <summary>
        /// Returns "[FullName]: " for the exception's type, or an empty string after logging the
        /// error if reading the type throws.
        /// </summary>
        private string GetExceptionName(System.Exception oEx)
        {
            string Msg = "";
            try
            {
                Msg = "[" + oEx.GetType().FullName + "]: ";
            }
            catch (System.Exception ex)
            {
                LogHelper.Log(ex.Message);
                Msg = "";
            }
            return Msg;
        }
        /// <summary>
        /// Repeats the setup of the parameterless constructor instead of chaining to it. m_ExMsg
        /// and m_ExStack stay null, so closing sends the placeholder texts.
        /// </summary>
        public ExceptionDialog(object oEx)
        {

            InitializeComponent();
            this.SourceInitialized += (sender, e) => {
                if (sender is System.Windows.Media.Visual)
                    this.m_HwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
            };
            this.MouseMove += Window_MouseMove;

            this.tbExceptionTitle.Text = "系统运行有误： " + "未知运行异常";
            this.tbExceptionStackTrace.Text = oEx.ToString();
            this.m_ShowDetail = false;
            RefreshDetailUI();
        }
        /// <summary>
        /// 刷新详情显示界面
        /// 展开该界面，显示全部错误信息，调整下大小即可;
        /// </summary>
        private void RefreshDetailUI()
        {
            // Every toggle of m_ShowDetail must be followed by this call so that visibility,
            // height (450 or 170) and the button label stay in step.
            this.gStackTrace.Visibility = m_ShowDetail ? Visibility.Visible : Visibility.Collapsed;
            this.Height = m_ShowDetail ? 450 : 170;
            this.btnDetail.Content = m_ShowDetail ? "收起" : "详情";
        }
        /// <summary>
        /// 用于实现left键头拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {

            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                FrameworkElement element = e.OriginalSource as FrameworkElement;
                // Resets to the arrow only over an element whose Name lacks "Resize", so the
                // cursor set by ResizePressed stays while over the grip or while the left button
                // is held.
                if (element != null && element.Name.Contains("Resize") == false)
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
        }
        private void ResizePressed(object sender, MouseEventArgs e)
        {
            FrameworkElement border = sender as FrameworkElement;
            // Derives the direction from the sender's name with "Resize" removed, so
            // "ResizeBottomRight" becomes BottomRight. BottomRight is the only member, so any
            // other name makes Enum.Parse throw.
            ResizeDirection direction = (ResizeDirection)(Enum.Parse(typeof(ResizeDirection), border.Name.Replace("Resize", "")));
            this.Cursor = cursors[direction];
        }

        private enum ResizeDirection
        {
            BottomRight = 8,
        }

        /// <summary>
        /// Maps each direction to its cursor; BottomRight uses the diagonal SizeNWSE cursor.
        /// </summary>
        Dictionary<ResizeDirection, Cursor> cursors = new Dictionary<ResizeDirection, Cursor>
        {
            { ResizeDirection.BottomRight, Cursors.SizeNWSE },
        };

        /// <summary>
        /// 详情点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDetail_Click(object sender, RoutedEventArgs e)
        {
            this.m_ShowDetail = !m_ShowDetail;
            RefreshDetailUI();
        }
        /// <summary>
        /// 关闭异常对话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The real details are sent only when both fields are non-empty; otherwise both are
            // overwritten with the placeholder before sending.
            if (!string.IsNullOrEmpty(m_ExMsg) && !string.IsNullOrEmpty(m_ExStack))
            {
                ExceptionToServer.Instance.SendExceptionMsgToServer(m_ExMsg, m_ExStack);
            }
            else if (string.IsNullOrEmpty(m_ExMsg) || string.IsNullOrEmpty(m_ExStack))
            {
                m_ExMsg = "没有获得错误信息！";
                m_ExStack = "没有获得错误信息！";
                ExceptionToServer.Instance.SendExceptionMsgToServer(m_ExMsg, m_ExStack);
            }
            // The window closes only after the send call returns.
            this.Close();
        }

        const int WM_SYSCOMMAND = 274;
        private HwndSource m_HwndSource;
        /// <summary>
        /// Starts false, so both constructors open the dialog collapsed; btnDetail_Click flips it.
        /// </summary>
        private bool m_ShowDetail;
        private string m_ExMsg;
        private string m_ExStack;
    }
}
