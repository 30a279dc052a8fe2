/*
 * Delegates for book clicks and courseware selection, plus a notice that data loading has
 * finished.
 */
namespace MagicTeacher.Views.Courseware
{
    public delegate void ClickDelegate(string sBookID);

    public delegate void ClickBookDelegate(string sBookID);

    public delegate void SelectCoursewareDelegate(CoursewareBean oCoursewareBean);
}

namespace MagicTeacher.Views.Widgets
{
    public delegate void EndInitDataHandler();
}
