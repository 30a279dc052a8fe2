using System.Collections.Generic;
using System.Windows.Ink;

namespace MagicTeacher.Src.Business.Other.Tools
{
    /// <summary>
    /// Undo list of one stroke collection. Items carrying the same operateCount belong to one press
    /// and are undone together.
    /// </summary>
    public class CommandStack
    {
        private Stack<CommandItem> m_UndoStack = new Stack<CommandItem>();
        private Stack<int> m_OperateStack = new Stack<int>();

        public CommandStack(StrokeCollection strokes)
        {
            this.strokes = strokes;
        }

        public StrokeCollection strokes { get; private set; }

        public int operateCount { get; set; }

        /// <summary>
        /// Set while Undo replays items, so the stroke changes it causes are not recorded again.
        /// </summary>
        public bool isUndoing { get; private set; }

        public bool CanUndo
        {
            get { return m_UndoStack.Count > 0; }
        }

        public void Enqueue(CommandItem item)
        {
            if (isUndoing)
                return;
            if (m_UndoStack.Count > 0 && m_UndoStack.Peek().Merge(item))
                return;
            m_UndoStack.Push(item);
            m_OperateStack.Push(operateCount);
        }

        /// <summary>
        /// Undoes every item of the last press.
        /// </summary>
        public void Undo()
        {
            int nOperate = m_OperateStack.Peek();
            isUndoing = true;
            while (m_UndoStack.Count > 0 && m_OperateStack.Peek() == nOperate)
            {
                m_OperateStack.Pop();
                m_UndoStack.Pop().Undo();
            }
            isUndoing = false;
        }

        public void Clear()
        {
            m_UndoStack.Clear();
            m_OperateStack.Clear();
        }
    }

    /// <summary>
    /// Strokes added or removed by one change of the ink canvas.
    /// </summary>
    public class StrokesAddedOrRemovedCI : CommandItem
    {
        private System.Windows.Controls.InkCanvasEditingMode m_EditingMode;
        private StrokeCollection m_Added;
        private StrokeCollection m_Removed;
        private int m_OperateCount;

        public StrokesAddedOrRemovedCI(CommandStack commandStack, System.Windows.Controls.InkCanvasEditingMode editingMode, StrokeCollection added, StrokeCollection removed, int operateCount)
            : base(commandStack)
        {
            m_EditingMode = editingMode;
            m_Added = added;
            m_Removed = removed;
            m_OperateCount = operateCount;
        }

        /// <summary>
        /// An eraser pass of one press is folded into a single item.
        /// </summary>
        public override bool Merge(CommandItem newitem)
        {
            StrokesAddedOrRemovedCI item = newitem as StrokesAddedOrRemovedCI;
            if (item == null || item.m_OperateCount != m_OperateCount || item.m_EditingMode != m_EditingMode || m_EditingMode == System.Windows.Controls.InkCanvasEditingMode.Ink)
                return false;
            foreach (Stroke s in item.m_Added)
                m_Added.Add(s);
            foreach (Stroke s in item.m_Removed)
            {
                if (m_Added.Contains(s))
                    m_Added.Remove(s);
                else
                    m_Removed.Add(s);
            }
            return true;
        }

        public override void Redo()
        {
            _commandStack.strokes.Add(m_Added);
            _commandStack.strokes.Remove(m_Removed);
        }

        public override void Undo()
        {
            _commandStack.strokes.Add(m_Removed);
            _commandStack.strokes.Remove(m_Added);
        }
    }
}
