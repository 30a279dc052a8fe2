/*
 * Reports an exception message and stack trace to the server. SendExceptionMsgToServer builds an
 * addException request with the user id from UserData.UserStaticData, a pressId and both texts. It
 * posts the request through ClientToServer, with this object as the callback. ClientPostResult
 * parses the reply and checks for type addException but does nothing further with it, so the user
 * sees no result either way.
 */
using System;
// 提交异常信息

namespace MagicTeacher
{
    class ExceptionToServer : BraneTor.IClientPost
    {
        private static ExceptionToServer s_Instance = null;
        public static ExceptionToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new ExceptionToServer();
                }
                return s_Instance;
            }
        }

        public void SendExceptionMsgToServer(string sExMsg, string sExStack)
        {
            string url = ChangeToServerUrl.GetUrlForException();

            LitJson.JsonData oPostToJsonDes = new LitJson.JsonData();
            oPostToJsonDes["type"] = "addException";
            oPostToJsonDes["userId"] = BraneTor.UserData.UserStaticData.userId;
            // pressId is "1" when isTorravioPublisher is set and "2" otherwise. The same flag
            // selects appid in the sync requests.
            string pressId = "2";

            if (ChangeToServerUrl.isTorravioPublisher)
            {
                pressId = "1";
            }

            oPostToJsonDes["pressId"] = pressId;
            oPostToJsonDes["exMessage"] = sExMsg;
            oPostToJsonDes["exStack"] = sExStack;

            // The raw ToJson() text is posted as is, without the SignatureCtrl step the other
            // requests use.
            BraneTor.ClientToServer.Instance.SendMsg(url, oPostToJsonDes.ToJson(), this);
        }

        public void ClientPostResult(string sRes)
        {
            if (string.IsNullOrEmpty(sRes))
            {
                return;
            }

            LitJson.JsonData obj = null;
            try
            {
                obj = LitJson.JsonMapper.ToObject(sRes);
            }
            catch (Exception)
            {
                obj = null;
            }
            if (obj == null)
            {
                return;
            }
            if (obj["type"].ToString() == "addException")
            {

            }
        }
    }
}
