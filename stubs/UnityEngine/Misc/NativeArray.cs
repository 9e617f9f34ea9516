// Stand-in for the Unity engine: Unity.Collections.NativeArray<T> as a plain managed array (what
// Texture2D.GetRawTextureData<T>/LoadRawTextureData<T> pass around).
using System;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] m_Buffer;
        internal NativeArray(T[] buffer) { m_Buffer = buffer; }
        public NativeArray(T[] array, Allocator allocator) { m_Buffer = (T[])array.Clone(); }
        public NativeArray(int length, Allocator allocator) { m_Buffer = new T[length]; }
        public int Length => m_Buffer?.Length ?? 0;
        public T[] ToArray() => m_Buffer == null ? new T[0] : (T[])m_Buffer.Clone();
        public void Dispose() { m_Buffer = null; }
    }
}
