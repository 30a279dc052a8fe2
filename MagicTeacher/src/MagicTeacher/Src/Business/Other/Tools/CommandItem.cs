/*
 * Abstract base for undo/redo entries. Each keeps the CommandStack it was built with, and
 * subclasses supply Redo, Undo and Merge.
 */
namespace MagicTeacher.Src.Business.Other.Tools
{
    public abstract class CommandItem
    {
        protected CommandStack _commandStack;

        protected CommandItem(CommandStack commandStack)
        {
            this._commandStack = commandStack;
        }

        public abstract bool Merge(CommandItem newitem);
        public abstract void Redo();
        public abstract void Undo();
    }
}
