/*
 * Lists a book's units as CoursewareUnit widgets in lstContent and keeps the unit scrolled to and
 * the unit reported as current in step. ShowBookItems fills the list, and each unit's item clicks
 * are forwarded through SelectedCoureware. ScrollToUnitWidget scrolls to a unit on request, while
 * ScrollViewer_ScrollChanged watches user scrolling and raises UnitChanged when a new unit reaches
 * the top. The two scrolling paths share m_CurUnitID, and m_ScrollBarChanging keeps the scroll
 * handler quiet while a programmatic scroll runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.Views.Widgets;
using BraneTor;

namespace MagicTeacher.Views.Courseware
{
    /// <summary>
    /// SelectCoursewareView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectCoursewareView : UserControl
    {
        public event SelectCoursewareDelegate SelectedCoureware;
        public event UnitChangedHandler UnitChanged;

        /// <summary>
        /// Id of the unit last reported or scrolled to. An empty string means none, so the next
        /// unit found at the top always counts as a change.
        /// </summary>
        private string m_CurUnitID;
        /// <summary>
        /// True only during ScrollToUnitWidget's own scroll, so ScrollViewer_ScrollChanged ignores
        /// scroll events that it causes.
        /// </summary>
        private bool m_ScrollBarChanging;

        public SelectCoursewareView()
        {
            this.InitializeComponent();

            // Runs right after InitializeComponent because it changes named XAML elements
            // (tbTORRAVIO, gridContent).
            this.PublisherVersionInit();

            this.m_CurUnitID = "";
            this.m_ScrollBarChanging = false;
        }
        /// <summary>
        /// 加载课件单元列表
        /// </summary>
        /// <param name="oBookInfo"></param>
        public void ShowBookItems(BookInfo oBookInfo)
        {
            // Resetting m_CurUnitID with the list means the first unit reached in the new book
            // raises UnitChanged even if it shares an id with the old one.
            if (this.lstContent.Items.Count > 0)
            {
                this.lstContent.Items.Clear();
                this.m_CurUnitID = "";
            }

            var listUnitBean = oBookInfo.GetUnitBean();
            for (int i = 0; i < listUnitBean.Count; i++)
            {
                CoursewareUnit unitWidget = new CoursewareUnit(oBookInfo);
                // The first unit gets a 4 px top padding and every later one 33 px, which puts a
                // gap between units but not above the first.
                if (0 == i)
                {
                    unitWidget.tbUnit.Padding = new Thickness(25, 4, 0, 6);
                }
                else
                {
                    unitWidget.tbUnit.Padding = new Thickness(25, 33, 0, 6);
                }
                unitWidget.unitID = listUnitBean[i].unitId;
                unitWidget.BindingData(listUnitBean[i]);
                // Forwards any courseware clicked inside this unit to SelectedCoureware.
                unitWidget.CourewareItemClick += this.DoCoursewareItemClick;

                this.lstContent.Items.Add(unitWidget);
            }

            // A zero-sized tail item is added after the units. Loops over Items skip it because
            // they only act on CoursewareUnit entries.
            TextBlock tailBlock = VisualHelper.CreateTailTextBlock();
            tailBlock.Height = 0;
            tailBlock.Width = 0;
            this.lstContent.Items.Add(tailBlock);
        }

        public void ScrollToTop()
        {
            // Does nothing if no ScrollViewer is found inside lstContent.
            ScrollViewer scroll = VisualHelper.FindScrollViewer(this.lstContent);
            if (null != scroll)
            {
                scroll.ScrollToVerticalOffset(0);
            }
        }
        /// <summary>
        /// 定位到某个单元
        /// </summary>
        /// <param name="sUnitID"></param>
        public void ScrollToUnitWidget(string sUnitID)
        {
            ScrollViewer scroll = VisualHelper.FindScrollViewer(this.lstContent);
            if (null == scroll)
            {
                return;
            }

            // Only the first unit whose unitID matches is scrolled to. An unknown id leaves the
            // scroll position and m_CurUnitID unchanged.
            for (int i = 0; i < this.lstContent.Items.Count; i++)
            {
                if (this.lstContent.Items[i] is CoursewareUnit)
                {
                    CoursewareUnit oCurUnit = this.lstContent.Items[i] as CoursewareUnit;
                    if (oCurUnit.unitID == sUnitID)
                    {
                        // Recorded before scrolling so that later user scrolls landing on this
                        // unit do not raise UnitChanged for it again.
                        this.m_CurUnitID = sUnitID;

                        this.m_ScrollBarChanging = true;
                        // The unit's offset relative to the scroll viewer is added to the current
                        // offset, e.g. VerticalOffset 100 and dOffset 250 scroll to 350.
                        double dOffset = VisualHelper.GetTransformValue(oCurUnit, scroll, true);
                        scroll.ScrollToVerticalOffset(scroll.VerticalOffset + dOffset);
                        // UpdateLayout forces the scroll to complete while m_ScrollBarChanging is
                        // still true, so the ScrollChanged events it raises are ignored.
                        scroll.UpdateLayout();

                        this.m_ScrollBarChanging = false;
                        break;
                    }
                }
            }
        }

        private void PublisherVersionInit()
        {
            // Undefine shows tbTORRAVIO like the TORRAVIO types; PEP types hide it and let gridContent span
            // both rows; any other type changes nothing.
            if (ChangeToServerUrl.isTorravioPublisher || ChangeToServerUrl.PublisherType == PublisherTypeEnum.Undefine
                || ChangeToServerUrl.PublisherType == PublisherTypeEnum.AldaDexTORRAVIO)
            {
                this.tbTORRAVIO.Visibility = Visibility.Visible;
            }
            else if (ChangeToServerUrl.PublisherType == PublisherTypeEnum.PEP
                || ChangeToServerUrl.PublisherType == PublisherTypeEnum.AldaDexPEP)
            {
                // With the tbTORRAVIO header collapsed, gridContent moves to row 0 and spans two
                // rows, with an 18 px top margin.
                this.gridContent.Margin = new Thickness(0, 18, 0, 0);
                this.tbTORRAVIO.Visibility = Visibility.Collapsed;

                Grid.SetRow(this.gridContent, 0);
                Grid.SetRowSpan(this.gridContent, 2);
            }
        }

        private void DoCoursewareItemClick(CoursewareBean oCoursewareBean)
        {
            if (null != this.SelectedCoureware)
            {
                this.SelectedCoureware(oCoursewareBean);
            }
        }

        /// <summary>
        /// Raised for every scroll change, including the ones ScrollToUnitWidget causes.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scroll = sender as ScrollViewer;
            if (null == scroll)
            {
                return;
            }

            if (this.m_ScrollBarChanging)
            {
                return;
            }

            for (int i = 0; i < this.lstContent.Items.Count; i++)
            {
                if (this.lstContent.Items[i] is CoursewareUnit)
                {
                    CoursewareUnit oCurUnit = this.lstContent.Items[i] as CoursewareUnit;
                    string sUnitID = oCurUnit.unitID;

                    double dOffset = VisualHelper.GetTransformValue(oCurUnit, scroll, true);
                    // A unit counts as reached when its offset from the viewer is within
                    // VisualHelper.ScrollDelta of zero. A unit that is already current is skipped,
                    // so the loop goes on to look for another unit within the delta.
                    if (Math.Abs(dOffset) < VisualHelper.ScrollDelta && sUnitID != this.m_CurUnitID)
                    {
                        this.m_CurUnitID = sUnitID;

                        if (null != this.UnitChanged)
                        {
                            this.UnitChanged(this.m_CurUnitID);
                        }
                        // Only one UnitChanged is raised per scroll event, for the first
                        // qualifying unit in list order.
                        break;
                    }
                }
            }
        }
    }
}
