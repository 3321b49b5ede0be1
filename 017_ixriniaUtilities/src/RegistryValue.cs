using System;
using Microsoft.Win32;

namespace ixrinia.Utilities // Alias to ixrinia.Utilities
{
    /// <summary>
    /// Pairs a registry value name with its RegistryType, as a mutable struct with public fields.
    /// </summary>
    public struct RegistryValue
    {
        public RegistryType Type;
        public string Name;

        public RegistryValue(RegistryType type, string name)
        {
            this.Type = type;
            this.Name = name;
        }
    }
}
