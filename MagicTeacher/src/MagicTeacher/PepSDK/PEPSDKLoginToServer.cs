/*
 * Handles the reply to a request for textbook-platform authorisation info and keeps the result in
 * the static pepSDKData for later readers. ClientPostResult closes the waiting prompt and checks
 * for reply type getPepAuthInfo with code "0". When data also carries access_token, it builds a
 * PEPSDKData from five of its fields, each left empty when its value is null. Any other type or
 * code shows a connection-failure prompt.
 */
using BraneTor;
using LitJson;

namespace MagicTeacher.PepSDK
{
    public class PEPSDKLoginToServer : IClientPost
    {
        public delegate void PEPSDKLoginToServerRes();

        /// <summary>
        /// Static and set only in ClientPostResult. It keeps the last successful result and stays
        /// null until one arrives. A failed reply does not clear it.
        /// </summary>
        public static PEPSDKData pepSDKData { get; private set; }

        #region IClientPost 成员

        public void ClientPostResult(string sRes)
        {
            PromptingUser.Instance.Close();
            // JsonMapper throws on empty or malformed text. That happens after the prompt has
            // closed and before any failure prompt is shown.
            JsonData jsonData = JsonMapper.ToObject(sRes);
            if (jsonData != null && jsonData.Contains("type") && jsonData["type"].ToString() == "getPepAuthInfo")
            {
                string code = jsonData["code"].ToString();

                LogHelper.Log(jsonData["code"].ToString());
                // Code "0" without access_token in data does nothing: no data is stored and no
                // prompt appears.
                if (code.Equals("0"))
                {
                    bool hasKey = JsonHelpTool.JsonDataContainsKey(jsonData["data"], "access_token");
                    if (hasKey)
                    {
                        string access_token = "";
                        // Each field falls back to an empty string when its value is null.
                        if (jsonData["data"]["access_token"] != null)
                        {
                            access_token = jsonData["data"]["access_token"].ToString();
                        }
                        string client_id = "";
                        if (jsonData["data"]["client_id"] != null)
                        {
                            client_id = jsonData["data"]["client_id"].ToString();
                        }
                        string authorize_code = "";
                        if (jsonData["data"]["authorize_code"] != null)
                        {
                            authorize_code = jsonData["data"]["authorize_code"].ToString();
                        }
                        string ticket = "";
                        if (jsonData["data"]["ticket"] != null)
                        {
                            ticket = jsonData["data"]["ticket"].ToString();
                        }
                        string user_id = "";
                        if (jsonData["data"]["user_id"] != null)
                        {
                            user_id = jsonData["data"]["user_id"].ToString();
                        }
                        // Replaces any earlier PEPSDKData.
                        pepSDKData = new PEPSDKData(access_token, client_id, authorize_code, ticket, user_id);
                       
                    }

                }
                else
                {
                    PromptingUser.Instance.ShowImageLine("人教版数字教材服务器连接失败！", 3);
                }
            }
            else
            {
                PromptingUser.Instance.ShowImageLine("人教版数字教材服务器连接失败！", 3);
            }
        }
        #endregion
    }


    public class PEPSDKData
    {

        /// <summary>
        /// Sets five properties. expires_time, org_id, zxxkc, check_rkxd, resource, rkxd and role
        /// have private setters that nothing in this class assigns, so they stay null.
        /// </summary>
        public PEPSDKData(string sAccessToken, string sClientId, string sAuthorize_code, string sTicket, string sUserId)
        {
            this.access_token = sAccessToken;
            this.client_id = sClientId;
            this.authorize_code = sAuthorize_code;
            this.ticket = sTicket;
            this.user_id = sUserId;
        }


        public string access_token { get; private set; }

        public string client_id { get; private set; }

        public string expires_time { get; private set; }

        public string ticket { get; private set; }

        public string org_id { get; private set; }

        public string zxxkc { get; private set; }

        public string check_rkxd { get; private set; }

        public string resource { get; private set; }

        public string rkxd { get; private set; }

        public string role { get; private set; }

        public string authorize_code { get; private set; }

        public string user_id { get; private set; }
    }
}
