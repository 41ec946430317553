using System;
using System.Collections.Generic;

namespace Game.Gameplay
{
    /// <summary>
    /// Helpers that the gameplay files call as extensions.
    /// </summary>
    static class GameplayExtensions
    {
        /// <summary>
        /// The game's own MaxBy (Game.Util); the gameplay files also import System.Linq, whose
        /// MaxBy would make the call ambiguous.
        /// </summary>
        public static T MaxBy<T, U>(this IEnumerable<T> source, Func<T, U> selector)
                               where U : IComparable<U>
        {
            return Game.Util.EnumerableExtensions.MaxBy(source, selector);
        }

        /// <summary>
        /// Position of the first item that matches in enumeration order, -1 when none does.
        /// </summary>
        public static int FindIndex<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T item in source)
            {
                if (predicate(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
