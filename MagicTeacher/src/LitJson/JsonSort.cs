using System;
using System.Collections;
using System.Collections.Generic;

namespace LitJson
{
    /// <summary>
    /// Writes a JSON text again with the keys of every object in ordinal order, so that a signature over it does not
    /// depend on the order in which the fields were set.
    /// </summary>
    public static class JsonSort
    {
        public static string SortJson(string sJson)
        {
            return Sort(JsonMapper.ToObject(sJson)).ToJson();
        }

        private static JsonData Sort(JsonData oJD)
        {
            if (oJD == null)
                return null;
            if (oJD.IsArray)
            {
                JsonData oArray = new JsonData();
                oArray.SetJsonType(JsonType.Array);
                for (int i = 0; i < oJD.Count; i++)
                    oArray.Add(Sort(oJD[i]));
                return oArray;
            }
            if (!oJD.IsObject)
                return oJD;
            List<string> oKeys = new List<string>(oJD.Keys);
            oKeys.Sort(StringComparer.Ordinal);
            JsonData oSorted = new JsonData();
            oSorted.SetJsonType(JsonType.Object);
            foreach (string sKey in oKeys)
                oSorted[sKey] = Sort(oJD[sKey]);
            return oSorted;
        }

        /// <summary>
        /// True when the object holds the key.
        /// </summary>
        public static bool Contains(this JsonData oJD, string sKey)
        {
            return JsonHelpTool.JsonDataContainsKey(oJD, sKey);
        }
    }

    public static class JsonHelpTool
    {
        public static bool JsonDataContainsKey(JsonData oJD, string sKey)
        {
            return oJD != null && oJD.IsObject && ((IDictionary)oJD).Contains(sKey);
        }

        /// <summary>
        /// The key's value as text; "" when the key is missing or null.
        /// </summary>
        public static string GetJsonDataStringKey(JsonData oJD, string sKey)
        {
            if (!JsonDataContainsKey(oJD, sKey) || oJD[sKey] == null)
                return "";
            return oJD[sKey].ToString();
        }
    }
}
