// Stand-in for Unity.Collections (the DOTS native containers): managed arrays behind the same API.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class WriteOnlyAttribute : Attribute { }

    // A struct that shares one managed buffer between its copies, as the native one shares memory.
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] buffer;
        private Allocator allocator;

        /// <summary>
        /// The options argument is ignored: the buffer always starts zeroed, whereas Unity leaves
        /// the contents undefined with UninitializedMemory.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            buffer = new T[length];
            this.allocator = allocator;
        }

        public NativeArray(T[] array, Allocator allocator) : this(array?.Length ?? throw new ArgumentNullException(nameof(array)), allocator)
        {
            Array.Copy(array, buffer, array.Length);
        }

        public NativeArray(NativeArray<T> array, Allocator allocator) : this(array.Length, allocator)
        {
            Array.Copy(array.Buffer, buffer, buffer.Length);
        }

        private T[] Buffer => buffer ?? throw new ObjectDisposedException("The NativeArray has been deallocated or was never allocated.");

        public bool IsCreated => buffer != null;
        public int Length => Buffer.Length;

        public T this[int index]
        {
            get => Buffer[index];
            set => Buffer[index] = value;
        }

        public T[] ToArray() => (T[])Buffer.Clone();
        public void CopyFrom(T[] array) => Array.Copy(array, Buffer, Length);
        public void CopyTo(T[] array) => Array.Copy(Buffer, array, Length);

        public void Dispose()
        {
            if (buffer == null) throw new ObjectDisposedException("The NativeArray has been deallocated or was never allocated.");
            // Only this copy loses the buffer, so other copies keep reading it, while in Unity
            // with safety checks every copy throws after Dispose.
            buffer = null;
        }
    }
}
