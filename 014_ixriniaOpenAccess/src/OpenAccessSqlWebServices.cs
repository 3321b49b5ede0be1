using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Communications;

// ReSharper disable once CheckNamespace
namespace ixrinia.OpenAccess
{
	public class OpenAccessSqlWebServices : IOpenAccessSqlWebServices
	{
		private readonly Connection                m_Connection;
		private readonly IHttpWebRequestHelperFactory m_HttpWebRequestHelperFactory;

		/// <summary>
		/// Initializes a new instance of the <see cref="OpenAccessSqlWebServices"/> class.
		/// </summary>
		/// <param name="webRequestHelperFactory">A <see cref="IHttpWebRequestHelperFactory"/> object.</param>
		/// <param name="connection">A <see cref="Connection"/> object.</param>
		public OpenAccessSqlWebServices(IHttpWebRequestHelperFactory webRequestHelperFactory, Connection connection)
		{
			m_HttpWebRequestHelperFactory = webRequestHelperFactory ?? throw new ArgumentNullException(nameof(webRequestHelperFactory));
			m_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		/// <summary>
		/// The query is appended to the URL as given, with no encoding applied here.
		/// </summary>
		public async Task<XDocument> ExecuteQueryAsync(string query, System.Threading.CancellationToken cancellationToken)
		{
			// Get uri
			Uri uri = m_Connection.CreateOpenAccessURLFrom("/obderio/webservices/oasql.pgm?SQL=" + query);

			// Create web request
			using (IHttpWebRequestHelper request = m_HttpWebRequestHelperFactory.Create(uri))
			{
				// Get response from server
				string response = await request.ExecuteAsync(cancellationToken).ConfigureAwait(false);

				// Check for empty response
				if (response == null)
					throw new Exception("No response");

				// Check for an XML response
				if (response.StartsWith("<", StringComparison.Ordinal) == false)
					throw new Exception(response.TrimEnd("\r\n".ToCharArray()));

				// Load the XML document
				using (StringReader   stringReader   = new StringReader(response))
				using (XmlFilterInvalidCharsStreamReader   streamReader = new XmlFilterInvalidCharsStreamReader(stringReader))
				using (XmlReader      xmlReader      = XmlReader.Create(streamReader))
					return XDocument.Load(xmlReader);
			}
		}
	}
}
