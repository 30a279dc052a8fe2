/*
 * Shows a live camera preview with a repeating scanning-line animation, captures the preview as
 * JPEG bytes and hands them to an uploader object. It reports scan outcomes to the host through
 * the OnScanningBookRes event. The constructor builds the uploader first, then reads the saved
 * camera index and opens the camera, which starts uploading and the animation. CreatCourseware2
 * resolves a book id and courseware ids into a type-2 result, or falls back to type 0. The chosen
 * camera is held in a static field and persisted to a JSON file. Closing stops the uploader and
 * raises OnScanningBookClose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WPFMediaKit.DirectShow.Controls;

namespace MagicTeacher
{
    /// <summary>
    /// ScanningBook.xaml 的交互逻辑
    /// </summary>
    public partial class ScanningBook : UserControl
    {
        /// <summary>
        /// nType is the result kind: CreatCourseware2 sends 2 with the matched courseware, and
        /// ShowNoCourseware sends 0 with a null book and list.
        /// </summary>
        public delegate void ScanningBookRes(int nType, BookInfo oBookInfo, List<CoursewareBean> arrSubBookInfo);

        public event ScanningBookRes OnScanningBookRes;

        public delegate void ScanningBookClose();

        public event ScanningBookClose OnScanningBookClose;

        public ScanningBook()
        {
            // The uploader is created before InitializeComponent and gets this control, so it
            // already exists when OpenCanmera calls StartUpload.
            m_ScaningBookToServer = new BraneTor.ScaningBookToServer(this);
            InitializeComponent();

            // The window state at creation picks the scanning line's end position;
            // UserControl_SizeChanged flips this flag later.
            m_IsMaxSize = MainWindow.instance.IsWindowMaximized(); 
            m_CamIndexFilePath = BraneTor.EnvironmentPath.getCamIndexPath;
            OpenCanmera();

            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_AR扫描识别页面, "", "");
        }

        /// <summary>
        /// 打开摄像头
        /// </summary>
        public void OpenCanmera()
        {
            btnChange.Visibility = Visibility.Hidden;
            nCameraNum = MultimediaUtil.VideoInputNames.Length;
            if (nCameraNum > 0)
            {
                // A saved index beyond the current device count falls back to camera 0, e.g. a
                // saved 2 with only two cameras (valid 0..1) selects 0.
                int nSetIndex=ReadCamIndexJson();
                if (nSetIndex > nCameraNum - 1)
                {
                    m_CurCamIndex = 0;
                }else{
                    m_CurCamIndex=nSetIndex;
                }
                vce.VideoCaptureDevice = (MultimediaUtil.VideoInputDevices)[m_CurCamIndex];
#pragma warning disable
                var viewPortHeight = vce.ActualHeight;
                var viewPortWidth = vce.ActualWidth;
#pragma warning restore
                // The switch button stays hidden unless there is more than one camera to cycle
                // through.
                if (nCameraNum > 1)
                {
                    btnChange.Visibility = Visibility.Visible;
                }
            }
            else
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("未检测到任何可用摄像头", 3);
            }

            // Uploading and the animation start even when no camera was found.
            m_ScaningBookToServer.StartUpload();
            BeginAnimation();
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (nCameraNum > 1)
            {
                btnChange.IsEnabled = false;
                // Cycles with wrap-around: with 3 cameras the index goes 2 to 3, which resets to
                // 0. The new index is saved before the old device is stopped and closed.
                ++m_CurCamIndex;
                if (m_CurCamIndex == nCameraNum)
                {
                    m_CurCamIndex = 0;
                }
                WriteCamIndexJson(m_CurCamIndex);
                vce.Stop();
                vce.Close();
                vce.VideoCaptureDevice = (MultimediaUtil.VideoInputDevices)[m_CurCamIndex];
#pragma warning disable
                var viewPortHeight = vce.ActualHeight;
                var viewPortWidth = vce.ActualWidth;
#pragma warning restore
                // The button stays disabled for 2 seconds and is re-enabled by the timer callback,
                // which limits rapid device switching.
                WaitSecondHelper oTimerHelper = new WaitSecondHelper();
                oTimerHelper.StartWaitTimer(2f, new WaitSecondHelper.WaitTimeEnd(()=> {
                    btnChange.IsEnabled = true;
                    return;
                }));
            }
        }

        #region 动画
        private Storyboard m_AnimStory;
        private double m_StartAnimPos = 50;
        private double m_EndAnimPos = 560;
        private double m_MaxEndAnimPos = 920;

        /// <summary>
        /// 开始动画
        /// </summary>
        private void BeginAnimation()
        {
            // Reusing the storyboard means stopping it and clearing its children first, so
            // restarting after a resize does not stack two animations on the line.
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
            var animContainerMovingOut = new DoubleAnimation();
            animContainerMovingOut.From = m_StartAnimPos;
            // The line's Canvas.Top sweeps from 50 to 920 when maximised, or to 560 otherwise,
            // over 2 seconds. The sweep repeats forever, jumping back to 50 on each repeat.
            if (m_IsMaxSize)
            {
                animContainerMovingOut.To = m_MaxEndAnimPos;
                Storyboard.SetTarget(animContainerMovingOut, imgScanningLine);
                // 设置动画目标
                Storyboard.SetTargetProperty(animContainerMovingOut, new PropertyPath(Canvas.TopProperty));
            }
            else
            {
                animContainerMovingOut.To = m_EndAnimPos;
                Storyboard.SetTarget(animContainerMovingOut, imgScanningLine);
                // 设置动画目标
                Storyboard.SetTargetProperty(animContainerMovingOut, new PropertyPath(Canvas.TopProperty));
            }

            animContainerMovingOut.Duration = new Duration(TimeSpan.FromSeconds(2));

            m_AnimStory.Children.Add(animContainerMovingOut);
            m_AnimStory.Begin();
        }
        #endregion

        /// <summary>
        /// 开始扫描
        /// </summary>
        public void StartScan()
        {
            // 获取扫描图片
            this.Dispatcher.BeginInvoke(
                (System.Action)(() =>
                {
                    // Runs on the dispatcher because the preview element must be rendered on the
                    // UI thread; its size is truncated to whole pixels at 96 DPI.
                    var renderTargetBitmap = new RenderTargetBitmap((int)vce.ActualWidth, (int)vce.ActualHeight, 96, 96, PixelFormats.Default);
                    renderTargetBitmap.Render(vce);
                    BitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                    using (var stream = new MemoryStream())
                    {
                        encoder.Save(stream);

                        // The JPEG bytes are copied out with ToArray before the stream is
                        // disposed.
                        var buffer = stream.ToArray();
                        m_ScaningBookToServer.UploadImage(buffer);
                    }
                })
                );
        }

        /// <summary>
        /// 没有发现教学课件
        /// </summary>
        public void ShowNoCourseware()
        {
            CreatCourseware(0, null, null);
        }

        /// <summary>
        /// 创建课件
        /// </summary>
        public void CreatCourseware(int nType, BookInfo oBookInfo, List<CoursewareBean> arrSubBookInfo)
        {
            // The event is raised through the dispatcher, so handlers can update UI even when this
            // is called from another thread.
            this.Dispatcher.BeginInvoke(
                (System.Action)(() =>
                {
                    if (OnScanningBookRes != null)
                        OnScanningBookRes(nType, oBookInfo, arrSubBookInfo);
                })
            );
        }

        /// <summary>
        /// 创建课件(扫描显示资源)
        /// </summary>
        public void CreatCourseware2(string sBookID, string[] sCoursewareIDs)
        {
            // An unknown book yields type 0. Ids not found in the book are skipped, e.g. three ids
            // with one match give type 2 with a one-item list, and zero matches give type 0.
            BookInfo oInfo = BraneTor.BookMessage.Instance.GetBookInfo(sBookID);
            if (oInfo != null)
            {
                List<CoursewareBean> arrCoursewares = new List<CoursewareBean>();
                for (int i = 0; i < sCoursewareIDs.Length;++i)
                {
                    CoursewareBean oCourseware = oInfo.GetCoursewareBean(sCoursewareIDs[i]);
                    if (oCourseware != null)
                    {
                        arrCoursewares.Add(oCourseware);
                    }
                }

                if (arrCoursewares.Count > 0)
                {
                    CreatCourseware(2, oInfo, arrCoursewares);
                }
                else
                {
                    ShowNoCourseware();
                }
            }
            else 
            {
                ShowNoCourseware();
            }
        }

        /// <summary>
        /// 关闭监测
        /// </summary>
        public void CloseDetect()
        {
            Stop();
        }

        #region 上传图片
        private BraneTor.ScaningBookToServer m_ScaningBookToServer; 
        /// <summary>
        /// 停止
        /// </summary>
        private void Stop()
        {
            m_ScaningBookToServer.Stop();
        }
        #endregion

        #region 按钮事件
        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Stop();

            if (OnScanningBookClose != null)
            {
                OnScanningBookClose();
            }
        }
        #endregion

        #region 监测事件
        /// <summary>
        /// A height change between two non-zero sizes is treated as a maximise/restore toggle, so
        /// the first layout (previous height 0) does not flip the flag.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size oPrivousSize = e.PreviousSize;
            Size oCurSize = e.NewSize;
            double dNewWidth = oCurSize.Width;
            if (e.HeightChanged && oCurSize.Height > 0 && oPrivousSize.Height > 0)
            {
                m_IsMaxSize = !m_IsMaxSize;
                BeginAnimation();
            }

            SuitScanningSize(dNewWidth);
        }
        private bool m_IsMaxSize;
        private void SuitScanningSize(double dNewWidth)
        {
            double dScreenWidth = SystemParameters.PrimaryScreenWidth;
            // The line width is the middle column's share of the new width, e.g. column values 1,
            // 4 and 1 with a width of 1200 give 800.
            double dWidth = dNewWidth * col2.Width.Value / (col1.Width.Value + col2.Width.Value + col3.Width.Value);
            imgScanningLine.Width = dWidth;
        }
        #endregion

        #region 摄像头
        /// <summary>
        /// Static, so the current camera is shared by every ScanningBook instance and carries over
        /// to the next one; the JSON file keeps it across runs.
        /// </summary>
        private static int m_CurCamIndex;
        /// <summary>
        /// Stays -1 until OpenCanmera counts the devices; btnChange_Click only acts when the count
        /// is above 1.
        /// </summary>
        private int nCameraNum = -1;
        private string m_CamIndexFilePath;
        private void WriteCamIndexJson(int nIndex)
        {
            LitJson.JsonData oJsonData = new LitJson.JsonData();
            oJsonData["CamIndex"] = nIndex;
            FileHelper.WriteJson(m_CamIndexFilePath, oJsonData.ToJson());
        }

        /// <summary>
        /// A missing file is created with index 0. An existing file whose CamIndex does not parse
        /// returns 0 without being rewritten.
        /// </summary>
        private int ReadCamIndexJson()
        {
            int nIndex = 0;
            if (FileHelper.FileExists(m_CamIndexFilePath))
            {
                string strContent = FileHelper.ReadText(m_CamIndexFilePath);
                LitJson.JsonData oJsonData = LitJson.JsonMapper.ToObject(strContent);
                if (int.TryParse(oJsonData["CamIndex"].ToString(), out nIndex))
                {
                    return nIndex;
                }
                return 0;
            }
            WriteCamIndexJson(0);
            return nIndex;
        }
        #endregion
    }
}
