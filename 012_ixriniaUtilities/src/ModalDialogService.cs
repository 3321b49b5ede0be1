/*
 * Shows a view model's window as a modal dialog. It asks the view initialization service for an
 * IModalWindowView bound to the view model and requires that view to be a WPF Window. It then sets
 * the window's language from the current thread culture, attaches the optional close callback and
 * assigns an owner. Finally it runs ShowDialog through the window's dispatcher while an
 * ArrowCursor scope is open.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using ixrinia.Utilities.UI;

namespace ixrinia.Utilities
{
	public class ModalDialogService : IModalDialogService
	{
		private Window m_OwnerWindow;

		protected IViewInitializationService ViewInitializationService { get; }
		public Window OwnerWindow
		{
			// When no owner has been set, the application's main window is returned, so assigning
			// null restores that default.
			get { return m_OwnerWindow == null ? Application.Current.MainWindow : m_OwnerWindow; }
			set { m_OwnerWindow = value; }
		}

		public ModalDialogService(IViewInitializationService viewInitializationService)
		{
			ViewInitializationService = viewInitializationService;
		}

		public virtual bool? ShowDialog<TDialogViewModel>(TDialogViewModel viewModel) where TDialogViewModel : class
		{
			// The null is cast so that the call resolves to the overload taking a close callback.
			return ShowDialog(viewModel, (Action<IModalWindowView, TDialogViewModel>)null);
		}

		public virtual bool? ShowDialog<TDialogViewModel>(TDialogViewModel viewModel, Action<IModalWindowView, TDialogViewModel> onDialogClose) where TDialogViewModel : class
		{
			var view = ViewInitializationService.GetInitializedView<TDialogViewModel, IModalWindowView>(viewModel);
			var dialog = view as Window;
			if (dialog == null)
			{
				// Thrown when the resolved view is not a Window, because only a Window can be
				// shown modally.
				throw new InvalidOperationException();
			}

			// Gives the dialog the thread culture as its Language, which WPF bindings inside it
			// use for formatting.
			dialog.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
			
			// Handle/trap any close events for the modal dialog view
			if(onDialogClose != null)
					dialog.Closed += (sender, e) => { onDialogClose(view, viewModel); };

			// Specific dialog's owner
			dialog.Owner = OwnerWindow;
			// Invoke blocks until ShowDialog returns, so the caller receives the dialog's result
			// and the ArrowCursor scope is disposed only after the dialog has closed.
			return dialog.Dispatcher.Invoke(() =>
			{
				using (new ArrowCursor())
				{
					return dialog.ShowDialog();
				}
			}, DispatcherPriority.Background);
		}
	}
}
