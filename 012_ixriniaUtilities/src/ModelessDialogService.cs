/*
 * Shows view model windows without blocking and keeps one tracked window per view Name. A list of
 * shown views is searched by Name. A loaded match is shown again if hidden and focused, and the
 * newly created view is closed. An unloaded match is dropped, so the new view takes its place.
 * Each view that is shown removes itself from the list through a weakly registered Closed handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ixrinia.Utilities
{
	public class ModelessDialogService : IModelessDialogService
	{
		private Window m_OwnerWindow;
		/// <summary>
		/// Windows currently shown by this service, matched against new views by their Name.
		/// </summary>
		private readonly List<IModelessWindowView> m_InternalModelessWindows = new List<IModelessWindowView>();
		protected IViewInitializationService ViewInitializationService { get; private set; }
		public Window OwnerWindow
		{
			get
			{
				if (m_OwnerWindow != null)
					return m_OwnerWindow;
				return Application.Current.MainWindow;
			}
			set { m_OwnerWindow = value; }
		}

		public ModelessDialogService(IViewInitializationService viewIntializationService)
		{
			ViewInitializationService = viewIntializationService;
		}

		public virtual void Show <TDialogViewModel>(TDialogViewModel viewModel) where TDialogViewModel : class
		{
			var view = ViewInitializationService.GetInitializedView<TDialogViewModel, IModelessWindowView>(viewModel);
			if (view == null)
				throw new ArgumentNullException(nameof(view));

			// Matching is by Name only, so two different views with the same Name count as the
			// same window.
			var existingModelessWindow = m_InternalModelessWindows.FirstOrDefault(modelessWindow => modelessWindow.Name == view.Name);
			// A tracked window that is no longer loaded is stale, so it is dropped and the new
			// view is shown in its place.
			if (existingModelessWindow != null && !existingModelessWindow.IsLoaded)
			{
				m_InternalModelessWindows.Remove(existingModelessWindow);
			}
			else if (existingModelessWindow != null)
			{
				if (!existingModelessWindow.IsVisible)
					existingModelessWindow.Show();

				existingModelessWindow.Focus();
				// The new view is not needed when an existing window was reused.
				view.Close();
				return;
			}

			((Window)view).Owner = OwnerWindow;
			m_InternalModelessWindows.Add(view);
			// The Closed handler keeps the list in step with open windows, so a later Show with
			// the same Name creates a fresh window.
			WeakEventManager<IModelessWindowView, EventArgs>.AddHandler(view, "Closed", (sender, e) => m_InternalModelessWindows.Remove((IModelessWindowView)sender));
			view.Show();
		}
	}
}
