/*
 * Event argument types. One carries the collection item whose property changed together with the
 * property name. Another carries an event name, a runnable name and optional state, and a preview
 * subtype adds a Cancelled flag that handlers can set for the raiser to read.
 */
using System;
using System.ComponentModel;

namespace ixrinia.Utilities // Alias to ixrinia.Utilities
{
    #region Event Arguments and Handlers

    public class CollectionItemPropertyChangedEventArgs<TItemType> : PropertyChangedEventArgs
    {
        public TItemType Item { get; }

        public CollectionItemPropertyChangedEventArgs(TItemType item, string propertyName)
            : base(propertyName)
        {
            Item = item;
        }
    }

    public class EventTriggeredEventArgs : EventArgs
    {
        public string EventName { get; set; }
        public string RunnableName { get; set; }
        /// <summary>
        /// State is fixed at construction, while both names stay settable afterwards.
        /// </summary>
        public object State { get; }

        public EventTriggeredEventArgs(string eventName, string runnableName, object state = null)
        {
            EventName = eventName;
            RunnableName = runnableName;
            State = state;
        }
    }

    public class PreviewTriggeredEventArgs : EventTriggeredEventArgs
    {
        /// <summary>
        /// Starts false; a handler sets it to tell whoever raised the preview to cancel.
        /// </summary>
        public bool Cancelled { get; set; }

        public PreviewTriggeredEventArgs(string eventName, string runnableName, object state = null)
            : base(eventName, runnableName, state)
        {
        }
    }

    #endregion Event Arguments & Handlers
}
