using System;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
	public struct DECLAREDATATYPE
	{
		public int iCode;
		public uint dwStackByVal;
		public uint dwStackByRef;
		public string pszDescription;

		public DECLAREDATATYPE(int code, uint stackByVal, uint stackByRef, string description)
		{
			iCode = code;
			dwStackByVal = stackByVal;
			dwStackByRef = stackByRef;
			pszDescription = description;
		}
	}

	/// <summary>
	/// Requests a host license from the license manager and communicates 
	/// that result via the <see cref="Communications.ILicenseRemoteHost"/> interface
	/// to the <see cref="Communications.CommunicationsAgent"/>.
	/// <remarks>
	/// Device license usage is still managed by transfer exit program.
	/// </remarks>
	/// </summary>
	public class LicenseAgent : ILicenseRemoteHost, IDisposable
	{
		/// <summary>
		/// License request result from license manager, if any.
		/// </summary>
		IRequestedLicense	m_RequestedHostLicense;

		ILicense License { get; }

		IHostLicenseManager HostLicenseManager { get; }

		Connection Connection { get; }

		public LicenseAgent(ILicense license, IHostLicenseManager hostLicenseManager, Connection connection)
		{
			this.License = license;
			HostLicenseManager = hostLicenseManager;
			Connection = connection;
		}

		public void Dispose()
		{
			((IDisposable)m_RequestedHostLicense)?.Dispose();
			m_RequestedHostLicense = null;
		}

		#region ILicenseRemoteHost Methods

		/// <summary>
		/// Request a communications license.
		/// </summary>
		/// <returns>
		/// Empty {Task}.
		/// </returns>
		public Task GetHostLicenseAsync()
		{
			// A license is requested only for a host license or batch mode; otherwise none is held
			// and the check below passes.
			if ((License is IHostLicense || Connection.UseBatchMode)
				&& HostLicenseManager.RequestLicense(License, Connection,
													out m_RequestedHostLicense)
				!= LicenseResult.Approved)

			throw new HostException(HostErrorCode.NoSuitableLicense);

			return Task.FromResult(0);
		}

		/// <summary>
		/// Requested license still valid? 
		/// </summary>
		/// <returns></returns>
		public bool CheckHostLicense()
		{
			// With no license held this always reports valid.
			return m_RequestedHostLicense == null || m_RequestedHostLicense.CheckLicense();
		}

		#endregion
	}
}
