/*
 * Wraps a set of same-named method overloads and calls the one that fits a given argument list.
 * The constructor sorts the overloads by parameter count, and most members rely on that order.
 * Name and ReturnType come from the overload with the fewest parameters, Parameters from the one
 * with the most, and overload choice scans from fewest to most. Invoke picks an overload, converts
 * each argument with Converter, fills defaults and params arrays, calls it by reflection, and
 * writes converted ref and out values back into the caller's array.
 */
using ixrinia.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
namespace ixrinia.Objects
{
    [System.Diagnostics.DebuggerDisplay("MethodMetaInfo(Name: {Name} Type: {ReturnType}) Parameters: {Parameters}")]
    public class MethodMetaInfo
    {
        /// <summary>
        /// The array is copied before sorting, so the caller's array keeps its order. Array.Sort is
        /// not stable, so overloads with equal parameter counts have no fixed relative order. Name,
        /// ReturnType and Parameters read the first or last element, so they need at least one
        /// method.
        /// </summary>
        public MethodMetaInfo(MethodInfo[] methods)
        {
            m_MethodInfo = new MethodInfo[methods.Length];
            methods.CopyTo(m_MethodInfo, 0);
            Array.Sort(m_MethodInfo, (m1,m2) => m1.GetParameters().Length.CompareTo(m2.GetParameters().Length));
        }
        List<Attribute> m_Attributes;
        public List<Attribute> Attributes
        {
            get
            {
                // Built on first read and cached. An attribute found on several overloads is kept
                // once, judged by Attribute equality.
                if (m_Attributes == null)
                {
                    m_Attributes = new List<Attribute>();
                    foreach(MethodInfo method in m_MethodInfo)
                    {
                        foreach (Attribute attribute in method.GetCustomAttributes())
                        {
                            if (!m_Attributes.Contains(attribute))
                            {
                                m_Attributes.Add(attribute);
                            }
                        }
                    }
                }
                return m_Attributes;
            }
        }
        public bool ContainsOutRefParameters
        {
            get
            {
                foreach (MethodInfo method in m_MethodInfo)
                {
                    if (method.GetParameters().Any(parameter => (parameter.IsOut || parameter.ParameterType.IsByRef)))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public bool IsDeprecated
        {
            get
            {
                return Attributes.Any(attr => attr is NewlookDeprecatedAttribute);
            }
        }
        public bool IsObsolete
        {
            get
            {
                return Attributes.Any(attr => attr is NewlookObsoleteAttribute);
            }
        }
        public string Name
        {
            get
            {
                return m_MethodInfo[0].Name;
            }
        }
        public int MinParameterCount
        {
            get
            {
                // Starts at int.MaxValue so the first overload sets the minimum; an empty overload
                // set would return int.MaxValue. Example: overloads (int a) and (int a, int b = 0)
                // both give 1, so the result is 1.
                int minParameterCount = int.MaxValue;
                foreach (MethodInfo method in m_MethodInfo)
                {
                    minParameterCount = Math.Min(GetMinParameterCount(method), minParameterCount);
                }
                return minParameterCount;
            }
        }
        private ParameterInfo[] m_Parameters;
        public ParameterInfo[] Parameters
        {
            get
            {
                // Taken from the last overload after sorting, the one with the most parameters,
                // and cached on first read.
                return m_Parameters ?? (m_Parameters = m_MethodInfo[m_MethodInfo.Length - 1].GetParameters());
            }
        }

        // Calculate the minimum number of parameters required to call this method.
        private int GetMinParameterCount(MethodInfo methodInfo)
        {
            // Counts parameters up to the first optional one, so (string s, int n = 0, bool b =
            // false) gives 1.
            int minParams = 0;
            foreach (ParameterInfo parameterInfo in methodInfo.GetParameters())
            {
                if (parameterInfo.IsOptional)
                {
                    break;
                }
                ++minParams;
            }
            return minParams;
        }
        private readonly MethodInfo[] m_MethodInfo;

        public Type ReturnType
        {
            get
            {
                return m_MethodInfo[0].ReturnType;
            }
        }
        public bool IsParameterless
        {
            get
            {
                // True when some overload can be called with no arguments, such as one whose
                // parameters are all optional.
                foreach (var method in m_MethodInfo)
                {
                    if (GetMinParameterCount(method) == 0)
                        return true;
                }
                return false;
            }
        }
        // Get the method that best fits the given parameters
        private MethodInfo FindMethodThatBestFitsParameters(object[] parameters)
        {
            // With overloads in ascending parameter count, this takes the smallest overload that
            // has room for all arguments. Example: with overloads of 1 and 3 parameters, 2
            // arguments select the 3-parameter one. With 4 arguments neither fits, so the first
            // overload ending in a params array is tried, and failing that the smallest overload.
            foreach (MethodInfo method in m_MethodInfo)
            {
                if (method.GetParameters().Length >= parameters.Length)
                    return method;
            }
            foreach (MethodInfo method in m_MethodInfo)
            {
                var methodParameters = method.GetParameters();
                if (methodParameters.Length > 0 && methodParameters[methodParameters.Length - 1].IsParams())
                    return method;
            }
            return m_MethodInfo[0];
        }
        // Invoke the method via this meta information.
        public object Invoke(object instance, object[] parameters)
        {
            // Determine the method to call.
            var methodInfo = FindMethodThatBestFitsParameters(parameters);
            // Get the parameters for the method we are calling.
            var methodParameterInfos = methodInfo.GetParameters();
            // Create a list to fill in these parameters in order
            var fixedParameters = new List<Object>();
            // Loop through the actual parameter info.
            for (int iParam = 0; iParam < methodParameterInfos.Length; iParam++)
            {
                // Get the ParameterInfo at the position.
                var parameterInfo = methodParameterInfos[iParam];
                // A params parameter is last in C#, so each branch here ends the loop.
                if (parameterInfo.IsParams())
                {
                    if (parameters.Length - iParam <= 0)
                    {
                        // Just send an empty array.
                        var emptyParams = Array.CreateInstance(parameterInfo.ParameterType.GetElementType(), 0);
                        fixedParameters.Add(emptyParams);
                        break;
                    }
                    // Is the caller specifying an array? (That's ok too)
                    if (parameters[iParam] != null && parameters[iParam].GetType().IsArray)
                    {
                        object paramItemValue;
                        object paramValue = parameters[iParam];
                        // An array argument is converted whole to the params array type, and any
                        // arguments after it are not passed.
                        Converter.TryConvert(paramValue, parameterInfo.ParameterType, out paramItemValue);
                        fixedParameters.Add(paramItemValue);
                        break;

                    }
                    // Convert the remaining parameters into an array.
                    object[] remainingParams = parameters.Skip(iParam).Select(parameter => ConvertParameter(parameter, parameterInfo.ParameterType.GetElementType())).ToArray();
                    // Create an array of the correct type and size.
                    int iNumParams = parameters.Length - iParam;
                    // Example: 5 arguments with params at position 2 give an array of 3. Each
                    // element is converted to the element type, or kept as given if conversion
                    // fails.
                    Array actualRemainingParams = Array.CreateInstance(parameterInfo.ParameterType.GetElementType(), iNumParams);
                    // Copy our converted parameters to this new array.
                    Array.Copy(remainingParams, actualRemainingParams, Math.Min(remainingParams.Length, iNumParams));
                    fixedParameters.Add(actualRemainingParams);
                    // we are done.
                    break;

                }
                // When arguments run out first, optional parameters take their declared default. A
                // required one throws ArgumentException here, outside the try below, so it is not
                // wrapped.
                if (iParam >= parameters.Length)
                {
                    if (parameterInfo.IsOptional)
                    {
                        fixedParameters.Add(parameterInfo.DefaultValue);
                    }
                    else
                    {
                        throw new ArgumentException(ResourceStrings.NotEnoughParameters);
                    }
                }
                else
                {
                    // An argument that cannot be converted is passed unchanged, leaving the
                    // mismatch for reflection to report.
                    object paramValue = ConvertParameter(parameters[iParam],parameterInfo.ParameterType);
                    fixedParameters.Add(paramValue);
                }
            }
            var invokeParameters = fixedParameters.ToArray();
            try
            {
                // Call the method with our fixed parameters.
                object returnValue = methodInfo.Invoke(instance, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.OptionalParamBinding, null, invokeParameters, System.Globalization.CultureInfo.DefaultThreadCurrentCulture);
                // Copy back the values of any out or ref parameters.
                for (int iParam = 0; iParam < methodParameterInfos.Length; ++iParam)
                {
                    var paramInfo = methodParameterInfos[iParam];
                    if (paramInfo.IsParams()) // We don't actually care about output parameters unless they passed them
                        break;
                    object convertedParamValue;
                    // invokeParameters holds what the method wrote to its ref and out parameters.
                    // Each value is converted back to the element type and stored at the same
                    // position in the caller's array. A value that fails conversion leaves that
                    // slot as it was.
                    if (paramInfo.ParameterType.IsByRef && Converter.TryConvert(invokeParameters[iParam], paramInfo.ParameterType.GetElementType(), out convertedParamValue))
                    {
                        parameters[iParam] = convertedParamValue;
                    }
                }
                return returnValue;
            }
            catch (System.ArgumentException argumentException)
            {
                // Only binding errors from reflection itself reach here, such as an argument of
                // the wrong type. Exceptions thrown inside the called method arrive as
                // TargetInvocationException instead.
                throw new Exception(ResourceStrings.InvalidParameters, argumentException);
            }
            catch (System.Reflection.TargetInvocationException exception)
            {
                // Update the stack trace to reflect the actual exception.
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                // Throw never returns, but C# cannot tell, so this return keeps the method valid;
                // it is never reached.
                return null;
            }
            catch (System.MissingMethodException)
            {
                // Reports the missing method using the target's name from ObjectMetaInfo.GetName
                // and this overload set's Name.
                throw new MissingMethodException(ObjectMetaInfo.GetName(instance), Name);
            }
        }

        private object ConvertParameter(object value, Type type)
        {
            // Falls back to the original value when Converter cannot convert it.
            object outputValue;
            if (Converter.TryConvert(value, type, out outputValue))
            {
                return outputValue;
            }
            return value;
        }
    }
}
