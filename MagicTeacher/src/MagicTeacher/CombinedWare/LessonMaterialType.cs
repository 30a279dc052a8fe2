namespace MagicTeacher.CombinedWare
{
    /// <summary>
    /// The kind of a material in the lesson folder and in a combined courseware ("type" in their JSON).
    /// </summary>
    public enum LessonMaterialType
    {
        CourseWare = 1,
        Microlecture = 2,
        CompanionPPT = 3,
        UserResource = 4
    }

    public delegate void DataChangeHandler();
}
