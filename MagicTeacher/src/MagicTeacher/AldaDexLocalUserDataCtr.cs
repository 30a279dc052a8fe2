/*
 * Loads a cached user-info JSON from a file under the persistent user path and turns it into a
 * UserInfo. Loading happens only in the private constructor, so the file is read once, when
 * Instence is first accessed. Afterwards hasUserData and GetUserData reflect that one read.
 * SaveData writes to the same path but does not re-parse, so new data only shows up in a later
 * process. Parsing accepts only a "getWXUserInfo" reply with code "0". VIP book bindings are built
 * only for the two publisher types handled in ReadJsonData.
 */
using BraneTor;
using LitJson;
using System;
using System.Collections.Generic;
using MagicTeacher.Models.Utils.Beans;

namespace MagicTeacher
{
    public class AldaDexLocalUserDataCtr
    {
        /// <summary>
        /// Created lazily by the Instence getter; creating it also runs the file read.
        /// </summary>
        private static AldaDexLocalUserDataCtr s_Instence;
        public static AldaDexLocalUserDataCtr Instence
        {
            get{
                if (s_Instence == null)
                {
                    s_Instence = new AldaDexLocalUserDataCtr();
                }
                return s_Instence;
            }}
        /// <summary>
        /// Starts false and becomes true only after ReadJsonData accepts a "getWXUserInfo" reply
        /// with code "0"; any other type or code leaves it false.
        /// </summary>
        public bool hasUserData { get; private set; } 
        private string sPath = "";
        private AldaDexLocalUserDataCtr()
        {
            // The path uses a backslash separator, so it assumes a Windows path layout.
            sPath = EnvironmentPath.persistentUserPath + "\\Wmsg.m";
            ReadLocalData();
        }
        /// <summary>
        /// Writes the raw string to the file read at construction; m_UserInfo and hasUserData are
        /// not refreshed here.
        /// </summary>
        public void SaveData(string sMsg)
        {
            FileHelper.WriteText(sPath, sMsg);
        }
        /// <summary>
        /// Stays null unless ReadJsonData builds it, so GetUserData can return null.
        /// </summary>
        private UserInfo m_UserInfo;
        private void ReadLocalData()
        {
            string sData = FileHelper.ReadText(sPath);
            // A null or empty read means no cached data.
            if (!string.IsNullOrEmpty(sData))
            {
                JsonData jsonObj;
                // Text that is not valid JSON is treated the same as no data, instead of throwing
                // out of the constructor.
                try
                {
                    jsonObj = JsonMapper.ToObject(sData);
                }
                catch (Exception)
                {
                    hasUserData = false;
                    return;
                }
                JsonData jsonDatal = jsonObj;
                ReadJsonData(jsonDatal);
            }else{hasUserData = false;}
        }
        private void ReadJsonData(JsonData oJsonData)
        {
            JsonData jsonDatal = oJsonData;
            if (jsonDatal["type"].ToString() == "getWXUserInfo")
            {
                // "code":"0","type":"getWXUserInfo"
                string sCode = jsonDatal["code"].ToString();
                if (sCode == "0")
                {
                    string sId = "";
                    // Each optional field defaults to "" when its key is absent or its value is
                    // null.
                    if (JsonHelpTool.JsonDataContainsKey(jsonDatal["data"]["result"], "app_user_id") && jsonDatal["data"]["result"]["app_user_id"] != null)
                    {
                        sId = jsonDatal["data"]["result"]["app_user_id"].ToString();
                    }

                    string sWX_name = "";
                    if (JsonHelpTool.JsonDataContainsKey(jsonDatal["data"]["result"], "app_user_wechatname") && jsonDatal["data"]["result"]["app_user_wechatname"] != null)
                    {
                        sWX_name = jsonDatal["data"]["result"]["app_user_wechatname"].ToString();
                    }

                    string sPhone = "";
                    if (JsonHelpTool.JsonDataContainsKey(jsonDatal["data"]["result"], "app_user_phone") && jsonDatal["data"]["result"]["app_user_phone"] != null)
                    {
                        sPhone = jsonDatal["data"]["result"]["app_user_phone"].ToString();
                    }

                    string sUser_name = "";
                    if (JsonHelpTool.JsonDataContainsKey(jsonDatal["data"]["result"], "user_info_nickname") && jsonDatal["data"]["result"]["user_info_nickname"] != null)
                    {
                        sUser_name = jsonDatal["data"]["result"]["user_info_nickname"].ToString();
                    }
                    // The nickname wins over the WeChat name: nickname "" and WeChat name "Tom"
                    // gives "Tom"; nickname "Ann" gives "Ann".
                    string sSetName = sUser_name == "" ? sWX_name : sUser_name;
                    List<BindInfo> oVip_datas = new List<BindInfo>();
                    // Other publisher types fall through with an empty binding list.
                    switch (ChangeToServerUrl.PublisherType)
                    {
                        case PublisherTypeEnum.AldaDexTORRAVIO:
                        case PublisherTypeEnum.AldaDexPEP:
                        {
                            if (JsonHelpTool.JsonDataContainsKey(jsonDatal["data"]["result"],"wa_status"))
                            {
                                // Only a wa_status whose text is exactly "1" counts as VIP.
                                bool bIsVip = jsonDatal["data"]["result"]["wa_status"] != null&&jsonDatal["data"]["result"]["wa_status"].ToString() == "1";
                                if(bIsVip)
                                {
                                    // The VIP flag is set before the end date is checked, so it
                                    // stays true even when wa_end_date is missing or the date
                                    // check fails.
                                    UserMsgToServer.Instance.userInfoToServer.m_IsAldaDexVIP = true;
                                    if (JsonHelpTool.JsonDataContainsKey(jsonDatal["data"]["result"],"wa_end_date"))
                                    {
                                        string sEndDete = jsonDatal["data"]["result"]["wa_end_date"].ToString();
                                        DateTime oEndDateTime = DateTime.Parse(sEndDete);
                                        bool bRes = TimeStampCtrl.CompareEfficacySystemTime(oEndDateTime);
                                        if (bRes)//大于当前时间
                                        {
                                            List<BookBean> oBookBeans = BookInfoList.GetInstance().bookList;
                                            // Every book in the global book list gets its own
                                            // BindInfo with the same end date; for example, 3
                                            // books give 3 entries.
                                            for (int i = 0; i < oBookBeans.Count; i++)
                                            {
                                                string sBookId = oBookBeans[i].bookId.ToString();
                                                // DateTime.ToString() formats with the current
                                                // culture, so the stored text depends on the
                                                // machine's settings.
                                                string sTimeEnd = oEndDateTime.ToString();
                                                oVip_datas.Add(new BindInfo(sBookId, sTimeEnd));
                                            }
                                        }
                                    }
                                }
                            }
                        }break;
                    }
                    // Only the name, phone, id and bindings come from the JSON; the other string
                    // arguments are empty.
                    m_UserInfo = new UserInfo(sSetName, "", "",sPhone, "", sId, oVip_datas);
                    hasUserData = true;
                }
            }
        }
        public UserInfo GetUserData()
        {
            return m_UserInfo;
        }
    }
}
