/*
 * Collects a phone number, a password and an SMS verification code, and enables the binding button
 * only when all three pass their checks. The phone and password handlers set their validity flags
 * locally on each edit. The code's flag is set only through DoReturnMsg after a server check that
 * is started once six characters are typed. Each handler then calls CheckIsCanBinding with the
 * three shared flags. Binding sends the phone number and the password stored on the password box's
 * last valid LostFocus. The ToLogin event hands the typed phone number to its subscribers.
 */
namespace MagicTeacher.Views
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MagicTeacher.Componets;

    public partial class BindingPhoneView : UserControl
    {
        /// <summary>
        /// Backing delegate for the ToLogin event. It is invoked directly by btnToLogin_Click.
        /// </summary>
        private BindingPhoneDelegate BindingPhone;
        /// <summary>
        /// Matches any run of non-digit characters. For example, "a" matches and is rejected by
        /// tb_PreviewTextInput, while "5" does not match and is let through.
        /// </summary>
        private Regex m_Regex = new Regex("[^0-9]+");
        /// <summary>
        /// Each flag is set by its own handler and read together by CheckIsCanBinding, so the
        /// binding button reflects all three inputs after any one changes.
        /// </summary>
        private bool m_PhoneNumIsOk;
        private bool m_PasswordIsOk;
        private bool m_MessageCodeIsOk;
        /// <summary>
        /// Set only when the password box loses focus holding a valid 6–12 character password. It
        /// is the value btnBinding_Click sends.
        /// </summary>
        private string m_UserPassWord;
        /// <summary>
        /// Last code text of at most six characters. tbVerificationCode_TextChanged restores it
        /// when input grows past six.
        /// </summary>
        private string m_MessageCode;

        public event BindingPhoneDelegate ToLogin
        {
            add
            {
                BindingPhoneDelegate old = this.BindingPhone;
                BindingPhoneDelegate bindingPhone2;
                // Lock-free add: combine with the current list and publish only if the field still
                // holds the list that was read. Otherwise retry with the newer value, so
                // concurrent subscribers are not lost.
                do
                {
                    bindingPhone2 = old;
                    BindingPhoneDelegate bindingPhone3 = (BindingPhoneDelegate) Delegate.Combine(bindingPhone2, value);
                    old = Interlocked.CompareExchange<BindingPhoneDelegate>(ref this.BindingPhone, bindingPhone3, bindingPhone2);
                }
                while (old != bindingPhone2);
            }
            remove
            {
                BindingPhoneDelegate old = this.BindingPhone;
                BindingPhoneDelegate bindingPhone2;
                do
                {
                    bindingPhone2 = old;
                    // Same compare-and-retry loop as add, removing the handler from whatever list
                    // is current at the moment of the swap.
                    BindingPhoneDelegate bindingPhone3 = (BindingPhoneDelegate) Delegate.Remove(bindingPhone2, value);
                    old = Interlocked.CompareExchange<BindingPhoneDelegate>(ref this.BindingPhone, bindingPhone3, bindingPhone2);
                }
                while (old != bindingPhone2);
            }
        }

        public BindingPhoneView()
        {
            this.InitializeComponent();
            // The clear buttons start hidden when their boxes are empty. The Changed handlers keep
            // them in step afterwards.
            this.btnClearPassword.Visibility = ((this.pwdPassword.Password.Length == 0) ? Visibility.Hidden : Visibility.Visible);
            this.btnClearPhone.Visibility = ((this.tbPhoneNum.Text.Length == 0) ? Visibility.Hidden : Visibility.Visible);
        }

        private void btnToLogin_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers the click does nothing.
            if (this.BindingPhone != null)
            {
                this.BindingPhone(this.tbPhoneNum.Text);
            }
        }

        private void tbPhoneNum_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only the length is checked here. Digit-only input comes from tb_PreviewTextInput.
            // JudgeResultProperty is 1 for valid, 0 for empty and -1 for invalid; for example, ten
            // characters gives -1 and shows the hint.
            if (this.tbPhoneNum.Text.Length == 11)
            {
                this.tbErrorHint1.Visibility = Visibility.Hidden;
                this.tbPhoneNum.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
            }
            else if (string.IsNullOrEmpty(this.tbPhoneNum.Text))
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

        private void pwdPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The SecureString is copied to a BSTR to read it as a string, then the unmanaged copy
            // is zeroed and freed.
            IntPtr ptr = Marshal.SecureStringToBSTR(this.pwdPassword.SecurePassword);
            string str2 = Marshal.PtrToStringBSTR(ptr);
            Marshal.ZeroFreeBSTR(ptr);
            // The range is inclusive, so a 6- or 12-character password passes. An empty password
            // fails this test and falls to the empty branch.
            if ((str2.Length >= 6) && (str2.Length <= 12))
            {
                this.m_UserPassWord = str2;
                this.tbErrorHint2.Visibility = Visibility.Hidden;
                this.pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 1);
                this.imgPassword.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resource/Images/Login/FocusLock.png", UriKind.Relative));
                // The early return keeps the valid case from being overwritten by the NormalLock
                // image below, which applies only to the empty and invalid cases.
                return;
            }
            else if (string.IsNullOrEmpty(str2))
            {
                this.tbErrorHint2.Visibility = Visibility.Hidden;
                this.pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, 0);
            }
            else
            {
                this.tbErrorHint2.Visibility = Visibility.Visible;
                this.tbErrorHint2.Text = "密码长度为6-12位！";
                this.pwdPassword.SetValue(TextBoxMonitor.JudgeResultProperty, -1);
            }
            this.imgPassword.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resource/Images/Login/NormalLock.png", UriKind.Relative));
        }

        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text, so only digit input reaches the box.
            e.Handled = this.m_Regex.IsMatch(e.Text);
        }
        #region 监听输入框
        private void tbPhoneNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.btnClearPhone.Visibility = (this.tbPhoneNum.Text.Length == 0) ? Visibility.Hidden : Visibility.Visible;
            // Recomputed on every keystroke, unlike the LostFocus check, so the button can enable
            // as soon as the 11th digit is typed.
            this.m_PhoneNumIsOk = this.tbPhoneNum.Text.Length == 11;
            this.CheckIsCanBinding(this.m_PhoneNumIsOk, this.m_PasswordIsOk, this.m_MessageCodeIsOk);
        }

        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.btnClearPassword.Visibility = (this.pwdPassword.Password.Length == 0) ? Visibility.Hidden : Visibility.Visible;
            IntPtr ptr = Marshal.SecureStringToBSTR(this.pwdPassword.SecurePassword);
            string str = Marshal.PtrToStringBSTR(ptr);
            Marshal.ZeroFreeBSTR(ptr);
            // Same 6–12 inclusive rule as the LostFocus check. This flag does not update
            // m_UserPassWord.
            this.m_PasswordIsOk = ((str.Length >= 6) && (str.Length <= 12));
            this.CheckIsCanBinding(this.m_PhoneNumIsOk, this.m_PasswordIsOk, this.m_MessageCodeIsOk);
        }
        #endregion

        /// <summary>
        /// s手机号码，密码，验证码是否有效
        /// </summary>
        private void CheckIsCanBinding(bool bPhoneNumIsOk, bool bPasswordIsOk, bool bMessageCodeIsOk)
        {
            // Equivalent to the AND of all three flags.
            this.btnBinding.IsEnabled = (!bPhoneNumIsOk || !bPasswordIsOk) ? false : bMessageCodeIsOk;
        }

        /// <summary>
        /// 获取短信验证码
        /// </summary>
        private void btnGetMessageCode_Click(object sender, RoutedEventArgs e)
        {
            new BraneTor.SmsCodeCon().GetSMSCode(tbPhoneNum.Text, this.lblShowTime, this.btnGetMessageCode, this);
        }

        private void tbPhoneNum_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbErrorHint1.Visibility = Visibility.Hidden;
        }

        private void pwdPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbErrorHint3.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 进行绑定
        /// </summary>
        private void btnBinding_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button first blocks a repeat click. It turns back on only when
            // CheckIsCanBinding runs again after an input change or a code result.
            this.btnBinding.IsEnabled = false;
            BraneTor.UserMsgToServer.Instance.WeChatAddPhoneNum(this.tbPhoneNum.Text, this.m_UserPassWord);
            BraneTor.PromptingUser.Instance.ShowImageCirle("请求中", 3f);
            this.DoAfterClickBinding();
        }

        /// <summary>
        /// Unlocks the code box, phone box and clear-phone button that DoReturnMsg locked after an
        /// "ok" result, so the inputs can be edited again.
        /// </summary>
        private void DoAfterClickBinding()
        {
            this.tbVerificationCode.IsEnabled = true;
            this.tbPhoneNum.IsEnabled = true;
            this.btnClearPhone.IsEnabled = true;
        }

        //清空手机号
        private void btnClearPhone_Click(object sender, RoutedEventArgs e)
        {
            this.tbPhoneNum.Text = "";
        }

        //清空密码
        private void btnClearPassword_Click(object sender, RoutedEventArgs e)
        {
            this.pwdPassword.Password = "";
        }

        //验证码刚获得焦点
        private void tbVerificationCode_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbErrorHint2.Visibility = Visibility.Hidden;
        }

        //验证码失去焦点
        private void tbVerificationCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any length other than six is treated as a failed check. DoReturnMsg then clears the
            // flag and shows the hint unless the box is empty.
            if (this.tbVerificationCode.Text.Length != 6)
            {
                this.DoReturnMsg("false");
            }
            // This runs before the queued DoReturnMsg body, so it uses the current flag.
            // DoReturnMsg checks again when it runs.
            this.CheckIsCanBinding(this.m_PhoneNumIsOk, this.m_PasswordIsOk, this.m_MessageCodeIsOk);
        }

        //TextBox文本改变
        private void tbVerificationCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.tbVerificationCode.Text))
            {
                // Too-long input is replaced with the last accepted text, which raises TextChanged
                // again. For example, typing "1234567" after "123456" restores "123456", and that
                // pass sends another server check.
                if (this.tbVerificationCode.Text.Length > 6)
                {
                    this.tbVerificationCode.Text = this.m_MessageCode;
                    return;
                }
                this.m_MessageCode = this.tbVerificationCode.Text;
                if (this.tbVerificationCode.Text.Length == 6)
                {
                    BraneTor.SMSToServer server1 = new BraneTor.SMSToServer();
                    server1.CheckSMSToServer(this.tbPhoneNum.Text, this.tbVerificationCode.Text, new BraneTor.SMSToServer.ReturnMsg(this.DoReturnMsg));
                }
            }
            // Every accepted edit, including clearing the box, resets the flag. A pending "ok" is
            // applied later by DoReturnMsg through the dispatcher queue, so it is not overwritten
            // here.
            this.m_MessageCodeIsOk = false;
        }

        //验证码输入是否正确处理
        private void DoReturnMsg(string sMsg)
        {
            // Queued on the UI dispatcher so the callback can update controls from whatever thread
            // delivers the server result.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sMsg.Equals("ok"))
                {
                    this.tbErrorHint3.Visibility = Visibility.Hidden;
                    this.tbVerificationCode.SetValue(
                        MagicTeacher.Componets.TextBoxMonitor.JudgeResultProperty, 1);
                    this.m_MessageCodeIsOk = true;
                    // After a successful check, the code, the phone number and its clear button
                    // are locked so the verified number cannot change. DoAfterClickBinding unlocks
                    // them.
                    this.tbVerificationCode.IsEnabled = false;
                    this.tbPhoneNum.IsEnabled = false;
                    this.btnClearPhone.IsEnabled = false;
                }
                else
                {
                    this.m_MessageCodeIsOk = false;
                    if (string.IsNullOrEmpty(this.tbVerificationCode.Text))
                    {
                        this.tbErrorHint3.Visibility = Visibility.Hidden;
                        this.tbVerificationCode.SetValue(
                            TextBoxMonitor.JudgeResultProperty, 0);
                    }
                    else
                    {
                        this.tbErrorHint3.Visibility = Visibility.Visible;
                        this.tbErrorHint3.Text = "输入的验证码错误！";
                        this.tbVerificationCode.SetValue(
                            TextBoxMonitor.JudgeResultProperty, -1);
                    }
                }
                CheckIsCanBinding(m_PhoneNumIsOk, m_PasswordIsOk, m_MessageCodeIsOk);
            }));
        }
    }
}
