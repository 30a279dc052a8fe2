/*
 * Provides one list row for a single companion PPT: it shows the title and size, switches among
 * not-downloaded, downloading and downloaded icons, opens the file to play it, saves a copy on
 * request and shows whether the PPT is in the lesson-preparation list. InitData must run before
 * any click or layout handler, because it stores the bean and gets the download path and play path
 * from CompanionPptContainer, and every later method reads them. Playing tries the download path
 * first, then the play path, and otherwise downloads to the play path and opens it on success.
 * Saving downloads to the download path if needed, then copies that file to the chosen location.
 * The outcome of a download arrives as a result string on the download manager's end event, and
 * the handler updates state and icons on the UI thread.
 */
using CefSharp.Wpf;
using System;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using BraneTor;
using MagicTeacher.CombinedWare;
using MagicTeacher.CompanionPPT;
using MagicTeacher.Models.PPT;
using MagicTeacher.Src.Business.History;
using MagicTeacher.Src.Utils;
using MagicTeacher.Src.Utils.UIHelper;
using Microsoft.Win32;
using DownloadEnd = Download.DownloadEnd;

namespace MagicTeacher.Views.PPT {
    /// <summary>
    /// PPTItem.xaml 的交互逻辑
    /// </summary>
    public partial class PPTItem : UserControl {
        #region 变量定义

        /// <summary>
        /// Null until InitData runs; PlayPPT and the save button check for that before using it.
        /// </summary>
        private CompanionPptBean m_CompanionPptBean;

        /// <summary>
        /// Target chosen in the save dialog; CopyPPT reads it, so it has to be set before any copy
        /// runs, including one that runs after a download finishes.
        /// </summary>
        private string m_SavePath;
        /// <summary>
        /// Where Download writes the file and where the saved copy comes from; PlayPPT checks it
        /// before the play path.
        /// </summary>
        private String m_DownloadPath;
        /// <summary>
        /// Second choice for playback, and the target when PlayPPT downloads the file itself.
        /// </summary>
        private String m_PlayPath;

        #endregion  变量定义

        #region 效果块

        public PPTItem() {
            InitializeComponent();

            // The rotation starts once, at construction, whatever the download state is.
            Animation.ImgRotateAni.BeginRotation( this.imgRotate );
            // The local-mode check runs only here, so the button stays hidden or shown for the
            // life of the control.
            InitLocalMode();
        }

        #endregion 效果块

        #region 方法块

        #region 初始化方法

        /// <summary>
        /// 初始化PPT数据
        /// </summary>
        /// <param name="oCompanionPptBean"></param>
        /// <param name="sBookName"></param>
        public void InitData(CompanionPptBean oCompanionPptBean, string sBookName ) {
            this.m_CompanionPptBean = oCompanionPptBean;
            this.btnPpt.ToolTip = oCompanionPptBean.title;
            // Both paths must be set before ShowDownloadBtnStyle, which checks m_DownloadPath.
            this.m_DownloadPath = CompanionPptContainer.Instance.GetPptFile(oCompanionPptBean);
            this.m_PlayPath = CompanionPptContainer.Instance.GetPlayPath(oCompanionPptBean);

            this.tbPPTName.Text = sBookName + ":" + oCompanionPptBean.title;
            // Kilobytes to megabytes, rounded to two decimals: 3584 KB gives 3.5 and shows "3.5M";
            // 1000 KB gives 0.9765625 and shows "0.98M".
            this.tbSize.Text = Math.Round((double)oCompanionPptBean.sizeInKb / 1024, 2) + "M";
            this.ShowDownloadBtnStyle();
            //备课
            LessonMaterialWarehouse.GetInstance().OnDataChange += new DataChangeHandler(this.MicrolectureVideoView_OnDataChange);
            LessonMaterialWarehouse.GetInstance().GetBtnDefult(m_CompanionPptBean, this.btnAddLessionMaterial);
        }

        /// <summary>
        /// 如果是离线模式就隐藏备课按钮
        /// </summary>
        private void InitLocalMode() {
            if (StartNetworkingSorting.Instance.isLocalMode == true) {
                this.btnAddLessionMaterial.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Picks one of the three icon states: file present means downloaded; otherwise a PPT
        /// download record with this id means downloading; otherwise not downloaded.
        /// </summary>
        private void ShowDownloadBtnStyle() {
            if (!FileHelper.FileExists(m_DownloadPath)) {
                var manager = WPFDownloadVedioHelper.Instance;
                var oDownloadInfo = manager.FindDownloadFile(DownloadResType.PPT, m_CompanionPptBean.id);

                if (oDownloadInfo == null) {
                    this.ChangeNoDownloadIcon();
                }
                else {
                    // Attaches this row to the download record that is already running, so the
                    // row's icons change when that download ends.
                    this.DownloadManagerEvent(oDownloadInfo);
                    this.ChangeDownloadingIcon();
                }
            }
            else {
                this.ChangeDownloadedIcon();
            }
        }
        #endregion 初始化方法

        #region 备课

        /// <summary>
        /// 刷新备课状态
        /// </summary>
        private void MicrolectureVideoView_OnDataChange() {
            // The shared list is locked while it is scanned; a match needs both the id as a string
            // and the CompanionPPT type, and the early return leaves the lock before the label
            // changes.
            lock (LessonMaterialWarehouse.GetInstance().materials) {
                var materials = LessonMaterialWarehouse.GetInstance().materials;
                for (int i = 0; i < materials.Count; i++) {
                    if (materials[i].id == this.m_CompanionPptBean.id.ToString() && materials[i].type == LessonMaterialType.CompanionPPT) {
                        this.btnAddLessionMaterial.Content = "已加入";
                        return;
                    }
                }
            }
            // Reached only when no entry matched, so the label goes back to the add text.
            this.btnAddLessionMaterial.Content = "加入备课";
        }
        #endregion

        #region 播放微课

        /// <summary>
        /// The timer disables the clicked button for 300 ms: its first tick switches the timer off
        /// and enables the button again, which keeps fast repeat clicks from starting playback
        /// twice.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            var oBtn = sender as Button;
            oBtn.IsEnabled = false;
            var oTimer = new DispatcherTimer();
            oTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            oTimer.Tick += (s, e1) => {
                oTimer.IsEnabled = false;
                oBtn.IsEnabled = true;
            };
            oTimer.IsEnabled = true;

            MessageCenter.GetInstance().GetNewMessage();
            //修复快速点击未联网ppt异常
            MagicTeacher.Src.Utils.UIHelper.DispatcherHelper.DoEvents();
            this.PlayPPT();
        }

        private void PlayPPT()
        {
            if (this.m_CompanionPptBean == null)
            {
                PromptingUser.Instance.ShowImageLine("当前PPT不存在", 3);
                return;
            }

            // Hides the material library panel only if an instance exists.
            if (MagicTeacher.Views.CombinedWare.MaterialLibraryView.GetInstance() != null)
            {
                MagicTeacher.Views.CombinedWare.MaterialLibraryView.GetInstance().ShowOrHidePanel(false);
            }

            var sBookID = this.m_CompanionPptBean.bookId;
            var sPPTID = this.m_CompanionPptBean.id.ToString();

            // History is recorded before anything is opened, so it is also recorded when local
            // mode blocks the download.
            HistoryManager.Instance.AddHistory(HistoryType.ppt, sBookID, sPPTID);

            // Prefers the file in the download path, then the file in the play path; a download
            // starts only when neither exists.
            if (FileHelper.FileExists(this.m_DownloadPath))
            {
                var oPptOperator = PptOperator.GetInstance();
                oPptOperator.OpenFile(this.m_DownloadPath, false);
            }
            else if (FileHelper.FileExists(this.m_PlayPath))
            {
                var oPptOperator = PptOperator.GetInstance();
                oPptOperator.OpenFile(this.m_PlayPath, false);
            }
            else
            {
                // In local mode nothing can be downloaded, so the user is only prompted.
                if(StartNetworkingSorting.Instance.isLocalMode == true)
                {
                    BraneTor.PromptingUser.Instance.ShowImageLine("请联网登录下载使用！", 3);
                }
                else
                {
                    WPFDowloadManager downloadManager = WPFDowloadManager.GetInstance();
                    // Any result other than "Error" or "NotFound" counts as success. ChangeDownloadedIcon
                    // posts to the UI thread itself, so it can be called from this callback.
                    downloadManager.DownloadFile(this.m_CompanionPptBean.url, this.m_PlayPath, (s) =>
                    {
                        if (s.Equals("Error") == false && s.Equals("NotFound") == false)
                        {
                            ChangeDownloadedIcon();
                            // Runs only after a successful download, before the file is opened.
                            TempManager.Instance.AddTempleInfo(m_PlayPath, m_DownloadPath);

                            var oPptOperator = PptOperator.GetInstance();
                            oPptOperator.OpenFile(m_PlayPath, false);
                        }
                    }, false);
                }
            }

            // Sent on every call that passes the null check, whichever branch ran above.
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_配套ppt," 播放 " +                                                                         this.m_CompanionPptBean.bookId," " + this.m_CompanionPptBean.title);
        }
        #endregion 播放微课

        #region 下载微课

        /// <summary>
        /// Starts the download to m_DownloadPath through the download helper under this PPT's id,
        /// then attaches the end handler; EndHandler is called only on a "Success" result.
        /// </summary>
        private void Download(DownloadEnd EndHandler = null) {
            var sURL = this.m_CompanionPptBean.url;
            ResourceDownloadInfo oDownloadInfo = WPFDownloadVedioHelper.Instance.DownloadResource(sURL, this.m_DownloadPath, this.m_CompanionPptBean.id,DownloadResType.PPT);

            DownloadManagerEvent(oDownloadInfo, EndHandler);
        }
        /// <summary>
        /// Handles the result string: "Success" marks the record Finished and calls EndHandler;
        /// "Error" or "NotFound" resets the icon, shows a failure prompt and passes the record to
        /// MakeListOneNull; "Stopped" sets the record back to Ready; any result, including an
        /// unknown one, then calls DownloadEnd.
        /// </summary>
        private void DownloadManagerEvent(ResourceDownloadInfo oDownloadInfo, DownloadEnd EndHandler=null ) {
            oDownloadInfo.downloadManager.OnDownloadEnd += (s) => {
                // The handler changes controls, so it is posted to this control's dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    if (s.Equals("Success")) {
                        oDownloadInfo.state = DownloadState.Finished;
                        this.ChangeDownloadedIcon();
                        if (EndHandler != null) {
                            EndHandler(s);
                        }
                    }
                    else if (s.Equals("Error") || s.Equals("NotFound")) {
                        this.ChangeNoDownloadIcon();
                        var sName = this.m_CompanionPptBean.title;
                        // Titles longer than six characters are shortened for the prompt: "Unit 1
                        // Lesson 2" becomes "Unit 1...".
                        if (sName.Length > 6) sName = sName.Substring(0, 6) + "...";
                        BraneTor.PromptingUser.Instance.ShowImageLine(sName + "下载失败", 3);
                        this.ChangeNoDownloadIcon();
                        WPFDownloadVedioHelper.Instance.MakeListOneNull(oDownloadInfo);
                    } else if (s.Equals("Stopped"))
                    {
                        oDownloadInfo.state = DownloadState.Ready;
                        this.ChangeNoDownloadIcon();
                        var sName = this.m_CompanionPptBean.title;
                        if (sName.Length > 6) sName = sName.Substring(0, 6) + "...";
                        BraneTor.PromptingUser.Instance.ShowImageLine(sName + "已停止下载", 3);
                        this.ChangeNoDownloadIcon();
                    }
                    WPFDownloadVedioHelper.Instance.DownloadEnd();
                }));
            };
        }
        #endregion 下载微课

        #region 保存微课

        /// <summary>
        /// Offline mode and a missing bean both stop before the dialog opens.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e) {
            if (BraneTor.StartNetworkingSorting.Instance.isLocalMode == true) {
                BraneTor.PromptingUser.Instance.ShowImageLine("请联网登录下载使用！", 3);
                return;
            }
            if (this.m_CompanionPptBean == null) {
                BraneTor.PromptingUser.Instance.ShowImageLine("当前资源不存在!", 3);
                return;
            }

            SaveFileDialog saveDialog = new SaveFileDialog();
            // The suggested file name is the title, and the chosen extension is added to it.
            saveDialog.Filter = "(*.ppt)|*.ppt|(*.pptx)|*.pptx";
            saveDialog.FileName = this.m_CompanionPptBean.title;
            saveDialog.AddExtension = true;
            saveDialog.RestoreDirectory = true;

            var bResult = saveDialog.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true goes on to save.
            if (bResult == true) {
                this.m_SavePath = saveDialog.FileName;
                SaveCurtPPT(this.m_DownloadPath, this.m_SavePath);
            }
        }

        /// <summary>
        /// If the file is already downloaded it is copied at once; otherwise the row shows the
        /// downloading state and the copy runs from the download's success callback.
        /// </summary>
        private void SaveCurtPPT(string sDownLoadPath, string sSavePath) {
            if (FileHelper.FileExists(sDownLoadPath)) {
                CopyPPT();
                return;
            }

            this.ChangeDownloadingIcon();
            DownloadEnd EndHandler = null;
            if (EndHandler == null) {
                EndHandler = (s) => {
                    this.ChangeDownloadedIcon();
                    CopyPPT();
                };
            }
            this.Download(EndHandler);
        }
        /// <summary>
        /// ChangeDownloadingIcon, ChangeNoDownloadIcon and ChangeDownloadedIcon each leave exactly
        /// one of btnDownload, btnDownloaded and gridDownloading visible.
        /// </summary>
        private void ChangeDownloadingIcon() {
            this.btnDownload.Visibility = Visibility.Hidden;
            this.btnDownloaded.Visibility = Visibility.Hidden;
            this.gridDownloading.Visibility = Visibility.Visible;
        }

        private void ChangeNoDownloadIcon() {
            this.btnDownload.Visibility = Visibility.Visible;
            this.btnDownloaded.Visibility = Visibility.Hidden;
            this.gridDownloading.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Unlike the other two icon methods, this one changes the icons through a queued
        /// dispatcher call, so the change happens after the current work finishes.
        /// </summary>
        private void ChangeDownloadedIcon() {
            this.Dispatcher.BeginInvoke(new Action(() => {
                this.btnDownload.Visibility = Visibility.Hidden;
                this.btnDownloaded.Visibility = Visibility.Visible;
                this.gridDownloading.Visibility = Visibility.Hidden;
            }));
        }
        /// <summary>
        /// Takes the same steps as the save path's success callback: downloaded icon first, then
        /// the copy.
        /// </summary>
        private void OnClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            ChangeDownloadedIcon();
            CopyPPT();
        }

        /// <summary>
        /// Copies only if the downloaded file exists and does nothing otherwise; the third argument
        /// replaces any file already at the save path.
        /// </summary>
        private void CopyPPT() {
            if (FileHelper.FileExists(this.m_DownloadPath) == true) {
                File.Copy(this.m_DownloadPath, this.m_SavePath, true);
                BraneTor.PromptingUser.Instance.ShowImageLine("文件已成功下载到您的电脑！", 3);
            }
        }
        #endregion

        #region 添加备课

        private void btnAddLessionMaterial_Click(object sender, RoutedEventArgs e) {
            // The warehouse handles adding or removing this PPT and gets the button so it can
            // update its content.
            LessonMaterialWarehouse.GetInstance().IfClickLessonMaterialBtn(this.m_CompanionPptBean, sender as Button);
        }
        #endregion #添加备课

        #region 方便点击播放

        private void btnPlay_Click_1(object sender, RoutedEventArgs e) {
            // The whole row is disabled only while PlayPPT runs; a download callback it starts
            // runs later, after the row is enabled again.
            this.IsEnabled = false;
            //修复快速点击未联网ppt异常
            MagicTeacher.Src.Utils.UIHelper.DispatcherHelper.DoEvents();
            this.PlayPPT();
            this.IsEnabled = true;
        }

        /// <summary>
        /// When the new width is smaller than the full title measured in the TextBlock's own font,
        /// shows the start of the title, "...", and its end. The visible text counts the characters
        /// that fit: if position1 is 5 and position2 is 4, the title "ABCDEFGHIJKL" becomes
        /// "ABCDE...IJKL". The book-name prefix set in InitData is dropped in both branches.
        /// </summary>
        private void tbPPTName_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var newSize = e.NewSize;
            if(sender is TextBlock txt)
            {
                var txtText = this.m_CompanionPptBean.title;
                Typeface typeface = new Typeface(txt.FontFamily, txt.FontStyle, txt.FontWeight, txt.FontStretch);
                FormattedText newText = new FormattedText(txtText, System.Threading.Thread.CurrentThread.CurrentCulture,
                    txt.FlowDirection, typeface, txt.FontSize, txt.Foreground);

                if(newSize.Width < newText.Width)
                {
                    var text = txt.Text;
                    var position1 = TextHelper.FindPosition(text, typeface, txt);

                    var arr = text.ToCharArray();
                    // Reversing the characters lets the same FindPosition call count how many
                    // characters fit from the end.
                    var oParts2 = arr.Reverse();
                    var text2 = string.Concat(oParts2);
                    var position2 = TextHelper.FindPosition(text2, typeface, txt);

                    var sResult = txtText.Substring(0, position1) + "..." + txtText.Substring(txtText.Length - position2, position2);
                    this.tbPPTName.Text = sResult;
                }
                else
                {
                    this.tbPPTName.Text = this.m_CompanionPptBean.title;
                }
            }
        }
        #endregion 方便点击播放

        #endregion 方法块
    }
}
