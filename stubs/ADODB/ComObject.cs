// Stand-in helper of the ADODB interop stub (ADODB, not available here): creates the registered
// ADODB COM classes by ProgID for late binding. Where ADO is not registered (any machine but
// Windows) creation fails with a COMException, as the real interop classes do.
using System;
using System.Runtime.InteropServices;

namespace ADODB
{
    internal static class ComObject
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        internal static object Create(string progId)
        {
            Type type;
            try
            {
                type = Type.GetTypeFromProgID(progId, false);
            }
            catch (Exception e) when (e is NotImplementedException || e is NotSupportedException || e is PlatformNotSupportedException)
            {
                type = null;
            }
            if (type == null)
                throw new COMException("Class not registered: " + progId, REGDB_E_CLASSNOTREG);
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// The COM object behind a wrapper of this stub, or the argument itself.
        /// </summary>
        internal static object Unwrap(object value)
        {
            switch (value)
            {
                case ConnectionClass connection: return connection.Com;
                case RecordsetClass recordset: return recordset.Com;
                default: return value;
            }
        }
    }
}
