/*
 * Adds a Foreach extension for any sequence.
 */
using System;
using System.Collections.Generic;

namespace Utility
{
    public static class ListExtension
    {
        /// <summary>
        /// Runs action on each item in enumeration order; an exception stops the loop at that item.
        /// </summary>
        public static void Foreach<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach (var item in list)
            {
                action(item);
            }
        }
    }
}
