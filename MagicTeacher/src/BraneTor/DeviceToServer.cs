/*
 * Fetches and removes the current user's bound devices. Each request builds a type-tagged JSON
 * object, signs it with SignatureCtrl and posts it via ClientToServer.SendMsg, with this object as
 * the receiver. ClientPostResult parses the reply and passes it to both response handlers; each
 * acts only on its own type and a code of 0. A successful device list replaces the static
 * deviceMsg list. The overloads that take an IClientPost store it as a one-shot listener, which
 * DoResult notifies with the request type and then clears.
 */
using System;
using System.Collections.Generic;
using LitJson;


namespace BraneTor
{
    public class DeviceMsg
    {
        public int sadId { get; private set; }
        public string deviceID { get; private set; }
        /// <summary>
        /// Convert.ToDateTime parses with the current culture, so an unparsable loginTime makes
        /// this constructor throw.
        /// </summary>
        public DateTime loginTime { get; private set; }
        public string deviceName { get; private set; }

        public DeviceMsg(int nSadId, string sDeviceID, string sLoginTime, string sDeviceName)
        {
            sadId = nSadId;
            deviceID = sDeviceID;
            deviceName = sDeviceName;
            loginTime = Convert.ToDateTime(sLoginTime);
        }
    }

    public class DeviceToServer : IClientPost
    {
        /// <summary>
        /// Holds one listener at a time; the listener-taking overloads set it, and it is cleared
        /// after one notification.
        /// </summary>
        private IClientPost m_IClientPost;

        /// <summary>
        /// Static, so every DeviceToServer shares one list, and each constructor call replaces it
        /// with a fresh empty list.
        /// </summary>
        public static List<DeviceMsg> deviceMsg { get; private set; }

        public DeviceToServer()
        {
            deviceMsg = new List<DeviceMsg>();
        }

        public void GetDeviceListPost(IClientPost oIClientPost)
        {
            m_IClientPost = oIClientPost;

            GetDeviceListPost(ClientToServer.Instance.GetUserInfo().appUserID);
        }

        public void GetDeviceListPost(string sUserID)
        {
            JsonData jd = new JsonData();
            jd["type"] = "getDeviceList";
            jd["userId"] = sUserID;
            string sSignature = SignatureCtrl.GetSignature(ref jd);
            string sUrl = ClientToServer.Instance.url + "getDeviceList";

            ClientToServer.Instance.SendMsg(sUrl, sSignature, this);
        }

        public void RemoveDevicesPost(string[] sSadIds, IClientPost oIClientPost)
        {
            m_IClientPost = oIClientPost;

            RemoveDevicesPost(ClientToServer.Instance.GetUserInfo().appUserID, sSadIds);
        }

        public void RemoveDevicesPost(string sUserID, string[] sSadIds)
        {
            JsonData jd = new JsonData();
            jd["type"] = "removeDevices";
            jd["userId"] = sUserID;
            jd["sadIds"] = GetSadIds(sSadIds);
            string sSignature = SignatureCtrl.GetSignature(ref jd);
            string sUrl = ClientToServer.Instance.url + "removeDevices";

            ClientToServer.Instance.SendMsg(sUrl, sSignature, this);
        }

        /// <summary>
        /// Joins the ids with commas, e.g. {"3","7","9"} gives "3,7,9"; an empty array gives an
        /// empty string.
        /// </summary>
        private string GetSadIds(string[] sSadIds)
        {
            string sTemp = "";

            if (sSadIds.Length >= 1)
            {
                sTemp = sSadIds[0];
                for (int i = 1; i < sSadIds.Length; i++)
                {
                    sTemp = sTemp + "," + sSadIds[i];
                }
            }

            return sTemp;
        }




        public void ClientPostResult(string sRes)
        {
            if (string.IsNullOrEmpty(sRes))
                return;
            JsonData jd = null;
            try
            {
                jd = JsonMapper.ToObject(sRes);
            }
            catch (Exception)
            {
                jd = null;
            }
            if (jd != null)
            {
                DeviceListRes(jd);
                RemoveDeviceRes(jd);
            }
        }

        private void DeviceListRes(JsonData oJD)
        {
            if (oJD["type"].ToString().Equals("getDeviceList"))
            {
                Console.WriteLine("拿到的绑定设备信息 DeviceListRes============="+ oJD.ToJson().ToString());
                string sCode = oJD["code"].ToString();
                if (sCode.Equals("0"))
                {
                    // Cleared only after a success code, so a failed request leaves the previous
                    // list in place.
                    deviceMsg.Clear();
                    for (int i = 0; i < oJD["data"]["list"].Count; i++)
                    {
                        // int.Parse throws if a sadId is not an integer string, and only the JSON
                        // parsing in ClientPostResult sits inside the try.
                        int nSadId = int.Parse(oJD["data"]["list"][i]["sadId"].ToString());
                        string sDeviceID = oJD["data"]["list"][i]["deviceID"].ToString();
                        string sLoginTime = oJD["data"]["list"][i]["loginTime"].ToString();
                        string sDeviceName = oJD["data"]["list"][i]["deviceName"].ToString();

                        DeviceMsg oDeviceMsg = new DeviceMsg(nSadId, sDeviceID, sLoginTime, sDeviceName);
                        deviceMsg.Add(oDeviceMsg);
                    }
                    DoResult("getDeviceList");
                }
            }
        }

        private void RemoveDeviceRes(JsonData oJD)
        {
            if (oJD["type"].ToString().Equals("removeDevices"))
            {
                 string sCode = oJD["code"].ToString();
                 if (sCode.Equals("0"))
                 {
                     DoResult("removeDevices");
                 }
            }
        }

        private void DoResult(string sType)
        {
            if (m_IClientPost != null)
            {
                // The listener receives the type string rather than the reply; the device data is
                // read from the static deviceMsg list.
                m_IClientPost.ClientPostResult(sType);
                m_IClientPost = null;
            }
        }
        
    }
}
