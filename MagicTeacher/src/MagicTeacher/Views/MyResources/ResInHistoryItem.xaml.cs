/*
 * Drives one row of the user's own resources list: it shows a MyResourcesBean's title, size, time
 * and type icon, and lets the user download, play, open, save a copy, delete or add it to the
 * lesson material warehouse. InitData must run first, because it stores the bean and derives the
 * download path, play path and resource type that every later handler reads. Row state has two
 * layers: m_CurtState with the play, cache and loading controls, set by ShowMaskImage(int), and
 * the download, downloaded and downloading icons, switched through the dispatcher. Downloads go
 * through WPFDownloadVedioHelper, and DownloadManagerEvent turns their progress and end callbacks
 * into UI updates on the UI thread.
 */
using MagicTeacher.Models.PPT;
using MagicTeacher.MyResources;
using MagicTeacher.Src.Business.History;
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.Views.History;
using MagicTeacher.Views.Microlecture;
using MagicTeacher.Views.Other.CommonWindow;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;


namespace MagicTeacher.Views.MyResources
{
    using CombinedWare = MagicTeacher.CombinedWare;

    /// <summary>
    /// 正在下载、缓存
    /// </summary>
    public partial class ResInHistoryItem : UserControl
    {
        public MyResourcesView m_MyResourcesView;

        /// <summary>
        /// Set from the bean's type in InitData; None, Microlecture and CompanionPPT choose how the
        /// row opens, which save filter applies and how file state maps to a mask index.
        /// </summary>
        MyResourcesElementType m_ResourcesTpye = MyResourcesElementType.None;

        /// <summary>
        /// Filled by the save dialog in btnDownload_Click and read by CopySource as the copy
        /// target.
        /// </summary>
        private string m_SavePath;//另存为的路径
        private MyResourcesBean m_Bean;

        /// <summary>
        /// Local file for the resource; whether it exists decides if the row counts as downloaded
        /// in ItemBtnState, ShowDownloadBtnStyle, OpenResource and SaveCurtPPT.
        /// </summary>
        private string m_DownloadPath;
        /// <summary>
        /// Directory part of m_DownloadPath, created before a download so the file can be written.
        /// </summary>
        private string m_FileNamePath;

        /// <summary>
        /// Separate local copy used to open PPTs; after its download it is registered with
        /// TempManager against m_DownloadPath, and it is deleted together with it.
        /// </summary>
        private string m_PlayPath;

        /// <summary>
        /// Set only by ShowMaskImage(int) and read by PlayVideo. Going by the code, 1 shows the
        /// cache button, so PlayVideo starts a download; 2 shows the loading grid, so it only
        /// warns; 3 shows the play button, so it opens the player. Any other value makes PlayVideo
        /// do nothing.
        /// </summary>
        int m_CurtState = 0;//正在操作状态，1为播放，2为下载，3为加载

        public ResInHistoryItem()
        {
            InitializeComponent();
            Animation.ImgRotateAni.BeginRotation(imgRotate);
        }

        /// <summary>
        /// Must be called before any handler, since they all read m_Bean, the paths and the type
        /// stored here; a null bean returns early and leaves them unset. Each call adds one more
        /// OnDataChange handler on the warehouse singleton.
        /// </summary>
        public void InitData(MyResourcesBean oBean)
        {
            m_Bean = oBean;
            if (m_Bean == null)
            {                
                return;
            }
            btnSource.ToolTip = m_Bean.title;
            string sFileNamePath = FileHelper.FileNameFromUrl(m_DownloadPath);
            if (FileHelper.FileExists(sFileNamePath))
            {
                FileHelper.CreatDirectory(sFileNamePath);
            }
            //设置名字
            tbRecourcesName.Text = oBean.title;

            //设置大小
            SetSizeInKB(oBean);

            //设置时间
            tbDataTime.Text = oBean.userResUpdateTime;
            //设置下载路径
            m_DownloadPath = MyResourcesContainer.Instance.GetResourceFile(m_Bean);
            // Kept so OpenResource and SaveCurtPPT can create the folder before downloading into
            // it.
            m_FileNamePath = FileHelper.GetDirectoryName(m_DownloadPath);

            //设置播放路径
            m_PlayPath = MyResourcesContainer.Instance.GetMyResPlayFile(m_Bean);

            //获取资源类型
            m_ResourcesTpye = MyResourcesContainer.Instance.GetResourcesType(m_Bean.type);

            // Runs only after the type and paths are set, because it picks the mask mapping from
            // the type and checks m_DownloadPath for a file or a running download.
            ShowMaskImage();
            MyResourcesContainer.Instance.SetIcon(imgSign, m_ResourcesTpye);

            ShowDownloadBtnStyle();

            //设置是否加入备课
            CombinedWare.LessonMaterialWarehouse.GetInstance().OnDataChange += ResourcesView_OnDataChange;
            //是否加入备课啦
            CombinedWare.LessonMaterialWarehouse.GetInstance().GetBtnDefult(m_Bean, btnGetInfo);
        }

        private void ShowDownloadBtnStyle()
        {
            if (FileHelper.FileExists(m_DownloadPath))
            {
                btnDownloaded.Visibility = Visibility.Visible;
            }
            else
            {
                btnDownload.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The size is read as kilobytes and truncated to whole units: 500 shows "500KB", 2048
        /// gives 2048 / 1024 = 2 and shows "2M", 3145728 gives 3145728 / 1024 / 1024 = 3 and shows
        /// "3G".
        /// </summary>
        private void SetSizeInKB(MyResourcesBean oBean)
        {
            if (oBean.size < 1024) {
                tbSize.Text = ((long)oBean.size) + "KB";
            }else if (((long)oBean.size)/1024 < 1024) {
                tbSize.Text = ((long)(oBean.size / 1024)) + "M";
            }
            else
            {
                tbSize.Text = ((long)(oBean.size / 1024 / 1024)) + "G";
            }
        }

        /// <summary>
        /// 获取是否加入备课
        /// </summary>
        private void ResourcesView_OnDataChange()
        {
            List<CombinedWare.LessonMaterial> materials = CombinedWare.LessonMaterialWarehouse.GetInstance().materials;
            // The scan runs under a lock on the same list object, so it does not interleave with
            // other code that locks that list. A match needs the material id to equal resourcesId
            // in string form and the type to be UserResource; the first match ends the scan.
            lock (CombinedWare.LessonMaterialWarehouse.GetInstance().materials)
            {
                materials = CombinedWare.LessonMaterialWarehouse.GetInstance().materials;
                for (int i = 0; i < materials.Count; i++)
                {
                    if (materials[i].id == m_Bean.resourcesId + "" && materials[i].type == CombinedWare.LessonMaterialType.UserResource)
                    {
                        btnGetInfo.Content = "已加入";
                        return;
                    }
                }
                btnGetInfo.Content = "加入备课";
                return;
            }
        }

        /// <summary>
        /// 添加备注
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEidtor_Click(object sender, RoutedEventArgs e)
        {
            // Without a bean no window opens.
            if (m_Bean != null)
            {
                // The editor gets the bean itself and opens modally, centred on this row's window.
                EditorInfoWindow oEditorInfoWindow = new EditorInfoWindow(m_Bean);
                oEditorInfoWindow.Owner = Window.GetWindow(this);
                oEditorInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                oEditorInfoWindow.ShowDialog();
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelect_Click(object sender, RoutedEventArgs e)
        {
            // A resource already used in a combined courseware is refused with a notice and never
            // reaches the confirmation window.
            if (!CombinedWare.CombinedWareDataCntr.instance.JudgeCanDeleteMyResource(m_Bean))
            {
                PromptComWin1 win = new PromptComWin1("您已经用该资源组合过课件，\r\n暂不可删除哦");
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return;
            }
            RemoveResourcesWindow oRemoveResWin = new RemoveResourcesWindow();
            oRemoveResWin.Owner = Window.GetWindow(this);
            oRemoveResWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Deletion goes ahead only through DeleDetermineRes, which the window calls when the
            // user confirms.
            oRemoveResWin.OnDeleteConfirm = new RemoveResourcesItemDelegate(DeleDetermineRes);
            oRemoveResWin.ShowDialog();
        }

        private void DeleDetermineRes()
        {
            // The handler is attached before the request is sent so the server's success reaches
            // this row; DoOnRemoveSuccess detaches it again. resourcesId goes out in string form
            // together with bookId.
            RemoveMyResourceToServer.Instance.OnSuccess += DoOnRemoveSuccess;
            RemoveMyResourceToServer.Instance.DeleteUpdateInfoFromServer(m_Bean.resourcesId + "", m_Bean.bookId);
        }

        private void DoOnRemoveSuccess()
        {
            // Invoke runs the removal and the refresh on the UI thread and waits for them. An item
            // no longer loaded skips the removal, but the refresh, prompt and unsubscribe still run.
            Dispatcher.Invoke(new Action(() =>
            {
                if (IsLoaded)
                {
                    // Order: the bean leaves the lesson materials, then the row leaves its panel,
                    // then both local copies are deleted.
                    CombinedWare.LessonMaterialWarehouse.GetInstance().Delete(m_Bean);
                    
                    DeleCurtItem();
                    DeleDownloadFile();
                }
                MyResourcesMainView.GetInstance().UploadBookChange();
            }));
            // Shown once Invoke has returned. Detaching afterwards keeps later successes on the
            // shared singleton from running this row's handler again.
            BraneTor.PromptingUser.Instance.ShowImageLine("删除资源成功", 3);
            RemoveMyResourceToServer.Instance.OnSuccess -= DoOnRemoveSuccess;
        }

        /// <summary>
        /// The row leaves the panel that holds it in the history list.
        /// </summary>
        private void DeleCurtItem()
        {
            ((Panel)Parent).Children.Remove(this);
        }

        private void DeleDownloadFile()
        {
            // Both the downloaded file and the separate PPT play copy are removed.
            FileHelper.DeleteFile(m_DownloadPath);
            FileHelper.DeleteFile(m_PlayPath);
        }

        private void btnSource_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled for 300 ms to absorb repeated clicks; the timer switches
            // itself off on its first tick, so it fires once and re-enables the button.
            Button oBtn = sender as Button;
            oBtn.IsEnabled = false;
            DispatcherTimer oTimer = new DispatcherTimer();
            oTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            oTimer.Tick += (object s, EventArgs e1) =>
            {
                oTimer.IsEnabled = false;
                oBtn.IsEnabled = true;
            };
            oTimer.IsEnabled = true;
            // OpenResource runs at once, while the button is still disabled.
            OpenResource();
            MessageCenter.GetInstance().GetNewMessage();
        }

        private void OpenResource()
        {
            // Without a bean nothing is recorded or opened.
            if (m_Bean == null)
            {
                return;
            }
            // The history entry is written before the type is checked, so a None type still adds
            // one.
            HistoryManager.Instance.AddHistory(Src.Business.History.HistoryType.userResources, m_Bean.bookId, m_Bean.resourcesId + "");
            //如果已经下载了　直接打开　
            if (FileHelper.FileExists(m_DownloadPath))
            {
                // With the file present a video still goes through PlayVideo, which acts on
                // m_CurtState, while a PPT opens straight from the download path.
                switch (m_ResourcesTpye)
                {
                    case MyResourcesElementType.None:
                        break;
                    case MyResourcesElementType.Microlecture:
                        PlayVideo(m_Bean.sourceUrl, m_DownloadPath);
                        break;
                    case MyResourcesElementType.CompanionPPT:
                        OpenPpt(m_DownloadPath);
                        break;
                }
            }
            else//如果没下载
            {
                //检查目录
                FileHelper.CreatDirectory(m_FileNamePath);
                // Without the file a video goes through PlayVideo, which in state 1 starts a
                // download behind the loading mask; a PPT opens or fetches m_PlayPath instead.
                switch (m_ResourcesTpye)
                {
                    case MyResourcesElementType.None:
                        break;
                    case MyResourcesElementType.Microlecture://如果是微课  直接下载　然后播放
                        PlayVideo(m_Bean.sourceUrl, m_DownloadPath);
                        break;
                    case MyResourcesElementType.CompanionPPT:                                
                        // For a PPT the play copy is used when present. Otherwise it is downloaded
                        // first, and a callback value of "Error" or "NotFound" skips registering the temp
                        // pair, updating the icon and opening the file.
                        if (FileHelper.FileExists(m_PlayPath))
                        {
                            PptOperator.GetInstance().OpenFile(m_PlayPath, false);
                        }
                        else
                        {
                            // This download writes only m_PlayPath, so on the next open the branch
                            // above finds that copy and opens it directly.
                            WPFDowloadManager.GetInstance().DownloadFile(m_Bean.sourceUrl,m_PlayPath,
                                (string s) => {
                                if (!s.Equals("Error") && !s.Equals("NotFound")) {
                                    TempManager.Instance.AddTempleInfo(m_PlayPath, m_DownloadPath);
                                    ChangeDownloadedIcon();
                                    OpenPpt(m_PlayPath);
                                }
                                },false);
                        }
                        break;
                }
            }
        }

        private void OpenPpt(string sPath)
        {
            PptOperator.GetInstance().OpenFile(sPath, false);
            // After opening, a screen event carries the book id and title.
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_我的资源, " 播放 " + m_Bean.bookId, "-PPT-" + m_Bean.title);

        }

        /// <summary>
        /// 播放视频
        /// </summary>
        private void PlayVideo(string sVideoUrl, string sLocalVideoPath)
        {
            if (m_CurtState == 1)
            {
                // No end handler is passed; DownloadManagerEvent still sets state 3 on success, so
                // the next click plays instead of downloading again.
                Download(null, true);
            }
            else if (m_CurtState == 2)
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("当前资源正在下载中!", 3);
            }
            else if (m_CurtState == 3)
            {             
                FullScreenWindow oVideoPlayWindow = new FullScreenWindow();
                // The player's owner is the main window, not the window holding this row.
                oVideoPlayWindow.Owner = MainWindow.instance;
                oVideoPlayWindow.ShowAsFullScreen(sVideoUrl, sLocalVideoPath, false, 0d, true);//false是否增加上传时间
                GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_我的资源, " 播放 " + m_Bean.bookId, "-视频-" + m_Bean.title);
            }
        }

        /// <summary>
        /// 下载按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            if (m_Bean == null)
            {
                // Without a bean the user gets a notice and no dialog opens.
                BraneTor.PromptingUser.Instance.ShowImageLine("当前资源不存在", 3);
                return;
            }
            SaveFileDialog sfdg = new SaveFileDialog();
            // The filter follows the resource type; None leaves the dialog with no filter.
            switch (m_ResourcesTpye)
            {
                case MyResourcesElementType.Microlecture:
                    sfdg.Filter = "(*.mp4,*.avi,*.wmv)|*mp4;*avi;*.wmv";
                    break;
                case MyResourcesElementType.CompanionPPT:
                    sfdg.Filter = "(*.ppt)|*.ppt|(*.pptx)|*.pptx";
                    break;
                case MyResourcesElementType.None:
                    break;
            }
            sfdg.FileName = m_Bean.title;
            sfdg.AddExtension = true;
            sfdg.RestoreDirectory = true;

            // ShowDialog returns a nullable bool, so comparing with true treats a cancel and a
            // null result the same.
            if (sfdg.ShowDialog() == true)
            {
                this.m_SavePath = sfdg.FileName;
                // The chosen path is stored first because CopySource reads it, either now or after
                // a download finishes.
                SaveCurtPPT(m_DownloadPath);
            }
        }

        /// <summary>
        /// 保存到指定位置
        /// </summary>
        /// <param name="sDownLoadPath"></param>
        private void SaveCurtPPT(string sDownLoadPath)
        {
            // A file already on disk is copied at once. Otherwise the file is downloaded without
            // the loading mask, and OnClientDownloadFileCompleted does the copy after success.
            if (FileHelper.FileExists(sDownLoadPath))
            {
                CopySource();
                return;
            }
            if (!FileHelper.FileExists(m_FileNamePath))
            {
                FileHelper.CreatDirectory(m_FileNamePath);
            }
            // Only the icon shows progress here, since Download is called with bShowLoad false.
            ChangeDownloadingIcon();
            Download(new Download.DownloadEnd(OnClientDownloadFileCompleted), false);
        }

        /// <summary>
        /// 另存为
        /// </summary>
        private void CopySource()
        {
            // Either file being in use stops with a notice and nothing is copied.
            if (FileHelper.FileIsUsed(m_DownloadPath) ||
                FileHelper.FileIsUsed(m_SavePath))
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("文件处于打开状态，请关闭后再下载！", 3);
                return;
            }
            if (FileHelper.FileExists(m_DownloadPath))
            {
                // Overwrite is true, so a file already at the chosen path is replaced.
                System.IO.File.Copy(m_DownloadPath, m_SavePath, true);
            }
        }

        /// <summary>
        /// 　加入备课
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetInfo_Click(object sender, RoutedEventArgs e)
        {
            // The warehouse decides from the bean and the button whether to add or remove the
            // material and how to relabel it.
            CombinedWare.LessonMaterialWarehouse.GetInstance().IfClickLessonMaterialBtn(m_Bean, sender as Button);
        }

        #region 下载结束执行的方法
        /// <summary>
        /// 判断下载完成执行的　方法
        /// </summary>
        /// <param name="sMs"></param>
        private void OnClientDownloadFileCompleted(string sMs = "")
        {
            // Runs on the UI thread, since DownloadManagerEvent calls it inside BeginInvoke, and
            // only for a Success result.
            BraneTor.PromptingUser.Instance.ShowImageLine(m_Bean.title + "已下载完成！", 3);
            ChangeDownloadedIcon();
            CopySource();
        }

        /// <summary>
        /// Each of these three methods leaves exactly one of the download, downloaded and
        /// downloading controls visible. BeginInvoke lets them be called from download callbacks,
        /// but the change is queued, not applied at once.
        /// </summary>
        private void ChangeNoDownloadIcon()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btnDownload.Visibility = Visibility.Visible;
                btnDownloaded.Visibility = Visibility.Hidden;
                gridDownloading.Visibility = Visibility.Hidden;
            }));
        }

        private void ChangeDownloadingIcon()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btnDownload.Visibility = Visibility.Hidden;
                btnDownloaded.Visibility = Visibility.Hidden;
                gridDownloading.Visibility = Visibility.Visible;
            }));
        }

        private void ChangeDownloadedIcon()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btnDownload.Visibility = Visibility.Hidden;
                btnDownloaded.Visibility = Visibility.Visible;
                gridDownloading.Visibility = Visibility.Hidden;
            }));
        }
        #endregion



        /// <summary>
        /// 播放　打开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            OpenResource();
        }

        /// <summary>
        /// 下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCache_Click(object sender, RoutedEventArgs e)
        {
            Download();
        }

        /// <summary>
        /// bShowLoad true switches to the loading mask (state 2) and shows percentages; false
        /// leaves the mask as is, so only the icons react to a failure or stop.
        /// </summary>
        private void Download(Download.DownloadEnd EndHandler = null, bool bShowLoad = true)
        {
            if (bShowLoad)
            {
                ShowMaskImage(2);
            }
            // resourcesId and the MyResources type identify the job, which ItemBtnState can later
            // look up through FindDownloadFile.
            ResourceDownloadInfo oDownloadInfo = WPFDownloadVedioHelper.Instance.DownloadResource(m_Bean.sourceUrl, m_DownloadPath, m_Bean.resourcesId, DownloadResType.MyResources);
            DownloadManagerEvent(oDownloadInfo, bShowLoad, EndHandler);
        }

        private void DownloadManagerEvent(ResourceDownloadInfo oDownloadInfo, bool bShowLoad = true, Download.DownloadEnd EndHandler = null)
        {
            if (bShowLoad)
            {
                // Progress arrives as a fraction: 0.456 becomes (int)45.6 = 45 and shows "45%".
                // Each call adds new handlers to the manager rather than replacing old ones.
                oDownloadInfo.downloadManager.OnDownloadProgressChanged += (float s) => {
                    if (s.Equals("Error"))
                        return;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tbLoad.Text = (int)(s * 100) + "%";
                    }));
                };
            }     
            oDownloadInfo.downloadManager.OnDownloadEnd += (string s) => {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Success marks the job Finished, shows the download area and the downloaded
                    // icon, sets state 3 so PlayVideo will play, then runs the caller's handler if
                    // one was given.
                    if (s.Equals("Success"))
                    {
                        oDownloadInfo.state = DownloadState.Finished;
                        gridDownload.Visibility = Visibility.Visible;
                        ChangeDownloadedIcon();
                        ShowMaskImage(3);
                        if (EndHandler != null)
                        {
                            EndHandler(s);
                        }
                    }
                    else if (s.Equals("Error") ||
                        s.Equals("NotFound"))
                    {
                        // Error and NotFound go back to state 1 when the mask was in use,
                        // otherwise only to the not-downloaded icon, and MakeListOneNull drops the
                        // job from the helper.
                        if (bShowLoad)
                        {
                            ShowMaskImage(1);
                        }
                        else
                        {
                            ChangeNoDownloadIcon();
                        }
                        WPFDownloadVedioHelper.Instance.MakeListOneNull(oDownloadInfo);
                        string sTitle = m_Bean.title;
                        // A title over six characters is cut: a ten-character title keeps its
                        // first six characters followed by "...".
                        if (sTitle.Length > 6)
                        {
                            sTitle = sTitle.Substring(0, 6) + "...";
                        }
                        BraneTor.PromptingUser.Instance.ShowImageLine(sTitle + "下载失败", 3);
                    }
                    else if (s.Equals("Stopped"))
                    {
                        // Stopped resets the job to Ready and reverts the row like a failure, but
                        // the job is not dropped from the helper.
                        oDownloadInfo.state = DownloadState.Ready;
                        if (bShowLoad)
                        {
                            ShowMaskImage(1);
                        }
                        else
                        {
                            ChangeNoDownloadIcon();
                        }
                        string sTitle = m_Bean.title;
                        if (sTitle.Length > 6)
                        {
                            sTitle = sTitle.Substring(0, 6) + "...";
                        }
                        BraneTor.PromptingUser.Instance.ShowImageLine(sTitle + "已停止下载", 3);
                    }    
                    // Runs after every result, including strings that no branch matches.
                    WPFDownloadVedioHelper.Instance.DownloadEnd();
                }));
            };
        }

        #region 按钮状态
        /// <summary>
        /// Maps file state to a mask index: for None and Microlecture a missing file shows the
        /// cache button (1); for CompanionPPT it shows play (3), because OpenResource fetches a PPT
        /// on demand. Both use 2 while a download runs and 3 once the file exists.
        /// </summary>
        private void ShowMaskImage()
        {
            switch (m_ResourcesTpye)
            {
                case MyResourcesElementType.None:
                case MyResourcesElementType.Microlecture:
                    gridDownload.Visibility = Visibility.Hidden;
                    ItemBtnState(1, 2, 3);
                    break;
                case MyResourcesElementType.CompanionPPT:
                    gridDownload.Visibility = Visibility.Visible;
                    ItemBtnState(3, 2, 3);
                    break;
            }
        }

        private void ItemBtnState(int nNoRes, int nDownloading, int nDownloaded)
        {
            // A missing file with a running job reattaches progress and end handlers, so this row
            // follows a download started earlier; with no job the not-downloaded state is shown.
            if (!FileHelper.FileExists(m_DownloadPath))
            {
                WPFDownloadVedioHelper oDownloadHelper = WPFDownloadVedioHelper.Instance;
                var oDownloadInfo = oDownloadHelper.FindDownloadFile(DownloadResType.MyResources, m_Bean.resourcesId);
                if (oDownloadInfo == null)
                {
                    ShowMaskImage(nNoRes);
                    ChangeNoDownloadIcon();
                }
                else
                {
                    DownloadManagerEvent(oDownloadInfo);
                    ShowMaskImage(nDownloading);
                    ChangeDownloadingIcon();
                }
            }
            else
            {
                ShowMaskImage(nDownloaded);
                // A present file always shows the download area, even for a video whose caller hid
                // it just before.
                gridDownload.Visibility = Visibility.Visible;
                ChangeDownloadedIcon();
            }
        }

        /// <summary>
        /// 播放时候　展示的image
        /// </summary>
        private void ShowMaskImage(int nIndex)
        {
            // Stored before the switch, so a value other than 1, 2 or 3 still changes m_CurtState
            // but no control.
            m_CurtState = nIndex;

            switch (nIndex)
            {
                case 1:
                    btnPlay.Visibility = Visibility.Collapsed;
                    btnCache.Visibility = Visibility.Visible;
                    gridLoad.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    // Only the downloading state starts the imgLoad rotation.
                    Animation.ImgRotateAni.BeginRotation(imgLoad);
                    btnPlay.Visibility = Visibility.Collapsed;
                    btnCache.Visibility = Visibility.Collapsed;
                    gridLoad.Visibility = Visibility.Visible;
                    break;
                case 3:
                    btnPlay.Visibility = Visibility.Visible;
                    btnCache.Visibility = Visibility.Collapsed;
                    gridLoad.Visibility = Visibility.Collapsed;
                    break;
            }
        }
        #endregion

        #region 资源名字超出省略号
        private void tbRecourcesName_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size newSize = e.NewSize;
            TextBlock tb = sender as TextBlock;
            if (tb != null)
            {
                string source = m_Bean.title;
                Typeface typeface = new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);
                FormattedText formattedText = new FormattedText(source, System.Threading.Thread.CurrentThread.CurrentCulture, tb.FlowDirection, typeface, tb.FontSize, tb.Foreground);

                // The full title is measured in the TextBlock's font. When it is wider than the
                // new width, head and tail character counts come from TextHelper.FindPosition on
                // the current text and on its reverse, and the shown text becomes title head +
                // "..." + title tail.
                if (newSize.Width < formattedText.Width)
                {
                    //获取前半部分截取的字符数
                    string oldHead = tb.Text;
                    int headSize = TextHelper.FindPosition(oldHead, typeface, tb);

                    //获取后半部分截取的字符数
                    char[] array = oldHead.ToCharArray();
                    string Tailstr = new string(array.Reverse().ToArray());
                    int TailSize = TextHelper.FindPosition(Tailstr, typeface, tb);

                    string newStr = source.Substring(0, headSize) + "..." + source.Substring(source.Length - TailSize, TailSize);
                    tbRecourcesName.Text = newStr;
                }
                else
                {
                    // Enough room restores the full title.
                    tbRecourcesName.Text = m_Bean.title;
                }
            }
        }

        #endregion
    }
}
