/*
 * Holds the book and unit picker widget and one reusable PPTSelectedView, and keeps them in step
 * both ways. A book change rebuilds the widget's unit list and reloads the view; picking a unit
 * scrolls the view; scrolling the view sets the widget's current unit. The chosen book and unit
 * are saved in UserRecordBeans under PPTType.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MagicTeacher.CompanionPPT;
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.Src.Utils.Interfaces;
using MagicTeacher.Views.Widgets;

namespace MagicTeacher.Views.PPT {
    /// <summary>
    /// PPTMainView.xaml 的交互逻辑
    /// </summary>
    public partial class PPTMainView : UserControl, IViewProvider {
        #region  变量定义

        /// <summary>
        /// Source of book data; DoBookChanged looks up each selected book here.
        /// </summary>
        private CompanionPptContainer m_DataCntr;
        /// <summary>
        /// Created once and reused for every book: each book change reloads it and adds it back to
        /// the cleared grid.
        /// </summary>
        private PPTSelectedView m_PPTSelectedView;

        #endregion  变量定义

        #region 效果块

        /// <summary>
        /// 播放动画页面
        /// </summary>
        public PPTMainView() {
            this.m_DataCntr = CompanionPptContainer.Instance;
            InitializeComponent();
            this.wdgBookUnit.BookChanged += this.DoBookChanged;
            this.wdgBookUnit.UnitChanged += this.DoBookWidgetUnitChanged;
            this.wdgBookUnit.HideARImage();
            this.wdgBookUnit.ShowOpenPPTTip();
            //内容区域滑动事件
            this.m_PPTSelectedView = new PPTSelectedView();
            // Scrolling feedback from the content back to the widget.
            this.m_PPTSelectedView.UnitChanged += this.DoScrollAreaUnitChanged;
        }
        public UIElement GetUI() {
            return this;
        }

        #endregion 效果块

        #region 加载资源

        public void SetBook(string sBookID) {
            // Both setters only pass the id to ViewProviderHelper together with the matching
            // widget control.
            ViewProviderHelper.SetBook(this.wdgBookUnit.cboSelectBook, sBookID);
        }

        public void SetUnit(string sUnitID) {
            ViewProviderHelper.SetUnit(this.wdgBookUnit.lstSelectChapter, sUnitID);
        }
        #endregion 加载资源

        #region 方法块

        /// <summary>
        /// 上面的4个切换Combox + Widget 切换书本
        /// </summary>
        /// <param name="sBookID"></param>
        private void DoBookChanged(string sBookID, ref List<string> oUnitList ) {
            // The widget passes in the list by ref; it is cleared and then filled with chapter ids
            // in book order.
            oUnitList.Clear();
            // The grid is cleared before the lookup, so an unknown book leaves an empty view and
            // an empty unit list.
            this.gridPPTView.Children.Clear();

            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_配套ppt," 列表 "+sBookID,"");

            var oBook = this.m_DataCntr.GetBook(sBookID);
            if (oBook == null) {
                return;
            }

            var oPPTChapterList = oBook.chapterBeans;
            for (var i = 0; i < oPPTChapterList.Count; i++) {
                oUnitList.Add(oPPTChapterList[i].id.ToString());
            }

            // The view's items are reloaded before the view goes back into the grid.
            this.m_PPTSelectedView.InitData(oBook);
            this.gridPPTView.Children.Add(this.m_PPTSelectedView);

            //切换书保存历史记录
            Src.Business.Other.Beans.UserRecordBeans.instance.SetBookID(Src.Business.Other.Beans.UserRecordBeans.PPTType, sBookID);
        }
        /// <summary>
        /// 书本切换或切换chapterid 更新chapter list
        /// </summary>
        /// <param name="sUnitID"></param>
        private void DoBookWidgetUnitChanged(string sUnitID) {
            // The first entry scrolls to the top; any other entry scrolls to that unit's title.
            if (wdgBookUnit.lstSelectChapter.SelectedIndex == 0) {
                this.m_PPTSelectedView.ScrollToTop();
            }
            else {
                this.m_PPTSelectedView.ScrollToUnitTitle(sUnitID);
            }

            Src.Business.Other.Beans.UserRecordBeans.instance.SetUnitID(Src.Business.Other.Beans.UserRecordBeans.PPTType, sUnitID);
        }

        /// <summary>
        /// 滑动内容区域
        /// </summary>
        /// <param name="sUnitID"></param>
        private void DoScrollAreaUnitChanged(string sUnitID) {
            // Sets the widget's current unit to the chapter the content has been scrolled to.
            this.wdgBookUnit.SetCurUnit(sUnitID);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }
        #endregion 方法块
    }
}
