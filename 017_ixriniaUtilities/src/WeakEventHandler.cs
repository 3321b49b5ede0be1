using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Wraps event handlers so that the event source does not keep the handler's object alive.
    /// </summary>
    public static class WeakEventHandler
    {
        /// <summary>
        /// Returns a handler of the same type that holds the target of <paramref name="handler"/>
        /// weakly. Once that target was collected, the next event calls
        /// <paramref name="unregister"/> with the returned handler so it can be removed from the
        /// event. A handler without a target (static method) is returned as it is.
        /// </summary>
        public static TDelegate Wrap<TDelegate>(TDelegate handler, Action<TDelegate> unregister) where TDelegate : Delegate
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            if (handler.Target == null)
            {
                return handler;
            }

            var weakHandler = new WeakHandler<TDelegate>(handler, unregister);
            var wrapped = (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), weakHandler, WeakHandler<TDelegate>.InvokeMethod);
            weakHandler.Wrapped = wrapped;
            return wrapped;
        }

        private sealed class WeakHandler<TDelegate> where TDelegate : Delegate
        {
            public static readonly MethodInfo InvokeMethod = typeof(WeakHandler<TDelegate>).GetMethod(nameof(Invoke));

            private readonly WeakReference m_Target;
            private readonly MethodInfo m_Method;
            private Action<TDelegate> m_Unregister;

            public WeakHandler(TDelegate handler, Action<TDelegate> unregister)
            {
                m_Target = new WeakReference(handler.Target);
                m_Method = handler.Method;
                m_Unregister = unregister;
            }

            public TDelegate Wrapped { get; set; }

            public void Invoke(object sender, EventArgs args)
            {
                var target = m_Target.Target;
                if (target == null)
                {
                    var unregister = m_Unregister;
                    m_Unregister = null;
                    unregister?.Invoke(Wrapped);
                    return;
                }

                try
                {
                    m_Method.Invoke(target, new[] { sender, args });
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }
    }
}
