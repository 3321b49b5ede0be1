/*
 * Base for the properties dialogs: it builds the tabs lazily, picks the first visible tab and
 * tracks open and animating state. Closing takes two steps: IsOpen goes false, and Closed fires
 * only when IsAnimating is later set false while the dialog is still closed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	public abstract class PropertiesViewModelBase : ViewModelBase
	{
		bool m_IsOpen;
		bool m_IsAnimating;

		public abstract string Title { get; }

		public DelegateCommand CloseCommand { get; }

		public event EventHandler<EventArgs> Closed;

		protected PropertiesViewModelBase()
		{
			CloseCommand = new DelegateCommand((p) => { DoClose(); });
		}

		ReadOnlyObservableCollection<PropertiesTabPageViewModelBase> m_Tabs;
		/// <summary>
		/// CreateTabs runs on the first read only, and later reads return the same read-only
		/// wrapper.
		/// </summary>
		public ReadOnlyObservableCollection<PropertiesTabPageViewModelBase> Tabs => m_Tabs ?? (m_Tabs = new ReadOnlyObservableCollection<PropertiesTabPageViewModelBase>(CreateTabs()));

		protected abstract ObservableCollection<PropertiesTabPageViewModelBase> CreateTabs();

		public int SelectedIndex
		{
			get
			{
				// Gives the index of the first visible tab, or -1 when none is visible. For
				// example, a display dialog whose only visible tab is Connection gives 2.
				var visibleTab = this.Tabs.FirstOrDefault(tab => tab.Visibility == Visibility.Visible);
				if (visibleTab == null)
				{
					return -1;
				}
				return this.Tabs.IndexOf(visibleTab);
			}
		}

		public bool IsOpen
		{
			get
			{
				return m_IsOpen;
			}
			set
			{
				SetProperty(ref m_IsOpen, value);
			}
		}

		public bool IsAnimating
		{
			set
			{
				m_IsAnimating = value;
				// Setting IsAnimating to false while the dialog is open does nothing. Closed is
				// raised with null event args.
				if (!value && !this.IsOpen)
				{
					this.Closed?.Invoke(this, null);
				}
			}
			get
			{
				return m_IsAnimating;
			}
		}

		void DoClose()
		{
			IsOpen = false;
		}
	}
}
