// Stand-in for Unity.Collections.NativeArray<T> and Allocator (Unity engine): a managed byte buffer viewed as T; a texture's
// GetPixelData/GetRawTextureData hand out a view on the texture's own bytes, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        byte[] m_Bytes;
        int m_Offset, m_Length;

        /// <summary>
        /// The allocator and options are ignored and memory is always zeroed, even for
        /// UninitializedMemory; Unity leaves such memory uninitialized.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        { m_Bytes = new byte[length * Marshal.SizeOf<T>()]; m_Offset = 0; m_Length = length; }
        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator) => CopyFrom(array);
        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.Length, allocator) => CopyFrom(array.ToArray());
        internal NativeArray(byte[] bytes, int offset, int length) { m_Bytes = bytes; m_Offset = offset; m_Length = length; }

        Span<T> Span => MemoryMarshal.Cast<byte, T>(m_Bytes.AsSpan(m_Offset, m_Length * Marshal.SizeOf<T>()));
        public int Length => m_Length;
        public bool IsCreated => m_Bytes != null;
        public T this[int index]
        {
            get { if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException(); return Span[index]; }
            set { if ((uint)index >= (uint)m_Length) throw new IndexOutOfRangeException(); Span[index] = value; }
        }
        public T[] ToArray() => Span.ToArray();
        public void CopyFrom(T[] array) { if (array.Length != m_Length) throw new ArgumentException("Array lengths differ"); array.AsSpan().CopyTo(Span); }
        public void CopyTo(T[] array) => Span.CopyTo(array);
        public static void Copy(NativeArray<T> src, NativeArray<T> dst) => src.Span.CopyTo(dst.Span);
        /// <summary>
        /// expectedTypeSize is ignored in this stub, unlike Unity, which throws when it differs
        /// from the size of U.
        /// </summary>
        public NativeArray<U> Reinterpret<U>(int expectedTypeSize) where U : struct =>
            new NativeArray<U>(m_Bytes, m_Offset, m_Length * Marshal.SizeOf<T>() / Marshal.SizeOf<U>());
        public NativeArray<T> GetSubArray(int start, int length) => new NativeArray<T>(m_Bytes, m_Offset + start * Marshal.SizeOf<T>(), length);
        public void Dispose() { m_Bytes = null; m_Length = 0; }

        public IEnumerator<T> GetEnumerator() { var a = ToArray(); foreach (var v in a) yield return v; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Equals(NativeArray<T> o) => m_Bytes == o.m_Bytes && m_Offset == o.m_Offset && m_Length == o.m_Length;
        public override bool Equals(object o) => o is NativeArray<T> n && Equals(n);
        public override int GetHashCode() => HashCode.Combine(m_Bytes, m_Offset, m_Length);
    }
}
