/*
 * Parses a key string into keys with modifiers: each plain character is one key, and a braced name
 * such as {Ctrl+Home} carries modifier prefixes and a key name. KeyPlusModifiers holds either a
 * named key, with a virtual key code looked up from the name, or a character, plus Shift, Ctrl and
 * Alt flags. Text writes it back in the same brace syntax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    public struct KeyPlusModifiers
    {
        readonly VirtualKey? m_Key;
        readonly string m_Name;
        readonly char? m_Char;
        readonly bool m_Shift;
        readonly bool m_Ctrl;
        readonly bool m_Alt;

        public VirtualKey? Key => m_Key;

        public string Name => m_Name;

        public char? Char => m_Char;

        public bool Shift => m_Shift;

        public bool Ctrl => m_Ctrl;

        public bool Alt => m_Alt;

        /// <summary>
        /// Maps the three flags to the System.Windows.Input ModifierKeys flags, so no flag set
        /// gives None.
        /// </summary>
        public ModifierKeys ModifierKeys
        {
            get
            {
                ModifierKeys modifiers = ModifierKeys.None;

                if (Alt)
                    modifiers |= ModifierKeys.Alt;
                if (Ctrl)
                    modifiers |= ModifierKeys.Control;
                if (Shift)
                    modifiers |= ModifierKeys.Shift;
                return modifiers;
            }
        }

        public string Text
        {
            get
            {
                // An unmodified character renders as itself: 'a' gives "a", but 'a' with Ctrl
                // gives "{Ctrl+a}".
                if (Char.HasValue && !Shift && !Ctrl && !Alt)
                    return Char.Value.ToString();

                // Prefixes are always written in the order Shift, Ctrl, Alt, so "{Ctrl+Shift+X}"
                // parses and renders back as "{Shift+Ctrl+X}".
                var sb = new System.Text.StringBuilder("{");
                if (Shift)
                    sb.Append("Shift+");
                if (Ctrl)
                    sb.Append("Ctrl+");
                if (Alt)
                    sb.Append("Alt+");
                // The name is preferred over the key code, and the key code over the character.
                if (!string.IsNullOrEmpty(Name))
                    sb.Append(Name);
                else if (Key.HasValue)
                    sb.Append(Key.Value.ToString());
                else if (Char.HasValue)
                    sb.Append(Char.Value);
                sb.Append("}");
                return sb.ToString();
            }
        }

        public KeyPlusModifiers(string name, bool shift, bool ctrl, bool alt)
        {
            m_Key = VirtualKeyDescriptions.GetKeyCode(name);
            m_Name = name;
            m_Char = null;
            m_Shift = shift;
            m_Ctrl = ctrl;
            m_Alt = alt;
        }

        public KeyPlusModifiers(char @char, bool shift, bool ctrl, bool alt)
        {
            m_Key = null;
            m_Name = null;
            m_Char = @char;
            m_Shift = shift;
            m_Ctrl = ctrl;
            m_Alt = alt;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public static class KeyParser
    {
        /// <summary>
        /// Each loop pass yields one key, from either a single character or one braced group.
        /// </summary>
        public static IEnumerable<KeyPlusModifiers> ParseKeys(string keys)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                bool shift = false;
                bool ctrl = false;
                bool alt = false;
                string keyName = null;

                if (keys[i] == '{')
                {
                    // A missing closing brace ends the sequence; keys before it are already
                    // yielded, so "ab{Tab" yields only a and b.
                    int end = keys.IndexOf('}', i);

                    if (end == -1)
                        yield break;

                    keyName = keys.Substring(i + 1, end - i - 1);

                    // Prefixes are stripped repeatedly, in any order and case-sensitively:
                    // "{Alt+Ctrl+Del}" sets alt and ctrl and leaves "Del".
                    while (true)
                    {
                        if (keyName.StartsWith("Shift+", StringComparison.Ordinal))
                        {
                            shift = true;
                            keyName = keyName.Substring(6);
                            continue;
                        }
                        else if (keyName.StartsWith("Ctrl+", StringComparison.Ordinal))
                        {
                            ctrl = true;
                            keyName = keyName.Substring(5);
                            continue;
                        }
                        else if (keyName.StartsWith("Alt+", StringComparison.Ordinal))
                        {
                            alt = true;
                            keyName = keyName.Substring(4);
                            continue;
                        }
                        break;
                    }

                    // "Back Tab" is expressed as Shift plus Tab.
                    if (keyName == "Back Tab")
                    {
                        shift = true;
                        keyName = "Tab";
                    }

                    // Jumping to the closing brace lets the loop's increment continue with the
                    // character after it.
                    i = end;

                    // check if a function key is used
                    int fkey;
                    // F13 to F24 become Shift with F1 to F12: "{F15}" gives Shift+F3. The F is
                    // matched in either case, so "{f15}" works too.
                    if (keyName.Length >= 2 && Char.ToUpper(keyName[0]) == 'F' && Char.IsDigit(keyName[1]) &&
                        Int32.TryParse(keyName.Substring(1), out fkey) && fkey >= 13 && fkey <= 24)
                    {
                        keyName = "F" + (fkey - 12);
                        shift = true;
                    }
                }

                // An empty name from "{}" or "{Shift+}" takes keys[i], which is now the closing
                // brace, so it yields a '}' character with any modifiers.
                if (string.IsNullOrEmpty(keyName))
                {
                    yield return new KeyPlusModifiers(keys[i], shift, ctrl, alt);
                }
                else if (keyName.Length == 1)
                {
                    char ch = keyName.First();
                    yield return new KeyPlusModifiers(ch, shift, ctrl, alt);
                }
                else
                {
                    yield return new KeyPlusModifiers(keyName, shift, ctrl, alt);
                }
            }
        }
    }
}
