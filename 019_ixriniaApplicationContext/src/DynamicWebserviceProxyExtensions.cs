/*
 * Drives a DynamicWebServiceProxy by reflecting over the types in its proxy assembly.
 * WebDescription sets the WSDL and enumerates ProxyAssembly's types. WebCall finds the first type
 * whose direct base is SoapHttpClientProtocolExtended, resolves the operation on it, converts the
 * arguments to the parameter types, queues them with AddParameter and calls InvokeCall.
 * GetParameterTypeName repeats the same type lookup to report the type name of one parameter.
 */
using System;
using System.Reflection;
using ixrinia.Tools.Web.Services.DynamicProxy;
using ixrinia.Tools.Web.Services.Extensions;

namespace ixrinia.ApplicationContext
{
    public static class DynamicWebServiceProxyExtensions
    {
        /// <summary>
        /// Creates an instance of the named type from the web service proxy.
        /// </summary>
        /// <param name="strTypeName">Type Name ,for example: SimpleService.MainService</param>
        public static object CreateObject(this DynamicWebServiceProxy wsp, string strTypeName)
        {
            return wsp.CreateObject(strTypeName);
        }

        /// <summary>
        /// Implement web service call to get wsdl information 
        /// </summary>
        public static void WebDescription(this DynamicWebServiceProxy wsp, string strWsdl, string strOperation, string strAlias)
        {
            wsp.EnableMessageAccess = true;
            wsp.Wsdl = strWsdl;
            wsp.ProxyAssembly.GetTypes();
        }

        /// <summary>
        /// Call web services method to access the SOAP interface
        /// </summary>
        /// <param name="strOperation">method name </param>
        /// <param name="arguments">list of method parameters value</param>
        public static object WebCall(this DynamicWebServiceProxy wsp, string strOperation, object[] arguments)
        {
            if (wsp != null)
            {
                Type[] type = null;
                type = wsp.ProxyAssembly.GetTypes();
                Type matchServiceType = null;

                foreach (Type t in type)
                {
                    // Only a direct base-class match counts, and the first such type wins. A class
                    // deriving from SoapHttpClientProtocolExtended through an intermediate class
                    // is not picked. The chosen type's name is also stored on wsp.TypeName.
                    if (t.BaseType == typeof(SoapHttpClientProtocolExtended))
                    {
                        matchServiceType = t;
                        wsp.TypeName = t.Name;
                        break;
                    }
                }
                wsp.MethodName = strOperation;
                wsp.Url = new Uri(wsp.Url.AbsoluteUri);
                MethodInfo[] methods = matchServiceType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

                ParameterInfo[] methodParameters = null;

                // Methods are scanned in GetMethods order, and the first whose name equals the
                // operation, or "Call" plus the operation, wins. In the second case MethodName is
                // rewritten; for example, GetQuote binds to CallGetQuote.
                foreach (MethodInfo methodInfo in methods)
                {
                    if (methodInfo.Name == wsp.MethodName)
                    { methodParameters = methodInfo.GetParameters(); break; }
                    else if (methodInfo.Name == "Call" + wsp.MethodName)
                    {
                        methodParameters = methodInfo.GetParameters();
                        wsp.MethodName = "Call" + wsp.MethodName;
                        break;
                    }

                }

                if (methodParameters == null)
                {
                    throw new Exception("Couldn't find the operation inside a Web service you were trying to call.");
                }

                int num = 0;
                // Arguments are matched to parameters by position, so there must be no more
                // arguments than the operation has parameters.
                foreach (object obj in arguments)
                {
                    object correctlyTypedValue = obj;

                    // Out parameters keep the caller's value unconverted. Others go through
                    // Convert.ChangeType, so "42" becomes 42 for an int parameter, and a value
                    // that cannot convert throws.
                    if (!methodParameters[num].IsOut) correctlyTypedValue = Convert.ChangeType(obj, methodParameters[num].ParameterType);
                    wsp.AddParameter(correctlyTypedValue);
                    num++;
                }

                // Returns whatever InvokeCall yields. A null wsp makes WebCall return null without
                // touching the proxy.
                return wsp.InvokeCall();
            }
            return null;
        }

        public static string GetParameterTypeName(this DynamicWebServiceProxy wsp, string strOperation, int index)
        {
            if (wsp != null)
            {
                Type[] type = null;
                type = wsp.ProxyAssembly.GetTypes();
                Type matchServiceType = null;

                foreach (Type t in type)
                {
                    if (t.BaseType == typeof(SoapHttpClientProtocolExtended))
                    {
                        matchServiceType = t;
                        wsp.TypeName = t.Name;
                        break;
                    }
                }

                MethodInfo[] methods = matchServiceType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

                ParameterInfo[] methodParameters = null;

                foreach (MethodInfo methodInfo in methods)
                {
                    // Only the exact operation name is matched here; the Call-prefixed form that
                    // WebCall also tries is not.
                    if (methodInfo.Name == strOperation)
                    { methodParameters = methodInfo.GetParameters(); break; }
                }

                if (methodParameters == null)
                {
                    throw new Exception("Couldn't find the operation inside a Web service you were trying to call.");
                }
                else
                {
                    // index is zero-based into the declared parameters; an int parameter reports
                    // "Int32".
                    return methodParameters[index].ParameterType.Name;
                }
            }
            return null;
        }
    }
}
