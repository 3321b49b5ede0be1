/*
 * Edits one recorded field change in the transaction recorder tree by wrapping a TransactionChange
 * model and exposing its properties for binding. Each setter writes through to the model via
 * SetProperty and passes along the callback supplied by the owning path view model. Some setters
 * also name derived properties, such as ToolTip and Description, for notification. Validation adds
 * a field-name check on top of the model's own validation run by the base class. The parent path's
 * Changes list decides whether the item can move up or down.
 */
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Repository;
using System;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
    [DebuggerDisplay("TransactionChangeViewModel({Name}, Value=\"{Value}\")")]
    public class TransactionChangeViewModel : TransactionItemViewModelBase
    {
        /// <summary>
        /// Callback from the constructor, handed to every writable property's SetProperty call.
        /// </summary>
        Action OnChanged { get; }

        public string Name
        {
            get { return Change.Name; }
            set { SetProperty(Change, x => x.Name, value, OnChanged); }
        }

        public TransactionChange.ChangeTypes Type
        {
            get { return Change.Type; }
            // Type selects the ToolTip text, so ToolTip is passed as an extra property to notify.
            set { SetProperty(Change, x => x.Type, value, OnChanged, "ToolTip"); }
        }

        public int FieldID 
        {
            get { return Change.FieldID; }
            set { SetProperty(Change, x => x.FieldID, value, OnChanged); }
        }

        public int Row 
        {
            get { return Change.Row; }
            set { SetProperty(Change, x => x.Row, value, OnChanged); }
        }
        
        public int Column 
        {
            get { return Change.Column; }
            set { SetProperty(Change, x => x.Column, value, OnChanged); }
        }

        public ControlType ControlType 
        {
            get { return Change.ControlType; }
            set { SetProperty(Change, x => x.ControlType, value, OnChanged); }
        }
        
        public short DataFormat
        {
            get { return Change.DataFormat; }
            set { SetProperty(Change, x => x.DataFormat, value, OnChanged); }
        }
        
        public int Length 
        {
            get { return Change.Length; }
            set { SetProperty(Change, x => x.Length, value, OnChanged); }
        }

        /// <summary>
        /// Fcw and Ffw have no setter here, so they cannot be edited through this view model.
        /// </summary>
        public FieldControlWord Fcw 
        {
            get { return Change.Fcw; }
        }

        public FieldFormatWord Ffw 
        {
            get { return Change.Ffw; }
        }

        public bool MandatoryEnter 
        {
            get { return Change.MandatoryEnter; }
            set { SetProperty(Change, x => x.MandatoryEnter, value, OnChanged); }
        }

        public bool Password
        {
            get { return Change.Password; }
            // Password changes how Value is shown, so Description is notified as well.
            set { SetProperty(Change, x => x.Password, value, OnChanged, "Description"); }
        }

        public int RecordNumber
        {
            get { return Change.RecordNumber; }
            set { SetProperty(Change, x => x.RecordNumber, value, OnChanged); }
        }

        public bool UpperCase
        {
            get { return Change.UpperCase; }
            set { SetProperty(Change, x => x.UpperCase, value, OnChanged); }
        }

        /// <summary>
        /// Example: Name "CUSTNO" and Value "42" give "CUSTNO - 42", while a blank or whitespace
        /// name gives "\"42\"". Value is already masked when Password is set.
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return $"\"{Value}\"";
                return $"{Name} - {Value}";
            }
        }

        public string Value
        {
            // With Password set, the text is replaced by one asterisk per character, so "abc"
            // shows as "***". The setter still writes the raw text to the model.
            get => Change.Password ? new string('*', Change.Value.Length) : Change.Value;
            set { SetProperty(Change, x => x.Value, value, OnChanged, "Description"); }
        }

        public TransactionPathViewModel ParentPath { get; }
        public TransactionChange Change { get { return (TransactionChange)Model; } }

        public override string ToolTip
        {
            get
            {
                if (FirstError != null)
                    return FirstError;
                switch (Change.Type)
                {
                    case TransactionChange.ChangeTypes.Literal: return Resources.UIStrings.TransactionLiteral;
                    case TransactionChange.ChangeTypes.Input: return Resources.UIStrings.TransactionInput;
                    case TransactionChange.ChangeTypes.Output: return Resources.UIStrings.TransactionOutput;
                    default: return Resources.UIStrings.Unknown;
                }
            }
        }

        /// <summary>
        /// Returning the owning path lets the base class's ExpandParents walk up from a change to
        /// its path and beyond.
        /// </summary>
        public override TransactionItemViewModelBase Parent { get { return ParentPath; } }
        /// <summary>
        /// Compares by reference against the ends of the parent's Changes. On an empty list
        /// FirstOrDefault and LastOrDefault yield null, so both properties report true.
        /// </summary>
        public bool CanMoveUp => ParentPath.Changes.FirstOrDefault() != this;
        public bool CanMoveDown => ParentPath.Changes.LastOrDefault() != this;

        public TransactionChangeViewModel(TransactionPathViewModel parentPath, TransactionChange change, Action onChanged)
            : base(change)
        {
            ParentPath = parentPath;
            OnChanged = onChanged;
        }

        protected override void InnerValidate(System.Collections.Generic.IDictionary<string, string> errors)
        {
            // Check for invalid characters if the field has a name
            bool ValidateName(string name)
            {
                // Letters and underscores are allowed anywhere, and digits only after the first
                // character. For example, "A1_x" passes, while "1A" and "A-B" fail. Spaces fail
                // too, so " A" is rejected.
                for (int i = 0; i < name.Length; ++i)
                {
                    var c = name[i];
                    if (!char.IsLetter(c) && c != '_')
                    {
                        if (!char.IsDigit(c) || i <= 0)
                            return false;
                    }
                }

                return true;
            }

            base.InnerValidate(errors);

            // A blank name is accepted only on literal changes; every other type needs a name that
            // passes ValidateName.
            if (string.IsNullOrWhiteSpace(Name))
            {
                if (Type != TransactionChange.ChangeTypes.Literal)
                    errors[nameof(Name)] = Resources.TransactionRecorderStrings.INVALIDFIELDNAME;
            }
            else if (!ValidateName(Name))
                errors[nameof(Name)] = Resources.TransactionRecorderStrings.INVALIDFIELDNAME;
        }

        /// <summary>
        /// Raises the same Description notification that the Password and Value setters request,
        /// for changes raised by name rather than through those setters.
        /// </summary>
        internal override void InternalTriggerPropertyChanged(string propertyName)
        {
            base.InternalTriggerPropertyChanged(propertyName);
            if (propertyName == nameof(Password) || propertyName == nameof(Value))
                OnPropertyChanged("Description");
        }
    }
}
