/*
 * Shows one book's scan result: the book name as the heading, then one CoursewareItem per
 * courseware, each built with the flag true and the book. BindingData only appends, so calling it
 * twice doubles the entries.
 */
using BraneTor;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace MagicTeacher
{
    /// <summary>
    /// ScanningItem.xaml 的交互逻辑
    /// </summary>
    public partial class ScanningItem : UserControl
    {
        public ScanningItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="oInfo"></param>
        /// <param name="oList"></param>
        public void BindingData(BookInfo oInfo, List<CoursewareBean> oList)
        {
            tbGrade.Text = oInfo.bookName;
            for (int i = 0; i < oList.Count; ++i)
            {
                Views.Widgets.CoursewareItem oItem = new Views.Widgets.CoursewareItem(true, oInfo);
                oItem.BindingData(oList[i]);
                lstItem.Items.Add(oItem);
            }
        }
    }
}
