/*
 * Wraps one KeyScheme for the keyboard settings pane. It tracks a selected key map and offers new,
 * duplicate and delete commands over the scheme's maps. A property observer turns the scheme's
 * Name and IsChanged changes into notifications for the bound properties, including the bold font
 * shown for changed schemes. Validate rebuilds an error dictionary: the name must be non-blank and
 * held by exactly one scheme in the owning KeyboardDetailsViewModel. ValidationOccurred listeners
 * then receive the errors.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

using ixrinia.Configuration;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
	public class KeySchemeViewModel : ObservableObject, IDataValidator
	{
		#region Private fields

		/// <summary>
		/// Exposed read-only through KeyScheme. The owner uses it when duplicating or deleting.
		/// </summary>
		internal KeyScheme								m_KeyScheme;

		private readonly KeyboardDetailsViewModel		m_KeyboardDetailsViewModel;
		private readonly PropertyObserver<KeyScheme>	m_KeySchemeObserver;
		private KeyMap									m_SelectedKeyMap;

		/// <summary>
		/// Set by the owning KeyboardDetailsViewModel when this scheme becomes or stops being the
		/// current one.
		/// </summary>
		private bool									m_IsActive = false;

		#endregion Private fields

		#region Public fields

		public KeyScheme KeyScheme
		{
			get { return m_KeyScheme; }
		}

		public DelegateCommand NewCommand { get; private set; }
		public DelegateCommand DuplicateCommand { get; private set; }
		public DelegateCommand DeleteCommand { get; private set; }

		#endregion Public fields

		#region Constructor(s)

        /// <summary>
        /// Cleared and refilled by each Validate call.
        /// </summary>
        readonly Dictionary<string, string> m_Errors = new Dictionary<string, string>();
        public KeySchemeViewModel(KeyboardDetailsViewModel owner, KeyScheme keyScheme)
		{
			m_KeyScheme = keyScheme;
			m_KeyboardDetailsViewModel = owner;
			// Name changes refresh Name and TextFontWeight. IsChanged changes refresh IsChanged
			// and TextFontWeight.
			m_KeySchemeObserver = new PropertyObserver<KeyScheme>(m_KeyScheme).RegisterHandler(k => k.Name, k => OnKeySchemeNameChanged());
			m_KeySchemeObserver.RegisterHandler(k => k.IsChanged, k => OnKeySchemeIsChanged());

			// Selecting the first map up front enables Duplicate and Delete whenever maps exist.
			if (keyScheme.KeyMaps.Count > 0)
				SelectedKeyMap = keyScheme.KeyMaps.First();

			// The newly added map becomes the selection.
			NewCommand = new DelegateCommand((obj) => SelectedKeyMap = m_KeyScheme.AddKeyMap());
			// The CanExecute check keeps Clone from running on a null selection.
			DuplicateCommand = new DelegateCommand((obj) => SelectedKeyMap = m_KeyScheme.AddKeyMap(SelectedKeyMap.Clone()), (obj) => SelectedKeyMap != null);
			DeleteCommand = new DelegateCommand((obj) => RemoveSelectedKeyMap(), (obj) => SelectedKeyMap != null);
		}

		#endregion // Constructor(s)

		#region Public Properties

		public string Name
		{
			get { return m_KeyScheme.Name; }
			set { m_KeyScheme.Name = value; }
		}

		public bool IsNameTextBoxEnabled
		{
			// The scheme named "(From solution)" cannot be renamed, and the owner also disables
			// Delete for it.
			get { return this.Name != "(From solution)"; }
		}

		public System.Windows.FontWeight TextFontWeight
		{
			get { return m_KeyScheme.IsChanged ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal; }
		}

		public KeyMap SelectedKeyMap
		{
			get { return m_SelectedKeyMap; }
			set
			{
				// This is a reference comparison. Setting the same map again raises nothing.
				if (value != SelectedKeyMap)
				{
					m_SelectedKeyMap = value;
					OnPropertyChanged("SelectedKeyMap");
					OnPropertyChanged("IsKeyMapSelected");
				}
			}
		}

		public bool IsKeyMapSelected
		{
			get { return SelectedKeyMap != null; }
		}

		public ReadOnlyObservableCollection<KeyMap> KeyMaps
		{
			get { return m_KeyScheme.KeyMaps; }
		}

		public bool IsChanged
		{
			get { return m_KeyScheme.IsChanged; }
		}

		public bool IsActive
		{
			get { return m_IsActive; }
			set
			{
				if (value != IsActive)
				{
					m_IsActive = value;
					OnPropertyChanged("IsActiveImage");
				}
			}
		}

		public System.Windows.Media.ImageSource IsActiveImage
		{
			// Only the active scheme shows the tick image. Inactive schemes get null.
			get { return IsActive ? ResourceHelper.LoadImage("lookTickImage", "lookDefaultImage") : null;  }
		}

		#endregion // Public Properties

		#region Private Methods

		private void RemoveSelectedKeyMap()
		{
			// The index is captured before removal so the selection can move to a neighbour. For
			// example, with maps A, B, C, deleting B (index 1) selects C, which now sits at index
			// 1. Deleting C (index 2) leaves a count of 2, which equals the index, so B, the last
			// map, is selected.
			int index = m_KeyScheme.KeyMaps.IndexOf(SelectedKeyMap);
			m_KeyScheme.RemoveKeyMap(SelectedKeyMap);

			// Removing the only map leaves nothing to select.
			if (m_KeyScheme.KeyMaps.Count == 0)
			{
				SelectedKeyMap = null;
				return;
			}

			if (index == m_KeyScheme.KeyMaps.Count)
			{
				SelectedKeyMap = m_KeyScheme.KeyMaps.Last();
				return;
			}

			if (index < m_KeyScheme.KeyMaps.Count)
			{
				SelectedKeyMap = m_KeyScheme.KeyMaps[index];
			}
		}
		
		#region IDataValidate

		public IDictionary<string, string> Errors
		{
			get { return m_Errors; }
		}

		/// <summary>
		/// Determines whether the specified instance is valid or not.
		/// </summary>
		/// <returns>
		///   <c>true</c> if the specified instance is valid; otherwise, <c>false</c>.
		/// </returns>
		public bool Validate()
		{
			// Clear errors and rebuild.
			m_Errors.Clear();

			// A null name and a whitespace-only name both count as empty.
			if (string.IsNullOrEmpty(Name?.Trim()))
			{
				Errors.Add("Name", "Key scheme name cannot be empty.");
			}
			else if (!OnNameValidation(Name))
			{
				Errors.Add("Name", "Invalid key scheme name.");
			}

			// The event is raised even when the name is valid, carrying an empty error set.
			if (ValidationOccurred != null)
			{
				ValidationOccurred(this, new ValidationArgs(Errors));
			}

			return (Errors.Count == 0);
		}

		/// <summary>
		/// Occurs when validation has occured.  This event will return any errors.        
		/// </summary>
		public event System.EventHandler<ValidationArgs> ValidationOccurred;

		#endregion // IDataValidate

		#endregion // Private Methods

		#region Event Handlers

		private bool OnNameValidation(string name)
		{
			// Counts the owner's schemes whose name equals this one exactly. A count of 1 means
			// only this scheme holds it. Two schemes both named "X" both fail, and a name held by
			// none also fails.
			var schemeViewModels = m_KeyboardDetailsViewModel.KeySchemes.Where(x => x.Name == name).ToList();
			return (schemeViewModels.Count == 1);
		}

		private void OnKeySchemeNameChanged()
		{
			OnPropertyChanged("Name");
			OnPropertyChanged("TextFontWeight");
		}

		private void OnKeySchemeIsChanged()
		{
			OnPropertyChanged("IsChanged");
			OnPropertyChanged("TextFontWeight");
		}

		#endregion // Event Handlers
	}
}
