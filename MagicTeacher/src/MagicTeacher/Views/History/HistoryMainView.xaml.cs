/*
 * Builds the history page from HistoryManager's lists. For each of the four history types it adds
 * a heading and a wrap panel to stpContent, then fills the panel newest first with items for
 * resources found on this machine. The heading shows the type name and the count of items shown.
 * Headings are kept by type name, so ScrollToUnitLabel can jump to a section. Clicking a
 * courseware item swaps the main window to a details view whose return goes back through the main
 * window; other kinds use their own item controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BraneTor;
using MagicTeacher.CompanionPPT;
using MagicTeacher.Microlecture;
using MagicTeacher.MyResources;
using MagicTeacher.Src.Business.History;
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.Views.Courseware;
using MagicTeacher.Views.Microlecture;
using MagicTeacher.Views.MyResources;
using MagicTeacher.Views.PPT;
using MagicTeacher.Views.Widgets;

namespace MagicTeacher.Views.History
{
    /// <summary>
    /// The history page: one section per history type, each headed by a label whose Tag is the
    /// type name the history title bar passes to ScrollToUnitLabel. Entries are shown newest first.
    /// </summary>
    public partial class HistoryMainView : UserControl
    {
        /// <summary>
        /// One heading per type name, rebuilt by each LoadHistory, so it only refers to labels
        /// currently in stpContent.
        /// </summary>
        private Dictionary<string, FrameworkElement> m_Labels = new Dictionary<string, FrameworkElement>();

        public HistoryMainView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the view is put back into the visual tree, so the
            // history is rebuilt from current data each time.
            LoadHistory();
        }

        public void LoadHistory()
        {
            // Both are emptied first so a repeated load does not stack duplicate sections or keep
            // stale labels.
            stpContent.Children.Clear();
            m_Labels.Clear();
            Dictionary<HistoryType, List<HistoryTypeBean>> oDic = HistoryManager.Instance.GetHistoryDic();
            int nSum = 0;
            // The fixed array sets the section order on the page, whatever order the dictionary
            // holds.
            foreach (HistoryType eType in new HistoryType[] { HistoryType.course, HistoryType.microCourse, HistoryType.ppt, HistoryType.userResources })
            {
                TextBlock tbLabel = new TextBlock();
                tbLabel.Tag = eType.ToString();
                tbLabel.FontSize = 18;
                tbLabel.Margin = new Thickness(40, 20, 0, 10);
                WrapPanel wpItems = new WrapPanel();
                wpItems.Margin = new Thickness(40, 0, 0, 0);
                stpContent.Children.Add(tbLabel);
                stpContent.Children.Add(wpItems);
                m_Labels[eType.ToString()] = tbLabel;

                // The dictionary must have an entry for every type, or the indexer throws. Each
                // create value is parsed with Convert.ToDateTime, so an unparsable value throws
                // too. An entry created later sorts before an earlier one.
                IEnumerable<HistoryTypeBean> oBeans = oDic[eType].OrderByDescending(b => Convert.ToDateTime(b.create));
                foreach (HistoryTypeBean oBean in oBeans)
                {
                    UIElement oItem = CreateItem(eType, oBean);
                    if (oItem != null)
                    {
                        wpItems.Children.Add(oItem);
                        // nSum counts only items that were built, so entries skipped by CreateItem
                        // don't keep the empty notice hidden.
                        nSum++;
                    }
                }
                // The count is the number of items shown, not of entries. With three of five
                // microlecture entries built, the label reads 微课（3）.
                tbLabel.Text = GetTypeName(eType) + "（" + wpItems.Children.Count + "）";
            }
            // The empty notice shows only when no section got a single item.
            tbNoRes.Visibility = nSum == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Scrolls so the section whose label Tag equals sUnitName is at the top.
        /// </summary>
        public void ScrollToUnitLabel(string sUnitName)
        {
            if (sUnitName == null || !m_Labels.ContainsKey(sUnitName))
                return;
            // The label's Y position inside stpContent is used as the vertical offset, so that
            // heading lands at the top of the scroll view.
            Point oPoint = m_Labels[sUnitName].TranslatePoint(new Point(0, 0), stpContent);
            svContent.ScrollToVerticalOffset(oPoint.Y);
        }

        private string GetTypeName(HistoryType eType)
        {
            switch (eType)
            {
                case HistoryType.course: return "课件";
                case HistoryType.microCourse: return "微课";
                case HistoryType.ppt: return "PPT";
                // The default covers userResources and any other value.
                default: return "我的资源";
            }
        }

        /// <summary>
        /// Entries whose resource is not loaded on this machine are left out.
        /// </summary>
        private UIElement CreateItem(HistoryType eType, HistoryTypeBean oBean)
        {
            // nId is shared by the three cases that parse resId as an integer.
            int nId;
            switch (eType)
            {
                case HistoryType.course:
                    {
                        CoursewareBean oCoursewareBean = BookMessage.Instance.GetCourseware(oBean.resId);
                        BookInfo oBookInfo = BookMessage.Instance.GetBookInfo(oBean.bookCode);
                        // Both the courseware and its book must be known locally; if either lookup
                        // gives null, the entry is skipped.
                        if (oCoursewareBean == null || oBookInfo == null)
                            return null;
                        CoursewareItem courseItem = new CoursewareItem(false, oBookInfo);
                        courseItem.tbName.Text = oCoursewareBean.name;
                        // The name width is measured in 16-point Microsoft YaHei so the name block
                        // is sized to its text.
                        courseItem.tbName.Width = VisualHelper.MeasureTextWidth(oCoursewareBean.name, 16, "Microsoft YaHei");
                        courseItem.tbKnowledgeTitle.Text = oCoursewareBean.knowledgeTitle;
                        courseItem.tbSectionTitle.Text = oCoursewareBean.subSectionTitle;
                        courseItem.Margin = new Thickness(0, 18, 40, 11);
                        courseItem.BindingData(oCoursewareBean);
                        // The book code is copied to a local, so the click lambda keeps this
                        // entry's value.
                        string sBookId = oBean.bookCode;
                        courseItem.OnCourewareItemClick += new CourewareItemDelegate((CoursewareBean o) => DoCourewareItemClick(o, sBookId));
                        return courseItem;
                    }
                case HistoryType.microCourse:
                    {
                        // A resId that is not an integer, such as "abc", skips the entry instead
                        // of throwing.
                        if (!int.TryParse(oBean.resId, out nId))
                            return null;
                        MicrolectureBean oMicrolectureBean = MicrolectureContainer.Instance.GetMicrolectureById(nId);
                        if (oMicrolectureBean == null)
                            return null;
                        MicrolectureItem oItem = new MicrolectureItem();
                        oItem.InitData(oMicrolectureBean);
                        return oItem;
                    }
                case HistoryType.ppt:
                    {
                        if (!int.TryParse(oBean.resId, out nId))
                            return null;
                        CompanionPptBean oPptBean = CompanionPptContainer.Instance.GetCompanionPptById(nId);
                        if (oPptBean == null)
                            return null;
                        PPTItem oItem = new PPTItem();
                        oItem.InitData(oPptBean, BookInfoHelper.GetBookName(oBean.bookCode));
                        return oItem;
                    }
                default:
                    {
                        if (!int.TryParse(oBean.resId, out nId))
                            return null;
                        MyResourcesBean oResBean = MyResourcesContainer.GetResBeanGlobally(nId);
                        if (oResBean == null)
                            return null;
                        ResInHistoryItem oItem = new ResInHistoryItem();
                        oItem.InitData(oResBean);
                        return oItem;
                    }
            }
        }

        private void DoCourewareItemClick(CoursewareBean oCoursewareBean, string sBookId)
        {
            CoursewareDetailsView DetailView = new CoursewareDetailsView(false);
            DetailView.BindingData(oCoursewareBean, sBookId);
            // The main window's content is replaced by the details view before the return handler
            // is attached.
            MainWindow.instance.ClearContent();
            MainWindow.instance.AddContend(DetailView);
            DetailView.OnReturnClick += new CoursewareDetailsDelegate(DoReturnClick);
            MemoryManager.ClearMemory();
        }

        private void DoReturnClick()
        {
            // Going back is left to the main window rather than restoring this page here.
            MainWindow.instance.DoHistoryDetailReturn();
        }
    }
}
