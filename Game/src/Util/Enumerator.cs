/*
 * Wraps an enumerable's enumerator so that, once it reports the end, it stays ended. After that,
 * Current yields default(T) rather than the inner enumerator's value.
 */
using System.Collections;
using System.Collections.Generic;

namespace Game.Util
{
    public class Enumerator<T> : IEnumerator<T>
    {
        private IEnumerator<T> internalEnumerator;
        /// <summary>
        /// Starts true and latches to false the first time the inner MoveNext fails; only Reset
        /// sets it back.
        /// </summary>
        private bool hasNext;

        public Enumerator(IEnumerable<T> enumerable)
        {
            this.internalEnumerator = enumerable.GetEnumerator();
            this.hasNext = true;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public T Current
        {
            // Past the end this returns default(T) instead of reading the inner enumerator's
            // Current.
            get { return hasNext ? internalEnumerator.Current : default(T); }
        }

        public void Reset()
        {
            internalEnumerator.Reset();
            hasNext = true;
        }

        void System.IDisposable.Dispose()
        {
            internalEnumerator.Dispose();
        }

        public bool MoveNext()
        {
            // Once the end is reached, the inner enumerator is not advanced again, so repeated
            // calls keep returning false.
            if (hasNext)
            {
                hasNext = internalEnumerator.MoveNext();
            }
            return hasNext;
        }
    }
}
