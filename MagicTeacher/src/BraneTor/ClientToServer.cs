/*
 * Routes client requests to the server through one lazily created shared instance. The private
 * constructor builds the device, user-state and information helpers once. The base API address is
 * recomputed on every read from ChangeToServerUrl. Each send method first checks
 * StartNetworkingSorting for a successful, non-local startup. If the check passes, it starts a
 * SendMsgToServer, which posts on a background thread and calls the IClientPost back; otherwise it
 * closes the PromptingUser prompt and sends nothing.
 */
using System.Security.Cryptography;
using LitJson;

namespace BraneTor
{
    /// <summary>
    /// The generic SendMsg hands this carrier to SendMsgToServer, which sets value to the raw
    /// response text once the reply has been read.
    /// </summary>
    public class ServerReturnResult
    {
        public string key { get; set; }
        public string value { get; set; }  
    }
    public class ClientToServer
    {
        private static ClientToServer s_Instance;

        public static ClientToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new ClientToServer();
                }

                return s_Instance;
            }
        }

        public string url
        {
            get
            {
                // Not cached: each read rebuilds the address from the current server URL plus the
                // API path, so a later SetServerUrl takes effect on the next read.
                string surl = ChangeToServerUrl.GetNewUrl();

                return surl;
            }
        }

        public DeviceToServer deviceToServer
        { get; private set; }

        public UserStateToServer userStateToServer
        { get; private set; }

        public InformationToServer informationToServer
        { get; private set; }

        private ClientToServer()
        {
            deviceToServer = new DeviceToServer();
            userStateToServer = new UserStateToServer();
            informationToServer = new InformationToServer();
        }

        public UserInfo GetUserInfo()
        {
            return UserMsgToServer.Instance.userInfo;
        }

        public void SendMsg<T>(string sUrl, string sPostData, IClientPost oPostResult, T oServerReturnResult) where T : ServerReturnResult
        {
            if (StartNetworkingSorting.Instance.isSuccess && !StartNetworkingSorting.Instance.isLocalMode)
            {
                // The object is not kept; its constructor starts the background post, and the
                // reply comes back through oPostResult.
                new SendMsgToServer(sUrl, sPostData, oPostResult, oServerReturnResult);
            }
            else
            {
                PromptingUser.Instance.Close();
            }
        }

        public void SendMsg(string sUrl, string sPostData, IClientPost oPostResult, HttpPostError oHttpPostError = null)
        {
            if (StartNetworkingSorting.Instance.isSuccess && !StartNetworkingSorting.Instance.isLocalMode)
            {
                // Posts with a JSON content type; SendMsgOld below differs only in posting as
                // form-encoded text.
                new SendMsgToServer(sUrl, sPostData, HttpPostType.JSON, oPostResult, oHttpPostError);
            }
            else
            {
                PromptingUser.Instance.Close();
            }
        }

        public void SendMsgOld(string sUrl, string sPostData, IClientPost oPostResult, HttpPostError oHttpPostError = null)
        {
            if (StartNetworkingSorting.Instance.isSuccess && !StartNetworkingSorting.Instance.isLocalMode)
            {
                new SendMsgToServer(sUrl, sPostData, HttpPostType.TEXT, oPostResult, oHttpPostError);
            }
            else
            {
                PromptingUser.Instance.Close();
            }
        }

        public void GetUserStatePost()
        {
            userStateToServer.GetUserStatePost(GetUserInfo());
        }
    }
}
