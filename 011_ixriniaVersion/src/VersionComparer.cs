/*
 * Orders dotted version strings part by part, for use wherever an IComparer<string> is accepted.
 * The constructor fixes the mode. Numeric mode accepts only all-digit parts and compares them as
 * integers. Lexicographical mode also allows trailing letters and compares parts in ordinal string
 * order. Optional zero extension pads the shorter version with "0" parts, so "1.2" and "1.2.0"
 * compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ixrinia.Version
{
    public class VersionComparer : IComparer<string>
    {
        public bool Lexicographical { get; }
        public bool ZeroExtend { get; }
        public Regex PartRegex { get; }

        public VersionComparer(bool lexicographical, bool zeroExtend)
        {
            Lexicographical = lexicographical;
            ZeroExtend = zeroExtend;
            // Both patterns are anchored, so "2b" passes only in lexicographical mode, and the
            // empty part from "1..2" fails in both modes.
            PartRegex = lexicographical ? new Regex("^\\d+[A-Za-z]*$") : new Regex("^\\d+$");
        }

        private bool IsValidPart(string value)
        {
            return PartRegex.IsMatch(value);
        }
        private static int ToNumber(string value)
        {
            return int.TryParse(value, out var result) ? result : -1;
        }
        private static bool IsGreaterVersionNumber(string part1, string part2)
        {
            return ToNumber(part1) > ToNumber(part2);
        }

        public int Compare(string v1, string v2)
        {
            var v1Split = v1.Split('.').ToList();
            var v2Split = v2.Split('.').ToList();

            if (!v1Split.All(IsValidPart) || !v2Split.All(IsValidPart))
            {
                return -1;
            }

            if (ZeroExtend)
            {
                while (v1Split.Count < v2Split.Count) v1Split.Add("0");
                while (v2Split.Count < v1Split.Count) v2Split.Add("0");
            }

            // Walks v1's parts in order, and the first position that differs decides the result.
            for (var i = 0; i < v1Split.Count; i++)
            {
                // Here v1 has extra parts and every shared part matched, so without zero extension
                // "1.2.3" ranks above "1.2".
                if (v2Split.Count == i) return 1;
                if (v1Split[i] == v2Split[i]) continue;
                // In lexicographical mode the ordinal check runs first, so "9" beats "10" there.
                // Numeric comparison decides only outside that mode.
                if (Lexicographical && string.CompareOrdinal(v1Split[i], v2Split[i]) > 0)
                {
                    return 1;
                }
                else
                {
                    if (!Lexicographical && IsGreaterVersionNumber(v1Split[i], v2Split[i]))
                        return 1;
                }

                return -1;
            }

            // This is reached only when every part of v1 matched, so a v1 that is a shorter prefix
            // of v2 ranks below it.
            return v1Split.Count != v2Split.Count ? -1 : 0;
        }

    }

}
