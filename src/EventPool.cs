using System.Collections.Generic;
using System.Threading;

namespace ProjectB
{
    /// <summary>
    /// Hands out reset events for queued work and waits until every one handed out is set.
    /// </summary>
    public class EventPool
    {
        private List<ManualResetEvent> m_events = new List<ManualResetEvent>();
        private int m_used;

        public void NextEventWait(out ManualResetEvent ev)
        {
            if (m_used == m_events.Count)
            {
                m_events.Add(new ManualResetEvent(false));
            }
            ev = m_events[m_used++];
            ev.Reset();
        }

        public void Wait()
        {
            for (int i = 0; i < m_used; ++i)
            {
                m_events[i].WaitOne();
            }
            m_used = 0;
        }
    }
}
