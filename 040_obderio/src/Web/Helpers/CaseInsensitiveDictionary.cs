/*
 * A string-keyed dictionary whose lookups ignore case under ordinal rules, so "Key" and "KEY" are
 * one entry.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace obderio.Web.Helpers
{
    public class CaseInsensitiveDictionary<T>:Dictionary<string,T>
    {
        public CaseInsensitiveDictionary()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
