/*
 * Holds the ink state of each whiteboard and keeps the boards in a list that can be reached by
 * index. BoardImage groups one board's strokes, a stack of stroke collections, a command stack,
 * its images and its board type. BoardImageCntr appends boards in order and exposes a
 * current-index marker, but it never reads, checks or moves that marker itself.
 */
using MagicTeacher.Src.Business.Other.Tools;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Ink;

namespace MagicTeacher.Views.Other.Tools
{
    public class BoardImage
    {
        public BoardImage()
        {
            // Only imgList is created here, and its setter is private, so it is never null;
            // strokes, strokesStack and cmdStack start null and must be assigned by whoever builds
            // the board.
            imgList = new List<System.Windows.Controls.Image>();
            boardType = BoardType.NoneBoard;
        }
        public StrokeCollection strokes { get; set; }
        public Stack<StrokeCollection> strokesStack { get; set; }
        public CommandStack cmdStack { get; set; }
        public List<System.Windows.Controls.Image> imgList { get; private set; }
        public BoardType boardType { get; set; }
    }

    /// <summary>
    /// 白板图片集合
    /// </summary>
    public class BoardImageCntr
    {
        /// <summary>
        /// 白板墨迹集合
        /// </summary>
        private List<BoardImage> m_BoardImages = null;

        public BoardImageCntr()
        {
            // curIndex starts at 0 even while the list is empty, so this[curIndex] throws until a
            // board is added; nothing here keeps it below count.
            curIndex = 0;
            m_BoardImages = new List<BoardImage>();
        }
        public BoardImage this[int index]
        {
            get
            {
                return m_BoardImages[index];
            }
        }

        public void Add(BoardImage oImage)
        {
            m_BoardImages.Add(oImage);
        }

        /// <summary>
        /// 当前显示的图片
        /// </summary>
        public int curIndex { get; set; }

        /// <summary>
        /// 当前图片集合中的图片个数
        /// </summary>
        public int count
        {
            get
            {
                return m_BoardImages.Count;
            }
        }
    }
}
