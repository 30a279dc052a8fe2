/*
 * Runs a password-reset window in which the user enters a phone number, a picture captcha, an SMS
 * code and a new password. Four flags record whether each input is valid. Every text change
 * recomputes them through CheckIsCanResetting, which enables the reset button only when all four
 * are true. A 6-digit SMS code is checked by the server, and DoReturnMsg receives the answer on
 * the UI thread. The reset click hands a UserInfo to PlatformUrserToServer, which posts a signed
 * JSON request and turns the server's reply into a success or failure event; on success the window
 * closes after about one second.
 */
namespace MagicTeacher.Views.Other.Login
{
    using BraneTor;
    using LitJson;
    using MagicTeacher.Componets;
    using MagicTeacher.Src.Commons;
    using System;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Controls;

    /// <summary>
    /// ChangePasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChangePasswordWindow : Window
    {
        /// <summary>
        /// The four validity flags are what CheckIsCanResetting combines; each is refreshed by its
        /// own TextChanged handler, or by DoReturnMsg for the SMS code.
        /// </summary>
        private bool m_PhoneNumIsOk;
        private bool m_PasswordIsOk;
        private bool m_MessageCodeIsOk;
        private bool m_VerificationCodeIsOk;
        /// <summary>
        /// Receives the password text only when the password box loses focus with a length of 6 to
        /// 12, and is what the reset request sends.
        /// </summary>
        private string m_UserPassWord;

        /// <summary>
        /// Matches one or more non-digit characters, so any input containing a non-digit is blocked
        /// by tb_PreviewTextInput.
        /// </summary>
        private Regex m_Regex = new Regex(@"[^0-9]+");
        /// <summary>
        /// Holds the last SMS-code text of at most 6 characters, or the value returned by
        /// GetSMSCode; tbMessageCode_TextChanged restores it when input grows past 6 characters.
        /// </summary>
        private string m_MessageCode;
        /// <summary>
        /// Text of the captcha currently shown, written through the out parameter each time the
        /// image is regenerated.
        /// </summary>
        private string m_ShowCode;
        private WaitSecondHelper m_WaitSecondHelper;

        PlatformUrserToServer oPlatformUrserToServer;

        public ChangePasswordWindow()
        {
            InitializeComponent();
            
            this.oPlatformUrserToServer = new PlatformUrserToServer();
            // Both outcome events are wired before any request can be sent, so a reply is never
            // raised with no handler.
            this.oPlatformUrserToServer.OnChangeResultFailedEvent += new PlatformUrserToServer.ChangeResult(oPlatformUrserToServer_OnChangeResultFailedEvent);
            this.oPlatformUrserToServer.OnChangeResultSuccessEvent += new PlatformUrserToServer.ChangeResult(oPlatformUrserToServer_OnChangeResultSuccessEvent);
            this.m_WaitSecondHelper = new WaitSecondHelper();

            // The fixed value is 11 characters long, so it passes the length check and fills the
            // phone box; the call also draws the first captcha.
            this.SetChangePasswordWindow("13800000000");
        }

        void oPlatformUrserToServer_OnChangeResultSuccessEvent()
        {
            // The prompt and timer are started through the dispatcher so they run on the window's
            // thread, whatever thread raises the event.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                BraneTor.PromptingUser.Instance.ShowImageLine("修改成功！", 3);

                // After 1.0 second the helper calls WaitTimeEnd, which closes the window.
                this.m_WaitSecondHelper.StartWaitTimer(1.0f, WaitTimeEnd);
            }));
        }

        void oPlatformUrserToServer_OnChangeResultFailedEvent()
        {
            BraneTor.PromptingUser.Instance.ShowImageLine("修改失败", 3);
        }

        private void WaitTimeEnd()
        {
            // The timer callback is marshaled back to the window's thread before Close.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Close();
            }));
        }
        /// <summary>
        /// 设置手机号码
        /// </summary>
        /// <param name="sNum"></param>
        public void SetChangePasswordWindow(string sNum)
        {
            // A null, empty or non-11-character value leaves the phone box unchanged, but the
            // captcha is still regenerated.
            if (!string.IsNullOrEmpty(sNum) && sNum.Length == 11)
            {
                this.tbPhoneNum.Text = sNum;
            }
            SetShowCode();
        }
        /// <summary>
        /// 设置验证码信息
        /// </summary>
        private void SetShowCode()
        {
            imgShowCode.Source = VerifyCodeHelper.CreateCodeImage(out m_ShowCode, 60, 30);
        }

        private void btnResettingPassword_Click(object sender, RoutedEventArgs e)
        {
            // UserInfo carries the phone and password; ChangePasswordPost reads only its password
            // and appUserID.
            string sUserID = BraneTor.UserMsgToServer.Instance.userInfo.appUserID;
            UserInfo oUserInfo = new UserInfo(null, null, null, this.tbPhoneNum.Text, m_UserPassWord, sUserID, null);
            
            this.oPlatformUrserToServer.ChangePasswordPost(oUserInfo);

            // Only a waiting prompt is shown here; the outcome arrives later through the success
            // or failure event.
            BraneTor.PromptingUser.Instance.ShowImageCirle("请求中", 3);
        }
        /// <summary>
        /// 注册密码框获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pwdPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint4.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// 注册密码框失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pwdPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The secure password is copied to an unmanaged BSTR, read into a managed string, and
            // the BSTR is then zeroed and freed.
            var strPassword = pwdPassword.SecurePassword;
            var valuePtr = Marshal.SecureStringToBSTR(strPassword);
            string result = Marshal.PtrToStringBSTR(valuePtr);//转换为string
            Marshal.ZeroFreeBSTR(valuePtr);

            // The range is inclusive: 6 characters such as "abc123" are accepted, and 13
            // characters fall through to the error branch.
            if (result.Length >= 6 && result.Length <= 12)
            {
                m_UserPassWord = result;
                tbErrorHint4.Visibility = Visibility.Hidden;
                // JudgeResultProperty is set to 1 for valid, 0 for empty or neutral and -1 for an
                // error, the same scale the other fields use.
                pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/FocusLock.png", UriKind.Relative));
                return;
            }
            // An empty box clears the hint instead of showing an error.
            if (string.IsNullOrEmpty(result))
            {
                tbErrorHint4.Visibility = Visibility.Hidden;
                pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
            }
            else
            {
                tbErrorHint4.Visibility = Visibility.Visible;
                tbErrorHint4.Text = "密码长度为6-12位！";
                pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
            }
            imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/NormalLock.png", UriKind.Relative));
        }
        /// <summary>
        /// 注册密码框内容改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var strPassword = pwdPassword.SecurePassword;
            var valuePtr = Marshal.SecureStringToBSTR(strPassword);
            string result = Marshal.PtrToStringBSTR(valuePtr);//转换为string
            Marshal.ZeroFreeBSTR(valuePtr);

            // Uses the same 6 to 12 rule as LostFocus but only updates the flag; the stored
            // password text changes on focus loss.
            m_PasswordIsOk = (result.Length >= 6 && result.Length <= 12);
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk);
        }



        /// <summary>
        /// 信息框获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbMessageCode_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint3.Visibility = Visibility.Hidden;
            // Places the caret at the end of the existing text.
            tbMessageCode.SelectionStart = tbMessageCode.Text.Length;
        }
        /// <summary>
        /// 信息框失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbMessageCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any length other than 6 is reported as a failed check; exactly 6 characters were
            // already sent to the server by tbMessageCode_TextChanged.
            if (tbMessageCode.Text.Length != 6)
            {
                //不是六位
                DoReturnMsg("false");
            }
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk);
        }
        /// <summary>
        /// 返回结果
        /// </summary>
        /// <param name="sMsg"></param>
        void DoReturnMsg(string sMsg)
        {
            // Runs on the window's thread because the server check may call back from another
            // thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only the exact string "ok" counts as success.
                if (sMsg.Equals("ok"))
                {
                    tbErrorHint3.Visibility = Visibility.Hidden;
                    tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                    m_MessageCodeIsOk = true;
                    // After a successful check, the message, captcha and phone inputs and the
                    // captcha image are disabled so the verified phone number can no longer
                    // change.
                    tbMessageCode.IsEnabled = false;
                    tbVerificationCode.IsEnabled = false;
                    tbPhoneNum.IsEnabled = false;
                    imgShowCode.IsEnabled = false;
                }
                else
                {
                    m_MessageCodeIsOk = false;
                    // An empty box shows no error and resets the marker to neutral.
                    if(string.IsNullOrEmpty(tbMessageCode.Text))
                    {
                        tbErrorHint3.Visibility = Visibility.Hidden;
                        tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
                    }
                    else
                    {
                        tbErrorHint3.Visibility = Visibility.Visible;
                        tbErrorHint3.Text = "输入的验证码错误！";
                        tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
                    }
                }
                //检查
                CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk);
            }));
        }
        /// <summary>
        /// 只允许输入数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tb_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Setting Handled to true cancels the typed text: "5" is allowed, while "a" or "5a" is
            // rejected whole.
            e.Handled = m_Regex.IsMatch(e.Text);
        }
        /// <summary>
        /// 获取短信验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetMessageCode_Click(object sender, RoutedEventArgs e)
        {
            // An SMS code can be requested only once the typed captcha matches the shown one.
            if (m_VerificationCodeIsOk)
            {
                // GetSMSCode is given the countdown label, the button and this window, and its
                // return value becomes m_MessageCode.
                m_MessageCode = new SmsCodeCon().GetSMSCode(tbPhoneNum.Text, lblShowTime, btnGetMessageCode, this);
            }
            else
            {
                if (string.IsNullOrEmpty(tbVerificationCode.Text))
                {
                    PromptingUser.Instance.ShowImageLine("请先填写图形验证码", 3);
                }
                else
                {
                    PromptingUser.Instance.ShowImageLine("图形验证码错误", 3);
                }
            }
        }



        /// <summary>
        /// 验证码获得焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbVerificationCode_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint2.Visibility = Visibility.Hidden;
            tbVerificationCode.SelectionStart = tbVerificationCode.Text.Length;
        }
        /// <summary>
        /// 验证码失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbVerificationCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // Exact, case-sensitive comparison with the captcha text.
            if (tbVerificationCode.Text == m_ShowCode)
            {
                tbErrorHint2.Visibility = Visibility.Hidden;
                tbVerificationCode.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                return;
            }
            if (string.IsNullOrEmpty(tbVerificationCode.Text))
            {
                tbErrorHint2.Visibility = Visibility.Hidden;
                tbVerificationCode.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
            }
            else
            {
                tbErrorHint2.Visibility = Visibility.Visible;
                tbErrorHint2.Text = "输入的图形验证码错误！";
                tbVerificationCode.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
            }
        }



        /// <summary>
        /// 手机号码失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbPhoneNum_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only the length is tested here; 11 characters count as valid.
            if (tbPhoneNum.Text.Length == 11)
            {
                tbErrorHint1.Visibility = Visibility.Hidden;
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                return;
            }
            if (string.IsNullOrEmpty(tbPhoneNum.Text))
            {
                tbErrorHint1.Visibility = Visibility.Hidden;
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
            }
            else
            {
                tbErrorHint1.Visibility = Visibility.Visible;
                tbErrorHint1.Text = "您输入的手机号有误！";
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
            }
        }
        /// <summary>
        /// 手机号码获得焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbPhoneNum_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint1.Visibility = Visibility.Hidden;
            tbPhoneNum.SelectionStart = tbPhoneNum.Text.Length;
        }



        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 验证吗内容发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbVerificationCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The flag is recomputed on every edit by exact comparison with the current captcha
            // text.
            m_VerificationCodeIsOk = (tbVerificationCode.Text == m_ShowCode);
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk);
        }
        /// <summary>
        /// 手机号码内容改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbPhoneNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            m_PhoneNumIsOk = (tbPhoneNum.Text.Length == 11);
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk);
        }



        /// <summary>
        /// 检测能不能点击修改
        /// </summary>
        /// <param name="bPhoneNumIsOk"></param>
        /// <param name="bPasswordIsOk"></param>
        /// <param name="bVerificationCodeIsOk"></param>
        /// <param name="bMessageCodeIsOk"></param>
        private void CheckIsCanResetting(bool bPhoneNumIsOk, bool bPasswordIsOk, bool bVerificationCodeIsOk, bool bMessageCodeIsOk)
        {
            // Every check also resets the lock icon to its focused image.
            imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/FocusLock.png", UriKind.Relative));
            // The button is enabled only when all four flags are true; any single false disables
            // it.
            if (bPhoneNumIsOk == false || bPasswordIsOk == false || bVerificationCodeIsOk == false || bMessageCodeIsOk == false)
            {
                btnResettingPassword.IsEnabled = false;
            }
            else
            {
                btnResettingPassword.IsEnabled = true;
            }
        }
        /// <summary>
        /// 短信框内容改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbMessageCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the box skips all handling, so m_MessageCode keeps its previous value.
            if (!string.IsNullOrEmpty(tbMessageCode.Text))
            {
                if (tbMessageCode.Text.Length > 6)
                {
                    // Typing a 7th character puts back the previous text; that assignment raises
                    // TextChanged again for the restored value and then returns.
                    tbMessageCode.Text = m_MessageCode;
                    return;
                }
                m_MessageCode = tbMessageCode.Text;
                // Reaching exactly 6 characters sends the phone and code for a server check, with
                // DoReturnMsg as the callback.
                if (tbMessageCode.Text.Length == 6)
                {
                    //检测短信验证码
                    SMSToServer oSMSToServer = new SMSToServer();
                    oSMSToServer.CheckSMSToServer(tbPhoneNum.Text, tbMessageCode.Text, DoReturnMsg);
                }
            }
        }
        /// <summary>
        /// 刷新验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgShowCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the image draws a new captcha and replaces m_ShowCode.
            imgShowCode.Source = VerifyCodeHelper.CreateCodeImage(out m_ShowCode, 60, 30);
        }
    }

    //------修改密码服务器返回结果的处理------

    public class PlatformUrserToServer : IClientPost
    {
        /// <summary>
        /// Parameterless callback shared by the success and failure events.
        /// </summary>
        public delegate void ChangeResult();

        public event ChangeResult OnChangeResultFailedEvent;
        public event ChangeResult OnChangeResultSuccessEvent;

        //-----change password------------
        public void ChangePasswordPost(UserInfo oUserInfo)
        {
            // The request carries the type tag, the new password, the user id and a device token.
            JsonData jd = new JsonData();
            jd["type"] = "eduyunUpdatePass";
            jd["pass"] = oUserInfo.password;
            jd["userId"] = oUserInfo.appUserID;
            jd["token"] = DeviceTokenCtr.GetToken();

            // GetSignature receives the JSON by reference, and the string it returns is what
            // SendMsg sends.
            string signature = SignatureCtrl.GetSignature(ref jd);
            string sUrl = ChangeToServerUrl.PlatformUserToUrl();
            // This object is passed as the IClientPost receiver, so the reply comes back through
            // ClientPostResult.
            BraneTor.ClientToServer.Instance.SendMsg(sUrl, signature, this, null);
        }
        //服务器返回结果
        public void ClientPostResult(string sRes)
        {
            // An empty reply is treated as a failure.
            if(string.IsNullOrEmpty(sRes))
            {
                if (this.OnChangeResultFailedEvent != null)
                {
                    this.OnChangeResultFailedEvent();
                }
                return;
            }

            JsonData jd = null;
            // Text that fails to parse as JSON becomes null and is also reported as a failure.
            try
            {
                jd = JsonMapper.ToObject(sRes);
            }
            catch (Exception)
            {
                jd = null;
            }

            if (jd == null)
            {
                if (this.OnChangeResultFailedEvent != null)
                {
                    this.OnChangeResultFailedEvent();
                }
                return;
            }
            CheckAppUserRes(jd);
        }

        //修改密码返回值的接收处理
        private void CheckAppUserRes(JsonData jd)
        {
            // Replies whose type is not "eduyunUpdatePass" are ignored and raise no event.
            string sType = jd["type"].ToString();
            if (sType == "eduyunUpdatePass")
            {
                string sCode = jd["code"].ToString();
                // Code "0" raises success, code "2" only shows a same-password prompt and raises
                // no event so the window stays open, and any other code raises failure.
                if (sCode == "0")
                {
                    if (this.OnChangeResultSuccessEvent != null)
                    {
                        this.OnChangeResultSuccessEvent();
                    }
                }
                else if (sCode == "2")
                {
                    BraneTor.PromptingUser.Instance.ShowImageLine("密码和原来相同！", 3);
                }
                else
                {
                    if (this.OnChangeResultFailedEvent != null)
                    {
                        this.OnChangeResultFailedEvent();
                    }
                }
            }
        }
    }

}
