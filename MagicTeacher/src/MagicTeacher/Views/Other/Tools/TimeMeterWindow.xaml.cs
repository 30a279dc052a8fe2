/*
 * Implements a small draggable window with a countdown and a count-up timer. Both modes share one
 * DispatcherTimer that ticks once per second, and m_TimerTag decides whether each tick goes to
 * DoUpdateNegUI or DoUpdatePosUI. The countdown keeps four digits (tens and units of minutes, then
 * of seconds) in m_ArrNegNumber, edited by the add and minus buttons. Begin turns them into
 * seconds in m_NegMinuend, and each tick increments m_NegCounter and shows the difference. Pause
 * reads the displayed digits back, so the next Begin resumes from the remaining time. The count-up
 * counts seconds in m_PosCounter and shows them as hours, minutes and seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MagicTeacher.Src.Utils.UIHelper;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.IO;
using Microsoft.Win32;
using MagicTeacher.Src.Business.Other.Tools;
using System.Media;

namespace MagicTeacher.Views.Other.Tools
{
    /// <summary>
    /// TimeMeterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TimeMeterWindow : Window
    {
        /// <summary>
        /// Compared against the RadioButton Tag that TimerBtn_Checked converts to an int.
        /// </summary>
        private const int NegtiveTimerTag = 0;             // 倒计时
        private const int PositiveTimerTag = 1;            // 正计时
        private int m_TimerTag;                            // 计时类别
        /// <summary>
        /// Indexes 0 and 2 are tens digits (0-5) and 1 and 3 are units (0-9), so the default
        /// 0,5,0,0 reads as 05:00.
        /// </summary>
        private int[] m_ArrNegNumber = { 0, 5, 0, 0 };     // 倒计时的--数字存储
        /// <summary>
        /// Total countdown length in seconds, rebuilt from m_ArrNegNumber in btnBegin_Click.
        /// </summary>
        private int m_NegMinuend;                          // 倒计时的被减数
        /// <summary>
        /// Seconds elapsed since the last Begin; it is reset on each start, so after a pause it
        /// counts from the resumed value.
        /// </summary>
        private int m_NegCounter;                          // 倒计时的计数器
        private int m_PosCounter;                          // 正计时的计数器
        private TextBlock[] m_ArrNumberTb;                 // 倒计时的--数字的控件
        /// <summary>
        /// Shared by both modes; switching modes stops it.
        /// </summary>
        private DispatcherTimer m_Timer;                   // UI层计时器
        
        /// <summary>
        /// 构造函数
        /// </summary>
        public TimeMeterWindow()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterScreen;       // 窗口居中显示
            ShowInTaskbar = false;                                            // 不在任务栏显示

            InitFields();
        }

        private void InitFields()
        {
            m_TimerTag = NegtiveTimerTag;

            // m_ArrNumberTb must be filled before the digit buttons use it, and m_Timer stays null
            // until InitTimer runs last.
            InitTextBlocks();
            InitNegMeter();
            InitPosMeter();

            InitTimer();
        }

        private void InitTimer()
        {
            m_Timer = new DispatcherTimer();
            // 10000 * 1000 = 10^7 ticks of 100 ns, i.e. one Tick per second.
            m_Timer.Interval = new TimeSpan(10000 * 1000); // 时间间隔 1s = 10^7 * 100纳秒
            m_Timer.IsEnabled = false;                     // 还不允许计时
            m_Timer.Tick += DoOnTimerElapsed;              // 计时回调
        }

        private void InitTextBlocks()
        {
            m_ArrNumberTb = new TextBlock[4];

            m_ArrNumberTb[0] = tbMinute1;
            m_ArrNumberTb[1] = tbMinute2;
            m_ArrNumberTb[2] = tbSecond1;
            m_ArrNumberTb[3] = tbSecond2;
        }

        private void InitNegMeter()
        {
            // Matches the 0,5,0,0 digits below: 5 * 60 = 300 seconds.
            m_NegMinuend = 5 * 60;                    // 5分钟

            m_NegCounter = 0;                         // 初始减数为0
            m_ArrNegNumber[0] = 0;
            m_ArrNegNumber[1] = 5;
            m_ArrNegNumber[2] = 0;
            m_ArrNegNumber[3] = 0;

            // 设置文本框
            tbMinute1.Text = "0";
            tbMinute2.Text = "5";
            tbSecond1.Text = "0";
            tbSecond2.Text = "0";

            // 控制button显示
            btnBegin.Visibility = Visibility.Visible;
            btnPause.Visibility = Visibility.Collapsed;
            btnGrayBegin.Visibility = Visibility.Collapsed;

            // 控制提示框的显示
            gNegTimerUI.Visibility = Visibility.Visible;
            gNegPrompt.Visibility = Visibility.Collapsed;

            // 控制按钮的显示
            spAddFlags.Visibility = Visibility.Visible;
            spMinusFlags.Visibility = Visibility.Visible;
        }

        private void InitPosMeter()
        {
            m_PosCounter = 0;                         // 初始计数为0

            tbPosHour.Text = "00";
            tbPosMinute.Text = "00";
            tbPosSecend.Text = "00";

            btnPosBegin.Visibility = Visibility.Visible;
            btnPosPause.Visibility = Visibility.Collapsed;
        }

        private void DoUpdateNegUI()
        {
            lock (this)
            {
                m_NegCounter++;

                // 当前减法得到的差值
                int nResult = m_NegMinuend - m_NegCounter;

                // At zero the digits are not redrawn; instead the countdown panel is swapped for
                // the prompt and only the gray Begin button stays visible. A negative difference
                // changes nothing.
                if (nResult == 0)
                {
                    // 结束计时
                    // 控制提示框的显示
                    gNegTimerUI.Visibility = Visibility.Collapsed;
                    gNegPrompt.Visibility = Visibility.Visible;

                    // 控制button显示
                    btnGrayBegin.Visibility = Visibility.Visible;
                    btnBegin.Visibility = Visibility.Collapsed;
                    btnPause.Visibility = Visibility.Collapsed;
                }
                else if (nResult > 0)
                {
                    // Example: with m_NegMinuend 300, the first tick gives nResult 299, so nSecond
                    // is 59 and nMinute is 4, shown as 0 4 5 9.
                    int nSecond = nResult % 60;

                    tbSecond2.Text = (nSecond % 10).ToString();
                    tbSecond1.Text = (nSecond / 10).ToString();

                    int nMinute = nResult / 60;

                    tbMinute2.Text = (nMinute % 10).ToString();
                    tbMinute1.Text = (nMinute / 10).ToString();

                    // The sound starts with three seconds left, on the tick that shows 00:03.
                    if (nResult == 3)
                    {
                        // 开启倒计时声音线程
                        DoPlayCountDown();
                    }
                }
            }
        }

        private void DoPlayCountDown()
        {
            // Loads the wav as an application resource through a pack URI; playback is skipped
            // when the result or its stream is null.
            StreamResourceInfo sri_only_one = Application.GetResourceStream(new Uri("pack://application:,,,/Resource/Sound/CountDown.wav", UriKind.RelativeOrAbsolute));

            // 播放.wav
            if (sri_only_one != null && sri_only_one.Stream != null)
            {
                SoundPlayer sp_only_one = new SoundPlayer(sri_only_one.Stream);
                // SoundPlayer.Play returns at once and plays on another thread, so the timer keeps
                // ticking.
                sp_only_one.Play();
            }
        }

        private string TimeNum2Str( int nTimeNum )
        {
            string sRes = nTimeNum.ToString();

            // Pads single digits, so 7 gives "07"; values of 10 or more, such as hours past 99,
            // are returned as they are, neither padded nor cut.
            if (nTimeNum < 10)
            {
                sRes = "0" + sRes;
            }

            return sRes;
        }

        private void DoUpdatePosUI()
        {
            lock (this)
            {
                m_PosCounter++;

                // Example: m_PosCounter 3725 gives seconds 5, minutes 62 % 60 = 2 and hours 1,
                // shown as 01:02:05; hours never wrap.
                tbPosSecend.Text = TimeNum2Str(m_PosCounter % 60);
                tbPosMinute.Text = TimeNum2Str( (m_PosCounter / 60) % 60 );
                tbPosHour.Text = TimeNum2Str( m_PosCounter / 3600 );
            }
        }

        private void DoOnTimerElapsed(object sender, EventArgs e)
        {
            // Any tag other than NegtiveTimerTag goes to the count-up.
            if (m_TimerTag == NegtiveTimerTag)
            {
                DoUpdateNegUI();
            }
            else
            {
                DoUpdatePosUI();
            }
        }

        /// <summary>
        /// 窗口鼠标点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 允许拖拽
            DragMove();
        }

        /// <summary>
        /// Keeps the window at least nGap pixels inside the primary screen. Top and left are
        /// clamped first, then bottom and right, so a window larger than the screen ends up placed
        /// by the bottom or right rule. Example: with screen height 1080, Height 200 and Top 950,
        /// the bottom is 1150 &gt; 1077, so Top becomes 877.
        /// </summary>
        void Window_Changed(object sender2, EventArgs args)
        {
            int nGap = 3;

            // 检查是否会超出屏幕上部
            if (Top < nGap)
            {
                Top = nGap;
            }

            // 检查是否会超出屏幕左部
            if (Left < nGap)
            {
                Left = nGap;
            }

            // 检查是否会超出屏幕下部
            int nScreenHeight = (int)SystemParameters.PrimaryScreenHeight;
            if ((Top + Height) > nScreenHeight - nGap)
            {
                Top = nScreenHeight - nGap - Height;
            }

            // 检查是否会超出屏幕右部
            int nScreenWidth = (int)SystemParameters.PrimaryScreenWidth;
            if ((Left + Width) > nScreenWidth - nGap)
            {
                Left = nScreenWidth - nGap - Width;
            }

        }

        /// <summary>
        /// Stops the timer before closing so that no further Tick reaches the closed window. This
        /// method does not tell ToolDispatcher; only btnClose_Click does.
        /// </summary>
        public void DoCloseWindow()
        {
            m_Timer.Stop();
            m_Timer = null;

            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DoCloseWindow();

            ToolDispatcher.instance.ClearTimeMenterWindow();
        }

        private void TimerBtn_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton btnTag = sender as RadioButton;

            // The Tag must convert to 0 or 1; any other value takes the count-up branch here and
            // in DoOnTimerElapsed.
            int nTimerTag = Convert.ToInt32(btnTag.Tag);

            // Checking the mode that is already active does nothing. A real switch stops the
            // shared timer and resets the target mode to its initial state, dropping its earlier
            // progress.
            if (m_TimerTag != nTimerTag)
            {
                // 设置为停止状态
                m_Timer.Stop();

                m_TimerTag = nTimerTag;

                if (m_TimerTag == NegtiveTimerTag)
                {
                    gNegtive.Visibility = Visibility.Visible;
                    gPositive.Visibility = Visibility.Collapsed;

                    InitNegMeter();
                }
                else
                {
                    gNegtive.Visibility = Visibility.Collapsed;
                    gPositive.Visibility = Visibility.Visible;

                    InitPosMeter();
                }
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Button btnTag = sender as Button;
            int nNumOrder = Convert.ToInt32(btnTag.Tag);

            // The Tag selects the digit: even tags are tens digits with modulus 6, and odd tags
            // are units with modulus 10.
            if (nNumOrder >= 0 && nNumOrder < 4)
            {
                int nMod = (nNumOrder % 2 == 0) ? 6 : 10;
                // Wraps upward, so a tens-of-minutes 5 becomes 0; the longest time that can be set
                // is 59:59.
                m_ArrNegNumber[nNumOrder] = (m_ArrNegNumber[nNumOrder] + 1) % nMod;
                (m_ArrNumberTb[nNumOrder]).Text = m_ArrNegNumber[nNumOrder].ToString();
            }
        }

        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {
            Button btnTag = sender as Button;
            int nNumOrder = Convert.ToInt32(btnTag.Tag);

            if (nNumOrder >= 0 && nNumOrder < 4)
            {
                int nMod = (nNumOrder % 2 == 0) ? 6 : 10;

                // Zero is first raised to nMod so that the subtraction wraps to 5 or 9 instead of
                // going negative.
                if (m_ArrNegNumber[nNumOrder] == 0)
                {
                    m_ArrNegNumber[nNumOrder] = nMod;
                }
                m_ArrNegNumber[nNumOrder] = (m_ArrNegNumber[nNumOrder] - 1) % nMod;
                m_ArrNumberTb[nNumOrder].Text = m_ArrNegNumber[nNumOrder].ToString();
            }
        }

        private void btnBegin_Click(object sender, RoutedEventArgs e)
        {
            // Example: the digits 1,2,3,0 give 1*600 + 2*60 + 3*10 + 0 = 750 seconds.
            m_NegMinuend = m_ArrNegNumber[0] * 10 * 60 + m_ArrNegNumber[1] * 60 +
                m_ArrNegNumber[2] * 10 + m_ArrNegNumber[3];

            // 转成秒为单位的倒计时器，1s = 10^7 * 100纳秒
            
            if (m_NegMinuend > 0)
            {
                // A zero total starts nothing. Resetting the counter after Start still comes in
                // time, because the first Tick arrives one interval later on this same UI thread.
                m_Timer.Start();
                m_NegCounter = 0;

                // 隐藏增减按钮
                spAddFlags.Visibility = Visibility.Collapsed;
                spMinusFlags.Visibility = Visibility.Collapsed;

                btnBegin.Visibility = Visibility.Collapsed;
                btnGrayBegin.Visibility = Visibility.Collapsed;

                btnPause.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 记录额数字
        /// </summary>
        private void DoStoreNegNumbers()
        {
            // Int32.Parse depends on each TextBlock holding one digit, as written by InitNegMeter,
            // the add and minus handlers and DoUpdateNegUI.
            m_ArrNegNumber[0] = Int32.Parse(tbMinute1.Text);
            m_ArrNegNumber[1] = Int32.Parse(tbMinute2.Text);
            m_ArrNegNumber[2] = Int32.Parse(tbSecond1.Text);
            m_ArrNegNumber[3] = Int32.Parse(tbSecond2.Text);
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // Example: paused at 03:27, the array becomes 0,3,2,7, and the next Begin restarts
            // from 207 seconds with m_NegCounter back at 0.
            m_Timer.Stop();

            // 记录当前计时
            DoStoreNegNumbers();
            //记录状态

            btnBegin.Visibility = Visibility.Visible;
            btnGrayBegin.Visibility = Visibility.Collapsed;

            btnPause.Visibility = Visibility.Collapsed;
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            m_Timer.Stop();

            // Restores 05:00 and the digit buttons, discarding the edited digits.
            InitNegMeter();

            btnBegin.Visibility = Visibility.Visible;
            btnGrayBegin.Visibility = Visibility.Collapsed;

            btnPause.Visibility = Visibility.Collapsed;
        }

        private void btnPosBegin_Click(object sender, RoutedEventArgs e)
        {
            // Resumes from m_PosCounter, which only InitPosMeter resets.
            m_Timer.Start();

            btnPosBegin.Visibility = Visibility.Collapsed;
            btnPosPause.Visibility = Visibility.Visible;
        }

        private void btnPosPause_Click(object sender, RoutedEventArgs e)
        {
            m_Timer.Stop();

            btnPosBegin.Visibility = Visibility.Visible;
            btnPosPause.Visibility = Visibility.Collapsed;
        }

        private void btnPosReset_Click(object sender, RoutedEventArgs e)
        {
            m_Timer.Stop();

            // Returns to 00:00:00 with counting stopped.
            InitPosMeter();

            btnPosBegin.Visibility = Visibility.Visible;
            btnPosPause.Visibility = Visibility.Collapsed;
        }
    }
}
