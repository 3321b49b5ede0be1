/*
 * A key queue for the runtime client that diverts some keys from the base queue into a shared
 * keyboard buffer: keys issued without waiting, and aid keys added one at a time. Everything else
 * goes through the inherited queue.
 */
using ixrinia.ApplicationContext;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.RuntimeClient
{
    public class RuntimeKeyQueue : KeyQueue
    {
        public IKeyboardBuffer KeyboardBuffer { get; }

        public RuntimeKeyQueue(IDisplayManager displayManager, IEventQueue eventQueue, ApplicationContext.IKeyIssuer keyIssuer, ILoggerFactory loggerFactory, IKeyboardBuffer keyboardBuffer)
            : base(displayManager, eventQueue, keyIssuer, loggerFactory, 100)
        {
            KeyboardBuffer = keyboardBuffer;
        }

        public override bool IssueKeys(string keys, int priority, bool wait)
        {
            // While still waiting for aid on windows we need to use the mesage pump to pick up processing 
            if (wait)
                return base.IssueKeys(keys, priority, true);

            // A non-waiting call only buffers the keys and reports success at once, without
            // passing through the base queue.
            KeyboardBuffer.Add(keys);
            return true;
        }

        protected override void AddLast(KeyPlusModifiers keyPlusModifiers)
        {
            // An aid key goes to the buffer as its text; a null key or any other key falls through
            // to the base queue.
            if (keyPlusModifiers.Key?.IsAidKey() == true)
                KeyboardBuffer.Add(keyPlusModifiers.Text);
            else
                base.AddLast(keyPlusModifiers);
        }

    }
}
