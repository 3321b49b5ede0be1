/*
 * Adds a lookup of a VRecord element by definition name, ignoring case, for parsing the session
 * options. The boolean result reports whether a match was found, and the element comes back
 * through an out parameter.
 */
using System;
using System.Linq;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext.Session
{
    internal static class VRecordExtensions
    {
        /// <summary>
        /// 按名称（不区分大小写）查找记录中的元素
        /// </summary>
        public static bool TryGet(this VRecord vRecord, string caseInsensitiveName, out VElement element)
        {
            // The record is scanned twice. When several names match, the first match is returned,
            // and when none match the element is null.
            bool found = vRecord.Any(record => record.Definition.Name.Equals(caseInsensitiveName, StringComparison.OrdinalIgnoreCase));

            element = found
                ? vRecord.First(record => record.Definition.Name.Equals(caseInsensitiveName, StringComparison.OrdinalIgnoreCase))
                : null;

            return found;
        }
    }
}
