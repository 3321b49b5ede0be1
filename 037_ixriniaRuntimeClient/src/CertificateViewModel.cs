/*
 * Turns a server certificate and the TLS validation outcome into display strings for a certificate
 * view. The constructor copies the certificate, formats its fields, and reduces the
 * SslPolicyErrors flags and chain statuses into IsValid, a message and a newline-separated error
 * text.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using ixrinia.Communications;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// The CertificateViewModel creates a view model from the certificate, reporting the
	/// errors as a series of strings.
	/// </summary>
	public class CertificateViewModel
	{
		public X509Certificate2 Certificate { get; }

		public string Version { get; }
		public string SerialNumber { get; }
		public string SignatureAlgorithm { get; }
		public string Issuer { get; }
		public string ValidFrom { get; }
		public string ValidTo { get; }
		public string Subject { get; }
		public string PublicKey { get; }
		public bool IsValid { get; }
		public string IsValidMessage { get; }
		public string Errors { get; }

		public CertificateViewModel(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Local function that reads the Certificate property, so it only works once
			// Certificate has been assigned. The key's OID picks which typed accessor to ask for
			// the size. An unmatched OID, or an exception from an accessor, is logged as a warning
			// and yields -1.
			int GetKeySize()
			{
				try
				{
					switch (Certificate.PublicKey.Oid.Value)
					{
						case "1.2.840.113549.1.1.1":
							return Certificate.GetRSAPublicKey().KeySize;

						case "1.2.840.10040.4.1":
							return Certificate.GetDSAPublicKey().KeySize;

						case "1.2.840.10045.2.1":
							return Certificate.GetECDsaPublicKey().KeySize;
					}
				}
				catch (Exception x)
				{
					DebugSingleton.Trace(LogLevel.Warn, x.Message);
				}

				// Unknown
				return -1;
			}

			Certificate = new X509Certificate2(certificate);

			Version = "V" + Certificate.Version;
			SerialNumber = Certificate.SerialNumber;
			SignatureAlgorithm = Certificate.SignatureAlgorithm.FriendlyName;
			Issuer = Certificate.GetNameInfo(X509NameType.DnsName, true);
			ValidFrom = Certificate.GetEffectiveDateString();
			ValidTo = Certificate.GetExpirationDateString();
			Subject = Certificate.GetNameInfo(X509NameType.SimpleName, false);

			// This must run after Certificate is set at the top of the constructor, because
			// GetKeySize reads it. A result of -1 fails the greater-than-zero test, so the text
			// reads, for example, "RSA (Unknown key size)" instead of "RSA (2048 bits)".
			var keySize = GetKeySize();
			PublicKey = Certificate.PublicKey.Oid.FriendlyName + " " + (keySize > 0 ? $"({keySize} bits)" : "(Unknown key size)");

			IsValid = sslPolicyErrors == SslPolicyErrors.None;
			IsValidMessage = IsValid ? string.Empty : UIStrings.CertificateNotValid;

			// Each policy flag that is set adds one localized line ending in a newline. Chain
			// errors add one line per chain status, with CR/LF trimmed from both ends. With no
			// errors, Errors is an empty string.
			var sb = new StringBuilder();
			if (sslPolicyErrors != SslPolicyErrors.None)
			{
				if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
				{
					sb.Append(UIStrings.RemoteCertificateNotAvailable + "\n");
				}
				if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
				{
					sb.Append(UIStrings.RemoteCertificateNameMismatch + "\n");
				}
				if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
				{
					foreach (var status in chain.ChainStatus)
					{
						var tempStatusInformation = status.StatusInformation.Trim('\r', '\n');
						sb.Append(tempStatusInformation + "\n");
					}
				}
			}

			Errors = sb.ToString();
		}
	}
}
