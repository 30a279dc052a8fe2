/*
 * Describes one chapter of a companion PPT book and holds the PPT beans that belong to it.
 */
using System.Collections.Generic;

namespace MagicTeacher.CompanionPPT
{
    public class CompanionPptChapterBean
    {
        /// <summary>
        /// 唯一标识
        /// </summary>
        public int id { get; private set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; private set; }

        /// <summary>
        /// 所属书籍
        /// </summary>
        public CompanionPptBookBean book { get; private set; }

        /// <summary>
        /// 配套ppt
        /// </summary>
        public List<CompanionPptBean> pptBeans { get; private set; }

        public CompanionPptChapterBean(CompanionPptBookBean oBook, int nId, string sName)
        {
            this.id = nId;
            this.name = sName;
            this.pptBeans = new List<CompanionPptBean>();
            this.book = oBook;
            // Registering with the book here means that creating a chapter is enough to attach it.
            // oBook must not be null.
            oBook.AddChapter(this);
        }

        public void Add(CompanionPptBean oBean)
        {
            // Skips a bean already in the list. Beans are compared by reference, because
            // CompanionPptBean does not override Equals.
            if (!this.pptBeans.Contains(oBean))
            {
                this.pptBeans.Add(oBean);
            }
        }
    }
}
