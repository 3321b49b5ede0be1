/*
 * A single shared table maps short '@' mnemonics to VirtualKey values. The private constructor
 * fills the dictionary once. The indexer turns a mnemonic into its key, or VirtualKey.None when
 * unknown, and FindVirtualKey performs the reverse lookup by scanning the entries.
 */
using System.Collections.Generic;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class KeyTable
    {
        /// <summary>
        /// The only instance; the constructor is private.
        /// </summary>
        public static readonly KeyTable Instance = new KeyTable();

        private readonly Dictionary<string, VirtualKey> m_KeyTable
            = new Dictionary<string, VirtualKey>();

        private KeyTable()
        {
            // Dictionary.Add throws on a duplicate mnemonic, which would make initializing
            // Instance fail with a TypeInitializationException.
            m_KeyTable.Add("@u", VirtualKey.PageUp);                    // ixrinia.Utilities.VirtualKey.PageUp
            m_KeyTable.Add("@v", VirtualKey.PageDown);                  // ixrinia.Utilities.VirtualKey.PageDown

            m_KeyTable.Add("@A@C", VirtualKey.APLConvert);              // ixrinia.Utilities.VirtualKey.APLConvert
            m_KeyTable.Add("@A@E", VirtualKey.APLEntryMode);            // ixrinia.Utilities.VirtualKey.APLEntryMode
            m_KeyTable.Add("@A@H", VirtualKey.APLHelp);                 // ixrinia.Utilities.VirtualKey.APLHelp
            m_KeyTable.Add("@A@Q", VirtualKey.Attn);                    // ixrinia.Utilities.VirtualKey.Attn
            m_KeyTable.Add("@C", VirtualKey.Clear);                     // ixrinia.Utilities.VirtualKey.Clear
            m_KeyTable.Add("@E", VirtualKey.Enter);                     // ixrinia.Utilities.VirtualKey.Enter
            // A second mnemonic for Enter. FindVirtualKey(Enter) returns only one of "@E" and
            // "@S@E", depending on dictionary enumeration order, which is not a documented
            // guarantee.
            m_KeyTable.Add("@S@E", VirtualKey.Enter);
            m_KeyTable.Add("@H", VirtualKey.Help);                      // ixrinia.Utilities.VirtualKey.Help
            m_KeyTable.Add("@R", VirtualKey.Reset);                     // ixrinia.Utilities.VirtualKey.Reset
            m_KeyTable.Add("@P", VirtualKey.PrintText);                 // ixrinia.Utilities.VirtualKey.PrintText
            m_KeyTable.Add("@S@R", VirtualKey.SysReq);                  // ixrinia.Utilities.VirtualKey.SysReq

            m_KeyTable.Add("@x", VirtualKey.PA1);                       // ixrinia.Utilities.VirtualKey.PA1
            m_KeyTable.Add("@y", VirtualKey.PA2);                       // ixrinia.Utilities.VirtualKey.PA2
            m_KeyTable.Add("@z", VirtualKey.PA3);                       // ixrinia.Utilities.VirtualKey.PA3

            // PF1–PF9 use digits and PF10–PF24 use the letters a–o; for example "@c" is the third
            // letter and maps to PF12.
            m_KeyTable.Add("@1", VirtualKey.PF1);                       // ixrinia.Utilities.VirtualKey.PF1
            m_KeyTable.Add("@2", VirtualKey.PF2);                       // ixrinia.Utilities.VirtualKey.PF2
            m_KeyTable.Add("@3", VirtualKey.PF3);                       // ixrinia.Utilities.VirtualKey.PF3
            m_KeyTable.Add("@4", VirtualKey.PF4);                       // ixrinia.Utilities.VirtualKey.PF4
            m_KeyTable.Add("@5", VirtualKey.PF5);                       // ixrinia.Utilities.VirtualKey.PF5
            m_KeyTable.Add("@6", VirtualKey.PF6);                       // ixrinia.Utilities.VirtualKey.PF6
            m_KeyTable.Add("@7", VirtualKey.PF7);                       // ixrinia.Utilities.VirtualKey.PF7
            m_KeyTable.Add("@8", VirtualKey.PF8);                       // ixrinia.Utilities.VirtualKey.PF8
            m_KeyTable.Add("@9", VirtualKey.PF9);                       // ixrinia.Utilities.VirtualKey.PF9

            m_KeyTable.Add("@a", VirtualKey.PF10);                      // ixrinia.Utilities.VirtualKey.PF10
            m_KeyTable.Add("@b", VirtualKey.PF11);                      // ixrinia.Utilities.VirtualKey.PF11
            m_KeyTable.Add("@c", VirtualKey.PF12);                      // ixrinia.Utilities.VirtualKey.PF12
            m_KeyTable.Add("@d", VirtualKey.PF13);                      // ixrinia.Utilities.VirtualKey.PF13
            m_KeyTable.Add("@e", VirtualKey.PF14);                      // ixrinia.Utilities.VirtualKey.PF14
            m_KeyTable.Add("@f", VirtualKey.PF15);                      // ixrinia.Utilities.VirtualKey.PF15
            m_KeyTable.Add("@g", VirtualKey.PF16);                      // ixrinia.Utilities.VirtualKey.PF16
            m_KeyTable.Add("@h", VirtualKey.PF17);                      // ixrinia.Utilities.VirtualKey.PF17
            m_KeyTable.Add("@i", VirtualKey.PF18);                      // ixrinia.Utilities.VirtualKey.PF18
            m_KeyTable.Add("@j", VirtualKey.PF19);                      // ixrinia.Utilities.VirtualKey.PF19
            m_KeyTable.Add("@k", VirtualKey.PF20);                      // ixrinia.Utilities.VirtualKey.PF20
            m_KeyTable.Add("@l", VirtualKey.PF21);                      // ixrinia.Utilities.VirtualKey.PF21
            m_KeyTable.Add("@m", VirtualKey.PF22);                      // ixrinia.Utilities.VirtualKey.PF22
            m_KeyTable.Add("@n", VirtualKey.PF23);                      // ixrinia.Utilities.VirtualKey.PF23
            m_KeyTable.Add("@o", VirtualKey.PF24);                      // ixrinia.Utilities.VirtualKey.PF24
        }

        /// <summary>
        /// An unknown mnemonic yields VirtualKey.None rather than throwing; a null key throws
        /// ArgumentNullException from TryGetValue.
        /// </summary>
        public VirtualKey this[string key]
        {
            get
            {
                VirtualKey value;
                if (m_KeyTable.TryGetValue(key, out value))
                {
                    return value;
                }
                return VirtualKey.None;
            }
        }

        /// <summary>
        /// Linear scan over all entries; returns an empty string when no mnemonic maps to the given
        /// key.
        /// </summary>
        public string FindVirtualKey(VirtualKey virtualKeyCode)
        {
            foreach (var pair in m_KeyTable)
            {
                if (pair.Value == virtualKeyCode)
                    {
                        return pair.Key;

                    }

            }
            return "";
        }
    }
}
