/*
 * Turns slash-separated object paths into dotted expressions and evaluates them with the ixrinia
 * Parser to read a value, assign one or call a method. Each evaluation runs while a
 * NullRuntimeContext pushed on the runtime manager is held by a using block, and a failed parse
 * surfaces as the parser's own exception through ResultOf. For method calls, string and list
 * arguments become generated variables that a ScopeVariable defines only while the expression is
 * evaluated. The three Calculate methods work synchronously and return an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace obderio.Utility
{
    public class ParserHelper
    {
        public static string ConvertToExpression(string paths)
        {
            var sb = new StringBuilder();
            // TrimEnd removes every trailing slash before splitting, so "Form/Field/Text/" becomes
            // "Form.Field.Text"; a leading slash stays as an empty first segment, so "/a" gives
            // ".a".
            var array = paths.TrimEnd('/').Split('/');
            sb.Append(string.Join(".", array));
            return sb.ToString();
        }

        public static string ConvertToMethodExpression(string paths, out IDictionary<string, Value> variables, params object[] parameters)
        {
            var sb = new StringBuilder(ConvertToExpression(paths));
            var variableDictionary = new Dictionary<string, Value>();

            if (parameters != null && parameters.Length > 0)
            {
                // Strings and List<object> values are not written into the expression text. Each
                // gets a fresh name of "_var" plus a 32-digit hex GUID and is stored in the
                // dictionary, so the expression refers to it by name and the text needs no
                // quoting. Example: ("Screen/Run", 5, "x") gives "Screen.Run(5,_var…)", with the
                // dictionary mapping that name to "x".
                parameters = parameters.Select(s =>
                {
                    if (s is List<object> list)
                    {
                        var varName = "_var" + Guid.NewGuid().ToString("N");
                        variableDictionary.Add(varName, Value.Converter.ToValue(list.ToArray()));
                        return varName;
                    }
                    else if (s is string text)
                    {
                        var varName = "_var" + Guid.NewGuid().ToString("N");
                        variableDictionary.Add(varName, new Value(text));
                        return varName;
                    }

                    // Numbers use the invariant culture so that 1.5 stays "1.5" and never becomes
                    // "1,5", which would read as two arguments. Other objects, including null, are
                    // left to string.Join, which writes null as empty.
                    return s is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : s;
                }).ToArray();
                sb.Append("(" + string.Join(",", parameters) + ")");
            }
            else
            {
                sb.Append("()");
            }

            variables = variableDictionary;
            return sb.ToString();
        }

        public static Task<Value> CalculateGet(IRuntimeEnvironment runtimeEnvironment, string paths)
        {
            var expression = ConvertToExpression(paths);
            var lValue = new LValue();
            using (runtimeEnvironment.RuntimeManager.Push(new NullRuntimeContext()))
            {
                lValue = ResultOf(Parser.CalculateLValue(runtimeEnvironment, expression, new CalculateLValueOptions
                {
                    AutoDefineUndefinedVariables = false,
                    EvaluateDefaultProperties = false
                }));
            }
            // An enum raw value is returned as its name string rather than through Get.
            var rawValue = lValue?.GetRawValue();
            if (rawValue != null && rawValue.GetType().IsEnum)
            {
                return Task.FromResult(new Value(rawValue.ToString()));
            }
            return Task.FromResult(lValue?.Get() ?? new Value());
        }

        public static Task<Value> CalculateSet(IRuntimeEnvironment runtimeEnvironment, string paths, Value targetValue)
        {
            var expression = ConvertToExpression(paths);
            var lValue = new LValue();
            using (runtimeEnvironment.RuntimeManager.Push(new NullRuntimeContext()))
            {
                // Unlike CalculateGet, AutoDefineUndefinedVariables is true here, and Set runs
                // while the null context is still pushed.
                lValue = ResultOf(Parser.CalculateLValue(runtimeEnvironment, expression, new CalculateLValueOptions
                {
                    AutoDefineUndefinedVariables = true,
                    EvaluateDefaultProperties = false
                }));
                lValue.Set(targetValue);
            }

            return Task.FromResult(lValue.Get());
        }

        public static Task<Value> CalculateMethod(IRuntimeEnvironment runtimeEnvironment, string paths, params object[] parameters)
        {
            var expression = ConvertToMethodExpression(paths, out var variables, parameters);
            var result = new Value();

            // Variables are added before the context is pushed and removed only after the context
            // is disposed, so the generated names exist for the whole evaluation.
            using (new ScopeVariable(runtimeEnvironment.VariableManager, variables))
            {
                using (runtimeEnvironment.RuntimeManager.Push(new NullRuntimeContext()))
                {
                    result = ResultOf(Parser.CalculateExpression(runtimeEnvironment, expression)).Value;
                }
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// The result of a parse, or its parser exception when it failed.
        /// </summary>
        private static T ResultOf<T>(ParserResult<T> result)
        {
            return result.Success ? result.Result : throw result.Exception;
        }

        public static (string Context, string Property) SplitLastPath(string objectModelPaths)
        {
            var objectModelPath = ConvertToExpression(objectModelPaths);
            var lastIndex = objectModelPath.LastIndexOf(".", StringComparison.Ordinal);
            // Splits at the last dot: "Form/Field/Text" gives ("Form.Field", "Text"), and a path
            // with no dot, such as "Form", gives ("Form", null).
            return lastIndex == -1 ? (objectModelPath, null) : (objectModelPath.Substring(0, lastIndex), objectModelPath.Substring(lastIndex + 1));
        }
    }
}
