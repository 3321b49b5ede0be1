/*
 * Exposes .NET members to JavaScript in a CefSharp browser and relays runtime client activity back
 * to the page. Calls from the page do one of three things: queue changes to the client collection,
 * register per-client JavaScript callbacks, or run a client operation through the dispatcher's
 * Invoke. Callbacks are grouped per client id in a dictionary of RuntimeClientCallbacks. Each of
 * these subscribes to its client's session, external and property-change events and forwards them
 * through the dispatcher to whichever callbacks are still usable. Viewport and focus requests are
 * raised as .NET events directly, without the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ixrinia.ApplicationContext.Session;
using ixrinia.Objects;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using CefSharp;
using Newtonsoft.Json;

namespace ixrinia.SmartFrame
{
    /// <summary>
    /// Bound Object offers JavaScript access to .NET methods, properties and events.
    /// </summary>
    public class BoundObject
    {
        /// <summary>
        /// Key under which every payload dictionary sent to JavaScript callbacks carries the name
        /// of the session that raised the event.
        /// </summary>
        private const string SessionName = "Session";

        /// <summary>
        /// Focus callback used to set focus into the webpage once it has loaded.
        /// </summary>
        public IJavascriptCallback FocusCallback { get; private set; }

        /// <summary>
        /// Every RuntimeClients access and callback delivery below is routed through this
        /// dispatcher; the JavaScript-facing methods never touch RuntimeClients directly.
        /// </summary>
        private IDispatcher Dispatcher { get; }
        /// <summary>
        /// The client collection is resolved on first use of RuntimeClients. That only happens
        /// inside dispatched delegates, so constructing this object does not force the collection
        /// to be created.
        /// </summary>
        private Lazy<IRuntimeClients> LazyRuntimeClients { get; }
        private IRuntimeClients RuntimeClients => LazyRuntimeClients.Value;
        /// <summary>
        /// Holds one RuntimeClientCallbacks per client id. An entry is created by the first Bind
        /// call for that id and removed only by DisconnectClients, and while it exists that
        /// client's event subscriptions stay active.
        /// </summary>
        private Dictionary<string, RuntimeClientCallbacks> Callbacks { get; } = new Dictionary<string, RuntimeClientCallbacks>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundObject"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher used to invoke asynchronous calls.</param>
        /// <param name="runtimeClients">The runtime clients.</param>
        /// <param name="messageBoxService">The message box service.</param>
        public BoundObject(IDispatcher dispatcher, Lazy<IRuntimeClients> runtimeClients, IMessageBoxService messageBoxService)
        {
            Dispatcher = dispatcher;
            LazyRuntimeClients = runtimeClients;
        }

        /// <summary>
        /// Deserializes the JSON array on the calling thread, so malformed JSON throws to the
        /// caller before anything is queued. The Add itself is queued with BeginInvoke, and its
        /// outcome is not reported back.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void NotifyClientsAdded(string jsonClientUpdate)
        {
            ClientUpdate[] clientUpdates = JsonConvert.DeserializeObject<ClientUpdate[]>(jsonClientUpdate);
            Dispatcher.BeginInvoke(new Action(() => RuntimeClients.Add(clientUpdates)));
        }

        /// <summary>
        /// Same pattern as NotifyClientsAdded, but the queued call updates existing clients from
        /// the deserialized array.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void NotifyClientsUpdated(string jsonClientUpdate)
        {
            ClientUpdate[] clientUpdates = JsonConvert.DeserializeObject<ClientUpdate[]>(jsonClientUpdate);
            Dispatcher.BeginInvoke(new Action(() => RuntimeClients.Update(clientUpdates)));
        }

        /// <summary>
        /// Same pattern again, and the queued call removes the listed clients. Callbacks already
        /// bound for a removed id stay in Callbacks until DisconnectClients runs.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void NotifyClientsRemoved(string jsonClientUpdate)
        {
            ClientUpdate[] clientUpdates = JsonConvert.DeserializeObject<ClientUpdate[]>(jsonClientUpdate);
            Dispatcher.BeginInvoke(new Action(() => RuntimeClients.Remove(clientUpdates)));
        }

        /// <summary>
        /// Each Bind method stores one JavaScript callback in the per-id callback set, replacing
        /// any earlier one of the same kind. The first Bind for an id also hooks that client's
        /// events.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindConnectStateChanged(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.ConnectStateChangedCallback = callback);

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindReceived(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.ReceivedCallback = callback);

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindOpened(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.OpenedCallback = callback);

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindRefreshed(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.RefreshedCallback = callback);

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindSent(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.SentCallback = callback);

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindClosed(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.ClosedCallback = callback);

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindTitleChanged(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.TitleChangedCallback = callback);

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindViewChanged(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.ViewChangedCallback = callback);

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindStatusChanged(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.StatusChangedCallback = callback);

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindFunctionKeyChanged(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.FunctionKeyChangedCallback = callback);

        /// <summary>
        /// Unlike the session bindings, this callback receives a payload that also carries
        /// EventName and a converted EventValue.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindExternalEvent(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.ExternalEventCallback = callback);

        /// <summary>
        /// Fed only by DesiredClientSize property changes, and only when the client implements
        /// INotifyPropertyChanged. The callback gets a JSON size string such as
        /// {"Width":800.0,"Height":600.0}.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void BindDesiredClientSizeChanged(string id, IJavascriptCallback callback)
            => BindCallback(id, callbacks => callbacks.DesiredClientSizeCallback = callback);

        /// <summary>
        /// Reads the size on the dispatcher via Invoke&lt;string&gt; and returns the same JSON
        /// shape the size callback receives; a 1024 by 768 size gives
        /// {"Width":1024.0,"Height":768.0}.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public object GetDesiredClientSize(string id) =>
            Dispatcher.Invoke<string>(() => ConvertSizeToJSON(RuntimeClients.Get(id).DesiredClientSize));

        /// <summary>
        /// Looks up the client by id and evaluates the expression through the value-returning
        /// ExecuteMethod, so the page receives whatever the client returns. defaultValue is passed
        /// through untouched.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public object GetValue(string id, string expression, object defaultValue = null)
            => ExecuteMethod(id,runtimeClient => runtimeClient.GetValue(expression, defaultValue));

        /// <summary>
        /// Same route as GetValue, but returns the client's JSON text; maxDepth may be null and is
        /// forwarded as is.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public string GetJSONValue(string id, string expression, int? maxDepth)
            => ExecuteMethod(id, runtimeClient => runtimeClient.GetJSONValue(expression, maxDepth));

        /// <summary>
        /// SetValue, RunMacro and SendKeys are void wrappers, so the page gets no result from them
        /// even though the work runs through the dispatcher.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void SetValue(string id, string expression, string value)
            => ExecuteMethod(id, runtimeClient => runtimeClient.SetValue(expression, value));

        /// <summary>
        /// args arrives from JavaScript as an object array and is forwarded unchanged with the
        /// method name; the result goes back to the caller.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public object Invoke(string id, string expression, string methodName, object[] args)
            => ExecuteMethod(id, runtimeClient => runtimeClient.Invoke(expression, methodName, args));

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void RunMacro(string id, string name)
            => ExecuteMethod(id, runtimeClient => runtimeClient.RunMacro(name));

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void SendKeys(string id, string keys, bool wait)
            => ExecuteMethod(id, runtimeClient => runtimeClient.SendKeys(keys, wait));

        /// <summary>
        /// Raised when smart frame sets it's view port.
        /// </summary>
        public event EventHandler<ViewPortArgs> ViewPortChanged;

        /// <summary>
        /// Raises ViewPortChanged on the calling thread rather than through the dispatcher; width
        /// and height are passed through as given.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void SetViewPort(int width, int height)
        {
            ViewPortChanged?.Invoke(this, new ViewPortArgs(width, height));
        }

        #region Host Client Communication
        /// <summary>
        /// Raised when the host client has focus the smart frame.
        /// </summary>
        public event EventHandler<FocusChangedArgs> FocusChanged;

        /// <summary>
        /// Like SetViewPort, this raises its event on the calling thread. direction defaults to an
        /// empty string when omitted.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void GiveFocusToWpfClient(string id, string direction = "")
        {
            FocusChanged?.Invoke(this, new FocusChangedArgs(id, direction));
        }

        /// <summary>
        /// Keeps only the most recent callback, so a second registration replaces the first. The
        /// public FocusCallback getter exposes it to other code.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "JavaScript API method.")]
        public void RegisterFocusCallback(IJavascriptCallback callback)
        {
            FocusCallback = callback;
        }
        #endregion

        /// <summary>
        /// Disposes every callback set, which unsubscribes it from its client's events, then
        /// empties the dictionary so a later Bind for the same id creates and subscribes a fresh
        /// set. Unlike the rest of the class, this runs directly on the calling thread.
        /// </summary>
        public void DisconnectClients()
        {
            Callbacks.ForEach(client => client.Value.Dispose());
            Callbacks.Clear();
        }

        /// <summary>
        /// Resolves the client inside the dispatched delegate, so both the lookup and the action
        /// run through the dispatcher.
        /// </summary>
        private void ExecuteMethod(string id, Action<IRuntimeClient> action)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                var runtimeClient = RuntimeClients.Get(id);
                action(runtimeClient);
            }));
        }

        /// <summary>
        /// Value-returning counterpart. Invoke&lt;TReturnType&gt; hands back the delegate's result,
        /// which is how GetValue, GetJSONValue and Invoke return data to the page.
        /// </summary>
        private TReturnType ExecuteMethod<TReturnType>(string id, Func<IRuntimeClient, TReturnType> func)
        {
            return Dispatcher.Invoke<TReturnType>(() =>
            {
                var runtimeClient = RuntimeClients.Get(id);
                return func(runtimeClient);
            });
        }

        /// <summary>
        /// Queued with BeginInvoke, so the Bind call does not wait for the callback to be stored.
        /// Get(id) runs on every bind, but its result is only used when the id has no entry yet. In
        /// that case the entry is created and subscribes to the client, and only afterwards is the
        /// specific callback assigned.
        /// </summary>
        private void BindCallback(string id, Action<RuntimeClientCallbacks> assignCallback)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var runtimeClient = RuntimeClients.Get(id);

                if (! Callbacks.TryGetValue(id, out var callbacks))
                {
                    callbacks = new RuntimeClientCallbacks(Dispatcher, runtimeClient);
                    Callbacks.Add(id, callbacks);
                }

                assignCallback(callbacks);
            }));
        }

        /// <summary>
        /// Holds one client's JavaScript callbacks and owns its event subscriptions from
        /// construction until Dispose. Each event is forwarded by posting work to the dispatcher,
        /// which checks the matching callback with ValidateCallback before executing it.
        /// </summary>
        private class RuntimeClientCallbacks : IDisposable
        {
            private IDispatcher Dispatcher { get; }
            private readonly IRuntimeClient RuntimeClient;
            /// <summary>
            /// Each field holds at most one callback per event kind. ValidateCallback clears a
            /// field through ref once its callback is disposed or cannot execute.
            /// </summary>
            private IJavascriptCallback m_DesiredClientSizeCallback;
            private IJavascriptCallback m_ConnectStateChangedCallback;
            private IJavascriptCallback m_StatusChangedCallback;
            private IJavascriptCallback m_OpenedCallback;
            private IJavascriptCallback m_ClosedCallback;
            private IJavascriptCallback m_ReceivedCallback;
            private IJavascriptCallback m_RefreshCallback;
            private IJavascriptCallback m_SentCallback;
            private IJavascriptCallback m_TitleChangedCallback;
            private IJavascriptCallback m_FunctionKeyChangedCallback;
            private IJavascriptCallback m_ExternalEventCallback;
            private IJavascriptCallback m_ViewChangedCallback;

            public RuntimeClientCallbacks(IDispatcher dispatcher, IRuntimeClient runtimeClient)
            {
                Dispatcher = dispatcher;
                RuntimeClient = runtimeClient;

                // These subscriptions tie the client's event lists to this object until Dispose
                // removes the same handlers.
                RuntimeClient.SessionEventTriggered += OnRuntimeClientSessionEventTriggered;
                RuntimeClient.SessionExternalEventTriggered += OnRuntimeClientSessionExternalEventTriggered;

                // Size notifications depend on the client implementing INotifyPropertyChanged.
                // Otherwise the desired-size callback can be stored but is never invoked from
                // here.
                if (RuntimeClient is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged += OnRuntimeClientPropertyChanged;
                }
            }

            /// <summary>
            /// These setters are write-only: the callbacks are read back only by the event handlers
            /// below, never by BoundObject.
            /// </summary>
            public IJavascriptCallback OpenedCallback { set => m_OpenedCallback = value; }
            public IJavascriptCallback ReceivedCallback { set => m_ReceivedCallback = value; }
            public IJavascriptCallback RefreshedCallback { set => m_RefreshCallback = value; }
            public IJavascriptCallback SentCallback { set => m_SentCallback = value; }
            public IJavascriptCallback ClosedCallback { set => m_ClosedCallback = value; }
            public IJavascriptCallback ConnectStateChangedCallback { set => m_ConnectStateChangedCallback = value; }
            public IJavascriptCallback TitleChangedCallback { set => m_TitleChangedCallback = value; }
            public IJavascriptCallback ViewChangedCallback { set => m_ViewChangedCallback = value; }
            public IJavascriptCallback StatusChangedCallback { set => m_StatusChangedCallback = value; }
            public IJavascriptCallback FunctionKeyChangedCallback { set => m_FunctionKeyChangedCallback = value; }
            public IJavascriptCallback ExternalEventCallback { set => m_ExternalEventCallback = value; }
            public IJavascriptCallback DesiredClientSizeCallback { set => m_DesiredClientSizeCallback = value; }

            /// <summary>
            /// Removes the handlers added in the constructor, using the same type test for
            /// PropertyChanged, then clears the stored callbacks through their setters.
            /// </summary>
            public void Dispose()
            {
                RuntimeClient.SessionEventTriggered -= OnRuntimeClientSessionEventTriggered;
                RuntimeClient.SessionExternalEventTriggered -= OnRuntimeClientSessionExternalEventTriggered;

                if (RuntimeClient is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged -= OnRuntimeClientPropertyChanged;
                }

                ConnectStateChangedCallback = null;
                OpenedCallback = null;
                ReceivedCallback = null;
                RefreshedCallback = null;
                SentCallback = null;
                ClosedCallback = null;
                StatusChangedCallback = null;
                TitleChangedCallback = null;
                FunctionKeyChangedCallback = null;
                ViewChangedCallback = null;
                ExternalEventCallback = null;
            }

            /// <summary>
            /// Ignores every property except DesiredClientSize. The size is read on the raising
            /// thread before RunAsync is queued, so the callback receives the value as it was when
            /// the change was announced, serialized by ConvertSizeToJSON.
            /// </summary>
            private void OnRuntimeClientPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                var runtimeClient = (IRuntimeClient)sender;

                if (args.PropertyName != nameof(IRuntimeClient.DesiredClientSize))
                {
                    return;
                }

                var desiredClientSize = runtimeClient.DesiredClientSize;

                Dispatcher.RunAsync(async () =>
                {
                    if (ValidateCallback(ref m_DesiredClientSizeCallback))
                    {
                        await m_DesiredClientSizeCallback.ExecuteAsync(ConvertSizeToJSON(desiredClientSize));
                    }
                });
            }

            /// <summary>
            /// Each session event type maps to one stored callback. The matching case posts to the
            /// dispatcher at Normal priority and awaits it, and the callback receives a single
            /// object such as {Session: name}. Any type without a case throws
            /// ArgumentOutOfRangeException from this async void handler.
            /// </summary>
            private async void OnRuntimeClientSessionEventTriggered(object sender, SessionEventArgs args)
            {
                switch (args.Type)
                {
                    // ValidateCallback and ExecuteAsync both run inside the dispatched delegate,
                    // so the check sees the field's value at delivery time, not at the time the
                    // event was raised.
                    case SessionEventType.ConnectState:
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            if (ValidateCallback(ref m_ConnectStateChangedCallback))
                            {
                                await m_ConnectStateChangedCallback.ExecuteAsync(BuildEventArgs(args));
                            }
                        }, DispatcherPriority.Normal, CancellationToken.None);
                        break;
                    case SessionEventType.Status:
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            if (ValidateCallback(ref m_StatusChangedCallback))
                            {
                                await m_StatusChangedCallback.ExecuteAsync(BuildEventArgs(args));
                            }
                        }, DispatcherPriority.Normal, CancellationToken.None);
                        break;
                    case SessionEventType.Open:
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            if (ValidateCallback(ref m_OpenedCallback))
                            {
                                await m_OpenedCallback.ExecuteAsync(BuildEventArgs(args));
                            }
                        }, DispatcherPriority.Normal, CancellationToken.None);
                        break;
                    case SessionEventType.Close:
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            if (ValidateCallback(ref m_ClosedCallback))
                            {
                                await m_ClosedCallback.ExecuteAsync(BuildEventArgs(args));
                            }
                        }, DispatcherPriority.Normal, CancellationToken.None);
                        break;
                    // RuntimeReceived goes to the callback set by BindReceived, while
                    // RuntimeRefresh and RuntimeSent below go to BindRefreshed and BindSent.
                    case SessionEventType.RuntimeReceived:
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            if (ValidateCallback(ref m_ReceivedCallback))
                            {
                                await m_ReceivedCallback.ExecuteAsync(BuildEventArgs(args));
                            }
                        }, DispatcherPriority.Normal, CancellationToken.None);
                        break;
                    case SessionEventType.RuntimeRefresh:
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            if (ValidateCallback(ref m_RefreshCallback))
                            {
                                await m_RefreshCallback.ExecuteAsync(BuildEventArgs(args));
                            }
                        }, DispatcherPriority.Normal, CancellationToken.None);
                        break;
                    case SessionEventType.RuntimeSent:
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            if (ValidateCallback(ref m_SentCallback))
                            {
                                await m_SentCallback.ExecuteAsync(BuildEventArgs(args));
                            }
                        }, DispatcherPriority.Normal, CancellationToken.None);
                        break;
                    case SessionEventType.Title:
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            if (ValidateCallback(ref m_TitleChangedCallback))
                            {
                                await m_TitleChangedCallback.ExecuteAsync(BuildEventArgs(args));
                            }
                        }, DispatcherPriority.Normal, CancellationToken.None);
                        break;
                    // KeyMappingChange is delivered to the callback registered with
                    // BindFunctionKeyChanged.
                    case SessionEventType.KeyMappingChange:
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            if (ValidateCallback(ref m_FunctionKeyChangedCallback))
                            {
                                await m_FunctionKeyChangedCallback.ExecuteAsync(BuildEventArgs(args));
                            }
                        }, DispatcherPriority.Normal, CancellationToken.None);
                        break;
                    case SessionEventType.ViewChange:
                        await Dispatcher.InvokeAsync(async () =>
                        {
                            if (ValidateCallback(ref m_ViewChangedCallback))
                            {
                                await m_ViewChangedCallback.ExecuteAsync(BuildEventArgs(args));
                            }
                        }, DispatcherPriority.Normal, CancellationToken.None);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Wrapped in an object array because ExecuteAsync takes its arguments as params
            /// object[]. The array's single element, a dictionary keyed by SessionName, becomes the
            /// callback's only argument.
            /// </summary>
            private static object[] BuildEventArgs(SessionEventArgs args) => new object[]
            {
                new Dictionary<string, object>
                {
                    { SessionName, args.SessionName }
                }
            };

            /// <summary>
            /// External events have their own handler and payload. An exception from the callback
            /// is written to the console and rethrown, so it still faults the awaited dispatcher
            /// operation inside this async void method.
            /// </summary>
            private async void OnRuntimeClientSessionExternalEventTriggered(object sender, SessionExternalEventArgs args)
            {
                await Dispatcher.InvokeAsync(async () =>
                {
                    if (ValidateCallback(ref m_ExternalEventCallback))
                    {
                        try
                        {
                            await m_ExternalEventCallback.ExecuteAsync(BuildEventArgs(args));
                        }
                        catch(Exception ex)
                        {
                            Console.WriteLine(ex);
                            throw;
                        }

                    }
                }, DispatcherPriority.Normal, CancellationToken.None);
            }

            /// <summary>
            /// This overload is chosen for SessionExternalEventArgs and produces one dictionary
            /// with EventName, the converted EventValue and the session name under SessionName.
            /// </summary>
            private static object[] BuildEventArgs(SessionExternalEventArgs args)
            {
                // Turns a VRecord into a dictionary keyed by each element's definition name,
                // recursing when an element converts to another VRecord. Any other value,
                // including a top-level non-record, is returned as is. A record with A=1 and B
                // holding a record with C=2 yields {A:1, B:{C:2}}. Elements with the same name
                // overwrite each other, keeping the last.
                static object ConvertVRecordToDictionary(object sourceValue)
                {
                    if (sourceValue is VRecord vrecord)
                    {
                        var dictionary = new Dictionary<string, object>();

                        foreach (var element in vrecord)
                        {
                            // Each element value is first converted with Value.Converter.ToObject,
                            // and only that converted result is tested for a nested record.
                            var value = Value.Converter.ToObject(element.Value);

                            if (value is VRecord vNestedRecord)
                            {
                                dictionary[element.Definition.Name] = ConvertVRecordToDictionary(vNestedRecord);
                            }
                            else dictionary[element.Definition.Name] = value;
                        }

                        return dictionary;
                    }

                    return sourceValue;
                }

                return new object[]
                {
                    new Dictionary<string,object>
                    {
                        { "EventName" , args.EventName },
                        { "EventValue", ConvertVRecordToDictionary(args.EventValue) },
                        { SessionName, args.SessionName }
                    }
                };
            }
        }
        /// <summary>
        /// Returns true only for a callback that is non-null, not disposed and executable. In every
        /// other case it nulls the caller's field through ref, so later events skip it without
        /// touching the dead callback again, and the page must bind again to receive them.
        /// </summary>
        private static bool ValidateCallback(ref IJavascriptCallback callback)
        {
            if (callback != null && !callback.IsDisposed && callback.CanExecute)
            {
                return true;
            }
            callback = null;
            return false;
        }

        /// <summary>
        /// Builds the payload as an ExpandoObject so Json.NET writes a plain object with Width and
        /// Height, such as {"Width":640.0,"Height":480.0}, where the double values keep their
        /// decimal point.
        /// </summary>
        private static string ConvertSizeToJSON(Size size)
        {
            dynamic data = new ExpandoObject();
            data.Width = size.Width;
            data.Height = size.Height;

            return JsonConvert.SerializeObject(data);
        }

    }
}
