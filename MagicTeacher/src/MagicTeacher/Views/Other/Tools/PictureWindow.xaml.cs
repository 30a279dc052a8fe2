/*
 * Shows up to four user-chosen images over a full-screen window. On load, an open-file dialog
 * collects paths into m_FileList. DoShowImages drops files over the size limit, AssignGrid picks
 * the one-, two- or four-pane layout and fills m_GridList, and each used pane gets its image as
 * its background. Messages go through DoShowImageLine, which schedules a PromptDialog and a
 * WaitSecond timer. The timer's callback hides the dialog and closes the window when m_AutoClose
 * is set because no image survived. Escape, the quit button, a cancelled dialog and auto-close all
 * close through DoCloseWindow, which also notifies ToolDispatcher.
 */
using MagicTeacher.Src.Business.Other.Tools;
using MagicTeacher.Src.Utils.UIHelper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MagicTeacher.Views.Other.Tools
{
    /// <summary>
    /// PictureWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PictureWindow : Window
    {
        /// <summary>
        /// Holds at most four paths, because Window_Loaded copies no more than four and
        /// CheckFileSize may remove some of them.
        /// </summary>
        private List<string> m_FileList;                 // 图片路径列表
        /// <summary>
        /// Panes of the current layout, in the order images are assigned to them: one, two or four
        /// entries.
        /// </summary>
        private List<Grid> m_GridList;                   // 所有显示图片的区域列表
        private PromptDialog m_PromptDialog;             // 提示框
        private WaitSecond m_WaitSecond;                 // 等待计时器
        /// <summary>
        /// Set by DoShowImages when no image is left, and read later by DoWaitTimerEnd, so it only
        /// takes effect once a prompt's timer ends.
        /// </summary>
        private bool m_AutoClose;                        // 是否自动关闭

        /// <summary>
        /// 构造函数
        /// </summary>
        public PictureWindow()
        {
            InitializeComponent();

            // Runs after InitializeComponent because it resizes gMain, which must already exist.
            DoExtend2FullScreen();

            // 初始化变量
            m_FileList = new List<string>();
            m_GridList = new List<Grid>();
            m_PromptDialog = new PromptDialog();

            ShowInTaskbar = false;
            m_AutoClose = false;
        }

        /// <summary>
        /// 改变背景图片
        /// </summary>
        /// <param name="sImagePath"></param>
        public void DoChangePictureBg( string sImagePath )
        {
            // 检测文件是否存在
            if ( FileHelper.FileExists(sImagePath) )
            {
                // 设置背景框图片
                CtrlHelper.ChangeBgByImage(gMain, sImagePath, UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// 全屏
        /// </summary>
        private void DoExtend2FullScreen()
        {
            Left = 0;
            Top = 0;

            // Covers only the primary screen; the casts drop any fractional part of the reported
            // sizes.
            Width = (int)SystemParameters.PrimaryScreenWidth;
            Height = (int)SystemParameters.PrimaryScreenHeight;

            gMain.Width = Width;
            gMain.Height = Height;
        }

        /// <summary>
        /// 窗口激活事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_Activated(object sender, EventArgs e)
        {
            // 降低优先级
            Topmost = false;
        }


        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="sMsg"></param>
        /// <param name="dTimer"></param>
        private void DoShowImageLine( string sMsg, float dTimer = 3f )
        {
            // Queues the work on the window's dispatcher instead of running it inline, so a call
            // made during Window_Loaded shows its prompt after the handler returns at the
            // earliest. Each call replaces m_WaitSecond with a new timer.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // 设置基类
                m_PromptDialog.SetParentWindow(this);

                // 显示横提示框
                m_PromptDialog.ShowPromptLine( sMsg );

                // 等待一定时间
                m_WaitSecond = new WaitSecond(dTimer, DoWaitTimerEnd);
            }));
        }

        /// <summary>
        /// Callback of the WaitSecond started in DoShowImageLine.
        /// </summary>
        private void DoWaitTimerEnd()
        {
            m_PromptDialog.HideDialog();

            if (m_AutoClose)
            {
                DoCloseWindow();
            }
        }

        /// <summary>
        /// 窗口加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            #region 弹出图片选择弹窗

            OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.Filter = "(*.jpg,*.jpeg,*.png,*.bmp)|*.jpg;*jpeg;*.png;*.bmp";
            dlg.AddExtension = true;
            // Several files may be picked; the count is capped at four below.
            dlg.Multiselect = true;

            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = dlg.ShowDialog();

            // Get the selected file names 
            if (result == true)
            {
                // Extra files get a notice and are then dropped: six picked files keep the first
                // four.
                if (dlg.FileNames.Length > 4)
                {
                    DoShowImageLine("最多同时显示4张图片哦~", 4f);
                }

                // Store the selected files 
                m_FileList.Clear();
                for (int i = 0, nTotal = Math.Min(dlg.FileNames.Length, 4); i < nTotal; i++)
                {
                    m_FileList.Add(dlg.FileNames[i]);
                }

                // 显示图片集
                DoShowImages();
            }
            else
            {
                // 关闭窗口
                DoCloseWindow();
            }

            #endregion
        }

        /// <summary>
        /// Closes first, then tells ToolDispatcher that the tool has ended.
        /// </summary>
        private void DoCloseWindow()
        {
            //close
            Close();

            ToolDispatcher.instance.DoAfterCloseTool();
        }


        /// <summary>
        /// 设置图片区域的数量
        /// </summary>
        private void AssignGrid()
        {
            // 清空显示的图片区域
            m_GridList.Clear();

            // 设置区域为可见
            gOnlyOne.Visibility = m_FileList.Count == 1 ? Visibility.Visible : Visibility.Collapsed;
            gDouble.Visibility = m_FileList.Count == 2 ? Visibility.Visible : Visibility.Collapsed;
            // Three files also use the four-pane layout; DoShowImages then collapses the unused
            // fourth pane.
            gFour.Visibility = m_FileList.Count >= 3 ? Visibility.Visible : Visibility.Collapsed;

            // Only called with a non-empty m_FileList, so the else branch covers three or four
            // files.
            if (m_FileList.Count == 1)
            {
                m_GridList.Add(gOnlyOne);
            }
            else if (m_FileList.Count == 2)
            {
                m_GridList.Add(gLeft);
                m_GridList.Add(gRight);
            }
            else
            {
                m_GridList.Add(gLeftTop);
                m_GridList.Add(gRightTop);
                m_GridList.Add(gLeftBtm);
                m_GridList.Add(gRightBtm);
            }
        }


        /// <summary>
        /// 检查文件打小
        /// </summary>
        private void CheckFileSize(ref bool bShowPrompt)
        {
            // Walks backwards so that RemoveAt never shifts an unvisited entry into an index the
            // loop has already passed.
            for (int i = m_FileList.Count - 1; i >= 0; i--)
            {
                FileInfo fileInfo = new FileInfo(m_FileList[i]);
                // The limit is 2097152 * 2.5 = 5242880 bytes, i.e. 5 MiB; a file of exactly that
                // size is kept.
                long length = fileInfo.Length;
                
                // 大于
                if (length > 2097152 * 2.5)
                {
                    // 从图片中崩出，弹出提示
                    m_FileList.RemoveAt(i);

                    // Only raises the flag; the caller decides whether to show the prompt.
                    bShowPrompt = true;
                    continue;
                }
            }
        }

        /// <summary>
        /// 显示图片集
        /// </summary>
        private void DoShowImages()
        {
            bool bShowPrompt = false;
            // Size filtering has to come before AssignGrid because the layout depends on how many
            // files remain.
            CheckFileSize(ref bShowPrompt);

            if (m_FileList.Count > 0)
            {
                // 配置显示窗口
                AssignGrid();

                // 显示图片
                for (int i = 0; i < m_GridList.Count; i++ )
                {
                    // 背景，显示对应的图片，其余窗口不显示
                    if ( i < m_FileList.Count )
                    {
                        // Re-shows a pane that an earlier call may have collapsed.
                        m_GridList[i].Visibility = Visibility.Visible;

                        CtrlHelper.ChangeBgByImage(m_GridList[i], m_FileList[i], UriKind.RelativeOrAbsolute);
                    }
                    else
                    {
                        // Only reached in the four-pane layout with three images, where it hides
                        // the fourth pane.
                        m_GridList[i].Visibility = Visibility.Collapsed;
                    }
                }
            }

            // 检测
            if (m_FileList.Count == 0)
            {
                // 无可显示图片
                m_AutoClose = true;
            }

            // 弹出提示
            if ( bShowPrompt )
            {
                // When every file was too large, this is the prompt whose timer end closes the
                // window through m_AutoClose. If more than four files were also picked, it is
                // queued after the earlier notice.
                DoShowImageLine("单张图片限5MB以下哦~", 3f);
            }
        }

        /// <summary>
        /// 键盘按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DoCloseWindow();
            }
        }

        private void btnQuit_Click(object sender, RoutedEventArgs e)
        {
            DoCloseWindow();
        }
    }
}
