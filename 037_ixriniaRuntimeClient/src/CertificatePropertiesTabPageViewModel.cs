/*
 * Shows a certificate's details on a properties tab page. Every value is read through the optional
 * CertificateViewModel, and the tab is shown only when the session is secure and a certificate was
 * supplied.
 */
namespace ixrinia.RuntimeClient
{
	using System.Windows;
	using ixrinia.Communications;
	using ixrinia.Resources;

	public class CertificatePropertiesTabPageViewModel : PropertiesTabPageViewModelBase
	{
		/// <summary>
		/// May be null. Every property below reads it with ?., so with no certificate each text
		/// value is null rather than throwing.
		/// </summary>
		private CertificateViewModel Certificate { get; }

		public CertificatePropertiesTabPageViewModel(IHostSession session, CertificateViewModel certificate) : base(session)
		{
			Certificate = certificate;
		}

		public override string Header => UIStrings.Certificate;
		/// <summary>
		/// The page's visibility is the same rule as CertificateTabVisibility.
		/// </summary>
		public override Visibility Visibility => CertificateTabVisibility;

		/// <summary>
		/// A null Session gives null, which is not true, so the tab collapses. It is Visible only
		/// when IsSecure is true and a certificate exists.
		/// </summary>
		public Visibility CertificateTabVisibility => Session?.IsSecure != true || Certificate == null ? Visibility.Collapsed : Visibility.Visible;
		public string CertificateVersion => Certificate?.Version;
		public string SerialNumber => Certificate?.SerialNumber;
		public string SignatureAlgorithm => Certificate?.SignatureAlgorithm;
		public string Issuer => Certificate?.Issuer;
		public string ValidFrom => Certificate?.ValidFrom;
		public string ValidTo => Certificate?.ValidTo;
		public string Subject => Certificate?.Subject;
		public string PublicKey => Certificate?.PublicKey;
		public string CertificateMessage => Certificate?.IsValidMessage;
		public string CertificateErrors => Certificate?.Errors;
		/// <summary>
		/// Errors show only for an existing certificate whose IsValid is false. A missing
		/// certificate collapses the errors as well.
		/// </summary>
		public Visibility CertificateErrorsVisibility => Certificate == null ? Visibility.Collapsed : !Certificate.IsValid ? Visibility.Visible : Visibility.Collapsed;
	}
}
