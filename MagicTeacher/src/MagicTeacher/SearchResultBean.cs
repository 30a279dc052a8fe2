/*
 * Holds the latest keyword-search result in a process-wide instance. ParseNetJson clears the
 * result and parses the server reply with LitJson. For a "searchByKeyword" reply with code "0", it
 * turns each of four id lists into a dictionary keyed by bookCode, whose values are lists of beans
 * looked up by id in the matching local container. Groups with no beans are dropped, and a type
 * with nothing left is absent from result.
 */
using System;
using System.Collections.Generic;

namespace MagicTeacher
{
    /// <summary>
    ///－搜索结果-
    /// </summary>
    class SearchResultBean
    {
        // 一个单例
        #region Singleton

        private static SearchResultBean s_Instance;

        #endregion

        #region BesearchBook Class

        /// <summary>
        /// Keyed by content type. Each inner value is a List&lt;object&gt; of beans stored as
        /// object, so readers must cast it back.
        /// </summary>
        public Dictionary<ResultType, Dictionary<string, object>> result { get; private set; }

        public static SearchResultBean GetInstance()
        {
            if (s_Instance == null)
                s_Instance = new SearchResultBean();
            return s_Instance;
        }


        private SearchResultBean()
        {
            result = new Dictionary<ResultType, Dictionary<string, System.Object>>();
        }

        // 开始解析网络得到的JSON
        public void ParseNetJson(string sRes)
        {
            lock (result)
            {
                // 清除旧数据
                result.Clear();
                // 解析
                if (!string.IsNullOrEmpty(sRes))
                {
                    LitJson.JsonData data = null;
                    try
                    {
                        data = LitJson.JsonMapper.ToObject(sRes);
                    }
                    catch (Exception)
                    {
                        // Unparsable text is treated like no reply: the method returns with result
                        // already empty.
                        data = null;
                    }
                    if (data == null)
                        return;
                    if (data["type"].ToString().Equals("searchByKeyword")
                        && data["code"].ToString().Equals("0"))
                    {
                        LitJson.JsonData oCoursewareList = data["data"]["arList"];
                        LitJson.JsonData oMicrolectureList = data["data"]["microList"];
                        LitJson.JsonData oMyResourceList = data["data"]["resourceList"];
                        LitJson.JsonData oPptResourceList = data["data"]["pptList"];
                        Dictionary<string, object> coursewareDict = this.GetResult(oCoursewareList, ResultType.Courseware);
                        Dictionary<string, object> microlectureDict = this.GetResult(oMicrolectureList, ResultType.Microlecture);
                        Dictionary<string, object> myResourceDict = this.GetResult(oMyResourceList, ResultType.MyResource);
                        Dictionary<string, object> pptDict = this.GetResult(oPptResourceList, ResultType.PPT);

                        if (coursewareDict != null)
                            this.result.Add(ResultType.Courseware, coursewareDict);
                        if (microlectureDict != null)
                            this.result.Add(ResultType.Microlecture, microlectureDict);
                        if (myResourceDict != null)
                            this.result.Add(ResultType.MyResource, myResourceDict);
                        if(pptDict!=null)
                            this.result.Add(ResultType.PPT, pptDict);
                    }
                }
            }
        }

        private Dictionary<string, object> GetResult(LitJson.JsonData oData, ResultType oType)
        {
            Dictionary<string, object> oResult = new Dictionary<string, object>();
            List<object> oBeanList = null;
            // An empty list leaves oResult empty, which JudgeIsEmpty turns into null, so that type
            // is not added.
            for (int i = 0; i < oData.Count; i++)
            {
                string id = oData[i]["id"].ToString();
                string bookCode = oData[i]["bookCode"].ToString();

                // Items with an empty bookCode are skipped; their id has already been read.
                if (string.IsNullOrEmpty(bookCode))
                    continue;

                if (!oResult.ContainsKey(bookCode))
                {
                    oBeanList = new List<object>();
                    oResult.Add(bookCode, oBeanList);
                }
                else
                    oBeanList = (List<object>)oResult[bookCode];

                // Ids with no local bean are left out. For example, ids 5 and 7 under bookCode
                // "A", with 7 unknown, give {"A": [bean 5]}; if both are unknown, "A" has an empty
                // list, which JudgeIsEmpty removes.
                object oBook = GetBean(oType, id);
                if (oBook != null)
                    oBeanList.Add(oBook);
            }
            return JudgeIsEmpty(oResult, oBeanList);
        }

        private Dictionary<string, object> JudgeIsEmpty(Dictionary<string, object> oResult, List<object> oBeanList)
        {
            // The keys are collected first and removed afterwards, because removing entries while
            // enumerating Keys throws InvalidOperationException.
            List<string> keyList = new List<string>();
            foreach (string k in oResult.Keys)
            {
                oBeanList = (List<object>)oResult[k];
                if (oBeanList.Count == 0)
                    keyList.Add(k);
            }
            for (int i = 0; i < keyList.Count; i++)
                oResult.Remove(keyList[i]);
            // Returns null instead of an empty dictionary, so ParseNetJson skips this type.
            if (oResult.Count == 0)
                return null;
            return oResult;
        }
 
        private object GetBean(ResultType oType, string sId)
        {
            object oData = null;
            switch (oType)
            {
                case ResultType.Courseware:
                    oData = BraneTor.BookMessage.Instance.GetCourseware(sId);
                    break;
                case ResultType.Microlecture:
                    // Microlecture, my-resource and PPT ids must be numeric; int.Parse throws FormatException
                    // otherwise. Courseware ids are passed on as strings.
                    oData = MagicTeacher.Microlecture.MicrolectureContainer.Instance.GetMicrolectureById(int.Parse(sId));
                    break;
                case ResultType.MyResource:
                    oData = MagicTeacher.MyResources.MyResourcesContainer.Instance.GetResBean(int.Parse(sId));
                    break;
                case ResultType.PPT:
                    oData = CompanionPPT.CompanionPptContainer.Instance.GetCompanionPptById(int.Parse(sId));
                    break;
            }
            return oData;
        }

        #endregion
    }
}
