/*
 * Holds one micro-lecture's data and links it into a book, chapter and lecture tree. The
 * constructor stores the values and adds the lecture to its chapter, so the chapter must exist
 * first. Unit and book values are not stored; they are read through the chapter each time.
 */
namespace MagicTeacher.Microlecture
{
    /// <summary>
    /// 微课bean
    /// </summary>
    public class MicrolectureBean
    {
        //微课id 
        public int microCourseId { get; private set; }
        //标题 
        public string title { get; private set; }
        //微课描述 
        public string desc { get; private set; }
        //图片地址
        public string imgUrl { get; private set; }
        //视频地址
        public string videoUrl { get; private set; }
        //视频时长
        public string videoDuration { get; private set; }
        public string tipIds { get; private set; }

        //所属章节
        public MicrolectureChapterBean chapter { get; private set; }

        //小单元id和小单元名称
        public string unitName
        {
            get
            {
                return chapter.name;
            }
        }

        public int unitId
        {
            get
            {
                return chapter.id;
            }
        }


        /// <summary>
        /// 书籍id.
        /// </summary>
        /// <returns>The identifier.</returns>
        public string bookId
        {

            get
            {
                // Two hops: the chapter, then the book that chapter was constructed with.
                return chapter.book.bookId;
            }
        }

        public MicrolectureBean(MicrolectureChapterBean oChapter,
        int nId, string sTitle, string sDescrition, string sImgUrl,
        string sVideoUrl, string sDuration, string sTipIds)
        {
            microCourseId = nId;
            title = sTitle;
            desc = sDescrition;
            imgUrl = sImgUrl;
            videoUrl = sVideoUrl;
            videoDuration = sDuration;
            tipIds = sTipIds;

            chapter = oChapter;
            // The chapter's list fills as lectures are constructed, and the chapter's Add skips a
            // lecture object it already holds. A null chapter throws on this line after the fields
            // are already set.
            oChapter.Add(this);
        }

    }
}
