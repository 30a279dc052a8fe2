namespace MagicTeacher.Src.Business.Collection
{
    /// <summary>
    /// Type keys of the collection store; the name is the key.
    /// </summary>
    public enum CollectionType
    {
        course
    }
}
