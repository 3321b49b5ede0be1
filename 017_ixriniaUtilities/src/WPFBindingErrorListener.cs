using System.Diagnostics;
using System.Text;

namespace ixrinia.Utilities
{
    // Based on http://www.codeproject.com/Tips/79836/WPF-Binding-Debugging
    /// <summary>
    /// Logs all binding failure messages.  Attach the instance to the DataBindingSource.
    /// 
    /// You need to glue things on your own by doing something like the following (preferrably in the app
    /// <code>
    /// class)
    /// using System.Diagnostics;
    /// using System.Windows;
    /// using MyApplication.Infrastructure;
    /// 
    /// namespace MyApplication
    /// {
    /// public partial class App : Application
    /// {
    ///    BindingErrorTraceListener listener = null;
    /// 
    /// protected override void OnStartup(StartupEventArgs e)
    /// {
    ///    base.OnStartup(e);
    /// 
    ///    listener = new BindingErrorTraceListener();
    /// 
    /// PresentationTraceSources.DataBindingSource.Listeners.Add(listener);
    /// PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning | SourceLevels.Error;
    /// }
    /// 
    /// protected override void OnExit(ExitEventArgs e)
    /// {
    ///    base.OnExit(e);
    /// 
    ///    PresentationTraceSources.DataBindingSource.Listeners.Remove(listener);
    ///    listener.Flush();
    ///    listener.Close();
    /// }
    /// }
    /// }
    /// </code></summary>
    public class BindingErrorTraceListener : DefaultTraceListener
    {
        /// <summary>
        /// Gathers Write fragments until WriteLine, so a message split across calls comes out as
        /// one line.
        /// </summary>
        private readonly StringBuilder m_Message = new StringBuilder();
        /// <summary>
        /// One shared listener. Repeated SetTrace calls reuse it and only update options and level.
        /// </summary>
        private static BindingErrorTraceListener s_Listener;

        private BindingErrorTraceListener()
        {
        }

        public static void SetTrace(SourceLevels level = SourceLevels.Error, TraceOptions options = TraceOptions.None)
        {
            if (s_Listener == null)
            {
                s_Listener = new BindingErrorTraceListener();
                PresentationTraceSources.DataBindingSource.Listeners.Add(s_Listener);
            }

            s_Listener.TraceOutputOptions = options;
            // The switch level applies to the whole DataBindingSource, so every listener on it is
            // affected.
            PresentationTraceSources.DataBindingSource.Switch.Level = level;
        }
        public static void CloseTrace()
        {
            if (s_Listener == null)
                return;

            // Flushed and closed before removal, so buffered output is not lost.
            s_Listener.Flush();
            s_Listener.Close();

            PresentationTraceSources.DataBindingSource.Listeners.Remove(s_Listener);
            // Cleared so a later SetTrace registers a fresh listener.
            s_Listener = null;
        }

        /// <summary>
        /// You're expected to change the implementation of  WriteLine for logging/tracing to appropriate places
        /// </summary>
        public override void Write(string message)
        {
            m_Message.Append(message);
        }
        public override void WriteLine(string message)
        {
            m_Message.Append(message);
            // Debug.WriteLine is conditional on DEBUG, so release builds emit nothing here.
            Debug.WriteLine(m_Message.ToString());
            // Cleared so the next message starts empty.
            m_Message.Clear();
        }
    }
}
