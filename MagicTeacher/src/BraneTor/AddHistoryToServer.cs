/*
 * Uploads the locally recorded history increments to the server and removes them once the server
 * accepts them. AddHistoryInfoToServer reads the JSON text stored in
 * HistoryManager.m_IncrementInfoFile. It adds the request type, the user id and an appid chosen by
 * ChangeToServerUrl.isTorravioPublisher, signs the request with SignatureCtrl and posts it through
 * ClientToServer, passing this object as the callback. ClientPostResult deletes the increment file
 * only when the reply parses and its code is "0".
 */
using MagicTeacher.Src.Business.History;
using System;
// 添加历史记录数据
namespace BraneTor
{
    class AddHistoryToServer : IClientPost
    {
        private static AddHistoryToServer s_Instance = null;

        public static AddHistoryToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new AddHistoryToServer();
                }
                return s_Instance;
            }
        }
        public void AddHistoryInfoToServer()
        {
            AddUpdateInfoToServer();
        }

        private void AddUpdateInfoToServer()
        {
            LitJson.JsonData json = new LitJson.JsonData();
            // The increment file's JSON object becomes the request body, so all of its existing
            // keys are sent along with the fields added below.
            json = LitJson.JsonMapper.ToObject(
                FileHelper.ReadText(
                    HistoryManager.m_IncrementInfoFile));

            json["type"] = "addPcHistory";
            json["userId"] = ClientToServer.Instance.GetUserInfo().appUserID;
            string appid;

            if (ChangeToServerUrl.isTorravioPublisher)
            {
                appid = "YOUR_PC_APP_ID_1";
            }
            else
            {
                appid = "YOUR_PC_APP_ID_2";
            }
            json["appid"] = appid;
            string sPostString = SignatureCtrl.GetSignature(ref json);

            string url = ChangeToServerUrl.GetUrlForAddHistory();

            BraneTor.ClientToServer.Instance.SendMsg(url, sPostString, this);
        }

        public void ClientPostResult(string sRes)
        {
            if (!string.IsNullOrEmpty(sRes))
            {
                LitJson.JsonData KjProject = null;
                try
                {
                    KjProject = LitJson.JsonMapper.ToObject(sRes.ToString());
                }
                catch (Exception)
                {
                    KjProject = null;
                }
                if (KjProject == null)
                    return;
                string code = (string)KjProject["code"].ToString();
                // Any other code keeps the increment file, so its entries go out again on the next
                // AddHistoryInfoToServer call.
                if (KjProject["code"].ToString() == "0")
                {
                    FileHelper.DeleteFile(
                        HistoryManager.m_IncrementInfoFile);
                }
            }
        }
    }// End AddHistoryToServer
} // End 命名空间
