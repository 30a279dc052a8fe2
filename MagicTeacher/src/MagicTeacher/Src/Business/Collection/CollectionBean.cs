/*
 * Serializable record of one collected item: its book code, resource id, creation value and
 * status, with the status defaulting to "1".
 */
using System;

namespace MagicTeacher.Src.Business.Collection
{
    [Serializable()]
    class CollectionBean
    {

        public CollectionBean(string sBookCode, string sRedId,string sCreate,string sStatus = "1")
        {
            this.bookCode = sBookCode;
            this.resId = sRedId;
            this.status = sStatus;
            this.create = sCreate;
        }

        /// 目录中View的bookCode
        public string bookCode { get; set; }

        public string status { get; set; }

        /// IDocumentResource的ResourcesId
        public string resId { get; set; }

        public string create { get; set; }
    }
}
