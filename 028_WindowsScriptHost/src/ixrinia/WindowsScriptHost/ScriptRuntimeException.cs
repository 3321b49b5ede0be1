/*
 * A ScriptException subclass that adds no data and passes every constructor argument through
 * unchanged. Execute in ScriptRuntimeContext has no clause of its own for this type, so it is
 * handled by the ScriptException clause.
 */
using System.Runtime.ExceptionServices;

namespace ixrinia.WindowsScriptHost
{
    public class ScriptRuntimeException : ScriptException
    {
        public ScriptRuntimeException(uint ulErrorCode,
            string strSource,
            string strDescription,
            string strScriptName,
            uint ulLine,
            int lPos)
            : base(ulErrorCode,
                strSource,
                strDescription,
                strScriptName,
                ulLine,
                lPos)
        {
        }

        private void DestructorCleanup()
        {
        }

        /// <summary>
        /// The base disposal sits in a finally block, so it runs even if the derived cleanup
        /// throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DestructorCleanup();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }
    }
}
