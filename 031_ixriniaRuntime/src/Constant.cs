/*
 * Describes one named constant as an immutable value type: its group, name, string value, type
 * code, numeric value, flags and a hidden flag that defaults to false. A default-constructed
 * Constant has null strings and zero numbers.
 */
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Runtime
{
    public struct Constant
    {
        public string Group { get; }

        public string Name { get; }

        public string Value { get; }

        public int Type { get; }

        public double FloatValue { get; }
        public ushort Flags { get; }

        public bool IsHidden { get; }

        public Constant(string group, string name, string value, int type, double floatValue, ushort flags, bool isHidden = false)
        {
            Group = group;
            Name = name;
            Value = value;
            Type = type;
            FloatValue = floatValue;
            Flags = flags;
            IsHidden = isHidden;
        }
    }
}
