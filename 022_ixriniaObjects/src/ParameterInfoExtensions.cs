/*
 * Adds IsParams, which reports whether a parameter carries ParamArrayAttribute, as params
 * parameters do.
 */
using System;
using System.Reflection;

namespace ixrinia.Objects
{
	public static class ParameterInfoExtensions
	{
		public static bool IsParams(this ParameterInfo parameterInfo) => parameterInfo.GetCustomAttributes(typeof(System.ParamArrayAttribute), false).Length > 0;
	}
}
