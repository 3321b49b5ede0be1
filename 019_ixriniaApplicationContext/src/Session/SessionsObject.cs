/*
 * A script-visible collection that mirrors the provider's sessions as ChildSessionObject wrappers,
 * sorted by name ignoring case. The constructor subscribes to the provider's events, and the
 * handlers keep the collection and property notifications in step. The script methods Add, Remove
 * and SetActiveSession only call the provider, and the collection is then updated through those
 * events. ConvertVRecordToSessionOptions checks a script options record and turns it into
 * SessionOptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext.Session
{
    [ObjectName(SessionsObjectName)]
    [IsSystemObject]
    public class SessionsObject : Collection
    {
        /// <summary>
        /// The option names below are matched against record names ignoring case.
        /// </summary>
        public const string SessionsObjectName = "Sessions";

        public const string OptionsStartupType = "StartupType";
        public const string OptionsStartup = "Startup";
        public const string OptionsVariables = "Variables";
        public const string OptionsOnCustomEvent = "OnCustomEvent";

        private ISessionProvider SessionProvider { get; }

        /// <summary>
        /// 当前会话对象（当前操作方的会话或其子会话）
        /// </summary>
        [DisplayName("ActiveSession")]
        [PropertyCode(10000)]
        public ChildSessionObject ActiveSession
        {
            get
            {
                // The wrapper is found by matching session references against the provider's
                // current session. The result is null when no wrapper matches.
                return this
                       .Cast<ChildSessionObject>()
                       .FirstOrDefault(child => child.Session == SessionProvider.CurrentSession);
            }

            set
            {
                // The change goes through the provider. Its ActiveSessionChanged event then leads
                // back to OnActiveSessionChanged, which raises the property notification.
                SessionProvider.CurrentSession = value.Session;
            }
        }

        /// <summary>
        /// 起始会话对象（程序刚启动时的会话）
        /// </summary>
        [DisplayName("StartupSession")]
        [PropertyCode(10001)]
        public ChildSessionObject StartupSession =>
            this.Cast<ChildSessionObject>()
                .FirstOrDefault(child => child.Session == SessionProvider.StartupSession);

        public override ObjectMetaInfo ReflectedObjectMetaInfo => new ObjectMetaInfo(typeof(SessionsObject));

        public SessionsObject(ISessionProvider sessionProvider)
        {
            //传入实例化好的会话
            SessionProvider = sessionProvider;
            //订阅一些事件
            SessionProvider.SessionAdded += OnSessionAdded;
            // The handlers are attached before the existing sessions are copied in below.
            SessionProvider.SessionRemoved += OnSessionRemoved;
            SessionProvider.ActiveSessionChanged += OnActiveSessionChanged;
            //实例化初始化实例，并排序（子会话一般都按名字排序）
            SessionProvider.ForEach(session => Add(new ChildSessionObject(session)));
            Sort<ChildSessionObject>(CompareChildSessionObjects);
        }

        private void OnActiveSessionChanged(object sender, SessionChangedEventArgs e)
        {
            // ActiveSession is computed on every read, so only a notification is needed here.
            OnPropertyChanged(nameof(ActiveSession));
        }

        private void OnSessionAdded(object a, SessionAddedEventArgs args)
        {
            Add(new ChildSessionObject(args.AddedSession));
            Sort<ChildSessionObject>(CompareChildSessionObjects);
            // An empty property name is the usual property-change signal that any property may
            // have changed.
            OnPropertyChanged(string.Empty);
        }

        private void OnSessionRemoved(object sender, SessionRemoveEventArgs e)
        {
            // Only the first wrapper matching by reference is removed. The break is needed because
            // removing while the foreach continues would invalidate the enumerator.
            foreach (ChildSessionObject child in this)
            {
                if (child.Session == e.RemovedSession)
                {
                    Remove(child);
                    break;
                }
            }

            OnPropertyChanged(string.Empty);
        }

        [NewlookMethod]
        public void SetActiveSession(string name)
        {
            // The name must match exactly (ordinal and case-sensitive). An unknown name is ignored
            // without an error.
            var target = this.Cast<ChildSessionObject>()
                             .FirstOrDefault(child => string.CompareOrdinal(child.Name, name) == 0);

            if (target != null)
            {
                SessionProvider.CurrentSession = target.Session;
            }
        }

        [NewlookMethod]
        public ChildSessionObject Add(string name, VRecord options = null)
        {
            SessionOptions sessionOptions = options == null
                ? new SessionOptions()
                : ConvertVRecordToSessionOptions(options);

            // The provider's return value is not used. The SessionAdded event has already added
            // the wrapper synchronously, so it is looked up by ordinal name, and the lookup
            // returns null if none matches.
            SessionProvider.AddChildSession(name, sessionOptions);

            return this.Cast<ChildSessionObject>()
                       .FirstOrDefault(child => string.CompareOrdinal(child.Name, name) == 0);
        }

        [NewlookMethod]
        public bool Remove(string name)
        {
            // The result is false for the startup session or an unknown name.
            return SessionProvider.RemoveChildSession(name);
        }

        private static SessionOptions ConvertVRecordToSessionOptions(VRecord options)
        {
            SessionOptions sessionOptions = new SessionOptions();
            string startup = string.Empty;
            SessionStartupType type = SessionStartupType.None;
            // Every record name other than the four known options is collected, compared in lower
            // case. A record with Startup and Foo leaves "foo", so the method throws "Unknown
            // options parameters: foo".
            List<string> remainOptionParameter = options.Select(option => option.Definition.Name.ToLower())
                                                        .Except(new List<string>
                                                         {
                                                             OptionsStartupType.ToLower(),
                                                             OptionsStartup.ToLower(),
                                                             OptionsVariables.ToLower(),
                                                             OptionsOnCustomEvent.ToLower()
                                                         })
                                                        .ToList();

            if (remainOptionParameter.Any())
            {
                throw new NewlookRuntimeException("Unknown options parameters: " +
                                                 string.Join(",", remainOptionParameter));
            }

            // If StartupType is present, it must be a non-blank string that parses to a
            // SessionStartupType ignoring case. Otherwise the method throws.
            if (options.TryGet(OptionsStartupType, out VElement startupTypeElement))
            {
                if (startupTypeElement.IsBlank == false && startupTypeElement.Value.IsString &&
                    Enum.TryParse((string)startupTypeElement.Value, true, out SessionStartupType startupType))
                {
                    type = startupType;
                }
                else
                {
                    throw new NewlookRuntimeException("The startup type value is invalid.");
                }
            }

            // A startup type other than None requires a Startup entry. If that entry is blank or
            // not a string, the startup text stays empty.
            if (type != SessionStartupType.None)
            {
                if (options.TryGet(OptionsStartup, out VElement startupElement) == false)
                {
                    throw new NewlookRuntimeException("Specify the startup and startup type");
                }

                if (startupElement != null && startupElement.IsBlank == false && startupElement.Value.IsString)
                {
                    startup = (string)startupElement.Value;
                }
            }

            // StartupList always gets exactly one entry, even when the type is None and the
            // startup text is empty.
            sessionOptions.StartupList = new List<SessionStartup>() {new SessionStartup(type, startup)};

            if (options.TryGet(OptionsVariables, out VElement variablesElement))
            {
                // A Variables value that is not a record is ignored. Variable names keep their
                // original case, and a repeated name makes ToDictionary throw.
                if (variablesElement.Value.IsRecord)
                {
                    sessionOptions.Variables = ((VRecord) variablesElement.Value).ToDictionary
                    (element => element.Definition.Name,
                     element => element.Value);
                }
            }

            if (options.TryGet(OptionsOnCustomEvent, out VElement eventElement))
            {
                // OnCustomEvent is set only from a non-blank string.
                if (eventElement.Value.IsString)
                {
                    if (eventElement.Value.IsBlank == false)
                    {
                        sessionOptions.OnCustomEvent = (string)eventElement.Value;
                    }
                }
            }

            return sessionOptions;
        }

        private static int CompareChildSessionObjects(ChildSessionObject x, ChildSessionObject y)
        {
            // Sorting ignores case, while the name lookups in SetActiveSession and Add are
            // case-sensitive.
            return StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name);
        }
    }
}
