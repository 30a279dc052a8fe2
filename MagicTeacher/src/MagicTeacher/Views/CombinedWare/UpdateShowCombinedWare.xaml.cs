/*
 * Builds a scrolling list of chapter titles and combined-ware items for one book, and keeps the
 * scroll position and the current unit in step. InitData reads the book from the owned or shared
 * data container, according to the mode given to the constructor. It then fills the list with a
 * title Label for each chapter, tagged with the chapter id, followed by one CombinedWareItem per
 * ware. ScrollToUnitTitle moves the view to the title whose tag matches a unit id. The scroll
 * handler reports through UnitChanged a title whose offset from the viewer falls within
 * ScrollDelta. m_CurUnitID and m_ScrollBarChanging are shared by these two paths: the first stops
 * the same unit being reported twice, and the second mutes the handler while scrolling is done in
 * code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MagicTeacher.CombinedWare;
using UIHelper = MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.Views.Widgets;

namespace MagicTeacher.Views.CombinedWare
{
    /// <summary>
    /// UpdateShowCombinedWare.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateShowCombinedWare : UserControl
    {
        /// <summary>
        /// Set in the constructor; it decides which data container is read and how each item's
        /// buttons are set up.
        /// </summary>
        CombindWareShowMode m_ShowMode = CombindWareShowMode.OwnedMode;
        /// <summary>
        /// True only while ScrollToUnitTitle moves the view; while it is set,
        /// ScrollViewer_ScrollChanged does nothing.
        /// </summary>
        bool m_ScrollBarChanging = false;
        /// <summary>
        /// Chapter id of the unit last scrolled to or reported; a title is reported only when its
        /// tag differs from this value.
        /// </summary>
        String m_CurUnitID = "";

        CombinedWareBookBean m_CurCombinedWareBookBean = null;
        /// <summary>
        /// Raised with a chapter id when scrolling brings a different chapter title to the top area
        /// of the viewer.
        /// </summary>
        public event UnitChangedHandler UnitChanged;

        public UpdateShowCombinedWare(CombindWareShowMode nMode = CombindWareShowMode.OwnedMode)
        {
            InitializeComponent();

            this.m_ShowMode = nMode;
        }

        /// <summary>
        /// Returns sharedInstance in SharedMode and instance for every other mode.
        /// </summary>
        CombinedWareDataCntr GetCurDataCntr()
        {
            CombinedWareDataCntr theCntr = null;
            if (m_ShowMode == CombindWareShowMode.SharedMode)
            {
                theCntr = CombinedWareDataCntr.sharedInstance;
            }
            else
            {
                theCntr = CombinedWareDataCntr.instance;
            }

            return theCntr;
        }

        public void InitData(String sBookID)
        {
            // The list is filled through BeginInvoke on the control's dispatcher, so the work runs
            // after InitData returns; a call made right after it may still see the old list.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lock (this)
                    {
                        // Clearing the list also resets m_CurUnitID, so unit tracking starts over
                        // for the new book.
                        if (this.lstContent.Items.Count > 0)
                        {
                            lstContent.Items.Clear();
                            this.m_CurUnitID = "";
                        }

                        this.m_CurCombinedWareBookBean = GetCurDataCntr().GetBook(sBookID);

                        for (int i = 0; i < m_CurCombinedWareBookBean.chapters.Count; i++)
                        {
                            CombinedWareChapterBean aChapter = m_CurCombinedWareBookBean.chapters[i];

                            Label lblTitle = new Label();
                            lblTitle.Content = aChapter.name;
                            // The chapter id stored here is what ScrollToUnitTitle and the scroll
                            // handler compare against unit ids.
                            lblTitle.Tag = aChapter.id;
                            lblTitle.Width = 10000;
                            lblTitle.Height = 30;
                            lblTitle.FontSize = 14;
                            BrushConverter converter = new BrushConverter();
                            lblTitle.Foreground = (Brush)converter.ConvertFromString("#333333");
                            lblTitle.Margin = new Thickness(35, 0, 0, 0);
                            lstContent.Items.Add(lblTitle);

                            for (int j = 0; j < aChapter.combinedWares.Count; j++)
                            {
                                CombinedWareBean aWare = null;
                                // If reading a ware fails, the error is logged and that ware is
                                // skipped, and the rest of the list is still built.
                                try
                                {
                                    aWare = aChapter.combinedWares[j];
                                }
                                catch (Exception e)
                                {
                                    LogHelper.Log(e.Message);
                                    aWare = null;
                                }

                                if (aWare != null)
                                {
                                    CombinedWareItem aItem = new CombinedWareItem();
                                    aItem.Margin = new Thickness(35, 18, 0, 30);
                                    aItem.InitData(aWare);
                                    // Each item's buttons follow the same mode that chose the data
                                    // container.
                                    aItem.UpdateButtons(this.m_ShowMode);

                                    lstContent.Items.Add(aItem);
                                }
                            }
                        }

                        // A zero-size tail block is added after all chapters, as the last list
                        // entry.
                        TextBlock lblTail = UIHelper.VisualHelper.CreateTailTextBlock();
                        lblTail.Width = 0;
                        lblTail.Height = 0;
                        lstContent.Items.Add(lblTail);

                        lstContent.Items.Refresh();
                    }
                }));
        }

        /// <summary>
        /// Searches from the end of the list and updates only the first CombinedWareItem matching
        /// sId; titles and the tail fail the type test, and if nothing matches, nothing changes.
        /// </summary>
        public void RefreshOneItem(String sId)
        {
            for (int i = lstContent.Items.Count - 1; i >= 0; i--)
            {
                if (lstContent.Items[i] is CombinedWareItem)
                {
                    CombinedWareItem aItem = (CombinedWareItem)lstContent.Items[i];
                    if (aItem.IsSameCombinedBean(sId))
                    {
                        aItem.UpdateItemUI();
                        break;
                    }
                }
            }
        }

        public void ScrollToTop()
        {
            ScrollViewer theScrollViewer = UIHelper.VisualHelper.FindScrollViewer(lstContent);
            // When no ScrollViewer is found inside the list, neither scroll method does anything.
            if (theScrollViewer != null)
            {
                theScrollViewer.ScrollToVerticalOffset(0);
            }
        }

        /// <summary>
        /// Example: with titles tagged "u1" and "u2", passing "u2" records it as the current unit
        /// and shifts the offset by that title's transform value; if no tag matches, the position
        /// and the current unit stay the same.
        /// </summary>
        public void ScrollToUnitTitle(String sUnitID)
        {
            ScrollViewer theScrollViewer = UIHelper.VisualHelper.FindScrollViewer(lstContent);
            if (theScrollViewer != null)
            {
                for (int i = 0; i < this.lstContent.Items.Count; i++)
                {
                    if (this.lstContent.Items[i] is Label)
                    {
                        Label lblTitle = this.lstContent.Items[i] as Label;
                        if (lblTitle == null)
                        {
                            break;
                        }
                        // A title with no tag ends the whole search, not only the check on that
                        // item.
                        if (lblTitle.Tag == null)
                        {
                            return;
                        }
                        String sTag = lblTitle.Tag.ToString();
                        if (sTag == sUnitID)
                        {
                            this.m_CurUnitID = sUnitID;
                            // The flag is cleared only after UpdateLayout, so scroll changes
                            // raised during that layout pass are ignored.
                            this.m_ScrollBarChanging = true;
                            double offset = UIHelper.VisualHelper.GetTransformValue(lblTitle, theScrollViewer, true);
                            theScrollViewer.ScrollToVerticalOffset(theScrollViewer.VerticalOffset + offset);
                            theScrollViewer.UpdateLayout();
                            this.m_ScrollBarChanging = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the titles in list order. Example: if ScrollDelta were 5 and "u3" sat 2 units from
        /// the viewer while the current unit was "u2", UnitChanged("u3") fires once, and later
        /// events at that position do not fire it again.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer theScrollViewer = sender as ScrollViewer;
            if (theScrollViewer != null && !m_ScrollBarChanging)
            {
                for (int i = 0; i < this.lstContent.Items.Count; i++)
                {
                    if (this.lstContent.Items[i] is Label)
                    {
                        Label lblTitle = this.lstContent.Items[i] as Label;
                        if (lblTitle.Tag != null)
                        {
                            String sTag = lblTitle.Tag.ToString();
                            double offset = UIHelper.VisualHelper.GetTransformValue(lblTitle, theScrollViewer, true);
                            if (Math.Abs(offset) < UIHelper.VisualHelper.ScrollDelta)
                            {
                                // A title that matches the current unit does not stop the loop, so
                                // a later title inside the range can still be reported.
                                if (sTag != this.m_CurUnitID)
                                {
                                    this.m_CurUnitID = sTag;
                                    this.UnitChanged(this.m_CurUnitID);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
