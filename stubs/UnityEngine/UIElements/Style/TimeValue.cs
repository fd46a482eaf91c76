// Stand-in for UnityEngine.UIElements.TimeValue and TimeUnit (Unity UI Toolkit): a duration for transitions.
using System;

namespace UnityEngine.UIElements
{
    public enum TimeUnit
    {
        Second = 0,
        Millisecond = 1,
    }

    public struct TimeValue : IEquatable<TimeValue>
    {
        public TimeValue(float value) : this(value, TimeUnit.Second) { }

        public TimeValue(float value, TimeUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        public float value { get; set; }
        public TimeUnit unit { get; set; }

        public static implicit operator TimeValue(float value) => new TimeValue(value);

        public static bool operator ==(TimeValue a, TimeValue b) => a.Equals(b);
        public static bool operator !=(TimeValue a, TimeValue b) => !a.Equals(b);
        public bool Equals(TimeValue other) => value.Equals(other.value) && unit == other.unit;
        public override bool Equals(object obj) => obj is TimeValue t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(value, unit);
        public override string ToString() => unit == TimeUnit.Second ? $"{value}s" : $"{value}ms";
    }
}
