// Stand-in for UnityEngine.UIElements.ToggleButtonGroupState (Unity UI Toolkit): which of a group's buttons are on, as bits (bit i = button i) with a length.
using System;
using System.Text;

namespace UnityEngine.UIElements
{
    public struct ToggleButtonGroupState : IEquatable<ToggleButtonGroupState>, IComparable<ToggleButtonGroupState>
    {
        const int k_MaxLength = 64;
        ulong m_Data;
        int m_Length;

        public ToggleButtonGroupState(ulong optionsBitMask, int length)
        {
            if (length < 0 || length > k_MaxLength) throw new ArgumentOutOfRangeException(nameof(length));
            m_Length = length;
            m_Data = length == k_MaxLength ? optionsBitMask : optionsBitMask & ((1UL << length) - 1);
        }

        public int length => m_Length;

        public bool this[int index]
        {
            get
            {
                if (index < 0 || index >= m_Length) throw new ArgumentOutOfRangeException(nameof(index));
                return (m_Data & (1UL << index)) != 0;
            }
            set
            {
                if (index < 0 || index >= m_Length) throw new ArgumentOutOfRangeException(nameof(index));
                if (value) m_Data |= 1UL << index;
                else m_Data &= ~(1UL << index);
            }
        }

        public Span<int> GetActiveOptions(Span<int> activeOptionsIndices)
        {
            int n = 0;
            for (int i = 0; i < m_Length && n < activeOptionsIndices.Length; i++)
                if (this[i]) activeOptionsIndices[n++] = i;
            return activeOptionsIndices.Slice(0, n);
        }

        public Span<int> GetInactiveOptions(Span<int> inactiveOptionsIndices)
        {
            int n = 0;
            for (int i = 0; i < m_Length && n < inactiveOptionsIndices.Length; i++)
                if (!this[i]) inactiveOptionsIndices[n++] = i;
            return inactiveOptionsIndices.Slice(0, n);
        }

        public void SetAllOptions()
        {
            for (int i = 0; i < m_Length; i++) this[i] = true;
        }

        public void ResetAllOptions() => m_Data = 0;

        public void ToggleAll()
        {
            for (int i = 0; i < m_Length; i++) this[i] = !this[i];
        }

        public static ToggleButtonGroupState CreateFromOptions(System.Collections.Generic.IList<bool> options)
        {
            var s = new ToggleButtonGroupState(0, options.Count);
            for (int i = 0; i < options.Count; i++) s[i] = options[i];
            return s;
        }

        public bool Equals(ToggleButtonGroupState other) => m_Data == other.m_Data && m_Length == other.m_Length;
        public override bool Equals(object obj) => obj is ToggleButtonGroupState s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(m_Data, m_Length);
        public int CompareTo(ToggleButtonGroupState other) => m_Data.CompareTo(other.m_Data);
        public static bool operator ==(ToggleButtonGroupState a, ToggleButtonGroupState b) => a.Equals(b);
        public static bool operator !=(ToggleButtonGroupState a, ToggleButtonGroupState b) => !a.Equals(b);

        // The bits as `length` binary digits, most significant first: the last character is button 0.
        public override string ToString()
        {
            var sb = new StringBuilder(m_Length);
            for (int i = m_Length - 1; i >= 0; i--) sb.Append(this[i] ? '1' : '0');
            return sb.ToString();
        }
    }
}
