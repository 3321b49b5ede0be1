using System;
using ixrinia.ApplicationContext;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
	/// <summary>
	/// Watches a session while a transaction is recorded: screens received and sent, field
	/// changes, new steps, connects and disconnects. Dispose stops the recording.
	/// </summary>
	public interface ITransactionRecorder : IDisposable
	{
		event EventHandler<ScreenEventArgs> ReceiveScreen;

		event EventHandler<FieldChangedEventArgs> FieldChanged;

		event EventHandler<SendScreenEventArgs> SendScreen;

		event EventHandler<AddStepEventArgs> AddStep;

		event EventHandler<TransactionRecorderErrorArgs> Error;

		event EventHandler<ConnectedEventArgs> Connected;

		event EventHandler Disconnected;
	}
}
