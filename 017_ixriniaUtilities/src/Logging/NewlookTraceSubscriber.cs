using System;
using System.Collections.Generic;
using System.IO;
using ixrinia.Resources;

namespace ixrinia.Utilities.Logging
{
	/// <summary>
	/// Provides a simple subscriber to install in the <see cref="LoggerFactoryAndMessageProvider"/>
	/// to persist log/trace messages to a log file.
	/// </summary>
	public class NewlookTraceSubscriber : AsyncLogSubscriber
	{
		#region Fields

		private bool m_FirstMessage = true;
		private LogCategory? m_LogCategory;

		private LogLevel? m_LogLevel;

		#endregion

		#region constructors and destructors

		/// <summary>
		/// Instantiates an instance of this class.
		/// </summary>
		public NewlookTraceSubscriber()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the log category.
		/// </summary>
		/// <returns>The log category.</returns>
		public override LogCategory LogCategory
		{
			// While no category is set, this follows DebugSingleton.LogCategory each time it is
			// read.
			get => m_LogCategory == null ? DebugSingleton.LogCategory : m_LogCategory.Value;
			set => m_LogCategory = value;
		}

		/// <summary>
		/// Gets or sets the log level.
		/// </summary>
		public override LogLevel LogLevel
		{
			// While no level is set, this follows DebugSingleton.LogLevel each time it is read.
			get => m_LogLevel == null ? DebugSingleton.LogLevel : m_LogLevel.Value;
			set => m_LogLevel = value;
		}

		#endregion

		private const string SeparatingLine =
			"--------------------------------------------------------------------------------";

		/// <summary>
		/// Isolated message.
		/// </summary>
		private const string ClosingMessageString = "Closing Newlook log file";

		protected override async System.Threading.Tasks.Task ProcessLogQueueAsync()
		{
			// The closing message is queued only after the base processing loop returns.
			await base.ProcessLogQueueAsync();
			EnqueueMessage(new TraceMessage(Logging.LogLevel.Critical,
				System.Runtime.CompilerServices.FormattableStringFactory.Create(ClosingMessageString), null, null));
		}

		protected override void WriteToLog(IList<TraceMessage> messages)
		{
			// The file is opened per batch in append mode with FileShare.ReadWrite, so other
			// readers and writers can share the file.
			using (var fileStream = new FileStream(DebugSingleton.DefaultTraceFilePath, FileMode.Append,
				FileAccess.Write, FileShare.ReadWrite, 4096, FileOptions.Asynchronous))
			{
				using (var sw = new StreamWriter(fileStream))
				{
					foreach (var message in messages)
					{
						// The header goes out only once per subscriber instance, before its first
						// message.
						if (m_FirstMessage)
						{
							m_FirstMessage = false;
							var firstMsg = new TraceMessage(Logging.LogLevel.Critical,
								System.Runtime.CompilerServices.FormattableStringFactory.Create(SeparatingLine), null, null);
							sw.WriteLine(TraceMessage.FormatMessage(firstMsg));
							firstMsg = new TraceMessage(Logging.LogLevel.Critical,
								$"Log level: {LogLevel}, Log categories: {LogCategory}", null, null);
							sw.WriteLine(TraceMessage.FormatMessage(firstMsg));
						}

						sw.WriteLine(TraceMessage.FormatMessage(message));
					}
				}
			}
		}
	}
}
