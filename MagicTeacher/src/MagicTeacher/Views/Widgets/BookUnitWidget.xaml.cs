/*
 * Lets the user pick a book in cboSelectBook and a unit in lstSelectChapter, raising BookChanged
 * and UnitChanged for the hosting view. Picking a book runs SetBook, which rebuilds m_UnitList
 * from that book's units, lets a BookChanged handler prune them, and selects the first unit, which
 * in turn raises UnitChanged. Two flags stop programmatic changes from echoing back:
 * m_UnitSelectionChanging mutes UnitChanged during SetCurUnit, and m_BookSelectionChanging makes
 * SetBook skip its rebuild after SetUnitChapterNameList has built the list by unit name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using MagicTeacher.Models.Utils.Beans;

namespace MagicTeacher.Views.Widgets
{
    /// <summary>
    /// BookUnitWidget.xaml 的交互逻辑
    /// </summary>
    public partial class BookUnitWidget : UserControl
    {
        private BookInfoList m_BookInfoList;
        /// <summary>
        /// One list instance reused as lstSelectChapter's ItemsSource; it is cleared and refilled
        /// rather than replaced.
        /// </summary>
        private List<UnitBean> m_UnitList;
        private bool m_UnitSelectionChanging;
        private bool m_BookSelectionChanging;

        /// <summary>
        /// 触发选择书籍改变
        /// </summary>
        public event BookChangedHandler BookChanged;

        /// <summary>
        /// 触发选择章节改变
        /// </summary>
        public event UnitChangedHandler UnitChanged;

        /// <summary>
        /// 程序加载好后要执行的函数
        /// </summary>
        public EndInitDataHandler EndInitData;

        /// <summary>
        /// 书/章页初始化
        /// </summary>
        public BookUnitWidget()
        {
            InitializeComponent();
            m_UnitList = new List<UnitBean>();
            m_BookInfoList = BookInfoList.GetInstance();
            cboSelectBook.ItemsSource = m_BookInfoList.bookList;
            m_UnitSelectionChanging = false;
        }

        /// <summary>
        /// 初始化BookInfo数据
        /// </summary>
        /// <param name="arrBookList"></param>
        public void InitData(List<BookBean> arrBookList)
        {
            // Queued with BeginInvoke, so the call can come from any thread and returns before the
            // combo box is rebound.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                // A null list keeps the current source; an empty list still replaces it.
                if (cboSelectBook != null && arrBookList != null && arrBookList.Count >= 0)
                {
                    cboSelectBook.ItemsSource = arrBookList;
                }

                //初始化完数据后发出消息 ，通知外面响应
                if (EndInitData != null)
                {
                    // EndInitData is one-shot: it runs after the first InitData that finds it set
                    // and is then cleared, so later InitData calls don't run the same callback
                    // again.
                    EndInitData();
                    EndInitData = null;// 修复在窗口切换后EndInitData为空，没有重置会第一时间打开PPT
                }
            }));
        }
        #region 初始化年级和书本信息

        /// <summary>
        /// 初始化年级和书本信息
        /// </summary>
        public void InitGrade(string sBookId)
        {
            // Selecting a different book raises SelectionChanged and so rebuilds the unit list;
            // selecting the book already selected raises nothing.
            this.cboSelectBook.SelectedItem = m_BookInfoList.GetBookBean(sBookId);
        }
        #endregion

        #region 选择书本

        /// <summary>
        /// 上册/下册选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboSelectBook_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds the units for the new selection before calling MemoryManager.ClearMemory.
            ChangeInterface();
            MemoryManager.ClearMemory();
        }

        public void ChangeInterface()
        {
            if (cboSelectBook != null && cboSelectBook.SelectedItem != null)
            {
                BookBean tempBookBean = (BookBean)cboSelectBook.SelectedItem;
                if (tempBookBean != null)
                {
                    string sBookId = tempBookBean.bookId;
                    // A book without an id leaves the unit list unchanged.
                    if (!string.IsNullOrEmpty(sBookId))
                    {
                        this.SetBook(sBookId);
                    }
                }
            }
        }
        #endregion

        #region 设置书本

        /// <summary>
        /// 选择了书本后，设置对应出现的章节
        /// </summary>
        private void SetBook(string sBookId)
        {
            //如果是通过设置那边修改的，就不再执行下面的逻辑了
            if (m_BookSelectionChanging)
            {
                // The flag is consumed here, so only the first selection change after
                // SetUnitChapterNameList is skipped.
                m_BookSelectionChanging = false;
                return;
            }

            //清除章节
            List<UnitBean> arrUnitList = m_BookInfoList.GetBookBean(sBookId).unitList;
            // Clearing ItemsSource first makes the list box drop the old items, because m_UnitList
            // is the same instance and is refilled in place.
            this.lstSelectChapter.ItemsSource = null;
            m_UnitList.Clear();
            if (this.BookChanged != null)//委托不为空的情况
            {
                List<string> arrUnitNameList = new List<string>();
                //将章节添加到一个string的容器中
                for (int i = 0; i < arrUnitList.Count; i++)
                {
                    arrUnitNameList.Add(arrUnitList[i].unitId);
                }
                // The handler gets the unit ids by ref and may remove, add or replace entries;
                // only units whose id is still in the list are kept, in the book's own order.
                // Example: units A, B, C and a handler that leaves [C, A] give the list A, C.
                BookChanged(sBookId, ref arrUnitNameList);

                //可点击列表会清空，再根据arrUnitNameList添加进去
                for (int i = 0; i < arrUnitList.Count; i++)
                {
                    if (arrUnitNameList.Contains(arrUnitList[i].unitId))
                        m_UnitList.Add(arrUnitList[i]);
                }
            }
            else
            {
                // Without a BookChanged handler every unit of the book is listed.
                for (int i = 0; i < arrUnitList.Count; i++)
                    m_UnitList.Add(arrUnitList[i]);

            }
            //重新设置章节内容
            this.lstSelectChapter.ItemsSource = m_UnitList;

            if (m_UnitList.Count > 0)
            {
                // Selecting index 0 raises lstSelectChapter_SelectionChanged, so UnitChanged fires
                // for the first unit; an empty list selects nothing.
                this.lstSelectChapter.SelectedIndex = 0;//选择第一个单元
            }
        }
        #endregion

        #region 修改章节号

        /// <summary>
        /// 选择章节
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstSelectChapter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fires for user and SetBook selections; SetCurUnit sets m_UnitSelectionChanging to
            // keep its own change silent.
            if (UnitChanged != null && this.lstSelectChapter.SelectedItem != null && !m_UnitSelectionChanging)
            {
                string sUnitId = ((UnitBean)this.lstSelectChapter.SelectedItem).unitId;
                UnitChanged(sUnitId);
            }
        }
        /// <summary>
        /// 设置当前选择的Unit
        /// </summary>
        /// <param name="sUnitID"></param>
        public void SetCurUnit(string sUnitID)
        {
            // Matches by unitId against the items currently shown; an id not in the list leaves
            // the selection unchanged.
            for (int i = 0; i < this.lstSelectChapter.Items.Count; i++)
            {
                var obj = this.lstSelectChapter.Items[i] as UnitBean;
                if (obj != null && obj.unitId == sUnitID)
                {
                    m_UnitSelectionChanging = true;
                    this.lstSelectChapter.SelectedIndex = i;
                    m_UnitSelectionChanging = false;
                    break;
                }
            }
        }

        /// <summary>
        /// 直接设置单元列表
        /// </summary>
        /// <param name="oChapterNameList"></param>
        /// <param name="sBookId"></param>
        public void SetUnitChapterNameList(List<string> oChapterNameList, string sBookId)
        {
            // Unlike SetBook, units are matched by unitName here, and no BookChanged is raised.
            List<UnitBean> arrUnitList = m_BookInfoList.GetBookBean(sBookId).unitList;
            m_UnitList.Clear();
            List<string> arrUnitNameList = new List<string>();
            //将章节添加到一个string的容器中
            for (int i = 0; i < oChapterNameList.Count; i++)
            {
                arrUnitNameList.Add(oChapterNameList[i]);
            }
            //可点击列表会清空，再根据arrUnitNameList添加进去
            for (int i = 0; i < arrUnitList.Count; i++)
            {
                if (arrUnitNameList.Contains(arrUnitList[i].unitName))
                    m_UnitList.Add(arrUnitList[i]);
            }
            // Set before the queued selection so the SelectionChanged it triggers makes SetBook
            // return without rebuilding this list.
            m_BookSelectionChanging = true;
            //必须要在UI线程执行这一小段
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                for (int i = 0; i < m_BookInfoList.bookList.Count; ++i)
                {
                    if (m_BookInfoList.bookList[i].bookId.Equals(sBookId))
                    {
                        this.cboSelectBook.SelectedItem = m_BookInfoList.bookList[i];
                        break;
                    }
                }

                //重新设置章节内容
                this.lstSelectChapter.ItemsSource = null;
                // An empty match leaves lstSelectChapter with no source at all.
                if (m_UnitList.Count > 0)
                {
                    this.lstSelectChapter.ItemsSource = m_UnitList;
                }
                // Cleared again because selecting the book that is already selected raises no
                // SelectionChanged, and SetBook would otherwise skip the next real book change.
                m_BookSelectionChanging = false;
            }));
        }
        #endregion

        /// <summary>
        /// 隐藏AR入口 - 双陆互动界面不显示
        /// </summary>
        public void HideARImage()
        {
            btnScanning.Visibility = Visibility.Collapsed;
            tbScanning.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 显示打开PPT异常处理入口
        /// </summary>
        public void ShowOpenPPTTip()
        {
            tbCantOpenPPt.Visibility = Visibility.Visible;
        }

        private void btnScanning_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is centred on the window hosting this widget and blocks it until closed.
            ARDownloadDialog dia = new ARDownloadDialog()
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            dia.ShowDialog();
        }

        private void tbCantOpenPPt_Click(object sender, RoutedEventArgs e)
        {
            ChangeToServerUrl.OpenInstallHelp();
        }


    }
}
