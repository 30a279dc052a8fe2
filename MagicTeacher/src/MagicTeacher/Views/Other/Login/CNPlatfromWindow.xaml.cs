/*
 * A WPF window that links an account by phone: it takes an 11-digit phone number and a 6-digit SMS
 * code, checks the code with the server, and then posts a connect request. Digit-only input and
 * length checks set m_PhoneNumIsOk, and a verified code sets m_MessageCodeIsOk.
 * CheckIsCanResetting enables the submit button only when both flags are true. DoReturnMsg applies
 * the server's verdict on the UI thread. btnSend_Click hands the phone number to
 * PlatformFirstToServer, which signs and sends the request and reports back through its success
 * and failure events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MagicTeacher.Componets;
using BraneTor;
using LitJson;

namespace MagicTeacher.Views.Other.Login
{
    /// <summary>
    /// CNPlatfromWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CNPlatfromWindow : System.Windows.Window
    {
        bool m_PhoneNumIsOk;
        bool m_MessageCodeIsOk;
        string m_MessageCode;
        /// <summary>
        /// Matches any run of non-digit characters; tb_PreviewTextInput uses it to reject such
        /// input.
        /// </summary>
        private System.Text.RegularExpressions.Regex m_Regex =
            new System.Text.RegularExpressions.Regex("[^0-9]+");
        private System.Timers.Timer m_Timer;
        public CNPlatfromWindow()
        {
            InitializeComponent();
            if (WebLoadCtr.webUsername != null) {
                userName.Text = WebLoadCtr.webUsername;
            }
            LoginWindow.instence.SetHitVisible(false);
            // One-shot 500 ms timer: AutoReset is false, so OnTimerElapsed hides the login
            // window's hit once shortly after opening.
            m_Timer = new System.Timers.Timer();
            m_Timer.Interval = 500;
            m_Timer.Enabled = true;
            m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerElapsed);
            m_Timer.AutoReset = false;
            // On close, this stops the timer so it can't fire later, and gives the login window
            // its hit visibility back.
            Closed += (s, e) => { m_Timer.Enabled = false; LoginWindow.instence.SetHitVisible(true); };
        }
        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (this) {
                LoginWindow.instence.SetHitVisible(false);
            }
        }

        public CNPlatfromWindow(string sNum)
            : this()
        {
            // The number is prefilled and marked valid only when it has exactly 11 characters; any
            // other value leaves the box empty.
            if (!string.IsNullOrEmpty(sNum) && sNum.Length == 11) {
                tbPhoneNum.Text = sNum;
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
            }
        }

        private void tbPhoneNum_LostFocus(object sender, RoutedEventArgs e)
        {
            // JudgeResultProperty is set to 1 for an accepted value, 0 for an empty box and -1 for
            // an error; tbMessageCode uses the same scheme.
            if (tbPhoneNum.Text.Length == 11) {
                tbErrorHint1.Visibility = Visibility.Hidden;
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
            } else if (string.IsNullOrEmpty(tbPhoneNum.Text)) {
                tbErrorHint1.Visibility = Visibility.Hidden;
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
            } else {
                tbErrorHint1.Visibility = Visibility.Visible;
                tbErrorHint1.Text = "您输入的手机号有误！";
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
            }
        }

        private void tb_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text, so "a" is blocked while "5" gets
            // through.
            e.Handled = m_Regex.IsMatch(e.Text);
        }

        private void tbPhoneNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnClearPhone.Visibility = (tbPhoneNum.Text.Length == 0) ? Visibility.Hidden : Visibility.Visible;
            // Only the length is checked here; digits are enforced by tb_PreviewTextInput.
            m_PhoneNumIsOk = (tbPhoneNum.Text.Length == 11);
            CheckIsCanResetting(m_PhoneNumIsOk, m_MessageCodeIsOk);
        }

        private void CheckIsCanResetting(bool bPhoneNumIsOk, bool bMessageCodeIsOk)
        {
            // Same as bPhoneNumIsOk && bMessageCodeIsOk.
            btnResettingPassword.IsEnabled = bPhoneNumIsOk ? bMessageCodeIsOk : false;
        }

        private void btnGetMessageCode_Click(object sender, RoutedEventArgs e)
        {
            // The returned value seeds m_MessageCode, which tbMessageCode_TextChanged restores
            // when input runs too long.
            m_MessageCode = new SmsCodeCon().GetSMSCode(tbPhoneNum.Text, lblShowTime, btnGetMessageCode, this);
        }
 
        private void tbMessageCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(tbMessageCode.Text)) {
                if (tbMessageCode.Text.Length > 6) {
                    // Input longer than 6 characters reverts to the last accepted text; "1234567"
                    // becomes "123456", which raises TextChanged again.
                    tbMessageCode.Text = m_MessageCode;
                } else {
                    m_MessageCode = tbMessageCode.Text;
                    //当为6位就发送
                    if (tbMessageCode.Text.Length == 6) {
                        SMSToServer oSMSToServer = new SMSToServer();
                        // Verification is asynchronous, and the result arrives through
                        // DoReturnMsg.
                        oSMSToServer.CheckSMSToServer(tbPhoneNum.Text, tbMessageCode.Text, new SMSToServer.ReturnMsg(DoReturnMsg));
                    }
                }
            }
        }

        /// <summary>
        /// Only the exact string "ok" counts as success; anything else clears m_MessageCodeIsOk.
        /// BeginInvoke moves the UI updates onto the dispatcher thread, because the callback may
        /// come from elsewhere.
        /// </summary>
        private void DoReturnMsg(string sMsg)
        {
            this.Dispatcher.BeginInvoke(new Action(
            () =>
            {
                if (sMsg.Equals("ok")) {
                    tbErrorHint3.Visibility = Visibility.Hidden;
                    tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                    m_MessageCodeIsOk = true;
                    // After success, the phone box, code box and clear button are locked, so the
                    // verified pair can't be edited.
                    tbMessageCode.IsEnabled = false;
                    tbPhoneNum.IsEnabled = false;
                    btnClearPhone.IsEnabled = false;
                } else {
                    m_MessageCodeIsOk = false;
                    if (string.IsNullOrEmpty(tbMessageCode.Text)) {
                        tbErrorHint3.Visibility = Visibility.Hidden;
                        tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
                    } else {
                        tbErrorHint3.Visibility = Visibility.Visible;
                        tbErrorHint3.Text = "输入的验证码错误！";
                        tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
                    }
                    
                }
                CheckIsCanResetting(m_PhoneNumIsOk, m_MessageCodeIsOk);
            }));
        }

        private void tbMessageCode_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbMessageCode.Text.Length != 6) {
                // Leaving the box with a code that isn't 6 characters long is treated as a failed
                // check. An empty box resets to neutral and shows no error.
                DoReturnMsg("false");
            }
            CheckIsCanResetting(m_PhoneNumIsOk, m_MessageCodeIsOk);
        }

        private void tbPhoneNum_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint1.Visibility = Visibility.Hidden;
            tbPhoneNum.SelectionStart = tbPhoneNum.Text.Length;
        }

        private void tbMessageCode_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint3.Visibility = Visibility.Hidden;
            tbMessageCode.SelectionStart = tbMessageCode.Text.Length;
        }

        public void DoOnLogin()
        {
            StartNetworkingSorting.Instance.WebDataLogin();
        }

        private void DoOnLoginFailed()
        {
            PromptingUser.Instance.ShowImageLine("连接失败，请重试！", 3);
        }

        private void btnClearPhone_Click(object sender, RoutedEventArgs e)
        {
            tbPhoneNum.Text="";
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // Stops any pending timer tick before the login window's hit is shown again at the end
            // of this method.
            m_Timer.Enabled = false;
            WebLoadCtr.password = tbPhoneNum.Text;
            WebLoadCtr.phoneNum = tbPhoneNum.Text;      
            PlatformFirstToServer oPHTS=new PlatformFirstToServer();
            // Both handlers are attached before the post, and the window closes right after it, so
            // the result arrives after close.
            oPHTS.OnChangeResultSuccessEvent += new PlatformFirstToServer.ChangeResult(DoOnLogin);
            oPHTS.OnChangeResultFailedEvent += new PlatformFirstToServer.ChangeResult(DoOnLoginFailed);
            oPHTS.ChangePasswordPost();          
            LoginWindow.instence.SetHitVisible(true);
            Close();
        }
    }
}

public class PlatformFirstToServer : IClientPost
{
    public delegate void ChangeResult();
    public event ChangeResult OnChangeResultFailedEvent;
    public event ChangeResult OnChangeResultSuccessEvent;

    /// <summary>
    /// Builds a JSON request from the WebLoadCtr fields and a device token. It signs the request,
    /// passing oJD by ref, and sends it with this as the callback target, so ClientPostResult
    /// receives the response.
    /// </summary>
    public void ChangePasswordPost()
    {
        JsonData oJD = new JsonData();
        oJD["type"] = "connectAction";
        oJD["userPhone"] = WebLoadCtr.phoneNum;
        oJD["personId"] = WebLoadCtr.personId;
        oJD["userName"] = WebLoadCtr.webUsername;
        oJD["token"] = DeviceTokenCtr.GetToken();
        string sSignature = SignatureCtrl.GetSignature(ref oJD);
        string sUrl = ChangeToServerUrl.PlatformConnectActionUrl();
        ClientToServer.Instance.SendMsg(sUrl, sSignature, this);
    }

    public void ClientPostResult(string sRes)
    {
        // An empty response and JSON that won't parse both raise the failure event, and only if it
        // has a subscriber.
        if (string.IsNullOrEmpty(sRes)) {
            if (OnChangeResultFailedEvent != null) {
                OnChangeResultFailedEvent();
            }
            return;
        }
        JsonData oJD = null;
        try {
            oJD = JsonMapper.ToObject(sRes);
        } catch (Exception) {
            oJD = null;
        }
        if (oJD == null) {
            if (OnChangeResultFailedEvent != null) {
                OnChangeResultFailedEvent();
            }
            return;
        }
        CheckAppUserRes(oJD);
    }

    private void CheckAppUserRes(JsonData oJD)
    {
        // Responses of any other type are dropped without raising either event.
        if (oJD["type"].ToString() == "connectAction") { 		            
          if (oJD["code"].ToString() == "0")
          {
              // On code "0", the password from backData.pass is stored before the success event
              // fires; other codes show the server's msg text instead.
              WebLoadCtr.password = oJD["backData"]["pass"].ToString();
              if (OnChangeResultSuccessEvent != null)
              {
                  OnChangeResultSuccessEvent();
              }
          }
          else {
              PromptingUser.Instance.ShowImageLine(oJD["msg"].ToString(), 3);
          }
        }
    }
}
