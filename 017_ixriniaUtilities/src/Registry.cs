/*
 * Implements the registry interface over the machine registry. Each call maps the section to a
 * root key through Root, opens or creates the subkey, works on it and disposes it within the call,
 * so no key stays open between calls. Reads turn the stored kind into a RegistryType, and writes
 * turn a RegistryType into a registry kind.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace ixrinia.Utilities
{
    /// <summary>
    /// <see cref="IRegistry"/> on the registry of the machine (Microsoft.Win32).
    /// </summary>
    public class Registry : IRegistry
    {
        /// <summary>
        /// Only ClassesRoot, User and LocalMachine are mapped; any other section throws before a
        /// key is opened.
        /// </summary>
        private static RegistryKey Root(RegistrySection section)
        {
            switch (section)
            {
                case RegistrySection.ClassesRoot:
                    return Microsoft.Win32.Registry.ClassesRoot;
                case RegistrySection.User:
                    return Microsoft.Win32.Registry.CurrentUser;
                case RegistrySection.LocalMachine:
                    return Microsoft.Win32.Registry.LocalMachine;
                default:
                    throw new ArgumentOutOfRangeException(nameof(section), section, null);
            }
        }

        /// <summary>
        /// Several kinds share one type, so a MultiString reads back as String and a QWord as
        /// Number; any other kind gives None.
        /// </summary>
        private static RegistryType TypeOf(RegistryValueKind kind)
        {
            switch (kind)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.MultiString:
                    return RegistryType.String;
                case RegistryValueKind.ExpandString:
                    return RegistryType.StringExpanded;
                case RegistryValueKind.Binary:
                    return RegistryType.Binary;
                case RegistryValueKind.DWord:
                case RegistryValueKind.QWord:
                    return RegistryType.Number;
                default:
                    return RegistryType.None;
            }
        }

        public RegistryValue[] EnumerateValues(RegistrySection section, string key)
        {
            using (var registryKey = Root(section).OpenSubKey(key))
            {
                // A missing key yields an empty array rather than an exception.
                if (registryKey == null)
                {
                    return new RegistryValue[0];
                }

                var values = new List<RegistryValue>();
                foreach (var name in registryKey.GetValueNames())
                {
                    values.Add(new RegistryValue(TypeOf(registryKey.GetValueKind(name)), name));
                }

                return values.ToArray();
            }
        }

        /// <summary>
        /// Creates the key when it is missing. A String is stored as text, Binary as bytes and
        /// Number as a DWORD.
        /// </summary>
        public void SetValue(RegistrySection section, string key, string name, RegistryType type, object value, RegistryOption option = RegistryOption.CreateAlways)
        {
            // CreateSubKey opens an existing key for writing or creates the whole path, so a
            // missing key never makes the write fail.
            using (var registryKey = Root(section).CreateSubKey(key))
            {
                switch (type)
                {
                    case RegistryType.Binary:
                        // A value that is not a byte array stores an empty binary value.
                        registryKey.SetValue(name, value as byte[] ?? new byte[0], RegistryValueKind.Binary);
                        break;
                    case RegistryType.Number:
                        // Numbers are always written as a DWORD, so the value must fit an Int32:
                        // the string "42" stores 42, and a larger long throws OverflowException.
                        registryKey.SetValue(name, Convert.ToInt32(value), RegistryValueKind.DWord);
                        break;
                    case RegistryType.StringExpanded:
                        registryKey.SetValue(name, Convert.ToString(value) ?? string.Empty, RegistryValueKind.ExpandString);
                        break;
                    default:
                        registryKey.SetValue(name, Convert.ToString(value) ?? string.Empty, RegistryValueKind.String);
                        break;
                }
            }
        }

        /// <summary>
        /// The value, or null when the key or value is missing.
        /// </summary>
        public object GetValue(RegistrySection section, string key, string name, RegistryType type)
        {
            // Hides the difference between a missing value and one stored as null; callers needing
            // that use TryGetValue.
            return TryGetValue(section, key, name, type, out var value) ? value : null;
        }

        public bool TryGetValue(RegistrySection section, string key, string name, RegistryType type, out object value)
        {
            value = null;
            using (var registryKey = Root(section).OpenSubKey(key))
            {
                // A missing key leaves stored null, which returns false below. Environment names
                // such as %TEMP% are expanded only when StringExpanded is asked for; other types
                // get the raw text.
                var stored = registryKey?.GetValue(name, null, type == RegistryType.StringExpanded
                    ? RegistryValueOptions.None
                    : RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (stored == null)
                {
                    return false;
                }

                switch (type)
                {
                    case RegistryType.String:
                    case RegistryType.StringExpanded:
                        // A multi-string is joined into one text, so the lines "a" and "b" become
                        // "a", a newline, then "b".
                        value = stored is string[] lines ? string.Join(Environment.NewLine, lines) : Convert.ToString(stored);
                        break;
                    case RegistryType.Number:
                        // A QWord above the Int32 range throws OverflowException here.
                        value = Convert.ToInt32(stored);
                        break;
                    default:
                        // Binary and other types return the stored object unchanged, a byte array
                        // for binary data.
                        value = stored;
                        break;
                }

                return true;
            }
        }

        public void DeleteValue(RegistrySection section, string key, string name)
        {
            // The key is opened writable so the delete is allowed; a missing key or value is not
            // an error.
            using (var registryKey = Root(section).OpenSubKey(key, true))
            {
                registryKey?.DeleteValue(name, false);
            }
        }

        public void DeleteKey(RegistrySection section, string key)
        {
            // Removes the key with all its subkeys; a missing key is ignored.
            Root(section).DeleteSubKeyTree(key, false);
        }
    }
}
