/*
 * Modal dialog that confirms clearing the courseware cache. Confirm clears the cache, notifies
 * OnSettingCacheSuccess subscribers, shows a brief prompt, logs an analytics event and closes.
 * Cancel logs and closes, and the close button only closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher
{
    /// <summary>
    /// 清理缓存窗口
    /// </summary>
    public partial class SettingCache : Window
    {
        public SettingCache()
        {
            InitializeComponent();
        }
        #region Events
        public delegate void SettingCacheSuccess();
        /// <summary>
        /// Raised from ClearCache right after the cache is wiped; SettingView uses it to recompute
        /// the cache size it displays.
        /// </summary>
        public event SettingCacheSuccess OnSettingCacheSuccess;
        #endregion
        #region Private Methods
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

            GoogleAnalytics.Instance.LogEventBatch("PC2.1_设置-清除缓存-取消");
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The cache is cleared and subscribers are notified while the window is still open, so
            // the owner refreshes before the prompt appears and Close runs last.
            this.ClearCache();

            BraneTor.PromptingUser.Instance.ShowImageLine("缓存已清空", 3);

            GoogleAnalytics.Instance.LogEventBatch("PC2.1_设置-清除缓存-确认清空");

            this.Close();
        }

        private void ClearCache()
        {
            CoursewareCache.ClearCoursewareCache();

            if (this.OnSettingCacheSuccess != null)
            {
                this.OnSettingCacheSuccess();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
