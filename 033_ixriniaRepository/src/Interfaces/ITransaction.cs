/*
 * Describes one transaction's settings through read-only members: its form, web service,
 * start/finish/abort handlers, connection handling, field names and ordered steps. FindStep looks
 * up a single step by name.
 */
using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    public interface ITransaction
    {
        /// <summary>
        /// This is the only settable member; every other value is read-only through this interface.
        /// </summary>
        bool IsChanged { set; get; }

        string Name { get; }
        string Description { get; }
        string StartForm { get; }
        string WebServiceName { get; }

        string OnStart { get; }
        string OnFinish { get; }
        string OnAbort { get; }

        string Connection { get; }
        bool DoesConnect { get; }
        bool DoesDisconnect { get; }
        bool AlwaysReconnect { get; }

        string[] InputFieldNames { get; }
        string[] OutputFieldNames { get; }

        IReadOnlyList<TransactionStep> Steps { get; }
        TransactionStep FindStep(string name);
    }
}
