/*
 * Hosts the courseware browsing page. bdContent shows either a single, long-lived
 * SelectCoursewareView list or a CoursewareDetailsView created for each selection. Changes to the
 * book or unit in wdgBookUnit refresh or scroll the list, and if a details view is open they
 * return to the list. Scrolling in the list updates wdgBookUnit's current unit in turn.
 * m_IsInCoursewareDetails records which child is shown.
 */
using MagicTeacher.Models.Utils.Beans;
using MagicTeacher.Src.Business.Other.Beans;
using MagicTeacher.Src.Utils.Interfaces;
using MagicTeacher.Views.Courseware;
using MagicTeacher.Views.Widgets;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views
{
    public partial class CoursewareView : UserControl, IViewProvider
    {
        /// <summary>
        /// Created once and reused each time the view returns from details, so the list keeps its
        /// content.
        /// </summary>
        private SelectCoursewareView m_SelectCoursewareView;

        /// <summary>
        /// True while a details view is in bdContent; set by DoSelectCourseware and cleared by
        /// DoOnReturnClick.
        /// </summary>
        private Boolean m_IsInCoursewareDetails = false;

        private String m_BookID;

        public CoursewareView()
        {
            InitializeComponent();

            wdgBookUnit.BookChanged += DoBookChanged;
            wdgBookUnit.UnitChanged += DoBookWidgetUnitChanged;

            m_SelectCoursewareView = new SelectCoursewareView();
            m_SelectCoursewareView.SelectedCoureware += DoSelectCourseware;
            m_SelectCoursewareView.UnitChanged += DoScrollAreaUnitChanged;

            bdContent.Child = m_SelectCoursewareView;

            // The subscriptions above come first, so any change event raised while the book list
            // loads reaches the handlers.
            wdgBookUnit.InitData(BraneTor.BookMessage.Instance.GetBookBeanList());
        }

        public UIElement GetUI()
        {
            return this;
        }

        public void SetBook(String sBookID)
        {
            ViewProviderHelper.SetBook(wdgBookUnit.cboSelectBook, sBookID);
        }

        public void SetUnit(String sUnitID)
        {
            ViewProviderHelper.SetUnit(wdgBookUnit.lstSelectChapter, sUnitID);
        }

        /// <summary>
        /// Fills the caller's unit list through ref. If the book has no info, the method returns
        /// early: m_BookID is already updated, but the list, the view and the record are not.
        /// </summary>
        private void DoBookChanged(String sBookID, ref List<String> oUnitList)
        {
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_AR课件列表, " " + sBookID, "");

            m_BookID = sBookID;

            BookInfo oBookInfo = BraneTor.BookMessage.Instance.GetBookInfo(sBookID);
            if (oBookInfo == null)
            {
                return;
            }

            oUnitList = oBookInfo.GetUnitIds();
            m_SelectCoursewareView.ShowBookItems(oBookInfo);

            if (m_IsInCoursewareDetails)
            {
                ResumeListView();
            }

            UserRecordBeans.instance.SetBookID(UserRecordBeans.CoursewareType, sBookID);
        }

        private void DoBookWidgetUnitChanged(String sUnitID)
        {
            // Selecting the first entry scrolls to the top; any other entry scrolls to that unit's
            // section.
            if (wdgBookUnit.lstSelectChapter.SelectedIndex == 0)
            {
                m_SelectCoursewareView.ScrollToTop();
            }
            else
            {
                m_SelectCoursewareView.ScrollToUnitWidget(sUnitID);
            }

            if (m_IsInCoursewareDetails)
            {
                ResumeListView();
            }

            UserRecordBeans.instance.SetUnitID(UserRecordBeans.CoursewareType, sUnitID);
        }

        private void DoSelectCourseware(CoursewareBean oCoursewareBean)
        {
            // A new details view is built for each selection. Its default constructor flag means
            // Return raises OnReturnClick, which brings back the list here.
            CoursewareDetailsView oCoursewareDetailsView = new CoursewareDetailsView();
            oCoursewareDetailsView.OnReturnClick += DoOnReturnClick;
            oCoursewareDetailsView.BindingData(oCoursewareBean, m_BookID);
            bdContent.Child = oCoursewareDetailsView;

            m_IsInCoursewareDetails = true;

            MemoryManager.ClearMemory();
        }

        /// <summary>
        /// Decides by the actual type of bdContent's child rather than by m_IsInCoursewareDetails.
        /// </summary>
        public Boolean CurIsDetailView()
        {
            Boolean bFlag = false;

            if (bdContent.Child != null)
            {
                CoursewareDetailsView oCoursewareDetailsView = bdContent.Child as CoursewareDetailsView;
                bFlag = (oCoursewareDetailsView == null) ? false : true;
            }

            return bFlag;
        }

        /// <summary>
        /// Closes the details page before swapping the list back in; does nothing when the list is
        /// already shown.
        /// </summary>
        public void ResumeListView()
        {
            if (bdContent.Child != null)
            {
                CoursewareDetailsView oCoursewareDetailsView = bdContent.Child as CoursewareDetailsView;

                if (oCoursewareDetailsView != null)
                {
                    oCoursewareDetailsView.DoCloseWebPage();
                    DoOnReturnClick();
                }
            }
        }

        private void DoOnReturnClick()
        {
            bdContent.Child = m_SelectCoursewareView;
            m_IsInCoursewareDetails = false;
        }

        private void DoScrollAreaUnitChanged(String sUnitID)
        {
            wdgBookUnit.SetCurUnit(sUnitID);
        }
    }
}
