using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using ixrinia.Tools.Web.Services.Extensions;
using Microsoft.CSharp;

namespace ixrinia.Tools.Web.Services.DynamicProxy
{
    /// <summary>
    /// A SOAP client built at run time from a WSDL: the WSDL is imported into proxy classes (in this
    /// namespace, the service classes deriving from <see cref="SoapHttpClientProtocolExtended"/>),
    /// compiled in memory, and an operation is called by name with the parameters added before.
    /// </summary>
    public class DynamicWebServiceProxy
    {
        private readonly List<object> m_Parameters = new List<object>();
        private string m_Wsdl;
        private Assembly m_ProxyAssembly;

        /// <summary>
        /// Gets or sets whether the caller asked for access to the SOAP messages (a flag only; the
        /// messages are not recorded).
        /// </summary>
        public bool EnableMessageAccess { get; set; }

        /// <summary>
        /// Gets or sets the WSDL: its URL, a file name or the WSDL document itself. Setting it drops
        /// the proxy built from the previous one.
        /// </summary>
        public string Wsdl
        {
            get => m_Wsdl;
            set
            {
                m_Wsdl = value;
                m_ProxyAssembly = null;
                Url = null;
            }
        }

        /// <summary>
        /// Gets the compiled proxy classes of the WSDL, built on first use.
        /// </summary>
        public Assembly ProxyAssembly => m_ProxyAssembly ?? (m_ProxyAssembly = BuildProxyAssembly());

        /// <summary>
        /// Gets or sets the name of the service class whose operation is called.
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Gets or sets the name of the operation (method of the service class) to call.
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// Gets or sets the address of the service; the WSDL's SOAP address when not set.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// Creates an instance of a class of the proxy (a data class of the service), by its name.
        /// </summary>
        public object CreateObject(string typeName)
        {
            return Activator.CreateInstance(FindType(typeName));
        }

        /// <summary>
        /// Adds the next parameter of the call.
        /// </summary>
        public void AddParameter(object value)
        {
            m_Parameters.Add(value);
        }

        /// <summary>
        /// Calls <see cref="MethodName"/> of <see cref="TypeName"/> at <see cref="Url"/> with the
        /// parameters added, which are cleared for the next call.
        /// </summary>
        public object InvokeCall()
        {
            try
            {
                var type = FindType(TypeName);
                var client = (SoapHttpClientProtocol)Activator.CreateInstance(type);
                if (Url != null)
                {
                    client.Url = Url.AbsoluteUri;
                }

                var method = type.GetMethod(MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (method == null)
                {
                    throw new MissingMethodException(TypeName, MethodName);
                }

                try
                {
                    return method.Invoke(client, m_Parameters.ToArray());
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw e.InnerException;
                }
            }
            finally
            {
                m_Parameters.Clear();
            }
        }

        private Type FindType(string typeName)
        {
            return ProxyAssembly.GetTypes().FirstOrDefault(type => type.Name == typeName || type.FullName == typeName)
                ?? throw new TypeLoadException("The web service has no type '" + typeName + "'.");
        }

        private Assembly BuildProxyAssembly()
        {
            if (string.IsNullOrWhiteSpace(m_Wsdl))
            {
                throw new InvalidOperationException("No WSDL is given.");
            }

            ServiceDescription description;
            using (var reader = new StringReader(ReadWsdl(m_Wsdl)))
            {
                description = ServiceDescription.Read(reader);
            }

            var importer = new ServiceDescriptionImporter
            {
                ProtocolName = "Soap",
                Style = ServiceDescriptionImportStyle.Client,
                CodeGenerationOptions = System.Xml.Serialization.CodeGenerationOptions.GenerateProperties,
            };
            importer.AddServiceDescription(description, null, null);

            var codeNamespace = new CodeNamespace(typeof(DynamicWebServiceProxy).Namespace);
            var compileUnit = new CodeCompileUnit();
            compileUnit.Namespaces.Add(codeNamespace);
            var warnings = importer.Import(codeNamespace, compileUnit);
            if ((warnings & ServiceDescriptionImportWarnings.NoCodeGenerated) != 0)
            {
                throw new InvalidOperationException("The WSDL describes no SOAP service.");
            }

            // The service classes derive from the extended protocol.
            foreach (CodeTypeDeclaration type in codeNamespace.Types)
            {
                for (var i = 0; i < type.BaseTypes.Count; i++)
                {
                    if (type.BaseTypes[i].BaseType == typeof(SoapHttpClientProtocol).FullName)
                    {
                        type.BaseTypes[i] = new CodeTypeReference(typeof(SoapHttpClientProtocolExtended));
                    }
                }
            }

            var parameters = new CompilerParameters { GenerateInMemory = true };
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add("System.Xml.dll");
            parameters.ReferencedAssemblies.Add("System.Web.Services.dll");
            parameters.ReferencedAssemblies.Add(typeof(SoapHttpClientProtocolExtended).Assembly.Location);

            using (var provider = new CSharpCodeProvider())
            {
                var results = provider.CompileAssemblyFromDom(parameters, compileUnit);
                var error = results.Errors.Cast<CompilerError>().FirstOrDefault(e => !e.IsWarning);
                if (error != null)
                {
                    throw new InvalidOperationException("The web service proxy does not compile: " + error.ErrorText);
                }

                if (Url == null)
                {
                    Url = FindSoapAddress(description);
                }

                return results.CompiledAssembly;
            }
        }

        private static Uri FindSoapAddress(ServiceDescription description)
        {
            var location = description.Services.Cast<Service>()
                .SelectMany(service => service.Ports.Cast<Port>())
                .SelectMany(port => port.Extensions.OfType<SoapAddressBinding>())
                .Select(address => address.Location)
                .FirstOrDefault(address => !string.IsNullOrEmpty(address));
            return location != null ? new Uri(location) : null;
        }

        private static string ReadWsdl(string wsdl)
        {
            if (wsdl.TrimStart().StartsWith("<", StringComparison.Ordinal))
            {
                return wsdl;
            }

            if (Uri.TryCreate(wsdl, UriKind.Absolute, out var uri) && !uri.IsFile)
            {
                using (var client = new WebClient())
                {
                    return client.DownloadString(uri);
                }
            }

            return File.ReadAllText(uri != null && uri.IsFile ? uri.LocalPath : wsdl);
        }
    }
}
