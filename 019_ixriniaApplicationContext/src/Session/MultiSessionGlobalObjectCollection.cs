/*
 * Gives the rest of the program a single globals collection that follows whichever session is
 * active. Every read and write is forwarded to the current session's own collection. On a session
 * switch it moves its change subscription to the new session's collection and raises Reset. With
 * no active session, every member that touches the wrapped collection throws
 * InvalidOperationException.
 */
using ixrinia.Runtime;
using ixrinia.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace ixrinia.ApplicationContext.Session
{
    public class MultiSessionGlobalObjectCollection : IGlobalObjectCollection, INotifyCollectionChanged
    {
        private ISessionProvider MultiSession { get; }
        private IGlobalObjectCollection m_AggregatedGlobals;

        private IGlobalObjectCollection AggregatedGlobals
        {
            // Throws when there is no current session, or after Dispose has cleared the field.
            get => m_AggregatedGlobals ?? throw new InvalidOperationException();
            set
            {
                // Detaching from the old collection before switching keeps changes in a session
                // that is no longer active from being re-raised here.
                if (m_AggregatedGlobals != null)
                {
                    m_AggregatedGlobals.CollectionChanged -= OnNotifyCollectionChanged;
                }
                m_AggregatedGlobals = value;
                if (m_AggregatedGlobals != null)
                {
                    m_AggregatedGlobals.CollectionChanged += OnNotifyCollectionChanged;
                }
            }
        }

        public MultiSessionGlobalObjectCollection(ISessionProvider multiSession)
        {
            MultiSession = multiSession ?? throw new ArgumentNullException(nameof(multiSession));
            MultiSession.ActiveSessionChanged += OnActiveSessionChanged;
            AggregatedGlobals = multiSession.CurrentSession?.RuntimeEnvironment.Globals;
        }

        private void OnActiveSessionChanged(object o, SessionChangedEventArgs args)
        {
            AggregatedGlobals = args.NewSession?.RuntimeEnvironment.Globals;
            // Reset tells listeners to re-read everything, because the whole content now comes
            // from another session.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public object this[string name] => FindObject(name);

        /// <summary>
        /// Copies the items into a new list, so the returned collection does not see later
        /// additions or removals.
        /// </summary>
        public ReadOnlyCollection<object> Globals =>
            new ReadOnlyCollection<object>(AggregatedGlobals.Globals.ToList());

        /// <summary>
        /// Reports one more than the wrapped collection, for example 4 when the active session
        /// holds three objects.
        /// </summary>
        public int Count => AggregatedGlobals.Count + 1 /*Session*/;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void OnNotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Re-raises the wrapped collection's change with this collection as the sender.
            CollectionChanged?.Invoke(this, args);
        }

        public void Add(object value)
        {
            AggregatedGlobals.Add(value);
        }

        public void Add(object value, bool isSystemObject)
        {
            AggregatedGlobals.Add(value, isSystemObject);
        }

        public object DefaultObject(object previousDefaultObject)
        {
            return AggregatedGlobals.DefaultObject(previousDefaultObject);
        }

        public void Dispose()
        {
            // Clearing the field detaches the change handler through the setter.
            AggregatedGlobals = null;
        }

        public object FindObject(string name)
        {
            return AggregatedGlobals.FindObject(name);
        }

        public void ForEach(Func<object, bool> predicate)
        {
            AggregatedGlobals.ForEach(predicate);
        }

        public void Remove(object value)
        {
            AggregatedGlobals.Remove(value);
        }

        public IEnumerator GetEnumerator()
        {
            return AggregatedGlobals.GetEnumerator();
        }
    }
}
