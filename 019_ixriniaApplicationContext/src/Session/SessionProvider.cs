/*
 * Keeps the application's sessions by name and tracks which one is current and which one was
 * started first. Each session is stored inside an Autofac Owned wrapper; removal and Dispose
 * dispose both the session and its wrapper. Add, remove and current-change each raise an event,
 * which SessionsObject listens to so it can mirror the set. CreateStartupSession must run to
 * create "Session1" and make it current. Enumerating the provider yields the sessions in the
 * dictionary's order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Features.OwnedInstances;
using ixrinia.Recognition;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using Value = ixrinia.Objects.Value;
using ixrinia.RuntimeClient;

namespace ixrinia.ApplicationContext.Session
{
    public class SessionProvider : ISessionProvider, IEnumerable<ISession>
    {
        public const string StartupSessionName = "Session1";

        public ISession CurrentSession
        {
            get
            {
                return m_CurrentSession;
            }
            set
            {
                // Assigning the session that is already current is a no-op. Only a real change
                // raises ActiveSessionChanged, with both the old and the new session.
                if (value != m_CurrentSession)
                {
                    var old = m_CurrentSession;
                    m_CurrentSession = value;
                    ActiveSessionChanged?.Invoke(this, new SessionChangedEventArgs(old, m_CurrentSession));
                }
            }
        }

        /// <summary>
        /// The count includes the startup session, because it is stored in the same dictionary.
        /// </summary>
        public int SessionCount => ChildSessions.Count;

        public event EventHandler<SessionAddedEventArgs> SessionAdded;
        public event EventHandler<SessionRemoveEventArgs> SessionRemoved;
        public event EventHandler<SessionChangedEventArgs> ActiveSessionChanged;

        public ISolution Solution { get; }
        public ISession StartupSession { get; private set; }
        private ILifetimeScope LifetimeScope { get; }
        /// <summary>
        /// This uses the default string comparer, so session names are case-sensitive here.
        /// </summary>
        private Dictionary<string, Owned<ISession>> ChildSessions { get; } = new Dictionary<string, Owned<ISession>>();

        private SessionFactoryDelegate CreateSession { get; }
        private ISession m_CurrentSession;
        /// <summary>
        /// This flag is set while AddChildSession runs, and a nested call during that time returns
        /// null.
        /// </summary>
        private bool m_SessionReentrancyCheck;

        public SessionProvider(
            ILifetimeScope lifetimeScope,
            ISolution solution,
            SessionFactoryDelegate createSession)
        {
            LifetimeScope = lifetimeScope;
            Solution = solution;
            this.CreateSession = createSession;
        }

        /// <summary>
        /// 添加子会话
        /// </summary>
        /// <param name="name">会话名称</param>
        /// <param name="sessionOptions">启动选项</param>
        /// <returns>已添加的会话对象</returns>
        public ISession AddChildSession(string name, SessionOptions sessionOptions)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("'name' cannot be null or empty.", nameof(name));
            }

            // A call made during another AddChildSession returns null. This includes calls from a
            // SessionAdded handler, because the event fires before the flag is cleared.
            if (m_SessionReentrancyCheck)
            {
                return null;
            }

            try
            {
                //以当前子会话的生命周期创建一个独立的会话声明
                m_SessionReentrancyCheck = true;
                Owned<ISession> newChildSession;
                //防止重名
                if (ChildSessions.TryGetValue(name, out Owned<ISession> existingSession))
                {
                    throw new NewlookRuntimeException(string.Format(
                        ResourceStrings.CANNOTADDSESSIONWITHSAMENAME,
                        name));
                }
                // Every session created here is requested with ClientType.Console.
                newChildSession = CreateSession(LifetimeScope, name, sessionOptions, ClientType.Console, Solution);
                //将传进来的启动参数传进去
                foreach (var variable in sessionOptions.Variables)
                {
                    // Only scalar values are copied into the new session's variables. Objects,
                    // pointers, arrays, records and nulls are skipped without an error.
                    if (!variable.Value.IsObject && !variable.Value.IsPointer && !variable.Value.IsArray && !variable.Value.IsRecord && !variable.Value.IsNull)
                    {
                        ((IParserEnvironment)newChildSession.Value.RuntimeEnvironment).VariableManager.Add(variable.Key, variable.Value);
                    }
                }
                // The session is registered only after its variables are copied, so SessionAdded
                // listeners see it fully set up.
                ChildSessions.Add(name, newChildSession);
                SessionAdded?.Invoke(this, new SessionAddedEventArgs(newChildSession.Value));
                return newChildSession.Value;
            }
            finally
            {
                // The flag is cleared in finally, so a duplicate-name exception does not block
                // later additions.
                m_SessionReentrancyCheck = false;
            }
        }

        /// <summary>
        /// 移除指定会话
        /// </summary>
        /// <param name="name">会话名称</param>
        /// <returns>是否移除成功</returns>
        public bool RemoveChildSession(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("'name' cannot be null or empty.", nameof(name));
            }

            //启动会话不能移除
            if (StartupSession != null && string.CompareOrdinal(name, StartupSession.Name) == 0)
            {
                return false;
            }
            
            //尝试查找这个会话是否存在
            if (ChildSessions.TryGetValue(name, out Owned<ISession> toRemove))
            {
                ISession newActiveSession = null;
                if (toRemove.Value == CurrentSession)
                {
                    //移除的是当前会话则切到下个会话
                    int newActiveIndex = this.FindIndex(session => session == CurrentSession) + 1;
                    if (newActiveIndex >= 0 &&
                        newActiveIndex < this.Count())
                    {
                        newActiveSession = this.ElementAt(newActiveIndex);
                    }
                    else
                    {
                        //如果是最后一个元素，则直接赋值起始会话
                        newActiveSession = StartupSession;
                    }
                }

                bool result = ChildSessions.Remove(name);
                if (result)
                {
                    if (newActiveSession != null)
                    {
                        // The current session is switched before SessionRemoved fires, so handlers
                        // already see the new current session.
                        CurrentSession = newActiveSession;
                    }

                    SessionRemoved?.Invoke(this, new SessionRemoveEventArgs(toRemove.Value));
                    // The session is disposed first, then its Owned wrapper.
                    toRemove.Value.Dispose();
                    toRemove.Dispose();
                }

                return result;
            }

            return false;
        }

        /// <inheritdoc />
        IEnumerator<ISession> IEnumerable<ISession>.GetEnumerator()
        {
            // The item is a KeyValuePair: its Value is the Owned wrapper, and that wrapper's Value
            // is the session.
            return ChildSessions.Select(ownedSession => ownedSession.Value.Value)
                                .GetEnumerator();
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ChildSessions.Select(ownedSession => ownedSession.Value.Value)
                                .GetEnumerator();
        }

        /// <summary>
        /// Every session and its wrapper are disposed without raising SessionRemoved.
        /// CurrentSession and StartupSession keep their references.
        /// </summary>
        public void Dispose()
        {
            foreach (Owned<ISession> session in ChildSessions.Values)
            {
                session.Value.Dispose();
                session.Dispose();
            }

            ChildSessions.Clear();
        }

        public void CreateStartupSession()
        {
            // This goes through AddChildSession, so it throws if "Session1" already exists. It
            // returns null if called during another addition.
            StartupSession = AddChildSession(StartupSessionName, new SessionOptions());
            CurrentSession = StartupSession;
        }
    }
}
