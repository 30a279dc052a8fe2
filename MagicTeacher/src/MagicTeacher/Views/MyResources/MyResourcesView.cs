/*
 * Builds a scrolling list for one book: a title TextBlock per chapter, each followed by its
 * resource items in rows of alternating colour. Chapter titles carry the chapter id in Tag, and
 * that tag links the two scroll paths. ScrollToUnitLabel scrolls to a given title. The
 * ScrollChanged handler raises UnitChanged when a title reaches the viewport edge.
 * m_ScrollBarChanging keeps the handler silent during the programmatic scroll. InitData must run
 * first, because LoadItems reads the book and the parent it stores.
 */
namespace MagicTeacher.Views.MyResources
{
    using MagicTeacher;
    using MagicTeacher.MyResources;
    using MagicTeacher.Src.Utils.UIHelper;
    using MagicTeacher.Views.Widgets;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Threading;

    public partial class MyResourcesView : UserControl
    {
        /// <summary>
        /// Alternates row backgrounds. It is not reset between loads, so a reload can start on
        /// either colour.
        /// </summary>
        private bool m_IsWhite;
        private bool m_ScrollBarChanging;
        /// <summary>
        /// Tag of the chapter title last scrolled to or reported. An empty string means none. It
        /// prevents UnitChanged from firing repeatedly for the same chapter.
        /// </summary>
        private string m_CurUnitID;
        private MyResourcesContainer m_DataCtr;
        private MyResourcesBookBean m_BookBean;
        private MyResourcesMainView m_Parent;
        /// <summary>
        /// Keyed by chapter name, so a later chapter with the same name replaces the earlier entry.
        /// It is cleared on each load.
        /// </summary>
        private Dictionary<string, TextBlock> m_ChapterDic = new Dictionary<string, TextBlock>();
        public ScrollViewer m_ScrollViewer;

        public event UnitChangedHandler UnitChanged;

        public MyResourcesView()
        {
            this.InitializeComponent();
            this.m_ScrollViewer = this.scvItem;
            this.m_ScrollBarChanging = false;
            this.m_CurUnitID = "";
            this.m_DataCtr = MyResourcesContainer.Instance;
            // On systems flagged by IsXPLower, the alternate transport button is shown in place of
            // the normal one.
            if (BraneTor.ApplicationInfo.IsXPLower)
            {
                this.btnTransport.Visibility = Visibility.Collapsed;
                this.btnTransportXP.Visibility = Visibility.Visible;
            }
            else
            {
                this.btnTransport.Visibility = Visibility.Visible;
                this.btnTransportXP.Visibility = Visibility.Collapsed;
            }
        }




        public void InitData(MyResourcesBookBean oBook, MyResourcesMainView oParent)
        {
            this.m_BookBean = oBook;
            this.m_Parent = oParent;
            this.LoadItems();
        }

        public void ScrollToTop()
        {
            ScrollViewer scvItem = this.scvItem;
            if (scvItem != null)
            {
                scvItem.ScrollToVerticalOffset(0.0);
            }
        }

        public void ScrollToUnitLabel(string sUnitID)
        {
            ScrollViewer v = this.scvItem;
            if (v != null)
            {                
                // Finds the first TextBlock whose Tag equals the id. If none matches, nothing
                // scrolls and m_CurUnitID is unchanged.
                for (int i = 0; i < this.stpLoadItem.Children.Count; i++)
                {
                    if (this.stpLoadItem.Children[i] is TextBlock)
                    {                        
                        TextBlock block = this.stpLoadItem.Children[i] as TextBlock;
                        if ((block.Tag != null) && (block.Tag.ToString() == sUnitID))
                        {
                            this.m_CurUnitID = sUnitID;
                            // Setting the flag before scrolling makes scvItem_ScrollChanged ignore
                            // this move, so it does not report a unit back to the caller.
                            this.m_ScrollBarChanging = true;
                            bool bsub = true;
                            double transform = VisualHelper.GetTransformValue(block, v, bsub);
                            // The value from GetTransformValue is added to the current offset to
                            // move the title into view.
                            v.ScrollToVerticalOffset(v.VerticalOffset + transform);
                            // Layout is updated while the flag is still set, so scroll changes
                            // produced by this layout pass are also ignored.
                            v.UpdateLayout();
                            this.m_ScrollBarChanging = false;
                            return;
                        }
                    }
                }
            }
        }

        private void LoadItems()
        {
            if (this.stpLoadItem.Children.Count > 0)
            {
                this.m_CurUnitID = "";
                this.stpLoadItem.Children.Clear();
            }
            this.m_ChapterDic.Clear();
            List<MyResourcesChapterBean> list = this.m_Parent.GetCompanionPptChapterBean(this.m_BookBean);
            // With no chapters, the empty state is shown and the parent's unit widget is hidden.
            if (list.Count == 0)
            {
                this.IsHaveRes(false);
                GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_我的资源, " 空状态", "");
            }
            else if (list.Count > 0)
            {
                this.IsHaveRes(true);
                for (int j = 0; j < list.Count; j++)
                {
                    MyResourcesChapterBean companionPptChapterBean = list[j];
                    TextBlock item = this.CreateUnitTitle(companionPptChapterBean);
                    // The first title gets no top margin (57 elsewhere), so the list starts flush
                    // at the top.
                    if (j == 0)
                    {
                        item.Margin = new Thickness(46.0, 0.0, 0.0, 4.0);
                    }
                    this.stpLoadItem.Children.Add(item);
                    List<MyResourcesBean> resourcesBeanBeans = companionPptChapterBean.resourcesBeanBeans;
                    for (int k = 0; k < resourcesBeanBeans.Count; k++)
                    {
                        ResourcesItem item2 = new ResourcesItem();
                        if (!this.m_IsWhite)
                        {
                            item2.gridResourcesItemBg.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#F2FBFBFB");
                            this.m_IsWhite = true;
                        }
                        else
                        {
                            item2.gridResourcesItemBg.Background = Brushes.White;
                            this.m_IsWhite = false;
                        }
                        MyResourcesBean resourceItem = resourcesBeanBeans[k];
                            
                        item2.Margin = new Thickness(25.0, 0.0, 17.0, 0.0);
                        // The item removes itself from the panel that holds it (DeleCurtItem), not through this back reference.
                        item2.m_MyResourcesView = this;
                        item2.InitData(resourceItem);
                        this.stpLoadItem.Children.Add(item2);
                    }
                }
                // A zero-size tail block closes the list. The scroll handlers treat a TextBlock as
                // a chapter title only when its Tag is non-null.
                TextBlock item3 = VisualHelper.CreateTailTextBlock();
                item3.Height = 0.0;
                item3.Width = 0.0;
                this.stpLoadItem.Children.Add(item3);
                GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_我的资源, " 列表 " + this.m_BookBean.bookId, "");
            }
        }

        private void IsHaveRes(bool oRes)
        {
            if (oRes)
            {
                // Dispatcher.Invoke runs synchronously on the UI thread. The parent's border
                // thickness follows the unit widget's visibility.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.stpNoRes.Visibility = Visibility.Collapsed;
                    this.m_Parent.wdgBookUnit.Visibility = Visibility.Visible;
                    this.m_Parent.bdRes.BorderThickness = new Thickness(1.0, 0.0, 0.0, 0.0);
                }), new object[0]);
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.stpNoRes.Visibility = Visibility.Visible;
                    this.m_Parent.wdgBookUnit.Visibility = Visibility.Collapsed;
                    this.m_Parent.bdRes.BorderThickness = new Thickness(0.0);
                }), new object[0]);
            }
        }

        private TextBlock CreateUnitTitle(MyResourcesChapterBean oChapterBean)
        {
            TextBlock block = new TextBlock();

            this.m_ChapterDic[oChapterBean.name] = block;
            block.Margin = new Thickness(46.0, 57.0, 0.0, 4.0);
            block.Text = oChapterBean.name;
            // The id string stored here is what ScrollToUnitLabel and scvItem_ScrollChanged
            // compare against.
            block.Tag = oChapterBean.id.ToString();
            block.FontSize = 14.0;
            block.HorizontalAlignment = HorizontalAlignment.Left;
            block.VerticalAlignment = VerticalAlignment.Bottom;
            block.Height = 30.0;
            SolidColorBrush brush = (SolidColorBrush)new BrushConverter().ConvertFrom("#333333");
            block.Foreground = brush;
            return block;
        }

        public void DelectChild(UIElement oItem)
        {            
            this.stpLoadItem.Children.Remove(oItem);
        }

        private void scvItem_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer viewer = sender as ScrollViewer;
            // Scrolls made by ScrollToUnitLabel are skipped, so only user scrolling raises
            // UnitChanged.
            if ((viewer != null) && !this.m_ScrollBarChanging)
            {
                for (int i = 0; i < this.stpLoadItem.Children.Count; i++)
                {
                    if (this.stpLoadItem.Children[i] is TextBlock)
                    {                        
                        TextBlock block = this.stpLoadItem.Children[i] as TextBlock;                        
                        if (block.Tag != null)
                        {
                            string tag = block.Tag.ToString();
                            bool bsub = true;
                            double transform = VisualHelper.GetTransformValue(block, viewer, bsub);
                            // A title within ScrollDelta of the viewport, on either side, becomes
                            // current unless it already is. The loop stops at the first such
                            // title, so one change is reported per scroll event.
                            if ((Math.Abs(transform) < VisualHelper.ScrollDelta) && (tag != this.m_CurUnitID))
                            {
                                this.m_CurUnitID = tag;
                                if (this.UnitChanged != null)
                                {
                                    this.UnitChanged(this.m_CurUnitID);
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void btnTransport_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the constructor's system check. On those systems a prompt is shown and file
            // selection is not opened.
            if (BraneTor.ApplicationInfo.IsXPLower)
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("操作系统版本过低，无法上传资源", 3.0f);
                return;
            }
            MyResourcesMainView.GetInstance().SelectFiles();
        }
    }
}
