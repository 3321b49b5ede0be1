/*
 * Opens help pages in a browser by resolving a fragment against a fixed base address and passing
 * the result to InternetBrowserHelper together with the error callback given to the constructor.
 */
using System;

using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.Helpers
{
	public class ShowWebHelpHelper
	{
		#region Constructor

		public ShowWebHelpHelper(Action<string,string> errorHandler)
		{
            ErrorHandler = errorHandler;
		}

		#endregion Constructor

        #region Private Properties

        private Action<string, string> ErrorHandler { get; }

        #endregion Private Properties

        #region Private Fields

        private static readonly Uri NewlookHelpUri = new Uri("http://www.helpdocs.example/Help/v11");

        #endregion Private Fields

        #region Public Methods

        public void ShowProductHelp()
		{
			OpenHelpInBrowser();
		}

		public void ShowWhatsNewHelp()
		{
			OpenHelpInBrowser("#What_s_new_in_this_release.htm");
		}

		public void ShowGettingStartedHelp()
		{
			OpenHelpInBrowser("#Using_newlook/Using_newlook.htm");
		}

		#endregion Public Methods

		#region Private/Protected Methods

		private void OpenHelpInBrowser(string relativeUrl = "")
		{
			// A relative string that begins with "#" replaces only the fragment of the base
			// address, and an empty string yields the base address itself.
			var url = new Uri(NewlookHelpUri, relativeUrl);
			InternetBrowserHelper.OpenInBrowser(url, ErrorHandler);
		}

		#endregion Private/Protected Methods
	}
}
