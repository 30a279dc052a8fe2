/*
 * Lists search results for a query text. It reads the shared SearchResultBean result map, keyed by
 * result type and then book id, and adds one SearchResultItem per book. The optional Grid given at
 * construction is passed on to each item.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.Other.Search
{
    /// <summary>
    /// SearchResult.xaml 的交互逻辑
    /// </summary>
    public partial class SearchResult : UserControl
    {
        public delegate void SearchResultDelegate();

        public event SearchResultDelegate OnReturnClick;

        public SearchResult()
        {
            InitializeComponent();
            GoogleAnalytics.Instance.LeaveAndEnterScreenBatch(PanelType.PC_搜索页面, "", "");

        }

        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private Grid m_ViewContent = null;
        public SearchResult(Grid oUI):this()
        {
            this.m_ViewContent = oUI;
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="sContent"></param>
        public void BindingData(string sContent)
        {
            stpContent.Children.Clear();
            lblTitle.Text = sContent;
            // The lock is held on the shared dictionary while it is enumerated, because a
            // Dictionary changed during foreach throws.
            lock (SearchResultBean.GetInstance().result)
            {
                Dictionary<ResultType, Dictionary<string, object>> result = SearchResultBean.GetInstance().result;
                // Only the outer count is checked, so a type whose inner dictionary is empty hides
                // the no-result panel yet adds no items.
                if (result.Count > 0)
                {
                    stpNoResult.Visibility = Visibility.Collapsed;

                    foreach (ResultType enumType in result.Keys)
                    {
                        Dictionary<string, object> oDic = result[enumType];
                        foreach (string sBookId in oDic.Keys)
                        {
                            SearchResultItem item = new SearchResultItem(this.m_ViewContent);
                            item.BindingData(enumType, sBookId, oDic[sBookId]);
                            stpContent.Children.Add(item);
                        }
                    }
                }
                else
                {
                    stpNoResult.Visibility = Visibility.Visible;
                }
            }
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            if (OnReturnClick != null)
                OnReturnClick();
        }
    }
}
