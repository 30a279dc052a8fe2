using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MagicTeacher;

namespace BraneTor
{
    /// <summary>
    /// Shows prompts (toast line, loading spinner, hint text, forced-quit dialog) over the current window.
    /// Callable from any thread: the work is handed to the current window's dispatcher; with no window set nothing is shown.
    /// </summary>
    public class PromptingUser
    {
        private static PromptingUser s_Instance;
        public static PromptingUser Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new PromptingUser();
                return s_Instance;
            }
        }

        private Dispatcher m_Dispatcher;
        // WPF objects are kept as object so that code without a window never loads them.
        private object m_CurWindow;
        private object m_PromptDialog;
        private object m_HintText;
        private IClickButtonCtr m_ClickButton;
        private int m_ShowCount;

        private PromptingUser()
        {
        }

        private void Run(Action oAction)
        {
            if (m_Dispatcher != null)
                m_Dispatcher.BeginInvoke(oAction);
        }

        public void SetCurWindow(Window oWindow = null)
        {
            Close();
            m_CurWindow = oWindow;
            m_PromptDialog = null;
            m_Dispatcher = oWindow == null ? null : oWindow.Dispatcher;
        }

        private PromptDialog GetDialog()
        {
            if (m_PromptDialog == null)
            {
                PromptDialog oDialog = new PromptDialog();
                oDialog.SetParentWindow((Window)m_CurWindow);
                m_PromptDialog = oDialog;
            }
            return (PromptDialog)m_PromptDialog;
        }

        /// <summary>
        /// Shows a message line that hides itself after fSeconds.
        /// </summary>
        public void ShowImageLine(string sMsg, float fSeconds, object oExtra = null)
        {
            LogHelper.Log(sMsg);
            int nShow = ++m_ShowCount;
            Run(() => GetDialog().ShowPromptLine(sMsg));
            HideAfter(nShow, fSeconds);
        }

        /// <summary>
        /// Shows the loading spinner; Close hides it, or it hides itself after fSeconds.
        /// </summary>
        public void ShowImageCirle(string sMsg, float fSeconds)
        {
            int nShow = ++m_ShowCount;
            Run(() => GetDialog().ShowLoading(sMsg));
            HideAfter(nShow, fSeconds);
        }

        private void HideAfter(int nShow, float fSeconds)
        {
            new WaitSecond(fSeconds, () =>
            {
                if (nShow == m_ShowCount)
                    Close();
            });
        }

        /// <summary>
        /// Shows an error in the hint text set by SetCurText and gives the submit button back.
        /// </summary>
        public void ShowImageFrame(string sMsg)
        {
            Close();
            Run(() =>
            {
                TextBlock oHint = m_HintText as TextBlock;
                if (oHint != null)
                {
                    oHint.Text = sMsg;
                    oHint.Visibility = Visibility.Visible;
                }
            });
            ActiveButton();
        }

        public void SetCurText(TextBlock oHintText, TextBox oTextBox)
        {
            m_HintText = oHintText;
        }

        public void SetClickButton(IClickButtonCtr oClickButton)
        {
            m_ClickButton = oClickButton;
        }

        public void ActiveButton()
        {
            if (m_ClickButton != null)
                Run(() => m_ClickButton.ActiveButton());
        }

        public void Close()
        {
            m_ShowCount++;
            if (m_PromptDialog != null)
                Run(() => GetDialog().HideDialog());
        }

        public void HidePromptWindow()
        {
            Close();
        }

        /// <summary>
        /// Lets the current window take input again (true) or blocks it while something loads (false).
        /// </summary>
        public void OpenWindowHit(bool bOpen)
        {
            Run(() => ((Window)m_CurWindow).IsHitTestVisible = bOpen);
        }

        /// <summary>
        /// The session has ended (another device logged in, or this device was removed): the user can log in again or quit.
        /// </summary>
        public void UsetQuitMsg(string sMsg, bool bFromServer)
        {
            Close();
            Run(() =>
            {
                WindowPromptDialog oDialog = new WindowPromptDialog();
                oDialog.Owner = (Window)m_CurWindow;
                oDialog.SetText(sMsg, 2);
            });
        }
    }
}
