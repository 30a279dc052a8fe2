/*
 * Uploads locally recorded favorite increments to the server and removes them once the server
 * accepts them. AddCollectionInfoToServer reads the increment JSON file kept by CollectionManager.
 * It tags the data with a request type, the user id and an app id, signs it, and posts it through
 * ClientToServer with this object as the IClientPost callback. ClientPostResult then deletes the
 * file, but only when the reply's code is "0".
 */
namespace BraneTor
{
    using System;
    using System.Collections.ObjectModel;

    internal class AddCollectionToServer : IClientPost
    {
        private static AddCollectionToServer s_Instance;

        public static AddCollectionToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new AddCollectionToServer();
                }

                return s_Instance;
            }
        }

        public void AddCollectionInfoToServer()
        {
            this.AddUpdateInfoToServer();
        }

        private void AddUpdateInfoToServer()
        {
            LitJson.JsonData jsonData = new LitJson.JsonData();
            // The whole increment file becomes the request body, so any fields it already holds
            // are sent along with the fields added below.
            jsonData = LitJson.JsonMapper.ToObject(FileHelper.ReadText(MagicTeacher.Src.Business.Collection.CollectionManager.m_IncrementInfoFile));
            jsonData["type"] = "addPcFavorite";
            jsonData["userId"] = ClientToServer.Instance.GetUserInfo().appUserID;
            // The app id depends on which publisher the URL settings select.
            string sAppId = ChangeToServerUrl.isTorravioPublisher ? "YOUR_APP_ID_1" : "YOUR_APP_ID_2";
            jsonData["appid"] = sAppId;
            // The signature is computed last, after every field is in place. The returned string,
            // not jsonData itself, is what SendMsg receives.
            string sign = SignatureCtrl.GetSignature(ref jsonData);
            string url = ChangeToServerUrl.GetUrlForAddFavorite();
            ClientToServer.Instance.SendMsg(url, sign, this, null);
        }

        ///<summary>
        /// 客户端post结果
        /// </summary>
        public void ClientPostResult(string sRes)
        {
            // An empty reply or unparseable JSON leaves the increment file in place, so the same
            // increments are sent again on the next upload.
            if (!string.IsNullOrEmpty(sRes))
            {
                LitJson.JsonData json = null;
                try
                {
                    json = LitJson.JsonMapper.ToObject(sRes);
                }
                catch (Exception)
                {
                    json = null;
                }

                if (json != null)
                {
                    string code = json["code"].ToString();
                    if (json["code"].ToString() == "0")
                    {
                        // Deleting only on code 0 keeps unaccepted increments on disk for a later
                        // retry.
                        FileHelper.DeleteFile(MagicTeacher.Src.Business.Collection.CollectionManager.m_IncrementInfoFile);
                    }
                }
            }
        }
    }
}
