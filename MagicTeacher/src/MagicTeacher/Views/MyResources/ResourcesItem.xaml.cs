/*
 * One row of the My resources list: it shows a user resource's title, size, date and type icon,
 * and lets the user play, cache, save a copy of, edit, delete or add the resource to lesson
 * preparation. InitData must run first; it stores the bean, derives the cache path, its folder and
 * the PPT play path, and sets the mask and download icons from whether the cache file exists or a
 * download is already tracked. m_CurtState holds the mask state (1 not downloaded, 2 downloading,
 * 3 downloaded) and decides what playing a video does. Downloads go through a shared helper whose
 * end event updates the row on the UI thread. Deletion goes through a server request whose success
 * handler removes the row and its files.
 */
#region using...
using BraneTor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Media.Animation;
using MagicTeacher.MyResources;
using Download;
using MagicTeacher.Src.Utils;
using MagicTeacher.CombinedWare;
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.Src.Business.History;
using MagicTeacher.Models.PPT;
using MagicTeacher.Views.Microlecture;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using MagicTeacher.Views.Other.CommonWindow;
using System.Windows.Threading;
using MagicTeacher;
using System.Threading;
using System.Windows.Media;
#endregion
namespace MagicTeacher.Views.MyResources
{
    /// <summary>
    /// ResourcesItem.xaml 的交互逻辑
    /// </summary>
    public partial class ResourcesItem : UserControl
    {
        #region 构造
        public ResourcesItem()
        {
            InitializeComponent();
            // Starts the spinning animation on imgRotate as soon as the row is built, before any
            // data is bound.
            Animation.ImgRotateAni.BeginRotation(imgRotate);
        }
        #endregion


        #region 变量...
        /// <summary>
        /// Maximum number of title characters kept in download prompts before "..." is appended;
        /// the failure and stop prompts keep one character fewer.
        /// </summary>
        private const int SUB_LENGTH = 7;
        public MyResourcesView m_MyResourcesView;
        /// <summary>
        /// Target path picked in the save dialog; CopySource reads it, so it must be set before any
        /// copy runs.
        /// </summary>
        string m_SavePath;
        MyResourcesBean m_Bean;
        MyResourcesElementType m_ResourcesTpye = MyResourcesElementType.None;
        /// <summary>
        /// Local cache file for the resource; whether it exists decides the downloaded or
        /// not-downloaded look and the play path taken.
        /// </summary>
        string m_DownloadPath;
        /// <summary>
        /// Folder of m_DownloadPath, created on demand before a download writes into it.
        /// </summary>
        string m_FileNamePath;
        /// <summary>
        /// Separate file that a PPT is downloaded to and opened from when no cache file exists.
        /// </summary>
        string m_PlayPath;
        /// <summary>
        /// Mask state written only by ShowMaskImage(int): 0 before any state is set, 1 not
        /// downloaded, 2 downloading, 3 downloaded. PlayVideo branches on it.
        /// </summary>
        int m_CurtState = 0;
        #endregion

        #region 界面更新处理
        public void InitData(MyResourcesBean oBean)
        {
            m_Bean = oBean;

            // A null bean leaves the row unfilled and all paths null; most handlers check m_Bean
            // before using it.
            if( null == m_Bean)
                return ;

            btnSource.ToolTip = m_Bean.title;
            tbRecourcesName.Text = oBean.title;
            SetSizeInKB(oBean);

            tbDataTime.Text = oBean.userResUpdateTime;
            // All three paths are derived from the bean once, here; later download, play and
            // delete calls reuse them without recomputing.
            m_DownloadPath = MyResourcesContainer.Instance.GetResourceFile(m_Bean);
            m_FileNamePath = FileHelper.GetDirectoryName(m_DownloadPath);
            m_PlayPath = MyResourcesContainer.Instance.GetMyResPlayFile(m_Bean);

            m_ResourcesTpye =  MyResourcesContainer.Instance.GetResourcesType(m_Bean.type);
            // Must come after m_ResourcesTpye and m_DownloadPath are set, because the mask state
            // depends on the type and on the cache file existing.
            ShowMaskImage();
            MyResourcesContainer.Instance.SetIcon(imgSign, m_ResourcesTpye);
           
            //加入备课
            ShowDownloadBtnStyle();
            // Subscribes to the shared warehouse's change event so the add-to-lesson button text
            // follows later changes; GetBtnDefult then sets its initial state.
            LessonMaterialWarehouse.GetInstance().OnDataChange += new DataChangeHandler(ResourcesView_OnDataChange);
            LessonMaterialWarehouse.GetInstance().GetBtnDefult(m_Bean, this.btnGetInfo);
        }

        /// <summary>
        /// 显示下载按钮的样式
        /// </summary>
        private void ShowDownloadBtnStyle()
        {
            // Only one of the two buttons is made visible here; the other keeps whatever
            // visibility the XAML gives it.
            if (FileHelper.FileExists(m_DownloadPath))
                this.btnDownloaded.Visibility = Visibility.Visible; //显示已下载
            else
                this.btnDownload.Visibility = Visibility.Visible; //显示下载
        }

        /// <summary>
        /// 资源大小
        /// </summary>
        /// <param name="oBean"></param>
        private void SetSizeInKB(MyResourcesBean oBean)
        {
            // size is treated as kilobytes. For example 500 shows "500KB", 2048 gives 2048/1024 =
            // 2 and shows "2M", and 3145728 divides twice to "3G".
            if (oBean.size < 1024)
            {
                tbSize.Text = (long)oBean.size + "KB";
                return;
            }

            long nMB = (long)oBean.size / 1024;
            if ( nMB < 1024)
            {
                tbSize.Text = (long)(oBean.size / 1024) + "M";
                return;
            }

            tbSize.Text = (long)(oBean.size / 1024 / 1024) + "G";
        }

        private void ResourcesView_OnDataChange()
        {
            List<LessonMaterial> oList;
            // Locks the shared materials list while scanning it so it is not changed mid-loop; the
            // scan stops at the first match.
            lock (LessonMaterialWarehouse.GetInstance().materials)//防止串频
            {
                oList = LessonMaterialWarehouse.GetInstance().materials;
                for (int i = 0; i < oList.Count; i++)
                {
                    // An entry counts as this resource only when its id equals the resource id as
                    // a string and its type is UserResource.
                    if (oList[i].id == m_Bean.resourcesId.ToString() && oList[i].type == LessonMaterialType.UserResource)
                    {
                        this.btnGetInfo.Content = "已加入";
                        return;
                    }
                }
            }
            this.btnGetInfo.Content = "加入备课";
        }
        #endregion

        #region 编辑
        private void btnEidtor_Click(object sender, RoutedEventArgs e)
        {
            if( null == m_Bean)
                return ;
            EditorInfoWindow oWin = new EditorInfoWindow(m_Bean);
            // Gives the edit window a reference back to this row; the modal dialog is centred over
            // the window that hosts the row.
            oWin.m_ParentItem = this;
            oWin.Owner = Window.GetWindow(this);
            oWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            oWin.ShowDialog();
        }
        #endregion 编辑

        #region 删除资源
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Resources already used in a combined courseware cannot be deleted: the user gets a
            // prompt and no confirmation window opens.
            if (!CombinedWareDataCntr.instance.JudgeCanDeleteMyResource(m_Bean))
            {
                PromptComWin1 promptWindow = new PromptComWin1("您已经用该资源组合过课件，\r\n暂不可删除哦");
                promptWindow.Owner = Window.GetWindow(this);
                promptWindow.ShowDialog();
                return;
            }
            RemoveResourcesWindow window = new RemoveResourcesWindow();
            window.Owner = Window.GetWindow(this);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // DeleteResource runs only if the user confirms in the modal window.
            window.OnDeleteConfirm = new RemoveResourcesItemDelegate(DeleteResource);
            window.ShowDialog();
        }

        /// <summary>
        /// 删除资源
        /// </summary>
        private void DeleteResource()
        {
            // The handler is attached to the shared singleton before the request is sent, and
            // DoOnRemoveSuccess detaches it once it has run.
            RemoveMyResourceToServer.Instance.OnSuccess += new RemoveMyResourceToServer.RemoveMyResourceSuccess(DoOnRemoveSuccess);
            RemoveMyResourceToServer.Instance.DeleteUpdateInfoFromServer(m_Bean.resourcesId.ToString(), m_Bean.bookId);
        }
        #endregion 删除资源
        #region 删除后的后续处理
        private void DoOnRemoveSuccess()
        {
            // Invoke blocks until the UI work finishes, so the prompt below follows it. The list
            // refresh runs on the UI thread too, as it may build the My resources view.
            Dispatcher.Invoke(new System.Action(() =>
            {
                // The row's own cleanup (warehouse entry, removal from the panel, local files)
                // runs only while it is still loaded in the visual tree. The book list refresh
                // runs either way.
                if (IsLoaded)
                {
                    MagicTeacher.CombinedWare.LessonMaterialWarehouse.GetInstance().Delete(m_Bean);
                    DeleCurtItem();
                    DeleDownloadFile();
                }
                MyResourcesMainView.GetInstance().UploadBookChange();
            }));
            BraneTor.PromptingUser.Instance.ShowImageLine("删除资源成功", 3);
            // Removing a newly created delegate for the same target and method detaches one
            // earlier subscription of this handler.
            RemoveMyResourceToServer.Instance.OnSuccess -= new RemoveMyResourceToServer.RemoveMyResourceSuccess(DoOnRemoveSuccess);
        }

        /// <summary>
        /// The row leaves the panel that holds it: the My resources list or a search result.
        /// </summary>
        private void DeleCurtItem()
        {
            ((Panel)Parent).Children.Remove(this);
        }

        /// <summary>
        /// Deletes both the cache file and the PPT play file; the resource may have only one of
        /// them on disk.
        /// </summary>
        private void DeleDownloadFile()
        {
            FileHelper.DeleteFile(m_DownloadPath);
            FileHelper.DeleteFile(m_PlayPath);
        }
        #endregion 删除文件

        #region 播放资源
        private void btnSource_Click(object sender, RoutedEventArgs e)
        {
            Button oBtn = sender as Button;
            // The button is disabled for 300 ms by a one-shot timer, so quick repeated clicks do
            // not open the resource twice. The timer turns itself off on its first tick.
            oBtn.IsEnabled = false;
            DispatcherTimer oTimer = new DispatcherTimer();
            oTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            oTimer.Tick += new EventHandler(
                delegate(object s, EventArgs e1)
                {
                    oTimer.IsEnabled = false;
                    oBtn.IsEnabled = true;
                });
            oTimer.IsEnabled = true;

            OpenResource();

            MessageCenter.GetInstance().GetNewMessage();
        }

        private void DoOnResourceNotFound()
        {
            // Reached from the PPT download callback. Dispatcher.Invoke builds the window on the
            // UI thread. The delete offer appears only when the resource is not used in a combined
            // courseware; otherwise the user is told to cancel it in lesson preparation first.
            if (CombinedWareDataCntr.instance.JudgeCanDeleteMyResource(m_Bean))
            {
                this.Dispatcher.Invoke(new System.Action(() => {
                    RemoveResourcesWindow window = new RemoveResourcesWindow("下载链接失效，是否删除本资源？");
                    window.Owner = Window.GetWindow(this);
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.OnDeleteConfirm = new RemoveResourcesItemDelegate(DeleteResource);
                    window.ShowDialog();
                }));
            }
            else
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    PromptComWin1 window = new PromptComWin1("下载链接失效，\r\n请先在智汇备课中取消本资源，然后删除。");
                    window.Owner = Window.GetWindow(this);
                    window.ShowDialog();
                }));
            }
        }

        private void OpenResource()
        {
            if (null == m_Bean)
                return;

            // The history entry is added before the file check, so every open attempt is recorded,
            // including ones that end up downloading or doing nothing.
            HistoryManager.Instance.AddHistory(HistoryType.userResources, m_Bean.bookId, m_Bean.resourcesId.ToString());

            // With a cache file present, a video is played with both its URL and its local path
            // and a PPT opens from the cache.
            if (FileHelper.FileExists(m_DownloadPath))
            {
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
                    default:
                        break;
                }
            }
            else
            {
                // No cache yet: the folder is created first so a later download into
                // m_DownloadPath has somewhere to write.
                FileHelper.CreatDirectory(m_FileNamePath);
                switch (m_ResourcesTpye)
                {
                    case MyResourcesElementType.Microlecture:
                        string sOnlinePath = m_Bean.sourceUrl;
                        // For video, PlayVideo decides by m_CurtState whether to start caching,
                        // report a running download or play.
                        PlayVideo(sOnlinePath, m_DownloadPath);
                        break;
                    case MyResourcesElementType.CompanionPPT:
                        // A PPT already fetched to m_PlayPath opens directly, without download or
                        // analytics call.
                        if (FileHelper.FileExists(m_PlayPath))
                        {
                            PptOperator.GetInstance().OpenFile(m_PlayPath, false);
                            return;
                        }

                        // Downloads the PPT to m_PlayPath. The callback handles "NotFound" by
                        // offering deletion and ignores "Error". Any other result records the
                        // play/cache path pair with TempManager, switches to the downloaded icon
                        // and opens the file.
                        WPFDowloadManager.GetInstance().DownloadFile(m_Bean.sourceUrl, m_PlayPath,
                        (string s) => {
                            if (s.Equals("NotFound"))
                            {
                                DoOnResourceNotFound();
                                return;
                            }

                            if (s.Equals("Error"))
                                return;

                            TempManager.Instance.AddTempleInfo(m_PlayPath, m_DownloadPath);
                            ChangeDownloadedIcon();

                            OpenPpt(m_PlayPath);
                        }, false);
                        break;
                    case MyResourcesElementType.None:
                        break;
                }
            }
        }

        private void OpenPpt(string sPath)
        {
            // Opens the file through the shared PPT operator, then logs a play event tagged with
            // the book id and title.
            PptOperator.GetInstance().OpenFile(sPath, false);
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(
                PanelType.PC_我的资源,
                " 播放 " + m_Bean.bookId,
                "-PPT-" + m_Bean.title);
        }

        private void PlayVideo(string sVideoUrl, string sLocalVideoPath)
        {
            // In state 1 (not downloaded), the request to play starts a caching download with the
            // progress mask and plays nothing yet.
            if (m_CurtState == 1)
            {
                Download(null);
                return;
            }
            // In state 2, only a "downloading" prompt is shown.
            if (m_CurtState == 2)
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("当前资源正在下载中!", 3);
                return;
            }

            // Only state 3 plays. Any other value, such as the initial 0, does nothing.
            if (m_CurtState == 3)
            {

                FullScreenWindow window = new FullScreenWindow();
                window.Owner = MainWindow.instance;
                window.ShowAsFullScreen(sVideoUrl, sLocalVideoPath, false, 0d, true);
                GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(
                    PanelType.PC_我的资源,
                    " 播放 " + m_Bean.bookId,
                    "-视频-" + m_Bean.title);
            }
        }

        // 下载视频
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // The save flow asks for a target path first, then copies from the cache file,
            // downloading it first if needed.
            if (null == m_Bean)
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("当前资源不存在", 3);
                return;
            }

            Microsoft.Win32.SaveFileDialog saveFile = new Microsoft.Win32.SaveFileDialog();
            switch (m_ResourcesTpye)
            {
                case MyResourcesElementType.Microlecture:
                    // The file filter follows the resource type. None sets no filter, and the
                    // default file name is the title.
                    saveFile.Filter = "(*.mp4,*.wmv)|*mp4;*.wmv";
                    break;
                case MyResourcesElementType.CompanionPPT:
                    saveFile.Filter = "(*.ppt)|*.ppt|(*.pptx)|*.pptx";
                    break;
                case MyResourcesElementType.None:
                    break;
            }

            saveFile.FileName = m_Bean.title;
            saveFile.AddExtension = true;
            saveFile.RestoreDirectory = true;
            
            // 点击确定按钮
            if (saveFile.ShowDialog() == true)
            {
                m_SavePath = saveFile.FileName;
                // m_SavePath is set just above because CopySource, which runs now or after the
                // download, copies to it.
                SaveCurtPPT( m_DownloadPath);
            }
        }

        private void SaveCurtPPT( string sDownLoadPath)
        {
            // If the cache file exists, the copy runs immediately and no download starts.
            if (FileHelper.FileExists(sDownLoadPath))
            {
                CopySource();
                return;
            }

            if( !FileHelper.FileExists( m_FileNamePath))
                FileHelper.CreatDirectory(m_FileNamePath);

            ChangeDownloadingIcon();
            // A download without the progress mask: only the download icons change, and
            // OnClientDownloadFileCompleted copies the file once it succeeds.
            Download(OnClientDownloadFileCompleted, false);
        }

        private void CopySource()
        {
            // The copy is refused while either the cache file or the target is in use, with a
            // prompt asking the user to close the file.
            if(FileHelper.FileIsUsed(m_DownloadPath)
                || FileHelper.FileIsUsed(m_SavePath))
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("文件处于打开状态，请关闭后再下载！", 3);
                return;
            }

            if( FileHelper.FileExists(m_DownloadPath) )
            {
                // Overwrites any existing file at the chosen path.
                System.IO.File.Copy(m_DownloadPath, m_SavePath, true);
                BraneTor.PromptingUser.Instance.ShowImageLine("文件已成功下载到您的电脑！", 3);
            }
        }
        #endregion 视频播放

        #region 添加资源备课
        private void btnGetInfo_Click(object sender, RoutedEventArgs e)
        {
            // Adding to or removing from lesson preparation is left to the warehouse, which is
            // given the bean and the clicked button.
            LessonMaterialWarehouse.GetInstance().IfClickLessonMaterialBtn(m_Bean, sender as Button);
        }
        #endregion 添加资源备课

        #region 文件下载需要的动作
        private void OnClientDownloadFileCompleted( string sMs = "")
        {
            string sTitle = m_Bean.title;
            // Titles longer than SUB_LENGTH are cut. A 10-character title keeps its first 7
            // characters plus "...", while a 7-character title is shown whole.
            if (m_Bean.title.Length > SUB_LENGTH)
                sTitle = m_Bean.title.Substring(0, SUB_LENGTH) + "...";
            BraneTor.PromptingUser.Instance.ShowImageLine(sTitle + "已下载完成！", 3);
            ChangeDownloadedIcon();
            // Runs after a successful save-flow download, so the new cache file is copied to
            // m_SavePath.
            CopySource();
        }

        private void ChangeNoDownloadIcon()
        {
            // Each icon switch is queued with BeginInvoke, so it can be called from any thread;
            // the visibility changes apply later, on the UI thread.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.btnDownload.Visibility = Visibility.Visible;
                this.btnDownloaded.Visibility = Visibility.Hidden;
                gridDownloading.Visibility = Visibility.Hidden;
            }));
        }
        private void ChangeDownloadingIcon()
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.btnDownload.Visibility = Visibility.Hidden;
                this.btnDownloaded.Visibility = Visibility.Hidden;
                gridDownloading.Visibility = Visibility.Visible;
            }));
        }
        private void ChangeDownloadedIcon()
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.btnDownload.Visibility = Visibility.Hidden;
                this.btnDownloaded.Visibility = Visibility.Visible;
                gridDownloading.Visibility = Visibility.Hidden;
            }));
        }
        #endregion

        #region 遮罩 下载....
        /// <summary>
        /// 播放按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            // Same open path as btnSource_Click but without the 300 ms lockout.
            OpenResource();
        }

        /// <summary>
        /// 点击下载就直接进行缓存，不弹出另存为窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCache_Click(object sender, RoutedEventArgs e)
        {
            // Caches into m_DownloadPath with the progress mask and no save dialog or end handler.
            Download(null, true);
        }


        
        private void Download(Download.DownloadEnd EndHandler = null, bool bShowLoad = true)
        {
            // With bShowLoad the mask goes to state 2 (spinner) before the download is requested.
            if (bShowLoad)
                ShowMaskImage(2);
            ResourceDownloadInfo oDownloadInfo = null;
            // Asks the shared helper for a download of sourceUrl into the cache path, keyed by
            // resource id and MyResources type, then attaches this row's handlers to it.
            oDownloadInfo = WPFDownloadVedioHelper.Instance.DownloadResource(m_Bean.sourceUrl, m_DownloadPath, m_Bean.resourcesId,  DownloadResType.MyResources);
            DownloadManagerEvent(oDownloadInfo, bShowLoad, EndHandler);
        }

        //为_oDownloadManager挂描事件
        /// <summary>
        /// 正下载文件
        /// </summary>
        private void DownloadManagerEvent(ResourceDownloadInfo oDownloadInfo, bool bShowLoad = true, Download.DownloadEnd EndHandler = null)
        {
            if (bShowLoad)
            {
                // The progress handler is attached only when the mask is shown. Progress is a
                // fraction, so 0.456 displays as "45%".
                oDownloadInfo.downloadManager.OnDownloadProgressChanged += delegate(float s)
                {
                    if (s.Equals("Error"))
                        return;

                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        tbLoad.Text = (int)(s * 100) + "%";
                    }));
                };
            }

            // Every end event is handled on the UI thread, and whatever the result, the helper's
            // DownloadEnd is called afterwards.
            oDownloadInfo.downloadManager.OnDownloadEnd += delegate(string s)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // On success the row marks the download finished, shows the downloaded icon
                    // and mask state 3, then calls the caller's end handler, such as the save-flow
                    // copy.
                    if (s.Equals("Success"))
                    {
                        oDownloadInfo.state = DownloadState.Finished;
                        this.gridDownload.Visibility = Visibility.Visible;
                        ChangeDownloadedIcon();
                        ShowMaskImage(3);
                        if (null != EndHandler)
                            EndHandler(s);
                    }
                    else if (s.Equals("Error") || s.Equals("NotFound"))
                    {
                        // On failure the row reverts to the not-downloaded look: mask state 1 if
                        // the mask was in use, otherwise the plain download icon.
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
                        // The failure prompt keeps SUB_LENGTH - 1 = 6 characters. A 7-character
                        // title becomes its first 6 plus "...".
                        if ( SUB_LENGTH - 1 < m_Bean.title.Length)
                            sTitle = m_Bean.title.Substring(0, SUB_LENGTH - 1) + "...";
                        BraneTor.PromptingUser.Instance.ShowImageLine(sTitle + "下载失败", 3);
                    }
                    else if (s.Equals("Stopped"))
                    {
                        // A stopped download goes back to Ready and the row reverts just as on
                        // failure.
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
                        if (sTitle.Length > SUB_LENGTH - 1)
                            sTitle = m_Bean.title.Substring(0, SUB_LENGTH - 1) + "...";
                        BraneTor.PromptingUser.Instance.ShowImageLine(sTitle + "已停止下载", 3);
                    }

                    WPFDownloadVedioHelper.Instance.DownloadEnd();
                }));
            };
        }

        /// <summary>
        /// 显示资源状态图标
        /// </summary>
        private void ShowMaskImage()
        {
            // Video and None pass 1 for the not-downloaded case, so the cache button shows.
            if (m_ResourcesTpye == MyResourcesElementType.None || m_ResourcesTpye == MyResourcesElementType.Microlecture)
            {
                // The video download grid stays hidden until a cache file exists; ItemBtnState
                // makes it visible in that case.
                this.gridDownload.Visibility = Visibility.Hidden;
                ItemBtnState(1, 2, 3);
            }
            else if (m_ResourcesTpye == MyResourcesElementType.CompanionPPT)
            {
                this.gridDownload.Visibility = Visibility.Visible;
                // A PPT passes 3 for the not-downloaded case, so its play button shows even before
                // caching; OpenResource then downloads to m_PlayPath on demand. Types other than
                // None, Microlecture and CompanionPPT leave the mask and m_CurtState untouched.
                ItemBtnState(3, 2, 3);
            }
        }

        private void ItemBtnState(int nNoRes, int nDownloading, int nDownloaded)
        {
            // Without a cache file, the row checks whether the helper already tracks a download
            // for this resource id. If it does, the row attaches its handlers and shows the
            // downloading state, so a rebuilt row keeps showing the progress of an earlier
            // download.
            if (!FileHelper.FileExists(m_DownloadPath))
            {
                WPFDownloadVedioHelper oHelper = WPFDownloadVedioHelper.Instance;
                ResourceDownloadInfo oDownloadInfo = oHelper.FindDownloadFile(DownloadResType.MyResources, m_Bean.resourcesId);
                //判断列表中的下载路径是否存在下载对象,如果不存在则直接返回平台资源未下载的按钮样式。
                if (null == oDownloadInfo)
                {
                    // Example: a PPT with no cache and no tracked download gets nNoRes = 3 (play
                    // button shown) plus the plain download icon.
                    ShowMaskImage(nNoRes);
                    ChangeNoDownloadIcon();
                    return;
                }

                DownloadManagerEvent(oDownloadInfo);
                ShowMaskImage(nDownloading);
                ChangeDownloadingIcon();
            }
            else
            {
                ShowMaskImage(nDownloaded);
                this.gridDownload.Visibility = Visibility.Visible;
                ChangeDownloadedIcon();
            }
        }
        #region 根据状态改变遮罩图片


        private void ShowMaskImage(int nIndex)
        {
            // The state is stored even for values outside 1–3, which change no controls.
            m_CurtState = nIndex;
            switch (nIndex)
            {
                //未下载  state=1
                case 1:
                    this.btnPlay.Visibility = Visibility.Collapsed;
                    this.btnCache.Visibility = Visibility.Visible;
                    gridLoad.Visibility = Visibility.Collapsed;
                    break;
                //正在下载 state=2
                case 2:
                    // State 2 restarts the spinner on imgLoad and hides both the play and cache
                    // buttons.
                    Animation.ImgRotateAni.BeginRotation(imgLoad);
                    this.btnPlay.Visibility = Visibility.Collapsed;
                    this.btnCache.Visibility = Visibility.Collapsed;
                    gridLoad.Visibility = Visibility.Visible;
                    break;
                //已下载完成 state=3 
                case 3:
                    this.btnPlay.Visibility = Visibility.Visible;
                    this.btnCache.Visibility = Visibility.Collapsed;
                    gridLoad.Visibility = Visibility.Collapsed;
                    break;

            }
        }
        #endregion
        #endregion

        #region 自动换行
        private void tbRecourcesName_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size size = e.NewSize;
            TextBlock tbrNameTmp = sender as TextBlock;
            if (tbrNameTmp != null)
            {
                // The width is measured on the full title with the TextBlock's own font, so
                // elision is decided against the full title even when a shortened one is showing.
                string strAll = m_Bean.title;

                Typeface typeFaceTmp = new Typeface(tbrNameTmp.FontFamily, tbrNameTmp.FontStyle, tbrNameTmp.FontWeight, tbrNameTmp.FontStretch);
                FormattedText txtTmp = new FormattedText(strAll, System.Threading.Thread.CurrentThread.CurrentCulture, tbrNameTmp.FlowDirection, typeFaceTmp,
                    tbrNameTmp.FontSize, tbrNameTmp.Foreground);

                if (size.Width < txtTmp.Width)
                {
                    //找到头部截断位置
                    string StrTmpOddTail = tbrNameTmp.Text;
                    // FindPosition gives how many leading characters of the shown text fit;
                    // running it on the reversed text gives how many trailing characters fit.
                    int odd = TextHelper.FindPosition(StrTmpOddTail, typeFaceTmp, tbrNameTmp);

                    //找到尾部截断位置
                    char[] array = StrTmpOddTail.ToCharArray();
                    string StrTmpOddTailRe = new string(array.Reverse().ToArray());

                    int reverse =
                        TextHelper.FindPosition(StrTmpOddTailRe, typeFaceTmp, tbrNameTmp);

                    // Builds head + "..." + tail from the full title. For example, with counts 3
                    // and 3, "ABCDEFGHIJ" becomes "ABC...HIJ".
                    string strTmpResult = strAll.Substring(0, odd) + "..."
                        + strAll.Substring(strAll.Length - reverse, reverse);
                    tbRecourcesName.Text = strTmpResult;
                }
                else
                {
                    // When the full title fits, it replaces any earlier shortened text.
                    tbRecourcesName.Text = m_Bean.title;
                }
            }
        }
        #endregion
    }
}
