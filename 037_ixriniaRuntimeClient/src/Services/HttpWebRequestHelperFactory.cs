/*
 * Builds HTTP request helpers and, when the request's message handler is an IHttpClientHandler,
 * attaches server certificate validation to it. A certificate passes if it validates on its own or
 * if its thumbprint was accepted earlier by this factory. Otherwise the connection's Verify
 * setting decides, and in the remaining case the user is asked through a modal security alert on
 * the dispatcher. Accepted thumbprints are remembered for the life of the factory and shared by
 * every helper it creates.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using ixrinia.Communications;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Services
{
	public class HttpWebRequestHelperFactory : IHttpWebRequestHelperFactory
	{
		public IModalDialogService ModalDialogService { get; }
		public IDispatcher Dispatcher { get; }

		/// <summary>
		/// Holds thumbprints accepted by the user or by the connection setting; rejected
		/// certificates are never added, so they are checked again each time.
		/// </summary>
		private List<string> AcceptedThumbprints { get; } = new List<string>();

		public HttpWebRequestHelperFactory(IModalDialogService modalDialogService, IDispatcher dispatcher)
		{
			ModalDialogService = modalDialogService;
			Dispatcher = dispatcher;
		}

		public IHttpWebRequestHelper Create(Uri requestUri, HttpWebRequestOptions options)
		{
			if (options.MessageHandler is IHttpClientHandler clientHandler)
			{
				// The lambda captures requestUri and options so validation can read this request's
				// connection settings; it replaces any callback already set on the handler.
				clientHandler.ServerCertificateCustomValidationCallback = (message, certificate2, chain, sslPolicyErrors) =>
				{
					return OnServerCertificateCustomValidationCallback(requestUri, options, certificate2, chain, sslPolicyErrors);
				};
			}

			return new HttpWebRequestHelper(requestUri, options);
		}

		private bool OnServerCertificateCustomValidationCallback(Uri requestUri, HttpWebRequestOptions options, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			CertificateViewModel certificateViewModel = new CertificateViewModel(certificate, chain, sslPolicyErrors);
			if (certificateViewModel.IsValid)
			{
				return true;
			}

			if (AcceptedThumbprints.Contains(certificate.Thumbprint))
			{
				return true;
			}

			// The thumbprint is cached on any true result, including the Verify == No branch.
			bool result = VerifyCertificateInternal(requestUri, options, certificateViewModel);
			if (result)
			{
				AcceptedThumbprints.Add(certificate.Thumbprint);
			}
			return result;
		}

		private bool VerifyCertificateInternal(Uri requestUri, HttpWebRequestOptions options, CertificateViewModel certificateViewModel)
		{
			string name = options.Connection != null ? options.Connection.Name : UIStrings.None;
			// Without a connection, a fresh one carrying the fallback name is built so the switch
			// has a Verify value to read.
			Connection connection = options.Connection ?? new Connection { Name = name };

			switch (connection.Verify)
			{
				case ConnectionVerifyTypes.No:
					return true;
				case ConnectionVerifyTypes.Yes:
					return false;
				default:
					// Starts true and becomes false only when the dialog does not return true; the
					// value returned depends on the invoked action having run by then.
					bool result = true;
					var securityAlertViewModel = new SecurityAlertDialogViewModel(name, certificateViewModel) { Address = requestUri.Scheme + "://" + requestUri.Authority };
					Dispatcher.Invoke(new Action(() =>
					{
						if (ModalDialogService.ShowDialog(securityAlertViewModel) != true)
						{
							result = false;
						}
					}), null);
					return result;
			}
		}
	}
}
