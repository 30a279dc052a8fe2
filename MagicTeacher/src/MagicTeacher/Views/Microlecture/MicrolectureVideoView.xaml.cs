/*
 * Shows one micro-lecture's details and plays its video inside a host grid. InitData fills the
 * text fields, rebuilds the recommended list, and loads the video from a local copy or from its
 * URL. It also subscribes to LessonMaterialWarehouse so the add-to-lesson button label follows the
 * shared materials list. Once the media opens, a 500 ms timer copies the playback position into
 * the timeline slider. Dragging or seeking stops that timer until the new position is applied.
 * Play and Pause share the m_IsPlay and m_IsBuffering flags with the buffering handlers. Full
 * screen hands the current source and position to a FullScreenWindow and pauses playback here.
 */
#region using

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using MagicTeacher.Microlecture;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using MagicTeacher.Views.CombinedWare;
using System.Windows.Media.Imaging;
using MagicTeacher.CombinedWare;
#endregion

namespace MagicTeacher.Views.Microlecture
{
    /// <summary>
    /// MicrolectureVideoView.xaml 的交互逻辑
    /// </summary>
    public partial class MicrolectureVideoView : UserControl
    {
        /// <summary>
        /// Started in meVideo_MediaOpened; each tick copies the media position in milliseconds into
        /// sliderTimeline, so it is stopped during drags and seeks to keep it from overwriting the
        /// slider value.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Invoked by btnReturn_Click just before this view removes itself from parentGrid.
        /// </summary>
        public Action    OnClickReturn;
        private Storyboard m_AnimStory;
        /// <summary>
        /// Host grid used by ShowDetail and btnReturn_Click, and passed on to every recommended
        /// item, so it must be set before InitData and ShowDetail run.
        /// </summary>
        public  Grid     parentGrid;
        private MicrolectureBean m_MicrolectureBean;
        private DowloadVideoManager m_DowloadVideoManager;
        /// <summary>
        /// Starts true because LoadVideo ends in Play; the buffering handlers change the mask only
        /// while this is true.
        /// </summary>
        public bool m_IsPlay = true;
        private Thread m_Thread;
        /// <summary>
        /// While true, Play and Pause return at once and leave both the buttons and the media
        /// untouched.
        /// </summary>
        private bool m_IsBuffering = false; // 视频是否在缓冲

        /// <summary>
        /// The loading animation starts at once, but its panel stays hidden until buffering begins;
        /// an existing MaterialLibraryView is asked to hide its panel.
        /// </summary>
        public MicrolectureVideoView()
        {
            InitializeComponent();
            LoginAnimation();
            stpSliderAnimation.Visibility = Visibility.Hidden;

            if (MaterialLibraryView.GetInstance() != null)
            {
                MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
            }
        }

        public void InitData(MicrolectureBean oMicrolectureBean)
        {
            // The bean is stored before the null check, so a null argument clears the previous
            // bean and leaves the UI unchanged.
            m_MicrolectureBean = oMicrolectureBean;
            if (m_MicrolectureBean == null)
            {
                return;
            }

            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_微课, " 详情 " + m_MicrolectureBean.bookId, " " + m_MicrolectureBean.title);

            tbTitle.Text = m_MicrolectureBean.title;
            string sBookId = m_MicrolectureBean.bookId;
            // GetBook's result is used directly, so the book for bookId must already be in the
            // container.
            tbGrade.Text = MicrolectureContainer.Instance.GetBook(sBookId).bookName;
            tbUnit.Text = m_MicrolectureBean.unitName;
            tbDesc.Text = m_MicrolectureBean.desc;

            LoadRecommendMicrolecture();//推荐微课

            LoadVideo();


            // GetBtnDefult sets the label from the current state, and the subscription updates it
            // on later changes.
            LessonMaterialWarehouse.GetInstance().OnDataChange += MicrolectureVideoView_OnDataChange;
            LessonMaterialWarehouse.GetInstance().GetBtnDefult(m_MicrolectureBean, btnAddLessionMaterial);
            Thread.Sleep(500);

        }

        /// <summary>
        /// Moves imgAniamtion's Canvas.Left from -126.5 to 126.5 over 2 seconds and repeats
        /// forever. On a second call it stops and empties the existing storyboard instead of
        /// creating another, so only one animation runs.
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
            DoubleAnimation oDaWidth;
            oDaWidth = new DoubleAnimation();
            oDaWidth.From = -126.5;
            oDaWidth.To = 126.5;
            Storyboard.SetTarget(oDaWidth, imgAniamtion);
            Storyboard.SetTargetProperty(oDaWidth, new PropertyPath(Canvas.LeftProperty));
            oDaWidth.Duration = new Duration(TimeSpan.FromSeconds(2));
            m_AnimStory.Children.Add(oDaWidth);
            m_AnimStory.Begin();
        }

        private void MicrolectureVideoView_OnDataChange()
        {
            // The lock is on the shared list itself, so other code that locks it cannot change it
            // during the scan.
            lock (LessonMaterialWarehouse.GetInstance().materials)
            {
                var lessonMaterial = LessonMaterialWarehouse.GetInstance().materials;
                for (int i = 0; i < lessonMaterial.Count; i++)
                {
                    // A match needs both the string id and the Microlecture type; for example,
                    // microCourseId 42 matches an entry whose id is "42" only if its type is
                    // Microlecture.
                    if (lessonMaterial[i].id == m_MicrolectureBean.microCourseId.ToString() && lessonMaterial[i].type == LessonMaterialType.Microlecture)
                    {
                        btnAddLessionMaterial.Content = "已加入";
                        return;
                    }
                }
            }
            btnAddLessionMaterial.Content = "加入备课";
        }

        /// <summary>
        /// Keeps only the child at index 0 and then appends this view. For example, with 3
        /// children, RemoveRange(1, 2) leaves the first child, and this view becomes the second.
        /// </summary>
        public void ShowDetail()
        {
            if (parentGrid.Children.Count > 1)
            {
                parentGrid.Children.RemoveRange(1, parentGrid.Children.Count - 1);
            }
            parentGrid.Children.Add(this);
            ScvPage.ScrollToVerticalOffset(0);
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // The download manager is stopped only if one is set, before the callback runs.
            if (m_DowloadVideoManager != null)
            {
                m_DowloadVideoManager.Stop();
            }
            if (OnClickReturn != null)
            {
                OnClickReturn();
            }

            parentGrid.Children.Remove(this);

            GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 退出按钮 " + m_MicrolectureBean.bookId + " " + m_MicrolectureBean.title);
        }
        /// <summary>
        /// 加载视频
        /// </summary>
        private void LoadVideo()
        {
            // The local file is preferred; if it does not exist, the video streams from videoUrl.
            // In both cases Play follows, and it does nothing while buffering.
            string sDownlaodPath = MicrolectureContainer.Instance.GetLectureVedioFile(m_MicrolectureBean);
            if (FileHelper.FileExists(sDownlaodPath))
            {
                meVideo.Source = new Uri(sDownlaodPath);
            }
            else
            {
                meVideo.Source = new Uri(m_MicrolectureBean.videoUrl);
            }
            Play();
        }

        private void LoadRecommendMicrolecture()
        {
            // tipIds selects the recommended lectures that the container returns.
            var szID = m_MicrolectureBean.tipIds;

            List<MicrolectureBean> oTempList = MicrolectureContainer.Instance.GetMicrolecturesById(szID);


            // 重新Load推荐微课数据
            if (lstRecommend.Items.Count > 0)
            {
                // The list is cleared first so that calling InitData again does not duplicate the
                // items.
                lstRecommend.Items.Clear();
            }
            for (int i = 0; i < oTempList.Count; i++)
            {
                var item = new MicrolectureItem();
                item.parentGrid = parentGrid;
                item.Margin = new Thickness(5, 18, 11, 0);
                // Each item gets parentGrid so it can open its own detail view in the same host.
                item.InitData(oTempList[i],true);
                lstRecommend.Items.Add(item);
            }
        }
        /// <summary>
        /// 进度条
        /// </summary>
        /// <param name="dValue"></param>
        public void SetSliderTime(double dValue)
        {
            // dValue is in milliseconds, matching the slider's range. The cast truncates it, so
            // 90500.7 seeks to 90500 ms, which is 1:30.5.
            dispatcherTimer.Stop();
            meVideo.Position = new TimeSpan(0, 0, 0, 0, (Int32)dValue);
            dispatcherTimer.Start();
            Play();
        }


        private void timelineMDown(object sender, EventArgs e)
        {
            // Without this stop, a tick during the drag would snap the thumb back to the playing
            // position.
            dispatcherTimer.Stop();
        }

        private void timelineMUp(object sender, EventArgs e)
        {
            // Seeks to where the thumb was released, then resumes both the timer and playback.
            meVideo.Position = new TimeSpan(0, 0, 0, 0, (Int32)sliderTimeline.Value);
            dispatcherTimer.Start();
            Play();
        }

        private void meVideo_MediaOpened(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("我的视频打开了");

            //设置进度条最大值
            sliderTimeline.Maximum = meVideo.NaturalDuration.TimeSpan.TotalMilliseconds;
            int nAllSeconds = (int)meVideo.NaturalDuration.TimeSpan.TotalSeconds;
            //初始化视频信息
            InitVedioSpans(nAllSeconds);
            //添加定时器
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// The label shows the media's own position rather than the slider value; it switches to
        /// hh:mm:ss only once the hour part is above zero.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            TimeSpan span = meVideo.Position;
            if (span.Hours > 0)
            {
                tbCurPos.Text = meVideo.Position.ToString(@"hh\:mm\:ss");
            }
            else
            {
                tbCurPos.Text = meVideo.Position.ToString(@"mm\:ss");
            }
        }

        /// <summary>
        /// Splits the total seconds into hours, minutes and seconds; minutes1 holds the hours. For
        /// 3725 s: seconds1 is 5, minutes_total is 62, which becomes 1 hour and 2 minutes, giving
        /// 01:02:05. For 125 s there is no hour part, so the label shows 02:05.
        /// </summary>
        private void InitVedioSpans(int nTotalSecond)
        {
            tbCurPos.Text = "00:00";
            int minutes1 = 0;
            int seconds1 = (nTotalSecond % 60);
            int minutes_total = nTotalSecond / 60;
            if (minutes_total > 0)
            {
                minutes1 = minutes_total / 60;
                minutes_total = minutes_total % 60;
            }
            TimeSpan span = new TimeSpan(minutes1, minutes_total, seconds1);

            if (minutes1 > 0)
            {
                tbTotalPos.Text = span.ToString(@"hh\:mm\:ss");
            }
            else
            {
                tbTotalPos.Text = span.ToString(@"mm\:ss");
            }
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            sliderTimeline.Value = meVideo.Position.TotalMilliseconds;
        }

        private void meVideo_Loaded(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("meVideo_Loaded");
        }

        private void meVideo_BufferingStarted(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("meVideo_BufferingStarted");
            // The flag is set even while paused, which blocks Play and Pause until buffering ends.
            m_IsBuffering = true;
            if (!m_IsPlay)
            {
                return;
            }
            // The mask and slider animation appear only when the video is meant to be playing; a
            // paused view keeps its own mask.
            imgVideoMask.Visibility = Visibility.Visible;
            stpSliderAnimation.Visibility = Visibility.Visible;
        }

        private void meVideo_BufferingEnded(object sender, RoutedEventArgs e)
        {
            LogHelper.Log("meVideo_BufferingEnded");
            // If paused, the mask stays visible because it also marks the paused state.
            m_IsBuffering = false;
            if (!m_IsPlay)
            {
                return;
            }
            imgVideoMask.Visibility = Visibility.Hidden;
            stpSliderAnimation.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 手动 播放视频
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            Play();
        }

        /// <summary>
        /// 手动 暂停视频
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        private void Play()
        {
            if (m_IsBuffering)
            {
                return;
            }
            // Hides the mask, the big play image and the play button, and shows the pause button.
            imgVideoMask.Visibility = Visibility.Hidden;
            imgVideoPlay.Visibility = Visibility.Hidden;
            btnPlay.Visibility      = Visibility.Hidden;
            btnPause.Visibility     = Visibility.Visible;
            meVideo.Play();
            m_IsPlay = true;
        }

        private void Pause()
        {
            if (m_IsBuffering)
            {
                return;
            }
            // Shows the mask, the big play image and the play button in place of the pause button.
            imgVideoMask.Visibility = Visibility.Visible;
            imgVideoPlay.Visibility = Visibility.Visible;
            btnPlay.Visibility      = Visibility.Visible;
            btnPause.Visibility     = Visibility.Hidden;
            meVideo.Pause();
            m_IsPlay = false;
        }

        private void gridVideo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var size = e.NewSize;
            GridVideoSize(size);
        }

        /// <summary>
        /// 根据分辨率,设置grid
        /// </summary>
        /// <param name="oSize"></param>
        private void GridVideoSize(Size oSize)
        {
            double oScreenWidth = SystemParameters.PrimaryScreenWidth;
            double oScreenHeight = SystemParameters.PrimaryScreenHeight;

            double oGridVideoWidth = oSize.Width;
            gridVideo.Height = oGridVideoWidth * oScreenHeight / oScreenWidth;
        }

        /// <summary>
        /// The full-screen window receives the URL, the local file path and the current position in
        /// milliseconds, so it can continue from the same point. This view is paused afterwards,
        /// unless it is buffering.
        /// </summary>
        private void GoFullScreen()
        {
            FullScreenWindow oFullScreenWindow = new FullScreenWindow();

            oFullScreenWindow.Owner = Window.GetWindow(this);
            oFullScreenWindow.microlectureVideoView = this;
            oFullScreenWindow.ShowAsFullScreen(m_MicrolectureBean.videoUrl, MicrolectureContainer.Instance.GetLectureVedioFile(m_MicrolectureBean), true, meVideo.Position.TotalMilliseconds, false);
            oFullScreenWindow.SetMicrolectureBean(m_MicrolectureBean);

            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_微课, " 全屏播放 " + m_MicrolectureBean.bookId, " " + m_MicrolectureBean.title);

            Pause();
        }

        /// <summary>
        /// 全屏播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFullScreen_Click(object sender, RoutedEventArgs e)
        {
            GoFullScreen();
        }
        /// <summary>
        /// 视频区域统一双击全屏播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVideo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Runs GoFullScreen on a separate thread after a 50 ms delay. Dispatcher.Invoke is
            // needed because the window and controls belong to the UI thread.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    Thread.Sleep(50);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        GoFullScreen();
                    }));
                }
                catch (Exception)
                {
                    throw;
                }
            }));
            thread.Start();
            thread.IsBackground = true;
        }
        /// <summary>
        /// 播放/暂停 视频
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVideo_Click(object sender, RoutedEventArgs e)
        {
            // Toggles on m_IsPlay. A toggle blocked by buffering still logs its event.
            if (m_IsPlay)
            {
                Pause();
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 详情页 播放 " + m_MicrolectureBean.bookId + " " + m_MicrolectureBean.title);
            }
            else
            {
                Play();
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 详情页 暂停 " + m_MicrolectureBean.bookId + " " + m_MicrolectureBean.title);
            }
        }

        /// <summary>
        /// 点击加入备课
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddLessionMaterial_Click(object sender, RoutedEventArgs e)
        {
            // The warehouse handles adding or removing the lecture. The event logged depends on
            // the label text as it reads right after that call.
            LessonMaterialWarehouse.GetInstance().IfClickLessonMaterialBtn(m_MicrolectureBean, sender as Button);
            if (btnAddLessionMaterial.Content.ToString() == "已加入")
            {
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 详情页 取消加入备课 " + m_MicrolectureBean.bookId + " " + m_MicrolectureBean.title);
            }
            else if (btnAddLessionMaterial.Content.ToString() == "加入备课")
            {
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 详情页 加入备课 " + m_MicrolectureBean.bookId + " " + m_MicrolectureBean.title);
            }
        }
        /// <summary>
        /// 统一，点击全屏播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Full_Click(object sender, RoutedEventArgs e)
        {
            GoFullScreen();

            GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 最大化 " + m_MicrolectureBean.bookId + " " + m_MicrolectureBean.title);
        }

        #region [界面事件]
        //音量
        private void btn_Sound_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the volume slider between visible and hidden.
            sldSound.Visibility = sldSound.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_微课 声音调整 " + m_MicrolectureBean.bookId + " " + m_MicrolectureBean.title);
        }
        private void btnVideo_MouseMove(object sender, MouseEventArgs e)
        {
            // The control bar appears only if it is hidden, and a thread hides it again 5 seconds
            // later. Moves while the bar is visible start no new thread, so it hides 5 seconds
            // after it first appeared, however much the mouse keeps moving.
            if (gridCtr.Visibility == Visibility.Hidden)
            {
                gridCtr.Visibility = Visibility.Visible;
                //开启一条线程
                m_Thread = new Thread(new ThreadStart(() =>
                      {
                          try
                          {
                              Thread.Sleep(5000);
                              Dispatcher.Invoke(new Action(() =>
                              {
                                  gridCtr.Visibility = Visibility.Hidden;
                              }));
                          }
                          catch (Exception)
                          {
                              throw;
                          }
                      }));
                m_Thread.Start();
                m_Thread.IsBackground = true;
            }
        }

        private void sldSound_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Picks an icon from the volume: 0 or below is mute, below 0.3 is level 1, below 0.7
            // is level 2, and the rest is level 3. For example, 0.5 gives Sound2.
            string sSoundImg = "";
            if (e.NewValue <= 0)
            {
                sSoundImg = "Images/Microlecture/NoSound.png";
            }
            else if (e.NewValue < 0.3)
            {
                sSoundImg = "Images/Microlecture/Sound1.png";
            }
            else if (e.NewValue < 0.7)
            {
                sSoundImg = "Images/Microlecture/Sound2.png";
            }
            else
            {
                sSoundImg = "Images/Microlecture/Sound3.png";
            }
            if (!string.IsNullOrEmpty(sSoundImg))
            {
                BitmapImage _Bitmap = new BitmapImage();
                _Bitmap.BeginInit();
                // The icon is loaded through a relative URI built from the resource path and the
                // chosen image name.
                _Bitmap.UriSource = new Uri(BraneTor.EnvironmentPath.GetResourcePath() + sSoundImg, UriKind.Relative);
                _Bitmap.EndInit();
                imgSound.Source = _Bitmap;
            }
        }
        #endregion

    }
}
