/*
 * Wraps a TransactionPath model for the recorder's tree and editors. Its name, AID key and next
 * step are exposed with change notification through SetProperty and the onChanged callback, and a
 * live collection of change view models is built from Path.Changes. Items merges those changes
 * with an extra AID-key node when a key is set, and it is re-announced whenever the change
 * collection changes. Validation goes down into every change and up to the parent step, comparing
 * sibling paths for duplicate names and duplicate key-plus-input data, and searching the
 * transaction for the named next step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

using ixrinia.Designer;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.TransactionRecorder {
    public class TransactionPathViewModel : TransactionItemViewModelBase {
        /// <summary>
        /// Callback given by the owner and handed to every change view model; setters pass it to
        /// SetProperty, so edits to this path and to its changes reach the same notification.
        /// </summary>
        private Action OnChanged { get; }

        public string Name {
            get { return Path.Name; }
            set { SetProperty(Path, x => x.Name, value, OnChanged); }
        }

        public string AidKey {
            get { return Path.AidKey; }
            // ToolTip is raised as well, since its text comes from FirstError and the AID key is
            // one of the values checked in InnerValidate.
            set { SetProperty(Path, x => x.AidKey, value, OnChanged, nameof(ToolTip)); }
        }

        /// <summary>
        /// Read-only here; validation reads it to decide whether the key, next-step and
        /// duplicate-data checks run.
        /// </summary>
        public string HostCursor {
            get { return Path.HostCursor; }
        }

        public string NextStep {
            get { return Path.NextStep; }
            set { SetProperty(Path, x => x.NextStep, value, OnChanged); }
        }

        public override bool IsValid {
            // Valid only when the path's own checks pass and every change is valid; with no
            // changes the All call is true and only base counts.
            get { return base.IsValid && Changes.All(change => change.IsValid); }
        }

        public override string ToolTip {
            get { return FirstError ?? UIStrings.TransactionPath; }
        }

        public override TransactionItemViewModelBase Parent {
            get { return ParentStep; }
        }

        /// <summary>
        /// Tree children: the changes in order, then, only when AidKey is not blank, a
        /// TransactionAidKeyViewModel appended last. A new aid-key node is built on every read.
        /// </summary>
        public IEnumerable<TransactionItemViewModelBase> Items {
            get {
                if(String.IsNullOrWhiteSpace(Path.AidKey)) {
                    return Changes;
                }
                return Changes.Append<TransactionItemViewModelBase>(new TransactionAidKeyViewModel(Path));
            }
        }

        public ReadOnlyObservableCollection<TransactionChangeViewModel> Changes {
            get { return InternalChanges; }
        }
        /// <summary>
        /// Mirrors Path.Changes, creating a TransactionChangeViewModel for each model change;
        /// Changes exposes it read-only.
        /// </summary>
        private MvvmObservableCollection<TransactionChange, TransactionChangeViewModel> InternalChanges { get; }

        public TransactionStepViewModel ParentStep { get; }

        public TransactionPath Path {
            get { return (TransactionPath)Model; }
        }

        public bool CanMoveUp {
            // False for the first sibling in ParentStep.Paths; CanMoveDown does the same for the
            // last, so a lone path can move neither way.
            get { return ParentStep.Paths.FirstOrDefault() != this; }
        }

        public bool CanMoveDown {
            get { return ParentStep.Paths.LastOrDefault() != this; }
        }

        public TransactionPathViewModel(TransactionStepViewModel parentStep, TransactionPath path, Action onChanged) : base(path) {
            ParentStep = parentStep;
            OnChanged = onChanged;
            InternalChanges = new MvvmObservableCollection<TransactionChange, TransactionChangeViewModel>(Path.Changes, (item) => new TransactionChangeViewModel(this, item, OnChanged));
            INotifyCollectionChanged changesCollectionChanged = Changes;
            // The handler is wrapped and given a callback that removes it from CollectionChanged,
            // so the wrapper can detach itself; any add, remove or reset of changes then refreshes
            // Items.
            changesCollectionChanged.CollectionChanged += WeakEventHandler.Wrap<NotifyCollectionChangedEventHandler>(OnCollectionChanged, eventHandler => changesCollectionChanged.CollectionChanged -= eventHandler);
        }

        public TransactionChangeViewModel AddChange() {
            return new TransactionChangeViewModel(this, Path.AddChange(), OnChanged);
        }

        public TransactionChangeViewModel AddChange(XElement changeElement) {
            return new TransactionChangeViewModel(this, Path.AddChange(changeElement), OnChanged);
        }

        public TransactionChangeViewModel FindChange(int fieldID) {
            // Finds the model change in Path by field ID, then returns the view model whose Change
            // is that same object, or null when none wraps it.
            return Changes.FirstOrDefault(change => change.Change == Path.FindChange(fieldID));
        }

        public TransactionChangeViewModel FindChange(int row, int column) {
            return Changes.FirstOrDefault(change => change.Change == Path.FindChange(row, column));
        }

        protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
            // Items is built from Changes, so any change to that collection means the tree
            // children may differ.
            OnPropertyChanged(nameof(Items));
        }

        public void RemoveChange(TransactionChangeViewModel change) {
            Path.RemoveChange(change.Change);
            // The transaction is flagged as changed directly, and InternalChanges is reset so the
            // view models are rebuilt from Path.Changes without the removed one.
            ParentStep.ParentTransaction.Transaction.IsChanged = true;
            InternalChanges.Reset();
        }

        public override bool Validate() {
            var childrenAreValid = Changes.Aggregate(true, (val, change) => {
                // The non-short-circuit & makes every change run Validate even after one fails, so
                // all errors get recorded; children are checked before base.
                return change.Validate() & val;
                });
            return base.Validate() && childrenAreValid;
        }

        public override void Validate(ValidateEventArgs args) {
            // Children are validated before the path itself, with the same args.
            Changes.ForEach(change => change.Validate(args));
            base.Validate(args);
        }

        protected override void InnerValidate(IDictionary<string, string> errors) {
            base.InnerValidate(errors);
            // A blank name gets only the invalid-name error; otherwise any other sibling with
            // exactly the same name sets the duplicate-name error.
            if(String.IsNullOrWhiteSpace(Name)) {
                errors[nameof(Name)] = TransactionRecorderStrings.INVALIDPATHNAME;
            }
            else {
                foreach(TransactionPathViewModel path in ParentStep.Paths) {
                    if(!ReferenceEquals(this, path)) {
                        if(Name == path.Name) {
                            errors[nameof(Name)] = TransactionRecorderStrings.DUPPATHNAME;
                        }
                    }
                }
            }
            // A path with no AID key, host cursor or next step skips the key, next-step and
            // duplicate-data checks.
            if(String.IsNullOrWhiteSpace(AidKey) && String.IsNullOrWhiteSpace(HostCursor) && String.IsNullOrWhiteSpace(NextStep)) return;
            // The literal "Auto Advance" is accepted as a key; any other text must map to a
            // virtual key, so an unknown name such as "Enterr" fails.
            if(AidKey != "Auto Advance" && VirtualKeyDescriptions.GetKeyCode(AidKey) == VirtualKey.NONE) {
                errors[nameof(AidKey)] = TransactionRecorderStrings.INVALIDPATHKEY;
            }
            if(!String.IsNullOrWhiteSpace(NextStep)) {
                var transaction = ParentStep.ParentTransaction.Transaction;
                // The named next step must exist in the parent transaction; a blank NextStep is
                // not checked.
                var nextStep = transaction.FindStep(NextStep);
                if(nextStep == null) {
                    errors[nameof(NextStep)] = TransactionRecorderStrings.INVALIDPATHNEXTSTEP;
                }
            }
            // Only paths that come before this one are compared, so of two duplicate paths only
            // the later one is flagged.
            foreach(var path in ParentStep.Paths) {
                if(ReferenceEquals(this, path)) {
                    break;
                }
                // Same key means duplicate unless some input differs. Each change here is matched
                // in the other path by row and column, then by field ID; only when both are Input
                // changes with different values does the data differ. Example: both paths use
                // Enter, this one sets field 5 to A and the earlier one sets field 5 to B, so they
                // differ; if the earlier path has no change for field 5, that change does not
                // count as a difference.
                if(AidKey == path.AidKey) {
                    bool sameData = true;

                    foreach(var change in Changes) {
                        TransactionChange thisChange = path.Path.FindChange(change.Row, change.Column);
                        if(thisChange == null) thisChange = path.Path.FindChange(change.FieldID);
                        if(thisChange != null
                        && change.Type == TransactionChange.ChangeTypes.Input
                        && thisChange.Type == TransactionChange.ChangeTypes.Input
                        && change.Value != thisChange.Value) {
                            sameData = false;
                            break;
                        }
                    }

                    if(sameData) {
                        // The duplicate-data error is stored under the Name key, and the scan
                        // stops at the first match.
                        Errors[nameof(Name)] = TransactionRecorderStrings.DUPPATHDATA;
                        break;
                    }
                }
            }
        }
    }

}
