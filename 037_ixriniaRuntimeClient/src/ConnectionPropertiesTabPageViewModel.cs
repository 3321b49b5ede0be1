/*
 * Shows a host session's connection details on the Connection tab, reading each value from the
 * session's Connection on every property get. Missing connection data yields empty strings or a
 * None label rather than null. When the repository policy turns off the internet addresses
 * feature, the address and port are masked with bullets of equal length. The tab shows only while
 * the session is connected.
 */
using System.Linq;

using ixrinia.Communications;
using ixrinia.Resources;
using ixrinia.Utilities;

using UIStrings = ixrinia.Resources.UIStrings;

namespace ixrinia.RuntimeClient
{
	using System.Windows;

	using ixrinia.Repository.Interfaces;

	public class ConnectionPropertiesTabPageViewModel : PropertiesTabPageViewModelBase
	{
		/// <summary>
		/// Masking character: one bullet replaces each character of a hidden value.
		/// </summary>
		const char SmallBulletChar = '•';

		/// <summary>
		/// Null when there is no session or no connection, which most getters below check before
		/// use.
		/// </summary>
		Connection Connection => Session?.Connection;
		private IRepository Repository { get; }

		public ConnectionPropertiesTabPageViewModel(IHostSession session, IRepository repository) : base(session)
		{
			this.Repository = repository;
		}

		public override string Header => UIStrings.Connection;
		public override Visibility Visibility => this.ConnectionTabVisibility;

		public Visibility ConnectionTabVisibility
		{
			get
			{
				IDisplayHostSession displaySession = this.Session as IDisplayHostSession;
				// Display sessions are judged by IsConnectedRemotely, and any other session by
				// IsConnected.
				bool isConnected = displaySession == null ? this.Session.IsConnected : displaySession.IsConnectedRemotely;
				return isConnected ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public string ConnectionName => Connection?.Name ?? string.Empty;

		public string Protocol
		{
			get
			{
				if (Connection == null)
				{
					return string.Empty;
				}
				// 5250 and 3270 terminals and printers map to their Telnet protocol names. Device
				// types not listed yield an empty string.
				switch (Connection.DeviceType)
				{
					case ConnectionDevices.Terminal5250:
					case ConnectionDevices.Printer5250:
						return ResourceStrings.TELNET5250;
					case ConnectionDevices.Terminal3270:
					case ConnectionDevices.Printer3270:
						return ResourceStrings.TELNET3270;
					case ConnectionDevices.Ddm:
						return ResourceStrings.DDM;
					case ConnectionDevices.Ftp:
						return ResourceStrings.FTP;
				}
				return string.Empty;
			}
		}

		public string InternetAddress
		{
			get
			{
				string internetAddress = Connection?.InternetAddress ?? string.Empty;

				if (!this.Repository.Policies.InternetAddressesFeature)
				{
					// Length is kept, so a 12-character address becomes 12 bullets.
					internetAddress = new string(SmallBulletChar, internetAddress.Length);
				}

				return internetAddress;
			}
		}

		public string PortNumber
		{
			get
			{
				if (Connection == null)
				{
					return string.Empty;
				}

				// Batch mode reports the fixed text lookdirect instead of a port number.
				if (Connection.UseBatchMode)
				{
					return "lookdirect";
				}

				// Secure Telnet shows the secure port, otherwise the plain port. A port of 23,
				// once masked, becomes two bullets.
				string portNumber = (Connection.IsTelnetSecure ? Connection.TelnetSecurePort : Connection.TelnetPort).ToString();
				if (!this.Repository.Policies.InternetAddressesFeature)
				{
					portNumber = new string(SmallBulletChar, portNumber.Length);
				}

				return portNumber;
			}
		}

		public string DeviceName
		{
			get
			{
				if (Connection == null)
				{
					return string.Empty;
				}

				string deviceName = Connection.DeviceNameExpanded;
				// An empty or null expanded name is shown as the host-assigned label.
				if (string.IsNullOrEmpty(deviceName))
				{
					deviceName = UIStrings.AssignedByHost;
				}

				return deviceName;
			}
		}

		public string ScreenSize
		{
			get
			{
				IDisplayHostSession displaySession = Session as IDisplayHostSession;
				// Gives the host's rows x columns, such as "24 x 80". Sessions that are not
				// display sessions or are not remotely connected get None.
				if (displaySession != null && displaySession.IsConnectedRemotely)
				{
					return $"{displaySession.Host.Rows} x {displaySession.Host.Columns}";
				}
				else
				{
					return UIStrings.None;
				}
			}
		}
		public string Locale
		{
			get
			{
				// Without a connection, the user's default locale id is used. An id missing from
				// the locale list gives None.
				var lcid = Connection?.RegionInfo.Locale ?? ixrinia.Utilities.Locale.UserDefaultLCID;
				var locale = LocaleList.Instance().Locales.FirstOrDefault(x => x.Id == lcid);
				if (locale == null)
				{
					return UIStrings.None;
				}
				return locale.DisplayName;
			}
		}

		public string CCSID
		{
			get
			{
				var codePages = CodePageList.CodePages;
				// Without a connection, code page 37 is looked up. An id missing from the code
				// page list gives None.
				short hostCodePage = Connection?.RegionInfo.HostCodePage ?? 37;
				var codePage = codePages.FirstOrDefault(x => x.Id == hostCodePage);
				if (codePage == null)
				{
					return UIStrings.None;
				}
				return codePage.DisplayName;
			}
		}
	}
}
