/*
 * Holds one chapter of a book and the micro-lectures in it. The constructor adds the chapter to
 * its book's list, so the book must exist before its chapters, and lectures come after them.
 */
namespace MagicTeacher.Microlecture
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 微课的章节bean
    /// </summary>
    public class MicrolectureChapterBean
    {
        //章节所属的书籍
        public MicrolectureBookBean book
        {
            get;
            private set;
        }

        //章节id
        public int id { get; private set; }
        //章节名称
        public string name { get; private set; }
        //章节内的微课集合
        public List<MicrolectureBean> microlectureBeans
        {
            get;
            private set;
        }

        public MicrolectureChapterBean(MicrolectureBookBean oBook, int nId, string sName)
        {
            id = nId;
            name = sName;
            microlectureBeans = new List<MicrolectureBean>();

            book = oBook;
            oBook.AddChapter(this);
        }

        public void Add(MicrolectureBean oBean)
        {
            // Contains uses Equals, which MicrolectureBean does not override, so the same lecture
            // object is added once while a separate object with the same id is still added.
            if (!microlectureBeans.Contains(oBean))
            {
                microlectureBeans.Add(oBean);
            }
        }
    }
}
