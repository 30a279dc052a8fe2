/*
 * Upload window for picking up to three resource files plus a book and chapter, then queuing them
 * for transfer. The list passed in becomes the container's shared upload list. ContinueAdd_Click_2
 * and DelectItem keep that list, the visible rows and m_UploadCount changing together.
 * ChangeBtnFromProtocol recomputes the upload button and image states after every count or
 * agreement change. The book combo's selection fills the chapter combo, whose selection sets
 * m_UnitId, and UpLoadSource then validates, checks duplicates and existing titles, queues each
 * file and closes.
 */
using BraneTor;
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.MyResources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace MagicTeacher.Views.MyResources
{
    /// <summary>
    /// TransportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TransportWindow : Window
    {
        /// <summary>
        /// UpLoadSource invokes this after the HadResourcesWindow dialog closes; true marks the
        /// item for overwrite, and anything else aborts the whole upload.
        /// </summary>
        public delegate bool ReCoverFileDelegate();

        public event ReCoverFileDelegate OnReCoverClick;

        private const string Filter_Type = "(*.ppt，*.pptx)|*.ppt;*.pptx";
        /// <summary>
        /// Protocol agreement flag, true after Init and toggled by Button_Click; while false,
        /// uploading is blocked.
        /// </summary>
        private bool m_IsAgreeRule;
        private static MyResourcesContainer m_DataCtr;

        private BookInfoList m_BookInfoList;
        private string m_BookId;
        private string m_UnitId;
        /// <summary>
        /// Counts every file in the shared upload list, including any beyond the three rows shown,
        /// and drives ChangeBtnFromProtocol.
        /// </summary>
        private int m_UploadCount = 0;
        /// <summary>
        /// Position of the current book in m_BookInfoList.bookList, used by the chapter handler to
        /// look up the unit id.
        /// </summary>
        private int m_BookIndex = 0;

        /// <summary>
        /// While false, each book change preselects the chapter matching the main view's current
        /// chapter.
        /// </summary>
        private bool m_IsLoaded = false;

        public TransportWindow(List<UpLoadInfo> oUploadInfoList)
        {
            InitializeComponent();
            this.Init(oUploadInfoList);
        }

        private void Init(List<UpLoadInfo> oUploadInfoList)
        {
            this.ShowInTaskbar = false;
            this.m_UploadCount = oUploadInfoList.Count;
            tbSourceCount.Text = m_UploadCount.ToString();
            // Only the first three items get rows, but m_UploadCount counts them all: a list of
            // five shows three rows and a count of 5, which disables upload.
            for (int i = 0; i < oUploadInfoList.Count; i++)
            {
                if (i >= 3)
                {
                    break;
                }
                UpLoadInfo oUploadInfo = oUploadInfoList[i];
                TransportSourceItem m_TransportSourceItem = new TransportSourceItem(oUploadInfo);
                stpSourceContain.Children.Add(m_TransportSourceItem);
            }
            m_BookInfoList = BookInfoList.GetInstance();
            cboSelectBook.ItemsSource = m_BookInfoList.bookList;
            int m_BookIndex = 0;
            if (!string.IsNullOrEmpty(MyResourcesMainView.GetInstance().GetBook()))
            {
                m_BookIndex = BookInfoHelper.GetBookIndexFromID(MyResourcesMainView.GetInstance().GetBook());
            }
            // Setting the index raises cboSelectBook_SelectionChanged, which fills the chapter
            // combo and sets m_BookId and m_UnitId before any upload can start.
            cboSelectBook.SelectedIndex = m_BookIndex;

            m_IsAgreeRule = true;
            m_DataCtr = MyResourcesContainer.Instance;
            this.ChangeBtnFromProtocol();
            // From here on, DelectItem, ContinueAdd_Click_2 and Button_Click_1 all work on
            // m_DataCtr.m_UpLoadInfoList.
            m_DataCtr.m_UpLoadInfoList = oUploadInfoList; //将关联的资源列表改为传入的资源列表
        }

        /// <summary>
        /// Called by a TransportSourceItem's delete button, so the argument must be a
        /// TransportSourceItem. It decrements the count, refreshes the button state, removes the
        /// row and drops its UpLoadInfo from the shared list.
        /// </summary>
        public void DelectItem(UIElement oItem)
        {
            --m_UploadCount;
            ChangeBtnFromProtocol();
            tbSourceCount.Text = m_UploadCount.ToString();
            stpSourceContain.Children.Remove(oItem);
            TransportSourceItem m_TransportSourceItem = oItem as TransportSourceItem;
            m_DataCtr.m_UpLoadInfoList.Remove(m_TransportSourceItem.m_UpLoadInfo);
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Toggles agreement; btnSelect is visible exactly while agreed, and the button state is
        /// recomputed.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (m_IsAgreeRule)
            {
                btnSelect.Visibility = Visibility.Collapsed;
                m_IsAgreeRule = false;
            }
            else
            {
                btnSelect.Visibility = Visibility.Visible;
                m_IsAgreeRule = true;
            }
            ChangeBtnFromProtocol();
        }

        private void btnProtocalWin_Click(object sender, RoutedEventArgs e)
        {
            TransportRuleWindow m_TransportRuleWindow = new TransportRuleWindow();
            m_TransportRuleWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            m_TransportRuleWindow.Owner = Window.GetWindow(this);
            m_TransportRuleWindow.ShowDialog();
        }

        /// <summary>
        /// With agreement, a count of 1 or 2 enables upload and shows both images, 3 hides the add
        /// image, 4 or more disables upload, and 0 disables upload and shows only the add image.
        /// Withdrawn agreement then disables upload and hides the upload image whatever the count.
        /// </summary>
        private void ChangeBtnFromProtocol()
        {
            if (m_UploadCount > 0)
            {
                if (m_UploadCount == 3)
                {
                    this.btnUpload.IsEnabled = true;
                    imgAddClick.Visibility = Visibility.Collapsed;
                    imgTClick.Visibility = Visibility.Visible;
                }
                else if (m_UploadCount > 3)
                {
                    this.btnUpload.IsEnabled = false;
                    imgAddClick.Visibility = Visibility.Collapsed;
                    imgTClick.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnUpload.IsEnabled = true;
                    imgAddClick.Visibility = Visibility.Visible;
                    imgTClick.Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.btnUpload.IsEnabled = false;
                imgTClick.Visibility = Visibility.Collapsed;
                imgAddClick.Visibility = Visibility.Visible;
            }
            if (m_IsAgreeRule == false)
            {
                this.btnUpload.IsEnabled = false;
                imgTClick.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Upload button handler: it needs a non-empty shared list, agreement and a selected
        /// chapter before calling UpLoadSource.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            List<UpLoadInfo> m_UpLoadList = m_DataCtr.m_UpLoadInfoList;
            if (m_UpLoadList.Count == 0 || m_IsAgreeRule == false)
            {
                PromptingUser.Instance.ShowImageLine("请加入资源", 3);
                return;
            }

            if (cboSelectChapter.SelectedIndex == -1)
            {
                PromptingUser.Instance.ShowImageLine("请选择章节", 3);
                return;
            }

            this.UpLoadSource(m_UpLoadList);
        }

        /// <summary>
        /// Checks run in sequence and return at the first failure, so nothing is queued unless all
        /// files pass the name length check, the duplicate check against files already
        /// transferring, and the existing-title check.
        /// </summary>
        private void UpLoadSource(List<UpLoadInfo> oUpLoadInfoList)
        {
            for (int i = 0; i < oUpLoadInfoList.Count; i++)
            {
                if (oUpLoadInfoList[i].IsFileLengthValid() == false)
                {
                    PromptingUser.Instance.ShowImageLine("上传文件名过长，请少于40字符", 3);
                    return;
                }
            }

            // Each pending file's name, taken from its path, is compared against every entry in
            // the global transfer list.
            for (int i = 0; i < oUpLoadInfoList.Count; i++)
            {
                for (int j = 0; j < m_DataCtr.m_AllInUploadList.Count; j++)
                {
                    string m_SameName = FileHelper.FileNameFromUrl(m_DataCtr.m_AllInUploadList[j].sPath);
                    string m_DemandName = FileHelper.FileNameFromUrl(oUpLoadInfoList[i].sPath);
                    if (m_SameName.Equals(m_DemandName) || this.m_UnitId.Equals(oUpLoadInfoList[i].sUnitId))
                    {
                        PromptingUser.Instance.ShowImageLine("在传输列表中有相同名称的资源!", 3);
                        return;
                    }
                }
            }

            // For a title already in the chosen chapter, JudgeCover writes that resource's id and
            // URL into the item, and the user is asked whether to overwrite. bIsCover records the
            // answer, and declining stops the whole upload.
            for (int i = 0; i < oUpLoadInfoList.Count; i++)
            {
                if (JudgeCover(oUpLoadInfoList[i].sTitle, ref oUpLoadInfoList[i].sResId, ref oUpLoadInfoList[i].sUrl))
                {
                    //这个需要特别处理,逻辑不合理,不过为了复用又不得不写成这样了
                    oUpLoadInfoList[i].bIsCover = false;
                    HadResourcesWindow m_HadResourcesWindow = new HadResourcesWindow();
                    m_HadResourcesWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    m_HadResourcesWindow.InitData(this, oUpLoadInfoList[i].sTitle);
                    m_HadResourcesWindow.ShowDialog();
                    if (OnReCoverClick() == true)
                    {
                        oUpLoadInfoList[i].bIsCover = true;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // The queuing is posted to the dispatcher, so it runs after this method returns and
            // Close has been called. Each item gets a transfer row, the selected book and unit
            // ids, an entry in the global transfer list, an upload count increment and a started
            // upload.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                for (int i = 0; i < oUpLoadInfoList.Count; i++)
                {
                    UpLoadInfo aUploadInfo = oUpLoadInfoList[i];
                    TransportItem aTransportItem = new TransportItem(aUploadInfo);
                    TransportView.Instance.AddItem(aTransportItem);
                    aTransportItem.m_BookId = m_BookId;
                    aUploadInfo.sUnitId = m_UnitId;
                    aUploadInfo.sBookId = m_BookId;
                    m_DataCtr.m_AllInUploadList.Add(aUploadInfo);
                    MyResourcesMainView.GetInstance().SetUploadCount(true);
                    m_DataCtr.UploadOneFile(aUploadInfo, aTransportItem);
                }
            }), new object[0]);

            MyResourcesMainView.GetInstance().ClickBtnUpLoadList();

            // Logs one analytics event per file with the book id, a type label and the title; any
            // sResType other than "2" is labelled as video.
            for (int i = 0; i < oUpLoadInfoList.Count; i++)
            {
                string fileType = "视频";
                if (oUpLoadInfoList[i].sResType == "1")
                {
                    fileType = "视频";
                }
                else if (oUpLoadInfoList[i].sResType == "2")
                {
                    fileType = "PPT";
                }

                string fileSource = oUpLoadInfoList[i].sTitle;
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_我的资源 上传 " + m_BookId + " " + fileType + " " + fileSource);
            }

            this.Close();
        }

        /// <summary>
        /// Finds the chapter by m_UnitId, which must parse as an int, and returns true on the first
        /// resource whose title equals sTitle exactly, copying its sourceUrl and id out through the
        /// ref parameters. A missing or empty chapter gives false.
        /// </summary>
        private bool JudgeCover(string sTitle, ref string sResId, ref string sUrl)
        {
            MyResourcesChapterBean currentBean = m_DataCtr.GetChapterById(int.Parse(this.m_UnitId));
            if (currentBean == null || currentBean.resourcesBeanBeans == null || currentBean.resourcesBeanBeans.Count == 0)
            {
                return false;
            }
            List<MyResourcesBean> m_DataList = currentBean.resourcesBeanBeans;
            for (int i = 0; i < m_DataList.Count; i++)
            {
                if (m_DataList[i].title.Equals(sTitle))
                {
                    sUrl = m_DataList[i].sourceUrl;
                    sResId = m_DataList[i].resourcesId.ToString();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds one user-picked file while fewer than three are listed. It rejects empty files,
        /// files over the size limit, names already in the shared list and extensions mapped to
        /// neither type, and only then updates the count, the rows and the list together.
        /// </summary>
        private void ContinueAdd_Click_2(object sender, RoutedEventArgs e)
        {
            if (this.m_UploadCount >= 3)
            {
                return;
            }

            OpenFileDialog filedialog = new OpenFileDialog();
            filedialog.Filter = m_DataCtr.m_FilterType;
            long size = 0;
            int m_ResType = 0;
            if (filedialog.ShowDialog() == true)
            {
                UpLoadInfo myResInfo = new UpLoadInfo(); // 当前上传的资源信息
                string m_File = filedialog.FileName;
                string m_CurrentName = FileHelper.FileNameFromUrl(m_File);
                long fileLen = new FileInfo(m_File).Length;
                size = fileLen;
                if (size == 0)
                {
                    PromptingUser.Instance.ShowImageLine("资源大小为零，无法上传哦~", 3);
                    return;
                }

                // Integer division truncates, so a file just under 51 MB gives 50 and passes,
                // while one of 51 MB gives 51 and fails.
                if (size / 1024 / 1024 > 50)
                {
                    PromptingUser.Instance.ShowImageLine("单个资源大小限50M以内哦~", 3);
                    return;
                }

                for (int j = 0; j < m_DataCtr.m_UpLoadInfoList.Count; j++)
                {
                    string m_SameName = FileHelper.FileNameFromUrl(m_DataCtr.m_UpLoadInfoList[j].sPath);
                    if (m_SameName.Equals(m_CurrentName))
                    {
                        PromptingUser.Instance.ShowImageLine("已经添加了这个资源!", 3);
                        return;
                    }
                }

                string[] m_NameType = m_CurrentName.Split('.');
                string nameType = m_NameType[m_NameType.Length - 1];

                MyResourcesElementType resInfoType = m_DataCtr.GetElementType(nameType);
                if (resInfoType == MyResourcesElementType.Microlecture)
                {
                    m_ResType = 1;
                }
                else if (resInfoType == MyResourcesElementType.CompanionPPT)
                {
                    m_ResType = 2;
                }
                else
                {
                    return;
                }
                m_UploadCount++;
                ChangeBtnFromProtocol();
                tbSourceCount.Text = m_UploadCount.ToString();

                myResInfo.sTitle = m_CurrentName;
                myResInfo.sPath = m_File;
                myResInfo.sUnitId = "-1";
                // Stored in whole kilobytes, truncated; for example, 1536000 bytes becomes 1500.
                myResInfo.sSize = (size / 1024).ToString();
                myResInfo.sIsOpen = 2.ToString();
                myResInfo.sResType = m_ResType.ToString();
                TransportSourceItem m_TransportSourceItem = new TransportSourceItem(myResInfo);
                stpSourceContain.Children.Add(m_TransportSourceItem);
                m_DataCtr.m_UpLoadInfoList.Add(myResInfo);
            }
        }

        private void cboSelectBook_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int m_Index = this.cboSelectBook.SelectedIndex;
            this.m_BookIndex = m_Index;
            m_BookId = m_BookInfoList.bookList[m_Index].bookId;
            List<UnitBean> unitList = m_BookInfoList.bookList[m_Index].unitList;
            this.cboSelectChapter.ItemsSource = null;
            this.cboSelectChapter.ItemsSource = unitList;
            if (m_IsLoaded == false)
            {
                // Picks the unit matching the main view's current chapter, or the first unit when
                // none matches.
                int m_CurrentIndex = 0;
                for (int i = 0; i < this.cboSelectChapter.Items.Count; i++)
                {
                    UnitBean oBookChapterMsg = this.cboSelectChapter.Items[i] as UnitBean;
                    if (oBookChapterMsg.unitId.Equals(MyResourcesMainView.GetInstance().GetChapter()))
                    {
                        m_CurrentIndex = i;
                        break;
                    }
                }
                this.cboSelectChapter.SelectedIndex = m_CurrentIndex;
            }
        }

        /// <summary>
        /// A cleared selection is pushed back to the first entry, which re-enters this handler.
        /// Otherwise the unit id is read at the same position from the book at m_BookIndex.
        /// </summary>
        private void cboSelectChapter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cboSelectChapter.SelectedIndex == -1)
            {
                this.cboSelectChapter.SelectedIndex = 0;
                return;
            }
            int m_CurrentIndex = this.cboSelectChapter.SelectedIndex;
            m_UnitId = m_BookInfoList.bookList[m_BookIndex].unitList[m_CurrentIndex].unitId;
        }

    }
}
