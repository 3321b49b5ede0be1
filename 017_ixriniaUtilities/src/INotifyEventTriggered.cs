/*
 * Triggers a named event for a runnable with optional state and returns a TriggerResult, exposing
 * preview and triggered events to listeners.
 */
namespace ixrinia.Utilities;

public interface INotifyEventTriggered
{
    event EventHandler<PreviewTriggeredEventArgs> PreviewEventTriggered;
    event EventHandler<EventTriggeredEventArgs> EventTriggered;

    TriggerResult TriggerEvent(string eventName, string runnableName, object state = null);
}
