using System;
using System.Collections.Generic;

namespace ixrinia.Utilities
{
    /// <summary>
    /// The names of the keys as written in macros, transaction files and key maps ("Enter",
    /// "PageUp", "F3", "FieldExit", optionally in braces: "{Enter}") and their descriptions for
    /// display ("Page Up", "Field Exit").
    /// </summary>
    public static class VirtualKeyDescriptions
    {
        private static readonly Dictionary<VirtualKey, (string Name, string Description)> s_Keys = new Dictionary<VirtualKey, (string, string)>
        {
            { VirtualKey.Return, ("Enter", "Enter") },
            { VirtualKey.Prior, ("PageUp", "Page Up") },
            { VirtualKey.Next, ("PageDown", "Page Down") },
            { VirtualKey.Back, ("Backspace", "Backspace") },
            { VirtualKey.Escape, ("Esc", "Esc") },
            { VirtualKey.ShiftKey, ("Shift", "Shift") },
            { VirtualKey.ControlKey, ("Ctrl", "Ctrl") },
            { VirtualKey.Menu, ("Alt", "Alt") },
            { VirtualKey.Capital, ("CapsLock", "Caps Lock") },
            { VirtualKey.Snapshot, ("PrintScreen", "Print Screen") },
            { VirtualKey.Scroll, ("ScrollLock", "Scroll Lock") },
            { VirtualKey.NumLock, ("NumLock", "Num Lock") },
            { VirtualKey.Attn, ("Attn", "Attention") },
            { VirtualKey.SysReq, ("SysReq", "System Request") },
            { VirtualKey.Reset, ("Reset", "Reset") },
            { VirtualKey.FieldExit, ("FieldExit", "Field Exit") },
            { VirtualKey.FieldPlus, ("FieldPlus", "Field +") },
            { VirtualKey.FieldMinus, ("FieldMinus", "Field -") },
            { VirtualKey.FieldMark, ("FieldMark", "Field Mark") },
            { VirtualKey.Dup, ("Dup", "Duplicate") },
            { VirtualKey.PrintText, ("PrintText", "Print Text") },
            { VirtualKey.EraseEof, ("EraseEOF", "Erase EOF") },
            { VirtualKey.EraseInput, ("EraseInput", "Erase Input") },
            { VirtualKey.HomeField, ("HomeField", "Home Field") },
            { VirtualKey.ResetScreen, ("ResetScreen", "Reset Screen") },
            { VirtualKey.ReadNormalInput, ("ReadNormalInput", "Read Normal Input") },
            { VirtualKey.ReadInquiryMsgOnly, ("ReadInquiryMsgOnly", "Read Inquiry Message Only") },
            { VirtualKey.ControlPointA, ("ControlPointA", "Control Point A") },
            { VirtualKey.ControlPointE, ("ControlPointE", "Control Point E") },
            { VirtualKey.APLConvert, ("APLConvert", "APL Convert") },
            { VirtualKey.APLEntryMode, ("APLEntryMode", "APL Entry Mode") },
            { VirtualKey.APLHelp, ("APLHelp", "APL Help") },
            { VirtualKey.Left, ("Left", "Left Arrow") },
            { VirtualKey.Right, ("Right", "Right Arrow") },
            { VirtualKey.Up, ("Up", "Up Arrow") },
            { VirtualKey.Down, ("Down", "Down Arrow") },
        };

        /// <summary>
        /// The name of the key ("Enter", "F3"); the enum name for keys without a special name.
        /// </summary>
        public static string ToString(VirtualKey key)
        {
            if (s_Keys.TryGetValue(key, out var entry))
            {
                return entry.Name;
            }

            return Enum.IsDefined(typeof(VirtualKey), key) ? key.ToString() : ((int)key).ToString();
        }

        /// <summary>
        /// The text that shows the key to the user.
        /// </summary>
        public static string GetKeyDesc(VirtualKey key)
        {
            return s_Keys.TryGetValue(key, out var entry) ? entry.Description : ToString(key);
        }

        /// <summary>
        /// The key of a name or description (any case); <see cref="VirtualKey.None"/> when the
        /// text names no key.
        /// </summary>
        public static VirtualKey GetKeyCode(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return VirtualKey.None;
            }

            name = name.Trim();
            foreach (var entry in s_Keys)
            {
                if (string.Equals(entry.Value.Name, name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(entry.Value.Description, name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Key;
                }
            }

            if (!int.TryParse(name, out _) && Enum.TryParse(name, true, out VirtualKey key))
            {
                return key;
            }

            return VirtualKey.None;
        }

        /// <summary>
        /// As <see cref="GetKeyCode"/>, for a name that may be written in braces ("{Enter}").
        /// </summary>
        public static VirtualKey Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return VirtualKey.None;
            }

            text = text.Trim();
            if (text.StartsWith("{") && text.EndsWith("}"))
            {
                text = text.Substring(1, text.Length - 2);
            }

            return GetKeyCode(text);
        }
    }
}

namespace ixrinia.Utilities
{
    public static class VirtualKeyExtensions
    {
        /// <summary>
        /// Keys that are handled at once, even while the host is busy or the keyboard is
        /// locked: Attn, SysReq, Reset, Test, the control point keys, Execute and Reset Screen.
        /// </summary>
        public static bool IsImmediateKey(this VirtualKey key)
        {
            switch (key)
            {
                case VirtualKey.Attn:
                case VirtualKey.SysReq:
                case VirtualKey.Reset:
                case VirtualKey.Test:
                case VirtualKey.ControlPointA:
                case VirtualKey.ControlPointE:
                case VirtualKey.Execute:
                case VirtualKey.ResetScreen:
                    return true;
                default:
                    return false;
            }
        }
    }
}
