/*
 * Fetches the product update document over HTTP, checks it and turns it into a ProductUpdate. A
 * static constructor sets up shared state once: an optional update-file URL from application
 * settings, and the XML schema loaded from an embedded resource. CheckForUpdatesAsync downloads
 * the text and requires the root's default namespace to match XmlNamespace. It then validates the
 * document against the schema and parses the requested product.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class ProductUpdateHelper
    {
        public static readonly XNamespace XmlNamespace = XNamespace.Get("http://updates.example/2016/updates");

        private readonly IHttpWebRequestHelperFactory m_HttpWebRequestHelperFactory;

        private static readonly XmlSchemaSet ProductUpdatesSchemaSet;

        /// <summary>
        /// Replaced during type initialization by a configured value when one is present and valid.
        /// </summary>
        public static string UpdateFileUrl { get; private set; } = "http://updates.example/updates/updates-v11.xml";

        static ProductUpdateHelper()
        {
            if (null != Assembly.GetEntryAssembly())
            {
                ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly().Location);
            }
            // Runs once per process before any instance exists, so every request uses the same
            // settled UpdateFileUrl.
            LoadFromAppConfig(ConfigurationManager.AppSettings);

            // The resource name is built by FindResourceStream from the fixed namespace, the
            // Resources folder and the file name.
            using (Stream schemaStream = FindResourceStream(Assembly.GetExecutingAssembly(), "Resources", "ProductUpdates.xsd"))
            {
                ProductUpdatesSchemaSet = new XmlSchemaSet();
                ProductUpdatesSchemaSet.Add(XmlNamespace.NamespaceName, XmlReader.Create(new StreamReader(schemaStream)));
            }
        }

        public ProductUpdateHelper() : this(new HttpWebRequestHelperFactory())
        {
        }

        public ProductUpdateHelper(IHttpWebRequestHelperFactory httpWebRequestHelperFactory)
        {
            m_HttpWebRequestHelperFactory = httpWebRequestHelperFactory;
        }

        private static void LoadFromAppConfig(NameValueCollection nameValueCollection)
        {
            string updateFileUrl = nameValueCollection["look:UpdateFileUrl"];
            // A blank or non-absolute value is ignored and the default URL is kept.
            if (!string.IsNullOrWhiteSpace(updateFileUrl) && Uri.IsWellFormedUriString(updateFileUrl, UriKind.Absolute))
            {
                UpdateFileUrl = updateFileUrl;
            }
        }

        /// <summary>
        /// Joins a fixed namespace, the subfolder and the name with dots; GetManifestResourceStream
        /// returns null when the assembly has no resource by that name.
        /// </summary>
        public static Stream FindResourceStream(Assembly resourceAssembly, string subfolder, string resourceName)
        {
            string namespaceName = "ixrinia.Communications";
            string fullResourceName = namespaceName + "." + subfolder + "." + resourceName;
            return resourceAssembly.GetManifestResourceStream(fullResourceName);
        }

        public async Task<ProductUpdate> CheckForUpdatesAsync(string productName, string currentVersion)
        {
            using (var webRequest = HttpWebRequestHelperFactoryExtensions.Create(m_HttpWebRequestHelperFactory, new Uri(UpdateFileUrl)))
            {
                var updateResponse = await webRequest.ExecuteAsync(default, null).ConfigureAwait(false);

                using (var reader = new StringReader(updateResponse))
                using (var xmlReader = XmlReader.Create(reader))
                {
                    var updateXml = XDocument.Load(xmlReader);
                    var defaultNamespace = updateXml.Root?.GetDefaultNamespace();
                    // A document in another namespace, or in none, is rejected before schema
                    // validation.
                    if (null == defaultNamespace || defaultNamespace != XmlNamespace)
                    {
                        throw new NewlookRuntimeException(string.Format("Namespace is null or does not match expected namespace '{0}'.", XmlNamespace));
                    }
                    // The handler throws on the first issue reported, so any validation message,
                    // warning or error, ends the check with an exception.
                    updateXml.Validate(ProductUpdatesSchemaSet, (sender, args) =>
                    {
                        throw new NewlookRuntimeException(args.Message, args.Exception);
                    });
                    return new ProductUpdate(updateXml, productName, currentVersion);
                }
            }
        }
    }
}
