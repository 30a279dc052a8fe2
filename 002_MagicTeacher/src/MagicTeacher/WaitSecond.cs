using System.Threading;

namespace MagicTeacher
{
    /// <summary>
    /// Calls back once, on a pool thread, after the given seconds.
    /// </summary>
    public class WaitSecond
    {
        public delegate void WaitSecondEnd();

        private Timer m_Timer;

        public WaitSecond(float fSeconds, WaitSecondEnd oWaitSecondEnd)
        {
            m_Timer = new Timer(state =>
            {
                m_Timer.Dispose();
                oWaitSecondEnd();
            });
            m_Timer.Change((int)(fSeconds * 1000), Timeout.Infinite);
        }
    }

    /// <summary>
    /// A reusable one-shot timer: each StartWaitTimer call replaces the one before.
    /// </summary>
    public class WaitSecondHelper
    {
        public delegate void WaitTimeEnd();

        private Timer m_Timer;

        public WaitSecondHelper()
        {
        }

        public WaitSecondHelper(object oOwner)
        {
        }

        public void StartWaitTimer(float fSeconds, WaitTimeEnd oWaitTimeEnd)
        {
            if (m_Timer != null)
                m_Timer.Dispose();
            m_Timer = new Timer(state => oWaitTimeEnd(), null, (int)(fSeconds * 1000), Timeout.Infinite);
        }
    }
}
