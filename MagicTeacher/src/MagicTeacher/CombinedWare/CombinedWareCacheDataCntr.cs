/*
 * Keeps a per-user list of combined-ware beans in memory and mirrors it to one JSON file, stored
 * as an object whose "List" array holds one object per bean. LoadData replaces the in-memory list
 * with the file's contents, building each bean through LoadOneCombinedware. Add and the Delete
 * overloads change the list first and then rewrite the whole file through Save, which turns each
 * bean into JSON with SaveOneCombinedWare. The file path is fixed when the object is built, from
 * the user ID current at that moment. GetCachedBeans filters only what is in memory, while
 * CachedWareBeans rereads the file first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MagicTeacher.CombinedWare;
using BraneTor;
using LitJson;

namespace MagicTeacher.CombinedWare
{
    public class CombinedwareCacheDataCntr
    {
        /// <summary>
        /// Beans in file order. CachedWareBeans hands out this same list object, so callers see it
        /// cleared and refilled by each later LoadData.
        /// </summary>
        private List<CombinedWareBean> m_CachedWares;
        private string m_ConfigFile;
        public CombinedwareCacheDataCntr()
        {
            m_CachedWares = new List<CombinedWareBean>();
            // Computed once, so each instance stays bound to the user who was signed in when it
            // was created: <persistent combined-ware path>/<appUserID>/CachedCombinedWares.json.
            m_ConfigFile = EnvironmentPath.persistentCombinedWarePath + "/" + ClientToServer.Instance.GetUserInfo().appUserID + "/CachedCombinedWares.json";
        }

        #region ConvertJson
        /// <summary>
        /// Rebuilds one bean from an entry in the format SaveOneCombinedWare writes. The core keys
        /// are cast directly and get no default. The extra fields are read only when "desc" is
        /// present, and the section fields only when "sectionId" is also present.
        /// </summary>
        private CombinedWareBean LoadOneCombinedware(JsonData oJson)
        {
            int unitId = (int)oJson["unitId"];
            string combinedWareId = (string)oJson["id"];
            string grade = (string)oJson["grade"];
            string curUnitName = (string)oJson["unitName"];
            string title = (string)oJson["title"];
            string teacher = (string)oJson["teacher"];
            int backGroundPicId = (int)oJson["backGroundPicId"];
            string createTime = (string)oJson["createTime"];
            string updateTime = (string)oJson["updateTime"];
            bool isLocal = (bool)oJson["isLocal"];
            int openFlag = (int)oJson["openFlag"];
            CombinedWareBean oWareBean = new CombinedWareBean(unitId, combinedWareId, title, teacher, backGroundPicId, createTime, updateTime, openFlag);
            if (oJson.Contains("desc"))
            {
                string description = JsonHelpTool.GetJsonDataStringKey(oJson, "desc");
                string design = JsonHelpTool.GetJsonDataStringKey(oJson, "design");
                string video = JsonHelpTool.GetJsonDataStringKey(oJson, "video");
                int likeNum = (int)oJson["likeNum"];
                int digestFlag = (int)oJson["isDigest"];

                string userId = JsonHelpTool.GetJsonDataStringKey(oJson, "userId");
                string userName = JsonHelpTool.GetJsonDataStringKey(oJson, "userName");
                string userHeadUrl = JsonHelpTool.GetJsonDataStringKey(oJson, "userHeadUrl");
                // When the stored owner is the current user, an empty user name or avatar URL is
                // filled in from the live user info.
                if (userId == ClientToServer.Instance.GetUserInfo().appUserID)
                {
                    if (string.IsNullOrEmpty(userName))
                        userName = ClientToServer.Instance.GetUserInfo().nickName;
                    if (string.IsNullOrEmpty(userHeadUrl))
                        userHeadUrl = ClientToServer.Instance.GetUserInfo().mUrl;
                }

                // Values kept when the entry has no section data: section 0 and 2 for both show
                // flags.
                int sectionId = 0;
                int isShowSubsection = 2;
                int isShowKnowledge = 2;

                if (oJson.Contains("sectionId"))
                {
                    sectionId = (int)oJson["sectionId"];
                    isShowSubsection = (int)oJson["isShowSubsection"];
                    isShowKnowledge = (int)oJson["isShowKnowledge"];
                }
                oWareBean.UpdateExtraField(description, design, video, likeNum, digestFlag, userId, userName, userHeadUrl, sectionId, isShowSubsection,isShowKnowledge);
            }
            oWareBean.isLocal = isLocal;
            oWareBean.grade = grade;
            oWareBean.unitName = curUnitName;
            // Each contentJson item becomes a LessonMaterial. The id is read with ToString, so
            // both numeric and string ids come back as text, and the type integer is cast to
            // LessonMaterialType.
            for (int i = 0; i < oJson["contentJson"].Count; i++)
            {
                LessonMaterial element = new LessonMaterial(oJson["contentJson"][i]["id"].ToString(), (LessonMaterialType)((int)oJson["contentJson"][i]["type"]));
                
                oWareBean.AddElement(element);
            }

            return oWareBean;
        }

        /// <summary>
        /// Reverse of LoadOneCombinedware. The extra and section fields are written
        /// unconditionally, so an entry written here takes the "desc" and "sectionId" branches when
        /// it is read back.
        /// </summary>
        private JsonData SaveOneCombinedWare(CombinedWareBean oWareBean)
        {
            JsonData oWareJson = new JsonData();
            oWareJson["unitId"] = oWareBean.unitId;
            oWareJson["grade"] = oWareBean.grade;
            oWareJson["unitName"] = oWareBean.unitName;
            oWareJson["id"] = oWareBean.id;
            oWareJson["title"] = oWareBean.title;
            oWareJson["teacher"] = oWareBean.teacher;
            oWareJson["backGroundPicId"] = oWareBean.backGroundPicId;
            oWareJson["createTime"] = oWareBean.createTime;
            oWareJson["updateTime"] = oWareBean.updateTime;
            oWareJson["isLocal"] = oWareBean.isLocal;
            oWareJson["openFlag"] = oWareBean.openFlag;

            oWareJson["desc"] = oWareBean.description;
            oWareJson["design"] = oWareBean.design;
            oWareJson["video"] = oWareBean.video;

            oWareJson["isOpen"] = oWareBean.openFlag;
            oWareJson["likeNum"] = oWareBean.likeNum;
            oWareJson["isDigest"] = oWareBean.digestFlag;

            oWareJson["userId"] = oWareBean.userId;
            oWareJson["userName"] = oWareBean.userName;
            oWareJson["userHeadUrl"] = oWareBean.userHeadUrl;

            oWareJson["sectionId"] = oWareBean.sectionId;
            oWareJson["isShowSubsection"] = oWareBean.isShowSubsectionFlag;
            oWareJson["isShowKnowledge"] = oWareBean.isShowKnowledgeFlag;

            oWareJson["contentJson"] = new JsonData();
            oWareJson["contentJson"].SetJsonType(JsonType.Array);
            for (int i = 0; i < oWareBean.elements.Count; i++)
            {
                JsonData oElementJson = new JsonData();
                oElementJson["type"] = (int)oWareBean.elements[i].type;
                int id;
                // Numeric element ids are stored as JSON numbers and all others as strings. For
                // example, "42" is written as 42 and "abc" as "abc". On reload, ToString turns 42
                // back into "42".
                if (int.TryParse(oWareBean.elements[i].id, out id))
                {
                    oElementJson["id"] = id;
                }
                else
                {
                    oElementJson["id"] = oWareBean.elements[i].id;
                }
                oWareJson["contentJson"].Add(oElementJson);
            }

            return oWareJson;
        }

        /// <summary>
        /// Rebuilds the whole document from the in-memory list and overwrites the file, so after
        /// any change the file holds the list in the same order.
        /// </summary>
        private void Save()
        {
            JsonData oJson = new JsonData();
            oJson["List"] = new JsonData();
            oJson["List"].SetJsonType(JsonType.Array);
            for (int i = 0; i < m_CachedWares.Count; i++)
            {
                JsonData oWareJson = SaveOneCombinedWare(m_CachedWares[i]);
                oJson["List"].Add(oWareJson);
            }

            FileHelper.WriteJson(m_ConfigFile, oJson.ToJson());
        }
        #endregion

        #region OperateData

        public void LoadData()
        {
            // Cleared first, so a missing file or a null parse leaves the list empty rather than
            // holding stale beans.
            m_CachedWares.Clear();
            if (FileHelper.FileExists(m_ConfigFile))
            {
                string json = FileHelper.ReadText(m_ConfigFile);
                JsonData oJson = JsonMapper.ToObject(json);
                if (oJson == null)
                {
                    return;
                }

                JsonData oJsonWareList = oJson["List"];
                if (oJsonWareList != null)
                {
                    for (int i = 0; i < oJsonWareList.Count; i++)
                    {
                        CombinedWareBean oWareBean = LoadOneCombinedware(oJsonWareList[i]);
                        m_CachedWares.Add(oWareBean);
                    }
                }

            }
        }

        public void Add(CombinedWareBean oCombinedware)
        {
            // Appends without checking for an existing bean with the same id, then persists the
            // whole list.
            m_CachedWares.Add(oCombinedware);
            Save();
        }

        public List<CombinedWareBean> GetCachedBeans(string sBookId, bool bIsNew)
        {
            List<CombinedWareBean> oWareBeans = new List<CombinedWareBean>();
            // Walking from the end makes the result newest-added first. A bean matches only when
            // its bookId is equal and its isNew flag is the same. Only memory is read, so the
            // result reflects the last LoadData or change.
            for (int i = m_CachedWares.Count - 1; i >= 0; i--)
            {
                if (m_CachedWares[i].bookId.Equals(sBookId) && m_CachedWares[i].isNew == bIsNew)
                {
                    oWareBeans.Add(m_CachedWares[i]);
                }
            }

            return oWareBeans;
        }

        public void Delete(string sBookId, bool bIsNew)
        {
            bool bNeedSave = false;
            // Removes every bean of the book with the given isNew value. Going backwards keeps the
            // indices still to be visited valid after each RemoveAt, and the file is written only
            // when something was removed.
            for (int i = m_CachedWares.Count - 1; i >= 0; i--)
            {
                if (m_CachedWares[i].bookId.Equals(sBookId) && m_CachedWares[i].isNew == bIsNew)
                {
                    m_CachedWares.RemoveAt(i);
                    bNeedSave = true;
                }
            }
            if (bNeedSave)
            {
                Save();
            }
        }

        /// <summary>
        /// 批量删除缓存的课件
        /// </summary>
        public void Delete(List<CombinedWareBean> oWareBeans)
        {
            // For each requested bean, only the last cached bean with the same id is removed,
            // because of the break. If the cache holds one id twice, one call removes one copy.
            // The file is written once, after all removals.
            bool bNeedSave = false;
            for (int j = 0; j < oWareBeans.Count; j++)
            {
                for (int i = m_CachedWares.Count - 1; i >= 0; i--)
                {
                    if (m_CachedWares[i].id.Equals(oWareBeans[j].id))
                    {
                        m_CachedWares.RemoveAt(i);
                        bNeedSave = true;
                        break;
                    }
                }
            }
            if (bNeedSave)
            {
                Save();
            }
        }

        public void Delete(CombinedWareBean oWareBean)
        {
            // Wraps the single bean in a list so it goes through the batch removal and its single
            // save.
            List<CombinedWareBean> oWareBeanList = new List<CombinedWareBean>();
            oWareBeanList.Add(oWareBean);
            Delete(oWareBeanList);
        }

        public List<CombinedWareBean> CachedWareBeans()
        {
            // Rereads the file on every call, so changes made to beans in memory without a later
            // Save are replaced. The live list itself is returned.
            LoadData();
            return m_CachedWares;
        }
        #endregion

    }
}
