using System;
using ixrinia.Repository.Interfaces;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Plays a recorded transaction against the host screens of a display manager.
    /// <see cref="TransactionPlayer"/> is the implementation.
    /// </summary>
    public interface ITransactionPlayer
    {
        event EventHandler<StepEventArgs> StepConnect;
        event EventHandler<StepEventArgs> StepDisconnect;
        event EventHandler<StepEventArgs> StepChanged;

        TransactionData Data { get; }

        bool IsFinished { get; }

        bool IsStepping { get; set; }

        bool WasStoppedByUser { get; }

        void Cancel();

        void Continue();

        string[] Play(ITransaction transaction, params string[] inArguments);

        bool Play(ITransaction transaction, TransactionData data);
    }
}
