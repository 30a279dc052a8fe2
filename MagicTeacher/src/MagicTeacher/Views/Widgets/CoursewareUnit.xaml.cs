/*
 * A titled group of courseware cards. BindingData sets the unit title and, for each bean in the
 * unit's list, creates a CoursewareItem that is not main content and shares this unit's BookInfo.
 * It subscribes to the item, binds it and appends it to lstItem. Clicks from any child come out
 * through CourewareItemClick, so a parent listens once per unit rather than once per item.
 */
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.Widgets
{
    /// <summary>
    /// Callback type carrying the bean of the clicked child item.
    /// </summary>
    public delegate void CoursewareUnitDelegate(CoursewareBean oCoursewareBean);
    /// <summary>
    /// 课件集合
    /// </summary>
    public partial class CoursewareUnit : UserControl
    {
        public event CoursewareUnitDelegate CourewareItemClick;
        #region 成员变量
        /// <summary>
        /// Passed to every child item; they need its bookId for the lock check, history and
        /// navigation.
        /// </summary>
        private BookInfo m_BookInfo;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public CoursewareUnit(BookInfo oBookInfo)
        {
            InitializeComponent();
            m_BookInfo = oBookInfo;
        }
        #endregion

        #region 属性
        /// <summary>
        /// 每个课件集合中的名字
        /// </summary>
        public string unitID { get; set; }
        #endregion

        #region 根据数据添加显示内容
        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="oCoursewareUnitBean"></param>
        public void BindingData(CoursewareUnitBean oCoursewareUnitBean)
        {
            //设置课件集合标题
            this.tbUnit.Text = oCoursewareUnitBean.unitName;

            // An empty list leaves only the title. Calling BindingData again appends more items to
            // those already in lstItem.
            for (int i = 0; i < oCoursewareUnitBean.coursewareBeanList.Count; i++)
            {
                CoursewareBean oCoursewareBean = oCoursewareUnitBean.coursewareBeanList[i];
                // false makes each child raise OnCourewareItemClick instead of navigating by
                // itself.
                CoursewareItem oCoursewareItem = new CoursewareItem(false, m_BookInfo);
                oCoursewareItem.Margin = new Thickness(21, 15, 0, 5);
                // Subscribing before BindingData is only an ordering choice; no click can arrive
                // until the item is shown.
                oCoursewareItem.OnCourewareItemClick += new CourewareItemDelegate(DoCourewareItemClick); //加入点击回调
                oCoursewareItem.BindingData(oCoursewareBean);
                this.lstItem.Items.Add(oCoursewareItem);
            }
        }
        #endregion

        #region 私有函数
        /// <summary>
        /// Does nothing when the unit has no subscriber.
        /// </summary>
        void DoCourewareItemClick(CoursewareBean oCoursewareBean)
        {
            if (CourewareItemClick != null)
            {
                CourewareItemClick(oCoursewareBean);
            }
        }
        #endregion
    }
}
