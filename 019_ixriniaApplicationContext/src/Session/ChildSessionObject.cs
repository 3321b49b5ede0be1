/*
 * Exposes one session to scripts as a global object that lists the session's other globals as
 * extra properties. The constructor registers the object in its session's globals and listens for
 * changes there. Each change drops the cached meta info, so the next read rebuilds the property
 * list. TriggerCustomEvent first tries the OnCustomEvent handler through the session's event queue
 * with a record argument. If that handler is missing or does not report Success, it falls back to
 * the session's ISessionEvents.
 */
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ValueType = ixrinia.Objects.ValueType;

namespace ixrinia.ApplicationContext.Session
{
    [DefaultProperty(nameof(Name))]
    [DisplayName(ChildSessionName)]
    [ObjectClass(ixrinia.Objects.ObjectClass.Session)]
    public class ChildSessionObject : ObservableObject, IObjectMetaInfoAccessor
    {
        public const string ChildSessionName = "Session";
        public const string ThisSessionName = "ThisSession";
        /// <summary>
        /// Type-level meta info, shared by every instance, that holds only the attributed
        /// properties declared on this class.
        /// </summary>
        private static ObjectMetaInfo StaticObjectMetaInfo { get; } = new ObjectMetaInfo(typeof(ChildSessionObject));

        /// <summary>
        /// Set only after Globals.Add has returned, so any meta info read during that registration
        /// gets the static info instead of building a custom list from a half-built object.
        /// </summary>
        private bool ContructorCompleted { get; }
        private IEventQueue EventQueue { get; }

        /// <summary>
        /// The custom info is cached in m_ObjectMetaInfo until OnGlobalsCollectionChanged clears
        /// it.
        /// </summary>
        public ObjectMetaInfo ObjectMetaInfo =>
            !ContructorCompleted ? StaticObjectMetaInfo :
                m_ObjectMetaInfo ?? (m_ObjectMetaInfo = CreateCustomMetaInfo());

        public string ObjectName => ThisSessionName;

        [DisplayName("Name")]
        [PropertyCode(1000)]
        public string Name => Session.Name;

        [DisplayName("OnCustomEvent")]
        [PropertyCode(1001)]
        public string OnCustomEvent
        {
            // A locally set name wins; while it is null the session options supply the handler, so
            // assigning null restores that fallback.
            get => m_OnCustomEvent ?? Session.SessionOptions.OnCustomEvent;
            set => m_OnCustomEvent = value;
        }

        [DisplayName("IsStartup")]
        [PropertyCode(1002)]
        public bool IsStartup => Session.Name == "Session1";

        public ISession Session { get; }
        private ObjectMetaInfo m_ObjectMetaInfo;
        private string m_OnCustomEvent;

        public ChildSessionObject(ISession session)
        {
            Session = session;
            // The object is added before the handler is attached, so its own registration does not
            // reset the cache.
            Session.RuntimeEnvironment.Globals.Add(this, isSystemObject: true);
            Session.RuntimeEnvironment.Globals.CollectionChanged += OnGlobalsCollectionChanged;
            ContructorCompleted = true;
            EventQueue = session.EventQueue;
        }

        [NewlookMethod]
        public void TriggerCustomEvent(string name, object value)
        {
            // The event counts as handled only when a handler name is set and the queue reports
            // Success; an empty name or any other result falls through to the session's own
            // TriggerCustomEvent, if the session implements ISessionEvents.
            if (string.IsNullOrEmpty(OnCustomEvent) ||
                TriggerResult.Success != EventQueue.TriggerEvent(
                    OnCustomEvent,
                    new EventId(nameof(ChildSessionObject), "OnCustomEvent"),
                    CreateCustomEventArgs(name, value)))
            {
                // backward compatibility, child session does not have OnCustomEvent handler
                if (Session is ISessionEvents childSession)
                {
                    childSession.TriggerCustomEvent(name, value);
                }
            }
        }

        public const string CustomEventSessionName = "SessionName";
        public const string CustomEventName = "EventName";
        public const string CustomEventValue = "EventValue";

        private object[] CreateCustomEventArgs(string name, object value)
        {
            var preValue = Value.Converter.ToValue(value);
            var preValueType = default(ValueType);
            // If the converted type is not a member of ValueType, the record element is declared
            // with default(ValueType), the enum's zero value, while preValue keeps its own type.
            if (Enum.IsDefined(typeof(ValueType), preValue.Type))
            {
                preValueType = (ValueType) preValue.Type;
            }
            // The handler receives a one-item argument array holding a record with the session
            // name, the event name and the converted value.
            return new object[]
            {
                new VRecord(new VRecordDefinition(string.Empty,
                    new VElementDefinition(CustomEventSessionName, ValueType.Text),
                    new VElementDefinition(CustomEventName, ValueType.Text),
                    new VElementDefinition(CustomEventValue, preValueType)))
                {
                    [CustomEventSessionName] =
                    {
                        Value = new Value(Name)
                    },
                    [CustomEventName] =
                    {
                        Value = new Value(name)
                    },
                    [CustomEventValue] =
                    {
                        Value = preValue
                    }
                }
            };
        }

        /// <summary>
        /// Starts from the static properties and appends one untyped property per global object,
        /// read through GetValueDelegate.
        /// </summary>
        protected virtual ObjectMetaInfo CreateCustomMetaInfo()
        {
            ObjectMetaInfo standard = StaticObjectMetaInfo;

            var properties = new List<PropertyMetaInfo>(standard.Properties);

            // The code is incremented before each global is added, so three globals get codes
            // 10001, 10002 and 10003 in enumeration order.
            var nextCustomPropertyCode = 10000;
            PropertyMetaInfo CreateProperty(string propertyName)
            {
                var attributeList = new List<Attribute>
                {
                    new PropertyCodeAttribute(nextCustomPropertyCode)
                };
                return new PropertyMetaInfo(propertyName, typeof(object), attributeList.ToArray(), GetValueDelegate);
            }

            foreach (var item in Session.RuntimeEnvironment.Globals)
            {
                nextCustomPropertyCode++;
                // A SessionsObject is listed as "Sessions" and any ChildSessionObject, this one
                // included, as ThisSession; every other global is listed under
                // ObjectMetaInfo.GetName.
                if (item is SessionsObject)
                {
                    properties.Add(CreateProperty("Sessions"));
                    continue;
                }

                if (item is ChildSessionObject)
                {
                    properties.Add(CreateProperty(ThisSessionName));
                    continue;
                }

                properties.Add(CreateProperty(ObjectMetaInfo.GetName(item)));
            }
            
            return new ObjectMetaInfo(standard.ObjectType, properties);
        }

        private void OnGlobalsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            m_ObjectMetaInfo = null;
            // Passes an empty property name after the cache is dropped.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// For a ThisSession lookup, returns the object itself; for any other property, returns the
        /// first global in the session whose name matches without regard to case, or null when none
        /// matches or the instance is not a ChildSessionObject.
        /// </summary>
        private static object GetValueDelegate(PropertyMetaInfo propertyMetaInfo, object instance)
        {
            if (instance is ChildSessionObject sessionObject)
            {
                if (propertyMetaInfo.Name == ThisSessionName)
                {
                    return instance;
                }

                return sessionObject.Session.RuntimeEnvironment.Globals
                    .Cast<object>()
                    .Where(item => ObjectPredicate(propertyMetaInfo.Name, item)).FirstOrDefault();
            }
            return null;
        }

        private static bool ObjectPredicate(string searchName, object item)
        {
            return
                string.Compare(searchName, ObjectMetaInfo.GetName(item), StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
