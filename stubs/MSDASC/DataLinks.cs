// Stand-in for MSDASC.DataLinks / DataLinksClass (MSDASC interop, not available here): the Data
// Link dialog, late-bound to the registered "DataLinks" COM class. Connections go in and come out
// as the ADODB stub's ConnectionClass.
using System;
using System.Runtime.InteropServices;
using ADODB;

namespace MSDASC
{
    public interface DataLinks
    {
        /// <summary>
        /// Shows the dialog for a new connection; null when cancelled.
        /// </summary>
        object PromptNew();

        /// <summary>
        /// Shows the dialog for an existing connection, which it edits; false when cancelled.
        /// </summary>
        bool PromptEdit(ref object ppADOConnection);
    }

    public class DataLinksClass : DataLinks
    {
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        private readonly dynamic m_Com;

        public DataLinksClass()
        {
            Type type = null;
            try
            {
                type = Type.GetTypeFromProgID("DataLinks", false);
            }
            catch (Exception e) when (e is NotImplementedException || e is NotSupportedException || e is PlatformNotSupportedException)
            {
            }
            if (type == null)
                throw new COMException("Class not registered: DataLinks", REGDB_E_CLASSNOTREG);
            m_Com = Activator.CreateInstance(type);
        }

        public object PromptNew()
        {
            object connection = m_Com.PromptNew();
            return connection == null ? null : new ConnectionClass(connection);
        }

        public bool PromptEdit(ref object ppADOConnection)
        {
            object connection = ppADOConnection is ConnectionClass wrapper ? (object)wrapper.Com : ppADOConnection;
            bool result = (bool)m_Com.PromptEdit(ref connection);
            if (!(ppADOConnection is ConnectionClass))
                ppADOConnection = connection;
            return result;
        }
    }
}
