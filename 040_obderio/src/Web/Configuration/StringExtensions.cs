/*
 * Removes one leading prefix using an ordinal, case-sensitive match; for example,
 * "abc".TrimPrefix("ab") gives "c", and a non-matching input returns unchanged.
 */
using System;

namespace obderio.Web.Configuration
{
    public static class StringExtensions
    {
        public static string TrimPrefix(this string original, string prefix)
        {
            if (original.StartsWith(prefix, StringComparison.Ordinal))
            {
                return original.Remove(0, prefix.Length);
            }
            return original;
        }
    }
}
