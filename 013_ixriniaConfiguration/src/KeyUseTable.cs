/*
 * Maps a shortcut, made of a virtual key and a control key, to the KeyMap that uses it, so callers
 * can check whether a key combination is taken.
 */
namespace ixrinia.Configuration
{
    using System.Collections.Generic;

    public class KeyUseTable
    {
        /// <summary>
        /// Relies on default struct equality over both bytes for dictionary lookup.
        /// </summary>
        public struct KeyBoardShortCut
        {
            private byte cVKey;
            private byte cCtrlKey;

            public KeyBoardShortCut(byte _virtualKey, byte _controlKey)
            {
                this.cVKey = _virtualKey;
                this.cCtrlKey = _controlKey;
            }

        }


        private Dictionary<KeyBoardShortCut, KeyMap> m_KeyUsage;


        public KeyUseTable()
        {
            m_KeyUsage = new Dictionary<KeyBoardShortCut, KeyMap>();
        }

        public virtual void Add(char cVKey, char cCtrlKey, KeyMap entry)
        {
            byte bVKey = (byte)cVKey;
            byte bCtrlKey = (byte)cCtrlKey;

            // Replaces any entry already stored for the same shortcut.
            m_KeyUsage[new KeyBoardShortCut(bVKey, bCtrlKey)] = entry;
        }


        public virtual void Clear()
        {
            m_KeyUsage.Clear();
        }

        public virtual bool IsKeyUsed(char cVKey, char cCtrlKey)
        {
            KeyMap entry = null;
            return IsKeyUsed(cVKey, cCtrlKey, out entry);
        }

        public virtual bool IsKeyUsed(char cVKey, char cCtrlKey, out KeyMap entry)
        {
            byte bVKey = (byte)cVKey;
            byte bCtrlKey = (byte)cCtrlKey;

            return m_KeyUsage.TryGetValue(new KeyBoardShortCut(bVKey, bCtrlKey), out entry);
        }
    }
}
