/*
 * Exercises the web-service path against a SOAP calculator served by a local HttpListener on a
 * background thread. The service serves the WSDL with its own address on GET and answers Add on
 * POST. It queues every request so tests can check what the client sent and in which order. Tests
 * point DynamicWebServiceProxy at the WSDL and call Add, and expect a SOAP fault to surface as
 * SoapException. They check that an ApplicationObject with a bare LicenseProvider refuses web
 * calls before any request goes out. They also check that HostLicenseConfigurator stops early when
 * nothing listens on its RPC port.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.Tools.Web.Services.DynamicProxy;
using ixrinia.Utilities;
using Xunit;
using HostLicenseConfigurator = ixrinia.ApplicationContext.HostLicenseConfigurator;

namespace ixrinia.Tests
{
    public class ApplicationContextWebServiceTests
    {
        /// <summary>
        /// A SOAP service on a loopback port: GET gives the WSDL (Data/calculator.wsdl, its address
        /// filled in), POST answers the Add operation with a+b, or a SOAP fault when b is 0.
        /// </summary>
        private sealed class CalculatorService : IDisposable
        {
            private readonly HttpListener m_Listener = new HttpListener();
            private readonly string m_Wsdl;

            public CalculatorService()
            {
                // Binding to port 0 lets the OS pick a free loopback port. The probe is stopped at
                // once so the HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                Url = "http://127.0.0.1:" + port + "/calculator/";
                // The {ADDRESS} placeholder becomes Url, so the service address the proxy learns
                // from the WSDL is this listener, as the first test checks through proxy.Url.
                m_Wsdl = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "calculator.wsdl")).Replace("{ADDRESS}", Url);
                m_Listener.Prefixes.Add(Url);
                m_Listener.Start();
                // A background thread, so a listener still blocking does not keep the test process
                // alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Url { get; }

            public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

            private void Serve()
            {
                while (m_Listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContext throws once Dispose closes the listener, and returning then
                        // ends the thread.
                        context = m_Listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // Entries read "METHOD SOAPAction body". The header keeps its quotes, hence
                    // the quoted action URI in the test. A GET has no header or body.
                    Requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Headers["SOAPAction"] + " " + body);
                    string reply = m_Wsdl;
                    if (context.Request.HttpMethod == "POST")
                    {
                        // Both tags must hold integer text, e.g. <a>2</a><b>3</b> gives a = 2, b =
                        // 3 and the reply 5.
                        int a = int.Parse(Between(body, "<a>", "</a>")), b = int.Parse(Between(body, "<b>", "</b>"));
                        reply = b == 0
                            ? "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>b must not be 0</faultstring></soap:Fault>"
                            : "<AddResponse xmlns=\"http://tempuri.org/calc\"><AddResult>" + (a + b) + "</AddResult></AddResponse>";
                        reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + reply + "</soap:Body></soap:Envelope>";
                        // A SOAP 1.1 fault goes back with HTTP 500, a normal answer with 200.
                        context.Response.StatusCode = b == 0 ? 500 : 200;
                    }
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            private static string Between(string text, string start, string end)
            {
                // For "<a>2</a>", from is the index just after "<a>" and the substring runs up to
                // "</a>", giving "2". Both tags must be present.
                int from = text.IndexOf(start, StringComparison.Ordinal) + start.Length;
                return text.Substring(from, text.IndexOf(end, from, StringComparison.Ordinal) - from);
            }

            public void Dispose() => m_Listener.Close();
        }

        [Fact]
        public void AWebMethodIsCalledThroughTheProxyBuiltFromTheServicesWsdl()
        {
            using (var service = new CalculatorService())
            {
                var proxy = new DynamicWebServiceProxy();

                proxy.WebDescription(service.Url + "?wsdl", "Add", string.Empty);
                // The arguments go as strings and reach the body as <a>2</a><b>3</b>. The answer
                // is compared with the int 5.
                var result = proxy.WebCall("Add", new object[] { "2", "3" });

                Assert.Equal(5, result);
                Assert.Equal(new Uri(service.Url), proxy.Url);
                Assert.Equal(2, service.Requests.Count);
                Assert.True(service.Requests.TryDequeue(out var wsdlRequest));
                Assert.StartsWith("GET", wsdlRequest);
                Assert.True(service.Requests.TryDequeue(out var call));
                Assert.Contains("\"http://tempuri.org/calc/Add\"", call);
                Assert.Contains("<a>2</a><b>3</b>", call);
            }
        }

        [Fact]
        public void ASoapFaultOfTheServiceReachesTheCaller()
        {
            using (var service = new CalculatorService())
            {
                var proxy = new DynamicWebServiceProxy();
                proxy.WebDescription(service.Url + "?wsdl", "Add", string.Empty);

                // ThrowsAny also accepts subclasses of SoapException. The service's fault string
                // must appear in the message.
                var fault = Assert.ThrowsAny<SoapException>(() => proxy.WebCall("Add", new object[] { 2, 0 }));

                Assert.Contains("b must not be 0", fault.Message);
                // Assert.Throws needs exactly System.Exception for an operation the WSDL does not
                // offer.
                Assert.Throws<Exception>(() => proxy.WebCall("Subtract", new object[] { 2, 1 }));
            }
        }

        [Fact]
        public void WithoutLicenceTheAppObjectCallsNoWebService()
        {
            using (var service = new CalculatorService())
            {
                // Every dependency but a fresh LicenseProvider is null, and that provider is
                // expected to hold no web licence.
                var app = new ApplicationObject(null, null, null, null, null, null, null, new LicenseProvider(), null, null, null, null, null);

                Assert.Throws<NewlookRuntimeEnumException<ixrinia.Resources.RuntimeErrors>>(() => app.WebDescription(service.Url + "?wsdl", "Add"));
                Assert.Throws<NewlookRuntimeEnumException<ixrinia.Resources.RuntimeErrors>>(() => app.WebCall("Add", 0, 2, 3));
                // No recorded request shows the refusal comes before any HTTP traffic, even the
                // WSDL fetch.
                Assert.Empty(service.Requests);
            }
        }

        [Fact]
        public void TheHostLicenceConfigurationFailsWhenTheRemoteCommandServerRefuses()
        {
            // A port found free and released again, so the connection to it is expected to be
            // refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var connection = new Connection { InternetAddress = "127.0.0.1", RPCPort = (ushort)port, HostCodePage = 37, Username = "USER", Password = "PASSWORD" };
            var configurator = new HostLicenseConfigurator();
            configurator.setSmartClientCount(5);
            configurator.setSmartClientKey("123456ABCDEF654321");

            // The status must show the TCP/IP start but neither the key step nor the finish, so
            // the failure ends the sequence at the connection.
            var applied = configurator.setLicense(connection);

            Assert.False(applied);
            Assert.StartsWith("Initializing TCP/IP.", configurator.getStatus());
            Assert.DoesNotContain("Add license key", configurator.getStatus());
            Assert.DoesNotContain("Finished.", configurator.getStatus());
            configurator.Dispose();
        }
    }
}
