/*
 * Sends single keys to the display manager, but refuses any key while the current runtime event is
 * OnReceive. IssueKey checks the event, logs, and hands off to InternalSendKey. That method sends
 * AID keys through the display manager and passes other keys, by their text, to the string
 * overload. Both overloads are virtual, so subclasses can change how keys are delivered.
 */
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

using System;

namespace ixrinia.ApplicationContext
{
    public class KeyIssuer : IKeyIssuer
    {
        protected IDisplayManager DisplayManager { get; }

        private ILogger Logger { get; }

        public KeyIssuer(IDisplayManager displayManager, IRuntimeManager runtimeManager, ILoggerFactory loggerFactory)
        {
            DisplayManager = displayManager;
            RuntimeManager = runtimeManager;
            Logger = loggerFactory.CreateLogger(TraceMode.KeyQueue);
        }

        private IRuntimeManager RuntimeManager { get; }

        public virtual bool IssueKey(KeyPlusModifiers keyPlusModifiers)
        {
            // With no current runtime context or no event, the check is skipped and the key is
            // sent.
            if (RuntimeManager.Current?.Event.HasValue ?? false)
            {
                if (RuntimeManager.Current.Event.Value.EventName == "OnReceive")
                {
                    Logger.Trace("Cannot process key '{0}' during 'OnReceive' event", keyPlusModifiers.ToString());
                    return false;
                }
            }

            Logger.Trace("Sending key '{0}' and waiting.", keyPlusModifiers.ToString());
            InternalSendKey(keyPlusModifiers);

            return true;
        }

        public void IssueKey(string key)
        {
            Logger.Trace("Sending non-virtual key: {0}", key);
            InternalSendKey(key);
        }

        protected virtual void InternalSendKey(KeyPlusModifiers keyPlusModifiers)
        {
            if (keyPlusModifiers.Key.HasValue && keyPlusModifiers.Key.Value.IsAidKey())
            {
                var key = keyPlusModifiers.Key.Value;
                // Shift with F1 to F12 moves the key 12 values up VirtualKey, which the trace
                // reports as the F13 to F24 range.
                if (keyPlusModifiers.Shift && key >= VirtualKey.F1 && key <= VirtualKey.F12)
                {
                    var raw = key;
                    key = key + 12;
                    DebugSingleton.Trace(TraceMode.KeyQueue, $"    Detected F13 to F24 range. Convert vkey {raw} to {key}");
                }

                DisplayManager.SendKey(key, null);
            }
            else
            {
                InternalSendKey(keyPlusModifiers.Text);
            }
        }

        /// <summary>
        /// Empty here, so non-AID keys and plain strings are dropped unless a subclass overrides
        /// it.
        /// </summary>
        protected virtual void InternalSendKey(string key)
        {

        }
    }
}
