/*
 * Runs the password-reset dialog. It enables the reset button only when four checks have passed:
 * an 11-character phone number, a 6–12 character password, the picture code matching m_ShowCode,
 * and an SMS code the server accepted through DoReturnMsg. Text-changed handlers recompute these
 * flags and call CheckIsCanResetting, while lost-focus handlers only restyle the boxes and show
 * hints. The reset request goes through UserMsgToServer, and the reply comes back on the
 * OnForgetPassRes event to DoForgetPassRes. That handler waits through WaitSecondHelper, then
 * shuts the application down and starts another executable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using BraneTor;
using MagicTeacher.Src.Commons;
using System.Windows.Threading;
using MagicTeacher.Componets;

namespace MagicTeacher
{
    /// <summary>
    /// FindPasswordDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FindPasswordDialog : Window
    {

        #region fileds
        /// <summary>
        /// 用户账号是否合法(11位有效手机——TrueOrfalse)
        /// </summary>
        private Boolean m_PhoneNumIsOk;
        /// <summary>
        /// 用户账号密码是否合法(6-12位有效密码——TrueOrfalse)
        /// </summary>
        private Boolean m_PasswordIsOk;

        /// <summary>
        /// True only after the server answered "ok" for the six-digit SMS code. Once true, the
        /// phone, picture-code and SMS boxes are disabled, so it cannot be reset from the UI
        /// afterwards.
        /// </summary>
        private Boolean m_MessageCodeIsOk;

        /// <summary>
        /// Set on every change of the picture-code box by an exact comparison with m_ShowCode. It
        /// also gates sending the SMS code in btnGetMessageCode_Click.
        /// </summary>
        private Boolean m_VerificationCodeIsOk;

        /// <summary>
        /// 用户账号密码
        /// </summary>
        private String m_UserPassWord;

        /// <summary>
        /// 消息证密码
        /// </summary>
        private String m_MessageCode;

        /// <summary>
        /// 显示验证码
        /// </summary>
        private String m_ShowCode;

        /// <summary>
        /// 等待计时管理
        /// </summary>
        private WaitSecondHelper m_WaitSecondHelper = null;

        /// <summary>
        /// 限制字符串格式
        /// </summary>
        Regex m_Regex = new Regex("[^0-9]+");

        #endregion

        #region 构造函数
         /// <summary>
        /// 构造函数
        /// </summary>
        public FindPasswordDialog()
        {
            // The handler is removed when the window closes. Delegate equality compares target and
            // method, so the new delegate instance in the lambda still matches the one added here,
            // and the shared singleton stops holding this closed window.
            InitializeComponent();
            //第二步:注册忘记密码修改成功事件
            UserMsgToServer.Instance.userLogonToServer.OnForgetPassRes += new UserLogonToServer.ForgetPassResult(DoForgetPassRes);
            this.Closed += (s, args) => UserMsgToServer.Instance.userLogonToServer.OnForgetPassRes -= new UserLogonToServer.ForgetPassResult(DoForgetPassRes);
            // The timer helper is created here, before any reset reply can arrive, because
            // DoForgetPassRes uses it.
            m_WaitSecondHelper = new WaitSecondHelper();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sNum">用户名</param>
        public FindPasswordDialog(string sNum)
            : this()
        {
            // Only an 11-character value is copied in, matching the phone-number rule used
            // everywhere else. Setting the text raises tbPhoneNum_TextChanged, which sets
            // m_PhoneNumIsOk.
            if (string.IsNullOrEmpty(sNum) == false && sNum.Length == 11)
            {
                tbPhoneNum.Text = sNum;
            }

            // This constructor generates the first picture code. Until then m_ShowCode has no
            // value to compare against.
            SetShowCode();
        }
        #endregion

        #region UI

        /// <summary>
        /// 产生随机验证码
        /// </summary>
        private void SetShowCode()
        {
            // The out parameter stores the expected text of the image.
            // tbVerificationCode_TextChanged and tbVerificationCode_LostFocus compare the typed
            // text against it by exact, case-sensitive string equality.
            imgShowCode.Source = VerifyCodeHelper.CreateCodeImage(out m_ShowCode, 60, 30);
        }

        /// <summary>
        /// 点击“立即重置” 重置密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnResettingPassword_Click(object sender, RoutedEventArgs e)
        {
            //第一步:发送重置密码请求
            UserInfo sendFindPassWord = new UserInfo(null, null, null,this.tbPhoneNum.Text, this.m_UserPassWord, "",null);
            // The password sent is m_UserPassWord, which is assigned only in pwdPassword_LostFocus
            // when the length is 6–12. The result does not come back here; it arrives later
            // through the OnForgetPassRes event.
            UserMsgToServer.Instance.PhoneNumFindPassword(sendFindPassWord);

            // Shows a busy prompt with duration argument 3. Nothing here waits for or cancels the
            // request.
            PromptingUser.Instance.ShowImageCirle("请求中", 3);
        }
        
        /// <summary>
        /// 处理重置密码返回
        /// </summary>
        /// <param name="sNumber"></param>
        private void DoForgetPassRes(string sNumber)
        {
           
            // The event is raised by the server-connection object, so the UI work is queued onto
            // this window's dispatcher thread rather than touching controls directly.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                
                PromptingUser.Instance.ShowImageLine("修改成功！请重新登录", 3);
                // After the success prompt, a wait of 1 is started, and WaitTimeEnd runs when it
                // ends.
                this.m_WaitSecondHelper.StartWaitTimer(1, WaitTimeEnd);

            }));
        }
        
        /// <summary>
        /// 计时结束
        /// </summary>
        private void WaitTimeEnd()
        {
            // The application shutdown is requested first. The next executable is started
            // afterwards with the argument "UserQuit", and a failure prompt is shown if the start
            // helper returns false.
            Application.Current.Shutdown();
            //启动新进程
            if (StartExeHelper.StartNextExe("UserQuit") == false)
            {
                PromptingUser.Instance.ShowImageLine("启动User失败", 3);
            }
        }

        

       

        /// <summary>
        /// 密码框，获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pwdPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint4.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 密码框失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pwdPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The SecureString is copied into an unmanaged BSTR, turned into a managed string, and
            // the BSTR is zeroed and freed straight away. Only the managed copy pwdtxt remains.
            IntPtr lBsTR = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(pwdPassword.SecurePassword);
            String pwdtxt = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(lBsTR);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(lBsTR);
            // The bounds are inclusive: 6 and 12 characters are accepted, while 5 or 13 show the
            // red hint.
            if (pwdtxt.Length >= 6 && pwdtxt.Length <= 12)
            {
                // Only here is the password kept for the reset request, so the value sent is the
                // last one that passed this check when the box lost focus.
                m_UserPassWord = pwdtxt;
                tbErrorHint2.Visibility = Visibility.Hidden;
                // JudgeResultProperty follows the same three-state convention on every box in this
                // dialog: 1 for accepted, 0 for empty or neutral, and -1 for invalid.
                pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 1);

                //提示框获取焦点 锁高亮
                imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/FocusLock.png", UriKind.Relative));
            }
            else
            {
                // An empty box is treated as neutral rather than as an error, so leaving an
                // untouched field shows no message.
                if (string.IsNullOrEmpty(pwdtxt))
                {
                    tbErrorHint2.Visibility = Visibility.Hidden;
                    pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
                }
                else
                {
                    tbErrorHint2.Visibility = Visibility.Visible;
                    tbErrorHint2.Text = "密码长度为6-12位！";
                    pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
                }
                //提示框获取焦点 锁灰
                imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/NormalLock.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// 程序中，处理密码改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Same SecureString-to-string copy as in LostFocus. Here it only recomputes
            // m_PasswordIsOk on each keystroke and does not store the password.
            IntPtr lBsTR = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(pwdPassword.SecurePassword);
            String pwdtxt = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(lBsTR);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(lBsTR);
            // Uses the same inclusive 6–12 rule as pwdPassword_LostFocus, so the flag and the
            // stored password agree on what counts as valid.
            if (pwdtxt.Length >= 6 && pwdtxt.Length <= 12)
            {
                m_PasswordIsOk = true;
            }
            else
            {
                m_PasswordIsOk = false;
            }
            //判断是否可以登录
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk);
        }



        /// <summary>
        /// 消息验证框获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbMessageCode_GotFocus(object sender, RoutedEventArgs e)
        {
            // The caret is moved to the end of the existing text so that typing appends to it.
            tbErrorHint3.Visibility = Visibility.Hidden;
            tbMessageCode.SelectionStart = tbMessageCode.Text.Length;
        }

        /// <summary>
        /// 消息验证框失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbMessageCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // A code that is not exactly six characters is marked wrong locally through
            // DoReturnMsg("false"), with no server call. A six-character code is judged only by
            // the server reply triggered in tbMessageCode_TextChanged.
            if (tbMessageCode.Text.Length != 6)//长度不为6，提示验证码错误，验证框边线闪红显示
            {
                DoReturnMsg("false");
            }

            //判断是否可以登录
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk);
        }

        /// <summary>
        /// 处理返回结果数据m_MessageCodeIsOk=true
        /// </summary>
        /// <param name="sMsg"></param>
        private void DoReturnMsg(string sMsg)
        {
            // Serves both as the callback handed to SMSToServer.CheckSMSToServer and as a local
            // call. Its body is queued onto the UI thread so it works whichever thread calls it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only the exact string "ok" counts as success. Any other value, including the
                // "false" passed from tbMessageCode_LostFocus, takes the failure branch.
                if (sMsg.Equals("ok"))//请求验证码没有错误
                {
                    tbErrorHint3.Visibility = Visibility.Hidden;
                    tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                    m_MessageCodeIsOk = true;
                    //验证码验证成功，关闭输入框、忘记密码
                    tbMessageCode.IsEnabled = false;
                    tbVerificationCode.IsEnabled = false;
                    tbPhoneNum.IsEnabled = false;
                    imgShowCode.IsEnabled = false;
                }
                else//请求验证码存在错误
                {
                    m_MessageCodeIsOk = false;
                    // An empty SMS box gets the neutral state and no message, like the other
                    // fields.
                    if (string.IsNullOrEmpty(tbMessageCode.Text))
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

                //判断是否可以登录
                CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk);
            }));
        }


        /// <summary>
        /// 只允许数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digit characters. Marking the input handled
            // cancels it, so typed text containing anything other than 0–9 is dropped.
            e.Handled = m_Regex.IsMatch(e.Text);
        }


        /// <summary>
        /// 发短信匹配验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetMessageCode_Click(object sender, RoutedEventArgs e)
        {
            //发送验证码
            if (m_VerificationCodeIsOk == true)
            {
                //发送验证码
                SmsCodeCon smsCode = new SmsCodeCon();
                // The SMS request is made only after the picture code matches. The returned value
                // goes into m_MessageCode, which tbMessageCode_TextChanged later overwrites with
                // what the user types.
                m_MessageCode = smsCode.GetSMSCode(this.tbPhoneNum.Text, lblShowTime, btnGetMessageCode, this);//通过短信验证的方式，接受随机生成的验证码
            }
            else
            {
                // With an empty picture-code box, the user is asked to fill it in. Otherwise the
                // code was typed but does not match m_ShowCode.
                if(string.IsNullOrEmpty(tbVerificationCode.Text))
                    PromptingUser.Instance.ShowImageLine("请先填写图形验证码", 3);
                else
                   PromptingUser.Instance.ShowImageLine("图形验证码错误", 3);
            }
            
        }



        /// <summary>
        /// 获得焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbVerificationCode_GotFocus(object sender, RoutedEventArgs e)
        {
            // tbErrorHint2 is shared by the password box and the picture-code box, so focusing
            // either one hides whichever message it is showing.
            tbErrorHint2.Visibility = Visibility.Hidden;
            tbVerificationCode.SelectionStart = tbVerificationCode.Text.Length;
        }

        /// <summary>
        /// 失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbVerificationCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only styling and hints are updated here. m_VerificationCodeIsOk is set in
            // tbVerificationCode_TextChanged.
            if (tbVerificationCode.Text == m_ShowCode)//不为空并且验证码正确，验证框边线直接闪灰
            {
                tbErrorHint2.Visibility = Visibility.Hidden;
                tbVerificationCode.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
            }
            else
            {
                if (string.IsNullOrEmpty(tbVerificationCode.Text))//空时，验证框闪灰提示
                {
                    tbErrorHint2.Visibility = Visibility.Hidden;
                    tbVerificationCode.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
                }
                else//不正确时，验证框闪红提示
                {
                    tbErrorHint2.Visibility = Visibility.Visible;
                    tbErrorHint2.Text = "输入的图形验证码错误！";
                    tbVerificationCode.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
                }
            }
            
        }

        /// <summary>
        /// 验证手机号码输入框 失去焦点 事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbPhoneNum_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only the length is checked. Eleven characters give the accepted state, an empty box
            // gives the neutral state, and any other length shows the error hint.
            if (tbPhoneNum.Text.Length == 11)
            {
                tbErrorHint1.Visibility = Visibility.Hidden;
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
            }
            else
            {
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
        }

        /// <summary>
        /// 手机号码输入框 获得焦点 事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbPhoneNum_GotFocus(object sender, RoutedEventArgs e)
        {
            //用户名没有改过，直接隐藏错误提示
            tbErrorHint1.Visibility = Visibility.Hidden;
            // Places the caret after the existing text when the box is entered.
            tbPhoneNum.SelectionStart = tbPhoneNum.Text.Length;
        }

        /// <summary>
        /// 关闭对话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 验证码 文字改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbVerificationCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Recomputed on every keystroke, so deleting one character from a matching code
            // immediately disables both reset and sending an SMS.
            if (tbVerificationCode.Text == m_ShowCode)
            {
                m_VerificationCodeIsOk = true;
            }
            else
            {
                m_VerificationCodeIsOk = false;
            }
            //判断是否可以登录
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk);
        }

        /// <summary>
        /// 用户账号改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbPhoneNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The flag depends only on the text length being exactly 11.
            if (tbPhoneNum.Text.Length == 11)
            {
                m_PhoneNumIsOk = true;
            }
            else
            {
                m_PhoneNumIsOk = false;
            }

            //判断是否可以登录
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk);
         
        }

        /// <summary>
        /// 检测是否可以登录
        /// </summary>
        /// <param name="bPhoneNumIsOk"></param>
        /// <param name="bPasswordIsOk"></param>
        private void CheckIsCanResetting(Boolean bPhoneNumIsOk,
            Boolean bPasswordIsOk, Boolean bVerificationCodeIsOk, Boolean bMessageCodeIsOk)
        {

            //锁高亮
            imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/FocusLock.png", UriKind.Relative));
            //各项均正确时才可重置
            if ((bPhoneNumIsOk == false) || (bPasswordIsOk == false) 
                || (bVerificationCodeIsOk == false) || (bMessageCodeIsOk == false))
            {
                // Any single false flag disables reset. For example, a valid phone, password and
                // picture code with an unverified SMS code still leaves the button disabled.
                this.btnResettingPassword.IsEnabled = false;
            }
            else
            {
                this.btnResettingPassword.IsEnabled = true;
            }
        }

        /// <summary>
        /// 短信验证码输入框文本改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbMessageCode_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Clearing the box leaves m_MessageCode unchanged and sends nothing.
            if (string.IsNullOrEmpty(tbMessageCode.Text) == false)
            {
                if (tbMessageCode.Text.Length > 6)
                {
                    // Input longer than six characters is rolled back to the last accepted text.
                    // For example, "123456" plus a typed "7" reverts to "123456", and that
                    // assignment raises this handler again with six characters, which sends
                    // another server check.
                    tbMessageCode.Text = m_MessageCode;
                }
                else
                {
                    // Texts of six characters or fewer are remembered so that the rollback above
                    // has a value to restore.
                    m_MessageCode = tbMessageCode.Text;
                    if (tbMessageCode.Text.Length == 6)
                    {
                        SMSToServer sms = new SMSToServer();
                        // The server check runs exactly when the sixth character arrives. Its
                        // answer comes back through DoReturnMsg.
                        sms.CheckSMSToServer(tbPhoneNum.Text, tbMessageCode.Text, DoReturnMsg);
                    }
                }
            }
        }

        /// <summary>
        /// 触发点击鼠标左键事件，换验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgShowCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the image replaces both the picture and the expected text m_ShowCode. The
            // match flag is only recomputed the next time the picture-code text changes.
            imgShowCode.Source = VerifyCodeHelper.CreateCodeImage(out m_ShowCode, 60, 30);
        }
        #endregion
    }
}
