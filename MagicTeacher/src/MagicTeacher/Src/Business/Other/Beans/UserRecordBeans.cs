/*
 * Remembers, for each content type name, the last book id and unit id chosen, and persists them as
 * JSON at persistentUserPath plus "/useRecord.r". The singleton reads the file once, when first
 * accessed. Setters change only memory, and Save2File rewrites the whole file through
 * FileHelper.WriteJson. The static strings are type-name constants.
 */
using System.Collections.Generic;

namespace MagicTeacher.Src.Business.Other.Beans
{
    class UserRecordBeans
    {
        public static string CoursewareType = "Courseware";
        public static string MicroCourseType = "MicroCourse";
        public static string PPTType = "PPT";
        public static string MyResourceType = "MyResource";
        public static string WisdomCourseType = "WisdomCourse";

        private Dictionary<string, UserRecordBean> m_UseRecordDict;
        private static UserRecordBeans s_Instance = null;

        public static UserRecordBeans instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new UserRecordBeans();
                return s_Instance;
            }
        }

        private UserRecordBeans()
        {
            m_UseRecordDict = new Dictionary<string, UserRecordBean>();
            LoadFromFile();
        }

        public void Save2File()
        {
            // Writes {"data":[{"typeName","bookID","unitID"},...]}. Setting the array type makes
            // "data" serialise as [] even when there are no records.
            LitJson.JsonData s = new LitJson.JsonData();
            s["data"] = new LitJson.JsonData();
            s["data"].SetJsonType(LitJson.JsonType.Array);
            foreach (KeyValuePair<string, UserRecordBean> kvp in m_UseRecordDict)
            {
                LitJson.JsonData oItemData = new LitJson.JsonData();
                oItemData["typeName"] = kvp.Key;
                oItemData["bookID"] = kvp.Value.bookID;
                oItemData["unitID"] = kvp.Value.unitID;
                s["data"].Add(oItemData);
            }
            string sPath = GetPath();
            FileHelper.WriteJson(sPath, s.ToJson());
        }

        public string GetBookID(string sTypeName)
        {
            string s = "";
            UserRecordBean o = GetRecordBean(sTypeName);
            if (o != null)
                s = o.bookID;
            return s;
        }

        public void SetBookID(string sTypeName, string sID)
        {
            // Creates a record with both ids empty when none exists, so setting only the book id
            // leaves the unit id "".
            UserRecordBean o = GetRecordBean(sTypeName, true);
            o.bookID = sID;
        }

        public string GetUnitID(string sTypeName)
        {
            string s = "";
            UserRecordBean o = GetRecordBean(sTypeName);
            if (o != null)
                s = o.unitID;
            return s;
        }

        public void SetUnitID(string sTypeName, string sID)
        {
            UserRecordBean o = GetRecordBean(sTypeName, true);
            o.unitID = sID;
        }

        private UserRecordBean GetRecordBean(string sTypeName, bool bNeedCreate=false)
        {
            // Without bNeedCreate an unknown name gives null; with it, a new empty record is
            // stored under that name and returned.
            UserRecordBean o = null;
            if (m_UseRecordDict.ContainsKey(sTypeName))
                o = m_UseRecordDict[sTypeName];
            else
            {
                if (bNeedCreate)
                {
                    o = new UserRecordBean("", "");
                    m_UseRecordDict[sTypeName] = o;
                }
            }
            return o;
        }

        private string GetPath()
        {
            // The backslash-based user path gets a forward slash; Windows accepts both, and
            // FileHelper turns the mix into a mutex name.
            return BraneTor.EnvironmentPath.persistentUserPath + "/useRecord.r";
        }


        private void LoadFromFile()
        {
            string sPath = GetPath();
            string sJson = FileHelper.ReadText(sPath);
            if (!string.IsNullOrEmpty(sJson))
            {
                // A parse exception is not caught here, so it escapes the constructor and the
                // first access to instance.
                LitJson.JsonData oData = LitJson.JsonMapper.ToObject(sJson);
                if (oData == null)
                    return;
                LitJson.JsonData oUserData = oData["data"];
                if (oUserData != null)
                {
                    for (int i = 0; i < oUserData.Count; i++)
                    {
                        string typeName = oUserData[i]["typeName"].ToString();
                        string bookID = oUserData[i]["bookID"].ToString();
                        string unitID = oUserData[i]["unitID"].ToString();
                        UserRecordBean o = new UserRecordBean(bookID, unitID);
                        // Assigning by key means a later entry with the same typeName replaces an
                        // earlier one.
                        m_UseRecordDict[typeName] = o;
                    }
                }
            }
        }

    }

    class UserRecordBean
    {
        public UserRecordBean(string sBookID, string sUnitID)
        {
            bookID = sBookID;
            unitID = sUnitID;
        }

        public string bookID { get; set; }

        public string unitID { get; set; }
    }
}
