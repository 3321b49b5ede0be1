using System.Diagnostics;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Based on http://www.codeproject.com/Tips/79836/WPF-Binding-Debugging
    /// </summary>
    public class BreakDebuggerTraceListener : TraceListener
    {
        private readonly TraceListener m_DefaultListener;

        /// <summary>
        /// Although this looks a bit hacky, it is worth it due to the fact that it prevents the 
        /// debugger from locking up sometimes (that's why the DefaultTraceListener can cause the debugger to 
        /// go non-responsive and lock up the application!)
        /// </summary>
        public static void PreventDefaultListenerFromLockingUpApplication()
        {
            // "Default" is the name the DefaultTraceListener is registered under. If it is absent,
            // nothing changes.
            TraceListener defaultListener = Debug.Listeners["Default"];

            if (defaultListener != null)
            {
                Debug.Listeners.Remove(defaultListener);
                // The wrapper still forwards Write and WriteLine to the original listener.
                Debug.Listeners.Add(new BreakDebuggerTraceListener(defaultListener));
            }

        }
        public BreakDebuggerTraceListener(TraceListener defaultListener)
        {
            m_DefaultListener = defaultListener;
        }
        public override void Write(string message)
        {
            m_DefaultListener.Write(message);
        }
        public override void WriteLine(string message)
        {
            m_DefaultListener.WriteLine(message);
        }

        /// <summary>
        /// The base Fail writes the message through WriteLine instead of showing an assert dialog.
        /// Break then stops in the debugger.
        /// </summary>
        public override void Fail(string message, string detailMessage)
        {
            base.Fail(message, detailMessage);
            Debugger.Break();
        }
    }
}
