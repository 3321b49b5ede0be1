/*
 * Maps short "@"-prefixed key codes to VirtualKey values and back, through one shared instance
 * built once in the private constructor. The indexer is the forward lookup and returns NoSymbol
 * for any unknown code. FindVirtualKey scans the same dictionary in reverse and returns an empty
 * string when no code maps to the key. Dictionary.Add throws on a duplicate code, so adding an
 * existing code here would make type initialization fail.
 */
using System.Collections.Generic;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class KeyTable
    {
        /// <summary>
        /// Built in a static initializer, so every caller shares the one table and nothing outside
        /// can add entries.
        /// </summary>
        public static readonly KeyTable Instance = new KeyTable();

        private readonly Dictionary<string, VirtualKey> m_KeyTable = new Dictionary<string, VirtualKey>();

        private KeyTable()
        {
            m_KeyTable.Add("@u", VirtualKey.PageUp);
            m_KeyTable.Add("@v", VirtualKey.PageDown);
            m_KeyTable.Add("@A@C", VirtualKey.Test);
            m_KeyTable.Add("@A@E", VirtualKey.FieldExit);
            m_KeyTable.Add("@A@H", VirtualKey.SysRQ);
            m_KeyTable.Add("@A@Q", VirtualKey.Attn);
            m_KeyTable.Add("@C", VirtualKey.Clear);
            m_KeyTable.Add("@E", VirtualKey.Return);
            // Two codes map to Return, so which of "@E" or "@S@E" FindVirtualKey returns depends
            // on dictionary enumeration order.
            m_KeyTable.Add("@S@E", VirtualKey.Return);

            m_KeyTable.Add("@H", VirtualKey.Help);
            m_KeyTable.Add("@R", VirtualKey.Reset);
            m_KeyTable.Add("@P", VirtualKey.Print);

            m_KeyTable.Add("@S@R", VirtualKey.FieldMark);
            m_KeyTable.Add("@x", VirtualKey.PA1);
            m_KeyTable.Add("@y", VirtualKey.PA2);
            m_KeyTable.Add("@z", VirtualKey.PA3);

            m_KeyTable.Add("@1", VirtualKey.F1);
            m_KeyTable.Add("@2", VirtualKey.F2);
            m_KeyTable.Add("@3", VirtualKey.F3);
            m_KeyTable.Add("@4", VirtualKey.F4);
            m_KeyTable.Add("@5", VirtualKey.F5);
            m_KeyTable.Add("@6", VirtualKey.F6);
            m_KeyTable.Add("@7", VirtualKey.F7);
            m_KeyTable.Add("@8", VirtualKey.F8);
            m_KeyTable.Add("@9", VirtualKey.F9);
            m_KeyTable.Add("@a", VirtualKey.F10);
            m_KeyTable.Add("@b", VirtualKey.F11);
            m_KeyTable.Add("@c", VirtualKey.F12);
            m_KeyTable.Add("@d", VirtualKey.F13);
            m_KeyTable.Add("@e", VirtualKey.F14);
            m_KeyTable.Add("@f", VirtualKey.F15);
            m_KeyTable.Add("@g", VirtualKey.F16);
            m_KeyTable.Add("@h", VirtualKey.F17);
            m_KeyTable.Add("@i", VirtualKey.F18);
            m_KeyTable.Add("@j", VirtualKey.F19);
            m_KeyTable.Add("@k", VirtualKey.F20);
            m_KeyTable.Add("@l", VirtualKey.F21);
            m_KeyTable.Add("@m", VirtualKey.F22);
            m_KeyTable.Add("@n", VirtualKey.F23);
            m_KeyTable.Add("@o", VirtualKey.F24);
        }

        public VirtualKey this[string key] 
        {
            get
            {
                VirtualKey virtualKeyCode;
                // A null key makes TryGetValue throw ArgumentNullException rather than return
                // NoSymbol.
                if (m_KeyTable.TryGetValue(key, out virtualKeyCode))
                {
					return virtualKeyCode;
                }

                return VirtualKey.NoSymbol;
            }
        }

        public string FindVirtualKey(VirtualKey virtualKeyCode)
        {
            // A linear search of every entry, returning the first code whose value matches.
            foreach (var kvp in m_KeyTable)
            {
                if (kvp.Value == virtualKeyCode)
                {
                    return kvp.Key;
                }
            }

            return "";
        }
    }
}
