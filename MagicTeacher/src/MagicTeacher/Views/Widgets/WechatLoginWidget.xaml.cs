/*
 * WeChat QR-code login: Update loads a login page for a fresh device-and-time identifier into a
 * WebBrowser and starts polling the server with that identifier. Polling repeats through
 * WaitSecondHelper while m_OpenLogining is true; a success event or Reset clears the flag, and the
 * next tick does nothing. After success, OnBindPhone is raised on the UI thread if the account has
 * no bound phone.
 */
using BraneTor;
using mshtml;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
namespace MagicTeacher.Views.Widgets
{
    public partial class WechatLoginWidget : UserControl
    {
        public delegate void BindPhone();
        public event BindPhone OnBindPhone;
        private WaitSecondHelper oWaitSecondHelper;
        private string m_Uuid;
        private bool m_OpenLogining;
        public WechatLoginWidget()
        {
            oWaitSecondHelper = new WaitSecondHelper();
            UserMsgToServer.Instance.wechatToServer.OnWeChatLoginSuccess += new BraneTor.WechatToServer.WeChatLoginSuccess(WeChatLogionSuccess);
            InitializeComponent();
            // Silent mode is reapplied after every navigation, not only the first page.
            wbWechatCode.Navigated += (sender, args) => { WebSeting.SetSilent(wbWechatCode, true); };
            WebSeting.SetWebBrowserFeatures(11);
        }

        public void Update()
        {
            m_OpenLogining = true;

            // Identifier is the device id plus the current timestamp, so each Update produces a
            // new login session for both the page and the polls.
            m_Uuid = ApplicationInfo.deviceUniqueIdentifier + TimeStampCtrl.GetCurSystemTimeStamp();
            string url = ChangeToServerUrl.GetUrlForWeChatLogon() + m_Uuid;
            try
            {
                wbWechatCode.Source = new Uri(url);
                StartCheckRes();
            }
            catch
            {
                PromptingUser.Instance.ShowImageLine("微信登录异常，请用手机号登录。", 3f);
            }
        }

        private void StartCheckRes()
        {
            LogHelper.Log("2");
            oWaitSecondHelper.StartWaitTimer(2,WaitTimeEnd);
        }

        private void WaitTimeEnd()
        {
            if (m_OpenLogining)
            {
                LogHelper.Log("2Second");
                UserMsgToServer.Instance.wechatToServer.LoginInByWechatPcPost(m_Uuid);
                // The wait is restarted only while login is open, so clearing m_OpenLogining ends
                // the polling loop.
                StartCheckRes();
            }
        }

        private void WeChatLogionSuccess(bool bHasBind)
        {
            m_OpenLogining = false;
            LogHelper.Log("bHasBind:" +bHasBind);
            // Invoke runs synchronously on the UI thread, so OnBindPhone handlers finish before
            // this handler returns.
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (!bHasBind)
                {
                    if (OnBindPhone != null)
                        OnBindPhone();
                }
            }));
        }

        public void Reset()
        {
            m_OpenLogining = false;
        }

        private void wbWechatCode_LoadCompleted(object sender, NavigationEventArgs e)
        {
            dynamic doc = wbWechatCode.Document;
            // Hides overflow and turns off body scrolling so the QR page shows without scrollbars
            // in the browser.
            doc.documentElement.style.overflow = "hidden";
            doc.body.setAttribute("scroll", "no", 1);
        }
    }
}
