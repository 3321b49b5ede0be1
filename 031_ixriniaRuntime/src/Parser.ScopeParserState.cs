/*
 * Scoped snapshot used to try a parse and undo it. The constructor copies the token buffer and the
 * previous token text and pushes a ParserState copy; Pop pops that copy and, when restoring,
 * writes all three back. Dispose restores by default, but not after an error unless restoreOnError
 * is set, and does nothing once Pop has run.
 */
using System;

namespace ixrinia.Runtime
{
    public partial class Parser
    {
        private class ScopeParserState : IDisposable
        {
            private readonly Parser m_Parser;
            private readonly bool m_RestoreOnError;
            private bool m_Restore;
            private bool m_PopDone;
            private readonly char[] m_TokenCharArray;
            private readonly string m_PreviousTokenText;

            public ScopeParserState(Parser parser, bool restoreOnError = false)
            {
                m_Parser = parser;
                m_RestoreOnError = restoreOnError;
                m_Restore = true;
                m_PopDone = false;
                // 4097 is the length of the parser's token buffer, which Array.Copy copies in full
                // both ways.
                m_TokenCharArray = new char[4097];
                Array.Copy(m_Parser.m_TokenCharArray, m_TokenCharArray, 4097);
                m_PreviousTokenText = m_Parser.PreviousTokenText;
                m_Parser.PushState();
            }

            public void Dispose()
            {
                if (m_PopDone)
                    return;
                if (m_Parser.ErrorCode != 0 && !m_RestoreOnError)
                    m_Restore = false;
                Pop(m_Restore);
            }

            public void DontRestore()
            {
                m_Restore = false;
            }

            public void Pop(bool bRestore = true)
            {
                m_PopDone = true;
                if (bRestore)
                {
                    Array.Copy(m_TokenCharArray, m_Parser.m_TokenCharArray, 4097);
                    m_Parser.PreviousTokenText = m_PreviousTokenText;
                }

                m_Parser.PopState(bRestore);
            }
        }
    }
}
