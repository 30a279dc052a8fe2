/*
 * Stores a timestamp as six separate integer fields, copied from the local clock or given
 * directly; the setters are private, so the value is fixed after construction.
 */
using System;

/// <summary>
/// 历史记录时间
/// </summary>
public class HistoryDateTime
{
    private int m_Year;
    private int m_Month;
    private int m_Day;
    private int m_Hour;
    private int m_Minute;
    private int m_Second;


    public int year
    {
        get { return m_Year; }
        private set { m_Year = value; }
    }

    public int month
    {
        get { return m_Month; }
        private set { m_Month = value; }
    }

    public int day
    {
        get { return m_Day; }
        private set { m_Day = value; }
    }

    public int hour
    {
        get { return m_Hour; }
        private set { m_Hour = value; }
    }


    public int minute
    {
        get { return m_Minute; }
        private set { m_Minute = value; }
    }

    public int second
    {
        get { return m_Second; }
        private set { m_Second = value; }
    }


    /// <summary>
    /// 构造, 默认为当前时间
    /// </summary>
    public HistoryDateTime()
    {
        // DateTime.Now is read once, so all six fields come from the same instant and cannot
        // straddle a second or day boundary.
        DateTime oCurTime = DateTime.Now;

        year = oCurTime.Year;
        month = oCurTime.Month;
        day = oCurTime.Day;
        hour = oCurTime.Hour;
        minute = oCurTime.Minute;
        second = oCurTime.Second;
    }

    /// <summary>
    /// Values are stored as given; nothing checks their ranges.
    /// </summary>
    public HistoryDateTime(int nYear, int nMonth, int nDay, int nHour, int nMinute, int nSecond)
    {
        year = nYear;
        month = nMonth;
        day = nDay;
        hour = nHour;
        minute = nMinute;
        second = nSecond;
    }
}
