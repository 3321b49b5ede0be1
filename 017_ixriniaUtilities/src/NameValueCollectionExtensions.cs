/*
 * Extension methods that read a named value from a NameValueCollection and parse it. They return
 * false when the name is missing or the text does not parse.
 */
using System;
using System.Collections.Specialized;

namespace ixrinia.Utilities
{
    public static class NameValueCollectionExtensions
    {
        public static bool TryGetBoolean(this NameValueCollection collection, string parameter, out bool value)
        {
            value = false;
            // A name stored several times comes back as comma-joined text, such as "1,2", which
            // does not parse.
            var val = collection[parameter];

            if (val == null)
                return false;

            return bool.TryParse(val, out value);
        }

        public static bool TryGetInt32(this NameValueCollection collection, string parameter, out Int32 value)
        {
            // -1 survives only when the name is missing; a failed TryParse sets value to 0.
            value = -1;

            var val = collection[parameter];

            if (val == null)
                return false;

            return Int32.TryParse(val, out value);
        }
    }
}
