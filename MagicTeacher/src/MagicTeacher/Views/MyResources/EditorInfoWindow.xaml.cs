/*
 * A dialog that moves one of "my resources" to another book and chapter. It notifies the server
 * and, once the server reports success, moves the local file and refreshes the main resources
 * view. Both combo boxes index straight into m_BookInfoList.bookList, so selection indexes and
 * list positions must match. The constructor's SelectedIndex assignment raises
 * cboSelectBook_SelectionChanged, whose first run preselects the resource's current chapter.
 * btnDetermine_Click checks for a title clash, captures the original file path, subscribes
 * DoOnSuccess, sends the change and closes without waiting for the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MagicTeacher.MyResources;
using Microsoft.Win32;
using MagicTeacher.Models.Utils.Beans;
using BraneTor;
using System.IO;

namespace MagicTeacher.Views.MyResources
{
    /// <summary>
    /// EditorInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EditorInfoWindow : System.Windows.Window
    {
        /// <summary>
        /// The resource being edited. When it is null, the dialog only shows a not-found title and
        /// the confirm button does nothing.
        /// </summary>
        private MyResourcesBean m_Bean { get; set; }
        private BookInfoList m_BookInfoList;
        /// <summary>
        /// False until the first book selection has run, so only that first pass selects the
        /// resource's own chapter.
        /// </summary>
        private bool m_IsLoaded;
        private string m_Filter = "";
        /// <summary>
        /// Position of the selected book in bookList. The chapter handler uses it to look up the
        /// selected unit's id.
        /// </summary>
        private int m_BookIndex;

        public ResourcesItem m_ParentItem;

        private string m_BookId;
        private string m_UnitId;
        private string m_OriginalBookId;
        /// <summary>
        /// Captured on confirm, before the server call, because DoOnSuccess runs later and moves
        /// this file.
        /// </summary>
        private string m_OriginalFile;

        public EditorInfoWindow(MyResourcesBean oMyResourcesBean)
        {
            InitializeComponent();
            this.m_BookInfoList = BookInfoList.GetInstance();
            this.cboSelectBook.ItemsSource = m_BookInfoList.bookList;
            this.ShowInTaskbar = false;
            this.m_Bean = oMyResourcesBean;
            if (null == m_Bean)
            {
                this.cboSelectBook.SelectedIndex = 0;
                this.tbPPTName.Text = "未找到资源";
                return;
            }

            // Finds the resource's book by exact bookId. If none matches, index stays 0 and the
            // first book is selected.
            int index = 0;
            for (int i = 0; i < this.cboSelectBook.Items.Count; i++)
            {
                BookBean oBook = this.cboSelectBook.Items[i] as BookBean;
                if (oBook.bookId.Equals(m_Bean.bookId))
                {
                    index = i;
                    break;
                }
            }
            this.cboSelectBook.SelectedIndex = index;
            m_BookId = m_BookInfoList.bookList[index].bookId;
            this.tbPPTName.Text = m_Bean.title;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }
        }
        private void cboSelectBook_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {   
            int index = this.cboSelectBook.SelectedIndex;
            // Set before the chapter list is swapped so that any chapter SelectionChanged raised
            // by the swap reads the new book's units.
            this.m_BookIndex = index;
            m_BookId = m_BookInfoList.bookList[index].bookId;
            List<UnitBean> UnitList = m_BookInfoList.bookList[index].unitList;
            this.cboSelectChapter.ItemsSource = null;

            this.cboSelectChapter.ItemsSource = UnitList;

            // On later book changes no chapter is preselected here, and
            // cboSelectChapter_SelectionChanged falls back to the first chapter.
            if (!this.m_IsLoaded)
            {
                m_IsLoaded = true;
                int index2 = 0;
                for (int i = 0; i < this.cboSelectChapter.Items.Count; i++)
                {
                    UnitBean oBook = this.cboSelectChapter.Items[i] as UnitBean;
                    // Chapter unit ids are parsed as integers to compare with the resource's
                    // chapter id. A non-numeric unitId makes int.Parse throw.
                    if (null != m_Bean && int.Parse(oBook.unitId) == m_Bean.chapter.id)
                    {
                        index2 = i;
                        break;
                    }
                }

                this.cboSelectChapter.SelectedIndex = index2;
                m_UnitId = m_BookInfoList.bookList[m_BookIndex].unitList[index2].unitId;
            }
        }

        private void cboSelectChapter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (-1), as when the chapter list is replaced, is reset to the
            // first chapter so m_UnitId always names a unit of the selected book.
            if (this.cboSelectChapter.SelectedIndex == -1)
            {
                int NewIndex;
                NewIndex = this.cboSelectChapter.SelectedIndex = 0;
                m_UnitId = m_BookInfoList.bookList[m_BookIndex].unitList[NewIndex].unitId;
            }
            else
            {
                int NewIndex = this.cboSelectChapter.SelectedIndex;
                m_UnitId = m_BookInfoList.bookList[m_BookIndex].unitList[NewIndex].unitId;
            }
        }

        private void btnReUpLoad_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = this.m_Filter;
            if (true == openFileDialog.ShowDialog())
            {
                string sFilePath = openFileDialog.FileName;
                string sFileName = FileHelper.FileNameFromUrl(sFilePath);
               
            }
        }

        private void btnDetermine_Click(object sender, RoutedEventArgs e)
        {
            if (null == m_Bean)
            {
                return;
            }
            m_OriginalBookId = m_Bean.bookId;
            m_OriginalFile = MyResourcesContainer.Instance.GetResourceFile(m_Bean);

            //判定是否和已有资源重名
            var sTitle = this.m_Bean.title;
            // The clash check runs against the chapter in m_UnitId, the destination, comparing the
            // resource's own title.
            if (true == this.JudgeHadSameName(sTitle))
            {
                //无法编辑弹窗
                PromptingUser.Instance.ShowImageLine("你选的章节有相同的文件名，无法编辑", 3f);
                return;
            }

            List<ChangeInfo> changeInfoList = new List<ChangeInfo>();
            ChangeInfo aInfo = new ChangeInfo();
            // The server request carries the resource id as a string, together with the
            // destination unit and book.
            aInfo.sResId = this.m_Bean.resourcesId + "";
            aInfo.sUnitId = m_UnitId;
            aInfo.sBookId = m_BookId;
            changeInfoList.Add(aInfo);

            // Attached before sending so a quick reply finds it. DoOnSuccess removes itself from
            // OnSuccess, and a refusal drops it, so each edit handles one reply.
            ChangeMyResourceToServer.Instance.OnSuccess += new ChangeMyResourceToServer.ChangeMyResourceSuccess(DoOnSuccess);
            ChangeMyResourceToServer.Instance.ChangeInfoFromServer(changeInfoList, m_Bean.bookId);

            // Type 0 is logged as video and any other type as PPT.
            string type = 0 == this.m_Bean.type ? "视频" : "PPT";
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_我的资源 编辑 " + m_UnitId + "原为" + m_OriginalBookId 
                + " " + type + " " + this.m_Bean.title);

            this.Close();
        }

        /// <summary>
        /// Exact, case-sensitive title match. A chapter that is missing, has no list or has an
        /// empty list never reports a clash. m_UnitId must parse as an int.
        /// </summary>
        private bool JudgeHadSameName(string sTitle)
        {
            int id = int.Parse(m_UnitId);
            var oChapterBean = MyResourcesContainer.Instance.GetChapterById(id);

            if (null == oChapterBean || null == oChapterBean.resourcesBeanBeans || 0 == oChapterBean.resourcesBeanBeans.Count)
            {
                return false;
            }
            List<MyResourcesBean> oBeanList = oChapterBean.resourcesBeanBeans;
            for (int i = 0; i < oBeanList.Count; i++)
            {
                if (oBeanList[i].title.Equals(sTitle))
                {
                    //重名的情况
                    return true;
                }
            }
            return false;
        }

        private void DoOnSuccess()
        {
            if (FileHelper.FileExists(m_OriginalFile))
            {
                // The new path is the GetResourcesDic string for the destination book and unit
                // followed by the name part of the original file. The directory is created first
                // when the check finds nothing there.
                string sNewFile = MyResourcesContainer.Instance.GetResourcesDic(m_BookId, m_UnitId);
                string sFilePath = sNewFile + FileHelper.FileNameFromUrl(m_OriginalFile);
                if (!FileHelper.FileExists(sNewFile))
                {
                    FileHelper.CreatDirectory(sNewFile);
                }
                //文件移动
                File.Move(m_OriginalFile, sFilePath);
            }

            //刷新界面
            MyResourcesMainView.GetInstance().UploadBookChange();

            // Removing a new delegate instance works because delegates compare equal when their
            // target and method match, which is this window's DoOnSuccess.
            ChangeMyResourceToServer.Instance.OnSuccess -= new ChangeMyResourceToServer.ChangeMyResourceSuccess(DoOnSuccess);
        }

    }
}
