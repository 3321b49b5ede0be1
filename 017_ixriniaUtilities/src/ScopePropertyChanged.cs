using System;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Raises PropertyChanged for the named properties of an object when the scope ends, so
    /// listeners read them once, after every change made inside the scope.
    /// </summary>
    public sealed class ScopePropertyChanged : IDisposable
    {
        private readonly ObservableObject m_Owner;
        private readonly string[] m_PropertyNames;

        public ScopePropertyChanged(ObservableObject owner, params string[] propertyNames)
        {
            m_Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            m_PropertyNames = propertyNames ?? new string[0];
        }

        public void Dispose()
        {
            foreach (var propertyName in m_PropertyNames)
            {
                m_Owner.RaisePropertyChanged(propertyName);
            }
        }
    }

    /// <summary>
    /// Raises PropertyChanged with an empty name (every property changed) when the scope ends.
    /// </summary>
    public sealed class ScopeEverythingChanged : IDisposable
    {
        private readonly ObservableObject m_Owner;

        public ScopeEverythingChanged(ObservableObject owner)
        {
            m_Owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        public void Dispose()
        {
            m_Owner.RaisePropertyChanged(string.Empty);
        }
    }
}
