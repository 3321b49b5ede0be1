using System;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace obderio.Models.WebApi
{
    /// <summary>
    /// Turns runtime values, objects of the object model, variables and web services into plain
    /// models (dictionaries, lists, strings and numbers) that the Web API writes as JSON.
    /// </summary>
    public static class ObjectModelFactory
    {
        /// <summary>
        /// How deep objects are expanded when the caller gives no depth.
        /// </summary>
        public const int DefaultDepth = 10;

        public static object Create(Variable variable)
        {
            return Create(variable.Value, DefaultDepth);
        }

        /// <summary>
        /// Arrays become lists, records dictionaries of their elements and objects dictionaries of
        /// their properties (down to <paramref name="depth"/> levels); other values their plain .NET
        /// value.
        /// </summary>
        public static object Create(Value value, int depth)
        {
            return Create(value, 0, depth, new HashSet<object>(ReferenceComparer.Instance));
        }

        public static object Create(IEnumerable<IWebService> webServices)
        {
            return webServices.Select(webService => Create(webService)).ToList();
        }

        public static object Create(IWebService webService)
        {
            return new SortedList<string, object>
            {
                { "Name", webService.Name },
                { "Type", webService.Type },
                { "Script", webService.Script },
                { "Function", webService.Function },
                { "ReturnType", webService.ReturnType },
                { "Arguments", webService.Arguments.Select(argument => new SortedList<string, object> { { "Name", argument.Name }, { "Type", argument.Type } }).ToList() },
            };
        }

        /// <summary>
        /// The result of a web service call: a transaction's output values are named after its
        /// output arguments, any other result is converted as a value.
        /// </summary>
        public static object Create(IWebService webService, object output)
        {
            var outputArguments = webService.Arguments.Where(argument => string.Equals(argument.Type, "output", StringComparison.OrdinalIgnoreCase)).ToList();
            object result;
            if (output is string[] outputValues && outputArguments.Count == outputValues.Length)
            {
                var namedValues = new SortedList<string, object>();
                for (var i = 0; i < outputValues.Length; i++)
                {
                    namedValues[outputArguments[i].Name] = outputValues[i];
                }

                result = namedValues;
            }
            else
            {
                result = Create(Value.Converter.ToValue(output), DefaultDepth);
            }

            return new SortedList<string, object>
            {
                { "Name", webService.Name },
                { "Result", result },
            };
        }

        /// <summary>
        /// The readable properties of an object, by name; objects below <paramref name="depth"/>
        /// levels, and objects met before, are given by their name only. A property whose getter
        /// fails is left out.
        /// </summary>
        public static object EvaluateObjectMetaInfo(ObjectMetaInfo typeInfo, object instance, int level, int depth)
        {
            return EvaluateObjectMetaInfo(typeInfo, instance, level, depth, new HashSet<object>(ReferenceComparer.Instance));
        }

        private static object EvaluateObjectMetaInfo(ObjectMetaInfo typeInfo, object instance, int level, int depth, HashSet<object> visited)
        {
            if (instance == null)
            {
                return null;
            }

            if (typeInfo == null)
            {
                return instance.ToString();
            }

            if (level >= depth || !visited.Add(instance))
            {
                return ObjectMetaInfo.GetName(instance);
            }

            var model = new SortedList<string, object>();
            foreach (var property in typeInfo.Properties)
            {
                if (!property.IsBrowsable || model.ContainsKey(property.Name))
                {
                    continue;
                }

                if (ObjectMetaInfo.TryGetProperty(instance, property, out var propertyValue))
                {
                    model.Add(property.Name, CreateFromObject(propertyValue, level + 1, depth, visited));
                }
            }

            return model;
        }

        private static object Create(Value value, int level, int depth, HashSet<object> visited)
        {
            if (value.IsNull || value.IsError)
            {
                return null;
            }

            if (value.IsArray)
            {
                return ((VArray)value).Select(item => Create(item, level + 1, depth, visited)).ToList();
            }

            if (value.IsRecord)
            {
                var record = new SortedList<string, object>();
                foreach (var element in (VRecord)value)
                {
                    record[element.Definition.Name] = Create(element.Value, level + 1, depth, visited);
                }

                return record;
            }

            if (value.IsColor)
            {
                return ((LookColor)value).ToHtmlColorString();
            }

            return CreateFromObject(value.ToObject(), level, depth, visited);
        }

        private static object CreateFromObject(object instance, int level, int depth, HashSet<object> visited)
        {
            switch (instance)
            {
                case null:
                    return null;
                case Value value:
                    return Create(value, level, depth, visited);
                case string _:
                    return instance;
                case LookColor color:
                    return color.ToHtmlColorString();
                case Enum _:
                    return instance.ToString();
            }

            if (instance.GetType().IsPrimitive || instance is decimal || instance is System.DateTime)
            {
                return instance;
            }

            var typeInfo = ObjectMetaInfoRegistry.Get(instance);
            if (typeInfo != null)
            {
                return EvaluateObjectMetaInfo(typeInfo, instance, level, depth, visited);
            }

            return instance.ToString();
        }

        /// <summary>
        /// Tells objects apart by reference, whatever their own Equals says.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
