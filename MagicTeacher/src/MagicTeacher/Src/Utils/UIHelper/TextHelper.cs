/*
 * Helpers for WPF text display. FindPosition measures prefixes of a string with FormattedText to
 * find how many characters fit in about half of a TextBlock's width. Time2Date reformats a date
 * string and returns the input unchanged on failure. IsSameStr compares two strings with null
 * treated as equal to null.
 */
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;

namespace MagicTeacher.Src.Utils.UIHelper
{
    internal class TextHelper
    {
        /// <summary>
        /// 寻找中间位置
        /// </summary>
        /// <param name="str"></param>
        /// <returns>中间位置</returns>
        public static int FindPosition(string str, Typeface typeface, TextBlock textBlock)
        {
            int left = 0;
            int right = str.Length - 1;
            // 开始二分查找
            while (left <= right)
            {
                // Each candidate is a prefix of mid characters; because right starts at Length -
                // 1, the full string is never measured.
                int mid = (left + right) / 2;
                string temp = str.Substring(0, mid);
                // textblock.ActualWidth 是 textblock 的实际宽度 这里就不在设置 可以设置 textblock.width

                FormattedText formatText = new FormattedText(temp, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection
                    , typeface, textBlock.FontSize, textBlock.Foreground);
                // The limit is half of ActualWidth less 10, with 1 added to the measured width as
                // margin; ActualWidth 210 gives a limit of 100, so a prefix fits when its width is
                // at most 99.
                if (formatText.Width + 1 <= (textBlock.ActualWidth - 10) / 2)
                {
                    left = mid + 1;
                }
                else
                {
                    right = mid - 1;
                }
            }
            // left stays 0 when str is empty (the loop never runs) or when not even the empty
            // prefix fits, which happens when the limit is below 1.
            if (left == 0)
            {
                return -1;
            }

            // left - 1 is the longest prefix length that passed the width test.
            return left - 1;

        }

        public static string Time2Date(string sTime)
        {
            string sRes = sTime;
            try
            {
                // Parsing uses the current culture's date rules.
                sRes = System.Convert.ToDateTime(sTime).ToString("yyyy-MM-dd");
            }
            catch (System.Exception)
            {
                // Text that cannot be parsed is returned exactly as given.
                sRes = sTime;
            }
            return sRes;
        }

        public static bool IsSameStr(string sFirst, string sSecond)
        {
            // Both null gives true, one null gives false, and otherwise Equals does an ordinal,
            // case-sensitive comparison.
            bool bRes = true;
            if (sFirst != null)
            {
                bRes = sFirst.Equals(sSecond);
            }
            else if (sSecond != null)
            {
                bRes = false;
            }
            return bRes;
        }
    }
}
