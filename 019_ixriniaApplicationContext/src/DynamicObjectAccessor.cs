/*
 * Extends the runtime ObjectAccessor so that property writes accept only null, primitives, enums,
 * LookColor and strings, and adds a two-phase event trigger. TriggerEvent first raises
 * PreviewEventTriggered, whose handlers can cancel. EventTriggered is raised only when no preview
 * handler cancelled. Subclasses supply the runtime environment.
 */
using System;

using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Configuration;

namespace ixrinia.ApplicationContext
{
    public abstract class DynamicObjectAccessor : ixrinia.Runtime.ObjectAccessor, INotifyEventTriggered
    {
        #region Properties
        public abstract ixrinia.Runtime.IRuntimeEnvironment RuntimeEnvironment { get; }
        #endregion

        #region Method: SetPropertyValue (Virtual)
        protected override void SetPropertyValue(ixrinia.Objects.PropertyMetaInfo propertyMetaInfo, object propertyValue)
        {
            // Validation runs before the base setter, so a rejected value throws without the base
            // setter being called.
            ValidatePropertyValue(propertyMetaInfo.Name, propertyValue);
            base.SetPropertyValue(propertyMetaInfo, propertyValue);
        }

        #endregion

        #region Method: SetPropertyValue (Indexer)
        public override void SetPropertyValue(string propertyName, int[] index, object propertyValue)
        {
            ValidatePropertyValue(propertyName, propertyValue);
            base.SetPropertyValue(propertyName, index, propertyValue);
        }
        #endregion

        #region Method: ValidatePropertyValue
        protected void ValidatePropertyValue(string propertyName, object value)
        {
            // A boxed int or double passes and null is allowed. A DateTime or decimal, which are
            // not primitive, throws.
            if(value != null && !value.GetType().IsPrimitive && !value.GetType().IsEnum && !(value is LookColor) && !(value is string))
            {
                ThrowUnsupportedTypeException(propertyName, value.GetType());
            }
        }

        protected void ThrowReadOnlyPropertyException(string propertyName)
        {
            throw new InvalidOperationException($"Cannot set property '{propertyName}'.");
        }

        protected void ThrowUnsupportedTypeException(string propertyName, Type type)
        {
            throw new InvalidOperationException($"Cannot set property '{propertyName}' to type {type.Name}.");
        }
        #endregion

        #region Event: PreviewEventTriggered
        public event EventHandler<PreviewTriggeredEventArgs> PreviewEventTriggered;
        #endregion

        #region Event: EventTriggered
        public event EventHandler<EventTriggeredEventArgs> EventTriggered;

        #endregion

        #region Methods: INotifyEventTriggered Interface
        public virtual TriggerResult TriggerEvent(string eventName, string runnableName, object state = null)
        {
            // A cancelled preview returns CancelledForExecution, and EventTriggered is not raised
            // for that call.
            if (OnPreviewEventTriggered(eventName, runnableName, state))
            {
                return TriggerResult.CancelledForExecution;
            }

            OnEventTriggered(eventName, runnableName, state);

            return TriggerResult.WasTriggered;
        }
        #endregion Interface Methods

        #region Methods: Event Raising Methods
        protected virtual bool OnPreviewEventTriggered(string eventName, string runnableName, object state = null)
        {
            // Copying the event to a local makes the null check and the invocation use the same
            // delegate, even if subscribers change in between.
            var handler = this.PreviewEventTriggered;

            // With no preview subscribers nothing can cancel, so no event args are allocated and
            // the trigger proceeds.
            if (handler == null)
            {
                return false;
            }

            var eventArgs = new PreviewTriggeredEventArgs(eventName, runnableName, state);

            handler?.Invoke(this, eventArgs);
            // All subscribers share one args object, and the value of Cancelled after every
            // handler has run is returned.
            return eventArgs.Cancelled;
        }

        protected virtual void OnEventTriggered(string eventName, string runnableName, object state = null)
        {
            EventTriggered?.Invoke(this, new EventTriggeredEventArgs(eventName, runnableName, state));
        }
        #endregion Methods
    }
}
