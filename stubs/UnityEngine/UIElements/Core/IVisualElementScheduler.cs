// Stand-in for UnityEngine.UIElements.IVisualElementScheduler, IVisualElementScheduledItem and TimerState (Unity UI Toolkit).
using System;

namespace UnityEngine.UIElements
{
    public struct TimerState : IEquatable<TimerState>
    {
        public long start { get; set; }
        public long now { get; set; }
        public long deltaTime => now - start;

        public bool Equals(TimerState other) => start == other.start && now == other.now;
        public override bool Equals(object obj) => obj is TimerState t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(start, now);
        public static bool operator ==(TimerState a, TimerState b) => a.Equals(b);
        public static bool operator !=(TimerState a, TimerState b) => !a.Equals(b);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        void ExecuteLater(long delayMs);
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
        IVisualElementScheduledItem ForDuration(long durationMs);
    }
}
