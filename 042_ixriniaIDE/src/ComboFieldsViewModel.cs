/*
 * Edits the single ComboFieldRules record, which has no item list. Each setting forwards to the
 * rules object and writes only on a real change. Model notifications are re-raised under the same
 * names, and IsChanged is copied into ChangeState. Saving writes the rules, runs the base save,
 * then unlocks. Closing unlocks only when this editor holds the lock, then reloads to drop unsaved
 * edits. IsFocused is view-only state.
 */
using ixrinia.Repository;
using ixrinia.Resources;

namespace ixrinia.IDE
{
	/// <summary>
	/// Main main class for the Combo Fields view
	/// </summary>
	public class ComboFieldsViewModel : DetailsViewModel
	{
		readonly ixrinia.Repository.ComboFieldRules m_ComboFieldRules;

		/// <summary>
		/// Starts true. It is the only property here that raises its own notification, since it has
		/// no backing model value.
		/// </summary>
		bool m_IsFocused = true;

		public ComboFieldsViewModel(IDetailsPaneViewModel detailsPane, ixrinia.Repository.ComboFieldRules comboFieldRules)
			: base(detailsPane, comboFieldRules)
		{
			m_ComboFieldRules = comboFieldRules;
		}

		#region Public properties

		public bool IsFocused
		{
			get
			{
				return m_IsFocused;
			}

			set
			{
				if (value != m_IsFocused)
				{
					m_IsFocused = value;
					OnPropertyChanged("IsFocused");
				}
			}
		}

		public override string Title
		{
			get
			{
				return UIStrings.ComboFields;
			}
		}

		public override bool IsViewOfRepository
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Use Smart choice filtering data dependent.
		/// </summary>
		public virtual bool UseSmartChoiceFiltering
		{
			get
			{
				return m_ComboFieldRules.UseSmartChoiceFiltering;
			}
			set
			{
				// The write is skipped when equal. The view update for these settings comes from
				// the rules object's change event, handled in OnModelPropertyChanged.
				if (UseSmartChoiceFiltering != value)
				{
					m_ComboFieldRules.UseSmartChoiceFiltering = value;
				}
			}
		}

		public virtual bool UseDateFiltering
		{
			get
			{
				return m_ComboFieldRules.UseDateFiltering;
			}
			set
			{
				if (UseDateFiltering != value)
				{
					m_ComboFieldRules.UseDateFiltering = value;
				}
			}
		}

		/// <summary>
		/// Use numeric range filtering data dependent.
		/// </summary>
		public virtual bool UseNumericRangeFiltering
		{
			get
			{
				return m_ComboFieldRules.UseNumericRangeFiltering;
			}
			set
			{
				if (UseNumericRangeFiltering != value)
				{
					m_ComboFieldRules.UseNumericRangeFiltering = value;
				}
			}
		}

		/// <summary>
		/// Maximum number of lines in the command combobox.
		/// </summary>
		public virtual int MaxLinesInCommandCombo
		{
			get
			{
				return m_ComboFieldRules.MaxLinesInCommandCombo;
			}
			set
			{
				// The value is passed on as given; no range check is made here.
				if (MaxLinesInCommandCombo != value)
				{
					m_ComboFieldRules.MaxLinesInCommandCombo = value;
				}
			}
		}

		#endregion 

		#region Overridden methods

		public override void Close()
		{
			// The lock is released before reloading so the reload runs without this editor's lock
			// still held.
			if (m_ComboFieldRules.IsLockedByUs)
			{
				m_ComboFieldRules.Unlock();
			}

			// Reloading discards any settings changed since the last save.
			m_ComboFieldRules.Load();
			base.Close();
		}

		#endregion Overridden methods

		#region Protected methods

		#region Base class events

		/// <summary>
		/// Save the Combofields.
		/// </summary>
		protected override void InternalSave()
		{
			// The order is save, then base save, then unlock. Here Unlock is called without the
			// IsLockedByUs check used in Close.
			m_ComboFieldRules.Save();
			base.InternalSave();
			m_ComboFieldRules.Unlock();
		}

		#endregion Base class events

		protected override void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			// The base handler runs first, then the setting names are re-raised for the view.
			base.OnModelPropertyChanged(sender, args);
			switch (args.PropertyName)
			{
				case "UseSmartChoiceFiltering":
					OnPropertyChanged("UseSmartChoiceFiltering");
					break;
				case "UseDateFiltering":
					OnPropertyChanged("UseDateFiltering");
					break;
				case "UseNumericRangeFiltering":
					OnPropertyChanged("UseNumericRangeFiltering");
					break;
				case "MaxLinesInCommandCombo":
					OnPropertyChanged("MaxLinesInCommandCombo");
					break;
				case "IsChanged":
					// Copies the rules' IsChanged into ChangeState so the editor's changed state
					// follows the model.
					ChangeState = m_ComboFieldRules.IsChanged ? EnumChanged.HasChanged : EnumChanged.HasNotChanged;
					break;
				default:
					break;
			}
		}

		#endregion Protected methods
	}
}
