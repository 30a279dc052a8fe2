/*
 * Fills a list with one label per chapter, each followed by that chapter's microlecture items, and
 * tracks which chapter sits at the top. ScrollToUnitLabel scrolls a chapter label to the top. When
 * the user scrolls, the first label near the top with a new id raises UnitChanged. m_CurUnitID and
 * m_ScrollBarChanging keep a programmatic scroll from raising the event back. parentGrid must be
 * set before InitData because every item copies it.
 */
using MagicTeacher.Microlecture;
using MagicTeacher.Views.Widgets;
using MagicTeacher.Src.Utils.UIHelper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MagicTeacher.Views.Microlecture
{
    /// <summary>
    /// MicrolectureListView.xaml 的交互逻辑
    /// </summary>
    public partial class MicrolectureListView : UserControl
    {
        public Grid parentGrid = null;

        public ScrollViewer scrollViewer
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised with the chapter id only when a different chapter label reaches the top.
        /// </summary>
        public event UnitChangedHandler UnitChanged;
        private List<MicrolectureItem> m_MicrolectureItems = new List<MicrolectureItem>();
        /// <summary>
        /// True only while ScrollToUnitLabel moves the viewer, so scvItems_ScrollChanged ignores
        /// that scroll.
        /// </summary>
        private bool m_ScrollBarChanging;
        private string m_CurUnitID;
        private MicrolectureBookBean m_BookBean;
        public MicrolectureListView()
        {
            InitializeComponent();
            m_ScrollBarChanging = false;
            m_CurUnitID = "";
        }

        /// <summary>
        /// Replaces all list content with the given book's chapters.
        /// </summary>
        public void InitData(MicrolectureBookBean oBook)
        {
            m_BookBean = oBook;
            LoadItems();
        }

        /// <summary>
        /// 将列表滚动到头部
        /// </summary>
        public void ScrollToTop()
        {
            var sv = VisualHelper.FindScrollViewer(lstItem);
            if (sv != null)
            {
                sv.ScrollToVerticalOffset(0);
            }
        }

        /// <summary>
        /// 滚动到某个标签的位置
        /// </summary>
        /// <param name="sUnitID"></param>
        public void ScrollToUnitLabel(string sUnitID)
        {
            // The match is found by comparing each label's Tag, the chapter id from LoadItems, as
            // a string; an id with no match leaves the scroll unchanged.
            ScrollViewer svItems = VisualHelper.FindScrollViewer(lstItem);

            if (svItems != null)
            {
                for (int i = 0; i < lstItem.Items.Count; i++)
                {
                    //从item的第一个开始很快就会找到那个label
                    if (lstItem.Items[i] is Label)
                    {
                        Label lbTemp = lstItem.Items[i] as Label;
                        if (lbTemp.Tag != null && (lbTemp.Tag.ToString() == sUnitID))
                        {
                            //当前显示的元素ID
                            m_CurUnitID = sUnitID;
                            //防止循环处理
                            m_ScrollBarChanging = true;
                            //偏移量
                            double dOffset = VisualHelper.GetTransformValue(lbTemp, svItems, true);

                            // GetTransformValue gives the label's offset from the viewer, so
                            // adding it to the current offset brings the label to the top.
                            svItems.ScrollToVerticalOffset(svItems.VerticalOffset + dOffset);
                            // Layout runs while the flag is still set, so the scroll is applied
                            // before scroll-change handling comes back on.
                            svItems.UpdateLayout();
                            m_ScrollBarChanging = false;

                            return;
                        }
                    }
                }
            }
        }

        private void LoadItems()
        {
            // On reload, the old entries are removed and every item built so far is stopped; the
            // empty id lets the first chapter raise UnitChanged again.
            if (lstItem.Items.Count > 0)
            {
                lstItem.Items.Clear();
                m_CurUnitID = "";
                for (int i = 0; i < m_MicrolectureItems.Count; i++)
                {
                    m_MicrolectureItems[i].Stop();
                }
            }

            for (int i = 0; i < m_BookBean.chapterBeans.Count; i++)
            {
                MicrolectureChapterBean chapterBean = m_BookBean.chapterBeans[i];

                Label lb = new Label();
                lb.Content = chapterBean.name;
                lb.Tag = chapterBean.id;
                // The large width makes the label span the whole row of the list.
                lb.Width = 10000;
                lb.Height = 30;
                lb.FontSize = 14;
                //为了抵消item中视频边框的像素增量
                if (i == 0)
                {
                    // Only the first label has no top gap; later ones get 26 px to separate
                    // chapters.
                    lb.Margin = new Thickness(42, 0, 0, 0);
                }
                else
                {
                    lb.Margin = new Thickness(42, 26, 0, 0);
                }

                lstItem.Items.Add(lb);

                for (int j = 0; j < chapterBean.microlectureBeans.Count; j++)
                {
                    MicrolectureItem item = new MicrolectureItem();
                    item.parentGrid = parentGrid;
                    item.Margin = new Thickness(31, 13, 0, 10);

                    item.InitData(chapterBean.microlectureBeans[j], false);

                    lstItem.Items.Add(item);
                    m_MicrolectureItems.Add(item);
                }
            }

            // Added last with zero height; scvItems_ScrollChanged resets it to zero whenever the
            // chapter changes.
            tbEmpty = VisualHelper.CreateTailTextBlock();
            tbEmpty.Height = 0;
            lstItem.Items.Add(tbEmpty);
        }

        TextBlock tbEmpty;

        private void scvItems_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer sv = sender as ScrollViewer;
            if (sv == null || m_ScrollBarChanging)
            {
                return;
            }

            for (int i = 0; i < lstItem.Items.Count; i++)
            {
                //从item的第一个开始很快就会找到那个label
                if (lstItem.Items[i] is Label)
                {
                    Label lbTemp = lstItem.Items[i] as Label;

                    if (lbTemp.Tag == null)
                    {
                        continue;
                    }

                    string id = lbTemp.Tag.ToString();
                    //其到视图顶部的距离
                    double dTop = VisualHelper.GetTransformValue(lbTemp, sv, true);

                    // A label counts as at the top when its distance is within ScrollDelta in
                    // either direction; the loop stops at the first such label, so one event fires
                    // at most.
                    if (Math.Abs(dTop) < VisualHelper.ScrollDelta && id != m_CurUnitID)
                    {
                        m_CurUnitID = id;
                        tbEmpty.Height = 0.0f;
                        //让控件自身向外部提示已改变单元信息
                        if (UnitChanged != null)
                        {
                            UnitChanged(m_CurUnitID);
                        }
                        break;
                    }
                }
            }
        }

        private void scvItems_Loaded(object sender, RoutedEventArgs e)
        {
            this.scrollViewer = sender as ScrollViewer;
        }
    }
}
