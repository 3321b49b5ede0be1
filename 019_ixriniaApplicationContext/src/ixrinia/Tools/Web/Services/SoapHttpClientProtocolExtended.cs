using System.Web.Services.Protocols;

namespace ixrinia.Tools.Web.Services.Extensions
{
    /// <summary>
    /// The base class of the SOAP client proxies that DynamicWebServiceProxy generates from a WSDL;
    /// it tells the generated service classes apart from the data classes of the same proxy.
    /// </summary>
    public class SoapHttpClientProtocolExtended : SoapHttpClientProtocol
    {
    }
}
