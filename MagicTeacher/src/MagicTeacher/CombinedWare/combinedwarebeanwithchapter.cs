/*
 * Groups combined wares by chapter and chapters by book, with each chapter pointing back to the
 * book that last took it through AddChapter.
 */
using System.Collections.Generic;
using MagicTeacher.Models.Utils.Beans;

namespace MagicTeacher.CombinedWare
{
    /// <summary>
    /// 章及其下属的综合课件数据模型；
    /// </summary>
    public class CombinedWareChapterBean
    {
        /// <summary>
        /// 章Id，在api操作时是用字符串数据的；
        /// </summary>
        public int id { get; private set; }

        /// <summary>
        /// 章标题;
        /// </summary>
        public string name { get; private set; }

        /// <summary>
        /// 综合课件
        /// </summary>
        public List<CombinedWareBean> combinedWares { get; private set; }

        /// <summary>
        /// 档期数据对应的Book对象
        /// </summary>
        public CombinedWareBookBean book {get; set;}

        /// <summary>
        /// CombinedWareChapterBean的构造函数
        /// </summary>
        /// <param name="nId">id</param>
        /// <param name="sName">标题</param>
        public CombinedWareChapterBean(int nId, string sName)
        {
            id = nId;
            name = sName;

            // The list starts empty and Add appends without checking for duplicates.
            combinedWares = new List<CombinedWareBean>();
        }

        /// <summary>
        /// 给章添加综合课件
        /// </summary>
        /// <param name="oCombinedWare">综合课件</param>
        public void Add(CombinedWareBean oCombinedWare)
        {
            combinedWares.Add(oCombinedWare);
        }

        public void Clear()
        {
            // Each slot is set to null before the list itself is cleared.
            for (int i = 0; i < combinedWares.Count; i++)
            {
                combinedWares[i] = null;
            }
            combinedWares.Clear();
        }
    }

    public class CombinedWareBookBean
    {
        public string id { get; private set; }

        /// <summary>
        /// 教材对应的章
        /// </summary>
        public List<CombinedWareChapterBean> chapters;

        public string maxUpdateTime{get;set;}

        /// <summary>
        /// maxUpdateTime defaults to an all-zero timestamp string when none is given.
        /// </summary>
        public CombinedWareBookBean(string nId, string sMaxUpdateTime = "0000-00-00 00:00:00")
        {
            id = nId;
            maxUpdateTime = sMaxUpdateTime;
            chapters = new List<CombinedWareChapterBean>();
        }

        public void AddChapter(CombinedWareChapterBean oChapter)
        {
            //检查是否已经存在
            int chapterIdx = -1;
            // A chapter with the same id replaces the stored one in its old position, and a new id
            // is appended, so each id appears at most once.
            for (int i = 0; i < chapters.Count; ++i)
            {
                if (chapters[i].id == oChapter.id)
                {
                    chapterIdx = i;
                    break;
                }
            }
            if (chapterIdx != -1)//如果已经存在
            {
                chapters[chapterIdx] = oChapter;//覆盖原来指向内存的引用
            }
            else
            {
                chapters.Add(oChapter);
            }

            // The back reference is set in both cases, so a replaced chapter and a new one both
            // point to this book.
            oChapter.book = this;
        }

        public void Clear()
        {
            //此函数作用是：释放元素引用，并清空内存。防止内存逗留
            for (int i = 0; i < chapters.Count; i++)
            {
                // Each chapter's ware list is cleared before the chapter reference is dropped.
                chapters[i].Clear();
                chapters[i] = null;
            }

            chapters.Clear();
        }

        /// <summary>
        /// 判断是否所有章下都不存在综合课件
        /// </summary>
        /// <returns></returns>
        public bool IsZeroCombinedware()
        {
            bool bIsBlank = true;

            // True when chapters is null, empty, or every chapter has a null or empty ware list;
            // false at the first chapter holding any ware.
            if (chapters != null)
            {
                for (int index = 0; index < chapters.Count; ++index)
                {
                    if (chapters[index].combinedWares != null && chapters[index].combinedWares.Count > 0)
                    {
                        bIsBlank = false;
                        break;
                    }
                }
            }

            return bIsBlank;
        }
    }
}
