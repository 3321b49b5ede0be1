/*
 * Describes one script variable as text, with short and full name, type and value, plus a numeric
 * attributes value.
 */
using System;
using ixrinia.Resources;
using ixrinia.WindowsScriptHost;

namespace ixrinia.WindowsScriptHost
{
    public struct VariableEntry
    {
        public string Name;
        public string FullName;
        public string Type;
        public string Value;
        public uint Attributes;
    }
}
