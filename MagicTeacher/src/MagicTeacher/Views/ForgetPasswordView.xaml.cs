/*
 * Drives the reset form of phone number, locally drawn picture code, server-checked SMS code and
 * new password. Each TextChanged or PasswordChanged handler refreshes one of four flags and calls
 * CheckIsCanResetting, which enables the reset button only when all four hold. LostFocus handlers
 * show red hints and set JudgeResultProperty to 1 for valid, 0 for empty or -1 for invalid. An SMS
 * code can be requested only once the picture code matches m_ShowCode. Six typed SMS digits go to
 * the server, and DoReturnMsg applies its answer, locking the phone and code fields on "ok".
 */
namespace MagicTeacher.Views
{
    #region

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Text.RegularExpressions;
    using MagicTeacher.Componets;
    using MagicTeacher.Src.Commons;
    using BraneTor;

    #endregion

    /// <summary>
    /// ForgetPasswordView.xaml 的交互逻辑
    /// </summary>
    public partial class ForgetPasswordView : UserControl
    {
        #region 字段（按钮点击）

        /// <summary>
        ///  返回到登录界面的委托
        /// </summary>
        public event ForgetPasswordDelegate ToLogin;

        #endregion

        #region 字段 （判断每个恒是否是有效的变量）

        /// <summary>
        /// 统计电话号码输入是正确
        /// </summary>
        private bool m_PhoneNumIsOk;

        /// <summary>
        /// 统计密码是正确的
        /// </summary>
        private bool m_PasswordIsOk;

        /// <summary>
        /// 统计短信验证码是正确的
        /// </summary>
        private bool m_MessageCodeIsOk;

        /// <summary>
        /// 统计显示验证码是正确的
        /// </summary>
        private bool m_VerificationCodeIsOk;

        /// <summary>
        ///  统计密码输入是正确的
        /// </summary>
        private string m_UserPassWord;

        /// <summary>
        ///  统计短信验证码是正确1的
        /// </summary>
        private string m_MessageCode;

        /// <summary>
        /// 统计显示验证码是正确的
        /// </summary>
        private string m_ShowCode;

        #endregion

        /// <summary>
        /// 统计数字的正则表达式
        /// </summary>
        Regex m_Regex = new Regex("[^0-9]+");

        /// <summary>
        /// 构造函数
        /// </summary>
        public ForgetPasswordView()
        {
            // Only builds the XAML tree; the picture code and the clear-button states are set by
            // the string constructor through SetShowCode.
            this.InitializeComponent();

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sNum">由登录界面传过来的电话号码</param>
        public ForgetPasswordView(string sNum) : this()
        {
            // The passed number is used only when it is exactly 11 characters, the same length
            // rule the phone handlers apply; a 10-character value, for example, is ignored.
            if (!string.IsNullOrEmpty(sNum) && sNum.Length == 11)
            {
                this.tbPhoneNum.Text = sNum;
                // Marks the prefilled box valid straight away, as a focus loss with 11 characters
                // would.
                this.tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
            }
            // Runs after any prefill, so the phone clear button reflects the prefilled text.
            this.SetShowCode();
        }

        /// <summary>
        /// 设置显示验证码的图片资源
        /// </summary>
        private void SetShowCode()
        {
            // CreateCodeImage returns the picture and writes the expected answer into m_ShowCode
            // through the out parameter. The verification-code handlers compare typed text against
            // that answer.
            this.imgShowCode.Source = MagicTeacher.Src.Commons.VerifyCodeHelper.CreateCodeImage(out this.m_ShowCode, 60, 30);
            // Each clear button is hidden while its box is empty and shown otherwise; the change
            // handlers keep this up afterwards.
            this.btnClearPassword.Visibility = pwdPassword.Password.Length == 0 ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            this.btnClearPhone.Visibility = tbPhoneNum.Text.Length == 0 ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 点击 我想起来了
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void btnToLogin_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised only when a handler is attached. Handlers receive whatever phone
            // text is in the box, valid or not.
            if (ToLogin != null)
            {
                this.ToLogin(this.tbPhoneNum.Text);
            }
        }

        /// <summary>
        /// 文本框 失去焦点
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void tbPhoneNum_LostFocus(object sender, RoutedEventArgs e)
        {
            // The check is length alone: any 11 characters count as valid.
            if (this.tbPhoneNum.Text.Length == 11)
            {
                this.tbErrorHint1.Visibility = Visibility.Hidden;
                this.tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
            }
            else
            {
                // An empty box is neutral (0) with no hint, so leaving an untouched field shows no
                // error.
                if (string.IsNullOrEmpty(this.tbPhoneNum.Text))
                {
                    this.tbErrorHint1.Visibility = Visibility.Hidden;
                    this.tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
                }
                else
                {
                    this.tbErrorHint1.Visibility = Visibility.Visible;
                    this.tbErrorHint1.Text = "您输入的手机号有误！";
                    this.tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
                }
            }
        }

        /// <summary>
        /// 图形验证失去焦点
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void tbVerificationCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // The match is an exact, case-sensitive string comparison against m_ShowCode; for
            // example, "ab12" does not match "AB12".
            if (this.tbVerificationCode.Text == this.m_ShowCode)
            {
                this.tbErrorHint2.Visibility = Visibility.Hidden;
                this.tbVerificationCode.SetValue(TextBoxMonitor.JudgeResultProperty,1);
            }
            else
            {
                if (string.IsNullOrEmpty(this.tbVerificationCode.Text))
                {
                    this.tbErrorHint2.Visibility = Visibility.Hidden;
                    this.tbVerificationCode.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
                }
                else
                {
                    this.tbErrorHint2.Visibility = Visibility.Visible;
                    this.tbErrorHint2.Text = "输入的图形验证码错误！";
                    this.tbVerificationCode.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
                }
            }
        }

        /// <summary>
        /// 响应 上下键
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        public void DoOnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Up or Down on the view itself always moves focus to the phone box, which is position
            // 0 in the cycle used by DoOnTextBoxKeyDown.
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                Keyboard.Focus(this.tbPhoneNum);
            }
        }

        /// <summary>
        /// 文本框满足条件响应该方法
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        public void DoOnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                FrameworkElement frameElem = sender as FrameworkElement;
                if (frameElem != null)
                {
                    // Each field's Tag must hold its position, 0 to 3, as an integer string; a
                    // missing or non-numeric Tag makes this line throw.
                    int nIndex = int.Parse(frameElem.Tag.ToString());
                    if (e.Key == Key.Down)
                    {
                        // Down steps forward and wraps: from 3 (password), (3+1)%4 = 0 returns to
                        // the phone box.
                        nIndex = (nIndex + 1) % 4;
                    }
                    else
                    {
                        // Adding 3 mod 4 steps back one without going negative: from 0, (0+3)%4 =
                        // 3 jumps to the password box.
                        nIndex = (nIndex + 3) % 4;
                    }

                    switch (nIndex)
                    {
                        case 0:
                            Keyboard.Focus(this.tbPhoneNum);
                            break;
                        case 1:
                            Keyboard.Focus(this.tbVerificationCode);
                            break;
                        case 2:
                            Keyboard.Focus(this.tbMessageCode);
                            break;
                        case 3:
                            Keyboard.Focus(this.pwdPassword);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 密码框失去焦点触发该方法
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void pwdPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The SecureString is copied into an unmanaged BSTR so it can be read as a managed
            // string. ZeroFreeBSTR then wipes and frees that unmanaged copy.
            IntPtr pString = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(this.pwdPassword.SecurePassword);
            string stringValue = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(pString);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(pString);
            // The valid range is 6 to 12 characters inclusive, matching
            // pwdPassword_PasswordChanged. m_UserPassWord, the value the reset click sends, is
            // assigned only here and only for a valid length.
            if (stringValue.Length >= 6 && stringValue.Length <= 12)
            {
                this.m_UserPassWord = stringValue;
                this.tbErrorHint4.Visibility = Visibility.Hidden;
                this.pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                this.imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/FocusLock.png", UriKind.Relative));
            }
            else
            {
                // An empty box stays neutral without a hint; any other out-of-range length, such
                // as 5 or 13 characters, shows the length hint.
                if (string.IsNullOrEmpty(stringValue))
                {
                    this.tbErrorHint4.Visibility = Visibility.Hidden;
                    this.pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
                }
                else
                {
                    this.tbErrorHint4.Visibility = Visibility.Visible;
                    this.tbErrorHint4.Text = "密码长度为6-12位！";
                    this.pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
                }
                // Both empty and invalid passwords revert the lock icon to its normal image, while
                // a valid one keeps the focused image.
                this.imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/NormalLock.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// 判断输入的是否是数字
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits, so marking the event handled rejects
            // input such as "a" or "-", while "7" passes through.
            e.Handled = m_Regex.IsMatch(e.Text);
        }

        /// <summary>
        /// 点击“重置密码”
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void btnResettingPassword_Click(object sender, RoutedEventArgs e)
        {
            // Disabling first keeps repeated clicks from sending more requests. The button comes
            // back only when CheckIsCanResetting runs again after a field change with all four
            // flags true.
            this.btnResettingPassword.IsEnabled = false;
            // Only the phone number and m_UserPassWord are filled in; the other UserInfo slots are
            // null or empty.
            UserInfo oUserInfo = new UserInfo(null, null, null, this.tbPhoneNum.Text, this.m_UserPassWord, "", null);
            UserMsgToServer.Instance.PhoneNumFindPassword(oUserInfo);
            PromptingUser.Instance.ShowImageCirle("请求中", 3f);
        }

        /// <summary>
        /// 电话号码文本框内容改变事件
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void tbPhoneNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.btnClearPhone.Visibility = tbPhoneNum.Text.Length == 0 ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            // Phone validity here is length alone, matching the focus-loss check.
            this.m_PhoneNumIsOk = this.tbPhoneNum.Text.Length == 11;
            this.CheckIsCanResetting(this.m_PhoneNumIsOk, this.m_PasswordIsOk, this.m_VerificationCodeIsOk, this.m_MessageCodeIsOk);
        }

        /// <summary>
        /// 验证码文本框内容改变事件
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void tbVerificationCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Recomputed on every change, so the flag turns false as soon as the text stops
            // matching.
            this.m_VerificationCodeIsOk = this.tbVerificationCode.Text == this.m_ShowCode;
            this.CheckIsCanResetting(this.m_PhoneNumIsOk, this.m_PasswordIsOk, this.m_VerificationCodeIsOk, this.m_MessageCodeIsOk);
        }

        /// <summary>
        /// 密码框内容改变事件
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.btnClearPassword.Visibility = pwdPassword.Password.Length == 0 ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            IntPtr pString = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(this.pwdPassword.SecurePassword);
            string stringValue = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(pString);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(pString);
            // Applies the same 6–12 rule as pwdPassword_LostFocus, written as the negation of the
            // out-of-range test: 5 characters gives false, 12 gives true.
            this.m_PasswordIsOk = !(stringValue.Length < 6 || stringValue.Length > 12);
            this.CheckIsCanResetting(this.m_PhoneNumIsOk, this.m_PasswordIsOk, this.m_VerificationCodeIsOk, this.m_MessageCodeIsOk);
        }

        /// <summary>
        /// 验证电话号、密码、验证码、短信码是否满足重置条件
        /// </summary>
        /// <param name="bPhoneNumIsOk">电话号是否满足条件</param>
        /// <param name="bPasswordIsOk">密码是否满足条件</param>
        /// <param name="bVerificationCodeIsOk">验证码是否满足条件</param>
        /// <param name="bMessageCodeIsOk">短信码是否满足条件</param>
        private void CheckIsCanResetting(bool bPhoneNumIsOk, bool bPasswordIsOk, bool bVerificationCodeIsOk, bool bMessageCodeIsOk)
        {
            // All four flags must hold; any single false one disables the reset button, which is
            // why every change handler calls this after updating its flag.
            if (bPhoneNumIsOk && bPasswordIsOk && bVerificationCodeIsOk && bMessageCodeIsOk)
            {
                this.btnResettingPassword.IsEnabled = true;
            }
            else
            {
                this.btnResettingPassword.IsEnabled = false;
            }
        }

        /// <summary>
        /// 点击获取短信验证码
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void btnGetMessageCode_Click(object sender, RoutedEventArgs e)
        {
            // The flag set by tbVerificationCode_TextChanged gates the request. On failure, the
            // prompt tells an empty entry apart from a wrong one.
            if (m_VerificationCodeIsOk)
            {
                SmsCodeCon oSMSCode = new SmsCodeCon();
                oSMSCode.GetSMSCode(this.tbPhoneNum.Text, this.lblShowTime, this.btnGetMessageCode, this);
            }
            else
            {
                if (string.IsNullOrEmpty(this.tbVerificationCode.Text))
                {
                    PromptingUser.Instance.ShowImageLine("请先填写图形验证码", 3f);
                }
                else
                {
                    PromptingUser.Instance.ShowImageLine("图形验证码错误", 3f);
                }
            }
        }

        /// <summary>
        /// 短信码文本框内容改变事件
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void tbMessageCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box skips everything, leaving m_MessageCodeIsOk as it was last set.
            if (!string.IsNullOrEmpty(this.tbMessageCode.Text))
            {
                // Over 6 characters, the last accepted text is restored. That assignment raises
                // TextChanged again, which now passes the length test; for example, a seventh
                // digit after "123456" restores "123456" and, being 6 long, re-sends the check.
                if (this.tbMessageCode.Text.Length > 6)
                {
                    this.tbMessageCode.Text = this.m_MessageCode;
                    return;
                }

                this.m_MessageCode = this.tbMessageCode.Text;
                // Exactly 6 characters triggers a server check, whose reply comes back through
                // DoReturnMsg.
                if (this.tbMessageCode.Text.Length == 6)
                {
                    SMSToServer oCheckSMS = new SMSToServer();
                    oCheckSMS.CheckSMSToServer(this.tbPhoneNum.Text, this.tbMessageCode.Text,new SMSToServer.ReturnMsg(this.DoReturnMsg));
                }
            }
        }
        /// <summary>
        /// 处理服务器返回的信息-结果
        /// </summary>
        /// <param name="sMsg">服务器返回的信息</param>
        private void DoReturnMsg(string sMsg)
        {
            // Work is queued on the dispatcher, so the control updates run on the UI thread
            // whichever thread delivers the reply. tbMessageCode_LostFocus also calls this
            // directly with "false".
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only the exact string "ok" counts as success; anything else clears the flag.
                if (sMsg.Equals("ok"))
                {
                    this.tbErrorHint3.Visibility = Visibility.Hidden;
                    this.tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                    this.m_MessageCodeIsOk = true;
                    // After success, the SMS code, picture code and phone inputs are disabled,
                    // leaving the password box editable.
                    this.tbMessageCode.IsEnabled = false;
                    this.tbVerificationCode.IsEnabled = false;
                    this.tbPhoneNum.IsEnabled = false;
                    this.btnClearPhone.IsEnabled = false;
                    this.imgShowCode.IsEnabled = false;
                }
                else
                {
                    this.m_MessageCodeIsOk = false;
                    // An empty box is reset to neutral without a hint rather than flagged as
                    // wrong.
                    if (string.IsNullOrEmpty(this.tbMessageCode.Text))
                    {
                        this.tbErrorHint3.Visibility = Visibility.Hidden;
                        this.tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
                    }
                    else
                    {
                        this.tbErrorHint3.Visibility = Visibility.Visible;
                        this.tbErrorHint3.Text = "输入的验证码错误！";
                        this.tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
                    }
                }
                // Runs inside the dispatched action, so it sees the flag just set above.
                this.CheckIsCanResetting(this.m_PhoneNumIsOk, this.m_PasswordIsOk, this.m_VerificationCodeIsOk, this.m_MessageCodeIsOk);
            }));
        }

        /// <summary>
        /// 短信验证码文本框失去焦点
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void tbMessageCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any length other than 6 is treated as a failed check; for example, 4 digits clear
            // m_MessageCodeIsOk and show the error hint.
            if (this.tbMessageCode.Text.Length != 6)
            {
                this.DoReturnMsg("false");
            }
            // Runs before the queued DoReturnMsg action, which checks again once the flag is
            // updated.
            this.CheckIsCanResetting(this.m_PhoneNumIsOk, this.m_PasswordIsOk, this.m_VerificationCodeIsOk, this.m_MessageCodeIsOk);
        }

        /// <summary>
        /// 电话号码文本框获取焦点
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void tbPhoneNum_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbErrorHint1.Visibility = Visibility.Hidden;
            // Moves the caret to the end, so typing continues after the existing text.
            this.tbPhoneNum.SelectionStart = this.tbPhoneNum.Text.Length;

        }

        /// <summary>
        /// 验证码文本框获取焦点
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void tbVerificationCode_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbErrorHint2.Visibility = Visibility.Hidden;
            this.tbVerificationCode.SelectionStart = this.tbVerificationCode.Text.Length;
        }

        /// <summary>
        /// 短信验证码文本框获取焦点
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void tbMessageCode_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbErrorHint3.Visibility = Visibility.Hidden;
            this.tbMessageCode.SelectionStart = this.tbMessageCode.Text.Length;
        }

        /// <summary>
        /// 密码文本框获取焦点
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void pwdPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbErrorHint4.Visibility = Visibility.Hidden;
            // Shows the focused lock image while editing; pwdPassword_LostFocus decides which
            // image stays afterwards.
            this.imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/FocusLock.png", UriKind.Relative));
        }

        /// <summary>
        /// 点击刷新验证码
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void imgShowCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Replaces both the image and m_ShowCode. m_VerificationCodeIsOk is not recomputed
            // here, only on the next text change.
            this.imgShowCode.Source = MagicTeacher.Src.Commons.VerifyCodeHelper.CreateCodeImage(out this.m_ShowCode, 60, 30);
        }

        /// <summary>
        /// 清空手机号
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void btnClearPhone_Click(object sender, RoutedEventArgs e)
        {
            // Assigning an empty string raises the box's TextChanged event like typing does.
            this.tbPhoneNum.Text = "";
        }

        /// <summary>
        /// 清空密码
        /// </summary>
        /// <param name="sender">对象.</param>
        /// <param name="e">事件</param>
        private void btnClearPassword_Click(object sender, RoutedEventArgs e)
        {
            this.pwdPassword.Password = "";
        }
    }
}
