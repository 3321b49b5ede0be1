/*
 * Shows the local files behind a display session on the File tab: the batch and screen file paths,
 * plus the active screen's size, locale and code page. Screen details come from the display
 * manager's active screen on each read. Missing values show as the None label.
 */
using System.Linq;
using System.Windows;

using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Resources;
using ixrinia.Utilities;

using UIStrings = ixrinia.Resources.UIStrings;

namespace ixrinia.RuntimeClient
{
	public class FilePropertiesTabPageViewModel : PropertiesTabPageViewModelBase
	{
		IDisplayManager DisplayManager { get; }
		/// <summary>
		/// Casts the base session so display-only members such as BatchFile can be read. The
		/// constructor passes in the display manager's session.
		/// </summary>
		new protected IDisplayHostSession Session => (IDisplayHostSession)base.Session;

		public FilePropertiesTabPageViewModel(IDisplayManager displayManager) : base(displayManager.DisplayHostSession)
		{
			this.DisplayManager = displayManager;
		}

		public override string Header => UIStrings.File;
		public override Visibility Visibility => this.FileTabVisibility;

		/// <summary>
		/// Visible only for a locally connected session. A null session hides the tab.
		/// </summary>
		public Visibility FileTabVisibility => Session?.IsConnectedLocally ?? false ? Visibility.Visible : Visibility.Collapsed;

		public string BatchFile
		{
			get
			{
				var batchFile = Session.BatchFile;
				if (string.IsNullOrEmpty(batchFile))
				{
					batchFile = UIStrings.None;
				}
				// The path, or the None label in its place, is passed through
				// PathHelper.ShortenPath with a limit of 40.
				return PathHelper.ShortenPath(batchFile, 40);
			}
		}

		public string ScreenFile
		{
			get
			{
				var screenFile = Session.ScreenFile;
				if (string.IsNullOrEmpty(screenFile))
				{
					screenFile = UIStrings.None;
				}
				return PathHelper.ShortenPath(screenFile, 40);
			}
		}

		public string ScreenSize
		{
			get
			{
				var screen = this.DisplayManager.ActiveScreen;
				// With no active screen, or a screen flagged Added, None is shown instead of the
				// PS rows and columns.
				if (screen == null || screen.Added)
				{
					return UIStrings.None;
				}
				return $"{screen.ScreenData.PS.Rows} x {screen.ScreenData.PS.Columns}";
			}
		}

		public string Locale
		{
			get
			{
				var screen = this.DisplayManager.ActiveScreen;
				if (screen != null)
				{
					var lcid = screen.ScreenData.RegionInfo.Locale;
					var locale = LocaleList.Instance().Locales.FirstOrDefault(x => x.Id == lcid);
					if (locale != null)
					{
						return locale.DisplayName;
					}
				}

				return UIStrings.None;
			}
		}

		public string CCSID
		{
			get
			{
				var screen = this.DisplayManager.ActiveScreen;
				if (screen != null)
				{
					// Matches the active screen's CCSID against the code page list. No screen or
					// no match gives None.
					var codePage = CodePageList.CodePages.FirstOrDefault(x => x.Id == screen.CCSID);
					if (codePage != null)
					{
						return codePage.DisplayName;
					}
				}

				return UIStrings.None;
			}
		}
	}
}
