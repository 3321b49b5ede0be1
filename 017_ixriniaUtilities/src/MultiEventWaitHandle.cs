/*
 * A manual-reset event whose signaled state follows a list of keys. Set adds keys and Reset
 * removes them, and the handle is signaled while TriggeredKeys is not empty. Without triggers,
 * every key counts. With triggers, only keys that are also in the trigger list count, so a Set
 * with a key that is not a trigger leaves the handle unsignaled. Every change happens under
 * lockThis, so the lists, IsSet and the base handle stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A two state thread signalling class. It can be in the signaled
    /// or unsignaled state. When used in the SetOnAdd mode then a
    /// single key added to a list of keys causes it to become signaled.
    /// To become unsignaled requires that all keys in the list be removed
    /// using Reset.
    /// </summary>
    /// <seealso cref="AutoResetEventRetriggerable" />
    /// <typeparam name="T">Type of key</typeparam>
    public class MultiEventWaitHandle<T> : EventWaitHandle where T : System.IComparable<T>
    {
        /// <summary>
        /// Records whether this class last set the base event; Set and AddTrigger check it so that
        /// base.Set is called only on the change from unsignaled.
        /// </summary>
        public bool IsSet { get; private set; }
        
        /// <summary>
        /// Returns the live list, not a copy; changes made through it bypass the lock and do not
        /// update the handle.
        /// </summary>
        public List<T> Keys
        {
            get { return m_KeyList; }
        }

        public List<T> Triggers
        {
            get { return m_TriggerList; }
        }

        /// <summary>
        /// Recomputed on each read; Intersect yields distinct values, so keys {1,2,2} with triggers
        /// {2} give {2}.
        /// </summary>
        public IEnumerable<T> TriggeredKeys
        {
            get 
            {
                if (m_UseTriggers)
                    return m_KeyList.Intersect(m_TriggerList); 
                else
                    return m_KeyList;
            }
        }

        /// <summary>
        /// Duplicates are allowed; List.Remove drops one occurrence, so a key set twice needs two
        /// removals before it stops counting.
        /// </summary>
        private List<T> m_KeyList = new List<T>();
        private List<T> m_TriggerList = new List<T>();
        private object lockThis = new object();
        private bool m_UseTriggers;

        /// <summary>
        /// ManualReset keeps the handle signaled, releasing every waiter, until it is reset.
        /// </summary>
        public MultiEventWaitHandle(bool useTriggers) : base(false, EventResetMode.ManualReset) 
        { 
            IsSet = false;
            m_UseTriggers = useTriggers;
        }

        [Obsolete]
        private new bool Set()
        {
            throw new NotSupportedException("Must specify an eventObject when setting!");
        }

        /// <summary>
        /// Sets the event.
        /// </summary>
        public bool Set(T key)
        {
            lock (lockThis)
            {
                m_KeyList.Add(key);
                // The key is always stored; base.Set runs only on the change from unsignaled with
                // a counting key, and otherwise true is returned.
                if ((!IsSet) && (TriggeredKeys.Count() > 0))
                {
                    IsSet = true;
                    return base.Set();
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Sets the event.
        /// </summary>
        public bool Set(IEnumerable<T> keys)
        {
            lock (lockThis)
            {
                // Works like the single-key Set, checked once after all keys are added.
                m_KeyList.AddRange(keys);
                if ((!IsSet) && (TriggeredKeys.Count() > 0))
                {
                    IsSet = true;
                    return base.Set();
                }
                else
                    return true;
            }
        }


        /// <summary>
        /// Resets the event.
        /// </summary>
        public new bool Reset()
        {
            // Clears every key but leaves the trigger list as it is.
            lock (lockThis)
            {
                IsSet = false;
                m_KeyList.Clear();
                return base.Reset();
            }
        }

        /// <summary>
        /// Resets the event.
        /// <b>must keep trigger key in there</b> to be redundant
        /// </summary>
        public bool Reset(T key)
        {
            lock (lockThis)
            {
                // Returns false only when the key was absent; the handle is reset only when no
                // counting key remains.
                bool wasPresent = m_KeyList.Remove(key);
                if (wasPresent)
                {
                    if (TriggeredKeys.Count() == 0)
                    {
                        if (base.Reset())
                        {
                            IsSet = false;
                            return true;
                        }
                        else
                            return true;
                    }
                    else
                        return true;
                }
                else 
                    return false;
            }
        }

        /// <summary>
        /// Resets the event.
        /// <b>must keep trigger key in there</b> to be redundant
        /// </summary>
        public bool Reset(IEnumerable<T> keys)
        {
            lock (lockThis)
            {
                foreach (T key in keys)
                    m_KeyList.Remove(key);

                // Keys that are absent are ignored; false comes back only if the base reset fails.
                if (TriggeredKeys.Count() == 0)
                {
                    if (base.Reset())
                    {
                        IsSet = false;
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Resets the event.
        /// <b>must keep trigger key in there</b> to be redundant
        /// </summary>
        public bool Reset(T key, bool removeTrigger)
        {
            lock (lockThis)
            {
                bool wasPresent = m_KeyList.Remove(key);
                if (wasPresent)
                {
                    // With removeTrigger the key is also dropped once from the trigger list, so
                    // setting it again will not signal; the flag is ignored without triggers.
                    if (m_UseTriggers && removeTrigger)
                        m_TriggerList.Remove(key);
                    if (TriggeredKeys.Count() == 0)
                    {
                        IsSet = false;
                        return base.Reset();
                    }
                    else
                        return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Resets the event.
        /// <b>must keep trigger key in there</b> to be redundant
        /// </summary>
        public bool Reset(IEnumerable<T> keys, bool removeTriggers)
        {
            lock (lockThis)
            {
                // Each key is removed from the key list and, if asked, from the triggers before
                // the count is checked once.
                foreach (T key in keys)
                {
                    m_KeyList.Remove(key);
                    if (m_UseTriggers && removeTriggers)
                        m_TriggerList.Remove(key);
                }
                if (TriggeredKeys.Count() == 0)
                {
                    IsSet = false;
                    return base.Reset();
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Adds a single trigger which affects the 'count' of triggered keys.
        /// </summary>
        public void AddTrigger(T trigger)
        {
            lock (lockThis)
            {
                // Throws when the handle was built with useTriggers false, since the trigger list
                // would then have no effect.
                if (!m_UseTriggers)
                {
                    throw new InvalidOperationException("The event handle was not initialised to use triggers.");
                }
                else
                {
                    this.Triggers.Add(trigger);
                    // May signal at once: with Keys {5}, AddTrigger(5) makes 5 count and sets the
                    // handle.
                    if ((!IsSet) && (TriggeredKeys.Count() > 0))
                    {
                        IsSet = true;
                        base.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a sequence of triggers which affects the 'count' of triggered keys.
        /// </summary>
        public void AddTrigger(IEnumerable<T> triggers)
        {
            lock (lockThis)
            {
                if (!m_UseTriggers)
                {
                    throw new InvalidOperationException("The event handle was not initialised to use triggers.");
                }
                else
                {
                    foreach(T trigger in triggers)
                    this.Triggers.Add(trigger);
                    if ((!IsSet) && (TriggeredKeys.Count() > 0))
                    {
                        IsSet = true;
                        base.Set();
                    }
                }
            }
        }

        public void RemoveTrigger(T trigger)
        {
            lock (lockThis)
            {
                if (!m_UseTriggers)
                {
                    throw new InvalidOperationException("The event handle was not initialised to use triggers.");
                }
                else
                {
                    Triggers.Remove(trigger);
                    // Removing a trigger can unsignal the handle when no remaining key is a
                    // trigger.
                    if (IsSet && (TriggeredKeys.Count() == 0))
                    {
                        IsSet = false;
                        base.Reset();
                    }
                }
            }
        }

        public void RemoveTrigger(IEnumerable<T> triggers)
        {
            lock (lockThis)
            {
                if (!m_UseTriggers)
                {
                    throw new InvalidOperationException("The event handle was not initialised to use triggers.");
                }
                else
                {
                    foreach (T trigger in triggers)
                        Triggers.Remove(trigger);

                    if (IsSet && (TriggeredKeys.Count() == 0))
                    {
                        IsSet = false;
                        base.Reset();
                    }
                }
            }
        }
    }
}
