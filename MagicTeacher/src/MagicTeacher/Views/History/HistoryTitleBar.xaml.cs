using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.History
{
    /// <summary>
    /// HistoryTitleBar.xaml 的交互逻辑
    /// </summary>
    public partial class HistoryTitleBar : UserControl
    {
        /// <summary>
        /// 整个view
        /// </summary>
        public HistoryMainView m_HistoryView;
        /// <summary>
        /// 返回
        /// </summary>
        public DoHistoryReturn OnReturn;
        /// <summary>
        /// 按钮点击
        /// </summary>
        public DoCheckBtn OnHistoryCheck;

        public HistoryTitleBar()
        {
            InitializeComponent();
            PublisherVersionInit();
        }

        private void btnReturn_Click(object sender,RoutedEventArgs e)
        {
            if (OnReturn!=null)
            {
                OnReturn();
            }
        }

        /// <summary>
        /// Default and AldaDexTORRAVIO show both the micro-course and courseware tabs. PEP and
        /// AldaDexPEP hide only the micro-course tab, so btnPPT keeps its XAML visibility. Any
        /// other publisher type leaves both tabs as declared.
        /// </summary>
        private void PublisherVersionInit()
        {
            if (ChangeToServerUrl.PublisherType == PublisherTypeEnum.Default || ChangeToServerUrl.PublisherType == PublisherTypeEnum.AldaDexTORRAVIO)
            {
                btnMicroCourse.Visibility = Visibility.Visible;// 提供微课
                btnPPT.Visibility = Visibility.Visible;//提供课件
            }
            else if (ChangeToServerUrl.PublisherType == PublisherTypeEnum.PEP || ChangeToServerUrl.PublisherType == PublisherTypeEnum.AldaDexPEP)
            {
                btnMicroCourse.Visibility = Visibility.Collapsed;// 提供微课
            }
        }

        private void RadioBtn_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton oBtn = sender as RadioButton;
            if (OnHistoryCheck!=null)
            {
                // The checked tab's Tag goes to the listener as the category key. Nothing is
                // raised while OnHistoryCheck is unset.
                OnHistoryCheck(oBtn.Tag);
            }
        }
    }
}
