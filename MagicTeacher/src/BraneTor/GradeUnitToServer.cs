/*
 * Requests the grade and unit list changed since the newest locally known update time and hands
 * non-empty results to BookInfoList. A single lazily created instance sends a signed
 * getCourseUnitList request through ClientToServer.SendMsg. As the receiver, the instance gets the
 * reply in ClientPostResult, which parses it. ReadJson then passes it on only for a matching type,
 * a code of 0 and a non-empty list.
 */
using System;
using LitJson;
using MagicTeacher.Models.Utils.Beans;


namespace BraneTor
{
    class GradeUnitToServer : IClientPost
    {
        private static GradeUnitToServer s_Instance;

        /// <summary>
        /// Created on first access; the private constructor makes this getter the only way to
        /// obtain an instance.
        /// </summary>
        public static GradeUnitToServer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new GradeUnitToServer();
                }

                return s_Instance;
            }
        }

        private GradeUnitToServer()
        { }

        public void GetMsgPost()
        {
            string burl = BookInfoList.GetInstance().maxUpdateTime;
            JsonData jd = new JsonData();
            jd["type"] = "getCourseUnitList";
            jd["maxUpdateTime"] = BookInfoList.GetInstance().maxUpdateTime;//数据库中所有年级册和单元的最大时间
            string sSignature = SignatureCtrl.GetSignature(ref jd);
            string sUrl = ClientToServer.Instance.url + "getCourseUnitList";

            ClientToServer.Instance.SendMsg(sUrl, sSignature, this);
        }

        /// <summary>
        /// 服务器的返回值地址
        /// </summary>
        /// <param name="sRes"></param>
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
            // An unparsable reply is dropped here with no callback or prompt.
            if (jd != null)
            {
                ReadJson(jd);
            }
        }

        /// <summary>
        /// 拼接数据
        /// </summary>
        /// <param name="oJD"></param>
        private void ReadJson(JsonData oJD)
        {
            // Replies of any other type are ignored.
            if (oJD["type"].ToString().Equals("getCourseUnitList"))
            {
                string sCode = oJD["code"].ToString();//返回值是0是成功，1是失败
                if (sCode.Equals("0"))
                {
                    //如果这个json啥也没返回 ，那么可能是服务器上没有更新数据，就直接返回
                    string jsontString = oJD["data"]["list"].ToJson();
                    if (jsontString.Equals("[]"))
                    {
                        return;
                    }
                    // Receives the whole reply object rather than the extracted list.
                    BookInfoList.GetInstance().ReadServerJson(oJD);
                }
            }
        }
    }
}
