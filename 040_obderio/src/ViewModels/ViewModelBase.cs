/*
 * Adds the requesting browser's capabilities to the HTML tag model, for subclasses that adapt
 * their output to the browser.
 */
namespace obderio.ViewModels
{
	using System.Web;

	public abstract class ViewModelBase : HtmlTagViewModel
    {
        public HttpBrowserCapabilitiesBase BrowserCapabilities { get; }

        protected ViewModelBase(HttpBrowserCapabilitiesBase browserCapabilities)
        {
            BrowserCapabilities = browserCapabilities;
        }
    }
}
