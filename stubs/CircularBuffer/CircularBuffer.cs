// Stand-in for the NuGet package CircularBuffer, which this machine's registry does not serve: a
// fixed-capacity ring buffer with only the members CanTest calls.
using System;

namespace CircularBuffer
{
    public class CircularBuffer<T>
    {
        private readonly T[] buffer;
        private int start;
        private int size;

        public CircularBuffer(int capacity)
        {
            if (capacity < 1)
            {
                throw new ArgumentException("The capacity must be positive.", "capacity");
            }
            buffer = new T[capacity];
        }

        public bool IsFull
        {
            get { return size == buffer.Length; }
        }

        public bool IsEmpty
        {
            get { return size == 0; }
        }

        /// <summary>
        /// Adds at the back; a full buffer drops its front item to make room.
        /// </summary>
        public void PushBack(T item)
        {
            buffer[(start + size) % buffer.Length] = item;
            if (IsFull)
            {
                start = (start + 1) % buffer.Length;
            }
            else
            {
                size++;
            }
        }

        public T Front()
        {
            ThrowIfEmpty();
            return buffer[start];
        }

        public void PopFront()
        {
            ThrowIfEmpty();
            buffer[start] = default(T);
            start = (start + 1) % buffer.Length;
            size--;
        }

        public void Clear()
        {
            Array.Clear(buffer, 0, buffer.Length);
            start = 0;
            size = 0;
        }

        private void ThrowIfEmpty()
        {
            if (IsEmpty)
            {
                throw new InvalidOperationException("The buffer is empty.");
            }
        }
    }
}
