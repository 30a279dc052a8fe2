/*
 * Records one courseware together with its book and chapter, and orders such records by book id
 * and then by the courseware's orderID.
 */
using System;

public class CollectionItemInfo : IComparable
{
    public string bookName { get; private set; }
    public string bookeID { get; private set; }
    public string chapterName { get; private set; }
    public int capterIndex { get; private set; }
    public CoursewareBean subBookInfo { get; private set; }
    public BookInfo bookInfo { get; private set; }

    public CollectionItemInfo(BookInfo oBookInfo, int nCapterIndex, CoursewareBean oSubBookInfo)
    {
        this.bookName = oBookInfo.bookName;
        this.bookeID = oBookInfo.bookId;
        this.capterIndex = nCapterIndex;
        // Throws if nCapterIndex is outside the book's chapter list; the name is copied at
        // construction.
        this.chapterName = oBookInfo.GetCapterNames()[nCapterIndex];
        this.subBookInfo = oSubBookInfo;
        this.bookInfo = oBookInfo;
    }

    public int CompareTo(object otherItem)
    {
        int nReturnValue = 0;

        // Anything that is not a CollectionItemInfo, including null, compares as equal.
        if (otherItem is CollectionItemInfo)
        {
            CollectionItemInfo oCollectionItemInfo = otherItem as CollectionItemInfo;

            nReturnValue = BookInfoHelper.CompareBookID(this.bookeID, oCollectionItemInfo.bookeID);

            // 如果两个课本一样
            if (nReturnValue == 0)
            {
                nReturnValue = this.subBookInfo.orderID.CompareTo(oCollectionItemInfo.subBookInfo.orderID);
            }
        }

        return nReturnValue;
    }
}
