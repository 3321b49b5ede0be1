/*
 * An event queue item records one triggered event: the screen it occurred on, a field index (-1
 * for none), the script or macro expression to run, an optional event id with a class derived from
 * its name, and optional arguments. While the event runs, CurrentEventChangingContext,
 * CurrentEventNewContext and ClearEvent add context flags and move or clear the active screen.
 * ProcessEvent then resolves the expression to a runnable and label, runs it, and maps the cancel
 * flag and the context left afterwards to a TriggerResult. GetEventDescription builds readable
 * text for the app, form or field case, and a runnable that cannot be found raises
 * EventQueueItemException with this item.
 */
using System;
using System.Linq;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    public class EventQueueItem
    {
        public EventQueueItem(IScreen eventScreen, int fieldIndex, string value, EventId? @event = null, object[] args = null)
        {
            EventScreen = eventScreen;
            // ActiveScreen starts equal to EventScreen; CurrentEventNewContext and ClearEvent may
            // later move or clear it, while EventScreen stays fixed.
            ActiveScreen = eventScreen;
            FieldIndex = fieldIndex;
            Value = value;
            Event = @event;
            // The class comes from the event name alone; with no event id it is the enum's zero
            // value.
            Class = (EventClass) (@event.HasValue ? (int) GetEventClass(@event.Value) : 0);
            Args = args;
        }

        /// <summary>
        /// The screen on which the event occurred
        /// </summary>
        public IScreen EventScreen { get; }
        /// <summary>
        /// The screen on which the event action is to be performed
        /// </summary>
        public IScreen ActiveScreen { get; private set; }
        /// <summary>
        /// Index into EventScreen.Fields, or -1 when the event has no field; ClearEvent resets it
        /// to -1.
        /// </summary>
        public int FieldIndex { get; private set; }
        public EventId? Event { get; }
        public EventClass Class { get; }
        public EventContext Context { get; private set; }
        public string Value { get; }
        /// <summary>
        /// Set from outside; ToTriggerResult checks it before any context flag, so cancelling
        /// overrides every other result.
        /// </summary>
        public bool Cancelled { get; set; }

        public object[] Args { get; }

        public void CurrentEventChangingContext()
        {
            // Flags only accumulate through OR; nothing in this class removes ChangeContext once
            // set.
            Context |= EventContext.ChangeContext;
        }

        public void CurrentEventNewContext(IScreen screen)
        {
            Context |= EventContext.NewContext;
            ActiveScreen = screen;
        }

        /// <summary>
        /// For a null screen or the event's own screen, this records whether losing the context was
        /// announced: NoContextOk if CurrentEventChangingContext ran first, otherwise
        /// NoContextError. Example: an event on screen A, then ChangingContext, then ClearEvent(A)
        /// gives NoContextOk plus NewContext, which ToTriggerResult turns into CancelRuntime.
        /// </summary>
        public void ClearEvent(IScreen screen)
        {
            if (screen == null || Equals(screen, EventScreen))
            {
                if (Context.HasFlag(EventContext.ChangeContext))
                    Context |= EventContext.NoContextOk;
                else
                    Context |= EventContext.NoContextError;
            }
            // A non-null screen other than the active one leaves the active screen and field
            // alone, even though the flags above may already have been added.
            if (screen != null && !Equals(screen, ActiveScreen))
                return;
            ActiveScreen = null;
            FieldIndex = -1;
            Context &= ~EventContext.ApplicationObject11Context;
            Context |= EventContext.NewContext;
        }

        public string GetEventDescription()
        {
            // No event screen means an application-level event, so the event name is looked up
            // among the ApplicationObject properties for its display name.
            if (EventScreen == null)
            {
                var applicationObjectMetaInfo = ObjectMetaInfoRegistry.Get(typeof(ApplicationObject));

                PropertyMetaInfo propertyMetaInfo = applicationObjectMetaInfo?.Properties[Event?.EventName ?? string.Empty];
                if (propertyMetaInfo != null)
                    return $"App.{propertyMetaInfo.DisplayName} (class={Class}, value={Value})";
                return Event.HasValue
                    ? $"Unknown App event (id={Event}, class={Class}, value={Value})"
                    : $"Unknown App event (id=None, class={Class}, value={Value})";
            }

            // The form name falls back in order: ScreenID name, then Name, then Title, then
            // "Unknown form".
            string formName = "Unknown form";
            if (EventScreen.ScreenID != null)
                formName = EventScreen.ScreenID.Name;
            else if (!string.IsNullOrWhiteSpace(EventScreen.Name))
                formName = EventScreen.Name;
            else if (!string.IsNullOrWhiteSpace(EventScreen.Title))
                formName = EventScreen.Title;

            // A negative field index means a form event, looked up in the Screen metadata.
            if (FieldIndex < 0)
            {
                var screenMetaInfo = ObjectMetaInfoRegistry.Get(typeof(Screen));

                PropertyMetaInfo propertyMetaInfo = screenMetaInfo?.Properties[Event.HasValue ? Event.Value.EventName : string.Empty];
                if (propertyMetaInfo != null)
                    return $"Form.{propertyMetaInfo.DisplayName} (form={formName}, class={Class}, value={Value})";
                return Event.HasValue
                    ? $"Unknown form event (id={Event}, class={Class}, value={Value})"
                    : $"Unknown form event (form={formName}, id=None, class={Class}, value={Value})";
            }

            var screen = EventScreen as Screen;

            // In emulator mode fields are not looked up, so the event is always reported as
            // unknown.
            if (screen != null && screen.HostScreen.IsEmulatorMode)
                return $"Unknown field event (form={formName}, fld={FieldIndex}, id={Event}, class={Class}, value={Value})";

            // An index past the field list, such as 5 on a form with 3 fields, falls through to
            // the unknown field text.
            if (FieldIndex < EventScreen.Fields.Count)
            {
                IField field = EventScreen.Fields[FieldIndex];
                if (field != null)
                {
                    ObjectMetaInfo fieldMetaInfo = ObjectMetaInfoRegistry.Get(field);
                    PropertyMetaInfo propertyMetaInfo = fieldMetaInfo?.Properties[Event.HasValue ? Event.Value.EventName : string.Empty];

                    if (propertyMetaInfo != null)
                        return $"{fieldMetaInfo.DisplayName}.{propertyMetaInfo.DisplayName} (form={formName}, fld={FieldIndex}, class={Class}, value={Value})";
                }
            }

            return $"Unknown field event (form={formName}, fld={FieldIndex}, id={Event}, class={Class}, value={Value})";
        }

        /// <summary>
        /// Only the event name is matched, not the type part of the id: "OnTimer" gives Timer, and
        /// any name not listed gives None.
        /// </summary>
        public static EventClass GetEventClass(EventId @event)
        {
            switch (@event.EventName)
            {
                case "OnGotFocus":
                case "OnDblClick":
                case "OnLostFocus":
                case "OnNodeClick":
                case "OnItemClick":
                case "OnClick":
                case "OnNodeDoubleClick":
                case "OnItemDblClick":
                    return EventClass.Input;
                case "OnMouseExit":
                case "OnMouseEnter":
                    return EventClass.Mouse;
                case "OnTimer":
                    return EventClass.Timer;
                case "OnRefresh":
                case "OnReceive":
                case "OnOpen":
                case "OnResize":
                    return EventClass.Initial;
                default:
                    return EventClass.None;
            }
        }

        /// <summary>
        /// Handles the process of running UNIBasic events in general and more specifically, handles 
        /// the events triggered by hardware and software actuators.
        /// </summary>
        /// <param name="runtimeEnvironment">A reference to the current runtime environment.</param>
        /// <returns>The result of the event.</returns>
        /// <remarks>This is used currently for <see cref="TriggerResult.Context"/> handling as well 
        /// as for <see cref="TriggerResult.CancelCurrentEvent"/>/<see cref="TriggerResult.CancelRuntime"/> results.</remarks>
        public TriggerResult ProcessEvent(IRuntimeEnvironment runtimeEnvironment)
        {
            // With nothing to run the result is None, without looking at Cancelled or the context
            // flags.
            if (!ResolveRunParameters(runtimeEnvironment, out IRunnable runnable, out string label))
                return TriggerResult.None;

            ExecuteResult result = runtimeEnvironment.Run(runnable, new RunOptions(label, Event, false, Args));

            return ToTriggerResult(result);
        }

        /// <summary>
        /// Checks run in order Cancelled, NoContextOk, NewContext. Example: Cancelled with
        /// NewContext gives CancelCurrentEvent; NewContext with NoContextError but no NoContextOk
        /// gives Context.
        /// </summary>
        TriggerResult ToTriggerResult(ExecuteResult result)
        {
            if (Cancelled)
                return TriggerResult.CancelCurrentEvent;
            if (Context.HasFlag(EventContext.NoContextOk))
                return TriggerResult.CancelRuntime;
            if (!Context.HasFlag(EventContext.NewContext))
                return TriggerResult.None;
            return TriggerResult.Context;
        }

        /// <summary>
        /// An empty value runs nothing; a URL is opened through the system object if there is one
        /// and runs nothing; anything else is split into a runnable name and label.
        /// </summary>
        bool ResolveRunParameters(IRuntimeEnvironment runtimeEnvironment, out IRunnable runnable, out string label)
        {
            runnable = null;
            label = null;

            if (string.IsNullOrEmpty(Value))
                return false;

            if (Validate.IsUrl(Value))
            {
                runtimeEnvironment.Globals.SystemObject()?.OpenHyperlink(Value);
                return false;
            }

            string name = null;
            Runnable.SplitRunnableName(Value, out name, out label);

            runnable = runtimeEnvironment.RunnableManager.Find(name);

            // A name that does not resolve throws instead of returning false, so the caller gets
            // an error rather than a silent None.
            if (runnable == null)
                throw new EventQueueItemException(RuntimeErrors.RunnableNotAvailable, this, name);

            return true;
        }
    }
}
