using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Acornima;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace ixrinia.WindowsScriptHost
{
    /// <summary>
    /// Runs the scripts of a solution in one engine, so that each script sees the functions and
    /// global variables of the others, and exposes the global objects to them by their
    /// ObjectMetaInfo names, with members resolved late through the InvokeHelperFactory.
    /// JScript runs on the Jint interpreter. VBScript (the default language) has no engine here:
    /// running a VBScript script gives an error saying so. No script debugger is offered.
    /// </summary>
    public class ScriptRuntime : IDisposable
    {
        private readonly ScriptContext m_Context;
        private readonly List<ScriptData> m_Scripts = new List<ScriptData>();
        private readonly CancellationTokenSource m_Interrupt = new CancellationTokenSource();
        private Engine m_Engine;

        /// <summary>
        /// Debugging is asked for by the host but cannot be given: IsDebuggerSupported is false.
        /// </summary>
        public ScriptRuntime(ScriptContext context, bool debugging)
        {
            m_Context = context;
        }

        public bool IsDebuggerSupported => false;

        /// <summary>
        /// Never raised: without a debugger a script does not break.
        /// </summary>
        public event ScriptBreakHandler ScriptBreak;

        public event ScriptStartedHandler ScriptStarted;

        public event ScriptFinishedHandler ScriptFinished;

        public void AddScript(ScriptData scriptData)
        {
            m_Scripts.Add(scriptData);
        }

        /// <summary>
        /// Runs the global code of every loaded script of the language, then calls the function
        /// with the arguments and returns its result; with no function the result is the value of
        /// the named script's global code. Parse errors give a ScriptParseException and every other
        /// failure a ScriptRuntimeException, each with the script name and 1-based line.
        /// </summary>
        public object InvokeScript(string scriptName, string function, object[] args, ExecuteOptions executeOptions)
        {
            var script = m_Scripts.FirstOrDefault(s => string.Equals(s.Name, scriptName, StringComparison.OrdinalIgnoreCase));
            if (script.Name == null)
            {
                throw Error(scriptName, LanguageOf(null), $"The script '{scriptName}' is not loaded.");
            }

            var language = LanguageOf(script.Type);
            if (!IsJScript(language))
            {
                throw Error(scriptName, language, $"The script language '{language}' is not available here: only JScript scripts can run.");
            }

            ScriptStarted?.Invoke();
            Engine engine = null;
            // A global added while the script runs (App.DbConnect adds its connection) is given
            // to the engine at once, so the same call can use it by name.
            NotifyCollectionChangedEventHandler added = (sender, e) => AddGlobals(engine, e.NewItems);
            try
            {
                m_Engine = engine = new Engine(options => options.CancellationToken(m_Interrupt.Token).CatchClrExceptions());
                AddGlobals(engine, m_Context.Globals?.Globals);
                if (m_Context.Globals != null)
                {
                    m_Context.Globals.CollectionChanged += added;
                }

                JsValue completion = JsValue.Undefined;
                foreach (var loaded in m_Scripts.Where(s => IsJScript(LanguageOf(s.Type))))
                {
                    var value = m_Engine.Evaluate(Prepare(loaded));
                    if (string.Equals(loaded.Name, script.Name, StringComparison.Ordinal))
                    {
                        completion = value;
                    }
                }

                if (string.IsNullOrEmpty(function))
                {
                    return ToClr(completion);
                }

                var callee = m_Engine.GetValue(function);
                if (callee.IsUndefined())
                {
                    throw Error(scriptName, language, $"The function '{function}' is not defined.");
                }

                var jsArgs = (args ?? Array.Empty<object>()).Select(arg => (object)ToJs(m_Engine, arg)).ToArray();
                return ToClr(m_Engine.Invoke(callee, jsArgs));
            }
            catch (JavaScriptException e)
            {
                var location = e.Location;
                throw new ScriptRuntimeException((uint)RuntimeErrors.SCRIPTERROR, language, e.Message,
                    string.IsNullOrEmpty(location.SourceFile) ? scriptName : location.SourceFile,
                    (uint)Math.Max(0, location.Start.Line), location.Start.Column);
            }
            catch (ExecutionCanceledException)
            {
                throw Error(scriptName, language, "The script was stopped.");
            }
            catch (JintException e)
            {
                throw Error(scriptName, language, e.Message);
            }
            catch (Exception e) when (!(e is ScriptException))
            {
                // A failure of a global object outside a script call, reported as a script error.
                throw Error(scriptName, language, e.Message);
            }
            finally
            {
                if (m_Context.Globals != null)
                {
                    m_Context.Globals.CollectionChanged -= added;
                }
                ScriptFinished?.Invoke();
            }
        }

        /// <summary>
        /// Stops the running script at its next statement; a script started afterwards stops at
        /// once. Safe to call from any thread.
        /// </summary>
        public void InterruptScript()
        {
            try
            {
                m_Interrupt.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void DebugStop()
        {
            InterruptScript();
        }

        // Without a debugger a script never pauses, so there is nothing to resume or step.
        public void DebugGo() { }

        public void DebugStepInto() { }

        public void DebugStepOver() { }

        public void DebugStepOut() { }

        public BreakPointInfo? GetBreakPointInfo()
        {
            return null;
        }

        public IEnumerable<CallStackEntry> GetCallStack()
        {
            return Enumerable.Empty<CallStackEntry>();
        }

        public IEnumerable<VariableEntry> GetVariables()
        {
            return Enumerable.Empty<VariableEntry>();
        }

        public void Dispose()
        {
            m_Engine?.Dispose();
            m_Engine = null;
            m_Interrupt.Dispose();
        }

        private static string LanguageOf(string language)
        {
            return string.IsNullOrWhiteSpace(language) ? "VBScript" : language.Trim();
        }

        private static bool IsJScript(string language)
        {
            return language.StartsWith("JScript", StringComparison.OrdinalIgnoreCase)
                || string.Equals(language, "JavaScript", StringComparison.OrdinalIgnoreCase)
                || string.Equals(language, "ECMAScript", StringComparison.OrdinalIgnoreCase);
        }

        private static ScriptRuntimeException Error(string scriptName, string language, string description)
        {
            return new ScriptRuntimeException((uint)RuntimeErrors.SCRIPTERROR, language, description, scriptName, 0, 0);
        }

        private static Prepared<Acornima.Ast.Script> Prepare(ScriptData script)
        {
            try
            {
                return Engine.PrepareScript(script.Code ?? string.Empty, script.Name);
            }
            catch (ScriptPreparationException e) when (e.InnerException is ParseErrorException parseError)
            {
                throw new ScriptParseException((uint)RuntimeErrors.SCRIPTERROR, LanguageOf(script.Type),
                    parseError.Description, script.Name, (uint)Math.Max(0, parseError.LineNumber), parseError.Column);
            }
        }

        private void AddGlobals(Engine engine, IEnumerable globals)
        {
            if (globals == null)
            {
                return;
            }

            foreach (var global in globals)
            {
                var name = ObjectMetaInfo.GetName(global);
                if (!string.IsNullOrEmpty(name))
                {
                    engine.SetValue(name, ToJs(engine, global));
                }
            }
        }

        /// <summary>
        /// Script values of the runtime (Value, VArray) and .NET values become script values;
        /// any other object is handed to the script as a late-bound ScriptObject.
        /// </summary>
        internal JsValue ToJs(Engine engine, object value)
        {
            switch (value)
            {
                case null:
                    return JsValue.Null;
                case JsValue jsValue:
                    return jsValue;
                case Value scriptValue:
                    if (scriptValue.IsArray)
                    {
                        return ToJs(engine, (VArray)scriptValue);
                    }
                    return scriptValue.IsNull || scriptValue.IsError ? JsValue.Null : ToJs(engine, Value.Converter.ToObject(scriptValue));
                case VArray array:
                    return new JsArray(engine, array.Select(item => ToJs(engine, item)).ToArray());
                case object[] items:
                    return new JsArray(engine, items.Select(item => ToJs(engine, item)).ToArray());
                case string _:
                case bool _:
                case DateTime _:
                    return JsValue.FromObject(engine, value);
                case Enum _:
                case decimal _:
                case IConvertible _:
                    return new JsNumber(Convert.ToDouble(value));
                default:
                    return new ScriptObject(engine, this, value);
            }
        }

        /// <summary>
        /// Script values back to .NET: a whole number in the Int32 range comes back as an int, as
        /// the script engines of Windows return it; arrays come back as object[].
        /// </summary>
        internal static object ToClr(JsValue value)
        {
            switch (value)
            {
                case null:
                    return null;
                case ScriptObject scriptObject:
                    return scriptObject.Target;
                case JsArray array:
                    var items = new object[array.Length];
                    for (uint i = 0; i < array.Length; i++)
                    {
                        items[i] = ToClr(array[i]);
                    }
                    return items;
            }

            if (value.IsUndefined() || value.IsNull())
            {
                return null;
            }
            if (value.IsNumber())
            {
                var number = value.AsNumber();
                if (Math.Floor(number) == number && number >= int.MinValue && number <= int.MaxValue)
                {
                    return (int)number;
                }
                return number;
            }
            return value.ToObject();
        }

        /// <summary>
        /// A .NET object seen by the scripts: each member name is resolved when used, through the
        /// InvokeHelperFactory; properties and methods are called through the dispatcher, and named
        /// child objects (ObjectMetaInfo.FindMemberObject) are handed on wrapped in turn.
        /// </summary>
        private sealed class ScriptObject : ObjectInstance
        {
            private readonly ScriptRuntime m_Runtime;

            public ScriptObject(Engine engine, ScriptRuntime runtime, object target) : base(engine)
            {
                m_Runtime = runtime;
                Target = target;
                Prototype = engine.Intrinsics.Object.PrototypeObject;
            }

            public object Target { get; }

            public override JsValue Get(JsValue property, JsValue receiver)
            {
                if (property.IsSymbol())
                {
                    return base.Get(property, receiver);
                }

                var name = property.ToString();
                var context = m_Runtime.m_Context;
                switch (context.InvokeHelperFactory.ResolveInvokeHelper(Target, name))
                {
                    case IInvokePropertyHelper propertyHelper:
                        return propertyHelper.GetProperty(context.Dispatcher, Target, null, out var value)
                            ? m_Runtime.ToJs(Engine, value)
                            : JsValue.Undefined;
                    case IInvokeMethodHelper methodHelper:
                        return new ClrFunction(Engine, name, (thisObject, arguments) =>
                        {
                            methodHelper.InvokeMethod(context.Dispatcher, Target, arguments.Select(ToClr).ToArray(), out var result);
                            return m_Runtime.ToJs(Engine, result);
                        });
                }

                var member = ObjectMetaInfo.FindMemberObject(Target, name);
                return member != null ? m_Runtime.ToJs(Engine, member) : base.Get(property, receiver);
            }

            public override bool Set(JsValue property, JsValue value, JsValue receiver)
            {
                var name = property.ToString();
                var context = m_Runtime.m_Context;
                if (context.InvokeHelperFactory.ResolveInvokeHelper(Target, name) is IInvokePropertyHelper propertyHelper)
                {
                    propertyHelper.SetProperty(context.Dispatcher, Target, null, ToClr(value));
                    return true;
                }

                throw new JavaScriptException(Engine.Intrinsics.TypeError, $"Object doesn't support this property or method: '{name}'");
            }

            public override string ToString()
            {
                return Target.ToString();
            }
        }
    }
}
