/*
 * Code-behind for a phone-number registration form. Each input handler re-derives one of five
 * flags (phone, password, graphic code, SMS code, agreement) and then calls CheckIsCanResetting,
 * which enables the register button only when all five are true. The SMS code must be requested
 * after a matching graphic code, and is checked by the server once six characters are typed.
 * DoReturnMsg applies that result on the UI thread and locks the phone and code fields on success.
 * Registering sends the phone number and the stored password, then unlocks those fields again.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using BraneTor;
using System.Runtime.InteropServices;
using System.Windows;
using MagicTeacher.Src.Commons;
using System.Windows.Media.Imaging;
using MagicTeacher.Componets;

namespace MagicTeacher.Views
{
    /// <summary>
    /// RegisterView.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterView : UserControl
    {
        /// <summary>
        /// Matches any run of non-digit characters; tb_PreviewTextInput uses it to drop typed text
        /// such as "a" (match, so Handled is true) while letting "5" through (no match).
        /// </summary>
        Regex m_Regex = new Regex("[^0-9]+");

        /// <summary>
        /// These five flags affect the UI only by being passed together to CheckIsCanResetting;
        /// each handler updates one of them before calling it.
        /// </summary>
        private bool m_AgreeIsOk;   //点击同意标识
        private bool m_PhoneNumIsOk;    //手机号符合标识
        private bool m_PasswordIsOk;    //密码符合标识
        private bool m_MessageCodeIsOk; //短信验证码正确标识
        private bool m_VerificationCodeIsOk;    //图形验证码显示正确
        /// <summary>
        /// Written only by pwdPassword_LostFocus when the length is 6–12, and this is the value
        /// btnRegister_Click sends.
        /// </summary>
        private string m_UserPassWord;  //保存密码值
        /// <summary>
        /// Filled through the out parameter of CreateCodeImage each time a new image is made, then
        /// compared with the typed text using exact, case-sensitive string equality.
        /// </summary>
        private string m_ShowCode;  //图形验证码值
        /// <summary>
        /// Last SMS code text of at most six characters; tbMessageCode_TextChanged puts it back
        /// when the box grows longer.
        /// </summary>
        private string m_MessageCode;   //短信验证码值

        event RegisterDelegate lx;
        public event RegisterDelegate ToLogin    //添加事件
        {
            // The add and remove accessors keep subscribers in the private delegate lx, which
            // btnToLogin_Click invokes.
            add { lx = (RegisterDelegate)Delegate.Combine(lx, value); }
            remove { lx = (RegisterDelegate)Delegate.Remove(lx, value); }
        }
     
        //构造方法
        public RegisterView()
        {
            InitializeComponent();
            // Produces the first graphic code so that m_ShowCode holds a value before the user
            // types anything to compare against it.
            SetShowCode();
        }

        /// <summary>
        /// 初始化图形验证码
        /// </summary>
        private void SetShowCode()
        {
            imgShowCode.Source = VerifyCodeHelper.CreateCodeImage(out m_ShowCode, 60, 30);

            // Shows a clear button only when its box already has content.
            btnClearPassword.Visibility = pwdPassword.Password.Length == 0 ? Visibility.Hidden : Visibility.Visible;
            btnClearPhone.Visibility = tbPhoneNum.Text.Length == 0 ? Visibility.Hidden : Visibility.Visible;
        }

        private void btnToLogin_Click(object sender, RoutedEventArgs e)
        {
            if (lx != null)
            {
                // Passes the current phone text to every subscriber of ToLogin.
                lx(tbPhoneNum.Text);
            }
        }

        //输入框的键盘事件
        public void DoOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                // In any box wired to this handler, Up or Down always sends focus to the phone
                // box.
                System.Windows.Input.Keyboard.Focus(tbPhoneNum);
            }
        }
        public void DoOnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                FrameworkElement fm = sender as FrameworkElement;
                if (fm != null)
                {
                    // Tag must hold an integer position from 0 to 3 matching the switch below; a
                    // missing or non-numeric Tag throws here.
                    int a = int.Parse(fm.Tag.ToString());
                    if (e.Key == Key.Down)
                    {
                        // Example: from the password box (Tag 3), Down gives (3+1)%4 = 0, which
                        // wraps around to the phone box.
                        a = (++a) % 4;       //向下键，循环向下，最后到第一个
                    }
                    else
                    {
                        // Adding 3 instead of subtracting 1 keeps the result non-negative; from
                        // the phone box (0), Up gives (0+3)%4 = 3, the password box.
                        a = (a + 3) % 4;     //向上建，循环向上，最后到第四个
                    }
                    switch (a)
                    {
                        case 0: System.Windows.Input.Keyboard.Focus(tbPhoneNum); break;
                        case 1: System.Windows.Input.Keyboard.Focus(tbVerificationCode); break;
                        case 2: System.Windows.Input.Keyboard.Focus(tbMessageCode); break;
                        case 3: System.Windows.Input.Keyboard.Focus(pwdPassword); break;
                    }
                }
            }
        }

        //电话号码透视圈
        private void tbPhoneNum_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only the length is checked; digits-only content comes from the PreviewTextInput
            // filter. JudgeResult is set to 1 for valid, 0 for empty and -1 for an error, the same
            // values used by the other fields.
            if (tbPhoneNum.Text.Length == 11)
            {
                tbErrorHint1.Visibility = Visibility.Hidden;
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
            }
            else if (string.IsNullOrEmpty(tbPhoneNum.Text))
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

        //电话号码限制只能数字
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = m_Regex.IsMatch(e.Text);
        }

        //图形验证码透视圈
        private void tbVerificationCode_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbVerificationCode.Text == m_ShowCode)
            {
                tbErrorHint2.Visibility = Visibility.Hidden;
                tbVerificationCode.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
            }
            else if (string.IsNullOrEmpty(tbVerificationCode.Text))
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

        //密码透视圈
        private void pwdPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The secure password is copied into an unmanaged BSTR to read it as a string;
            // ZeroFreeBSTR wipes and frees that unmanaged copy, but the managed pwd string stays
            // in memory.
            IntPtr ptr = Marshal.SecureStringToBSTR(pwdPassword.SecurePassword);
            string pwd = Marshal.PtrToStringBSTR(ptr);
            Marshal.ZeroFreeBSTR(ptr);
            // The range is inclusive: 6 and 12 characters pass, while 5 or 13 fail. An empty
            // password also fails this test and is handled by the next branch.
            if (pwd.Length >= 6 && pwd.Length <= 12)
            {
                m_UserPassWord = pwd;
                tbErrorHint4.Visibility = Visibility.Hidden;
                pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                imgPassword.Source = new BitmapImage(new Uri(@"/Resource/Images/Login/FocusLock.png", UriKind.Relative));
                // Returning here keeps the focused lock image; the empty and invalid branches fall
                // through to the normal lock image below.
                return;
            }
            else if (string.IsNullOrEmpty(pwd))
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
            imgPassword.Source = new BitmapImage(new Uri(@"/Resource/Images/Login/NormalLock.png", UriKind.Relative));
        }

        //点击立即注册按钮
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until a later call to CheckIsCanResetting turns it back
            // on, which blocks repeated clicks right after this one.
            btnRegister.IsEnabled = false;
            UserInfo m_UserInfo = new UserInfo(null, null, null, tbPhoneNum.Text, m_UserPassWord,"", null); //填写用户信息
            PromptingUser.Instance.SetCurText(tbErrorHint1, tbPhoneNum);   //弹出提示框显示位置
            // The password comes from m_UserPassWord, not from the box, so it reflects the value
            // at the last valid LostFocus.
            UserMsgToServer.Instance.PhoneNumRegisterPost(m_UserInfo);  //调用服务器的注册方法
            PromptingUser.Instance.ShowImageCirle("注册中", 3);

            //GoogleAnalytics
            GoogleAnalytics.Instance.OnClickRegister();
            // Re-enables the inputs that DoReturnMsg disabled after a successful SMS check, so the
            // user can edit them after this attempt.
            DoAfterClickRegister();
        }

        //点击注册后设置界面状态
        private void DoAfterClickRegister()
        {
            tbMessageCode.IsEnabled = true;
            tbVerificationCode.IsEnabled = true;
            tbPhoneNum.IsEnabled = true;
            btnClearPhone.IsEnabled = true;
            imgShowCode.IsEnabled = true;
        }

        //点击是否同意协议按钮
        private void cbAgree_Click(object sender, RoutedEventArgs e)
        {
            //如果点击了同意，则显示选中图标，且为选中状态
            if (m_AgreeIsOk)
            {
                btnSelect.Visibility = Visibility.Collapsed;
                m_AgreeIsOk = false;
            }
            else
            {
                btnSelect.Visibility = Visibility.Visible;
                m_AgreeIsOk = true;
            }
            // Toggling the agreement recomputes the button state in the same way as each input
            // handler.
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk, m_AgreeIsOk);    //检查是否可以注册
        }

        //监听，如果手机号码输入11位则标识符设为true
        private void tbPhoneNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnClearPhone.Visibility = tbPhoneNum.Text.Length == 0 ? Visibility.Hidden : Visibility.Visible;
            // Exactly 11 characters counts as a valid phone number here. Any edit also drops the
            // SMS result below, so a new code has to be verified.
            m_PhoneNumIsOk = (tbPhoneNum.Text.Length == 11) ? true : false;
            // A checked SMS code holds only for the phone number it was checked with.
            m_MessageCodeIsOk = false;
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk, m_AgreeIsOk);
        }

        //监听，如果图形验证码输入正确则标识符设为true
        private void tbVerificationCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This is rechecked on every keystroke, while the error hint only changes in
            // tbVerificationCode_LostFocus.
            m_VerificationCodeIsOk = (tbVerificationCode.Text == m_ShowCode) ? true : false;
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk, m_AgreeIsOk);
        }

        //监听，如果密码输入正确则标识符设为true
        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            btnClearPassword.Visibility = pwdPassword.Password.Length == 0 ? Visibility.Hidden : Visibility.Visible;
            IntPtr ptr = Marshal.SecureStringToBSTR(pwdPassword.SecurePassword);
            string pwd = Marshal.PtrToStringBSTR(ptr);
            Marshal.ZeroFreeBSTR(ptr);
            // Uses the same inclusive 6–12 range as pwdPassword_LostFocus, but only updates the
            // flag; the password value itself is not stored here.
            m_PasswordIsOk = !(pwd.Length < 6 || pwd.Length > 12) ? true : false;
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk, m_AgreeIsOk);
        }

        //检查是否可以点击注册按钮
        private void CheckIsCanResetting(bool bPhoneNumIsOk, bool bPasswordIsOk, bool bVerificationCodeIsOk, bool bMessageCodeIsOk, bool bAgreeIsOk)
        {
            // The button is enabled only when all five flags are true; any single false flag
            // disables it.
            btnRegister.IsEnabled = !bPhoneNumIsOk
                || !bPasswordIsOk
                || !bVerificationCodeIsOk
                || !bMessageCodeIsOk
                || !bAgreeIsOk
                ? false : true;
        }

        //获取验证码按钮
        private void btnGetMessageCode_Click(object sender, RoutedEventArgs e)
        {
            // An SMS code can only be requested after the graphic code matches. Otherwise the
            // prompt tells apart an empty box from a wrong entry.
            if (m_VerificationCodeIsOk)
            {
                SmsCodeCon codeCon = new SmsCodeCon();
                codeCon.GetSMSCode(tbPhoneNum.Text,lblShowTime,btnGetMessageCode,this);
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

        //更新短信验证码
        private void tbMessageCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(tbMessageCode.Text))
            {
                // A seventh character is rejected by restoring m_MessageCode. That assignment
                // raises this handler again, so restoring a six-character code such as "123456"
                // sends another server check.
                if (tbMessageCode.Text.Length > 6)
                {
                    tbMessageCode.Text = m_MessageCode;
                    return;
                }
                m_MessageCode = tbMessageCode.Text;
                if (tbMessageCode.Text.Length == 6)
                {
                    SMSToServer SmsToServer = new SMSToServer();
                    // DoReturnMsg is the callback for the server's reply; it marshals its UI work
                    // through the Dispatcher.
                    SmsToServer.CheckSMSToServer(tbPhoneNum.Text, tbMessageCode.Text, DoReturnMsg);
                }
            }
        }

        //失去了短信验证码的焦点
        private void tbMessageCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any length other than six is marked as failed without asking the server. A
            // six-character code keeps whatever result the server has returned for it.
            if (tbMessageCode.Text.Length != 6)
            {
                DoReturnMsg("false");
            }

            // Runs after DoReturnMsg only queued its work, so this call uses the flag value from
            // before that queued update.
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk, m_AgreeIsOk);
        }

        //返回验证结果
        private void DoReturnMsg(string sMsg)
        {
            //此处更新UI操作要加入Dispatcher线程
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Only the exact string "ok" counts as success; any other reply follows the
                // failure branch.
                if (sMsg.Equals("ok"))
                {
                    tbErrorHint3.Visibility = Visibility.Hidden;
                    tbMessageCode.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                    m_MessageCodeIsOk = true;

                    // Locks the phone, graphic code and SMS inputs so the verified number cannot
                    // change; DoAfterClickRegister unlocks them.
                    tbMessageCode.IsEnabled = false;
                    
                    tbVerificationCode.IsEnabled = false;
                    tbPhoneNum.IsEnabled = false;
                    btnClearPhone.IsEnabled = false;
                    imgShowCode.IsEnabled = false;
                }
                else
                {
                    m_MessageCodeIsOk = false;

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
                CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk, m_AgreeIsOk);
            }));
        }

        //输入框获取焦点隐藏提示
        private void tbPhoneNum_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint1.Visibility = Visibility.Hidden;
            // Puts the caret at the end of existing text when the box gains focus; the next two
            // handlers do the same for their boxes.
            tbPhoneNum.SelectionStart = tbPhoneNum.Text.Length;
        }
        private void tbVerificationCode_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint2.Visibility = Visibility.Hidden;
            tbVerificationCode.SelectionStart = tbVerificationCode.Text.Length;
        }
        private void tbMessageCode_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint3.Visibility = Visibility.Hidden;
            tbMessageCode.SelectionStart = tbMessageCode.Text.Length;
        }
        private void pwdPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint4.Visibility = Visibility.Hidden;
            imgPassword.Source = new BitmapImage(new Uri(@"/Resource/Images/Login/FocusLock.png", UriKind.Relative));
        }

        //点击用户协议按钮
        private void btnUserAgreement_Click(object sender, RoutedEventArgs e)
        {
            //打开一个窗口，显示服务协议
            WebDialog win = new WebDialog(ChangeToServerUrl.GetAgreementPC());
            // Ties the modal dialog to the window that hosts this control, and ShowDialog blocks
            // until it is closed.
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        private void btnUserAgreement2_Click(object sender, RoutedEventArgs e)
        {
            //打开一个窗口，显示隐私政策
            WebDialog win = new WebDialog(ChangeToServerUrl.GetPrivacyAgreementPC());
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        //换一哈
        private void imgShowCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgShowCode.Source = VerifyCodeHelper.CreateCodeImage(out m_ShowCode, 60, 30);
            // A new image makes any earlier match stale. The flag is cleared without re-comparing,
            // so the current text counts again only after it is edited.
            m_VerificationCodeIsOk = false;
            CheckIsCanResetting(m_PhoneNumIsOk, m_PasswordIsOk, m_VerificationCodeIsOk, m_MessageCodeIsOk, m_AgreeIsOk);
        }

        //手机号码清零
        private void btnClearPhone_Click(object sender, RoutedEventArgs e)
        {
            // Setting Text raises tbPhoneNum_TextChanged, which clears the phone and SMS flags and
            // hides the clear button.
            tbPhoneNum.Text = "";
        }

        //清除密码
        private void btnClearPassword_Click(object sender, RoutedEventArgs e)
        {
            // Setting Password raises pwdPassword_PasswordChanged, which clears the password flag;
            // m_UserPassWord is left unchanged.
            pwdPassword.Password = "";
        }
    }
}
