/*
 * One chapter unit: a name, an id and its own courseware list, which starts empty and grows only
 * through CoursewareBeanAdd.
 */
using System.Collections.Generic;

public class CoursewareUnitBean
{
    public string unitId { get; private set; }
    public string unitName { get; private set; }
    public List<CoursewareBean> coursewareBeanList { get; private set; }

    // 添加一个课件
    public void CoursewareBeanAdd(CoursewareBean oCoursewareBean)
    {
        coursewareBeanList.Add(oCoursewareBean);
    }

    public CoursewareUnitBean(string sUnitName, string sUnitId)
    {
        unitName = sUnitName;
        unitId = sUnitId;
        coursewareBeanList = new List<CoursewareBean>();
    }
}
