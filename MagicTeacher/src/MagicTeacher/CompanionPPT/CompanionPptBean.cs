/*
 * Describes one companion PPT and links it into its chapter, which in turn belongs to a book.
 */
namespace MagicTeacher.CompanionPPT
{
    public class CompanionPptBean
    {
        /// <summary>
        /// 唯一标识
        /// </summary>
        public int id { get; private set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string title { get; private set; }

        /// <summary>
        /// 请求路径
        /// </summary>
        public string url { get; private set; }

        /// <summary>
        /// 大小
        /// </summary>
        public int sizeInKb { get; private set; }

        /// <summary>
        /// 所属章节
        /// </summary>
        public CompanionPptChapterBean chapter { get; private set; }

        /// <summary>
        /// 章节名称
        /// </summary>
        public string unitName { get { return chapter.name; } }

        /// <summary>
        /// 章节唯一id
        /// </summary>
        public int unitId { get { return chapter.id; } }
        /// <summary>
        /// unitName, unitId and bookId are read through chapter on every access, so they always
        /// reflect the current chapter and book objects.
        /// </summary>
        public string bookId { get { return chapter.book.bookId; } }

        public CompanionPptBean(CompanionPptChapterBean oChapter, int nId, string sTitle, string sUrl, int nSize)
        {
            this.id = nId;
            this.title = sTitle;
            this.url = sUrl;
            this.sizeInKb = nSize;
            this.chapter = oChapter;
            // The new bean registers itself in the chapter's pptBeans list, so oChapter must not
            // be null.
            oChapter.Add(this);
        }
    }
}
