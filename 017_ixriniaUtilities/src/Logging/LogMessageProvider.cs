using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Utilities.Logging
{
	/// <summary>
	/// Provides the ability to log diagnostic messages.
	/// </summary>
	public class LogMessageProvider : ILogMessageProvider, IDisposable
	{
		/// <summary>
		/// Gets or sets the lowest log level of all the subscribers.
		/// </summary>
		public LogLevel EffectiveLogLevel { get; set; } = LogLevel.None;

		/// <summary>
		/// This is the union of all subscriber categories, recomputed whenever subscribers change
		/// or a message is sent.
		/// </summary>
		public LogCategory EffectiveLogCategory { get; set; }

		#region Fields

		private bool Disposed { get; set; }

		private object Lock { get; } = new object();

		private List<ILogSubscriber> Subscribers { get; set; } = new List<ILogSubscriber>();
		#endregion

		/// <summary>
		/// After disposal, the subscriber is not added and a no-op handle comes back.
		/// </summary>
		public IDisposable Subscribe([NotNull] ILogSubscriber subscriber)
		{
			if (Disposed)
			{
				return NullSubscription.Instance;
			}

			lock (Lock)
			{
				// Copy-on-write: the list is replaced, never changed in place, so readers holding
				// the old list can iterate without the lock.
				var subscribers = new List<ILogSubscriber>(Subscribers);
				subscribers.Add(subscriber);
				Subscribers = subscribers;
				UpdateEffectiveLogLevelAndTraceMode(subscribers);
			}

			// Disposing the returned handle removes the subscriber and disposes it too, if it is
			// disposable.
			return new LoggerSubscription(this, subscriber);
		}

		/// <summary>
		/// A method to purposefully pass messages from <see cref="LoggerFactoryAndMessageProvider"/>
		/// to <see cref="LogMessageProvider"/> by wrapping the implementation here so loggers and
		/// subscribers need not bother with this method.
		/// </summary>
		/// <param name="logCategory">A <see cref="LogCategory"/>.</param>
		/// <param name="logLevel">A <see cref="LogLevel"/>.</param>
		/// <param name="properties">Optional context or value properties.</param>
		/// <param name="exception">An exception.</param>
		/// <param name="formattableString">A message to log.</param>
		protected void InternalLogMessage(LogCategory logCategory,
			LogLevel logLevel,
			KeyValuePair<string, object>[] properties,
			Exception exception,
			FormattableString formattableString)
		{
			try
			{
				if (Disposed)
				{
					return;
				}

				var subscribers = default(List<ILogSubscriber>);

				lock (Lock)
				{
					// Only the reference is taken under the lock; the list behind it is never
					// changed, so iterating outside the lock is fine.
					subscribers = Subscribers;
				}

				// Starting from None assumes None sorts above every real level, so the minimum
				// over subscribers works.
				var effectiveLogLevel = LogLevel.None;
				var effectiveTraceMode = LogCategory.None;
				// Effective values are recomputed during dispatch, so a change to a subscriber's
				// level or category shows up after the next message.
				subscribers.ForEach(subscriber =>
				{
					UpdateEffectiveLogLevelAndTraceMode(subscriber, ref effectiveLogLevel, ref effectiveTraceMode);
					// Every bit of the message category must be in the subscriber's mask; for
					// example, a message with two flags needs both flags.
					if ((subscriber.LogCategory & logCategory) != logCategory)
					{
						return;
					}

					// Do not send message if the log levels do not pass (too high of a level for the subscriber).
					if (logLevel < subscriber.LogLevel)
					{
						return;
					}

					subscriber.Log(logCategory, logLevel, properties, exception, formattableString);
				});

				// Set the effective log level since the message is sent.
				EffectiveLogLevel = effectiveLogLevel;

				// Update. This bit is used to avoid building and formatting strings unnecessarily throughout
				// the code.
				EffectiveLogCategory = effectiveTraceMode;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Removes a subscriber to stop receiving trace messages.
		/// </summary>
		/// <param name="subscriber">The subscriber.</param>
		protected void InternalRemoveSubscriber([NotNull] ILogSubscriber subscriber)
		{
			// Removing an unknown subscriber does nothing and does not dispose it.
			lock (Lock)
			{
				if (!Subscribers.Contains(subscriber))
				{
					return;
				}

				var subscribers = new List<ILogSubscriber>(Subscribers);
				subscribers.Remove(subscriber);
				Subscribers = subscribers;
				UpdateEffectiveLogLevelAndTraceMode(subscribers);
			}

			// Disposal happens outside the lock, so a slow subscriber does not hold up logging.
			if (subscriber is IDisposable disposable)
			{
				disposable.Dispose();
			}
		}

		private static void UpdateEffectiveLogLevelAndTraceMode(ILogSubscriber subscriber,
			ref LogLevel logLevel,
			ref LogCategory logCategory)
		{
			// The lowest level wins; for example, with subscribers at Warning and Debug, the
			// effective level is Debug.
			if (subscriber.LogLevel < logLevel)
			{
				logLevel = subscriber.LogLevel;
			}

			logCategory |= subscriber.LogCategory;
		}

		/// <summary>
		/// Updates the <see cref="EffectiveLogLevel"/> and <see cref="EffectiveLogCategory"/>.
		/// </summary>
		/// <param name="subscribers">The subscribers.</param>
		private void UpdateEffectiveLogLevelAndTraceMode(List<ILogSubscriber> subscribers)
		{
			var effectiveLogLevel = LogLevel.None;
			var effectiveTraceMode = LogCategory.None;
			subscribers.ForEach(subscriber =>
				{
					UpdateEffectiveLogLevelAndTraceMode(subscriber, ref effectiveLogLevel, ref effectiveTraceMode);
				});

			EffectiveLogLevel = effectiveLogLevel;
			EffectiveLogCategory = effectiveTraceMode;
		}

		/// <summary>
		/// Disposes of the instance and all the subscribers.
		/// </summary>
		public virtual void Dispose()
		{
			var subscribers = default(List<ILogSubscriber>);

			lock (Lock)
			{
				// Only the first Dispose takes the list, so subscribers are disposed once even if
				// Dispose runs twice.
				if (!Disposed)
				{
					Disposed = true;
					subscribers = Subscribers;
				}
			}

			// This is null on a repeat call, so nothing more is done.
			subscribers?.ForEach(subscriber =>
			{
				if (subscriber is IDisposable disposable)
				{
					disposable.Dispose();
				}
			});
		}

		/// <summary>
		/// Represents a logger subscription.
		/// </summary>
		private class LoggerSubscription : IDisposable
		{
			#region Properties

			private LogMessageProvider LoggerFactory { get; }

			private ILogSubscriber LogSubscriber { get; }

			#endregion

			/// <summary>
			/// Initializes a new instance of the <see cref="LoggerSubscription"/> class.
			/// </summary>
			/// <param name="loggerFactory">The provider that holds the subscription.</param>
			/// <param name="subscriber">A subscriber.</param>
			public LoggerSubscription(LogMessageProvider loggerFactory, ILogSubscriber subscriber)
			{
				LoggerFactory = loggerFactory;
				LogSubscriber = subscriber;
			}

			/// <summary>
			/// Performs desired cleanup when this instance is being disposed.
			/// </summary>
			public void Dispose()
			{
				LoggerFactory.InternalRemoveSubscriber(LogSubscriber);
			}
		}

		private class NullSubscription : IDisposable
		{
			public static NullSubscription Instance { get; } = new NullSubscription();

			public void Dispose()
			{
			}
		}
	}
}
