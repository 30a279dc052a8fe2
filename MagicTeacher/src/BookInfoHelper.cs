/*
 * Derives an ordering, display labels, a zero-based index and a grade number from hyphen-separated
 * book ID strings. CompareBookID, GetBookIndexFromID and GetGrade parse the second-to-last hyphen
 * segment as an integer grade, and the first two also read the last segment as a volume letter.
 * The two name lookups instead search for fixed "-sx-<grade>-<a|b>" substrings and return null
 * when none matches. The methods share no state and can be called in any order.
 */
using System;
using System.Linq;

/// <summary>
/// 与书本相关的辅助类
/// </summary>
public class BookInfoHelper
{
    /// <summary>
    /// 比较两个书本ID的先后顺序
    /// </summary>
    /// <param name="strThisID"></param>
    /// <param name="strOtherID"></param>
    /// <returns></returns>
    public static int CompareBookID(string strThisID,string strOtherID)
    {
        // The ID needs at least two hyphen segments with a numeric second-to-last one, or indexing
        // or int.Parse throws; for example "x-sx-5-b" splits into ["x","sx","5","b"], giving grade
        // 5 and volume "b".
        string[] arr1 = strThisID.Split('-');
        int index1 = int.Parse(arr1[arr1.Length - 2]);
        string[] arr2 = strOtherID.Split('-');
        int index2 = int.Parse(arr2[arr2.Length - 2]);
        // Grades are compared as integers, so grade 10 sorts after grade 9 rather than before it
        // as text would.
        int result = index1.CompareTo(index2);
        if (result == 0)
        {
            // Only when the grades are equal does the last segment decide, through a
            // culture-sensitive string comparison, so "a" comes before "b"; a negative result
            // means strThisID sorts first.
            string type1 = arr1[arr1.Length - 1];
            string type2 = arr2[arr2.Length - 1];
            result = type1.CompareTo(type2);
        }
        return result;
    }

    /// <summary>
    /// 获得书本名字通过书本ID
    /// </summary>
    /// <param name="strBookID">书本ID</param>
    /// <returns></returns>
    public static string GetBookName(string strBookID)
    {
        // Each branch is a substring test checked in order, so the first pattern found in the ID
        // decides the full grade-and-volume label.
        if (strBookID.Contains("-sx-6-b"))
        {
            return "六年级下册";
        }
        else if (strBookID.Contains("-sx-6-a"))
        {
            return "六年级上册";
        }
        else if (strBookID.Contains("-sx-5-b"))
        {
            return "五年级下册";
        }
        else if (strBookID.Contains("-sx-5-a"))
        {
            return "五年级上册";
        }
        else if (strBookID.Contains("-sx-4-a"))
        {
            return "四年级上册";
        }
        else if (strBookID.Contains("-sx-4-b"))
        {
            return "四年级下册";
        }
        else if (strBookID.Contains("-sx-3-a"))
        {
            return "三年级上册";
        }
        else if (strBookID.Contains("-sx-3-b"))
        {
            return "三年级下册";
        }
        else if (strBookID.Contains("-sx-2-a"))
        {
            return "二年级上册";
        }
        else if (strBookID.Contains("-sx-2-b"))
        {
            return "二年级下册";
        }
        else if (strBookID.Contains("-sx-1-a"))
        {
            return "一年级上册";
        }
        else if (strBookID.Contains("-sx-1-b"))
        {
            return "一年级下册";
        }
        // Null when no pattern occurs in the ID, so callers must handle a missing name.
        return null;
    }
    /// <summary>
    /// 获得书本名字通过书本ID
    /// </summary>
    /// <param name="strBookID">书本ID</param>
    /// <returns></returns>
    public static string GetBookBuidName(string strBookID)
    {
        // Same patterns as GetBookName, but each returns a short two-character label instead of
        // the full name.
        if (strBookID.Contains("-sx-6-a"))
        {
            return "六上";
        }
        else if (strBookID.Contains("-sx-6-b"))
        {
            return "六下";
        }
        else if (strBookID.Contains("-sx-5-a"))
        {
            return "五上";
        }
        else if (strBookID.Contains("-sx-5-b"))
        {
            return "五下";
        }
        else if (strBookID.Contains("-sx-4-a"))
        {
            return "四上";
        }
        else if (strBookID.Contains("-sx-4-b"))
        {
            return "四下";
        }
        else if (strBookID.Contains("-sx-3-a"))
        {
            return "三上";
        }
        else if (strBookID.Contains("-sx-3-b"))
        {
            return "三下";
        }
        else if (strBookID.Contains("-sx-2-a"))
        {
            return "二上";
        }
        else if (strBookID.Contains("-sx-2-b"))
        {
            return "二下";
        }
        else if (strBookID.Contains("-sx-1-a"))
        {
            return "一上";
        }
        else if (strBookID.Contains("-sx-1-b"))
        {
            return "一下";
        }
        return null;
    }

   /// <summary>
   /// 获得书本索引根据ID
   /// </summary>
   /// <param name="strBookID"></param>
   /// <returns></returns>
    public static int GetBookIndexFromID(string strBookID)
    {
        // An ID with no hyphen is not parsed at all and maps to index 0.
        if (!strBookID.Contains("-"))
        {
            return 0;
        }
        string[] strArray = strBookID.Split('-');
        int iGradeIndx = int.Parse(strArray[strArray.Length - 2]);
        // Each grade holds two volumes, so the index is (grade - 1) * 2 plus 1 for volume "b";
        // grade 3 gives 4 for "a" and 5 for "b".
        int iLastIndex = (iGradeIndx - 1) * 2;
        if (strArray[strArray.Length - 1].Equals("a"))
        {
            return iLastIndex;
        }
        else if (strArray[strArray.Length - 1].Equals("b"))
        {
            return iLastIndex + 1;
        }
        else
        {
            // Any last segment other than "a" or "b" is treated like volume "a".
            return iLastIndex;
        }
    }
    /// <summary>
    /// 获得年级通过书本ID
    /// </summary>
    /// <param name="strBookID">书本ID</param>
    /// <returns></returns>
    public static int GetGrade(string strBookID)
    {
        // Same parse as CompareBookID, so it throws for an ID without a numeric second-to-last
        // segment.
        string[] strArray = strBookID.Split('-');
        return int.Parse(strArray[strArray.Length - 2]);
    }
}
