namespace MagicTeacher.Views.MyResources
{
    /// <summary>
    /// Called when the user confirms a delete in RemoveResourcesWindow.
    /// </summary>
    public delegate void RemoveResourcesItemDelegate();
}
