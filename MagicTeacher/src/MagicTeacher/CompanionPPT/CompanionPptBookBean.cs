/*
 * Describes one book of companion PPTs, identified by its grade, subject and edition code, and
 * collects its chapters.
 */
using System.Collections.Generic;

namespace MagicTeacher.CompanionPPT
{
    public class CompanionPptBookBean
    {
        /// <summary>
        /// 书对应的唯一id
        /// </summary>
        public int pubId { get; private set; }

        /// <summary>
        /// 是否有效
        /// </summary>
        public bool isValid { get; private set; }

        /// <summary>
        /// 年级学科版本
        /// </summary>
        public string bookId { get; private set; }

        /// <summary>
        /// 年级学科版本名称
        /// </summary>
        public string bookName { get; private set; }

        /// <summary>
        /// 请求路径
        /// </summary>
        public string url { get; private set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string timestamp { get; set; }

        /// <summary>
        /// 单元
        /// </summary>
        public List<CompanionPptChapterBean> chapterBeans { get; private set; }

        /// <summary>
        /// chapterBeans starts empty. It is filled by the CompanionPptChapterBean constructor,
        /// which calls AddChapter.
        /// </summary>
        public CompanionPptBookBean(int nPubId, bool bValid, string sId, string sName, string sUrl)
        {
            this.bookId = sId;
            this.bookName = sName;
            this.url = sUrl;
            this.pubId = nPubId;
            this.isValid = bValid;
            this.chapterBeans = new List<CompanionPptChapterBean>();
        }

        /// <summary>
        /// Appends without a duplicate check, unlike CompanionPptChapterBean.Add, so the same
        /// chapter appears twice if it is added twice.
        /// </summary>
        public void AddChapter(CompanionPptChapterBean oChapter)
        {
            this.chapterBeans.Add(oChapter);
        }
    }
}
