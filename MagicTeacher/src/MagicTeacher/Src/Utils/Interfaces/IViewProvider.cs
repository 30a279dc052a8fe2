using System.Windows;

namespace MagicTeacher.Src.Utils.Interfaces
{
    /// <summary>
    /// A main-window tab that shows one book and unit.
    /// </summary>
    public interface IViewProvider
    {
        void SetBook(string sBookID);
        void SetUnit(string sUnitID);
        UIElement GetUI();
    }
}
