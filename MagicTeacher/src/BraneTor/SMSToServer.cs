/*
 * Sends a phone number to the SMS-send URL, or a phone number plus code to the SMS-check URL, as
 * signed JSON through ClientToServer, and reports the replies back through one ReturnMsg callback.
 * Both requests share the single ClientPostResult entry point. The mSendSMS and mCheckSMS flags,
 * set before each request goes out, decide which parser reads the reply. The callback field is
 * shared too, so a later call replaces the handler of an earlier one that is still waiting.
 * Results reach the caller as the strings "ok" or "false", and on-screen prompts report sending,
 * checking and failure.
 */
using System;

namespace BraneTor
{
    /// <summary>
    /// 短信验证
    /// </summary>
    public class SMSToServer : IClientPost
    {
        /// <summary>
        /// Set by SendSMSToServer and cleared in ClientPostResult. It marks the next reply as a
        /// send result.
        /// </summary>
        bool mSendSMS = false;
        /// <summary>
        /// Plays the same role for CheckSMSToServer, but is set only after the phone and code pass
        /// validation.
        /// </summary>
        bool mCheckSMS = false;

        /// <summary>
        /// The send path only ever passes "ok". The check path passes "ok" or "false".
        /// </summary>
        public delegate void ReturnMsg(string sMsg);//返回验证消息
        ReturnMsg m_ReturnMsg;

        #region 发送验证码

        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="sPhoneNum">手机号</param>
        public void SendSMSToServer(string sPhoneNum, ReturnMsg oReturnMsg)
        {
            LitJson.JsonData jd = new LitJson.JsonData();
            jd["type"] = "sendSms";
            jd["phone"] = sPhoneNum;

            // The flag and callback must be in place before the request goes out, because the
            // reply handler reads them.
            mSendSMS = true;
            m_ReturnMsg = oReturnMsg;
           
            // GetSignature takes jd by ref. Its returned string, not jd, is what gets posted.
            string sData = SignatureCtrl.GetSignature(ref jd);
            string sURL = ChangeToServerUrl.GetSMSSendURL();            
            ClientToServer.Instance.SendMsg(sURL, sData, this);

            PromptingUser.Instance.ShowImageCirle("发送中", 3);//字长预留
        }

        /// <summary>
        /// 发送验证码结果
        /// </summary>
        /// <param name="oJD"></param>
        private void ReadSendJson(LitJson.JsonData oJD)
        {
            // A reply of any other type is ignored, with no callback and no prompt.
            if (oJD["type"].ToString().Equals("sendSms"))
            {
                string sdata= oJD["code"].ToString();
                // Code "0" is the only success and the only case that invokes the callback. On any
                // other code the caller hears nothing and the user sees only the prompt.
                if (sdata.Equals("0"))
                {
                    if (m_ReturnMsg != null)
                    {
                        m_ReturnMsg("ok");
                    }
                    //短信发送成功！
                    PromptingUser.Instance.ShowImageLine("发送成功！", 3);
                } 
                else if (sdata.Equals("2"))
                {
                    PromptingUser.Instance.ShowImageLine("输入的手机号有误", 3);
                } 
                else
                {
                    //短信发送失败！
                    PromptingUser.Instance.ShowImageLine("发送失败！", 3);
                }
            }
        }
        #endregion


        #region 短信验证

        /// <summary>
        /// 短信验证
        /// </summary>
        /// <param name="sPhoneNum">手机号</param>
        /// <param name="sCode">验证码</param>
        public void CheckSMSToServer(string sPhoneNum,string sCode, ReturnMsg oReturnMsg)
        {
            // An empty phone, or one that is not exactly 11 characters, returns silently before
            // the callback is stored, so the caller gets no answer. An empty code below does the
            // same.
            if (string.IsNullOrEmpty(sPhoneNum) || sPhoneNum.Length != 11)
            {
                return;
            }

            if (string.IsNullOrEmpty(sCode))
            {
                return;
            }

            // From here on, every rejection reports "false" through this callback.
            m_ReturnMsg = oReturnMsg;
            if (sCode.Length != 6)
            {
                if (m_ReturnMsg != null)
                {
                    m_ReturnMsg("false");
                }
                return;
            }

            int nCode = 0;
            // The code must be six characters that parse as an Int32. For example "012345" passes,
            // and its leading zero survives because sCode, not nCode, is sent. "12a456" fails and
            // reports "false".
            if (!int.TryParse(sCode, out nCode))
            {
                if (m_ReturnMsg != null)
                {
                    m_ReturnMsg("false");
                }
                return;
            }

            mCheckSMS = true;            
            LitJson.JsonData jd = new LitJson.JsonData();
            jd["type"] = "checkSmsCode";
            jd["phone"] = sPhoneNum;
            jd["smsCode"] = sCode;

            string sData = SignatureCtrl.GetSignature(ref jd);
            string sURL = ChangeToServerUrl.GetSMSCheckURL();
            ClientToServer.Instance.SendMsg(sURL, sData, this);

            PromptingUser.Instance.ShowImageCirle("验证中",3);//字长预留
        }

        /// <summary>
        /// 短信验证结果,不管成功与否把结果传到注册时，再判断，因为流程是先验证
        /// </summary>
        /// <param name="oJD"></param>
        private void ReadCheckJson(LitJson.JsonData oJD)
        {
            // Defaults to "false", so a reply of the wrong type or with any non-zero code still
            // reaches the callback as a failure.
            string sCodeState = "false";
            if (oJD["type"].ToString().Equals("checkSmsCode"))
            {
                string code = oJD["code"].ToString();
                if (code.Equals("0"))
                {
                    sCodeState = "ok";                    
                }
                else if (code.Equals("1"))
                {

                }              
            }
            if(m_ReturnMsg != null)
            {
                m_ReturnMsg(sCodeState);
            }
        }
        #endregion //短信验证

        #region IClientPost 成员

        public void ClientPostResult(string sRes)
        {
            // Closes the waiting prompt shown by either request before any result prompt appears.
            PromptingUser.Instance.Close();
            //结果返回                     
           
            if (mSendSMS)
            {
                // Each flag is cleared before parsing, so the next reply is not routed here again
                // even if this one fails.
                mSendSMS = false;

                if (string.IsNullOrEmpty(sRes))
                {
                    PromptingUser.Instance.ShowImageLine("发送失败！", 3);
                    // Returning here also skips the check branch below for this reply.
                    return;
                }
                LitJson.JsonData oJObject = null;
                try
                {
                    oJObject = LitJson.JsonMapper.ToObject(sRes);
                }
                catch (Exception err)
                {
                    oJObject = null;
                }

                if (oJObject == null)
                {
                    PromptingUser.Instance.ShowImageLine("发送失败！", 3);
                    return;
                }

                ReadSendJson(oJObject);
            }

            if (mCheckSMS)
            {
                mCheckSMS = false;

                if (string.IsNullOrEmpty(sRes))
                {
                    PromptingUser.Instance.ShowImageLine("验证失败！", 3);
                    return;
                }
                LitJson.JsonData oJObject = null;
                try
                {
                    oJObject = LitJson.JsonMapper.ToObject(sRes);
                }
                catch (Exception err)
                {
                    oJObject = null;
                }

                // Unlike a negative reply, an empty or unparsable reply reaches no callback, so a
                // caller waiting for "ok" or "false" gets nothing.
                if (oJObject == null)
                {
                    PromptingUser.Instance.ShowImageLine("验证失败", 3);
                    return;
                }

                ReadCheckJson(oJObject);
            }
        }
        #endregion
    }
}
