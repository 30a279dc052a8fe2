using System.Threading;

namespace MagicTeacher
{
    /// <summary>
    /// Calls back once, after the given seconds, on the synchronization context current when it is made
    /// (a pool thread where there is none).
    /// </summary>
    public class WaitSecond
    {
        public delegate void WaitSecondEnd();

        private Timer m_Timer;

        public WaitSecond(float fSeconds, WaitSecondEnd oWaitSecondEnd)
        {
            SynchronizationContext oContext = SynchronizationContext.Current ?? new SynchronizationContext();
            m_Timer = new Timer(state =>
            {
                m_Timer.Dispose();
                oContext.Post(s => oWaitSecondEnd(), null);
            });
            m_Timer.Change((int)(fSeconds * 1000), Timeout.Infinite);
        }
    }

    /// <summary>
    /// A reusable one-shot timer: each StartWaitTimer call replaces the one before. It calls back on the
    /// synchronization context current when the helper is made (a pool thread where there is none).
    /// </summary>
    public class WaitSecondHelper
    {
        public delegate void WaitTimeEnd();

        private Timer m_Timer;
        private readonly SynchronizationContext m_Context = SynchronizationContext.Current ?? new SynchronizationContext();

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
            m_Timer = new Timer(state => m_Context.Post(s => oWaitTimeEnd(), null), null, (int)(fSeconds * 1000), Timeout.Infinite);
        }
    }
}
