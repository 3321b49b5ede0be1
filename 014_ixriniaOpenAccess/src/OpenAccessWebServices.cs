using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

// ReSharper disable once CheckNamespace
namespace ixrinia.OpenAccess
{
	/// <summary>
	/// OpenAccessWebServices class
	/// </summary>
	public class OpenAccessWebServices : IOpenAccessWebServices
	{
		public Connection Connection { get; set; }
		private readonly IHttpWebRequestHelperFactory m_HttpWebRequestHelperFactory;
		private readonly ILogger                  m_Logger;

		public string  IpAddress   => Connection.InternetAddress;
		/// <summary>
		/// The secure port is used only when the connection is marked secure, matching the https
		/// scheme chosen in MakeUrl.
		/// </summary>
		public int     PortNumber  => Connection.IsOpenlookSecure ? Connection.OpenlookSecurePort : Connection.OpenlookPort;

		public bool    IsSecure    => Connection.IsOpenlookSecure;
		public string  BaseUrl     { get; set; }

		public OpenAccessWebServices(IHttpWebRequestHelperFactory webRequestHelperFactory, ILoggerFactory loggerFactory)
		{
			m_HttpWebRequestHelperFactory = webRequestHelperFactory ?? throw new ArgumentNullException(nameof(webRequestHelperFactory));
			m_Logger = loggerFactory.CreateLogger(LogCategory.OpenAccess);
		}

		public string MakeUrl(string suffix)
		{
			// Start with protocol
			StringBuilder result = new StringBuilder(IsSecure ? "https://" : "http://");

			// Add Ip address
			if (IpAddress != null)
				result.Append(IpAddress);

			// Add port number (browser default is 80)
			result.AppendFormat(":{0}", PortNumber);

			// Add base URL from the connection details
			if (!string.IsNullOrEmpty(BaseUrl))
			{
				// Make sure base url has a slash first.
				if (!result.ToString().EndsWith("/", StringComparison.Ordinal))
					result.Append('/');

				// Add base url
				result.Append(BaseUrl.TrimStart('/'));
			}

			// Make sure base url has a slash first.
			if (!result.ToString().EndsWith("/", StringComparison.Ordinal))
				result.Append('/');

			// Add the suffice by trimming the leading slash.
			result.Append(suffix.TrimStart('/'));

			// return the URL
			return result.ToString();
		}

		public async Task<string> GetScreenAsync(string jobNumber, CancellationToken cancellationToken)
		{
			try
			{
				// Build URL
				string url = MakeUrl("webservices/OAGet.php");

				// Create the request
				using (var webRequestHelper = m_HttpWebRequestHelperFactory.Create(Connection, new Uri(url), "GET",
					new KeyValuePair<string, string>("jobNbr", jobNumber),
					new KeyValuePair<string, string>("hiddenFieldList", "*None")))
				{
					// Execute
					return await webRequestHelper.ExecuteAsync(cancellationToken).ConfigureAwait(false);
				}
			}
			catch (HttpWebException wex)
			{
				// Report gateway and timeout failures as a timeout
				switch (wex.StatusCode)
				{
					// A request timeout, 502 or 504 becomes a TimeoutException so callers handle
					// them all the same way; these cases skip the generic handler below and are
					// not logged.
					case HttpStatusCode.RequestTimeout:
					case HttpStatusCode.BadGateway:
					case HttpStatusCode.GatewayTimeout:
						throw new TimeoutException();
				}

				// Every other HTTP failure is rethrown unchanged without logging, because an
				// exception leaving this catch does not enter the next catch.
				throw;
			}
			catch (Exception ex)
			{
				// Log for debugging
				m_Logger.Error(ex, "OA: GetScreen exception: " + ex.Message);
				throw;
			}
		}

		public async Task<string> PostScreenAsync(string jobNumber, string screenInputXml, CancellationToken cancellationToken)
		{
			try
			{
				// Build URL
				string url = MakeUrl("webservices/OAPost.php");

				// Create the request
				using (var request = m_HttpWebRequestHelperFactory.Create(Connection, new Uri(url), "POST",
					new KeyValuePair<string, string>("jobNbr", jobNumber),
					new KeyValuePair<string, string>("input", screenInputXml)))
				{
					// Execute
					return await request.ExecuteAsync(cancellationToken).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				// Log for debugging
				m_Logger.Error(ex, "OA: PostScreen exception: " + ex.Message);
				throw;
			}
		}

		public async Task<string> PostCommandAsync(string jobNumber, string command, CancellationToken cancellationToken)
		{
			try
			{
				// Build URL
				string url = MakeUrl("webservices/OAPostCmd.php");

				// Create the request
				using (var request = m_HttpWebRequestHelperFactory.Create(Connection, new Uri(url), "POST",
					new KeyValuePair<string, string>("jobNbr", jobNumber),
					new KeyValuePair<string, string>("cmd", command)))
				{
					// Execute
					return await request.ExecuteAsync(cancellationToken).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				// Log for debugging
				m_Logger.Error(ex, "OA: PostCommand exception: " + ex.Message);
				throw;
			}
		}

		public async Task ExitOpenAccessModeAsync(string jobNumber, CancellationToken cancellationToken)
		{
			try
			{
				// Build URL
				string url = MakeUrl("webservices/OAMode.php?jobNbr=" + jobNumber);
				// The job number travels both in the query string and as a form field.
				using (var request = m_HttpWebRequestHelperFactory.Create(Connection, new Uri(url), "POST",
					new KeyValuePair<string, string>("jobNbr", jobNumber),
					new KeyValuePair<string, string>("mode", "0")))
				{
					// Execute
					await request.ExecuteAsync(cancellationToken).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				// Log for debugging
				m_Logger.Error(ex, "OA: PutMode exception: " + ex.Message);
				throw;
			}
		}

		public async Task<Message> GetMessageAsync(string jobNumber, string msgFile, string msgId, CancellationToken cancellationToken)
		{
			// The URL is built outside the try so that the catch can always log uri.
			string urlSuffix = Message.BuildUrlSuffix(jobNumber, msgFile, msgId);

			// Build URL
			Uri uri = new Uri(MakeUrl(urlSuffix));

			// A null response from ExecuteAsync would make TrimEnd throw, and that exception is
			// logged here too.
			try
			{
				// Create the request
				using (var webRequestHelper = m_HttpWebRequestHelperFactory.Create(uri, "GET"))
				{
					// Execute
					string data = await webRequestHelper.ExecuteAsync(cancellationToken).ConfigureAwait(false);

					// Trim next-line first to be like existing implementation (and shorter message)
					data = data.TrimEnd('\n');

					// Return as a record format
					return new Message(msgFile, msgId, data);
				}
			}
			catch (Exception ex)
			{
				// Log for debugging
				m_Logger.Error(ex, "OA: GetMessage({0}) exception: {1}", uri.AbsoluteUri, ex.Message);

				throw;
			}
		}

		public async Task<string> GetRecordFormatAsync(string relativeUrl, CancellationToken cancellationToken)
		{
			// Build URL
			Uri uri = new Uri(MakeUrl(relativeUrl));

			try
			{
				// Create the request
				using (var webRequestHelper = m_HttpWebRequestHelperFactory.Create(uri, "GET"))
				{
					// Execute
					return await webRequestHelper.ExecuteAsync(cancellationToken).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				// Log for debugging
				m_Logger.Error(ex, "OA: GetRecordFormat({0}) exception: {1}", uri.AbsoluteUri, ex.Message);

				throw;
			}
		}

		/// <summary>
		/// fromRecord is zero-based while strRRN is one-based: fromRecord 0 with recordsToRead 20
		/// asks for strRRN=1&amp;pageSize=20.
		/// </summary>
		private Uri BuildUri(string jobNumber, RecordFormat recordFormat, int fromRecord, int recordsToRead, System.Collections.Generic.List<string> hiddenColumsToPopulate)
		{
			// Build URL
			string url = "webservices/OAGetSfl.php?jobNbr=" + jobNumber +
			               "&lib=" + recordFormat.Library +
			               "&dsp=" + recordFormat.File +
			               "&fmt=" + recordFormat.Name +
			               "&strRRN=" + (fromRecord + 1) +
			               "&pageSize=" + recordsToRead;

			// Add the hidden columns to populate, or '*None' when there are none
			if (hiddenColumsToPopulate.Count > 0)
			{
				// Each field name is URL-encoded on its own so that the commas joining them remain
				// separators.
				var encodedFieldList = hiddenColumsToPopulate
					.Select(WebUtility.UrlEncode)
					.ToList();

				url += "&hiddenFieldList=" + string.Join(",", encodedFieldList);
			}
			else
			{
				// "*None" stands for an empty hidden-field list, the same value GetScreenAsync
				// sends.
				url += "&hiddenFieldList=" + string.Join(",", new[] { "*None" });
			}

			// Add base url
			url = MakeUrl(url);

			// Build URI
			return new Uri(url);
		}

		/// <summary>
		/// Errors are not logged or translated here, unlike the other calls; they pass straight to
		/// the caller.
		/// </summary>
		public async Task<string> GetSubfileRowsAsync(string jobNumber, RecordFormat recordFormat, int fromRecord, int recordsToRead, System.Collections.Generic.List<string> hiddenColumnsToPopulate, CancellationToken cancellationToken)
		{
			var uri = BuildUri(jobNumber, recordFormat, fromRecord, recordsToRead, hiddenColumnsToPopulate);

			// Create the request
			using (var webRequestHelper = m_HttpWebRequestHelperFactory.Create(Connection, uri, "GET"))
			{
				// Execute
				return await webRequestHelper.ExecuteAsync(cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
