/*
 * Each instance is made with new rather than through a shared Instance, and it acts as the
 * callback for its own request. The province, city, area and school texts are sent unchanged
 * together with the current user's appUserID.
 */
using BraneTor;

namespace MagicTeacher.Src.Networks.ToServer.PersonalCenterToServer
{
    /// <summary>
    /// Sends the school the user picked in SetSchoolWindow to bindApiPc (signed, like the other
    /// user requests). A reply with code "0" tells the user it was saved.
    /// </summary>
    class SelectSchoolToServer : IClientPost
    {
        public SelectSchoolToServer()
        {
        }

        public void SendSchoolMsg(string sProvince, string sCity, string sArea, string sSchool)
        {
            LitJson.JsonData jd = new LitJson.JsonData();
            jd["type"] = "bindApiPc";
            jd["userId"] = ClientToServer.Instance.GetUserInfo().appUserID;
            jd["province"] = sProvince;
            jd["city"] = sCity;
            jd["area"] = sArea;
            jd["school"] = sSchool;
            string sMsg = SignatureCtrl.GetSignature(ref jd);
            ClientToServer.Instance.SendMsg(ChangeToServerUrl.GetUrlForBindSchool(), sMsg, this);
        }

        public void ClientPostResult(string sRes)
        {
            if (string.IsNullOrEmpty(sRes))
                return;
            LitJson.JsonData jd = null;
            try
            {
                jd = LitJson.JsonMapper.ToObject(sRes);
            }
            catch (System.Exception)
            {
                jd = null;
            }
            if (jd == null)
                return;
            // Any other code, an empty reply or unparsable text shows no prompt, so the user sees
            // nothing on failure.
            if (jd["code"].ToString() == "0")
            {
                PromptingUser.Instance.ShowImageLine("学校设置成功", 3);
            }
        }
    }
}
