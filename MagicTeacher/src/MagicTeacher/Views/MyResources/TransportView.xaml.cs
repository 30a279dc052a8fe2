/*
 * Lists upload tasks in the stpLoadItem panel, shading alternate rows and showing the
 * stpNoUpLoadRes placeholder when the panel is empty. A static Instance lets other views add and
 * remove rows. m_ItemsList mirrors the TransportItem children, so SetItemsBg can restripe by
 * position after each change.
 */
namespace MagicTeacher.Views.MyResources
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using MagicTeacher.MyResources;

    #endregion

    /// <summary>
    /// 传输任务界面
    /// </summary>
    public partial class TransportView : UserControl
    {
        #region 声明变量

        //传输任务列表项集合
        private List<TransportItem> m_ItemsList = new List<TransportItem>();

        #endregion

        #region  静态字段

        //界面实例变量
        private static TransportView s_Instance;

        /// <summary>
        /// Creates an instance on first use. Because the constructor also overwrites s_Instance,
        /// the most recently constructed view is the one returned.
        /// </summary>
        public static TransportView Instance
        {
            get { return s_Instance ?? (s_Instance = new TransportView()); }
        }

        #endregion

        public TransportView()
        {
            this.InitializeComponent();
            s_Instance = this;
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void Init()
        {
            IsShowNoResLogo();
        }

        /// <summary>
        /// 判断当前上传列表是否有列表项
        /// </summary>
        private void IsShowNoResLogo()
        {
            // The count comes from the panel's children, not from m_ItemsList.
            if (stpLoadItem.Children.Count == 0)
            {
                stpNoUpLoadRes.Visibility = Visibility.Visible;
            }
            else
            {
                stpNoUpLoadRes.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 删除父容器中子项
        /// </summary>
        /// <param name="oItem">列表项项</param>
        public void DelectChild(UIElement oItem)
        {
            // Removal is queued on the dispatcher, so callers on any thread can use this method.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                stpLoadItem.Children.Remove(oItem);
                IsShowNoResLogo();
                TransportItem item = oItem as TransportItem;
                // A non-TransportItem element is removed from the panel only; the list and
                // striping change only for TransportItem rows.
                if (item == null)
                {
                    return;
                }
                m_ItemsList.Remove(item);
                SetItemsBg();
            }));

        }

        /// <summary>
        ///  添加子项方法
        /// </summary>
        /// <param name="oItem">被添加的传输任务列表项</param>
        public void AddItem(TransportItem oItem)
        {
            // Panel and list are appended together, so a row's list index follows the order in
            // which rows were added.
            stpLoadItem.Children.Add(oItem);
            m_ItemsList.Add(oItem);
            SetItemsBg();
        }

        /// <summary>
        /// 设置传输任务列表的背景
        /// </summary>
        private void SetItemsBg()
        {
            // Odd indexes get the tinted brush and even ones white, so rows 0, 1 and 2 are white,
            // tinted and white. A deletion shifts later rows, which is why every row is repainted.
            for (int i = 0; i < m_ItemsList.Count; i++)
            {
                if (i % 2 > 0)
                {
                    m_ItemsList[i].gridResourcesItemBg.Background =
                        (Brush)(new BrushConverter()).ConvertFrom("#F2FBFBFB");
                }
                else
                {
                    m_ItemsList[i].gridResourcesItemBg.Background = Brushes.White;
                }
            }
        }

        /// <summary>
        ///  返回按钮响应方法
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件参数</param>
        private void btnMyRes_Click(object sender, RoutedEventArgs e)
        {
            MyResourcesMainView.GetInstance().ReturnMyResourceView();
        }

        /// <summary>
        ///  UserControl载入响应方法
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件参数</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the placeholder's visibility once the view has loaded.
            Init();
        }
    }
}
