/*
 * Performs HTTP requests for script code and turns JSON replies into records, arrays and plain
 * values. Get and Execute each build a RequestOptions value, and GetContent hands it to the
 * generic Execute. That method merges in the per-domain defaults stored by SetOptions, builds the
 * request on a freshly created client and runs the send through the dispatcher. The reply is
 * returned as text or parsed by JsonConverter, depending on the resolved data type, and a
 * non-success status raises HttpWebException with the body as its message. GlobalOptions is the
 * only state kept between calls.
 */
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DateTime = System.DateTime;

namespace ixrinia.ApplicationContext
{
    [ObjectName(HttpObjectName)]
    public class HttpObject : IObjectMetaInfoAccessor
    {
        public const string HttpObjectName = "Http";

        /// <summary>
        /// Keys looked up in the options record by ConvertVRecordToSettings; they must match these
        /// strings exactly.
        /// </summary>
        public const string OptionsDataType = "DataType";
        public const string OptionsHeaders = "Headers";
        public const string OptionsUsername = "Username";
        public const string OptionsPassword = "Password";
        public const string OptionsData = "Data";
        public const string OptionsTimeout = "Timeout";
        public const string OptionsType = "Type";
        public const string OptionsUrl = "Url";

        /// <summary>
        /// The factory is called once per request, and each client it returns is disposed when that
        /// request ends.
        /// </summary>
        public HttpObject(
            Func<IHttpClient> createHttpClient,
            IDispatcher dispatcher)
        {
            CreateHttpClient = createHttpClient;
            Dispatcher = dispatcher;
        }

        private Func<IHttpClient> CreateHttpClient { get; }
        private IDispatcher Dispatcher { get; }
        /// <summary>
        /// Holds per-domain and per-path defaults, sorted by OptionsKey.CompareTo (path first, then
        /// domain). MergeGlobalOptions relies on that order to choose among several matching
        /// entries.
        /// </summary>
        private SortedDictionary<OptionsKey, RequestOptions> GlobalOptions { get; } = new SortedDictionary<OptionsKey, RequestOptions>();

        private static ObjectMetaInfo StaticObjectMetaInfo { get; } = new ObjectMetaInfo(typeof(HttpObject));

        ObjectMetaInfo IObjectMetaInfoAccessor.ObjectMetaInfo => StaticObjectMetaInfo;

        string IObjectMetaInfoAccessor.ObjectName => HttpObjectName;

        [NewlookMethod]
        public void SetOptions(VRecord options, string domain = "*", string path = "*")
        {
            // Replaces any entry with the same key. The record is converted here into new
            // dictionaries, so later edits to it have no effect. A Url in it is stored but never
            // used, because merging always keeps the request's Url.
            GlobalOptions[new OptionsKey(domain, path)] = ConvertVRecordToSettings(options);
        }

        [NewlookMethod]
        public void RemoveOptions(string domain = "*", string path = "*")
        {
            // Needs the same domain and path as the SetOptions call; a key that is not present is
            // simply not removed.
            GlobalOptions.Remove(new OptionsKey(domain, path));
        }

        [NewlookMethod]
        public object Get(string url, VRecord @params = null, HttpDataType dataType = HttpDataType.AutoDetect)
        {
            var requestOptions = new RequestOptions
            {
                Url = url,
                Method = HttpMethod.Get,
                DataType = dataType
            };
            if (@params != null)
            {
                // Each parameter value is cast to string and later becomes the query string.
                // ToDictionary throws if two elements share a name.
                requestOptions.Data = @params.ToDictionary(element => element.Definition.Name, element => (string)element.Value);
            }
            return GetContent(requestOptions);
        }

        /// <summary>
        /// Unlike Get, this leaves DataType null unless the record or matching global options set
        /// it. ResolveContentType then returns Text, so JSON replies come back as raw strings.
        /// </summary>
        public object Execute(VRecord options)
        {
            var requestOptions = ConvertVRecordToSettings(options);
            return GetContent(requestOptions);
        }

        private object GetContent(RequestOptions requestOptions)
        {
            return Execute(requestOptions, async (httpClient, request) =>
            {
                // The client and request are the ones built by the generic Execute for this call.
                var response = await httpClient.GetAsync(request, CancellationToken.None).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    // MediaType excludes parameters such as charset, so "application/json;
                    // charset=utf-8" still resolves to JSON under AutoDetect.
                    var dataType = ResolveContentType(requestOptions, response.Content.Headers.ContentType?.MediaType);
                    if (HttpDataType.Json == dataType)
                    {
                        // Let us handle the string content ourselves e.g.: as a stream with which we can cast a V-Object
                        return await JsonConverter.LoadObjectAsync(await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                            .ConfigureAwait(false);
                    }
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }

                // Remote HTTP error, give a good message, otherwise we don't know we got a bad response at all
                var msg = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new HttpWebException(response.StatusCode, msg);
            });
        }

        /// <summary>
        /// Precedence: a set value other than AutoDetect wins outright, a null value means Text,
        /// and AutoDetect decides from the reply's media type.
        /// </summary>
        private static HttpDataType ResolveContentType(RequestOptions requestOptions, string mediaType)
        {
            // If the developer says it is X, it is X.
            var contentType = requestOptions.DataType;
            // Null arises only from Execute when neither the record nor the global options give a
            // DataType; Get always sets one.
            if (!contentType.HasValue)
            {
                return HttpDataType.Text;
            }
            if (contentType != HttpDataType.AutoDetect)
            {
                return contentType.Value;
            }

            // we got no clue, so let it guess
            if (mediaType == "application/json")
            {
                return HttpDataType.Json;
            }
            return HttpDataType.Text;
        }

        /// <summary>
        /// Every entry is optional; a missing or blank entry, an unparsable DataType, a non-record
        /// Data or Headers, or a non-string Url leaves that field null.
        /// </summary>
        private static RequestOptions ConvertVRecordToSettings(VRecord vSettings)
        {
            // The default struct has every field null, which MergeOptions reads as "not set".
            var requestOptions = default(RequestOptions);

            // DataType
            var dataType = vSettings[OptionsDataType];
            // Parsing ignores case, so "json" gives HttpDataType.Json.
            if (dataType != null && !dataType.IsBlank && Enum.TryParse((string)dataType.Value, true, out HttpDataType dataTypeValue))
            {
                requestOptions.DataType = dataTypeValue;
            }

            // Username + Password
            var username = vSettings[OptionsUsername];
            // Credentials are set only when both username and password are non-blank; a password
            // alone is ignored.
            if (username != null && !username.IsBlank)
            {
                var password = vSettings[OptionsPassword];
                if (password != null && !password.IsBlank)
                {
                    requestOptions.Credentials = new NetworkCredential(
                        (string)username.Value,
                        (string)password.Value);
                }
            }

            // Data
            var data = vSettings[OptionsData];
            if (data != null)
            {
                if (data.Value.IsRecord)
                    requestOptions.Data = ((VRecord)data.Value).ToDictionary(element => element.Definition.Name, element => (string)element.Value);
            }

            // Headers
            var headers = vSettings[OptionsHeaders];
            if (headers != null)
            {
                if (headers.Value.IsRecord)
                    requestOptions.Headers = ((VRecord)headers.Value).ToDictionary(element => element.Definition.Name, element => (string)element.Value);
            }

            // Timeout
            var timeout = vSettings[OptionsTimeout];
            if (timeout != null && !timeout.IsBlank)
            {
                // The value is read as milliseconds, so 5000 gives a five-second client timeout.
                requestOptions.Timeout = TimeSpan.FromMilliseconds((int)timeout.Value);
            }

            // Type
            var type = vSettings[OptionsType];
            if (type != null && !type.IsBlank)
            {
                // Any method name is accepted, for example "PUT", but Execute handles data
                // specially only for GET and POST.
                requestOptions.Method = new HttpMethod((string)type.Value);
            }

            // Url
            var url = vSettings[OptionsUrl];
            if (url != null && !url.IsBlank)
            {
                if (url.Value.IsString)
                    requestOptions.Url = (string)url.Value;
            }

            return requestOptions;
        }

        /// <summary>
        /// Joins pairs as key=value with '&amp;', in dictionary enumeration order. Only values are
        /// URL-encoded, so {"q":"a b","n":"1"} gives "q=a+b&amp;n=1".
        /// </summary>
        private static string EncodeParams(IDictionary<string, string> postValues)
        {
            if (postValues != null && postValues.Count > 0)
            {
                var encodedPostValues = from item in postValues select item.Key + '=' + WebUtility.UrlEncode(item.Value);
                return string.Join("&", encodedPostValues);
            }
            // Empty or null data yields an empty string; GET then keeps any query already in the
            // URL.
            return string.Empty;
        }

        private TReturn Execute<TReturn>(RequestOptions requestOptions, Func<IHttpClient, HttpRequestMessage, Task<TReturn>> callback)
        {
            // Checked before merging, so the Url must come from the request options themselves.
            // The merged options keep this same Url.
            if (string.IsNullOrWhiteSpace(requestOptions.Url))
            {
                throw new ArgumentException("'Settings' does not specify 'url' or value empty.", nameof(requestOptions));
            }

            // Merge global with options provided
            requestOptions = MergeGlobalOptions(requestOptions);

            // The client is disposed at the end of this block, after Dispatcher.Run has returned.
            using (var httpClient = CreateHttpClient())
            {
                if (requestOptions.Timeout.HasValue)
                {
                    httpClient.Timeout = requestOptions.Timeout.Value;
                }
                if (requestOptions.Credentials != null)
                {
                    httpClient.Credentials = requestOptions.Credentials;
                }

                // The Uri constructor requires an absolute URL and throws UriFormatException
                // otherwise.
                var requestUri = new Uri(requestOptions.Url);
                if (requestOptions.Method == HttpMethod.Get)
                {
                    if (requestOptions.Data != null && requestOptions.Data.Count > 0)
                    {
                        // When GET data is present, the encoded pairs replace the whole query part
                        // of the URL.
                        requestUri = new UriBuilder(requestUri) { Query = EncodeParams(requestOptions.Data) }.Uri;
                    }
                }
                // A method that is still null after merging falls back to GET.
                var request = new HttpRequestMessage(requestOptions.Method ?? HttpMethod.Get, requestUri);
                if (requestOptions.Method == HttpMethod.Post)
                {
                    // POST sends the encoded pairs as the body, with StringContent's default
                    // text/plain media type. Other methods such as PUT send no body.
                    request.Content = new StringContent(EncodeParams(requestOptions.Data));
                }

                // Append headers but do not clear ones provided by the framework
                requestOptions.Headers.ForEach(header =>
                {
                    // Headers is never null here, because MergeOptions always builds a dictionary.
                    // request.Headers.Add rejects content headers such as Content-Type.
                    request.Headers.Add(header.Key, header.Value);
                });

                // The task-returning callback goes to Dispatcher.Run, and its result is returned
                // as TReturn to the synchronous caller.
                return Dispatcher.Run(() => callback(httpClient, request), CancellationToken.None);
            }
        }

        private RequestOptions MergeGlobalOptions(RequestOptions requestOptions)
        {
            var requestUri = new Uri(requestOptions.Url);
            return GlobalOptions
                .Where(header => header.Key.Match(requestUri))
                .Select(keyValuePair => keyValuePair.Value)
                .LastOrDefault()
                .MergeOptions(requestOptions);
        }

        /// <summary>
        /// A nullable or null field means "not set", which lets request values override global ones
        /// in MergeOptions.
        /// </summary>
        private struct RequestOptions
        {
            public ICredentials Credentials { get; set; }
            public Dictionary<string, string> Data { get; set; }
            public Dictionary<string, string> Headers { get; set; }
            public HttpDataType? DataType { get; set; }
            public TimeSpan? Timeout { get; set; }
            public HttpMethod Method { get; set; }
            public string Url { get; set; }

            /// <summary>
            /// Here "this" is the global entry and the argument is the request. Scalars take the
            /// request value unless it is null, and Data and Headers are unioned with request
            /// entries winning. For example, global headers {A:1,B:2} and request {B:3} give
            /// {A:1,B:3}. On a default struct the result equals the request, with empty
            /// dictionaries in place of nulls.
            /// </summary>
            public RequestOptions MergeOptions(RequestOptions requestOptions)
            {
                var data = new Dictionary<string, string>();
                Data?.ForEach(keyValuePair => { data[keyValuePair.Key] = keyValuePair.Value; });
                requestOptions.Data?.ForEach(keyValuePair => { data[keyValuePair.Key] = keyValuePair.Value; });

                var headers = new Dictionary<string, string>();
                Headers?.ForEach(keyValuePair => { headers[keyValuePair.Key] = keyValuePair.Value; });
                requestOptions.Headers?.ForEach(keyValuePair => { headers[keyValuePair.Key] = keyValuePair.Value; });

                return new RequestOptions()
                {
                    Credentials = requestOptions.Credentials ?? Credentials,
                    Data = data,
                    DataType = requestOptions.DataType ?? DataType,
                    Timeout = requestOptions.Timeout ?? Timeout,
                    Method = requestOptions.Method ?? Method,
                    Headers = headers,
                    Url = requestOptions.Url,
                };
            }
        }

        private struct OptionsKey : IComparable<OptionsKey>, IEquatable<OptionsKey>
        {
            public OptionsKey(string domain, string path)
            {
                Domain = domain;
                Path = path;
            }

            private string Domain { get; }
            private string Path { get; }

            public bool Match(Uri url)
            {
                // Matches the host itself or any subdomain: "example.com" matches
                // "api.example.com" but not "badexample.com". A key with a leading dot, such as
                // ".example.com", matches only subdomains.
                var domainMatch = (Domain == "*" || url.Host.Equals(Domain, StringComparison.Ordinal)
                    || url.Host.EndsWith(Domain.StartsWith(".") ? Domain : "." + Domain, StringComparison.Ordinal));
                // The prefix is tested against path plus query, so "/api" also matches "/apiv2"
                // and "/api?x=1".
                var pathMatch = (Path == "*" || url.PathAndQuery.StartsWith(Path, StringComparison.Ordinal));
                return domainMatch && pathMatch;
            }

            public int CompareTo(OptionsKey other)
            {
                // Ignores case, while Equals does not. SortedDictionary uses this comparison, so
                // keys differing only in letter case share one entry.
                var pathResult = string.Compare(Path, other.Path, StringComparison.OrdinalIgnoreCase);
                if (pathResult != 0)
                {
                    return pathResult;
                }
                return string.Compare(Domain, other.Domain, StringComparison.OrdinalIgnoreCase);
            }

            public bool Equals(OptionsKey other)
            {
                return string.Equals(Domain, other.Domain) && string.Equals(Path, other.Path);
            }

            public override bool Equals(object obj)
            {
                if (obj is OptionsKey options)
                {
                    return Equals(options);
                }
                return false;
            }

            public override int GetHashCode()
            {
                return ((Domain != null ? Domain.GetHashCode() : 0) * 397) ^ (Path != null ? Path.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Converts JSON into script values: objects become VRecord, arrays become object[],
        /// integers become long and floats become double.
        /// </summary>
        public static class JsonConverter
        {
            public static async Task<object> LoadObjectAsync(Stream stream)
            {
                // Reads the whole stream into a token tree first. Disposing the reader also closes
                // the response stream.
                using (var sr = new StreamReader(stream))
                using (var jp = new JsonTextReader(sr))
                {
                    var obj = await JToken.ReadFromAsync(jp, CancellationToken.None).ConfigureAwait(false);
                    return ToObject(obj);
                }
            }

            public static object ToObject(string json)
            {
                var token = JToken.Parse(json);
                return ToObject(token);
            }

            public static object ToObject(JToken jsonToken)
            {
                // Json.NET's default reader settings turn ISO-like date strings into Date tokens,
                // hence the DateTime case. JSON null and any unlisted token type return null.
                switch (jsonToken.Type)
                {
                    case JTokenType.Object:
                        return ToVRecord((JObject)jsonToken);
                    case JTokenType.Array:
                        return ToArray((JArray)jsonToken);
                    case JTokenType.Integer:
                        return jsonToken.Value<long>();
                    case JTokenType.Float:
                        return jsonToken.Value<double>();
                    case JTokenType.String:
                        return jsonToken.Value<string>();
                    case JTokenType.Boolean:
                        return jsonToken.Value<bool>();
                    case JTokenType.Date:
                        return jsonToken.Value<DateTime>();
                }
                return null;
            }

            private static VRecord ToVRecord(JObject jsonObjectToken)
            {
                // Works in two passes, because the record definition needs each property's value
                // type before the record can exist. Converted values are buffered, then assigned
                // by index in property order.
                var recordDefinitionBuilder = new VRecordDefinition.Builder();
                var propertyValues = new List<Value>(jsonObjectToken.Count);
                foreach (var property in jsonObjectToken.Properties())
                {
                    // Nested objects and arrays are converted recursively before being wrapped,
                    // and the wrapped value's type becomes the element's type.
                    var value = Value.Converter.ToValue(ToObject(property.Value));
                    propertyValues.Add(value);
                    recordDefinitionBuilder.Add(new VElementDefinition(property.Name, (ixrinia.Objects.ValueType)value.Type));
                }
                var record = new VRecord(recordDefinitionBuilder.Build());
                for (var i = 0; i < propertyValues.Count; i++)
                {
                    record[i].Value = propertyValues[i];
                }
                return record;
            }

            private static object[] ToArray(JArray jsonArrayToken)
            {
                // Elements are converted recursively but are not wrapped as Value, unlike record
                // properties.
                return jsonArrayToken.Select(ToObject).ToArray();
            }
        }
    }
}
