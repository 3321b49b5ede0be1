/*
 * Shows a host session's security details on the Encryption tab, reading each value as a string
 * through the session's SecurityDetails.
 */
using System.Windows;

using ixrinia.Communications;
using ixrinia.Resources;

namespace ixrinia.RuntimeClient
{
	public class EncryptionPropertiesTabPageViewModel : PropertiesTabPageViewModelBase
	{
		public EncryptionPropertiesTabPageViewModel(IHostSession session) : base(session)
		{
		}

		public override string Header => UIStrings.Encryption;
		public override Visibility Visibility => this.EncryptionTabVisibility;

		/// <summary>
		/// Visible only when the session has SecurityDetails. When SecurityDetails is null, each
		/// detail property below yields null.
		/// </summary>
		public Visibility EncryptionTabVisibility => Session?.SecurityDetails == null ? Visibility.Collapsed : Visibility.Visible;

		public string EncryptionProtocol => Session.SecurityDetails?.EncryptionProtocolAsString;
		public string EncryptionAlgorithm => Session.SecurityDetails?.EncryptionAlgorithmAsString;
		public string KeyLength => Session.SecurityDetails?.KeyLengthAsString;
		public string KeyExchange => Session.SecurityDetails?.KeyExchangeAsString;
		public string MessageDigest => Session.SecurityDetails?.MessageDigestAsString;
	}
}
