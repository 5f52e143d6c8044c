/*
 * Checks whether a string contains any string from a list.
 */
using System;
using System.Collections.Generic;

namespace PELSATIX.Primitives.Extensions
{
    public static class StringExtensions
    {
        public static bool ContainsAny(this string source, List<string> toCheck, StringComparison comp = StringComparison.OrdinalIgnoreCase)
        {
            foreach (var str in toCheck)
            {
                // The loop returns at the first match. An empty list gives false.
                if (source.Contains(str, comp)) return true;
            }

            return false;
        }
    }
}
