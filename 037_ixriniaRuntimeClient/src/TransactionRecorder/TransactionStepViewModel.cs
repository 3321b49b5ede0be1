/*
 * Wraps a TransactionStep as a tree node and keeps one TransactionPathViewModel per entry of
 * Step.Paths through a mirroring collection. Adding or removing a path changes the step first,
 * then resets the mirror so the child view models are rebuilt. Validity and validation combine the
 * step's own checks, including its Form name against the repository's screen IDs, with those of
 * every path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using ixrinia.Designer;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using System.Xml.Linq;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
	[DebuggerDisplay("TransactionStepViewModel({Name})")]
	public class TransactionStepViewModel : TransactionItemViewModelBase
	{
		private IRepository Repository { get; }
		private Action OnChanged { get; }

		#region Constructor
		public TransactionStepViewModel(TransactionViewModel parentTransaction, TransactionStep step, IRepository repository, Action onChanged)
			: base(step)
		{
			Repository = repository;
			OnChanged = onChanged;
			ParentTransaction = parentTransaction;
			// Each path view model gets this step as parent and the same change callback; Step
			// already works here because base(step) has set Model.
			InternalPaths = new MvvmObservableCollection<TransactionPath, TransactionPathViewModel>(Step.Paths, item => new TransactionPathViewModel(this, item, OnChanged));
		}
		#endregion

		#region ParentTransaction
		public TransactionViewModel ParentTransaction { get; }
		#endregion

		#region Step
		public TransactionStep Step => (TransactionStep)Model;
		#endregion

		#region Name
		public string Name => Step.Name;
		#endregion

		#region IsExpanded
		public override bool IsExpanded
		{
			get
			{
				return base.IsExpanded;
			}
			set
			{
				// Opening a step that has exactly one path also opens that path.
				if (value && Paths.Count == 1)
					Paths[0].IsExpanded = true;
				base.IsExpanded = value;
			}
		}
		#endregion

		#region IsValid
		/// <summary>
		/// The step is invalid if any path is invalid; with no paths only its own state counts.
		/// </summary>
		public override bool IsValid => base.IsValid && Paths.All(path => path.IsValid);
		#endregion

		#region ToolTip
		public override string ToolTip => FirstError ?? UIStrings.TransactionStep;
		#endregion

		#region Parent
		public override TransactionItemViewModelBase Parent => ParentTransaction;
		#endregion

		#region CanMoveUp
		/// <summary>
		/// Compared by reference; if Steps is empty, FirstOrDefault returns null and the result is
		/// true.
		/// </summary>
		public bool CanMoveUp => !ReferenceEquals(ParentTransaction.Steps.FirstOrDefault(), this);
		#endregion

		#region CanMoveDown
		public bool CanMoveDown => !ReferenceEquals(ParentTransaction.Steps.LastOrDefault(), this);
		#endregion

		#region Paths
		public ReadOnlyObservableCollection<TransactionPathViewModel> Paths => InternalPaths;
		private MvvmObservableCollection<TransactionPath, TransactionPathViewModel> InternalPaths { get; }
		#endregion

		#region AddPath
		public TransactionPathViewModel AddPath()
		{
			var path = Step.AddPath();
			InternalPaths.Reset();
			// After Reset the view models follow Step.Paths order, so the new path's index in the
			// model list locates its view model.
			return InternalPaths[Step.Paths.IndexOf(path)];
		}
		public TransactionPathViewModel AddPath(XElement contentElement)
		{
			var path = Step.AddPath(new TransactionPath(Step, contentElement));
			InternalPaths.Reset();
			return InternalPaths[Step.Paths.IndexOf(path)];
		}
		#endregion

		#region RemovePath
		public void RemovePath(TransactionPathViewModel path)
		{
			Step.RemovePath(path.Path);
			// The owning transaction is flagged as changed before the path list is rebuilt.
			ParentTransaction.Transaction.IsChanged = true;
			InternalPaths.Reset();
		}
		#endregion

		#region Validate
		public override bool Validate()
		{
			// path.Validate() comes first in the expression so every path is validated even after
			// an earlier one fails.
			var success = Paths.Aggregate(true, (val, path) => path.Validate() && val);
			return base.Validate() && success;
		}
		public override void Validate(ValidateEventArgs args)
		{
			// Paths report into the same args before the step's own validation.
			Paths.ForEach(path => path.Validate(args));
			base.Validate(args);
		}
		#endregion

		protected override void InnerValidate(IDictionary<string, string> errors)
		{
			base.InnerValidate(errors);

			// Check Form
			if (!string.IsNullOrEmpty(Step.Form) && Repository.ScreenIDs.All(id => id.Name != Step.Form))
				errors["Form"] = UIStrings.UnknownStepFormName;
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			// TypeIcon depends on ExceptionStep, so its change is announced too.
			if (propertyName == nameof(TransactionStep.ExceptionStep))
				OnPropertyChanged(nameof(TransactionStepViewModel.TypeIcon));
		}
	}
}
