/*
 * Shows one book's search hits for a single result type. BindingData looks up the book by id,
 * shows its name, then casts the payload to List<object> and builds one widget per element based
 * on the type. Courseware and microlecture widgets go into lstItem, while saved-resource and PPT
 * widgets go into lstContent. The Grid given at construction is handed only to microlecture items.
 */
using BraneTor;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MagicTeacher.Views.Other.Search
{
    /// <summary>
    /// SearchResultItem.xaml 的交互逻辑
    /// </summary>
    public partial class SearchResultItem : UserControl
    {
        private Grid m_ViewContent = null;

        public SearchResultItem()
        {
            InitializeComponent();
        }

        public SearchResultItem(Grid oUI)
            : this()
        {
            this.m_ViewContent = oUI;
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="nType"></param>
        /// <param name="sBookId"></param>
        /// <param name="obj"></param>
        public void BindingData(ResultType nType, string sBookId, object obj)
        {
            // An unknown book id binds nothing, so the heading and both lists keep their XAML
            // defaults.
            BookInfo oBooks = BookMessage.Instance.GetBookInfo(sBookId);
            if (oBooks != null)
            {
                tbGrade.Text = oBooks.bookName;
                tbGrade.Margin = new Thickness(0, 5, 0, 0);
                switch (nType)
                {
                    case ResultType.Courseware:
                        // The payload must be a List<object> whose elements are all
                        // CoursewareBean; any other element type throws InvalidCastException
                        // during the cast.
                        List<object> arrCourseware = (List<object>)obj;
                        for (int i = 0; i < arrCourseware.Count; ++i)
                        {
                            CoursewareBean oCourseware = (CoursewareBean)arrCourseware[i];
                            Views.Widgets.CoursewareItem item = new Views.Widgets.CoursewareItem(true, oBooks);
                            item.Margin = new Thickness(0, 0, 40, 29);
                            item.BindingData(oCourseware);
                            lstItem.Items.Add(item);
                        }
                        break;
                    case ResultType.Microlecture:
                        List<object> arrMicrolecture = (List<object>)obj;
                        for (int i = 0; i < arrMicrolecture.Count; ++i)
                        {
                            MagicTeacher.Microlecture.MicrolectureBean oMicrolecture = (MagicTeacher.Microlecture.MicrolectureBean)arrMicrolecture[i];
                            Views.Microlecture.MicrolectureItem itemMicrolecture = new Views.Microlecture.MicrolectureItem();
                            itemMicrolecture.Margin = new Thickness(5, 18, 11, 0);
                            // Microlecture items get the host Grid, which is null when this item
                            // was built with the parameterless constructor.
                            itemMicrolecture.parentGrid = m_ViewContent;
                            itemMicrolecture.InitData(oMicrolecture,false);
                            lstItem.Items.Add(itemMicrolecture);
                        }
                        break;
                    case ResultType.MyResource:
                        //我保存的资源
                        List<object> arrMyResource = (List<object>)obj;
                        for (int i = 0; i < arrMyResource.Count; ++i)
                        {
                            MagicTeacher.MyResources.MyResourcesBean oResource = (MagicTeacher.MyResources.MyResourcesBean)arrMyResource[i];
                            Views.MyResources.ResourcesItem itemResources = new Views.MyResources.ResourcesItem();
                            itemResources.Margin = new Thickness(5, 18, 11, 0);
                            itemResources.InitData(oResource);
                            this.lstContent.Children.Add(itemResources);
                        }
                        break;
                    case ResultType.PPT:
                        List<object> arrPPT = (List<object>)obj;
                        for (int i = 0; i < arrPPT.Count; ++i)
                        {
                            CompanionPPT.CompanionPptBean oResource = (CompanionPPT.CompanionPptBean)arrPPT[i];
                            Views.PPT.PPTItem itemResources = new Views.PPT.PPTItem();
                            itemResources.Margin = new Thickness(5, 0, 5, 0);
                            // PPT items also receive the book name along with the bean.
                            itemResources.InitData(oResource, oBooks.bookName);
                            this.lstContent.Children.Add(itemResources);
                        }
                        break;
                    // Any other result type shows only the book name, with both lists left empty.
                    default:
                        break;
                }
            }
        }
    }
}
