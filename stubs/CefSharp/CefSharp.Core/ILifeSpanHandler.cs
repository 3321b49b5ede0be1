// Stand-in for CefSharp.ILifeSpanHandler and the browser types its methods name (CefSharp package,
// not served here): only what ixrinia implements. The stand-in browser opens no pop-ups of its own,
// so nothing calls a handler yet.
namespace CefSharp
{
	/// <summary>
	/// The native browser behind a browser control.
	/// </summary>
	public interface IBrowser
	{
		/// <summary>
		/// The page's main frame (added by H-S for 015).
		/// </summary>
		IFrame MainFrame { get; }
	}

	/// <summary>
	/// A frame of a page.
	/// </summary>
	public interface IFrame : System.IDisposable
	{
		// Members added by H-S for 015 (SmartFrame): the frame runs script.
		long Identifier { get; }

		/// <summary>
		/// Runs the script without waiting for it.
		/// </summary>
		void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);

		/// <summary>
		/// Runs the script and hands back its value.
		/// </summary>
		System.Threading.Tasks.Task<JavascriptResponse> EvaluateScriptAsync(string script);
	}

	/// <summary>
	/// The features a page asked for in window.open.
	/// </summary>
	public interface IPopupFeatures
	{
	}

	/// <summary>
	/// The window a pop-up would be created in.
	/// </summary>
	public interface IWindowInfo
	{
	}

	/// <summary>
	/// The settings a pop-up browser would be created with.
	/// </summary>
	public interface IBrowserSettings
	{
	}

	/// <summary>
	/// Where the page wants a new window to open.
	/// </summary>
	public enum WindowOpenDisposition
	{
		Unknown,
		CurrentTab,
		SingletonTab,
		NewForegroundTab,
		NewBackgroundTab,
		NewPopup,
		NewWindow,
		SaveToDisk,
		OffTheRecord,
		IgnoreAction
	}

	/// <summary>
	/// Decides over pop-ups and is told when a browser is created and closed.
	/// </summary>
	public interface ILifeSpanHandler
	{
		/// <summary>
		/// Returns true to cancel the pop-up.
		/// </summary>
		bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);

		void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);

		/// <summary>
		/// Returns true to keep the browser from closing its window itself.
		/// </summary>
		bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser);

		void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
	}
}
