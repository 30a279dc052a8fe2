namespace MagicTeacher.Src.Business.Collection
{
    /// <summary>
    /// The four list keys of the favourites files; ToString gives the key.
    /// </summary>
    public enum CollectionType
    {
        course,
        microCourse,
        ppt,
        userResources,
    }
}
