using System;
using System.Collections.Generic;
using System.Linq;

using ixrinia.Fields;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Holds keys that must wait for a host screen, and sends them one AID key per screen.
    /// </summary>
    public class KeyQueue : IKeyQueue
    {
        private readonly IDisplayManager m_DisplayManager;
        private readonly IEventQueue m_EventQueue;
        private readonly IKeyIssuer m_KeyIssuer;
        private readonly ILogger m_Logger;
        private readonly int m_RecursionLimit;
        /// <summary>
        /// A linked list, so a failed key can be put back at the front and keep its place.
        /// </summary>
        private readonly LinkedList<KeyPlusModifiers> m_KeyQueue = new LinkedList<KeyPlusModifiers>();

        /// <summary>
        /// Counts nested ProcessQueuedKeys calls; when it goes over m_RecursionLimit a runtime
        /// error is thrown.
        /// </summary>
        private int m_KeyQueueReEntrancyCount = 0;
        /// <summary>
        /// Set by ClearQueuedKeys so that a failed key is not put back after the queue was cleared
        /// during the send.
        /// </summary>
        private bool m_KeyQueueCleared = false;

        public KeyQueue(IDisplayManager displayManager, IEventQueue eventQueue, IKeyIssuer keyIssuer, ILoggerFactory loggerFactory, int recursionLimit = 100)
        {
            m_DisplayManager = displayManager;
            m_EventQueue = eventQueue;
            m_KeyIssuer = keyIssuer;
            m_RecursionLimit = recursionLimit;

            m_Logger = loggerFactory.CreateLogger(TraceMode.KeyQueueDetails);
        }

        public IEnumerable<KeyPlusModifiers> QueuedKeys => m_KeyQueue;
        
        /// <summary>
        /// With wait false, keys go out at once and only AID keys that fail are queued; with wait
        /// true, everything is queued and the queue is then drained. The priority argument is only
        /// logged.
        /// </summary>
        public virtual bool IssueKeys(string keys, int priority, bool wait)
        {
            m_Logger.Trace("IssueKeys keys: '{0}', priority: '{1}', wait: '{2}'", keys, priority.ToString(), wait.ToString());
                        
            foreach (var keyPlusModifiers in ParseKeys(keys))
            {
                if (keyPlusModifiers.Key?.IsAidKey() == true)
                {                    
                    // An AID key sent successfully needs no queueing; one that fails is queued, so
                    // it is retried on the next drain.
                    if (!wait && m_KeyQueue.Count == 0 && IssueKey(keyPlusModifiers))
                    {
                        //  All done!  No need to queue.
                        continue;
                    }

                    //  The AID key has been queued.  No need to process it.
                    AddLast(keyPlusModifiers);
                    continue;
                }
                
                if (!wait && m_KeyQueue.Count == 0)
                {
                    //  Not an aid key so there is no need to wait for the screen.
                    IssueKey(keyPlusModifiers);
                }
                else
                {
                    AddLast(keyPlusModifiers);
                }
            }
            
            // Draining happens only in wait mode; keys queued after a failed send wait for a later
            // call.
            if (wait) { ProcessQueuedKeys(); }
            return true;
        }

        protected virtual void AddLast(KeyPlusModifiers keyPlusModifiers)
        {
            m_Logger.Trace("Queuing key: {0}", keyPlusModifiers.ToString());
            m_KeyQueue.AddLast(keyPlusModifiers);
        }

        public void ClearQueuedKeys()
        {
            m_KeyQueue.Clear();
            m_KeyQueueCleared = true;

            m_Logger.Trace("Queuing cleared");
        }

        /// <summary>
        /// Sends queued keys in order, waiting for a new screen after each AID key. Returns false
        /// when there is no screen, or when a send fails and stops the drain.
        /// </summary>
        public bool ProcessQueuedKeys()
        {
            IScreen startingScreen = m_DisplayManager.ActiveScreen;

            //  This happens on the startup screen.
            if ( startingScreen == null )
            {
                // Gives the startup screen one chance to arrive before giving up.
                m_DisplayManager.WaitForScreen();
                startingScreen = m_DisplayManager.ActiveScreen;
            }

            if (startingScreen == null)
            {
                m_Logger.Trace("No active screen to process keys.");
                return false;
            }

            // Incremented before the limit check but the decrement is only in the finally below,
            // so a throw here leaves the count one higher.
            m_KeyQueueReEntrancyCount++;

            if (m_KeyQueueReEntrancyCount > m_RecursionLimit)
            {
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.GenericSoftError);
            }

            try
            {
                while (m_KeyQueue.Count > 0)
                {
                    KeyPlusModifiers keyPlusModifiers = m_KeyQueue.First.Value;
                    m_KeyQueue.RemoveFirst();

                    // Cleared before the send, so any ClearQueuedKeys call made during IssueKey
                    // can be detected afterwards.
                    m_KeyQueueCleared = false;

                    m_Logger.Trace("Sending key '{0}' and waiting.", keyPlusModifiers.ToString());
                    
                    if ( keyPlusModifiers.Key != null )
                    {
                        if (IssueKey(keyPlusModifiers))
                        {
                            m_DisplayManager.WaitForScreen();
                            continue; // To the next KeyInfo.
                        }

                        // If an error occurred, check if the screen has been changed and paints are starting to come in.
                        if (!startingScreen.Equals(m_DisplayManager.ActiveScreen) && m_EventQueue.IsProcessingEvents)
                        {
                            // If we are processing events then they are expected to be triggered by the end of the event we are
                            // now waiting within.  They need to be allowed to process after the current event completes.  This
                            // can occur with double-hop sessions where there has been and error due to access or other gateway
                            // errors.

                            //  Let's ask the BizRuntime nicely
                            m_EventQueue.CurrentEventNewContext(m_DisplayManager.ActiveScreen);
                        }

                        // The failed key goes back to the front, unless the queue was cleared
                        // while it was being sent.
                        if (!m_KeyQueueCleared)
                        {
                            m_Logger.Trace("Re-inserting key: {0}", keyPlusModifiers.ToString());
                            // an error occurred while waiting for the screen. Re-insert the key into the queue. 
                            m_KeyQueue.AddFirst(keyPlusModifiers);
                        }

                        // Then exit out.
                        return false;
                    }
                    else
                    {
                        // Keys with no key value are text and are sent without waiting; their
                        // result is ignored.
                        IssueKey(keyPlusModifiers);
                    }
                }
            }
            finally
            {
                m_KeyQueueReEntrancyCount--;
            }

            return true;
        }

        /// <summary>
        /// Parses a key string lazily. Plain characters become one key each. {Mods+Name} forms a
        /// virtual key, and the Shift+, Ctrl+ and Alt+ prefixes may be repeated in any order. An
        /// unclosed brace stops parsing at that point. Null input throws once it is enumerated.
        /// </summary>
        public static IEnumerable<KeyPlusModifiers> ParseKeys(string keys)
        {
            int i;

            for (i = 0; i < keys.Length; i++)
            {
                bool shift = false;
                bool ctrl = false;
                bool alt = false;
                string virtualKey = null;

                if (keys[i] == '{')
                {
                    //  Must have a closing brace after a VKey placeholder so stop parsing when it is missing.
                    var braceClose = keys.IndexOf('}', i);
                    if (braceClose == -1)
                    {
                        // Everything from the unclosed brace on is dropped, including plain
                        // characters after it.
                        yield break;
                    }

                    // For "{Shift+F3}" at i=0, braceClose is 9 and virtualKey is "Shift+F3".
                    virtualKey = keys.Substring(i + 1, braceClose - i - 1);

                    //  Parse out the modifiers.
                    while (true)
                    {
                        if (virtualKey.StartsWith("Shift+", StringComparison.Ordinal))
                        {
                            shift = true;
                            virtualKey = virtualKey.Substring("Shift+".Length);
                        }
                        else if (virtualKey.StartsWith("Ctrl+", StringComparison.Ordinal))
                        {
                            ctrl = true;
                            virtualKey = virtualKey.Substring("Ctrl+".Length);
                        }
                        else if (virtualKey.StartsWith("Alt+", StringComparison.Ordinal))
                        {
                            alt = true;
                            virtualKey = virtualKey.Substring("Alt+".Length);
                        }
                        else break;
                    }

                    //  Skip ahead to the closing brace
                    i = braceClose;

                    //  Check for F13-F24 translation into {S+-{F1-F12}}.
                    if (virtualKey.Length >= 2 && char.ToUpper(virtualKey[0]) == 'F' && char.IsDigit(virtualKey[1]) && int.TryParse(virtualKey.Substring(1), out var fKeyNum))
                    {
                        // For example, F15 becomes F3 with shift set. Numbers outside 13-24, such
                        // as F25, stay as they are.
                        if (13 <= fKeyNum && fKeyNum <= 24)
                        {
                            virtualKey = "F" + (fKeyNum - 12);
                            shift = true;
                        }
                    }
                }

                // An empty brace pair "{}" leaves virtualKey empty, so keys[i], the closing brace,
                // is sent as a literal character.
                if (string.IsNullOrEmpty(virtualKey))
                {
                    var text = keys[i];
                    yield return new KeyPlusModifiers( text, shift, ctrl, alt );
                }
                else if (virtualKey.Length == 1)
                {
                    //  Single characters within {}
                    var text = virtualKey.First();
                    yield return new KeyPlusModifiers( text, shift, ctrl, alt );
                }
                else
                {
                    yield return new KeyPlusModifiers( virtualKey, shift, ctrl, alt );
                }
            }
        }

        /// <summary>
        /// All sends go through the injected issuer, so its OnReceive check applies to queued keys
        /// too.
        /// </summary>
        private bool IssueKey(KeyPlusModifiers keyPlusModifiers)
        {
            var result = m_KeyIssuer.IssueKey(keyPlusModifiers);
            m_Logger.Trace("IssueKey key: {0}, result: {1}", keyPlusModifiers.ToString(), result.ToString());

            return result;
        }
    }
}
