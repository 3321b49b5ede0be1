/*
 * Extension methods that run a delegate for an IDispatcher. When CheckAccess returns true the
 * delegate runs inline on the calling thread; otherwise it goes through the dispatcher's Invoke at
 * the given priority, Normal by default. The event helpers split a multicast handler into its
 * subscribers and dispatch each one on its own, with the same sender and arguments.
 */
using System.Windows.Threading;
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ixrinia.Utilities // Alias to ixrinia.Utilities.
{
    public static class DispatcherExtensions
    {
        public static T Invoke<T>(this IDispatcher dispatcher, Func<T> func)
        {
            return dispatcher.Invoke(func, DispatcherPriority.Normal);
        }
    }

    public static class IDispatcherExtentions
    {
        private static readonly object[] EmptyArgs = new object[0];

        public static void DispatchIfNecessary(this IDispatcher dispatcher, Action action, DispatcherPriority priority)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(action, priority);
            }
            else
            {
                action();
            }
        }

        public static void DispatchIfNecessary(this IDispatcher dispatcher, Action action)
        {
            DispatchIfNecessary(dispatcher, action, DispatcherPriority.Normal);
        }

        public static object DispatchIfNecessary(this IDispatcher dispatcher, Delegate method, DispatcherPriority priority, params object[] args)
        {
            if (!dispatcher.CheckAccess())
            {
                // Off-thread calls return whatever Invoke returns, so exception handling on this
                // path is left to the dispatcher.
                return dispatcher.Invoke(method, priority, args);
            }

            // DynamicInvoke wraps a thrown exception in TargetInvocationException, so the inline
            // path unwraps it and rethrows through ExceptionDispatchInfo. Callers then get the
            // delegate's own exception type with its original stack trace.
            return InvokeAndUnwrapException(method, args, exception => ExceptionDispatchInfo.Capture(exception).Throw());
        }

        public static object DispatchIfNecessary(this IDispatcher dispatcher, Delegate method, params object[] args)
        {
            return DispatchIfNecessary(dispatcher, method, DispatcherPriority.Normal, args);
        }

        public static void InvokeEvent(this IDispatcher dispatcher, EventHandler eventHandler, object sender)
        {
            // A null handler means no subscribers, so nothing is dispatched.
            var invocationList = eventHandler == null ? null : eventHandler.GetInvocationList();
            if (invocationList != null)
            {
                // Each subscriber is dispatched separately with EventArgs.Empty, so each one gets
                // its own CheckAccess decision.
                invocationList.ForEach(theEvent => dispatcher.DispatchIfNecessary(theEvent, sender, EventArgs.Empty));
            }
        }

        public static void InvokeEvent<TEventArgs>(this IDispatcher dispatcher, EventHandler<TEventArgs> eventHandler, object sender, TEventArgs args)
        {
            var invocationList = eventHandler == null ? null : eventHandler.GetInvocationList();
            if (invocationList != null)
            {
                invocationList.ForEach(theEvent => dispatcher.DispatchIfNecessary(theEvent, sender, args));
            }
        }

        /// <summary>
        /// Returns the delegate's result. If handleException returns without throwing, the method
        /// falls through and returns null.
        /// </summary>
        private static object InvokeAndUnwrapException(Delegate method, object[] args, Action<Exception> handleException)
        {
            try
            {
                return method.DynamicInvoke(args);
            }
            catch (TargetInvocationException targetEx)
            {
                handleException(targetEx.InnerException);
            }
            catch (Exception ex)
            {
                handleException(ex);
            }
            return null;
        }
    }
}
