/*
 * Hosts the ASP.NET application in its own application domain and feeds it requests from an
 * HttpListener in the calling process. Start launches a thread that serves settings over a pipe,
 * creates the ApplicationWorker in the new domain, binds the listener to the first port that
 * starts, and then runs a listener thread that queues each request to the thread pool. Each
 * request is copied into a serializable RequestData and passed to the worker. There a
 * ListenerWorkerRequest runs it through HttpRuntime and buffers the status, headers and body into
 * a ResponseData, which is copied back onto the listener's response. m_Lock guards starting,
 * stopping and replacing the worker, while m_Stopping tells the listener and pipe loops to end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using ixrinia.Configuration;
using ixrinia.Utilities;
using obderio.Interfaces;
using obderio.Web.Configuration;

namespace obderio
{
    /// <summary>
    /// Runs the obderio application inside the calling process: the application is hosted with
    /// ASP.NET's own hosting (ApplicationHost / HttpRuntime) in its application domain, an
    /// HttpListener on a free port of the given range hands it the requests, and the solution's
    /// settings are served to it through the pipe "EmbeddedServerSettingsPipe_&lt;process id&gt;"
    /// that ConfigurationProvider reads.
    /// </summary>
    public class EmbeddedServer : IEmbeddedServer, IDisposable
    {
        /// <summary>
        /// ServeSettings appends the process id to this prefix, so each hosting process gets its
        /// own pipe, and a reader must build the same name.
        /// </summary>
        public const string SettingsPipeName = "EmbeddedServerSettingsPipe_";

        /// <summary>
        /// Serializes Start, Stop and the replacement of a worker in Process; the background loops
        /// read only m_Stopping, without taking the lock.
        /// </summary>
        private readonly object m_Lock = new object();
        private HttpListener m_Listener;
        private Thread m_ListenerThread;
        private Thread m_PipeThread;
        /// <summary>
        /// The pipe instance currently waiting for a client, kept so that Stop can dispose it.
        /// </summary>
        private NamedPipeServerStream m_WaitingPipe;
        /// <summary>
        /// A proxy to the worker that lives in the application's domain; Process replaces it when
        /// that domain has gone away.
        /// </summary>
        private ApplicationWorker m_Worker;
        /// <summary>
        /// Volatile because the listener and pipe threads poll it outside m_Lock.
        /// </summary>
        private volatile bool m_Stopping;

        /// <param name="settings">The solution's settings the application runs with.</param>
        /// <param name="userConfiguration">The user's common sign-on.</param>
        /// <param name="basePath">The folder of the application (Global.asax, web.config, Views, bin),
        /// or the folder holding it as "obderio".</param>
        /// <param name="portStart">The first port to try.</param>
        /// <param name="portEnd">The last port to try.</param>
        /// <param name="random">Whether to try the ports in random order rather than ascending.</param>
        /// <param name="localOnly">Whether only this machine may connect.</param>
        public EmbeddedServer(ISettings settings, ICommonUserConfiguration userConfiguration, string basePath, int portStart, int portEnd, bool random, bool localOnly)
        {
            Settings = settings;
            UserConfiguration = userConfiguration;
            BasePath = basePath;
            PortStart = portStart;
            PortEnd = portEnd;
            Random = random;
            LocalOnly = localOnly;
        }

        public ISettings Settings { get; }

        public ICommonUserConfiguration UserConfiguration { get; }

        public string BasePath { get; }

        public int PortStart { get; }

        public int PortEnd { get; }

        public bool Random { get; }

        public bool LocalOnly { get; }

        /// <summary>
        /// StartListener sets this to the bound port and Stop resets it to 0.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Gets the folder the application runs from.
        /// </summary>
        public string PhysicalPath
        {
            get
            {
                // A null or empty BasePath means the current directory. Example: for BasePath
                // "web" with no web/Global.asax, the result is the full path of web/obderio.
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(BasePath) ? "." : BasePath);
                return File.Exists(Path.Combine(basePath, "Global.asax")) ? basePath : Path.Combine(basePath, "obderio");
            }
        }

        /// <summary>
        /// Always names localhost, even when the listener is bound to every address; before Start
        /// the port is 0.
        /// </summary>
        public Uri Uri => new Uri(string.Format("http://localhost:{0}/", Port));

        /// <summary>
        /// Gets the address on the machine's first network address (this machine's name when it has
        /// none).
        /// </summary>
        public Uri RemoteUri
        {
            get
            {
                // Only IPv4 addresses that are not loopback qualify, and the DNS lookup is
                // repeated on every read of this property.
                var address = Dns.GetHostAddresses(Dns.GetHostName())
                    .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip));
                return new Uri(string.Format("http://{0}:{1}/", address?.ToString() ?? Dns.GetHostName(), Port));
            }
        }

        /// <summary>
        /// Starts the settings pipe, the application and the listener on the first free port.
        /// </summary>
        public void Start()
        {
            // Under the lock, a second Start that finds m_Listener set returns at once; the server
            // can only start again after Stop clears m_Listener.
            lock (m_Lock)
            {
                if (m_Listener != null)
                {
                    return;
                }

                // Cleared here because an earlier Stop left it set, and both loops exit as soon as
                // they see it.
                m_Stopping = false;
                // The pipe thread starts before the application domain is created, so the settings
                // are already being served while the application starts up.
                m_PipeThread = new Thread(ServeSettings) { IsBackground = true, Name = "obderio settings" };
                m_PipeThread.Start();

                // The worker exists before any port is bound, so no request can arrive without
                // one; Listen reads m_Listener, so that field is set before its thread starts.
                m_Worker = CreateWorker();
                m_Listener = StartListener();
                m_ListenerThread = new Thread(Listen) { IsBackground = true, Name = "obderio listener" };
                m_ListenerThread.Start();
                DebugSingleton.Trace("obderio serves {0} at {1}", PhysicalPath, Uri);
            }
        }

        /// <summary>
        /// Stops listening, unloads the application and closes the settings pipe.
        /// </summary>
        public void Stop()
        {
            lock (m_Lock)
            {
                // Set first, so the listener loop ends and a failing Process rethrows instead of
                // creating a new worker.
                m_Stopping = true;
                try
                {
                    // Closing the listener makes the blocked GetContext in Listen throw, which
                    // ends that thread.
                    m_Listener?.Close();
                }
                catch (ObjectDisposedException)
                {
                }

                m_Listener = null;

                try
                {
                    // Unloaded from here: on Mono, HttpRuntime.UnloadAppDomain called across the
                    // domains also unloads the calling domain.
                    var domain = m_Worker?.Domain;
                    if (domain != null)
                    {
                        AppDomain.Unload(domain);
                    }
                }
                catch (Exception e) when (e is AppDomainUnloadedException || e is System.Runtime.Remoting.RemotingException || e is CannotUnloadAppDomainException)
                {
                }
                catch (ThreadAbortException)
                {
                    // Mono aborts the unloading thread once it has called into the domain; the
                    // caller (the IDE) carries on.
                    Thread.ResetAbort();
                }

                // Requests still in flight hold their own reference to the old worker; they fail
                // with a remoting or unloaded exception, which Process rethrows because m_Stopping
                // is set.
                m_Worker = null;
                // Disposes the pipe that the settings thread is waiting on; that thread's catch
                // returns once m_Stopping is set.
                m_WaitingPipe?.Dispose();
                m_WaitingPipe = null;
                // With Port at 0, Uri and RemoteUri no longer name the old port.
                Port = 0;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// The settings document as the application reads it.
        /// </summary>
        public string SettingsXml()
        {
            // Built anew on each call, so every pipe connection gets the settings as they are at
            // that moment.
            return HttpSettings.From(Settings, UserConfiguration).Serialize();
        }

        private ApplicationWorker CreateWorker()
        {
            // Creates a new application domain rooted at PhysicalPath, with virtual path "/", and
            // returns a proxy to an ApplicationWorker made there; the cast works because the
            // worker is a MarshalByRefObject.
            var worker = (ApplicationWorker)ApplicationHost.CreateApplicationHost(typeof(ApplicationWorker), "/", PhysicalPath);
            // The physical path is passed across explicitly because the worker in the other domain
            // holds no reference to this server.
            worker.Initialize(PhysicalPath);
            return worker;
        }

        private HttpListener StartListener()
        {
            // The range may be given in either order. Example: PortStart 5002 and PortEnd 5000
            // give a start of 5000 and a count of 3, so the ports tried are 5000, 5001 and 5002.
            var ports = Enumerable.Range(Math.Min(PortStart, PortEnd), Math.Abs(PortEnd - PortStart) + 1).ToList();
            if (Random)
            {
                var random = new Random();
                // Ordering by a fresh random key for each port shuffles the list.
                ports = ports.OrderBy(port => random.Next()).ToList();
            }

            // Ports outside 1 to IPEndPoint.MaxPort are skipped rather than failing the whole
            // range.
            foreach (var port in ports.Where(port => port > 0 && port <= IPEndPoint.MaxPort))
            {
                var listener = new HttpListener();
                listener.Prefixes.Add(LocalOnly ? string.Format("http://localhost:{0}/", port) : string.Format("http://+:{0}/", port));
                if (LocalOnly)
                {
                    listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                }

                try
                {
                    // Start throws when the port is taken or the prefix cannot be registered; that
                    // listener is then closed and the next port is tried.
                    listener.Start();
                    Port = port;
                    return listener;
                }
                catch (Exception e) when (e is HttpListenerException || e is SocketException)
                {
                    listener.Close();
                }
            }

            // Also reached when every port in the range was out of bounds.
            throw new InvalidOperationException(string.Format("No free port from {0} to {1}.", PortStart, PortEnd));
        }

        private void Listen()
        {
            // The listener is read once; Stop nulls the field, but this local keeps the listener
            // this thread was started for.
            var listener = m_Listener;
            while (!m_Stopping && listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Blocks until a request arrives; the exceptions caught below come after Stop
                    // closes the listener, and they end the thread.
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                // Each request is handled on the thread pool so that accepting connections goes on
                // meanwhile; context is a new local in each iteration, so each closure gets its
                // own request.
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                // Non-loopback clients get 403 even though the prefixes name only local hosts; the
                // finally block still closes the response.
                if (LocalOnly && !IPAddress.IsLoopback(context.Request.RemoteEndPoint.Address))
                {
                    context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                    return;
                }

                var request = RequestData.From(context.Request);
                var response = Process(request);
                // The whole body is written in one go, and finally closes the response on every
                // path.
                response.WriteTo(context.Response);
            }
            catch (Exception e)
            {
                DebugSingleton.Trace("obderio request failed: {0}", e.Message);
                try
                {
                    // Setting the status throws InvalidOperationException once headers have gone
                    // out, for example after WriteTo has started the body; the exception is
                    // ignored and the response is only closed.
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                catch (InvalidOperationException)
                {
                }
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is IOException)
                {
                }
            }
        }

        /// <summary>
        /// Hands the request to the application; an application domain that ASP.NET has unloaded
        /// (after a change of its files) is replaced once.
        /// </summary>
        private ResponseData Process(RequestData request)
        {
            // The worker is read once, so that after a failure the lock can tell whether another
            // thread has already replaced this same worker.
            var worker = m_Worker;
            try
            {
                return worker.Process(request);
            }
            catch (Exception e) when (e is AppDomainUnloadedException || e is System.Runtime.Remoting.RemotingException)
            {
                lock (m_Lock)
                {
                    if (m_Stopping)
                    {
                        throw;
                    }

                    // Only the first thread to fail creates a new domain. Example: two requests
                    // fail on worker A; the first sets m_Worker to B, and the second finds
                    // m_Worker is no longer A and uses B.
                    if (m_Worker == worker)
                    {
                        m_Worker = CreateWorker();
                    }

                    worker = m_Worker;
                }

                // The retry runs outside the lock and without a catch, so a second failure reaches
                // Handle, which answers 500.
                return worker.Process(request);
            }
        }

        /// <summary>
        /// Answers every connection to the settings pipe with the current settings document.
        /// </summary>
        private void ServeSettings()
        {
            // The name combines the prefix with the id of this process, which also hosts the
            // application domain, so a reader in that domain can rebuild it.
            var pipeName = SettingsPipeName + System.Diagnostics.Process.GetCurrentProcess().Id;
            while (!m_Stopping)
            {
                NamedPipeServerStream pipe;
                try
                {
                    // MaxAllowedServerInstances allows a new instance to wait while earlier
                    // connections are still being answered on the thread pool.
                    pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    m_WaitingPipe = pipe;
                    // Blocks until a client connects; the loop then creates the next instance
                    // straight away.
                    pipe.WaitForConnection();
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    if (m_Stopping)
                    {
                        return;
                    }

                    // A short pause keeps a lasting pipe error from spinning the loop.
                    Thread.Sleep(100);
                    continue;
                }

                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // The pipe is disposed after a single write, so each connection receives
                    // exactly one document.
                    using (pipe)
                    {
                        try
                        {
                            StreamString.WriteString(pipe, SettingsXml());
                        }
                        catch (Exception e)
                        {
                            DebugSingleton.Trace("obderio settings pipe: {0}", e.Message);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Writes and reads a string over a stream: its length in bytes (4 bytes, little endian),
        /// then its UTF-8 bytes.
        /// </summary>
        public static class StreamString
        {
            public static string ReadString(Stream stream)
            {
                // Reads exactly 4 bytes for the length and then exactly that many bytes; a stream
                // that ends early throws EndOfStreamException.
                var length = BitConverter.ToInt32(ReadBytes(stream, 4), 0);
                return Encoding.UTF8.GetString(ReadBytes(stream, length));
            }

            public static void WriteString(Stream stream, string text)
            {
                // A null string is sent as length 0 with no bytes, so the reader gets back an
                // empty string.
                var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                stream.Write(bytes, 0, bytes.Length);
                // Flushed so that the whole message is written before the caller disposes the
                // stream.
                stream.Flush();
            }

            private static byte[] ReadBytes(Stream stream, int count)
            {
                var buffer = new byte[count];
                var offset = 0;
                while (offset < count)
                {
                    // Read may return fewer bytes than asked for, so the loop goes on from offset
                    // until count bytes are in.
                    var read = stream.Read(buffer, offset, count - offset);
                    if (read <= 0)
                    {
                        throw new EndOfStreamException();
                    }

                    offset += read;
                }

                return buffer;
            }
        }

        /// <summary>
        /// A request as it crosses into the application's domain.
        /// </summary>
        [Serializable]
        public class RequestData
        {
            public string Verb;
            public string RawUrl;
            public string Path;
            public string Query;
            /// <summary>
            /// Each entry is a pair of name and value; a header with several values appears once
            /// per value.
            /// </summary>
            public string[][] Headers;
            public byte[] Body;
            public string RemoteAddress;
            public int RemotePort;
            public string LocalAddress;
            public int LocalPort;
            public string ServerName;

            /// <summary>
            /// Everything is copied into plain fields because the HttpListenerRequest itself is not
            /// sent into the other domain; the body is read in full here.
            /// </summary>
            public static RequestData From(HttpListenerRequest request)
            {
                byte[] body;
                using (var stream = new MemoryStream())
                {
                    if (request.HasEntityBody)
                    {
                        request.InputStream.CopyTo(stream);
                    }

                    body = stream.ToArray();
                }

                var rawUrl = request.RawUrl ?? "/";
                // Splits at the first "?". Example: "/a%20b?x=1" gives Path "/a b" and Query
                // "x=1"; only Path is unescaped.
                var queryIndex = rawUrl.IndexOf('?');
                return new RequestData
                {
                    Verb = request.HttpMethod,
                    RawUrl = rawUrl,
                    Path = Uri.UnescapeDataString(queryIndex < 0 ? rawUrl : rawUrl.Substring(0, queryIndex)),
                    Query = queryIndex < 0 ? string.Empty : rawUrl.Substring(queryIndex + 1),
                    Headers = request.Headers.AllKeys.SelectMany(name => request.Headers.GetValues(name).Select(value => new[] { name, value })).ToArray(),
                    Body = body,
                    RemoteAddress = request.RemoteEndPoint.Address.ToString(),
                    RemotePort = request.RemoteEndPoint.Port,
                    LocalAddress = request.LocalEndPoint.Address.ToString(),
                    LocalPort = request.LocalEndPoint.Port,
                    ServerName = request.Url.Host,
                };
            }
        }

        /// <summary>
        /// A response as it comes back from the application's domain.
        /// </summary>
        [Serializable]
        public class ResponseData
        {
            public int Status = (int)HttpStatusCode.OK;
            public string StatusDescription = "OK";
            public List<string[]> Headers = new List<string[]>();
            public byte[] Body = new byte[0];

            public void WriteTo(HttpListenerResponse response)
            {
                // Stays 200 "OK" if the application never calls SendStatus.
                response.StatusCode = Status;
                if (!string.IsNullOrEmpty(StatusDescription))
                {
                    response.StatusDescription = StatusDescription;
                }

                foreach (var header in Headers)
                {
                    // The listener does its own framing, so framing headers are dropped;
                    // Content-Length comes from Body below, and Content-Type and Location go
                    // through their dedicated properties.
                    switch (header[0].ToLowerInvariant())
                    {
                        case "content-length":
                        case "transfer-encoding":
                        case "connection":
                        case "keep-alive":
                            break;
                        case "content-type":
                            response.ContentType = header[1];
                            break;
                        case "location":
                            response.RedirectLocation = header[1];
                            break;
                        default:
                            response.AddHeader(header[0], header[1]);
                            break;
                    }
                }

                // The length is set before writing so that the listener sends a fixed-length body.
                response.ContentLength64 = Body.Length;
                response.OutputStream.Write(Body, 0, Body.Length);
            }
        }

        /// <summary>
        /// Runs in the application's domain: turns each request into an ASP.NET request and collects
        /// its response.
        /// </summary>
        public class ApplicationWorker : MarshalByRefObject
        {
            /// <summary>
            /// Set through the proxy by Initialize, which must be called before Process.
            /// </summary>
            private string m_PhysicalPath;

            public void Initialize(string physicalPath)
            {
                m_PhysicalPath = physicalPath;
            }

            public ResponseData Process(RequestData request)
            {
                var workerRequest = new ListenerWorkerRequest(request, m_PhysicalPath);
                // The request may finish on another thread, so WaitForEnd blocks until
                // EndOfRequest signals.
                HttpRuntime.ProcessRequest(workerRequest);
                workerRequest.WaitForEnd();
                // ResponseData is serializable, so the caller's domain receives a copy of it.
                return workerRequest.Response;
            }

            /// <summary>
            /// Gets the application's domain.
            /// </summary>
            public AppDomain Domain => AppDomain.CurrentDomain;

            public override object InitializeLifetimeService()
            {
                // A null lease means the proxy never expires, so a worker that sits idle for a
                // long time still answers calls from the other domain.
                return null;
            }
        }

        /// <summary>
        /// The ASP.NET side of one request.
        /// </summary>
        private sealed class ListenerWorkerRequest : HttpWorkerRequest
        {
            private readonly RequestData m_Request;
            private readonly string m_PhysicalPath;
            /// <summary>
            /// Collects the response body; WaitForEnd copies it into Response.Body.
            /// </summary>
            private readonly MemoryStream m_Body = new MemoryStream();
            private readonly ManualResetEvent m_Ended = new ManualResetEvent(false);

            public ListenerWorkerRequest(RequestData request, string physicalPath)
            {
                m_Request = request;
                // Adds a trailing separator so that GetAppPathTranslated names a directory.
                // Example: "app" becomes "app" followed by the separator.
                m_PhysicalPath = physicalPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? physicalPath : physicalPath + System.IO.Path.DirectorySeparatorChar;
            }

            public ResponseData Response { get; } = new ResponseData();

            public void WaitForEnd()
            {
                m_Ended.WaitOne();
                Response.Body = m_Body.ToArray();
            }

            public override string GetUriPath() => m_Request.Path;

            public override string GetQueryString() => m_Request.Query;

            public override byte[] GetQueryStringRawBytes() => Encoding.ASCII.GetBytes(m_Request.Query ?? string.Empty);

            public override string GetRawUrl() => m_Request.RawUrl;

            public override string GetHttpVerbName() => m_Request.Verb;

            // The listener frames the response itself: ASP.NET must not write a chunked body.
            public override string GetHttpVersion() => "HTTP/1.0";

            public override string GetProtocol() => "http";

            public override string GetRemoteAddress() => m_Request.RemoteAddress;

            public override int GetRemotePort() => m_Request.RemotePort;

            public override string GetLocalAddress() => m_Request.LocalAddress;

            public override int GetLocalPort() => m_Request.LocalPort;

            public override string GetServerName() => m_Request.ServerName;

            public override string GetAppPath() => HttpRuntime.AppDomainAppVirtualPath;

            public override string GetAppPathTranslated() => m_PhysicalPath;

            public override string GetFilePath() => m_Request.Path;

            /// <summary>
            /// Maps the URL path directly onto the application folder through MapPath.
            /// </summary>
            public override string GetFilePathTranslated() => MapPath(m_Request.Path);

            public override string GetPathInfo() => string.Empty;

            public override string MapPath(string virtualPath)
            {
                // Example: "~/Views/x.cshtml" becomes Views/x.cshtml with the platform's
                // separators, combined under the application folder.
                var relative = (virtualPath ?? string.Empty).TrimStart('/', '~').Replace('/', System.IO.Path.DirectorySeparatorChar);
                return System.IO.Path.Combine(m_PhysicalPath, relative);
            }

            public override string GetKnownRequestHeader(int index)
            {
                return FindHeader(GetKnownRequestHeaderName(index));
            }

            public override string GetUnknownRequestHeader(string name)
            {
                return FindHeader(name);
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                // Known headers are answered through GetKnownRequestHeader, so only the other
                // headers are listed here.
                return m_Request.Headers.Where(header => GetKnownRequestHeaderIndex(header[0]) < 0).ToArray();
            }

            public override string GetServerVariable(string name)
            {
                // No server variables are provided; every name yields null.
                return null;
            }

            public override byte[] GetPreloadedEntityBody() => m_Request.Body;

            public override int GetPreloadedEntityBodyLength() => m_Request.Body.Length;

            public override int GetTotalEntityBodyLength() => m_Request.Body.Length;

            /// <summary>
            /// RequestData.From read the whole body, so all of it is preloaded and ReadEntityBody
            /// has nothing more to give and returns 0.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() => true;

            public override int ReadEntityBody(byte[] buffer, int size) => 0;

            public override bool IsClientConnected() => true;

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Response.Status = statusCode;
                Response.StatusDescription = statusDescription;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                // Headers are only recorded here; WriteTo decides which ones reach the listener.
                Response.Headers.Add(new[] { GetKnownResponseHeaderName(index), value });
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                Response.Headers.Add(new[] { name, value });
            }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                // Output is buffered in memory until the request ends; nothing reaches the client
                // before then.
                m_Body.Write(data, 0, length);
            }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                using (var file = File.OpenRead(filename))
                {
                    SendResponseFromStream(file, offset, length);
                }
            }

            public override void SendResponseFromFile(IntPtr handle, long offset, long length)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Nothing to flush, because the buffered ResponseData is sent only after EndOfRequest.
            /// </summary>
            public override void FlushResponse(bool finalFlush)
            {
            }

            public override void EndOfRequest()
            {
                // Releases WaitForEnd in ApplicationWorker.Process.
                m_Ended.Set();
            }

            private void SendResponseFromStream(Stream stream, long offset, long length)
            {
                if (length < 0)
                {
                    // A negative length means "to the end of the file". Example: a 100-byte file
                    // with offset 40 gives a length of 60.
                    length = stream.Length - offset;
                }

                stream.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[64 * 1024];
                while (length > 0)
                {
                    // Reads at most 64 KB at a time; the int cast cannot overflow because Min
                    // never exceeds the buffer length.
                    var read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
                    if (read <= 0)
                    {
                        // A file shorter than offset plus length ends the copy early, without an
                        // error.
                        break;
                    }

                    m_Body.Write(buffer, 0, read);
                    length -= read;
                }
            }

            private string FindHeader(string name)
            {
                // Matches the name without regard to case and takes the first match; a missing
                // header yields null.
                return m_Request.Headers.FirstOrDefault(header => string.Equals(header[0], name, StringComparison.OrdinalIgnoreCase))?[1];
            }
        }
    }
}
