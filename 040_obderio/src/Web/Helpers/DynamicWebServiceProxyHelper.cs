/*
 * Extension methods that drive a DynamicWebServiceProxy. WebDescription assigns the WSDL. WebCall
 * and GetParameterTypeName reflect over the proxy assembly to find the generated client type, the
 * one deriving from SoapHttpClientProtocolExtended, and read the operation's parameters. WebCall
 * converts each argument to its parameter type, queues it on the proxy and invokes the call. Both
 * methods write the found type's name into the proxy's TypeName. WebDescription and WebCall throw
 * NotSupportedException when the license disallows web service support.
 */
using System;
using System.Reflection;
using ixrinia.License;
using ixrinia.Tools.Web.Services.DynamicProxy;
using ixrinia.Tools.Web.Services.Extensions;

namespace obderio.Web.Helpers
{
    public static class DynamicWebServiceProxyHelper
    {
        public static object CreateObject(this DynamicWebServiceProxy wsp, string strTypeName)
        {
            return wsp.CreateObject(strTypeName);
        }

        public static void WebDescription(this DynamicWebServiceProxy wsp, string strWsdl, string strOperation, string strAlias)
        {
            if (!LicenseSingleton.License.IsWebServiceSupportAllowed)
            {
                throw new NotSupportedException();
            }

            wsp.EnableMessageAccess = true;
            wsp.Wsdl = strWsdl;
            // Reading the assembly's types here means any exception from ProxyAssembly or GetTypes
            // is raised by this call rather than by a later WebCall.
            wsp.ProxyAssembly.GetTypes();
        }

        public static object WebCall(this DynamicWebServiceProxy wsp, string strOperation, object[] arguments)
        {
            if (!LicenseSingleton.License.IsWebServiceSupportAllowed)
            {
                throw new NotSupportedException();
            }

            if (wsp != null)
            {
                Type[] objects = wsp.ProxyAssembly.GetTypes();
                Type type = null;
                // Only the first type whose direct base is SoapHttpClientProtocolExtended is used;
                // a type deriving through a further class is not matched.
                foreach (Type candidateType in objects)
                {
                    if (candidateType.BaseType ==typeof (SoapHttpClientProtocolExtended))
                    {
                        type = candidateType;
                        wsp.TypeName = candidateType.Name;
                        break;
                    }
                }
                wsp.MethodName = strOperation;
                wsp.Url = new Uri(wsp.Url.AbsoluteUri);
                MethodInfo[] mi = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                ParameterInfo[] methodParameters = null;
                // An operation named X matches a method named X or CallX, whichever the loop
                // reaches first. On a CallX match, MethodName is rewritten so InvokeCall targets
                // the prefixed method.
                foreach (MethodInfo method in mi)
                {
                    if (method.Name == wsp.MethodName)
                    {
                        methodParameters = method.GetParameters();
                        break;
                    }
                    if (method.Name=="Call" + wsp.MethodName)
                    {
                        methodParameters = method.GetParameters();
                        wsp.MethodName = "Call" + wsp.MethodName;
                        break;
                    }
                }

                if (methodParameters == null)
                {
                    throw new Exception("Couldn't find the operation inside a Web service you were trying to call.");
                }

                // Arguments pair with parameters by position. Out parameters receive the value
                // unchanged, and all others go through Convert.ChangeType, so "5" for an int
                // parameter is sent as 5.
                int i = 0;
                foreach (object param in arguments)
                {
                    Object o = param;
                    if (!methodParameters[i].IsOut)
                    {
                        o = Convert.ChangeType(param, methodParameters[i].ParameterType);
                    }
                    wsp.AddParameter(o);
                    i++;
                }
                return wsp.InvokeCall();
            }

            return null;
        }

        public static string GetParameterTypeName(this DynamicWebServiceProxy wsp, string strOperation, int index)
        {
            if (wsp != null)
            {
                Type[] objects = wsp.ProxyAssembly.GetTypes();
                Type type = null;
                foreach (Type candidateType in objects)
                {
                    if (candidateType.BaseType == typeof (SoapHttpClientProtocolExtended))
                    {
                        type = candidateType;
                        wsp.TypeName = candidateType.Name;
                        break;
                    }
                }
                MethodInfo[] mi = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                ParameterInfo[] methodParameters = null;
                foreach (MethodInfo method in mi)
                {
                    if (method.Name == strOperation)
                    {
                        methodParameters = method.GetParameters();
                        break;
                    }
                }

                if (methodParameters == null)
                {
                    throw new Exception("Couldn't find the operation inside a Web service you were trying to call.");
                }

                // Unlike WebCall, only the exact operation name is matched here. Returns the short
                // type name, such as "Int32", of the parameter at the zero-based index.
                return methodParameters[index].ParameterType.Name;
            }

            return null;
        }
    }
}
