/*
 * Builds a scrolling list for one book: for each chapter, a title TextBlock tagged with the
 * chapter id, then one PPTItem for each PPT in that chapter with alternating backgrounds, and
 * after the last chapter a zero-size tail block. It keeps the chapter list in step both ways:
 * ScrollToUnitTitle scrolls by a chapter title's offset inside the viewer, and the ScrollChanged
 * handler raises UnitChanged when a title comes within VisualHelper.ScrollDelta of that position.
 * m_ScrollBarChanging keeps the handler quiet during scrolling done in code, and m_CurUnitID stops
 * the same chapter from being reported twice in a row.
 */
using MagicTeacher.CompanionPPT;
using MagicTeacher.Src.Utils.UIHelper;
using MagicTeacher.Views.Widgets;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MagicTeacher.Views.PPT
{
    /// <summary>
    /// PPTSelectedView.xaml 的交互逻辑
    /// </summary>
    public partial class PPTSelectedView : UserControl
    {
        #region 事件势

        /// <summary>
        /// Raised with the chapter id whose title the user has scrolled to.
        /// </summary>
        public event UnitChangedHandler UnitChanged;

        #endregion 事件势

        #region 变量定义

        /// <summary>
        /// Flips after each item and is never reset, so the alternating backgrounds carry on from
        /// where the previous book stopped.
        /// </summary>
        private bool m_IsWhite;
        private CompanionPptBookBean m_CompanionPptBookBean;

        #region 滑动变量
        private bool m_ScrollBarChanging;
        /// <summary>
        /// Id of the chapter last scrolled to or reported; emptied when LoadPPTItems clears old
        /// content.
        /// </summary>
        private string m_CurUnitID;
        #endregion 滑动变量

        #endregion  变量定义

        #region 效果块

        public PPTSelectedView()
        {

            InitializeComponent();
            this.m_ScrollBarChanging = false;
            this.m_CurUnitID = "";
        }
        #endregion 效果块

        #region 公开方法
        /// <summary>
        /// 初始化数据
        /// </summary>
        public void InitData(CompanionPptBookBean oCompanionPptBookBean )
        {
            this.m_CompanionPptBookBean = oCompanionPptBookBean;
            this.LoadPPTItems();
        }
        #endregion 公开方法

        #region 滑动内容区域

        #region 左侧点击目录跳转
        /// <summary>
        /// 跳转顶部
        /// </summary>
        public void ScrollToTop() {
            var oContentSV = this.scvContent;
            if (oContentSV != null) {
                oContentSV.ScrollToVerticalOffset(0);
            }
        }
        /// <summary>
        /// 滑动到指定的chapter
        /// </summary>
        /// <param name="sUnitID"></param>
        public void ScrollToUnitTitle(string sUnitID) {
            var oContentSV = this.scvContent;
            if (oContentSV != null) {
                for (var i = 0; i < this.stpContent.Children.Count; i++) {
                    if (this.stpContent.Children[i] is TextBlock) {
                        var txtUnitTitle = this.stpContent.Children[i] as TextBlock;
                        // m_CurUnitID is set before scrolling so the scroll handler won't report
                        // this chapter back to the widget.
                        if (txtUnitTitle.Tag.ToString() == sUnitID) {
                            this.m_CurUnitID = sUnitID;

                            this.m_ScrollBarChanging = true;
                            var dScrollValue = VisualHelper.GetTransformValue(txtUnitTitle, oContentSV, true);
                            oContentSV.ScrollToVerticalOffset(oContentSV.VerticalOffset + dScrollValue);
                            // Layout is forced while the flag is still set, so scroll changes
                            // handled during this pass are ignored.
                            oContentSV.UpdateLayout();
                            this.m_ScrollBarChanging = false;
                            break;
                        }
                    }
                }
            }
        }
        #endregion  左侧点击目录跳转

        #region 右侧滑动内容目录跳转
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            var oContentSV = sender as ScrollViewer;
            // Ignores scrolling done by ScrollToUnitTitle.
            if (oContentSV == null || this.m_ScrollBarChanging == true) return;

            for (var i = 0; i < this.stpContent.Children.Count; i++) {
                if (this.stpContent.Children[i] is TextBlock) {
                    var txtUnitTitle = this.stpContent.Children[i] as TextBlock;
                    if (txtUnitTitle.Tag == null) continue;
                    var sUnitID = txtUnitTitle.Tag.ToString();
                    var dOffsetY = VisualHelper.GetTransformValue(txtUnitTitle, oContentSV, true);
                    // Checks titles in list order and uses the first one near the viewer's top
                    // whose id differs from the current one, then returns, so one scroll change
                    // raises at most one event.
                    if (Math.Abs(dOffsetY) < VisualHelper.ScrollDelta && sUnitID != this.m_CurUnitID) {
                        this.m_CurUnitID = sUnitID;

                        // The new id is already recorded, so it isn't reported again later even if
                        // no one is listening now.
                        if (this.UnitChanged == null) return;
                        this.UnitChanged(this.m_CurUnitID);
                        return;
                    }
                }
            }
        }
        #endregion 右侧滑动内容目录跳转
        #endregion 滑动内容区域

        #region 方法块

        #region 加载资源
        /// <summary>
        /// 加载微课区域
        /// </summary>
        public void LoadPPTItems() {
            //清空缓冲
            if (this.stpContent.Children.Count > 0) {
                // The id is reset only when there was old content to clear.
                this.m_CurUnitID = "";
                this.stpContent.Children.Clear();
            }
            //加载新资源
            var stpContent = this.stpContent;
            var oPPTChapterList = this.m_CompanionPptBookBean.chapterBeans;
            // A book with no chapters adds nothing, not even the tail block.
            if (oPPTChapterList.Count > 0) {
                for (var i = 0; i < oPPTChapterList.Count; i++) {
                    var oChapterBean = oPPTChapterList[i];
                    var txtUnitTitle = this.CreateUnitTitle(oChapterBean);
                    // Only the first title gets no top gap; CreateUnitTitle gives the others a top
                    // margin of 57.
                    if (i == 0) txtUnitTitle.Margin = new Thickness(46, 0, 0, 4);
                    stpContent.Children.Add(txtUnitTitle);

                    //创建页面PPT列表items
                    var oPPTBeanList = oChapterBean.pptBeans;
                    for (var k = 0; k < oPPTBeanList.Count; k++) {
                        var oPPTItem = new PPTItem(); 
                        if (this.m_IsWhite == false) {
                            // Alternates between this converted brush and plain white, using
                            // m_IsWhite.
                            oPPTItem.gridPPTItemBg.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#F2FBFBFB");
                            this.m_IsWhite = true;
                        }
                        else {
                            oPPTItem.gridPPTItemBg.Background = Brushes.White;
                            this.m_IsWhite = false;
                        }

                        oPPTItem.Margin = new Thickness(25, 0, 17, 0);

                        // The book name is passed on for the item's "book:title" label.
                        oPPTItem.InitData(oPPTBeanList[k], this.m_CompanionPptBookBean.bookName);
                        stpContent.Children.Add(oPPTItem);
                    }
                }

                // Added once after the last chapter, with zero height and width.
                var tbTail = VisualHelper.CreateTailTextBlock();
                tbTail.Height = 0;
                tbTail.Width = 0;
                stpContent.Children.Add(tbTail);
            }
        }
        /// <summary>
        /// Each title's Tag holds the chapter id as a string; ScrollToUnitTitle and the scroll
        /// handler match against that string.
        /// </summary>
        private TextBlock CreateUnitTitle(CompanionPptChapterBean oChapterBean) {
            var oTextBlock = new TextBlock();
            oTextBlock.Margin = new Thickness(46, 57, 0, 4);
            oTextBlock.Text = oChapterBean.name;
            oTextBlock.Tag = oChapterBean.id.ToString();
            oTextBlock.FontSize = 14;
            oTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            oTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
            oTextBlock.Height = 30;
            var oBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#333333");
            oTextBlock.Foreground = oBrush;
            return oTextBlock;
        }
        #endregion 加载资源

        private void scvContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        #endregion 方法块
    }
}
