/*
 * Produces names that do not clash with a given set of existing names by appending a number. Each
 * method first strips a trailing number or numbered suffix from the requested name, then either
 * collects the numbers already in use or walks an endless stream of numbered candidates until one
 * is free.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ixrinia.Utilities
{

    public static class UniqueNameGenerator
    {
        public static string NextUniqueControlName(this IEnumerable<string> namesCollection, string initialName)
        {
            initialName = StripTrailingDigits(initialName.Trim());
            // The pattern is not anchored, so with prefix "button" the name "mybutton4" also
            // yields 4.
            var searchTerm = new Regex(initialName + "[0-9]+");

            var numberMatchesEnumerable = namesCollection.Select(
                name => new { name, matches = searchTerm.Matches(name) });

            // Each name adds exactly one entry: 0 when it has no match, otherwise the digits after
            // the prefix; a name with two matches makes SingleOrDefault throw.
            var number = numberMatchesEnumerable.Select(entry => entry.matches.Cast<Match>().OrderBy(match => match.Value).Select(match => int.Parse(match.Value.Remove(0, initialName.Length))).SingleOrDefault());

            List<int> allNumbers = number.ToList();

            // Only an empty collection gets here, since every name adds an entry; the result is
            // e.g. "button1".
            if (!allNumbers.Any())
            {
                return string.Format("{0}{1}", initialName, 1);
            }

            int numberMin = allNumbers.Min();

            int numbersMax = allNumbers.Max();

            // The lowest gap between the smallest and largest number wins: {"button1","button3"}
            // gives range 1..3, free 2, so "button2".
            IEnumerable<int> allPossibleNumbers = Enumerable.Range(numberMin, numbersMax - numberMin + 1);

            IEnumerable<int> validNumbers = allPossibleNumbers.Except(allNumbers);

            int newNumber = validNumbers.FirstOrDefault();

            // With no gap, or only 0 free, the name goes past the maximum: {"button1","label"}
            // gives [1,0], range 0..1 is full, so "button2".
            if (newNumber == 0)
                newNumber = numbersMax + 1;

            return string.Format("{0}{1}", initialName, newNumber);
        }

        public static string NextUniqueName(this IEnumerable<string> existingNames, string name, Func<int, string> numberToStringFunc, int startCount = 0)
        {
            // Except streams the candidates lazily, so First stops at the first free one; with
            // startCount 0 the bare name is tried first.
            return InifiniteNames(name, numberToStringFunc, startCount).Except(existingNames.Select(existingName => existingName)).First();
        }

        public static string NextUniqueName(this IEnumerable<string> existingNames, string name, string suffixFormat = " ({0})")
        {
            if (!existingNames.Contains(name))
            {
                return name;
            }

            // "Copy (3)" is cut back to "Copy", then "Copy", "Copy (1)", "Copy (2)" are tried in
            // turn.
            name = StripTrailingDigits(name, suffixFormat);

            return NextUniqueName(existingNames, name, (number) => String.Format(suffixFormat, number));
        }

        public static string NextUniqueStrictName(this IEnumerable<string> existingNames, string name)
        {
            if (!existingNames.Contains(name))
            {
                return name;
            }

            name = StripTrailingDigits(name);

            return NextUniqueName(existingNames, name, (number) => String.Format("{0}", number));
        }

        private static IEnumerable<string> InifiniteNames(string name, Func<int, string> numberToStringFunc, int startCount = 0)
        {
            int counter = startCount;

            while (true)
            {
                yield return counter == 0 ? name : name + numberToStringFunc(counter);
                counter++;
            }
        }

        private static string StripTrailingDigits(string name, string suffix = null)
        {
            string originalName = name;

            if (String.IsNullOrEmpty(suffix) == true)
            {
                suffix = "0";
            }
            else
            {
                // The placeholder becomes '0', which the loop reads as one run of digits.
                suffix = suffix.Replace("{0}", "0");
            }

            // Matches the suffix against the name from the right; any mismatch returns the name
            // unchanged.
            while (suffix.Length > 0 && name.Length > 0)
            {
                if (suffix.Last() == '0')
                {
                    if (char.IsDigit(name.Last()) == false)
                    {
                        name = originalName;
                        break;
                    }

                    while (name.Length > 0 && char.IsDigit(name.Last()))
                    {
                        name = name.Remove(name.Length - 1);
                    }
                }
                else
                {
                    if (name.Last() != suffix.Last())
                    {
                        name = originalName;
                        break;
                    }

                    name = name.Remove(name.Length - 1);
                }

                suffix = suffix.Remove(suffix.Length - 1);
            }

            return name;
        }
    }
}
