/*
 * Base for editors that show a repository collection as a list. The collection is filtered to hide
 * deleted items, plus an optional caller filter, and each remaining model is turned into a view
 * model by the supplied converter. Selection lives in SelectedViewModels, and Active is the single
 * selected item or null. The new, duplicate, delete and reorder commands edit the repository
 * collection, and those changes flow back through the filtered and view-model lists. Weak event
 * listeners carry selection, list and per-item changes into this class's notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
	/// <summary>
	/// DbItemViewModel holds a list of models - one of each type
	/// </summary>
	public abstract class DbItemCollectionViewModel<Model, ViewModel> : DetailsViewModel, IWeakEventListener
		where Model : class, IDbItem, ILockState, IComparable, ICopyable
		where ViewModel : DbItemViewModel<Model>
	{
		/// <summary>
		/// The full repository collection, including deleted and filtered-out items; saving,
		/// reordering and the ChangeState scan work on this, not on the filtered view.
		/// </summary>
		private IDbItemCollection<Model> m_RulesCollection;
		private MvvmObservableCollection<Model, ViewModel>.ConvertModelToViewModelDelegate m_Converter;
		private MvvmObservableCollection<Model, ViewModel> m_ViewModels;

		protected abstract Model CreateNew();

		/// <summary>
		/// Each new view model is subscribed by weak event with an empty property name, which means
		/// all its properties, so per-item changes reach ReceiveWeakEvent without this class
		/// keeping the item alive.
		/// </summary>
		private ViewModel InternalConverter(Model model)
		{
			ViewModel viewModel = m_Converter(model);
			PropertyChangedEventManager.AddListener(viewModel, this, String.Empty);
			return viewModel;
		}

		#region Public properties

		/// <summary>
		/// Filtered view of the repository collection that feeds the view-model list; Delete
		/// refreshes it after flagging items.
		/// </summary>
		protected FilteredObservableCollection<Model> FilteredModels { get; private set; }
		public ReadOnlyCollection<ViewModel> ViewModels { get; private set; }
		public ObservableCollection<ViewModel> SelectedViewModels { get; private set; }

		#endregion Public properties

		#region Constructors

		#region helpers

		private void Construct(IDbItemCollection<Model> rulesCollection, MvvmObservableCollection<Model, ViewModel>.ConvertModelToViewModelDelegate converter,
			Predicate<Model> filter)
		{
			m_RulesCollection = rulesCollection;
			m_Converter = converter;

			Predicate<Model> modelFilter;
			// With no caller filter only FilterModelPredicate applies; otherwise both must pass.
			// For example, an item the caller accepts but flagged IsDeleted is still hidden.
			if (filter == null)
			{
				modelFilter = FilterModelPredicate;
			}
			else
			{
				modelFilter = arg => filter(arg) && FilterModelPredicate(arg);
			}

			// The order matters: the filter wraps the repository collection, the view-model list
			// wraps the filter, and listeners attach only once both lists exist.
			FilteredModels = new FilteredObservableCollection<Model>(rulesCollection, modelFilter);
			m_ViewModels = new MvvmObservableCollection<Model, ViewModel>(FilteredModels, InternalConverter);
			CollectionChangedEventManager.AddListener(m_ViewModels, this);
			ViewModels = m_ViewModels;
			SelectedViewModels = new ObservableCollection<ViewModel>();
			CollectionChangedEventManager.AddListener(SelectedViewModels, this);

			// A non-empty list starts with its first item selected.
			if (ViewModels.Count > 0)
			{
				Active = ViewModels[0];
			}

			#region CommandSink Commands

			// Each command is enabled by its Can... property, and most action methods check that
			// guard again before acting.
			CommandSink.RegisterCommand(ApplicationCommands.New, param => CanNew, param => 
																	{ New(); 
																	  return;});
			CommandSink.RegisterCommand(RulesCommands.DuplicateCommand, param => CanDuplicate, param => 
																								{ Duplicate(); 
																								  return;});
			CommandSink.RegisterCommand(ApplicationCommands.Delete, param => CanDelete, param => 
																							{ Delete(); 
																							  return;});
			CommandSink.RegisterCommand(RulesCommands.TopCommand, param => CanTop, param => 
																					{ MoveToTop(); 
																					  return;});
			CommandSink.RegisterCommand(RulesCommands.UpCommand, param => CanUp, param => 
																				{ MoveUp(); 
																				  return;});
			CommandSink.RegisterCommand(RulesCommands.DownCommand, param => CanDown, param => 
																						{ MoveDown(); 
																						  return;});
			CommandSink.RegisterCommand(RulesCommands.BottomCommand, param => CanBottom, param =>
																						{ MoveToBottom(); 
																						  return;});
			#endregion CommandSink Commands
		}

		#endregion helpers

		public DbItemCollectionViewModel(IDetailsPaneViewModel detailsPane, IDbItemCollection<Model> rulesCollection,
			MvvmObservableCollection<Model, ViewModel>.ConvertModelToViewModelDelegate converter, Predicate<Model> filter = null)
			: base(detailsPane)
		{
			Construct(rulesCollection, converter, filter);
		}

		/// <summary>
		/// Same as the constructor above, but also passes a rules object on to the base class.
		/// </summary>
		public DbItemCollectionViewModel(IDetailsPaneViewModel detailsPane, object rules, IDbItemCollection<Model> rulesCollection,
			MvvmObservableCollection<Model, ViewModel>.ConvertModelToViewModelDelegate converter, Predicate<Model> filter = null)
			: base(detailsPane, rules)
		{
			Construct(rulesCollection, converter, filter);
		}

		#endregion Constructors

		#region Base class overrides

		protected virtual bool IsModified(Model model)
		{
			// A model counts as modified when it is edited, flagged for deletion, or never stored.
			// So a freshly created item is modified even before any edit.
			return model.IsChanged || model.IsDeleted || !model.IsPersistent;
		}

		public override EnumChanged ChangeState
		{
			get
			{
				if (base.ChangeState == EnumChanged.HasChanged)
					return base.ChangeState;

				// If the base state is not HasChanged, every model in the full collection is
				// scanned, hidden ones included. For example, a single deleted item is enough to
				// report HasChanged.
				int count = m_RulesCollection.Where(model => IsModified(model)).Count();

				if (count > 0)
					return EnumChanged.HasChanged;

				return EnumChanged.HasNotChanged;
			}
			set
			{
				base.ChangeState = value;
			}
		}

		public override ImageSource RecordStateImage
		{
			get
			{
				// Errors on items flagged as deleted do not affect the icon.
				var errorsAgainstNonDeletedViewModels = ViewModels.Any(x => !x.IsDeleted && x.Errors.Count > 0);
				if (errorsAgainstNonDeletedViewModels)
				{
					return ResourceHelper.LoadImage("lookErrorImage", "lookDefaultImage");
				}

				return base.RecordStateImage;
			}
		}

		public override bool CanSave
		{
			get
			{
				// Unchanged editors cannot save. Validate runs on every query of this property, so
				// the result also reflects current errors.
				if (ChangeState != EnumChanged.HasChanged)
					return false;
				if (!Validate())
					return false;
				return true;
			}
		}

		protected override void InternalSave()
		{

			// Items are saved first, then any locks held are released, then the base save runs.
			// ChangeState is computed, so it is announced by hand at the end.
			m_RulesCollection.SaveItems();

			UnlockItems();

			base.InternalSave();
			OnPropertyChanged("ChangeState");
		}

		protected override bool PreviewSave()
		{
			return ValidateAllViewModels();
		}

		protected virtual bool ValidateAllViewModels()
		{
			// All stops at the first view model that fails, so the ones after it are not validated
			// in that pass.
			return ViewModels.All(viewModel => viewModel.Validate());
		}
		#endregion Base class overrides

		#region Public protected methods

		// "New" command causes a new item of the current type to be created, and selects it.
		protected bool CanNew
		{
			get
			{
				return true;
			}
		}

		protected virtual void New()
		{
			Model newModel = CreateNew();
			// Flagged as changed before insertion, and given the collection's DbTable when both
			// concrete types allow it.
			newModel.IsChanged = true;
			if (newModel is DbItem newDbItem && m_RulesCollection is DbItemCollection<Model> dbItems)
				newDbItem.DbTable = dbItems.DbTable;
			// The new model goes to the top of the repository list. Active is found by Equals and
			// stays null if the filter hides the item, in which case nothing is validated.
			m_RulesCollection.InsertItem(0, newModel);
			Active = ViewModels.FirstOrDefault(x => x.RepositoryItem.Equals(newModel));
			if (Active != null)
			{
				Active.Validate();
			}
		}

		protected virtual bool CanDuplicate
		{
			get
			{
				return SelectedViewModels.Count == 1;
			}
		}

		protected virtual Model CreateDuplicate(Model originalModel)
		{
			// Duplicate is more complex.  The new model will have had all the same properties, but without the child items
			Model duplicateModel = CreateNew();
			duplicateModel.CopyFrom(originalModel);
			// The key is cleared so the copy is treated as a separate record from the original.
			duplicateModel.Key = null;

			return duplicateModel;
		}

		protected virtual void Duplicate()
		{
			if (!CanDuplicate)
				return;

			var model = Active.RepositoryItem;
			Model newModel = CreateDuplicate(model);
			newModel.IsChanged = true;
			if (newModel is DbItem newDbItem && m_RulesCollection is DbItemCollection<Model> dbItems)
				newDbItem.DbTable = dbItems.DbTable;
			int index = m_RulesCollection.IndexOf(model);
			// Inserting at the original's index puts the copy just before it. For example, an
			// original at 3 leaves the copy at 3 and moves the original to 4.
			m_RulesCollection.InsertItem(index, newModel);
			Active = ViewModels.FirstOrDefault(x => x.RepositoryItem.Equals(newModel));
			Active.Validate();
		}

		protected virtual bool CanDelete
		{
			get
			{
				// Deletion is refused when nothing is selected, or when any selected item has an
				// open details context with unsaved changes.
				if (SelectedViewModels.Count == 0)
					return false;
				foreach (var item in SelectedViewModels)
				{
					var detailsContext = DetailsPane.Find(item.RepositoryItem);
					if ((detailsContext != null) && (detailsContext.ChangeState == EnumChanged.HasChanged))
					{
						return false;
					}
				}
				return true;
			}
		}

		protected virtual void Delete()
		{
			if (!CanDelete)
				return;
			if (!ConfirmDeleteWithUser())
				return;
			// All these will be deleted in the next save.  m_RulesCollection.ReloadItems() has no effect on DeletedItems, so we don't have to worry about being in a state where we cannot undo the deletions.

			// Remove all from last to first
			for (int ixItem = SelectedViewModels.Count - 1; ixItem >= 0; ixItem--)
			{
				ViewModel viewModel = SelectedViewModels[ixItem];
				Delete(viewModel);
			}
			FilteredModels.Refresh();			// Not sure why this is needed, but it solved a crash on Actions screen.
			SelectedViewModels.Clear();			// And this one as well.
			// Select first item (if any)
			Active = ViewModels.FirstOrDefault();
			OnPropertyChanged("RecordStateImage");
			ValidateAllViewModels();
		}

		protected virtual void Delete(ViewModel viewModel)
		{
			// Only flags the model and closes its details context; the item stays in the
			// repository collection until the next save.
			viewModel.IsDeleted = true;
			DetailsPane.Close(viewModel.RepositoryItem);
		}

		// "Top" command
		protected bool CanTop
		{
			get
			{
				// Needs a single selected item that is not already first. With several selected,
				// Active is null, so this is false.
				return (Active != null && SelectedViewModels.Count <= 1 && ViewModels[0] != Active);
			}
		}

		protected void MoveToTop()
		{
			if (!CanTop)
				return;
			Int32 index = ViewModels.IndexOf(Active);
			Int32 newIndex = 0;

			Move(index, newIndex);
		}

		// "Up" command
		protected bool CanUp
		{
			get
			{
				return CanTop;
			}
		}

		protected void MoveUp()
		{
			if (!CanUp)
				return;
			// Example: Active at view index 4 gives newIndex 3, and Move(4, 3) swaps it with its
			// upper neighbour.
			var index = ViewModels.IndexOf(Active);
			var newIndex = index - 1;
			if (newIndex < 0)
			{
				newIndex = 0;
				Move(ViewModels.IndexOf(Active), newIndex);
			}

			ViewModel neighbourElement = ViewModels[newIndex];
			newIndex = ViewModels.IndexOf(neighbourElement);

			Move(ViewModels.IndexOf(Active), newIndex);
		}

		// "Down" command
		protected bool CanDown
		{
			get
			{
				return (Active != null && SelectedViewModels.Count <= 1 && ViewModels[ViewModels.Count - 1] != Active);
			}
		}

		protected void MoveDown()
		{
			if (!CanDown)
				return;

			var index = ViewModels.IndexOf(Active);
			// Example: Active at index 2 of 5 gives newIndex 3, and the item moves one place down.
			var newIndex = index + 1;
			if (newIndex >= ViewModels.Count)
			{
				newIndex = ViewModels.Count - 1;
				Move(ViewModels.IndexOf(Active), newIndex);
			}

			ViewModel neighbourElement = ViewModels[newIndex];
			newIndex = ViewModels.IndexOf(neighbourElement);

			Move(ViewModels.IndexOf(Active), newIndex);
		}

		// "Bottom" command
		protected bool CanBottom
		{
			get
			{
				return CanDown;
			}
		}

		protected void MoveToBottom()
		{
			if (!CanBottom)
				return;
			Int32 index = ViewModels.IndexOf(Active);
			Int32 newIndex = ViewModels.Count - 1;

			Move(index, newIndex);
		}

		#endregion Public protected methods

		#region Overriden virtual methods
		public override bool Validate()
		{
			if (!base.Validate())
			{
				return false;
			}

			// Base validation runs first, then any error on a non-deleted item fails the whole
			// collection.
			if (ViewModels.Where(viewModel => !viewModel.IsDeleted).Any(viewModel => viewModel.Errors.Count != 0))
				return false;

			return true;
		}

		public override void Close()
		{
			if (ChangeState == EnumChanged.HasChanged)
			{
				// Reloading happens only when something changed, discarding unsaved edits before
				// the base close.
				m_RulesCollection.ReloadItems();
			}
			base.Close();
		}

		public override bool Match(object item)
		{
			// Any collection of this model type matches, then any object of the same runtime type
			// as the base Model, and otherwise the base rule decides.
			if (item is IDbItemCollection<Model>)
				return true;
			if ((base.Model != null) && (base.Model.GetType() == item.GetType()))
				return true;
			return base.Match(item);
		}

		public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs args)
		{
			// Selection changes are announced as Active, view-list changes as ChangeState, and
			// per-item changes are forwarded; the return is always true.
			if (sender == SelectedViewModels)
			{
				OnPropertyChanged("Active");
			}
			else if (sender == m_ViewModels)
			{
				OnPropertyChanged("ChangeState");
			}
			else if (sender is ViewModel)
			{
				OnViewModelPropertyChanged(sender, args as PropertyChangedEventArgs);
			}

			else
			{
				base.ReceiveWeakEvent(managerType, sender, args);
			}

			return true;
		}

		#endregion Overriden virtual methods

		#region Data filtering

		protected virtual bool FilterModelPredicate(Model item)
		{
			// Filter out deleted items
			if (item.IsDeleted)
				return false;

			return true;
		}
		#endregion Data filtering

		public ViewModel Active
		{
			get
			{
				// Returns null both when nothing is selected and when several items are selected.
				if (SelectedViewModels.Count == 1)
					return SelectedViewModels[0];
				return null;
			}
			set
			{
				if (value != Active)
				{
					// Null clears the selection, one selected item is replaced in place, and
					// several are cleared before the new one is added. Each path changes
					// SelectedViewModels, which ReceiveWeakEvent turns into an Active
					// notification.
					if (value == null)
					{
						SelectedViewModels.Clear();
					}
					else if (SelectedViewModels.Count == 0)
					{
						SelectedViewModels.Add(value);
					}
					else if (SelectedViewModels.Count == 1)
					{
						SelectedViewModels[0] = value;
					}
					else
					{
						SelectedViewModels.Clear();
						SelectedViewModels.Add(value);
					}
				}
			}
		}

		public override bool IsViewOfRepository
		{
			get
			{
				return true;
			}
		}


		#region Private methods
		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				// Both cases re-announce ChangeState, because it is recomputed from the models on
				// each read.
				case "HasChanged":
					OnPropertyChanged("ChangeState");
					break;
				case "IsDeleted":
					OnPropertyChanged("ChangeState");
					break;
				case "RecordStateImage":
					OnPropertyChanged("RecordStateImage");
					break;
				default:
					break;
			}
		}
		private void UnlockItems()
		{
			// Walks the full collection, deleted items included, releasing only locks held by this
			// editor.
			foreach (var model in m_RulesCollection)
			{
				if (model.LockState == LockStates.LockedByUs)
				{
					model.Unlock();
				}
			}
		}

		private void Move(Int32 oldIndex, Int32 newIndex)
		{
			if (oldIndex != newIndex)
			{
				// View indices are turned into repository indices because the repository list also
				// holds hidden items. For example, view positions 2 and 1 may be repository
				// positions 5 and 3 when deleted items lie between them.
				Int32 reposOldIndex = m_RulesCollection.IndexOf(m_ViewModels[oldIndex].RepositoryItem);
				Int32 reposNewIndex = m_RulesCollection.IndexOf(m_ViewModels[newIndex].RepositoryItem);
				m_RulesCollection.MoveItem(reposOldIndex, reposNewIndex);
				// Selects whatever sits at newIndex in the view list after the repository move.
				Active = m_ViewModels[newIndex];
			}
		}

		/// <summary>
		/// Confirm the delete operation with the user (Yes/No dialog)
		/// </summary>
		/// <returns>true if user confirms</returns>
		private bool ConfirmDeleteWithUser()
		{
			if (this.ConfirmDelete)
			{
				ConfirmationDialogViewModel vm = new ConfirmationDialogViewModel(UIStrings.ConfirmDelete, UIStrings.ConfirmDeleteSelectedItems, UIStrings.Delete, false);
				// Closing the dialog without choosing gives null, which counts as No.
				bool? result = DetailsPane.ModalDialogService.ShowDialog<ConfirmationDialogViewModel>(vm);

				return result.GetValueOrDefault() == true; // If has value and its value is "true"
			}

			// Don't need to ask, as we've already confirmed by right-clicking a specific item on the tree and then selecting "Delete"
			return true;
		}
		#endregion
	}
}
