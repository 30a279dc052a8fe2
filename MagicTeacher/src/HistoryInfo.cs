/// <summary>
/// Records a viewed courseware with its book, chapter name and time; the chapter index is looked up
/// by name in the book and is -1 when the name is not found, and a null time becomes the current
/// local time.
/// </summary>
public class HistoryInfo
{
    private HistoryDateTime m_HistoryDateTime;
    public BookInfo bookInfo { get; private set; }
    public string capterName { get; private set; }
    public CoursewareBean subBookInfo { get; private set; }
    public int capterIndex { get; private set; }

    public HistoryDateTime historyDateTime
    {
        get { return m_HistoryDateTime; }
        private set { m_HistoryDateTime = value; }
    }


    public HistoryInfo(BookInfo oBookInfo, string sCapterName, CoursewareBean oSubBookInfo, HistoryDateTime oHistoryDateTime = null)
    {
        this.bookInfo = oBookInfo;
        this.capterName = sCapterName;
        this.subBookInfo = oSubBookInfo;
        this.capterIndex = oBookInfo.GetChapterIndex(sCapterName);

        if (oHistoryDateTime != null)
        {
            this.m_HistoryDateTime = oHistoryDateTime;
        }
        else
        {
            this.m_HistoryDateTime = new HistoryDateTime();
        }
    }
}
