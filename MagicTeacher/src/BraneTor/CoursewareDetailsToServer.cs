/*
 * Asks the web endpoint for a courseware detail page URL and reports it through the OnSetDetailUrl
 * event. GetCoursewareDetailUrl builds a coursePage JSON request from the courseware's realID and
 * the current user's phone number and unionID, then sends it as form text via SendMsgOld. The
 * response arrives later in ClientPostResult, on the background thread that SendMsgToServer
 * started for the post.
 */
using BraneTor;
using System;
using LitJson;


namespace BraneTor
{
    /// <summary>
    /// 获取课件详情的URL的类
    /// </summary>
    public class CoursewareDetailsToServer : IClientPost
    {
        public delegate void SetDetailUrl(string sUrl);
        public event SetDetailUrl OnSetDetailUrl;


        /// <summary>
        /// 根据课件ID，查询课件详情URL
        /// </summary>
        /// <param name="oCoursewareBean"></param>
        public void GetCoursewareDetailUrl(CoursewareBean oCoursewareBean)
        {
            string sType = "coursePage";

            JsonData jd = new JsonData();
            jd["type"] = sType;
            jd["data"] = new JsonData();
            jd["data"]["couId"] = oCoursewareBean.realID;
            var cu = UserMsgToServer.Instance.userInfo.phoneNum;
            jd["data"]["appUserPhone"] = cu;
            jd["data"]["unionID"] = UserMsgToServer.Instance.userInfo.unionID;//如果有推荐人要传入推荐人的ID

            // The JSON is sent as the value of a single form field named coursePagePc, which
            // matches the form-encoded content type that SendMsgOld uses.
            string sSignature = "coursePagePc=" + jd.ToJson();
            string sUrl = ChangeToServerUrl.GetUrlForWeb();

            ClientToServer.Instance.SendMsgOld(sUrl, sSignature, this);
        }

        public void ClientPostResult(string sRes)
        {
            // An empty reply, unparsable text and a reply of any type other than coursePageRes all
            // end without raising the event.
            if (string.IsNullOrEmpty(sRes))
            {
                return;
            }
            LitJson.JsonData jd = null;
            try
            {
                jd = LitJson.JsonMapper.ToObject(sRes);
            }
            catch(Exception)
            {
                jd = null;
            }
            if (jd == null)
            {
                return;
            }

            if (jd["type"].ToString() == "coursePageRes")
            {
                string sUrl = "http://" + jd["data"]["url"].ToString();

                if (OnSetDetailUrl != null)
                {
                    OnSetDetailUrl(sUrl);
                }
            }
        }
    }
}
