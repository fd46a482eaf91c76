// Stand-in for Unity UI Toolkit's scheduled item behind VisualElement.schedule: runs from its element's panel update while the element is attached.
using System;

namespace UnityEngine.UIElements
{
    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        readonly Action<TimerState> m_Action;
        long m_Start;
        long m_Delay;
        long m_Interval;
        long m_LastRun;
        bool m_HasRun;
        Func<bool> m_Until;

        public ScheduledItem(VisualElement element, Action<TimerState> action)
        {
            this.element = element;
            m_Action = action;
            m_Start = Panel.NowMs();
            Activate();
        }

        public VisualElement element { get; }

        public bool isActive { get; private set; }

        void Activate()
        {
            if (isActive) return;
            isActive = true;
            element.AddScheduledItem(this);
        }

        public void Resume()
        {
            m_Start = Panel.NowMs();
            m_HasRun = false;
            Activate();
        }

        public void Pause()
        {
            if (!isActive) return;
            isActive = false;
            element.RemoveScheduledItem(this);
        }

        public void ExecuteLater(long delayMs)
        {
            m_Delay = delayMs;
            Resume();
        }

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            m_Delay = delayMs;
            m_Start = Panel.NowMs();
            return this;
        }

        public IVisualElementScheduledItem Every(long intervalMs)
        {
            m_Interval = intervalMs;
            return this;
        }

        public IVisualElementScheduledItem Until(Func<bool> stopCondition)
        {
            m_Until = stopCondition;
            return this;
        }

        public IVisualElementScheduledItem ForDuration(long durationMs)
        {
            long end = m_Start + m_Delay + durationMs;
            m_Until = () => Panel.NowMs() > end;
            return this;
        }

        // Called by the panel update; runs the action when it is due.
        internal void Update(long now)
        {
            if (!isActive) return;
            if (now < m_Start) m_Start = now; // the clock was reset (a new test run)
            if (m_Until != null && m_Until())
            {
                Pause();
                return;
            }
            if (now < m_Start + m_Delay) return;
            if (m_HasRun && m_Interval > 0 && now - m_LastRun < m_Interval) return;
            long last = m_HasRun ? m_LastRun : m_Start;
            m_LastRun = now;
            m_HasRun = true;
            // An item with no positive interval pauses after its first run here, even with Until
            // or ForDuration set. In Unity, those calls and Every(0) replace its run-once
            // condition, so it runs on each update until the condition holds.
            if (m_Interval <= 0) Pause();
            try
            {
                m_Action(new TimerState { start = last, now = now });
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
