/*
 * Carries a script error's code, source, description, script name, line and position as read-only
 * values, and the description also becomes the base exception message. Disposal follows the
 * standard dispose pattern. DestructorCleanup is an empty step that derived classes pair with
 * their own. Dispose suppresses finalization once cleanup has run.
 */
using System;
using ixrinia.Utilities;

namespace ixrinia.WindowsScriptHost
{
    public class ScriptException : NewlookRuntimeException, IDisposable
    {
        private uint m_ulErrorCode;
        private string m_strSource;
        private string m_strDescription;
        private string m_strScriptName;
        private uint m_ulLine;
        private int m_lPos;

        public ScriptException(uint ulErrorCode,
            string strSource,
            string strDescription,
            string strScriptName,
            uint ulLine,
            int lPos)
            : base(strDescription)
        {
            m_ulErrorCode = ulErrorCode;
            m_strSource = strSource;
            m_strDescription = strDescription;
            m_strScriptName = strScriptName;
            m_ulLine = ulLine;
            m_lPos = lPos;
        }

        private void DestructorCleanup()
        {
        }

        public uint ErrorCode
        {
            get
            {
                return m_ulErrorCode;
            }
        }

        /// <summary>
        /// Holds the source string passed to the constructor; ScriptRuntimeContext builds its
        /// errors from the language of its own script rather than from this value.
        /// </summary>
        public string _Source
        {
            get
            {
                return m_strSource;
            }
        }

        public string Description
        {
            get
            {
                return m_strDescription;
            }
        }

        public string ScriptName
        {
            get
            {
                return m_strScriptName;
            }
        }

        public uint Line
        {
            get
            {
                return m_ulLine;
            }
        }

        public int Position
        {
            get
            {
                return m_lPos;
            }
        }

        /// <summary>
        /// Cleanup runs only when disposing is true; a false call does nothing at this level.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                DestructorCleanup();
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize comes after cleanup, so a finalizer never repeats work already
            // done. KeepAlive holds the object reachable until both calls have finished.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
