// Stand-in for the CefSharp script-binding types (CefSharp package, not served here): callbacks a page
// hands to .NET, script results, and the repository of .NET objects shown to the page. Only what
// ixrinia calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    /// <summary>
    /// The outcome of running script: its value, or the error message.
    /// </summary>
    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public object Result { get; set; }
    }

    /// <summary>
    /// A script function a page passed to a bound .NET method.
    /// </summary>
    public interface IJavascriptCallback : IDisposable
    {
        bool IsDisposed { get; }

        /// <summary>
        /// False once the page that made the function is gone.
        /// </summary>
        bool CanExecute { get; }

        Task<JavascriptResponse> ExecuteAsync(params object[] parms);
    }

    /// <summary>
    /// Turns .NET member names into script names.
    /// </summary>
    public interface IJavascriptNameConverter
    {
        string ConvertToJavascript(string name);
    }

    /// <summary>
    /// How the members of a bound object are called.
    /// </summary>
    public class BindingOptions
    {
        public static BindingOptions DefaultBinder => new BindingOptions();
    }

    public class JavascriptBindingSettings
    {
        /// <summary>
        /// Objects are bound as soon as a page loads (not on request of the page).
        /// </summary>
        public bool LegacyBindingEnabled { get; set; }
    }

    /// <summary>
    /// The .NET objects a browser shows to its pages, by name.
    /// </summary>
    public interface IJavascriptObjectRepository
    {
        JavascriptBindingSettings Settings { get; }

        IJavascriptNameConverter NameConverter { get; set; }

        void Register(string name, object objectToBind, bool isAsync, BindingOptions options);

        bool IsBound(string name);
    }

    /// <summary>
    /// The repository of the stand-in browser: it keeps the objects by name; a page reaches them only
    /// where the hosting browser control can pass them on.
    /// </summary>
    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> m_Objects = new Dictionary<string, object>();

        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        public IJavascriptNameConverter NameConverter { get; set; }

        public IReadOnlyDictionary<string, object> Objects => m_Objects;

        public void Register(string name, object objectToBind, bool isAsync, BindingOptions options)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (m_Objects.ContainsKey(name)) throw new ArgumentException("Object already bound: " + name, nameof(name));
            m_Objects[name] = objectToBind ?? throw new ArgumentNullException(nameof(objectToBind));
        }

        public bool IsBound(string name) => m_Objects.ContainsKey(name);
    }
}
