/*
 * Shows the outcome of a book scan, switching panels by result kind and hosting a single
 * ScanningItem for the matched book and courseware. Both the return button and the rescan button
 * raise the same OnReScanningResult event, so the host cannot tell them apart.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher
{
    /// <summary>
    /// ScanningResult.xaml 的交互逻辑
    /// </summary> 
    public partial class ScanningResult : UserControl
    {
        public delegate void ScanningResultDelegate();

        public event ScanningResultDelegate OnReScanningResult;

        public ScanningResult()
        {
            InitializeComponent();
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_扫描识别结果界面, "", "");
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="oBookInfo"></param>
        /// <param name="arrSubBookInfo"></param>
        public void ScanningBookRes(int nType, BookInfo oBookInfo, List<CoursewareBean> arrSubBookInfo)
        {
            // Kind 0 shows only the no-result panel. Kind 1 shows the recommendations with the
            // not-found note hidden, and kind 2 shows them with the note visible. Any other value
            // leaves the panels unchanged.
            if (nType == 0)
            {
                stpNoResult.Visibility = Visibility.Visible;
                stpRecommend.Visibility = Visibility.Collapsed;
            }
            if (nType == 1)
            {
                stpNoResult.Visibility = Visibility.Collapsed;
                stpRecommend.Visibility = Visibility.Visible;
                stpNoFind.Visibility = Visibility.Hidden;
                BindingData(oBookInfo, arrSubBookInfo);
            }
            if (nType == 2)
            {
                stpNoResult.Visibility = Visibility.Collapsed;
                stpRecommend.Visibility = Visibility.Visible;
                stpNoFind.Visibility = Visibility.Visible;
                BindingData(oBookInfo, arrSubBookInfo);
            }
        }

        private void BindingData(BookInfo oBookInfo, List<CoursewareBean> arrSubBookInfo)
        {
            // Clearing first keeps exactly one ScanningItem when results arrive again.
            stpContent.Children.Clear();
            ScanningItem oItem = new ScanningItem();
            oItem.BindingData(oBookInfo, arrSubBookInfo);
            stpContent.Children.Add(oItem);
        }

        #region 事件
        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            if (OnReScanningResult != null)
                OnReScanningResult();
        }

        /// <summary>
        /// 重新扫描
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRescanning_Click(object sender, RoutedEventArgs e)
        {
            if (OnReScanningResult != null)
                OnReScanningResult();
        }
        #endregion
    }
}
