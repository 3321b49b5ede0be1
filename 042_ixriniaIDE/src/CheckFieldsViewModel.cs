/*
 * Edits one CheckFieldRules record and its list of CheckValue entries. The base collection class
 * builds one CheckFieldViewModel per value through the converter passed to it, while the two
 * rule-wide flags go straight to CheckFieldRules. Saving writes the rules and releases this
 * editor's lock. Closing releases the lock and reloads the rules, so unsaved edits are dropped.
 * Model notifications are re-raised, and IsChanged is mapped onto ChangeState.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
	/// <summary>
	/// Main main class for the Check Fields view
	/// </summary>
	public class CheckFieldsViewModel : DbItemCollectionViewModel<ixrinia.Repository.CheckValue, CheckFieldViewModel>
	{
		private ixrinia.Repository.CheckFieldRules CheckFieldRules { get; set; }

		#region Constructors

		public CheckFieldsViewModel(IDetailsPaneViewModel detailsPane, ixrinia.Repository.CheckFieldRules checkFieldRules)
			: base(detailsPane, checkFieldRules, checkFieldRules.CheckValues, model => new CheckFieldViewModel(model))
		{
			CheckFieldRules = checkFieldRules;
		}

		#endregion CCTOR

		#region Public properties

		public bool UseExplicitChoices
		{
			get
			{
				return CheckFieldRules.UseExplicitChoices;
			}
			set
			{
				// Unlike the item setters, this writes even when the value is unchanged.
				CheckFieldRules.UseExplicitChoices = value;
			}
		}

		public bool UseTriState
		{
			get
			{
				return CheckFieldRules.UseTriState;
			}
			set
			{
				CheckFieldRules.UseTriState = value;
			}
		}

		public ReadOnlyCollection<CheckFieldViewModel> CheckFields
		{
			get
			{
				return ViewModels;
			}
		}

		public ObservableCollection<CheckFieldViewModel> SelectedCheckFields
		{
			get
			{
				return SelectedViewModels;
			}
		}

		public override string Title
		{
			get
			{
				return UIStrings.CheckFields;
			}
		}

		#endregion Public properties

		#region Protected methods


		#region Base class events

		/// <summary>
		/// Save the check fields.
		/// </summary>
		protected override void InternalSave()
		{
			CheckFieldRules.Save();
			// The unlock runs only when this editor holds the lock, and it runs before the base
			// save, which saves the item list and unlocks its items.
			if (CheckFieldRules.IsLockedByUs)
			{
				CheckFieldRules.Unlock();
			}

			base.InternalSave();
		}

		public override void Close()
		{
			if (CheckFieldRules.IsLockedByUs)
			{
				CheckFieldRules.Unlock();
			}

			// Reloading after the unlock throws away edits that were never saved.
			CheckFieldRules.Load();
			base.Close();
		}

		protected override ixrinia.Repository.CheckValue CreateNew()
		{
			return new ixrinia.Repository.CheckValue();
		}

		protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			base.OnModelPropertyChanged(sender, args);
			switch (args.PropertyName)
			{
				case "UseExplicitChoices":
					OnPropertyChanged("UseExplicitChoices");
					break;
				case "UseTriState":
					OnPropertyChanged("UseTriState");
					break;
				case "IsChanged":
					// Copying IsChanged into the base ChangeState makes the collection's
					// ChangeState getter report HasChanged for rule-wide edits even when no
					// CheckValue is modified.
					ChangeState = CheckFieldRules.IsChanged ? EnumChanged.HasChanged : EnumChanged.HasNotChanged;
					break;
				default:
					break;
			}
		}
		#endregion Base class events
		#endregion Protected methods

		#region public functions

		public void Select(ixrinia.Repository.CheckValue checkValue)
		{
			// If no wrapper matches, the current selection is left unchanged; otherwise the
			// selection becomes exactly this one field.
			CheckFieldViewModel field = CheckFields.FirstOrDefault(x => x.CheckValue == checkValue);

			if (field != null)
			{
				SelectedCheckFields.Clear();
				SelectedCheckFields.Add(field);
			}
		}

		#endregion


	}
}
