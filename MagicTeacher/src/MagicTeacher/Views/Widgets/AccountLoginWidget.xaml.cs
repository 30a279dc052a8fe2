/*
 * Phone-number login panel: it checks the phone and password fields, enables the login button only
 * when both are well formed, and posts the login through UserMsgToServer. Saved credentials from
 * LocalUserInfoController prefill the fields, and an offline-login button appears only when local
 * user data exists. Login can also start from StartNetworkingSorting's OnDoSomething, which
 * carries a phone and password. The button is disabled while a request is pending and re-enabled
 * by ActiveButton, which is wired to the login-failure event and also passed to PromptingUser.
 */
using BraneTor;
using MagicTeacher.Componets;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;

namespace MagicTeacher.Views.Widgets
{
    /// <summary>
    /// AccountLoginWidget.xaml 的交互逻辑
    /// </summary>
    public partial class AccountLoginWidget : UserControl, IClickButtonCtr
    {

        /// <summary>
        /// These flags are updated on every text or password change; CheckIsCanLogin needs both to
        /// be true.
        /// </summary>
        private bool m_PhoneNumIsOk;
        private bool m_PasswordIsOk;
        /// <summary>
        /// Holds the password sent at login. It is set from saved data or when the password box
        /// loses focus with 6 to 12 characters, not on every keystroke.
        /// </summary>
        private string m_UserPassword;
        public AccountLoginWidget()
        {
            InitializeComponent();
            StartNetworkingSorting.Instance.OnDoSomething += new StartNetworkingSorting.DoSomething(Instance_OnDoSomething);
            // The failure event is marshalled through the dispatcher so the button is re-enabled
            // on the UI thread.
            UserMsgToServer.Instance.userLogonToServer.OnLoginFailedEvent += () => Dispatcher.BeginInvoke((Action)ActiveButton);
            SetAccount();
            SetLocalMode();
        }

        private void Instance_OnDoSomething(string[] arrMsg)
        {
            // A non-null array must carry at least the phone at index 0 and the password at index
            // 1.
            if (arrMsg != null)
                LoginPhone(arrMsg[0], arrMsg[1]);
        }

        private void SetLocalMode()
        {
            btnNoNetLogin.Visibility = System.Windows.Visibility.Collapsed;
            if (LocalUserInfoController.Instance.hasUserData)
            {
                btnNoNetLogin.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnNoNetLogin.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void SetAccount()
        {
            // Saved credentials are used only when a phone number was stored; both fields are then
            // marked valid (1).
            if (LocalUserInfoController.Instance.localUserInfo.phoneNum != "")
            {
                m_UserPassword = LocalUserInfoController.Instance.localUserInfo.password;
                tbPhoneNum.Text = LocalUserInfoController.Instance.localUserInfo.phoneNum;
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/FocusLock.png", UriKind.Relative));
                pwdPassword.Password = m_UserPassword;
            }
            // Clear buttons show only when their field has text, which covers both the prefilled
            // and the empty case.
            btnClearPassword.Visibility = pwdPassword.Password.Length == 0 ? Visibility.Hidden : Visibility.Visible;
            btnClearPhone.Visibility = tbPhoneNum.Text.Length == 0 ? Visibility.Hidden : Visibility.Visible;
        }

        public void SetPhoneNum(string sNum)
        {
            // Only an 11-character value is accepted; anything else leaves the field unchanged.
            if (!string.IsNullOrEmpty(sNum) && sNum.Length == 11)
            {
                tbPhoneNum.Text = sNum;
                tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
            }
        }

        public event LoginDelegate NewRegister;

        public event ForgetDelegate ForgetPassword;

        public void DoOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                Keyboard.Focus(tbPhoneNum);
            }
        }

        public void DoOnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                // Up and Down move focus between the fields by the sender's runtime type name:
                // MyTextBox goes to the password box, PasswordBox goes to the phone box.
                string sName = sender.GetType().Name;
                if (sName.Equals("MyTextBox"))
                {
                    Keyboard.Focus(pwdPassword);
                }
                else if (sName.Equals("PasswordBox"))
                {
                    Keyboard.Focus(tbPhoneNum);
                }
            }
        }

        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9]+");
            // Marking the event handled drops any typed text that has a non-digit, e.g. "a" or
            // "-", while "7" is kept.
            e.Handled = re.IsMatch(e.Text);
        }

        private void btnNewRegister_Click(object sender, RoutedEventArgs e)
        {
            // Registration and password recovery start only while the server is reachable and a
            // handler is attached.
            if (StartNetworkingSorting.Instance.IsConnectServer())
            {
                if (NewRegister != null)
                {
                    NewRegister();
                    GoogleAnalytics.Instance.LogEventBatch("PC2.1_登录注册-按钮点击-注册页-注册");
                }
            }
        }

        private void btnForgetPassword_Click(object sender, RoutedEventArgs e)
        {
            if (StartNetworkingSorting.Instance.IsConnectServer())
            {
                if (ForgetPassword != null)
                {
                    ForgetPassword(tbPhoneNum.Text);
                }
            }
        }

        private void DoBeforLoginClicked()
        {
            // Re-runs the LostFocus check on the focused field so input typed but not yet left is
            // cleaned and, for the password, copied into m_UserPassword before login reads it. A
            // null event argument is fine because neither handler uses it.
            MyTextBox tbInput = Keyboard.FocusedElement as MyTextBox;
            if (tbInput != null)
                tbPhoneNum_LostFocus(tbInput, null);
            PasswordBox pwbInput = Keyboard.FocusedElement as PasswordBox;
            if (pwbInput != null)
                pwdPassword_LostFocus(pwbInput, null);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            DoBeforLoginClicked();
            if (StartNetworkingSorting.Instance.IsConnectServer())
            {
                // Stays disabled until ActiveButton runs, which stops duplicate login posts.
                btnLogin.IsEnabled = false;
                UserInfo userInfo = new UserInfo(null, null, null, tbPhoneNum.Text, m_UserPassword, "", null);

                //登录的方式
                PromptingUser.Instance.SetCurText(tbErrorHint1, tbPhoneNum);
                PromptingUser.Instance.SetClickButton(this);
                PromptingUser.Instance.ShowImageCirle("登录中", 3f);
                UserMsgToServer.Instance.PhoneNumLogonPost(userInfo);

                GoogleAnalytics.Instance.OnClickLogin();
                GoogleAnalytics.Instance.LogEventBatch("PC2.1_登录注册-按钮点击-手机登录");
            }
        }

        private void LoginPhone(string sPhone, string spassword)
        {
            // Queued on the widget's dispatcher so the control updates run on the UI thread
            // whichever thread raised the event. This path skips the connection check and
            // analytics of btnLogin_Click.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                btnLogin.IsEnabled = false;
                UserInfo userInfo = new UserInfo(null, null, null, sPhone, spassword, "", null);

                //登录的方式
                PromptingUser.Instance.SetCurText(tbErrorHint1, tbPhoneNum);
                PromptingUser.Instance.SetClickButton(this);
                PromptingUser.Instance.ShowImageCirle("登录中", 3f);
                UserMsgToServer.Instance.PhoneNumLogonPost(userInfo);
            }));
         
        }

        //去除手机号中的空格
        private void tbPhoneNum_LostFocus(object sender, RoutedEventArgs e)
        {
            string pwd = tbPhoneNum.Text;
            // Example: "138 0000 0000" becomes 11 characters and counts as valid;
            // JudgeResultProperty is 1 for valid, 0 for empty and -1 for wrong length.
            tbPhoneNum.Text = Regex.Replace(pwd, @"\s", "");
            if (tbPhoneNum.Text.Length == 11) //如果长度等于11  代表输入正确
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

        private void pwdPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The password is read from SecurePassword into a temporary BSTR, which is zeroed and
            // freed right after copying.
            IntPtr pwdPtr = Marshal.SecureStringToBSTR(this.pwdPassword.SecurePassword);
            string pwd = Marshal.PtrToStringBSTR(pwdPtr);
            Marshal.ZeroFreeBSTR(pwdPtr);
            if (pwd.Length >= 6 && pwd.Length <= 12) //如果长度在6-12位之间  代表输入正确
            {
                m_UserPassword = pwd;
                tbErrorHint2.Visibility = Visibility.Hidden;
                pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/FocusLock.png", UriKind.Relative));
                // The early return keeps the focus lock icon; empty and wrong-length input fall
                // through to the normal icon below.
                return;
            }
            else if (string.IsNullOrEmpty(pwd))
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
            imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/NormalLock.png", UriKind.Relative));
        }

        private void CheckIsCanLogin(bool bPhoneNumIsOk, bool bPasswordIsOk)
        {
            // Example: an 11-character phone with a 5-character password leaves the button
            // disabled; raising it to 6 enables it.
            btnLogin.IsEnabled = bPhoneNumIsOk && bPasswordIsOk;
        }

        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            btnClearPassword.Visibility = pwdPassword.Password.Length == 0 ? Visibility.Hidden : Visibility.Visible;
            IntPtr pwdPtr = Marshal.SecureStringToBSTR(this.pwdPassword.SecurePassword);
            string pwd = Marshal.PtrToStringBSTR(pwdPtr);
            Marshal.ZeroFreeBSTR(pwdPtr);
            m_PasswordIsOk = false;
            if (pwd.Length >= 6 && pwd.Length <= 12)
            {
                m_PasswordIsOk = true;
            }
            CheckIsCanLogin(m_PhoneNumIsOk, m_PasswordIsOk);
        }

        private void tbPhoneNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnClearPhone.Visibility = tbPhoneNum.Text.Length == 0 ? Visibility.Hidden : Visibility.Visible;
            m_PhoneNumIsOk = false;
            if (tbPhoneNum.Text.Length == 11)
            {
                m_PhoneNumIsOk = true;
            }
            CheckIsCanLogin(m_PhoneNumIsOk, m_PasswordIsOk);
        }

        private void tbPhoneNum_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint1.Visibility = Visibility.Hidden;
            // Puts the caret after the last character instead of selecting the text.
            tbPhoneNum.SelectionStart = tbPhoneNum.Text.Length;
        }

        private void pwdPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            tbErrorHint2.Visibility = Visibility.Hidden;
            imgPassword.Source = new BitmapImage(new Uri("/Resource/Images/Login/FocusLock.png", UriKind.Relative));
            pwdPassword.SelectAll();
        }

        private void btnClearPhone_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text raises TextChanged, which hides the clear button and disables
            // login.
            tbPhoneNum.Text = "";
        }

        private void btnClearPassword_Click(object sender, RoutedEventArgs e)
        {
            pwdPassword.Password = "";
        }

        #region IClickButtonCtr 成员

        public void ActiveButton()
        {
            btnLogin.IsEnabled = true;
        }

        #endregion

        private void btnNoNetLogin_Click(object sender, RoutedEventArgs e)
        {
            // Only reachable when SetLocalMode found local user data, since the button is
            // collapsed otherwise.
            StartNetworkingSorting.Instance.LocalUserToMainWindow();
        }
    }
}
