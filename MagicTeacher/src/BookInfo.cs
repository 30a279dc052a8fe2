/*
 * Holds one textbook's contents as parallel per-chapter lists (name, courseware count, unit
 * object) and one flat courseware list, and answers lookups over them. Chapters are appended
 * through SetCapterMsg, while the flat list is the object GetCoursewareBeanList hands out. Chapter
 * boundaries in the flat list come from running sums of the per-chapter counts, so
 * GetCapterCoursewareIndex, both GetChapterName overloads and GetCoursewareInfo depend on those
 * counts matching the flat list's layout.
 */
using System;
using System.Collections.Generic;

public class BookInfo
{
    public string bookName { get; private set; } //课本名称
    public string bookId { get; private set; } // 课本Id
    public string timestamp { get; private set; } // 更新时间戳
    /// <summary>
    /// Index i of this list, m_UnitCWCount and m_UnitBean describe the same chapter; SetCapterMsg
    /// keeps the three the same length.
    /// </summary>
    private List<string> m_CapterNames;          //章节名
    private List<int> m_UnitCWCount;       //课件个数
    /// <summary>
    /// Lookups treat chapter k as the slice GetCapterCoursewareIndex(k) of this list;
    /// GetCoursewareBeanList returns this same list object.
    /// </summary>
    private List<CoursewareBean> m_SubBookInfo; //课件信息
    private List<CoursewareUnitBean> m_UnitBean;
    private List<string> m_UnitIds;

    public List<CoursewareBean> GetCoursewareBeanList()
    {
        return m_SubBookInfo;
    }

    public List<CoursewareUnitBean> GetUnitBean()
    {
        return m_UnitBean;
    }

    public List<int> GetCapterCWCount()
    {
        return m_UnitCWCount;
    }

    public List<string> GetCapterNames()
    {
        return m_CapterNames;
    }

    /// <summary>
    /// Built from m_UnitBean on the first call and returned as is afterwards, so it holds the
    /// chapters present at that moment.
    /// </summary>
    public List<string> GetUnitIds()
    {
        if (m_UnitIds == null)
        {
            m_UnitIds = new List<string>();

            for (int i = 0; i < m_UnitBean.Count; i++)
            {
                m_UnitIds.Add(m_UnitBean[i].unitId);
            }
        }

        return m_UnitIds;
    }

    public void SetCapterMsg(string sCapterName, int nCWCount, CoursewareUnitBean oCoursewareUnitBean)
    {
        m_CapterNames.Add(sCapterName);
        m_UnitCWCount.Add(nCWCount);
        m_UnitBean.Add(oCoursewareUnitBean);
    }

    // 传入章节序号, 返回 一个大小为2的数组, 下表0和1的data是此章节开始和结尾的课件序号
    public int[] GetCapterCoursewareIndex(int n_ChapterIndex)
    {
        // Start is the sum of counts before the chapter and end the sum through it, giving a
        // start-inclusive, end-exclusive range. Counts [3,2,4], chapter 1: sum 3+2=5, sumtemp 3,
        // result [3,5]. Index -1 skips the loop and gives [0,0]; an index past the last chapter
        // throws.
        int[] data = new int[2];

        int sum = 0;
        int sumtemp = 0;
        for (int i = 0; i < n_ChapterIndex + 1; i++)
        {
            sum += m_UnitCWCount[i];

            if (i > 0)
            {
                sumtemp += m_UnitCWCount[i - 1];
            }
        }

        data[0] = sumtemp;
        data[1] = sum;

        return data;
    }

    /// <summary>
    /// Takes the first courseware whose realID matches, then the first chapter whose running count
    /// exceeds its flat position. Counts [3,2,4], position 4: sums 3, then 5 &gt; 4, so chapter 1.
    /// No match, or a position beyond the summed counts, gives index -1 and null.
    /// </summary>
    public string GetChapterName(string sceneId, out int index)
    {
        for (int i = 0; i < m_SubBookInfo.Count; ++i)
        {
            if (m_SubBookInfo[i].realID == sceneId)
            {
                int sum = 0;
                for (int j = 0; j < m_UnitCWCount.Count; ++j)
                {
                    sum += m_UnitCWCount[j];
                    if (sum > i)
                    {
                        index = j;
                        return m_CapterNames[j];
                    }
                }
            }
        }

        index = -1;
        return null;
    }

    public string GetChapterID(string sceneId)
    {
        int index = -1;

        // Only the out index is used; the returned name is discarded.
        GetChapterName(sceneId, out index);

        if (index != -1)
        {
            return m_UnitBean[index].unitId;
        }

        return null;
    }

    public string GetChapterName(string sceneId)
    {
        for (int i = 0; i < m_SubBookInfo.Count; ++i)
        {
            if (m_SubBookInfo[i].realID == sceneId)
            {
                int sum = 0;
                for (int j = 0; j < m_UnitCWCount.Count; ++j)
                {
                    sum += m_UnitCWCount[j];
                    if (sum > i)
                    {
                        return m_CapterNames[j];
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// There is no break, so when names repeat the last matching index wins; -1 when none matches.
    /// </summary>
    public int GetChapterIndex(string sCapterName)
    {
        int index = -1;

        for (int i = 0; i < m_CapterNames.Count; i++)
        {
            if (sCapterName == m_CapterNames[i])
            {
                index = i;
            }
        }

        return index;
    }


    // 返回课件
    public CoursewareBean GetCoursewareBean(string sCoursewareId)
    {
        for (int i = 0; i < m_SubBookInfo.Count; ++i)
        {
            if (m_SubBookInfo[i].realID.Equals(sCoursewareId))
            {
                return m_SubBookInfo[i];
            }
        }

        return null;
    }


    // 返回课件
    public CoursewareBean GetCoursewareInfo(string sChapterName, string sCoursewareId)
    {
        // An unknown name gives -1, which GetCapterCoursewareIndex turns into the empty range
        // [0,0], so the result is null.
        int nChapterIndex = GetChapterIndex(sChapterName);
        return GetCoursewareInfo(nChapterIndex, sCoursewareId);
    }


    // 返回课件
    public CoursewareBean GetCoursewareInfo(int nChapterIndex, string sCoursewareId)
    {
        int[] index = GetCapterCoursewareIndex(nChapterIndex);

        for (int i = index[0]; i < index[1]; ++i)
        {
            if (m_SubBookInfo[i].realID == sCoursewareId)
            {
                return m_SubBookInfo[i];
            }
        }
        return null;
    }


    // 返回课件列表
    public List<CoursewareBean> GetCoureswareInfos(string sPage)
    {
        List<CoursewareBean> oTempList = new List<CoursewareBean>();
        for (int i = 0; i < m_SubBookInfo.Count; ++i)
        {
            // Contains is only a prefilter: page "12" contains "1", so the value is then compared
            // as a whole number.
            if (m_SubBookInfo[i].page.Contains(sPage))
            {
                // sPage is parsed only once some page text contains it, so a non-numeric sPage
                // throws only in that case.
                int nPage = int.Parse(sPage);
                int nRel = 0;
                if (int.TryParse(m_SubBookInfo[i].page, out nRel))
                {
                    if (nPage == nRel)
                    {
                        oTempList.Add(m_SubBookInfo[i]);
                    }
                }
                else
                {
                    LogHelper.Log(m_SubBookInfo[i].page);

                    // Several pages are split on the full-width comma, or on the ASCII comma when
                    // one is present; "12,13" with sPage "13" splits to 12 and 13 and matches.
                    string[] pages = m_SubBookInfo[i].page.Split('，');
                    if (m_SubBookInfo[i].page.Contains(","))
                    {
                        pages = m_SubBookInfo[i].page.Split(',');
                    }

                    bool isp = false;
                    for (int j = 0; j < pages.Length; j++)
                    {
                        int nnRel = 0;
                        if (int.TryParse(pages[j], out nnRel) && nPage == nnRel)
                        {
                            isp = true;
                        }
                    }

                    if (isp)
                    {
                        oTempList.Add(m_SubBookInfo[i]);
                    }
                }
            }
        }

        return oTempList;
    }

    /// <summary>
    /// Sums the per-chapter counts rather than counting the flat list.
    /// </summary>
    public int GetThisBookCoursewareNums()
    {
        int count = 0;
        for (int i = 0; i < m_UnitCWCount.Count; i++)
        {
            count += m_UnitCWCount[i];
        }

        return count;
    }

    /// <summary>
    /// Creates every list except m_UnitIds, which GetUnitIds builds on demand.
    /// </summary>
    public BookInfo(string sBookName, string sBookId, string sTimestamp)
    {
        bookName = sBookName;
        bookId = sBookId;
        timestamp = sTimestamp;

        m_CapterNames = new List<string>();
        m_UnitCWCount = new List<int>();
        m_SubBookInfo = new List<CoursewareBean>();
        m_UnitBean = new List<CoursewareUnitBean>();
    }
}
