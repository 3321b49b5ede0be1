/*
 * Shared base for transaction recorder tree items, holding the wrapped model, expand, select and
 * playback state, and a per-item error map. Validate clears the map and lets InnerValidate fill
 * it. The base copies errors from the model when the model is itself an IDataValidator, and
 * subclasses add their own. Validate then raises ValidationOccurred and refreshes FirstError,
 * ToolTip and TypeIcon. Selecting an item expands every ancestor reached through Parent, and
 * deselecting it clears its playing state. TypeIcon maps the concrete item type, the play state
 * and the error state to an image resource name.
 */
using ixrinia.Designer;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
    public abstract class TransactionItemViewModelBase : ObservableObject, IDataValidator
    {
        private bool m_IsExpanded;
        private bool m_IsSelected;
        private bool m_IsPlaying;
        /// <summary>
        /// Created lazily by Errors on first access, then reused and cleared on each validation.
        /// </summary>
        private Dictionary<string, string> m_Errors;

        /// <summary>
        /// Set only when the model implements IDataValidator. Otherwise it is null, and
        /// InnerValidate adds nothing from the model.
        /// </summary>
        IDataValidator InnerValidator { get; }
        public abstract string ToolTip { get; }

        public virtual bool IsExpanded
        {
            get => m_IsExpanded;
            set => SetProperty(ref m_IsExpanded, value);
        }

        public bool IsSelected
        {
            get => m_IsSelected;
            set
            {
                if (SetProperty(ref m_IsSelected, value))
                {
                    if (value)
                        ExpandParents();
                    else
                        IsPlaying = false;
                }
            }
        }

        public bool IsPlaying
        {
            get => m_IsPlaying;
            // Play state swaps the icon, so TypeIcon is notified along with IsPlaying.
            set => SetProperty(ref m_IsPlaying, value, "TypeIcon");
        }

        public object Model { get; }

        /// <summary>
        /// Null when there are no errors. Otherwise it is whichever value the dictionary enumerates
        /// first, and Dictionary does not promise insertion order.
        /// </summary>
        public string FirstError => Errors?.Any() == true ? Errors.Values.FirstOrDefault() : null;
        /// <summary>
        /// Each read runs a full validation, which clears and refills Errors and raises its events.
        /// </summary>
        public virtual bool IsValid => Validate();
        public virtual TransactionItemViewModelBase Parent { get; }

        public virtual ImageSource TypeIcon
        {
            get
            {
                string resource = null;
                // A playing item shows the next-action icon, skipping both the type lookup and the
                // error override below.
                if (IsPlaying)
                    resource = "lookShowNextActionImage";
                else
                {
                    // The checks run in order, so a type deriving from an earlier-listed class
                    // would get that earlier icon.
                    if (this is TransactionViewModel)
                        resource = "lookTransactionImage";
                    else if (this is TransactionConnectViewModel)
                        resource = "lookConnectImage";
                    else if (this is TransactionDisconnectViewModel)
                        resource = "lookDisconnectImage";
                    else if (this is TransactionAidKeyViewModel)
                        resource = "lookFunctionKeyImage";
                    else if (this is TransactionStepViewModel step)
                    {
                        resource = "lookTransactionStepImage";
                        if (step.Step.ExceptionStep)
                            resource = "lookTransactionStepExceptionImage";
                    }
                    else if (this is TransactionPathViewModel)
                        resource = "lookTransactionPathImage";
                    else if (this is TransactionChangeViewModel change)
                    {
                        if (change?.Change != null)
                        {
                            switch (change.Change.Type)
                            {
                                case ixrinia.Repository.TransactionChange.ChangeTypes.Literal:
                                    resource = "lookLiteralImage";
                                    break;
                                case ixrinia.Repository.TransactionChange.ChangeTypes.Input:
                                    resource = "lookInputImage";
                                    break;
                                case ixrinia.Repository.TransactionChange.ChangeTypes.Output:
                                    resource = "lookOutputImage";
                                    break;
                                default:
                                    resource = "lookUnknownImage";
                                    break;
                            }
                        }
                    }

                    // Any error overrides the type icon; for example, an input change with a bad
                    // name shows the error image.
                    if (!string.IsNullOrEmpty(FirstError))
                        resource = "lookErrorImage";
                    // With no error, a type matching none of the checks, or a change item whose
                    // model is null, gets no image at all.
                    if (resource == null)
                        return null;
                }

                return ResourceHelper.LoadImage(resource, "lookUnknownImage");
            }
        }

        public IDictionary<string, string> Errors { get => m_Errors ?? (m_Errors = new Dictionary<string, string>()); }

        protected TransactionItemViewModelBase(object model)
        {
            Model = model;
            InnerValidator = model as IDataValidator;
        }

        /// <summary>
        /// The finally block makes the notifications fire even if InnerValidate throws, so bindings
        /// refresh before the exception propagates.
        /// </summary>
        public virtual bool Validate()
        {
            try
            {
                Errors.Clear();
                InnerValidate(Errors);
                return !Errors.Any();
            }
            finally
            {
                OnValidationOccurred();
                OnPropertyChanged("FirstError");
                OnPropertyChanged("ToolTip");
                OnPropertyChanged("TypeIcon");
            }
        }

        /// <summary>
        /// Sets args.Error only when validation fails, args targets this item's own model, and an
        /// error exists under the requested property name. In every other case args is left
        /// unchanged.
        /// </summary>
        public virtual void Validate(ValidateEventArgs args)
        {
            if (!Validate() && Model == args.Instance && Errors.TryGetValue(args.PropertyName, out var error))
                args.Error = error;
        }

        public event EventHandler<Utilities.ValidationArgs> ValidationOccurred;

        /// <summary>
        /// Errors are assigned by key rather than added, so a later write for the same property
        /// replaces an earlier one.
        /// </summary>
        protected virtual void InnerValidate(IDictionary<string, string> errors)
        {
            if (InnerValidator != null && !InnerValidator.Validate())
            {
                foreach (var error in InnerValidator.Errors)
                    errors[error.Key] = error.Value;
            }
        }

        protected virtual void OnValidationOccurred()
        {
            ValidationOccurred?.Invoke(this, new Utilities.ValidationArgs(Errors));
        }

        /// <summary>
        /// Walks Parent links upward, expanding each ancestor, and stops at the first null parent.
        /// </summary>
        void ExpandParents()
        {
            var parent = Parent;
            while (parent != null)
            {
                parent.IsExpanded = true;
                parent = parent.Parent;
            }
        }

        /// <summary>
        /// Lets code in the same assembly raise a change notification by name; overrides can add
        /// dependent notifications.
        /// </summary>
        internal virtual void InternalTriggerPropertyChanged(string propertyName)
            => OnPropertyChanged(propertyName);
    }
}
