/*
 * Presents the emulator appearance schemes held in the display settings as a list of view models,
 * and tracks which scheme is selected for editing and which one is active. The constructor selects
 * and activates the scheme whose name matches the stored current name. If none matches, it first
 * creates one from defaults. Commands add a scheme with a unique name, delete the selected scheme
 * after a Yes/No prompt, and make the selected scheme active. Changing the active scheme, or a
 * tracked property of the selected scheme, sets the shared display settings' change state to
 * HasChanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ixrinia.Configuration;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
	public class EmulatorSettingsViewModel : ViewModelBase
	{
		/// <summary>
		/// Wraps Display.EmulatorAppearanceItems with one EmulatorSchemeViewModel per model, and is
		/// built lazily by Schemes.
		/// </summary>
		MvvmObservableCollection<EmulatorAppearanceScheme, EmulatorSchemeViewModel> m_Schemes;
		EmulatorSchemeViewModel m_SelectedScheme;
		EmulatorSchemeViewModel m_ActiveScheme;

		DisplaySettingsViewModel DisplaySettings { get; set; }

		IIniDisplaySettings Display
		{
			get { return DisplaySettings.Display; }
		}

		public DelegateCommand NewSchemeCommand { get; private set; }
		public DelegateCommand DeleteSchemeCommand { get; private set; }
		public DelegateCommand MakeActiveCommand { get; private set; }

		public EmulatorSettingsViewModel(DisplaySettingsViewModel displaySettings)
		{
			DisplaySettings = displaySettings;

			// The first access to Schemes builds the collection from Display, so DisplaySettings
			// must be assigned before this loop.
			foreach(var scheme in Schemes)
			{
				if (scheme.Name == Display.CurrentScrSchemeName)
				{
					SelectedScheme = scheme;
					// No callback is passed, so activating the stored scheme at startup raises no
					// ActiveScheme notification and does not mark the settings as changed.
					SetInternalActiveScheme(scheme);
					break;
				}
			}

			// This also covers an empty scheme list: a scheme based on "Current Scheme" is
			// generated and becomes both selected and active.
			if (ActiveScheme == null)
			{
				SelectedScheme = GenerateCurrentEmulatorScheme();
				SetInternalActiveScheme(SelectedScheme);
			}

			NewSchemeCommand = new DelegateCommand(p => DoNewScheme(), p => true);
			DeleteSchemeCommand = new DelegateCommand(p => DoDeleteScheme(), p => CanDeleteScheme);
			MakeActiveCommand = new DelegateCommand(p => DoMakeActive(), p => CanMakeActive);
		}

		public MvvmObservableCollection<EmulatorAppearanceScheme, EmulatorSchemeViewModel> Schemes
		{
			get
			{
				if (m_Schemes == null)
					m_Schemes = new MvvmObservableCollection<EmulatorAppearanceScheme, EmulatorSchemeViewModel>(
						Display.EmulatorAppearanceItems,
						(model => new EmulatorSchemeViewModel(model)),
						(viewModel => { }));

				return m_Schemes;
			}
		}

		public bool IsSchemeSelected
		{
			get { return SelectedScheme != null; }
		}

		public EmulatorSchemeViewModel SelectedScheme
		{
			get { return m_SelectedScheme; }
			set
			{
				if (value != m_SelectedScheme)
				{
					// Moves the PropertyChanged subscription, so only edits to the selected scheme
					// reach OnSchemePropertyChanged.
					if (m_SelectedScheme != null)
						m_SelectedScheme.PropertyChanged -= OnSchemePropertyChanged;

					m_SelectedScheme = value;

					if (m_SelectedScheme != null)
						m_SelectedScheme.PropertyChanged += OnSchemePropertyChanged;

					OnPropertyChanged("SelectedScheme");
					OnPropertyChanged("IsSchemeSelected");

					if (m_SelectedScheme != null)
						m_SelectedScheme.SelectGreenOnBlack();
				}
			}
		}

		public EmulatorSchemeViewModel ActiveScheme
		{
			get { return m_ActiveScheme; }
			set
			{
				// The callback runs only on a real change, and the OnPropertyChanged override then
				// marks the settings as changed.
				SetInternalActiveScheme(value,
					() => OnPropertyChanged("ActiveScheme"));
			}
		}

		void SetInternalActiveScheme(EmulatorSchemeViewModel activeScheme, Action actionOnActiveSchemeChanged = null)
		{
			// Assigning the same scheme again does nothing. The old scheme's IsActive is cleared
			// before the new one's is set. With null, the old scheme is deactivated but
			// CurrentScrSchemeName keeps its value.
			if(activeScheme != m_ActiveScheme)
			{
				if (m_ActiveScheme != null)
				{
					m_ActiveScheme.IsActive = false;
				}

				m_ActiveScheme = activeScheme;

				if (m_ActiveScheme != null)
				{
					m_ActiveScheme.IsActive = true;
					Display.CurrentScrSchemeName = activeScheme.Name;
				}

				if (actionOnActiveSchemeChanged != null)
				{
					actionOnActiveSchemeChanged();
				}
			}
		}

		#region Scheme commands
		void DoNewScheme()
		{
			var schemeNames = Display.EmulatorAppearanceItems.Select(item => item.Name);
			string currScrSchemeName = UniqueNameGenerator.NextUniqueName(schemeNames, "New Scheme", " ({0})");
			Display.NewEmulatorAppearanceScheme(currScrSchemeName);
			// Takes the last entry of Schemes to be the scheme just added.
			SelectedScheme = Schemes.Last();
		}

		bool CanDeleteScheme
		{
			get { return SelectedScheme != null; }
		}

		void DoDeleteScheme()
		{
			if (SelectedScheme == null)
				return;

			DeveloperApp app = Application.Current as DeveloperApp;

			MessageBoxResult mbResult = MessageBox.Show(
				string.Format(UIStrings.ConfirmDeleteScheme, SelectedScheme.Name),
				UIStrings.ConfirmDelete, MessageBoxButton.YesNo,
				MessageBoxImage.Question, MessageBoxResult.No);

			if (mbResult == MessageBoxResult.No)
				return;

			// The index is read before removal so the selection stays at the same position. For
			// example, deleting index 1 of 3 selects the item now at index 1. Deleting index 2 of
			// 3 clamps to 1. Deleting the only scheme gives -1, and the selection is left as is.
			int schemeIndex = Schemes.IndexOf(SelectedScheme);

			Display.LastScrSchemeName = SelectedScheme.ToString();
			Display.DeleteEmulatorAppearanceScheme(SelectedScheme.Scheme);

			if(schemeIndex >= Schemes.Count)
				schemeIndex = Schemes.Count - 1;

			if(schemeIndex >= 0)
				SelectedScheme = Schemes[schemeIndex];
		}

		bool CanMakeActive
		{
			get
			{
				if(SelectedScheme == null)
					return false;

				// A scheme whose name already equals the stored current name can't be made active
				// again.
				if(SelectedScheme.Name == Display.CurrentScrSchemeName)
					return false;

				return true;
			}
		}

		void DoMakeActive()
		{
			ActiveScheme = SelectedScheme;
		}
		#endregion

		protected override void OnPropertyChanged(string propertyName)
		{
			// Only ActiveScheme changes through this override set HasChanged.
			if (propertyName == "ActiveScheme")
			{
				DisplaySettings.ChangeState = EnumChanged.HasChanged;
			}
			base.OnPropertyChanged(propertyName);
		}

		void OnSchemePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these property names mark the settings changed; any other scheme property
			// change is ignored.
			switch (e.PropertyName)
			{
				case "Name":
				case "FontName":
				case "FontSize":
				case "IsFontBold":
				case "IsFontItalic":
				case "IsFontUnderline":
				case "SchemeForegroundColor":
				case "SchemeBackgroundColor":
					DisplaySettings.ChangeState = EnumChanged.HasChanged;

					// Keeps the stored current name in step when the active scheme is renamed.
					if(e.PropertyName == "Name" && SelectedScheme == ActiveScheme)
						Display.CurrentScrSchemeName = SelectedScheme.Name;
					break;
			}
		}

		EmulatorSchemeViewModel GenerateCurrentEmulatorScheme()
		{
			// Runs only when no stored scheme name matched at construction.
			var schemeNames = Display.EmulatorAppearanceItems.Select(item => item.Name);
			string currScrSchemeName = UniqueNameGenerator.NextUniqueName(schemeNames, "Current Scheme", " ({0})");

			Display.NewEmulatorAppearanceSchemeFromDefaults(currScrSchemeName);
			return Schemes.Last();
		}
	}
}
