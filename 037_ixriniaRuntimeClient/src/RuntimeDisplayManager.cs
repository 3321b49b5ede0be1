using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Represents the display manager for RuntimeClient.
	/// </summary>
	/// <seealso cref="DisplayManager" />
	public class RuntimeDisplayManager : DisplayManager
	{
		#region Private static constructors

		/// <summary>
		/// Default wait of 30 seconds for ActiveX controls, replaced by the ActiveXTimeout app
		/// setting when present.
		/// </summary>
		private static TimeSpan ActiveXTimeout = TimeSpan.FromSeconds(30);

		static RuntimeDisplayManager()
		{
			// No entry assembly exists when hosted by unmanaged code, so the executable
			// configuration is opened only when one is present.
			if (null != Assembly.GetEntryAssembly())
			{
				ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
			}
			LoadFromAppConfig(ConfigurationManager.AppSettings);
		}

		#endregion Private static constructors

		#region Private static functions

		private static void LoadFromAppConfig(NameValueCollection nameValueCollection)
		{
			// The setting is read as whole seconds; when it is missing or does not parse the
			// 30-second default stays.
			if (nameValueCollection.TryGetInt32("ActiveXTimeout", out var timeout))
			{
				ActiveXTimeout = TimeSpan.FromSeconds(timeout);
			}
		}

		#endregion Private static functions

		#region Private properties

		private IKeyboardBuffer KeyboardBuffer { get; }

		#endregion

		#region Public constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RuntimeDisplayManager"/> class.
		/// </summary>
		/// <param name="repository">The repository.</param>
		/// <param name="settings">The settings.</param>
		/// <param name="screenFactory">Factory for creating.</param>
		/// <param name="dispatcher">The dispatcher.</param>
		/// <param name="eventQueue">The event queue.</param>
		/// <param name="recognitionConfiguration">The recognition configuration.</param>
		/// <param name="lazyDisplayHostSession">The lazy display host session.</param>
		/// <param name="keyboardBuffer">The keyboard buffer.</param>
		/// <param name="loggerFactory">The logger factory.</param>
		public RuntimeDisplayManager(
			SidRepository repository,
			ISettings settings,
			IScreenFactory screenFactory,
			IDispatcher dispatcher,
			IEventQueue eventQueue,
			ILoggerFactory loggerFactory,
			RecognitionConfiguration recognitionConfiguration,
			Lazy<IOpenAccessDisplayHostSession> lazyDisplayHostSession,
			IKeyboardBuffer keyboardBuffer)
			: base(
				repository: repository,
				settings: settings,
				screenFactory: screenFactory,
				dispatcher: dispatcher,
				eventQueue: eventQueue,
				loggerFactory: loggerFactory,
				recognitionConfiguration: recognitionConfiguration,
				lazyDisplayHostSession: lazyDisplayHostSession)
		{
			KeyboardBuffer = keyboardBuffer;
		}

		#endregion Public constructors

		#region Protected methods

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// The base is disposed first and then told to stop listening; this class's own
			// StopListening override always reports false and is bypassed on purpose by calling
			// the base.
			base.Dispose(disposing);
			base.StopListening();
		}

		#endregion Protected methods

		#region Public methods

		/// <summary>
		/// Stops listening.
		/// </summary>
		/// <returns><c>TRUE</c> if successfully stopped listening, <c>false</c> otherwise.</returns>
		public override bool StopListening()
		{
			return false;
		}

		/// <summary>
		/// Waits until read ahead has completed reading all the information from the WindowPro Telnet datastream.
		/// </summary>
		/// <returns><c>true</c> if read ahead completed waiting successfully, else <c>false</c>.</returns>
		public override bool WaitForScreen()
		{
			// Blocks while the keyboard buffer still holds keys, so a screen counts as ready only
			// once queued input has been sent.
			return WaitWhileBusy(() => !KeyboardBuffer.IsEmpty);
		}

		/// <summary>
		/// Wait until read ahead has completed reading all the information from the WindowPro Telnet datastream or if the cancellation token is
		/// cancelled either manually or due to a timeout.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <exception cref="OperationCanceledException">Thrown when the operation is canceled due to a timeout.</exception>
		public override void WaitForScreens(CancellationToken cancellationToken)
		{
			WaitWhileNotCancelled(cancellationToken);
		}

		#endregion Public methods

		#region Protected methods (overrides DisplayManager)

		/// <summary>
		/// Internals trigger initialize event.
		/// </summary>
		/// <param name="screen">The screen.</param>
		/// <param name="screenRefreshed">if set to <c>true</c> [screen refreshed].</param>
		protected override void InternalTriggerInitEvent(Screen screen, bool screenRefreshed)
		{
			// OfType is lazy, so this query is re-evaluated by Any and by Select below; both see
			// the same control list only if it does not change in between.
			var activeXFields = screen.Controls.OfType<IActiveXField>();

			if (activeXFields.Any())
			{
				// One timeout covers all controls together; for the default it is 30 seconds in
				// total, not per control.
				var cancellationTokenSource = new CancellationTokenSource(ActiveXTimeout);

				var taskCompletionSources = activeXFields.Select(activeXField =>
				{
					var taskCompletionSource = new TaskCompletionSource<bool>();

					// On timeout the handler is detached and the field reported as not loaded
					// (false), so a control that never loads cannot stall the init event.
					cancellationTokenSource.Token.Register(() =>
					{
						((INotifyPropertyChanged)activeXField).PropertyChanged -= ActiveXProperty_PropertyChanged;
						taskCompletionSource.TrySetResult(false);
					});

					void ActiveXProperty_PropertyChanged(object sender, PropertyChangedEventArgs args)
					{
						// A field finishes either when its COM object is set or when it reports a
						// non-empty error; both count as done (true), so an errored control is not
						// logged as a failure.
						if (args.PropertyName == nameof(IActiveXField.ComObject) && activeXField.ComObject != null ||
							 args.PropertyName == nameof(IActiveXField.Error) && !string.IsNullOrEmpty(activeXField.Error))
						{
							((INotifyPropertyChanged)activeXField).PropertyChanged -= ActiveXProperty_PropertyChanged;
							taskCompletionSource.TrySetResult(true);
						}
					}
					// ToList below forces this subscription to happen once per field now, before
					// waiting starts.
					((INotifyPropertyChanged)activeXField).PropertyChanged += ActiveXProperty_PropertyChanged;

					return taskCompletionSource;
				}).ToList();


				// Dispatcher.Run is used so the UI thread keeps pumping while waiting, which
				// property changes from loading controls need; any false result means at least one
				// control timed out.
				var initResult =
					Dispatcher.Run(() => Task.WhenAll(taskCompletionSources.Select(item => item.Task)), CancellationToken.None)
					.Any(value => !value);

				if (initResult)
				{
					Logger.Error("One or more 'ActiveX' controls failed to initialized.");
				}
				else
				{
					Logger.Info("All 'ActiveX' controls initialized.");
				}
			}


			// The init event always runs after the wait, whether or not every ActiveX control
			// loaded.
			base.InternalTriggerInitEvent(screen, screenRefreshed);
		}

		#endregion Protected methods
	}
}
