/*
 * Holds a micro-lecture book and the chapters built for it. Each chapter adds itself through
 * AddChapter from its own constructor, so chapterBeans fills in construction order.
 */
namespace MagicTeacher.Microlecture
{
    using System.Collections.Generic;

    public class MicrolectureBookBean
    {
        //书id index
        public string bookId { get; private set; }
        //书名称
        public string bookName { get; private set; }
        // url
        public string url { get; private set; }
        public int pubId { get; private set; }

        public bool isValid { get; private set; }
        /// <summary>
        /// Unlike the other properties, timestamp can be changed after construction.
        /// </summary>
        public string timestamp { get; set; }

        /// <summary>
        /// 微课书籍下包括的章节bean
        /// </summary>
        /// <value>The chapter beans.</value>
        public List<MicrolectureChapterBean> chapterBeans
        {
            get;
            private set;
        }

        public MicrolectureBookBean(string sId, string sName, string sUrl, int nPubId, bool bValid)
        {
            bookId = sId;
            bookName = sName;
            url = sUrl;
            pubId = nPubId;
            isValid = bValid;
            chapterBeans = new List<MicrolectureChapterBean>();
        }

        public void AddChapter(MicrolectureChapterBean oChapter)
        {
            // There is no duplicate check here, unlike the chapter's list of lectures.
            chapterBeans.Add(oChapter);
        }
    }
}
