/*
 * Hosts the microlecture list beside a book/unit selector widget. A book change rebuilds the unit
 * list and reloads MicrolectureListView into gridMicroView. A unit chosen in the widget scrolls
 * the list, and a unit reached by scrolling the list updates the widget, so the two stay in step.
 * SetUnit only takes effect when the preceding SetBook found the requested book, so SetBook must
 * be called first. Each selection is saved to UserRecordBeans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MagicTeacher.Views.Widgets;
using MagicTeacher.Microlecture;
using MagicTeacher.Src.Utils.Interfaces;

namespace MagicTeacher.Views.Microlecture
{
    public partial class MicrolectureMainView : UserControl, IViewProvider
    {
        MicrolectureListView m_MicrolectureListView;
        MicrolectureContainer m_DataCntr;
        bool m_SetUnit = false;

        public MicrolectureMainView()
        {
            InitializeComponent();
            this.wdgBookUnit.HideARImage();
            this.m_DataCntr = MicrolectureContainer.Instance;

            this.m_MicrolectureListView = new MicrolectureListView();
            this.m_MicrolectureListView.parentGrid = this.gridMicroView;
            this.m_MicrolectureListView.UnitChanged += new UnitChangedHandler(DoScrollAreaUnitChanged);

            this.wdgBookUnit.BookChanged += new BookChangedHandler(DoBookChanged);
            this.wdgBookUnit.UnitChanged += new UnitChangedHandler(DoBookWidgetUnitChanged);
            // Runs after the handlers are attached, so any book or unit change it raises reaches
            // this view.
            this.wdgBookUnit.InitData(MicrolectureContainer.Instance.GetBookBeanList());
        }

        public System.Windows.UIElement GetUI()
        {
            return this;
        }

        public void SetBook(string sBookID)
        {
            // An unknown ID falls back to a fixed default book and turns SetUnit off, so a unit ID
            // passed for the unknown book is ignored.
            if (this.m_DataCntr.GetBook(sBookID) == null)
            {
                sBookID = "torravio-sx-1-b";
                this.m_SetUnit = false;
            }
            else
            {
                this.m_SetUnit = true;
            }
            ViewProviderHelper.SetBook(this.wdgBookUnit.cboSelectBook, sBookID);
        }

        public void SetUnit(string sUnitID)
        {
            if (this.m_SetUnit)
            {
                ViewProviderHelper.SetUnit(this.wdgBookUnit.lstSelectChapter, sUnitID);
            }
        }

        private void DoBookChanged(string sBookID, ref List<string> oUnitList)
        {
            // oUnitList is passed by ref and refilled with one chapter ID string per chapter, in
            // order. An unknown book leaves both the list and the grid empty.
            oUnitList.Clear();
            this.gridMicroView.Children.Clear();
            if (this.m_MicrolectureListView.scrollViewer != null)
            {
                // Scrolls back to the top so the new book does not open at the old offset.
                this.m_MicrolectureListView.scrollViewer.ScrollToVerticalOffset(0);
            }

            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_微课, " 列表 " + sBookID, "");

            MicrolectureBookBean oBook = this.m_DataCntr.GetBook(sBookID);
            if (oBook == null)
            {
                return;
            }
            List<MicrolectureChapterBean> chpBeanCll = oBook.chapterBeans;
            for (int i = 0; i < chpBeanCll.Count; i++)
            {
                oUnitList.Add(chpBeanCll[i].id.ToString());
            }
            LogHelper.Log("------" + oUnitList.Count);
            // The list view is reloaded with the new book and put back into the cleared grid.
            this.m_MicrolectureListView.InitData(oBook);
            this.gridMicroView.Children.Add(this.m_MicrolectureListView);
            MagicTeacher.Src.Business.Other.Beans.UserRecordBeans.instance.SetBookID(MagicTeacher.Src.Business.Other.Beans.UserRecordBeans.MicroCourseType, sBookID);
        }

        private void DoBookWidgetUnitChanged(string sUnitID)
        {
            // Index 0 scrolls the list to the top; any other index scrolls to that unit's label.
            // In both cases the list view is then placed back in the grid.
            if (this.wdgBookUnit.lstSelectChapter.SelectedIndex == 0)
            {
                this.m_MicrolectureListView.ScrollToTop();
            }
            else
            {
                this.m_MicrolectureListView.ScrollToUnitLabel(sUnitID);
            }
            gridMicroView.Children.Clear();
            this.gridMicroView.Children.Add(this.m_MicrolectureListView);
            MagicTeacher.Src.Business.Other.Beans.UserRecordBeans.instance.SetUnitID(MagicTeacher.Src.Business.Other.Beans.UserRecordBeans.MicroCourseType, sUnitID);
        }

        /// <summary>
        /// Raised by the list while the user scrolls. It only moves the widget's current unit,
        /// which keeps the selector in step with the visible unit.
        /// </summary>
        private void DoScrollAreaUnitChanged(string sUnitID)
        {
            this.wdgBookUnit.SetCurUnit(sUnitID);
        }
    }
}
