/*
 * Plays a microlecture video full screen, from a local file when it exists and otherwise from a
 * URL, starting at a position in milliseconds handed over by the caller. ShowAsFullScreen loads
 * the media and shows the window. When the media opens, the video is sized to the screen and a 500
 * ms DispatcherTimer starts moving the timeline slider. Play and Pause share the m_IsPlay and
 * m_IsBuffering flags with the buffering handlers, so neither takes effect while buffering.
 * ExitFullScreen pauses, passes the current position back to microlectureVideoView and closes the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Drawing;
using System.Windows.Threading;
using BraneTor;
using MagicTeacher.Microlecture;

namespace MagicTeacher.Views.Microlecture
{
    /// <summary>
    /// FullScreenWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FullScreenWindow : Window
    {
        public MicrolectureVideoView microlectureVideoView = null;
        DispatcherTimer m_DispatcherTimer;
        /// <summary>
        /// Milliseconds; InitVedio reads it, so ShowAsFullScreen must set it before that call.
        /// </summary>
        double m_InitPlayPosition;//初始播放时间
        Storyboard m_AnimStory;
        Thread m_Thread;
        /// <summary>
        /// Used only to label the analytics event in ExitFullScreen; it may stay null.
        /// </summary>
        MicrolectureBean m_MicrolectureBean = null;

        /// <summary>
        /// When true, the floating window is shown with ExitFullScreen as its callback and is
        /// hidden again in Window_Closed.
        /// </summary>
        bool m_ShowFloatWindow = false;

        //是否开始卡顿
        private bool m_IsBuffering = false;
        private bool m_IsPlay = false;

        /// <summary>
        /// Call before the user exits so the analytics event in ExitFullScreen gets a book id and
        /// title.
        /// </summary>
        public void SetMicrolectureBean(MicrolectureBean oMicrolectureBean)
        {
            m_MicrolectureBean = oMicrolectureBean;
        }


        public FullScreenWindow()
        {
            // The loading animation starts at once and repeats forever; Window_Closed stops only
            // the timer.
            this.InitializeComponent();
            LoginAnimation();
            m_DispatcherTimer = new DispatcherTimer();
            if (CombinedWare.MaterialLibraryView.GetInstance() != null)
            {
                CombinedWare.MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
            }
        }
        /// <summary>
        /// Slides imgAniamtion's Canvas.Left from -126.5 to 126.5 over 2 seconds, repeating
        /// forever. A second call stops the existing storyboard and rebuilds its single animation,
        /// so animations never pile up.
        /// </summary>
        private void LoginAnimation()
        {
            if (m_AnimStory != null)
            {
                m_AnimStory.Stop();
                m_AnimStory.Children.Clear();
            }
            else
            {
                m_AnimStory = new Storyboard();
                m_AnimStory.RepeatBehavior = RepeatBehavior.Forever;
            }

            DoubleAnimation strlobo = new DoubleAnimation();

            strlobo.From = -(125 + 1.5);
            strlobo.To = 125 + 1.5;

            Storyboard.SetTarget(strlobo, imgAniamtion);
            Storyboard.SetTargetProperty(strlobo, new PropertyPath(Canvas.LeftProperty));

            strlobo.Duration = new Duration(TimeSpan.FromSeconds(2));

            m_AnimStory.Children.Add(strlobo);

            m_AnimStory.Begin();

        }

        /// <summary>
        /// dCurPosition is in milliseconds, as sent back by ExitFullScreen. Owner is set before
        /// Show so the window stays above the main window and is kept off the taskbar.
        /// </summary>
        public void ShowAsFullScreen(
            string sUrl, 
            string sLocalFile, 
            bool bFromVideoDetailView,
            double dCurPosition,
            bool bShowFloatWindow)
        {
            if (CombinedWare.MaterialLibraryView.GetInstance() != null)
            {
                CombinedWare.MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
            }

            m_InitPlayPosition = dCurPosition;
            m_ShowFloatWindow = bShowFloatWindow;
            InitVedio(sUrl, sLocalFile, bFromVideoDetailView);

            this.Owner = MainWindow.instance;
            this.ShowInTaskbar = false;
            this.Show();

            if (m_ShowFloatWindow)
            {
                Other.FloatingWindow.FloatingWindow.instance.ShowFloating(new Other.FloatingWindow.FloatingWindow.ToMainWindow(this.ExitFullScreen));
            }
        }

        /// <summary>
        /// 初始化视频
        /// </summary>
        /// <param name="sUrl"></param>
        /// <param name="sLocalFile"></param>
        /// <param name="bFromVideoDetailView"></param>
        private void InitVedio(string sUrl, string sLocalFile, bool bFromVideoDetailView)
        {
            // The local file wins whenever it exists, and sUrl is used only as the fallback.
            if (FileHelper.FileExists(sLocalFile))
            {
                meVideo.Source = new Uri(sLocalFile);
            }
            else
            {
                meVideo.Source = new Uri(sUrl);
            }
            // The fraction of a millisecond is dropped: 65000.7 becomes 65000 ms, shown as 01:05.
            meVideo.Position = new TimeSpan(0, 0, 0, 0, (int)m_InitPlayPosition);
            Play();
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            // Stops slider updates; an Escape key press reaches here without going through
            // ExitFullScreen, so no position is handed back.
            m_DispatcherTimer.Stop();
            if (m_ShowFloatWindow)
            {
                Other.FloatingWindow.FloatingWindow.instance.HideFloating();
            }
        }

        /// <summary>
        /// Stops the timer while the thumb is held, so Tick does not pull the slider back to the
        /// playing position during a drag.
        /// </summary>
        void timelineMDown(object sender, EventArgs e)
        {
            m_DispatcherTimer.Stop();
        }

        /// <summary>
        /// The label shows meVideo.Position, not the slider value, so it changes only after
        /// timelineMUp seeks.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //播放时间
            if (meVideo.Position.Hours > 0)
            {
                tbCurPos.Text = meVideo.Position.ToString(@"hh\:mm\:ss");
            }
            else
            {
                tbCurPos.Text = meVideo.Position.ToString(@"mm\:ss");
            }
        }
        /// <summary>
        /// Splits whole seconds into h:m:s. For 3725 s: second 5, minute 62, then hour 1 and minute
        /// 2, shown as 01:02:05. For 45 s the hour stays 0, shown as 00:45.
        /// </summary>
        private void InitVedioSpans(int nTotalSecond)
        {
            tbCurPos.Text = "00:00";

            int nSecond = nTotalSecond % 60;
            int nMinute = nTotalSecond / 60;

            int nHour = 0;
            if (nMinute > 0)
            {
                nHour = nMinute / 60;
                nMinute = nMinute % 60;
            }

            TimeSpan sp = new TimeSpan(nHour, nMinute, nSecond);

            //总时长
            if (nHour > 0)
            {
                tbTotalPos.Text = sp.ToString(@"hh\:mm\:ss");
            }
            else
            {
                tbTotalPos.Text = sp.ToString(@"mm\:ss");
            }
        }

        /// <summary>
        /// 处理滑块滑动时的操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timelineMUp(object sender, EventArgs e)
        {
            // The slider value is in milliseconds because SldTimeline.Maximum is set from
            // TotalMilliseconds in meVideo_MediaOpened.
            meVideo.Position = new TimeSpan(0, 0, 0, 0, (int)SldTimeline.Value);
            m_DispatcherTimer.Start();
            Play();
        }

        /// <summary>
        /// The natural duration and video size are read only here, once the media has opened.
        /// </summary>
        private void meVideo_MediaOpened(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("全屏： meVideo_MediaOpened");
            AdaptVideo();
            //Slider滑块的最大值
            SldTimeline.Maximum = meVideo.NaturalDuration.TimeSpan.TotalMilliseconds;
            int nTotalSecond = (int)meVideo.NaturalDuration.TimeSpan.TotalSeconds;
            InitVedioSpans(nTotalSecond);
            //计时器
            m_DispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            m_DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            m_DispatcherTimer.Start();
        }
        //视频自适应（根据比例等值）
        private void AdaptVideo()
        {
            //获取系统分辨率 
            double nResWidth = SystemParameters.PrimaryScreenWidth;
            double nResHeight = SystemParameters.PrimaryScreenHeight;

            //整个视频区域的矩形比例
            double nResRatio = nResWidth / nResHeight;

            // Compares aspect ratios. On a 1920x1080 screen (ratio 1.78), a 640x480 video gives
            // 480 * 1.78 = 853 > 640, so it is narrower than the screen and its width is set from
            // the screen height: 1080 * 640 / 480 = 1440. Otherwise the height is set
            // from the screen width.
            if (meVideo.NaturalVideoHeight * nResRatio > meVideo.NaturalVideoWidth)
            {
                meVideo.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                // The screen size is already in device-independent units, so no DPI factor applies.
                meVideo.Width = nResHeight * GetProportion(false);
            }
            else
            {
                // For a 1920-wide screen and a 1920x800 video, the height becomes 1920 * 800 /
                // 1920 = 800.
                meVideo.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                meVideo.Height = nResWidth * GetProportion(true);
            }
        }
        /// <summary>
        /// 计时器事件
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            //Slider滑块实时同步
            SldTimeline.Value = meVideo.Position.TotalMilliseconds;
        }

        /// <summary>
        /// 缓冲开始事件
        /// </summary>
        private void meVideo_BufferingStarted(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("全屏： meVideo_BufferingStarted");
            // While set, Play and Pause return at once, so clicks during buffering are ignored.
            m_IsBuffering = true;

            // The mask and spinner are shown only while playing; in the paused state the mask is
            // already visible.
            if (m_IsPlay)
            {
                imgVideoMask.Visibility = Visibility.Visible;
                stpSliderAnimation.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 缓冲结束事件
        /// </summary>
        private void meVideo_BufferingEnded(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("全屏： meVideo_BufferingEnded");
            m_IsBuffering = false;

            if (m_IsPlay)
            {
                imgVideoMask.Visibility = Visibility.Hidden;
                stpSliderAnimation.Visibility = Visibility.Hidden;
            }
        }

        private void meVideo_Loaded(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("全屏： meVideo_Loaded");
        }
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            Play();
        }
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        /// <summary>
        /// The only path that starts playback and sets m_IsPlay; btnVideo_Click relies on that flag
        /// to toggle.
        /// </summary>
        private void Play()
        {
            //情况一：当处于播放过程中发生卡顿，此时不予播放
            if (m_IsBuffering)
            {
                return;
            }
            //情况二：手动控制播放
            imgVideoMask.Visibility = Visibility.Hidden;
            imgVideoPlay.Visibility = Visibility.Hidden;
            btnPause.Visibility = Visibility.Visible;
            btnPlay.Visibility = Visibility.Hidden;

            meVideo.Play();
            m_IsPlay = true;
        }
        /// <summary>
        /// Visibility is switched before and after meVideo.Pause so the play overlay and Play
        /// button show the paused state.
        /// </summary>
        private void Pause()
        {
            //情况一：当处于播放过程中发生卡顿，此时不予暂停
            if (m_IsBuffering)
            {
                return;
            }
            //情况二：手动控制暂停
            imgVideoMask.Visibility = Visibility.Visible;
            imgVideoPlay.Visibility = Visibility.Visible;
            meVideo.Pause();
            m_IsPlay = false;

            btnPause.Visibility = Visibility.Hidden;
            btnPlay.Visibility = Visibility.Visible;
        }

        private void btn_Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitFullScreen();
        }

        /// <summary>
        /// Pause runs first, so the position read below is frozen. The list view gets it in
        /// milliseconds, and its m_IsPlay is set to true.
        /// </summary>
        private void ExitFullScreen()
        {
            Pause();
            if (microlectureVideoView != null)
            {
                double dCurPosition = meVideo.Position.TotalMilliseconds;
                microlectureVideoView.SetSliderTime(dCurPosition);
                microlectureVideoView.m_IsPlay = true;

                if (m_MicrolectureBean != null)
                {
                    GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 最大化还原 " + m_MicrolectureBean.bookId + " " + m_MicrolectureBean.title);
                }
            }

            this.Close();
        }

        private void btnVideo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ExitFullScreen();
        }

        private void btnVideo_Click(object sender, RoutedEventArgs e)
        {
            if (m_IsPlay)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        private void btnVideo_MouseMove(object sender, MouseEventArgs e)
        {
            // Controls appear only if hidden, and one background thread hides them 5 seconds
            // later. Moves while they are visible start no new thread, so the grid hides 5 seconds
            // after it first appeared.
            if (gridCtr.Visibility == System.Windows.Visibility.Hidden)
            {
                gridCtr.Visibility = System.Windows.Visibility.Visible;
                m_Thread = new Thread(new ThreadStart(delegate()
                {
                    try
                    {
                        Thread.Sleep(5000);

                        // The thread may not touch WPF elements, so the change is posted to the UI
                        // thread.
                        this.Dispatcher.Invoke(new Action(delegate()
                        {
                            gridCtr.Visibility = System.Windows.Visibility.Hidden;
                        }));
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }));
                // A background thread does not keep the process alive if the app exits during the
                // 5 second wait.
                m_Thread.IsBackground = true;
                m_Thread.Start();
            }
        }

        //把音量的控制放置到另外一个弹出面板里
        private void btn_Sound_Click(object sender, RoutedEventArgs e)
        {
            sldSound.Visibility = sldSound.Visibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Escape closes directly, unlike the exit button, and Window_Closed then does the cleanup.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void meVideo_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            PromptingUser.Instance.ShowImageLine("视频加载失败了", 3);
        }

        #region 视频自适应

        /// <summary>
        /// true gives height/width, false gives width/height; a 640x480 video gives 0.75 or 1.333.
        /// </summary>
        private double GetProportion(bool bIsDivideWidth)
        {
            if (bIsDivideWidth)
            {
                return (double)meVideo.NaturalVideoHeight / meVideo.NaturalVideoWidth;
            }
            else
            {
                return (double)meVideo.NaturalVideoWidth / meVideo.NaturalVideoHeight;
            }
        }

        #endregion

        /// <summary>
        /// Picks the icon by volume: 0 → NoSound, 0.2 → Sound1, 0.5 → Sound2, 0.7 and above →
        /// Sound3. Every branch sets a path, so the image is always rebuilt.
        /// </summary>
        private void sldSound_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            string imgPath = "";
            if (e.NewValue <= 0)
            {
                imgPath = "Images/Microlecture/NoSound.png";
            }
            else if (e.NewValue < 0.3)
            {
                imgPath = "Images/Microlecture/Sound1.png";
            }
            else if (e.NewValue < 0.7)
            {
                imgPath = "Images/Microlecture/Sound2.png";
            }
            else
            {
                imgPath = "Images/Microlecture/Sound3.png";
            }
            if (string.IsNullOrEmpty(imgPath) == false)
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // The path is joined to the resource root and treated as relative.
                bitmap.UriSource = new Uri(EnvironmentPath.GetResourcePath() + imgPath, UriKind.Relative);
                bitmap.EndInit();
                imgSound.Source = bitmap;
            }
        }
    }
}
