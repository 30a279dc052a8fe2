/*
 * Builds the collection page from the shared CollectionManager and CombinedWareDataCntr
 * singletons, reporting one screen event when constructed. Each time the control loads, it reads
 * the "course" entries, groups them by key through ClassificateFromGrade, and adds one
 * CollectionItem section per non-empty group, with a CoursewareItem per entry. Clicking an entry
 * swaps the main window's content for a details view, whose return click goes back to the main
 * window. The page's own return button raises OnClickReturn.
 */
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.Views.Widgets;
using BraneTor;
using MagicTeacher.Views.Courseware;
using MagicTeacher.Src.Business.Collection;
using System.Collections.ObjectModel;
using System.Timers;
using System.IO.Compression;
using MagicTeacher.CombinedWare;
using MagicTeacher.Src.Utils;
using Newtonsoft.Json;

namespace MagicTeacher.Views.Collection
{
    public partial class CollectionMainView : UserControl
    {
        CollectionManager m_Ctr;
        CombinedWareDataCntr m_CWCtr;

        public CollectionMainView()
        {
            InitializeComponent();

            m_Ctr = CollectionManager.Instance;

            m_CWCtr = CombinedWareDataCntr.instance;

            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_收藏页面, "", "");
        }
        public void LoadCollection()
        {
            // Old sections are cleared first, so each Loaded event rebuilds the page instead of
            // appending duplicates.
            stpContent.Children.Clear();

            Dictionary<string, List<CollectionBean>> allCollect = m_Ctr.GetAllBook();
            // The dictionary must contain a "course" key; otherwise the indexer throws
            // KeyNotFoundException.
            List<CollectionBean> coursewares = allCollect["course"];

            Dictionary<string, List<CollectionBean>> classResult = new Dictionary<string, List<CollectionBean>>();

            CollectionManager.Instance.ClassificateFromGrade(coursewares, ref classResult);

            // The dictionary is passed by ref and could be replaced, so null is checked as well as
            // empty; either case shows the no-resources panel and stops.
            if (classResult == null || classResult.Count == 0)
            {
                stpNoRes.Visibility = Visibility.Visible;
                return;
            }

            foreach (var b in classResult.Keys)
            {
                if (classResult[b] == null || classResult[b].Count == 0)
                    continue;

                string bookName = BookInfoHelper.GetBookName(b);

                CollectionItem item = new CollectionItem();
                item.Margin = new Thickness(125,0,0,23);
                item.tbBookName.Text = bookName;
                stpContent.Children.Add(item);

                for (int col = 0; col < classResult[b].Count; col++)
                {
                    // Entries with status "2" are skipped, but the section header above is already
                    // added, so a group whose entries are all skipped still shows its book name.
                    if (classResult[b][col].status == "2")
                        continue;

                    BookInfo oBookInfo = BookMessage.Instance.GetBookInfo(b);

                    CoursewareItem courseItem = new CoursewareItem(false, oBookInfo);
                    CoursewareBean oCoursewareBean = BookMessage.Instance.GetCourseware(classResult[b][col].resId);
                    // Entries whose resId has no courseware are dropped without any message.
                    if (oCoursewareBean != null)
                    {
                        courseItem.tbName.Text = oCoursewareBean.name;
                        // The name block is sized to the measured width of the text at 16 in
                        // Microsoft YaHei.
                        courseItem.tbName.Width = VisualHelper.MeasureTextWidth(oCoursewareBean.name, 16, "Microsoft YaHei");
                        courseItem.tbKnowledgeTitle.Text = oCoursewareBean.knowledgeTitle;
                        courseItem.tbSectionTitle.Text = oCoursewareBean.subSectionTitle;
                        courseItem.Margin = new Thickness(0, 18, 40, 11);
                        courseItem.BindingData(oCoursewareBean);
                        courseItem.OnCourewareItemClick += new CourewareItemDelegate(DoCourewareItemClick);
                        item.lstContent.Items.Add(courseItem);
                    }
                }
            }

            // Only a non-empty dictionary gets here, so this collapses the no-resources panel.
            if (classResult.Keys.Count == 0)
                stpNoRes.Visibility = Visibility.Visible;
            else
                stpNoRes.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Finds the book holding the clicked courseware by its realID and does nothing if none is
        /// found. Otherwise it binds the details view before that view replaces the main window's
        /// content.
        /// </summary>
        private void DoCourewareItemClick(CoursewareBean oCoursewareBean)
        {
            string strBook = m_Ctr.GetBookID("course", oCoursewareBean.realID);
            if (string.IsNullOrEmpty(strBook))
                return;

            CoursewareDetailsView DetailView = new CoursewareDetailsView(false);

            DetailView.BindingData(oCoursewareBean, strBook);

            MainWindow.instance.ClearContent();

            MainWindow.instance.AddContend(DetailView);
            DetailView.OnReturnClick += new CoursewareDetailsDelegate(DoReturnClick);

            MemoryManager.ClearMemory();
        }
        private void DoReturnClick()
        {
            MainWindow.instance.DoCollectionDetailReturn();
        }
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        /// <summary>
        /// Loaded can fire more than once, for example when the control is re-added to the tree,
        /// and each time the list is rebuilt.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCollection();
        }

        public delegate void OnReturnHandler();
        /// <summary>
        /// A plain delegate field, not an event, so outside code can assign or replace it; when it
        /// is null the return click does nothing.
        /// </summary>
        public OnReturnHandler OnClickReturn;
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            if (OnClickReturn != null)
                OnClickReturn();
        }
    }
}
