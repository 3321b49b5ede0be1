/*
 * Base for database items that raise PropertyChanged. It wraps the base flags IsChanged, IsDeleted
 * and LockState so they notify. The SetProperty overloads store a new value only when it differs.
 * Each one ends in the same virtual overload, which runs optional callbacks and then raises
 * events. OnPropertyChanged is the single point where events go out, and it can be suppressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ixrinia.Utilities;

namespace ixrinia.Repository;

public abstract class ObservableDbItem : DbItem, INotifyPropertyChanged
{
    protected ObservableDbItem()
    {
    }

    protected ObservableDbItem(DbTable table) : base(table)
    {
    }

    public override bool IsChanged
    {
        get => base.IsChanged;
        set
        {
            // The event is raised only if base.IsChanged differs after the set, so a base setter
            // that keeps the old value raises nothing.
            var oldvalue = base.IsChanged;
            base.IsChanged = value;
            if (oldvalue != base.IsChanged)
            {
                OnPropertyChanged(nameof(IsChanged));
            }
        }
    }

    public override bool IsDeleted
    {
        get => base.IsDeleted;

        set
        {
            if (base.IsDeleted != value)
            {
                base.IsDeleted = value;

                OnPropertyChanged(nameof(IsDeleted));
            }
        }
    }

    public override LockStates LockState
    {
        get => base.LockState;

        set
        {
            if (base.LockState != value)
            {
                base.LockState = value;

                OnPropertyChanged(nameof(LockState));
            }
        }
    }

    protected virtual bool SetProperty<TPropertyType>(ref TPropertyType backingStore, TPropertyType value, Action onChanged, Action<TPropertyType> onChanging, string propertyName,
        params string[] additionalProperties)
    {
        // Equal values return false at once, with no callbacks and no events.
        if (EqualityComparer<TPropertyType>.Default.Equals(backingStore, value))
        {
            return false;
        }

        // onChanging receives the new value while the backing field still holds the old one.
        // onChanged runs after the store but before any event.
        onChanging?.Invoke(value);

        backingStore = value;

        onChanged?.Invoke();

        OnPropertyChanged(propertyName);

        // Each extra name gets its own event, after the main property's event.
        additionalProperties?.ForEach(OnPropertyChanged);

        return true;
    }

    protected bool SetProperty<TPropertyType>(ref TPropertyType backingStore, TPropertyType value, Action onChanged, string propertyName,
        params string[] additionalProperties)
    {
        return SetProperty(ref backingStore, value, onChanged, null, propertyName, additionalProperties);
    }

    protected bool SetProperty<TPropertyType>(ref TPropertyType backingStore, TPropertyType value, string propertyName, params string[] additionalProperties)
    {
        return SetProperty(ref backingStore, value, null, propertyName, additionalProperties);
    }

    protected virtual bool SetPropertyAndIsChanged<TPropertyType>(ref TPropertyType backingStore, TPropertyType value, [CallerMemberName] string propertyName = null)
    {
        // CallerMemberName supplies the calling property's name. Setting IsChanged to true raises
        // its own event only if it was false.
        return SetProperty(ref backingStore, value, () => IsChanged = true, propertyName);
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
        if (BlockPropertyChanged)
        {
            return;
        }

        // Reading the delegate into a local means the null check and the call use the same handler
        // list.
        PropertyChangedEventHandler? handler = PropertyChanged;
        if (handler != null)
        {
            PropertyChangedEventArgs args = new(propertyName);

            handler(this, args);
        }
    }

    private bool BlockPropertyChanged { get; set; }

    /// <summary>
    /// Conditional("DEBUG") removes calls to this method from non-DEBUG builds. An unknown name
    /// throws only when ThrowOnInvalidPropertyName returns true.
    /// </summary>
    [Conditional("DEBUG")]
    [DebuggerStepThrough]
    protected void VerifyPropertyName(string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            return;
        }

        if (TypeDescriptor.GetProperties(this)[propertyName] == null)
        {
            string msg = "Invalid property name: " + propertyName;

            if (ThrowOnInvalidPropertyName)
            {
                throw new ArgumentException(msg);
            }
        }
    }

    protected virtual bool ThrowOnInvalidPropertyName => false;

    public event PropertyChangedEventHandler? PropertyChanged;
}
