/*
 * Turns a PanelType into its enum name with "PC" replaced by "BSDPC2.1", for use as an analytics
 * string.
 */
using System;
using System.Linq;

public class PanelTypeConversionGAStr
{
  
      /// <summary>
        /// 转换面板名称
        /// </summary>
        /// <param name="oPanelTypeEnum">要转换的枚举</param>
        /// <returns>转换后的字符串</returns>
        public static string Conversion(PanelType oPanelTypeEnum)
        {
            string sValue = oPanelTypeEnum + "";
            if (sValue.Contains("PC"))
                {
                    // Every occurrence is replaced, not only the first.
                    sValue = sValue.Replace("PC", "BSDPC2.1");
                }

            return sValue;
        }
}
