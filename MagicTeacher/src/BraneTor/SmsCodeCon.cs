/*
 * Requests an SMS verification code for a phone number and, once the server accepts, swaps the
 * request button for a label that counts down the seconds. The two GetSMSCode overloads differ
 * only in the UI element they keep for dispatching: a UserControl or a Window. Each passes the
 * number to SMSToServer with its own callback, DoReturnMsg or DoReturnMsg2. That callback queues
 * the UI work on the kept element's dispatcher and, on an "ok" reply, starts a one-second
 * DispatcherTimer whose DisTimeTick decrements m_Second. The button, label, timer and target
 * element are instance fields shared by the request and the callbacks, so each call overwrites the
 * controls used by any later reply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BraneTor 
{
    /// <summary>
    /// 获取短信验证码
    /// </summary>
    public class SmsCodeCon
    {
        /// <summary>
        /// 获取短信验证码
        /// </summary>
        /// <param name="s_PhoneNum"></param>
        /// <param name="oLable"></param>
        /// <param name="oButton"></param>
        /// <param name="oUserControl"></param>
        /// <returns></returns>
        public string GetSMSCode(string s_PhoneNum, Label oLable, Button oButton, UserControl oUserControl = null)
        {
            // Only the length is checked, not whether the characters are digits, and a null number
            // throws here. A rejected number returns an empty string with a prompt. A sent request
            // returns null, because the real outcome arrives later through the callback.
            if (s_PhoneNum.Length != 11)
            {
                PromptingUser.Instance.ShowImageLine("手机号有误", 3);
                return "";
            }

            // The control is stored even when it is null. In that case DoReturnMsg returns at
            // once, so neither the countdown nor the failure prompt ever appears.
            mUserControl = oUserControl;            
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_登录注册-按钮点击-获取短信验证码");
            //== 倒计时
            m_BtnSMS = oButton;
            m_ShowTime = oLable;

            SMSToServer sms = new SMSToServer();
            // The server's reply string is delivered to DoReturnMsg, which decides between
            // starting the countdown and restoring the button.
            sms.SendSMSToServer(s_PhoneNum, DoReturnMsg);
            return null;
        }

        /// <summary>
        /// 获取短信验证码
        /// </summary>
        /// <param name="s_PhoneNum"></param>
        /// <param name="oLable"></param>
        /// <param name="oButton"></param>
        /// <param name="oWindow"></param>
        /// <returns></returns>
        public string GetSMSCode(string s_PhoneNum, Label oLable, Button oButton, Window oWindow)
        {
            if (s_PhoneNum.Length != 11)
            {
                PromptingUser.Instance.ShowImageLine("手机号有误", 3);
                return "";
            }

            // The Window overload stores only m_Window and does not touch mUserControl. Its
            // replies therefore go through DoReturnMsg2, which checks m_Window instead.
            m_Window = oWindow;
            GoogleAnalytics.Instance.LogEventBatch("PC2.1_登录注册-按钮点击-获取短信验证码");
            //== 倒计时

            m_BtnSMS = oButton;
            m_ShowTime = oLable;

            SMSToServer sms = new SMSToServer();
            sms.SendSMSToServer(s_PhoneNum, DoReturnMsg2);
            return null;
        }

        private void DoReturnMsg(string sMsg)
        {
            // With no control kept there is no dispatcher to post to, so the reply is dropped.
            if (mUserControl == null) return;
            // BeginInvoke queues the work on the control's dispatcher thread, where WPF controls
            // may be changed and where the DispatcherTimer created inside will raise its ticks.
            mUserControl.Dispatcher.BeginInvoke(new Action(() =>
                                              {
                                                  if (sMsg.Equals("ok"))
                                                  {
                                                      #region 倒计时
                                                      oDisTimer = new DispatcherTimer();
                                                      oDisTimer.Interval = new TimeSpan(0, 0, 0, 1);
                                                      // The timer is new, so removing the handler first
                                                      // changes nothing; adding it leaves exactly one
                                                      // DisTimeTick subscription.
                                                      oDisTimer.Tick -= DisTimeTick;
                                                      oDisTimer.Tick += DisTimeTick;

                                                      m_BtnSMS.Visibility = Visibility.Hidden;
                                                      m_ShowTime.Visibility = Visibility.Visible;
                                                      // The label shows "59s" at once, and the first tick
                                                      // shows the next value. For example, with m_Second
                                                      // at 58, ticks show 58s down to 1s over 58 seconds,
                                                      // and the 59th tick finds zero and restores the
                                                      // button.
                                                      m_ShowTime.Content = "59s";

                                                      oDisTimer.Start();
                                                      // Setting m_Second after Start is harmless, because
                                                      // ticks run on this same dispatcher thread and
                                                      // cannot fire until this lambda has finished.
                                                      m_Second = 58;
                                                      #endregion
                                                  }
                                                  else
                                                  {
                                                      // Any reply other than "ok", including an empty one,
                                                      // puts the button back and hides the countdown
                                                      // label.
                                                      m_BtnSMS.Visibility = Visibility.Visible;
                                                      m_ShowTime.Visibility = Visibility.Hidden;
 
                                                      PromptingUser.Instance.ShowImageLine("发送验证码失败！", 3);
                                                  }
                                              }
                                          ));
        }

        /// <summary>
        /// Same handling as DoReturnMsg, but it dispatches through the Window kept by the second
        /// GetSMSCode overload.
        /// </summary>
        private void DoReturnMsg2(string sMsg)
        {
            if (m_Window == null) return;
            m_Window.Dispatcher.BeginInvoke(new Action(() =>
                                              {
                                                  if (sMsg.Equals("ok"))
                                                  {
                                                      #region 倒计时
                                                      oDisTimer = new DispatcherTimer();
                                                      oDisTimer.Interval = new TimeSpan(0, 0, 0, 1);
                                                      oDisTimer.Tick -= DisTimeTick;
                                                      oDisTimer.Tick += DisTimeTick;

                                                      m_BtnSMS.Visibility = Visibility.Hidden;
                                                      m_ShowTime.Visibility = Visibility.Visible;
                                                      m_ShowTime.Content = "59s";

                                                      oDisTimer.Start();
                                                      m_Second = 58;
                                                      #endregion
                                                  }
                                                  else
                                                  {
                                                      m_BtnSMS.Visibility = Visibility.Visible;
                                                      m_ShowTime.Visibility = Visibility.Hidden;

                                                      PromptingUser.Instance.ShowImageLine("发送验证码失败！", 3);
                                                  }
                                              }
                                          ));
        }

        #region 倒计时
        //==倒计时
        private int m_Second;
        /// <summary>
        /// Label and button from the most recent GetSMSCode call; the countdown and failure
        /// handling always act on these.
        /// </summary>
        private Label m_ShowTime;
        private Button m_BtnSMS;

        /// <summary>
        ///  计时器
        /// </summary>
        private DispatcherTimer oDisTimer;



        //==UI控件的绑定
        //信息等待服务器返回，返回成功，调用定时器，定时器直接修改btn控件，以及倒计时label控件

        private void DisTimeTick(object sender, EventArgs e)
        {
            // Zero ends the countdown: the button reappears with its retry text, and the timer
            // stops so no further ticks change the label.
            if (m_Second == 0)
            {
                m_BtnSMS.Visibility = Visibility.Visible;
                m_ShowTime.Visibility = Visibility.Hidden;
                m_BtnSMS.Content = "重新获取";
                //一分钟倒计时
                oDisTimer.Stop();
            }
            else
            {
                // The label shows the current value before it is decremented, so after "1s" the
                // next tick reaches the zero branch.
                m_ShowTime.Content = m_Second + "s";
                m_Second--;
            }
        }
        #endregion

        private Window m_Window;

        private System.Windows.Controls.UserControl mUserControl;
    }
}
