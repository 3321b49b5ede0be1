/*
 * Settings pane for keyboard schemes. It mirrors the settings' KeySchemes as KeySchemeViewModels
 * and tracks two schemes: a selected one for editing and a current (active) one, which is written
 * back to the settings by name. The constructor registers the New, Duplicate, Delete and
 * MakeActive commands on the command sink, and all of them act on the selection. Changes reported
 * by the settings, or by the selected scheme's IsChanged, mark the pane as changed. Save writes
 * the settings, and Close reloads them when edits are unsaved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

using ixrinia.Configuration;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
	public class KeyboardDetailsViewModel : DetailsViewModel
	{
		#region Public Fields

		/// <summary>
		/// These routed commands are shared statics. Each instance binds its own handlers through
		/// CommandSink.
		/// </summary>
		public static readonly RoutedCommand DuplicateCommand = new RoutedCommand();
		public static readonly RoutedCommand MakeActiveCommand = new RoutedCommand();

		#endregion Public Fields

		#region Private Fields

		private readonly IIniKeyboardSettings					m_KeyboardSettings;
		private KeySchemeViewModel								m_SelectedKeyScheme;
		private KeySchemeViewModel								m_CurrentKeyScheme;

		private readonly MvvmObservableCollection<KeyScheme, KeySchemeViewModel> m_KeySchemeViewModels;

		private bool											m_IsFocused = true;

		#endregion // Private Fields

		#region Constructor(s)

		public KeyboardDetailsViewModel(IDetailsPaneViewModel detailsPane, IIniKeyboardSettings keyboardSettings) :
			base(detailsPane)
		{
			m_KeyboardSettings = keyboardSettings;
			m_KeyboardSettings.PropertyChanged += OnKeyboardSettingsPropertyChanged;
			// Each KeyScheme in the settings gets a KeySchemeViewModel owned by this pane. That
			// view model's name check reads back KeySchemes.
			m_KeySchemeViewModels = new MvvmObservableCollection<KeyScheme, KeySchemeViewModel>(m_KeyboardSettings.KeySchemes,
					(model) => new KeySchemeViewModel(this, model));

			// The current scheme is found first so it can start as the selection. Otherwise the
			// first scheme is selected, and with no schemes nothing is.
			InitialiseCurrentKeyScheme();

			if (CurrentKeyScheme != null)
				SelectedKeyScheme = CurrentKeyScheme;

			else if (m_KeyboardSettings.KeySchemes.Count > 0)
				SelectedKeyScheme = m_KeySchemeViewModels[0];

			CommandSink.RegisterCommand(ApplicationCommands.New,
				(param) => true,
				(param) => DoNew());

			CommandSink.RegisterCommand(DuplicateCommand,
				(param) => SelectedKeyScheme != null,
				(param) => DoDuplicate());

			// Delete is disabled with no selection and for the "(From solution)" scheme.
			CommandSink.RegisterCommand(ApplicationCommands.Delete,
				(param) => (SelectedKeyScheme == null) ? false : SelectedKeyScheme.Name != "(From solution)",
				(param) => DoDelete());

			CommandSink.RegisterCommand(MakeActiveCommand,
				(param) => SelectedKeyScheme != null,
				(param) => DoMakeActive());
		}

		#endregion // Constructor(s)

		#region Public Properties

		public bool IsFocused
		{
			get { return m_IsFocused; }
			set
			{
				if (value != m_IsFocused)
				{
					m_IsFocused = value;
					OnPropertyChanged("IsFocused");
				}
			}
		}

		public IKeyboardSettings Keyboard
		{
			get { return m_KeyboardSettings; }
		}

		public IEnumerable<KeySchemeViewModel> KeySchemes
		{
			get { return m_KeySchemeViewModels; }
		}

		public KeySchemeViewModel SelectedKeyScheme
		{
			get { return m_SelectedKeyScheme; }
			set
			{
				if (SelectedKeyScheme != value)
				{
					// The handler moves from the old selection to the new one, so only the
					// selected scheme's IsChanged marks the pane as changed.
					if (m_SelectedKeyScheme != null)
						m_SelectedKeyScheme.PropertyChanged -= OnKeyMapPropertyChanged;

					m_SelectedKeyScheme = value;

					if (m_SelectedKeyScheme != null)
						m_SelectedKeyScheme.PropertyChanged += OnKeyMapPropertyChanged;

					OnPropertyChanged("SelectedKeyScheme");
				}
			}
		}

		public KeySchemeViewModel CurrentKeyScheme
		{
			get { return m_CurrentKeyScheme; }
			set
			{
				if (CurrentKeyScheme != value)
				{
					// The old current scheme loses its active mark before the new name is stored.
					// A null value stores an empty name.
					if (CurrentKeyScheme != null)
						CurrentKeyScheme.IsActive = false;

					if (value != null)
					{
						(m_KeyboardSettings as IKeyboardSettings).CurrentKeyScheme = value.Name;
						m_CurrentKeyScheme = value;
						if (CurrentKeyScheme != null)
							CurrentKeyScheme.IsActive = true;
					}
					else
					{
						(m_KeyboardSettings as IKeyboardSettings).CurrentKeyScheme = string.Empty;
						m_CurrentKeyScheme = null;
					}

					OnPropertyChanged("CurrentKeyScheme");
				}
			}
		}

		public override string Title
		{
			get { return UIStrings.Keyboard; }
		}

		public override bool IsViewOfSettings
		{
			get { return true; }
		}

		#endregion // Public Properties

		#region Public Methods

		public override void Close()
		{
			// Reloading discards edits that were made directly in the settings object.
			if (ChangeState == EnumChanged.HasChanged)
				m_KeyboardSettings.Load();

			// Clearing the selection detaches the handler from the selected scheme.
			SelectedKeyScheme = null;
			m_KeyboardSettings.PropertyChanged -= OnKeyboardSettingsPropertyChanged;

			base.Close();
		}

		public override bool Validate()
		{
			if (m_KeySchemeViewModels.Count > 0)
			{
				// All stops at the first failing scheme, so later schemes keep errors from their
				// previous run.
				return m_KeySchemeViewModels.All(keyScheme => keyScheme.Validate());
			}

			// With no schemes, the base rule decides.
			return base.Validate();
		}

		#endregion // Public Methods

		#region Private Methods

		protected override void InternalSave()
		{
			m_KeyboardSettings.Save();
			base.InternalSave();
		}

		private void DoNew()
		{
			// The name is generated against every existing scheme name, from the base "New Scheme"
			// with the suffix format " ({0})".
			var allSchemesNames = m_KeyboardSettings.KeySchemes.Select(item => item.Name);
			var uniqueKeySchemeName = UniqueNameGenerator.NextUniqueName(allSchemesNames, "New Scheme", " ({0})");

			m_KeyboardSettings.NewKeyScheme(uniqueKeySchemeName);

			// The new view model is found by name because the mirrored collection creates it, not
			// this method.
			foreach (KeySchemeViewModel viewModel in m_KeySchemeViewModels)
			{
				if (viewModel.Name == uniqueKeySchemeName)
					SelectedKeyScheme = viewModel;
			}
		}

		private void DoDuplicate()
		{
			var allSchemesNames = m_KeyboardSettings.KeySchemes.Select(item => item.Name);
			var uniqueKeySchemeName = UniqueNameGenerator.NextUniqueName(allSchemesNames, "New Scheme", " ({0})");

			if (SelectedKeyScheme != null)
			{
				m_KeyboardSettings.DuplicateKeyScheme(uniqueKeySchemeName, SelectedKeyScheme.KeyScheme);

				foreach (KeySchemeViewModel viewModel in KeySchemes)
				{
					if (viewModel.Name == uniqueKeySchemeName)
						SelectedKeyScheme = viewModel;
				}
			}
		}

		private void DoDelete()
		{
			var application = (DeveloperApp)System.Windows.Application.Current;
			var schemeViewModel = SelectedKeyScheme;
			if (schemeViewModel == null)
				return;

			// The dialog defaults to No. Only an explicit No cancels the deletion.
			var result = System.Windows.MessageBox.Show(string.Format(UIStrings.ConfirmDeleteScheme, schemeViewModel.Name),
														UIStrings.ConfirmDelete, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No);

			if (result == System.Windows.MessageBoxResult.No)
				return;

			// The selection is read again after the modal dialog returns.
			if (SelectedKeyScheme == null)
				return;

			var keySchemeViewModel = SelectedKeyScheme;
			// The index is captured before deletion so a neighbour can be selected. With A, B, C,
			// deleting C (index 2) leaves a count of 2, so index 1 selects B. Deleting the only
			// scheme gives index -1, and nothing is selected.
			var index = m_KeySchemeViewModels.IndexOf(keySchemeViewModel);
			// Clearing first detaches the selection handler from the scheme being removed.
			SelectedKeyScheme = null;
			m_KeyboardSettings.DeleteKeyScheme(keySchemeViewModel.KeyScheme);

			if (index >= m_KeyboardSettings.KeySchemes.Count)
				index = m_KeyboardSettings.KeySchemes.Count - 1;

			if (index >= 0)
				SelectedKeyScheme = m_KeySchemeViewModels[index];
		}

		private void DoMakeActive()
		{
			// The selection becomes active, and its name is written to the settings through the
			// CurrentKeyScheme setter.
			CurrentKeyScheme = SelectedKeyScheme;
		}

		private void InitialiseCurrentKeyScheme()
		{
			foreach (var keySchemeViewModel in m_KeySchemeViewModels)
			{
				// Matches by name, and the first match wins. When no name matches, there is no
				// current scheme.
				if (keySchemeViewModel.Name == m_KeyboardSettings.CurrentKeyScheme)
				{
					CurrentKeyScheme = keySchemeViewModel;
					keySchemeViewModel.IsActive = true;
					break;
				}
			}
		}

		private void OnKeyboardSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these three settings mark the pane as changed. CurrentKeyScheme is also
			// re-raised so the binding refreshes.
			switch (e.PropertyName)
			{
				case "UseFieldExit":
					ChangeState = EnumChanged.HasChanged;
					break;

				case "CurrentKeyScheme":
					ChangeState = EnumChanged.HasChanged;
					OnPropertyChanged("CurrentKeyScheme");
					break;

				case "KeySchemes":
					ChangeState = EnumChanged.HasChanged;
					break;
			}
		}

		
		/// <summary>
		/// Attached only to the selected scheme, so edits to other schemes are not seen here.
		/// </summary>
		private void OnKeyMapPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsChanged")
				ChangeState = EnumChanged.HasChanged;
		}

		#endregion // Private Methods
	}
}
