/*
 * Keeps the last N items added in a fixed array. A write index wraps around, and Add can skip an
 * item equal to the one just added.
 */
using System;
using System.Collections.Generic;

namespace Melratra
{
    /// <summary>
    /// Ringbuffer that keeps the most recent items.
    /// </summary>
    internal class SimpleRingBuffer<T>
    {
        // The ring structure
        private T[] myRingBuffer;

        // Position of the ring
        private uint pos;

        /// <summary>
        /// Starts as default(T), so when repeats are discarded, a first item equal to default(T) is
        /// skipped.
        /// </summary>
        private T lastItem;

        private bool disardRepeated = true;

        public SimpleRingBuffer(int length, bool _disardRepeated)
        {
            myRingBuffer = new T[length];
            disardRepeated = _disardRepeated;
        }

        /// <summary>
        ///     Used to add stuffs to the ring.
        /// </summary>
        public void Add(T x)
        {
            if (disardRepeated && EqualityComparer<T>.Default.Equals(lastItem, x)) return;
            lastItem = x;
            // pos is the next slot to write. Once the array is full, it is also the oldest item.
            myRingBuffer[pos] = x;
            pos++;
            if (pos > myRingBuffer.Length - 1)
            {
                pos = 0;
            }
        }

        /// <summary>
        /// Get last X from the ringbuffer.
        /// </summary>
        public T[] GetLastX(int n)
        {
            // The result is ordered oldest to newest. Slots never written come back as default(T).
            if (n > myRingBuffer.Length) n = myRingBuffer.Length;
            T[] toReturn = new T[n];
            int copyFrom = ((int)pos) - n;
            int copyFrom2 = 0;
            int copyCount = 0;
            int copyCount2 = 0;
            // Example: length 5, pos 2, n 4 gives copyFrom -2. Slots 0–1 fill result 2–3, and
            // slots 3–4 fill result 0–1.
            if(copyFrom < 0)
            {
                copyCount = n + copyFrom;
                copyFrom = 0;
                copyCount2 = n - copyCount;
                copyFrom2 = myRingBuffer.Length - copyCount2;
            }
            else
            {
                copyCount = n;
            }
            Array.Copy(myRingBuffer, copyFrom, toReturn, n - copyCount, copyCount);
            Array.Copy(myRingBuffer, copyFrom2, toReturn, 0, copyCount2);
            return toReturn;
        }
    }
}
