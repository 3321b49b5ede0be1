using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.License;
using ixrinia.Recognition;
using ixrinia.RuntimeClient.Dialogs;
using ixrinia.Runtime;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System;
using ixrinia.Fields;
using System.Windows;
using System.Windows.Input;
using Action = System.Action;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Class RuntimeApplicationObject.
	/// </summary>
	/// <seealso cref="ixrinia.ApplicationContext.ApplicationObject"/>
	public class RuntimeApplicationObject : ApplicationObject
	{
		/// <summary>
		/// The message ok
		/// </summary>
		public const int MsgOk = 1;

		/// <summary>
		/// The message cancel
		/// </summary>
		public const int MsgCancel = 2;

		/// <summary>
		/// The message critical
		/// </summary>
		public const int MsgCritical = 16;

		/// <summary>
		/// The message question
		/// </summary>
		public const int MsgQuestion = 32;

		/// <summary>
		/// The message exclamation
		/// </summary>
		public const int MsgExclamation = 48;

		/// <summary>
		/// The message information
		/// </summary>
		public const int MsgInformation = 64;

		/// <summary>
		/// The message ok only
		/// </summary>
		public const int MsgOKOnly = 0;

		/// <summary>
		/// The message ok cancel
		/// </summary>
		public const int MsgOKCancel = MsgOk;

		/// <summary>
		/// The message abort retry ignore
		/// </summary>
		public const int MsgAbortRetryIgnore = 2;

		/// <summary>
		/// The message yes no cancel
		/// </summary>
		public const int MsgYesNoCancel = 3;

		/// <summary>
		/// The message yes no
		/// </summary>
		public const int MsgYesNo = 4;

		/// <summary>
		/// The message retry cancel
		/// </summary>
		public const int MsgRetryCancel = 5;

		/// <summary>
		/// The dispatcher is kept so disconnect handling, which may be called off the UI thread,
		/// can marshal event and dialog work onto it.
		/// </summary>
		private readonly IDispatcher m_Dispatcher;

		private readonly IRuntimeSolution m_Solution;

		private readonly IMessageBoxService m_MessageBoxService;

		private readonly IModalDialogService m_ModalDialogService;

		private readonly IPrintService m_PrintService;


		/// <summary>
		/// Initializes a new instance of the <see cref="RuntimeApplicationObject" /> class.
		/// </summary>
		/// <param name="solution">The solution.</param>
		/// <param name="displayManager">The display manager.</param>
		/// <param name="printerSession">The printer session.</param>
		/// <param name="recognitionConfiguration">The recognition configuration.</param>
		/// <param name="eventQueue">The event queue.</param>
		/// <param name="runtimeEnvironment">The runtime environment.</param>
		/// <param name="licenseProvider">The license provider.</param>
		/// <param name="dispatcher">The dispatcher.</param>
		/// <param name="createFtpObject">The FTP object factory.</param>
		/// <param name="createRpcObject">The RPC object factory.</param>
		/// <param name="createTransactionPlayer">The transaction player delegate.</param>
		/// <param name="createDbObject">The database object delegate.</param>
		/// <param name="messageBoxService"></param>
		/// <param name="modalDialogService"></param>
		/// <param name="printService"></param>
		public RuntimeApplicationObject(
			IRuntimeSolution solution,
			IDisplayManager displayManager,
			IPrinterHostSession printerSession,
			RecognitionConfiguration recognitionConfiguration,
			IEventQueue eventQueue,
			IRuntimeEnvironment runtimeEnvironment,
			ILicenseProvider licenseProvider,
			IDispatcher dispatcher,
			Func<ApplicationContext.FtpObject> createFtpObject,
			Func<ApplicationContext.RpcObject> createRpcObject,
			CreateTransactionPlayerDelegate createTransactionPlayer,
			CreateDbConnectionObjectDelegate createDbObject,
			IMessageBoxService messageBoxService,
			IModalDialogService modalDialogService,
			IPrintService printService
			)
			: base(
				displayManager: displayManager,
				printerSession: printerSession,
				recognitionConfiguration: recognitionConfiguration,
				settings: solution.Settings,
				repository: solution.Repository,
				eventQueue: eventQueue,
				runtimeEnvironment: runtimeEnvironment,
				licenseProvider: licenseProvider,
				dispatcher: dispatcher,
				ftpObjectFactory: createFtpObject,
				rpcObjectFactory: createRpcObject,
				transactionPlayerDelegate: createTransactionPlayer,
				dbObjectDelegate: createDbObject
			)
		{
			m_Dispatcher = dispatcher;
			m_Solution = solution;
			m_MessageBoxService = messageBoxService;
			m_ModalDialogService = modalDialogService;
			m_PrintService = printService;
		}

		/// <summary>
		/// Shows an input box.
		/// </summary>
		/// <param name="prompt">The prompt.</param>
		/// <param name="title">The title.</param>
		/// <param name="value">The value.</param>
		/// <param name="helpFile">The help file.</param>
		/// <param name="context">The context.</param>
		/// <returns><see cref="int" />.</returns>
		public override int InputBox(
			string prompt,
			string title,
			ref string value,
			string helpFile = "",
			int context = 0)
		{
			//Stop the long running timer
			if (m_RuntimeEnvironment != null && m_RuntimeEnvironment.RuntimeManager != null)
				m_RuntimeEnvironment.RuntimeManager.CancelLongRunningEventTimer();

			// The caller's current value seeds the dialog, so the box opens showing it.
			var dialogViewModel = new InputBoxDialogViewModel
			{
				Title = title,
				Prompt = prompt,
				Value = value
			};

			// A null result, as when the window closes without a choice, is treated the same as
			// Cancel below.
			var dialogResult = m_ModalDialogService.ShowDialog(dialogViewModel);

			if (!dialogResult.HasValue ||
					dialogResult.Value == false)
			{
				// On cancel the by-ref value is cleared rather than left as passed in, so callers
				// cannot tell a cancelled box from an empty entry by value alone.
				value = string.Empty;
				return MsgCancel;
			}

			value = dialogViewModel.Value;
			return MsgOk;
		}

		/// <summary>
		/// Connects to the specified connection, asking for one when none is given.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="alreadyConnected">The already connected.</param>
		/// <param name="onFirstReceive">The on first receive.</param>
		/// <returns><see cref="bool" />.</returns>
		public override bool Connect(
			string connection,
			int alreadyConnected = 0,
			string onFirstReceive = "")
		{
			// Runs when the selection dialog closes, whatever the result, and saves pending edits
			// whenever they can be saved, so changes persist even if the user then cancels.
			void OnDialogClose(IModalWindowView view, SelectConnectionDialogViewModel viewModel)
			{
				if (viewModel.CanSave)
				{
					viewModel.Save();
				}
			}

			// Both null and empty count as no connection given, and only then is the user asked to
			// pick one.
			if (string.IsNullOrEmpty(connection))
			{
				var dialogViewModel = new SelectConnectionDialogViewModel(m_Solution.Repository, m_Solution.Settings, m_LicenseProvider, m_ModalDialogService);
				var dialogResult = m_ModalDialogService.ShowDialog(dialogViewModel, OnDialogClose);

				if (dialogResult.HasValue &&
					 dialogResult.Value == true)
				{
					// Only the selected connection's name is passed on; the base Connect resolves
					// it again by that name.
					connection = dialogViewModel.SelectedConnection.Name;
				}
				else
				{
					// Returns without calling the base, so a cancelled choice never starts a
					// connection.
					return false;
				}
			}

			return base.Connect(connection, alreadyConnected, onFirstReceive);
		}

		/// <summary>
		/// Set the <see cref="Mouse" /> override cursor.
		/// </summary>
		/// <param name="hourglassOn">The hourglass on.</param>
		public override void Hourglass(bool hourglassOn)
		{
			// A null override cursor hands control back to each element's own cursor.
			Mouse.OverrideCursor = hourglassOn ? Cursors.Wait : null;
		}

		/// <summary>
		/// Message Box.
		/// </summary>
		/// <param name="prompt">The prompt.</param>
		/// <param name="title">The title.</param>
		/// <param name="icon">The icon.</param>
		/// <param name="buttons">The buttons.</param>
		/// <returns><see cref="int" />.</returns>
		public override int MsgBox(
			string prompt,
			string title,
			int icon = 0,
			int buttons = MsgOKOnly)
		{
			//Stop the long running timer
			if (m_RuntimeEnvironment != null && m_RuntimeEnvironment.RuntimeManager != null)
				m_RuntimeEnvironment.RuntimeManager.CancelLongRunningEventTimer();

			MessageBoxImage messageBoxIcon;

			switch (icon)
			{
				// The icon values 16, 32, 48 and 64 are matched exactly; a combined value such as
				// icon plus a button code falls to the default and shows no icon.
				case MsgCritical:
					messageBoxIcon = MessageBoxImage.Hand;
					break;
				case MsgQuestion:
					messageBoxIcon = MessageBoxImage.Question;
					break;
				case MsgExclamation:
					messageBoxIcon = MessageBoxImage.Exclamation;
					break;
				case MsgInformation:
					messageBoxIcon = MessageBoxImage.Asterisk;
					break;
				// Any icon value not listed, including 0, shows no icon.
				default:
					messageBoxIcon = MessageBoxImage.None;
					break;
			}


			MessageBoxButton messageBoxButtons;

			// MsgOKCancel equals MsgOk (1) and MsgAbortRetryIgnore equals MsgCancel (2); an
			// abort/retry/ignore or retry/cancel request has no case here and shows a plain OK
			// box.
			switch (buttons)
			{
				case MsgOKOnly:
					messageBoxButtons = MessageBoxButton.OK;
					break;
				case MsgOKCancel:
					messageBoxButtons = MessageBoxButton.OKCancel;
					break;
				case MsgYesNoCancel:
					messageBoxButtons = MessageBoxButton.YesNoCancel;
					break;
				case MsgYesNo:
					messageBoxButtons = MessageBoxButton.YesNo;
					break;
				default:
					messageBoxButtons = MessageBoxButton.OK;
					break;
			}

			// The WPF result is cast straight to int, so callers get MessageBoxResult values, for
			// example OK as 1 and Yes as 6.
			return (int)m_MessageBoxService.Show(prompt, title, messageBoxButtons, messageBoxIcon);
		}

		/// <summary>
		/// Prints the specified format.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <exception cref="NewlookRuntimeEnumException{RuntimeErrors}">Resources.RuntimeErrors.err_access_outside_of_transfer_event</exception>
		public override void Print(int format)
		{
			// The master screen is preferred; the base screen is used only when there is none.
			IScreen screen = m_DisplayManager.MasterScreen ?? m_DisplayManager.BaseScreen;

			if (screen == null)
			{
				// With no screen at all there is nothing to print, and the call is rejected with
				// this runtime error.
				throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.err_access_outside_of_transfer_event);
			}

			// Pushes pending field input from the active control and repaints every screen before
			// printing, so the printed image holds what the user has typed.
			m_DisplayManager.Update(VirtualKey.vkNull, screen.ActiveControl, null);
			m_DisplayManager.RenewAllScreens(true);

			// The format integer is cast straight to PrintFormat with no range check.
			m_PrintService.Print((PrintFormat)format, m_DisplayManager.ActiveScreen);
		}

		/// <summary>
		/// Triggers the unexpected disconnect event.
		/// </summary>
		/// <param name="connection">Session.</param>
		/// <param name="exception">The exception that triggered the disconnect.</param>
		protected override void TriggerUnexpectedDisconnect(Connection connection, Exception exception)
		{
			// The script event runs synchronously on the dispatcher, so its result is known before
			// deciding whether to show the dialog.
			var triggerResult = m_Dispatcher.Invoke(() => TriggerEvent("OnUnexpectedDisconnect", OnUnexpectedDisconnect), System.Windows.Threading.DispatcherPriority.Normal);

			if (triggerResult != TriggerResult.Ignored)
			{
				// BeginInvoke queues the modal dialog rather than waiting on it, so the disconnect
				// path is not blocked while the dialog is open.
				m_Dispatcher.BeginInvoke(new Action(() => m_ModalDialogService.ShowDialog(new UnexpectedDisconnectDialogViewModel(connection, exception))));
			}
		}
	}
}
