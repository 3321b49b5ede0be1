using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Base class for objects that notify listeners of property changes.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/>; an empty name means every property changed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Lets the notification scopes (<see cref="ScopePropertyChanged"/>) raise the event.
        /// </summary>
        internal void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>
        /// Stores the value when it differs from the backing field, then raises the property and
        /// each additional name. Returns false when the value was equal and nothing happened.
        /// </summary>
        protected virtual bool SetProperty<TValue>(ref TValue backingStore, TValue value, [CallerMemberName] string propertyName = null, params string[] additionalProperties)
        {
            return SetProperty(ref backingStore, value, null, propertyName, additionalProperties);
        }

        /// <summary>
        /// As the other overload; onChanged runs after the value is stored and before the events.
        /// </summary>
        protected virtual bool SetProperty<TValue>(ref TValue backingStore, TValue value, Action onChanged, [CallerMemberName] string propertyName = null, params string[] additionalProperties)
        {
            if (EqualityComparer<TValue>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            if (additionalProperties != null)
            {
                foreach (var name in additionalProperties)
                {
                    OnPropertyChanged(name);
                }
            }

            return true;
        }

        /// <summary>
        /// Sets a property of <paramref name="model"/> named by the expression when its value
        /// differs, then raises that property and each of <paramref name="propertyNames"/>.
        /// </summary>
        protected virtual bool SetProperty<TModel, TValue>(TModel model, Expression<Func<TModel, TValue>> propertyExpression, TValue value, Action onChanged, params string[] propertyNames)
            where TModel : class
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var member = (propertyExpression.Body as MemberExpression)
                ?? (propertyExpression.Body as UnaryExpression)?.Operand as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property or field of the model.", nameof(propertyExpression));
            }

            var current = propertyExpression.Compile()(model);
            if (EqualityComparer<TValue>.Default.Equals(current, value))
            {
                return false;
            }

            switch (member.Member)
            {
                case PropertyInfo property:
                    property.SetValue(model, value, null);
                    break;
                case FieldInfo field:
                    field.SetValue(model, value);
                    break;
            }

            onChanged?.Invoke();
            OnPropertyChanged(member.Member.Name);
            if (propertyNames != null)
            {
                foreach (var name in propertyNames)
                {
                    OnPropertyChanged(name);
                }
            }

            return true;
        }
    }
}
