// Stand-in for UnityEngine.UIElements.Length and LengthUnit (Unity UI Toolkit): a pixel or percent length.
using System;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public enum LengthUnit
    {
        Pixel = 0,
        Percent = 1,
    }

    public struct Length : IEquatable<Length>
    {
        enum Mode { Value, Auto, None }

        float m_Value;
        LengthUnit m_Unit;
        Mode m_Mode;

        public Length(float value) : this(value, LengthUnit.Pixel) { }

        public Length(float value, LengthUnit unit)
        {
            m_Value = value;
            m_Unit = unit;
            m_Mode = Mode.Value;
        }

        public float value
        {
            get => m_Value;
            set => m_Value = value;
        }

        public LengthUnit unit
        {
            get => m_Unit;
            // Setting unit here leaves an auto or none length as it was, because the mode is kept
            // in its own field; in Unity, auto and none share the unit field, so assigning unit
            // turns such a length back into a plain pixel or percent value.
            set => m_Unit = value;
        }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static Length Pixels(float value) => new Length(value, LengthUnit.Pixel);
        public static Length Auto() => new Length { m_Mode = Mode.Auto };
        public static Length None() => new Length { m_Mode = Mode.None };

        public bool IsAuto() => m_Mode == Mode.Auto;
        public bool IsNone() => m_Mode == Mode.None;

        public static implicit operator Length(float value) => new Length(value);

        public static bool operator ==(Length lhs, Length rhs) => lhs.Equals(rhs);
        public static bool operator !=(Length lhs, Length rhs) => !lhs.Equals(rhs);

        public bool Equals(Length other) => m_Value.Equals(other.m_Value) && m_Unit == other.m_Unit && m_Mode == other.m_Mode;
        public override bool Equals(object obj) => obj is Length l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Unit, m_Mode);

        public override string ToString()
        {
            if (m_Mode == Mode.Auto) return "auto";
            if (m_Mode == Mode.None) return "none";
            return m_Value.ToString(CultureInfo.InvariantCulture) + (m_Unit == LengthUnit.Percent ? "%" : "px");
        }
    }
}
