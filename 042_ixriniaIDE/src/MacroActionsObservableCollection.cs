using System;
using System.ComponentModel;
using System.Collections.Specialized;
using ixrinia.Runtime;
using ixrinia.Utilities;
using Action = ixrinia.Runtime.Action;

namespace ixrinia.IDE {
	// manage conversion between collection of macro actions and collection of macro action view models
	public class MacroActionsObservableCollection : MvvmObservableCollection<Action, MacroActionViewModel> {
		private Macro Macro { get; set; }

		/// <summary>
		/// The trailing row wraps an empty action, shows "*" and is never numbered.
		/// </summary>
		private void AddSpecialLastAction() {
			SpecialLastAction = new MacroActionViewModel(new Action(null, string.Empty, string.Empty, string.Empty)) {
				LineNumberText = "*"
			};
			ResetLineNumbers();
			SpecialLastAction.PropertyChanged += OnSpecialLastActionPropertyChanged;
			ViewModels.Add(SpecialLastAction);
		}

		/// <summary>
		/// Rows before startFromLine keep their numbers; with rows A, B, C and start 1, B becomes
		/// "2" and C "3".
		/// </summary>
		private void ResetLineNumbers(int startFromLine = 0) {
			int id = 0;
			foreach (var actionViewModel in ViewModels) {
				if (id >= startFromLine) {
					// The counter still advances past the special row, which stays last.
					if (actionViewModel == SpecialLastAction) { continue; }
					actionViewModel.LineNumberText = (id + 1).ToString();
				}
				id += 1;
			}
		}

		private void OnSpecialLastActionPropertyChanged(object sender, PropertyChangedEventArgs e) {
			// only trigger event if they actually modified
			SpecialLastAction.PropertyChanged -= OnSpecialLastActionPropertyChanged;
			ModifiedSpecialLastAction?.Invoke(SpecialLastAction);
			// Adds a fresh blank row so there is always one to edit.
			AddSpecialLastAction();
		}

		private void OnActionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			switch (e.Action) {
				case NotifyCollectionChangedAction.Add:
					ResetLineNumbers(e.NewStartingIndex);
					return;
			}
			ResetLineNumbers();
		}

		public MacroActionViewModel SpecialLastAction { get; private set; }

		internal event ModifiedSpecialLastActionHandler ModifiedSpecialLastAction;

		public MacroActionsObservableCollection(Macro macro)
			: base(macro.Actions, action => new MacroActionViewModel(action)) {
			Macro = macro;
			AddSpecialLastAction();
			ViewModels.CollectionChanged += OnActionsCollectionChanged;
		}

		protected override void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
			/* The special last action is already in the view, so its addition to the source is not passed on. */
			if  (args.Action != NotifyCollectionChangedAction.Add || SpecialLastAction.Action != args.NewItems[0]) {
				base.OnSourceCollectionChanged(sender, args);
			}

			/* Make sure view includes "new action" option. */
			if (args.Action == NotifyCollectionChangedAction.Reset && !ViewModels.Contains(SpecialLastAction)) {
				AddSpecialLastAction();
			}
		}
	}
}
