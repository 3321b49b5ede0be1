using System;
using System.Collections.Generic;
using System.Reflection;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using Action = ixrinia.Runtime.Action;

namespace ixrinia.Runtime.Actions
{
    /// <summary>
    /// RunMethod action class.  This executes a method call.  This action is only valid for objects
    ///     which have methods.
    /// </summary>
    [NewlookAction]
    public class RunMethodAction : ActionInfo
    {
        /// <summary>
        /// Parameter order must match RunMethodActionParameter, which indexes into this array; only
        /// Parameters and Returns may be left empty.
        /// </summary>
        private static readonly ActionParameterInfo[] ActionParameters =
        {
            new ActionParameterInfo("Object", 0, 0, (uint)ActionParameterFlags.In),
            new ActionParameterInfo("Method", 0, 0, (uint)ActionParameterFlags.In),
            new ActionParameterInfo("Parameters", 0, 0, (uint)(ActionParameterFlags.In |
                ActionParameterFlags.Optional)),
            new ActionParameterInfo("Returns", 0, 0, (uint)(ActionParameterFlags.Out |
                ActionParameterFlags.Optional))
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="RunMethodAction"/> class.
        /// </summary>
        public RunMethodAction()
            : base("RunMethod", 0, ActionParameters)
        {
        }

        /// <summary>
        /// Initialises the action's parameters
        /// </summary>
        /// <param name="action">Action instance</param>
        public override void InitialiseParameters(Action action)
        {
            // Every parameter starts as an empty string, so a new action has no object, method,
            // arguments or return target.
            action.Parameters[(int)RunMethodActionParameter.OBJECT].Value = string.Empty;
            action.Parameters[(int)RunMethodActionParameter.METHOD].Value = string.Empty;
            action.Parameters[(int)RunMethodActionParameter.PARAMETERS].Value = string.Empty;
            action.Parameters[(int)RunMethodActionParameter.RETURNS].Value = string.Empty;
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The object parameter is resolved as an lvalue and read, so it names an existing
            // object rather than being evaluated as an expression.
            Value objAsValue = runtime.CalculateLValue(action.Parameters[(int)RunMethodActionParameter.OBJECT].Value, (int)RunMethodActionParameter.OBJECT, false).Get();

            if (!objAsValue.IsObject)
            {
                throw new ActionException(RuntimeErrors.RUNTIME_NO_METHODS, action.Parameters[(int)RunMethodActionParameter.OBJECT].Value);
            }

            // The method is looked up by name on the object's meta info; a null result is reported
            // only after the display name is worked out.
            object theObject = Value.Converter.ToObject(objAsValue);
            MethodMetaInfo methodInfo = ObjectMetaInfoRegistry.Get(theObject).FindMethodInfo(action.Parameters[(int)RunMethodActionParameter.METHOD].Value);
            string theObjectName = ObjectMetaInfo.GetName(theObject);

            // If the object name is blank, use the string representation of the object (see Omnis 7 Language Reference Guide, Page 967 - "Notes")
            if (string.IsNullOrEmpty(theObjectName))
            {
                // When the object has no name, its string VALUE property is used instead, so error
                // messages still identify it.
                if (ObjectMetaInfo.TryGetProperty(theObject, FieldPropertyCodes.VALUE, out object valueObject))
                {
                    Value valueValue = Value.Converter.ToValue(valueObject);

                    if (!valueValue.IsNull && valueValue.IsString && !string.IsNullOrEmpty((string)valueValue))
                    {
                        theObjectName = (string)valueValue;
                    }
                }
            }

            if (methodInfo == null)
            {
                throw new ActionException(RuntimeErrors.RUNTIME_NO_SUCH_METHOD, action.Parameters[(int)RunMethodActionParameter.METHOD].Value, theObjectName);
            }

            // Used in every error message below, for example a button named "OK" with method
            // "Click" gives "OK.Click".
            string qualifiedMethodName = theObjectName + "." + methodInfo.Name;

            // Calculate the input parameters
            Value parameters = new Value(action.Parameters[(int)RunMethodActionParameter.PARAMETERS].Value);
            // For a method with no parameters the iterator stays default, so the loop below never
            // runs; any non-blank text there is rejected as too many parameters.
            StringIterator parametersIt = default(StringIterator);

            if (methodInfo.Parameters.Length > 0)
            {
                parametersIt = new StringIterator(((string)parameters).ToCharArray(), 0);
            }
            else if (!parameters.IsBlank)
            {
                throw new ActionException(RuntimeErrors.RUNTIME_TOO_MANY_PARAMETERS, qualifiedMethodName);
            }

            // parameterNo counts the arguments parsed so far and later bounds the conversion loop.
            List<Value> parameterValues = new List<Value>();
            int parameterNo = 0;

            // We have to break them up individually because they could be any expression
            while (parametersIt)
            {
                // Check for more parameters than expected.
                if (parameterNo > methodInfo.Parameters.Length - 1)
                {
                    throw new ActionException(RuntimeErrors.RUNTIME_TOO_MANY_PARAMETERS, qualifiedMethodName);
                }

                // If this is the end of the params string and the parameter is optional, stop processing
                if ((char)parametersIt == '\0' && parameterNo >= methodInfo.MinParameterCount)
                {
                    break;
                }

                // Get the bounds of this parameter
                bool containsString = false;
                // Scans to the next comma outside double quotes; a comma inside a quoted string
                // does not split the argument.
                StringIterator expressionEnd = parametersIt;
                for (; expressionEnd; expressionEnd++)
                {
                    if ((char)expressionEnd == '\"')
                    {
                        containsString = !containsString;
                    }
                    else if ((char)expressionEnd == '\0' || ((char)expressionEnd == ',' && !containsString))
                    {
                        break;
                    }
                }

                // An odd number of quotes means an unterminated string, reported with a 1-based
                // argument number.
                if (containsString)
                {
                    throw new ActionException(RuntimeErrors.RUNTIME_INVALID_PARAMETER, qualifiedMethodName, Convert.ToString(parameterNo + 1));
                }

                // Move to the start of the next parameter
                if (expressionEnd)
                {
                    // Writes a terminator over the comma so parametersIt.ToString() stops at this
                    // argument, then steps past it.
                    expressionEnd.Value = '\0';
                    expressionEnd++;
                }

                // Strip any whitespace
                for (;char.IsWhiteSpace((char)parametersIt); parametersIt++)
                {
                }

                try
                {
                    // The default property of any object is not evaluated.  All other objects must evaluate their
                    // default property.
                    CalculateExpressionOptions calculateExpressionFlags = new CalculateExpressionOptions { EvaluateDefaultProperties = true };

                    // parameterNo is within range here because of the too-many-parameters check at
                    // the top of the loop.
                    ParameterInfo calleeParameterInfo = methodInfo.Parameters[parameterNo];

                    // Reference-type parameters receive the object itself; value-type parameters
                    // receive its evaluated default property.
                    if (calleeParameterInfo.ParameterType.IsClass || calleeParameterInfo.ParameterType.IsInterface)
                    {
                        // Callee is asking for an object, so don't evaluate
                        calculateExpressionFlags.EvaluateDefaultProperties = false;
                    }

                    // Calculate the expression and add it to the table of parameters
                    parameterValues.Add(runtime.RuntimeEnvironment.CalculateExpression(parametersIt.ToString(), calculateExpressionFlags));
                }
                catch (ParserException expression)
                {
                    throw new ActionException(RuntimeErrors.RUNTIME_INVALID_PARAMETER, expression, qualifiedMethodName, Convert.ToString(parameterNo + 1));
                }

                // Advance to the next parameter
                parametersIt = expressionEnd;
                parameterNo++;
            }

            try
            {
                // Convert the parameter values to objects
                object[] arguments = new object[parameterValues.Count];

                // Each argument is converted to the declared type of the matching reflected
                // parameter before invoking.
                for (int i = 0; i < parameterNo; i++)
                {
                    ParameterInfo parameterInfo = methodInfo.Parameters[i];

                    arguments[i] = Value.Converter.Convert(parameterValues[i], parameterInfo.ParameterType);
                }

                Value resultObjectValue;
                try
                {
                    // Now invoke the method and obtain its return value
                    resultObjectValue = Value.Converter.ToValue(methodInfo.Invoke(theObject, arguments));
                }
                catch (TargetInvocationException ex)
                {
                    // $runmethod cannot really throw exception, Since we don't know which exceptions will be thrown in advance
                    // It is user's responsibility to catch them all
                    // We should unwrap the inner exception otherwise every exception will be a TargetInvocationException and it's not desirable
                    throw ex.InnerException;
                }

                // An error result from the method stops the macro with a method error instead of
                // being stored.
                if (resultObjectValue.IsError)
                {
                    throw new ActionException(RuntimeErrors.RUNTIME_METHOD_ERROR, qualifiedMethodName);
                }

                // The result is stored only when it is not blank and a Returns target is present
                // and not whitespace.
                if (!resultObjectValue.IsBlank && action.Parameters.Count > (int)RunMethodActionParameter.RETURNS && !string.IsNullOrWhiteSpace(action.Parameters[(int)RunMethodActionParameter.RETURNS].Value))
                {
                    string returnsValue = action.Parameters[(int)RunMethodActionParameter.RETURNS].Value;
                    if (!string.IsNullOrEmpty(returnsValue))
                    {
                        // The Returns text is resolved as an lvalue for writing and receives the
                        // result.
                        runtime.CalculateLValue(returnsValue, (int)RunMethodActionParameter.RETURNS, true).Set(resultObjectValue);
                    }
                }
            } 
            catch (ActionException)
            {
                // When we throw an action exception, we don't want to re-wrap it in exception handling code
                throw;
            }
            catch (NewlookRuntimeException)
            {
                // Runtime exceptions pass through unchanged; any other exception, including one
                // unwrapped from the invoked method, is wrapped as an external error.
                throw;
            }
            catch (Exception ex)
            {
                throw new ActionException(RuntimeErrors.RUNTIME_EXTERNAL_ERROR, ex, $"Error in method '{qualifiedMethodName}'");
            }
        }
    }
}
