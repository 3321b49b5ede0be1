/*
 * Describes host objects (name, description, type, library, attribute list and nested objects) and
 * fetches them, or the record-format fields of a file, from web service programs over HTTP. Both
 * fetch methods follow the same path: build query parameters, pick the plain or login program
 * depending on which credentials are filled in, send a GET with the given timeout and cancellation
 * token, then parse the returned XML. Object listings are parsed by building a root object from
 * the listObject element and returning its nested objects. Field listings resolve each record
 * format through a separately built OpenAccessJob and flatten their fields. Exceptions are logged
 * and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Xml.Schema;
using ixrinia.Communications;
using ixrinia.Utilities;
using RegionInfo = ixrinia.Utilities.RegionInfo;
using DateTime = System.DateTime;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
    public class HostFileObject
    {
        #region Fields / Properties

        public string Name { get; }
        public string Description { get; private set; }
        public string Type { get; private set; }
        public string Library { get; private set; }
        public List<string> Attributes { get; }
        public List<HostFileObject> Contents { get; }

        /// <summary>
        /// Worked out on each read from Attributes: the first entry starting with "LF" or "PF"
        /// decides, so ["X","PF38","LF"] gives PhysicalFile. No matching entry, or null Attributes,
        /// gives Unknown.
        /// </summary>
        public HostFileType HostFileType
        {
            get
            {
                if (Attributes == null)
                {
                    return HostFileType.Unknown;
                }

                foreach (var attribute in Attributes)
                {
                    if (attribute.StartsWith("LF", StringComparison.Ordinal))
                    {
                        return HostFileType.LogicalFile;
                    }

                    if (attribute.StartsWith("PF", StringComparison.Ordinal))
                    {
                        return HostFileType.PhysicalFile;
                    }
                }

                return HostFileType.Unknown;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Sets only the name; Attributes and Contents stay null, so HostFileType reports Unknown.
        /// </summary>
        public HostFileObject(string name)
        {
            Name = name;
        }

        public HostFileObject(XElement element, RegionInfo regionInfo)
        {
            Name = (string)element.Attribute("name");

            // A hex-encoded description wins and is decoded with variable double-byte handling in
            // the host code page; otherwise the plain description attribute is used, which may be
            // null.
            var hexValue = (string)element.Attribute("descriptionHex");
            if (!string.IsNullOrEmpty(hexValue))
            {
                hexValue = hexValue.HexDecode(DbcsType.Variable, regionInfo.HostCodePage);
            }
            else
            {
                hexValue = (string)element.Attribute("description");
            }

            Description = hexValue;
            Type = (string)element.Attribute("type");
            Library = (string)element.Attribute("library");

            Attributes = new List<string>();
            var value = (string)element.Attribute("attribute");
            if (!string.IsNullOrEmpty(value))
            {
                // Split on commas without trimming, so "PF, LF" yields "PF" and " LF", and the
                // leading space keeps the second from matching in HostFileType.
                foreach (var attribute in value.Split(','))
                {
                    Attributes.Add(attribute);
                }
            }

            // Descendants returns object elements at every depth, not just direct children, and
            // each child builds its own Contents the same way, so an object nested two levels down
            // appears both in its parent's list and in this one.
            Contents =
                element.Descendants("object")
                    .Select(child => new HostFileObject(child, regionInfo))
                    .ToList();
        }
        #endregion

        #region ToString

        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region Public Methods

        #region GetObjectsAsync
        public static async Task<List<HostFileObject>> GetObjectsAsync(Connection connection, string library, string name, string type, string attributes, int millisecondsDelay, CancellationToken cancelToken, Credentials commonCredentials)
        {
            try
            {
                // Library and name are always sent; type and attributes are added only when
                // non-empty.
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("library", library),
                    new KeyValuePair<string, string>("name", name)
                };
                if (!string.IsNullOrEmpty(type))
                {
                    parameters.Add(new KeyValuePair<string, string>("type", type));
                }
                if (!string.IsNullOrEmpty(attributes))
                {
                    parameters.Add(new KeyValuePair<string, string>("attributes", attributes));
                }

                NetworkCredential credential = null;
                var program = "/OBDERIO/webservices/OALISTOBJ.pgm";

                // UseCommonCredentials makes the two credential checks exclusive. When neither
                // supplies both a username and a password, the program without login is called and
                // no credentials are attached.
                if (!connection.UseCommonCredentials && !string.IsNullOrEmpty(connection.Username) && !string.IsNullOrEmpty(connection.Password))
                {
                    program = "/obderio/webServices/oalistobjWlogin.pgm";
                    credential = new NetworkCredential(connection.Username, connection.Password);
                }
                if (connection.UseCommonCredentials && !string.IsNullOrEmpty(commonCredentials.Username) && !string.IsNullOrEmpty(commonCredentials.Password))
                {
                    program = "/obderio/webServices/oalistobjWlogin.pgm";
                    credential = new NetworkCredential(commonCredentials.Username, commonCredentials.Password);
                }

                var uri = connection.CreateOpenAccessURLFrom(program);

                var requestOptions = new HttpWebRequestOptions
                {
                    Method = "GET",
                    Params = parameters.ToArray()
                };
                using (var requestHelper = new HttpWebRequestHelper(uri, requestOptions))
                {
                    // The millisecondsDelay argument serves as the request timeout.
                    requestHelper.Timeout = millisecondsDelay;
                    if (credential != null)
                    {
                        requestHelper.Credentials = credential;
                    }

                    var xml = await requestHelper.ExecuteAsync(cancelToken).ConfigureAwait(false);
                    return CreateHostFileObjectsFromXml(connection, xml);
                }
            }
            catch (Exception x)
            {
                Error("GetObjectsAsync exception: " + x.Message);
                // The bare throw keeps the original exception and stack trace after logging.
                throw;
            }
        }
        private static List<HostFileObject> CreateHostFileObjectsFromXml(Connection connection, string xml)
        {
            using (var stringReader = new StringReader(xml))
                using (var xmlFilter = new XmlFilterInvalidCharsStreamReader(stringReader))
                    using (var xmlReader = XmlReader.Create(xmlFilter))
                    {
                        var xDoc = XDocument.Load(xmlReader);

                        // The listObject element is treated as a container object; only its nested
                        // objects are returned, not the root itself.
                        var root = new HostFileObject(xDoc.Element("listObject"), connection.RegionInfo);
                        return root.Contents;
                    }
        }
        #endregion

        #region GetFieldsAsync
        public static async Task<List<RecordFormatField>> GetFieldsAsync(Connection connection, string library, string file, int millisecondsDelay, CancellationToken cancelToken, Credentials commonCredentials)
        {
            try
            {
                var parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("library", library),
                    new KeyValuePair<string, string>("file", file)
                };

                NetworkCredential credential = null;
                var program = "/OBDERIO/webservices/OAFILEXML.pgm";

                // Same credential selection as GetObjectsAsync, switching between the
                // file-description programs.
                if (!connection.UseCommonCredentials && !string.IsNullOrEmpty(connection.Username) && !string.IsNullOrEmpty(connection.Password))
                {
                    program = "/obderio/webServices/oafilexmlWlogin.pgm";
                    credential = new NetworkCredential(connection.Username, connection.Password);
                }
                if (connection.UseCommonCredentials && !string.IsNullOrEmpty(commonCredentials.Username) && !string.IsNullOrEmpty(commonCredentials.Password))
                {
                    program = "/obderio/webServices/oafilexmlWlogin.pgm";
                    credential = new NetworkCredential(commonCredentials.Username, commonCredentials.Password);
                }

                var uri = connection.CreateOpenAccessURLFrom(program);

                var requestOptions = new HttpWebRequestOptions
                {
                    Method = "GET",
                    Params = parameters.ToArray()
                };
                using (var requestHelper = new HttpWebRequestHelper(uri, requestOptions))
                {
                    requestHelper.Timeout = millisecondsDelay;
                    if (credential != null)
                    {
                        requestHelper.Credentials = credential;
                    }

                    var xml = await requestHelper.ExecuteAsync(cancelToken).ConfigureAwait(false);
                    // The response is XML naming the file's record formats, and each format is
                    // resolved separately in DeserializeRecordFormatsAsync.
                    return await DeserializeRecordFormatsAsync(connection, library, file, xml, cancelToken).ConfigureAwait(false);
                }
            }
            catch (Exception x)
            {
                Error("GetFieldsAsync exception: " + x.Message);
                throw;
            }
        }
        private static async Task<List<RecordFormatField>> DeserializeRecordFormatsAsync(Connection connection, string library, string file, string xml, CancellationToken cancellationToken)
        {
            var fields = new List<RecordFormatField>();
            // Null or empty response text yields an empty list rather than a parse error.
            if (string.IsNullOrEmpty(xml))
            {
                return fields;
            }

            var webServices = new OpenAccessWebServices(new HttpWebRequestHelperFactory(), DebugSingleton.LoggerFactory);
            // A new job with its own new OpenAccessCache is built on every call, so nothing
            // resolved here is shared with other calls through this job.
            var openAccess = new OpenAccessJob(webServices, NullDispatcher.Instance, NullLoggerFactory.Instance, new OpenAccessCache(NullLoggerFactory.Instance))
            {
                Connection = connection
            };

            using (var stringReader = new StringReader(xml))
            using (var xmlFilter = new XmlFilterInvalidCharsStreamReader(stringReader))
            using (var xmlReader = XmlReader.Create(xmlFilter))
            {
                var xDoc = XDocument.Load(xmlReader);
                // Each /File/Format element becomes a key from the requested library and file plus
                // the element's name and url attributes, either of which is null when absent.
                foreach (var recordFormatKey in xDoc.XPathSelectElements("/File/Format").Select(element => new OpenAccessJobBase.RecordFormatKey(library, file, element.Attribute("name")?.Value, element.Attribute("url")?.Value)))
                {
                    // Formats are fetched one after another with DateTime.MinValue as the date
                    // argument. A null result is skipped, and the fields of the others are
                    // appended in format order.
                    var recordFormat = await openAccess.GetRecordFormatAsync(recordFormatKey, DateTime.MinValue, cancellationToken).ConfigureAwait(false);
                    if (recordFormat != null)
                        foreach (var field in recordFormat.Fields)
                        {
                            fields.Add(field);
                        }
                }
            }

            return fields;
        }
        #endregion

        #region Error
        private static void Error(string error, params object[] arguments)
        {
            // The message is passed through string.Format with the given arguments, prefixed with
            // "OA: Error - " and logged under the OpenAccess category.
            DebugSingleton.For(LogCategory.OpenAccess).Error(new NonFormattableString("OA: Error - " + string.Format(error, arguments)));
        }
        #endregion

        #endregion
    }
}
