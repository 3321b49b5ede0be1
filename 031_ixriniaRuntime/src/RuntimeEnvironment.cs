/*
 * Evaluates script expressions, text and assignment targets through the static Parser against this
 * environment, and starts runnables through the runtime manager. Each Calculate method logs the
 * parser's exception as a warning and then throws it, while each Try method logs it and returns
 * false. Error reports and variable, object, record and member notifications go through the
 * dispatcher so their handlers run on its thread. Whether undefined variables are auto-defined by
 * default depends on whether the runtime manager has a current context.
 */
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using static ixrinia.Runtime.Parser;

namespace ixrinia.Runtime
{
    [SuppressMessage("Microsoft.Design", "CA1001")]
    public class RuntimeEnvironment : ParserEnvironment, IRuntimeEnvironment
    {
        /// <summary>
        /// Raised through OnError on the dispatcher's thread; the handler's return value is the
        /// error action, and with no handler attached every error continues.
        /// </summary>
        public event ErrorHandler? Error;

        public bool AutoDefineUndefinedVariables
        {
            // True only while the runtime manager has a current context, that is during a run; it
            // supplies the default used by InternalTryCalculateLValue when no options are given.
            get { return RuntimeManager.Current != null; }
        }

        protected ILogger RuntimeLogger { get; }

        public RuntimeEnvironment(IRunnableManager runnableManager,
            IRuntimeManager runtimeManager,
            IBuiltins builtins,
            IGlobalObjectCollection globals,
            ILoggerFactory loggerFactory,
            IDispatcher dispatcher) : base(builtins, globals)
        {
            RuntimeManager = runtimeManager;
            RunnableManager = runnableManager;
            Dispatcher = dispatcher;
            RuntimeLogger = loggerFactory.CreateLogger(LogCategory.Runtime);
        }

        public virtual bool CapturingKeys { get; set; }

        public IDispatcher Dispatcher { get; }

        public IRunnableManager RunnableManager { get; }

        public bool TryAssign(string expression, Value value, CalculateLValueOptions? options = null)
        {
            return InternalTryAssign(expression, value, options);
        }

        public bool TryCalculateLValue(string expression, out LValue lValue, CalculateLValueOptions? options = null)
        {
            return InternalTryCalculateLValue(expression, out lValue, options);
        }

        public LValue CalculateLValue(string expression, CalculateLValueOptions? options = null)
        {
            // A null options value becomes the default options value here, not the auto-define
            // setting that the Try variants fill in.
            var result = Parser.CalculateLValue(this, expression, options.GetValueOrDefault());
            if (!result.Success)
            {
                RuntimeLogger.Warn(result.Exception!);
                throw result.Exception!;
            }

            return result.Result!;
        }

        public bool TryCalculateExpression(string expression, out Value value, out int endPosition,
            CalculateExpressionOptions? options = null)
        {
            // The ?? result is a non-nullable options value, so this resolves to the overload
            // below rather than calling itself; options given by the caller pass through
            // unchanged.
            return TryCalculateExpression(expression, out value, out endPosition, options ?? new CalculateExpressionOptions()
            {
                EvaluationForProperties = false,

            });
        }

        public bool TryCalculateExpression(string expression, out Value value, out int endPosition, CalculateExpressionOptions options)
        {
            // Outputs are set first so that a failed parse still leaves them defined as default
            // and -1.
            value = default;
            endPosition = -1;
            var result = Parser.CalculateExpression(this, expression, options);
            if (result.Failed)
            {
                RuntimeLogger.Warn(result.Exception!);
                return false;
            }

            value = result.Result.Value;
            endPosition = result.Result.EndPosition;

            return true;
        }

        public Value CalculateExpression(string expression, CalculateExpressionOptions? options = null)
        {
            var result = Parser.CalculateExpression(this, expression, options.GetValueOrDefault());
            if (!result.Success)
            {
                RuntimeLogger.Warn(result.Exception!);
                throw result.Exception!;
            }

            return result.Result.Value;
        }

        public virtual bool TryCalculateText(string expression, out Value value, CalculateTextOptions? options = null)
        {
            value = default;
            // With no options, EvaluationForProperties is set false explicitly, whereas
            // CalculateText below falls back to the default options value.
            var result = Parser.CalculateText(this, expression, options ?? new CalculateTextOptions()
            {
                EvaluationForProperties = false,
            });
            if (result.Failed)
            {
                RuntimeLogger.Warn(result.Exception!);
                return false;
            }

            value = result.Result;

            return true;
        }

        public Value CalculateText(string text, CalculateTextOptions? options = null)
        {
            var result = Parser.CalculateText(this, text, options.GetValueOrDefault());
            if (!result.Success)
            {
                RuntimeLogger.Warn(result.Exception!);
                throw result.Exception!;
            }

            return result.Result;
        }

        /// <summary>
        /// The ref parameter lets the parser replace the caller's expression string; error,
        /// position and length describe any problem found.
        /// </summary>
        public virtual string CheckExpression(ref string expression, out string error, out int position, out int length)
        {
            return Parser.CheckExpression(this, ref expression, out error, out position, out length);
        }

        public virtual ExecuteResult Run(
            IRunnable runnable,
            RunOptions runOptions)
        {
            // Non-null Args selects the overload that passes arguments and discards the returned
            // value; otherwise the event overload runs. In both, StepInto in the options becomes
            // ExecuteOptions.StepInto.
            var result = runOptions.Args != null
                ? RuntimeManager.Execute(this,
                    runnable,
                    runOptions.LabelOrFunction,
                    runOptions.Args,
                    out _,
                    runOptions.Event,
                    runOptions.StepInto ? ExecuteOptions.StepInto : ExecuteOptions.None)
                : RuntimeManager.Execute(this,
                    runnable,
                    runOptions.LabelOrFunction,
                    runOptions.Event,
                    runOptions.StepInto ? ExecuteOptions.StepInto : ExecuteOptions.None);
            return FilterExecuteResult(result);
        }

        public IRuntimeManager RuntimeManager { get; }

        /// <summary>
        /// Created on first access and the same instance is returned afterwards.
        /// </summary>
        public UserTypes UserTypes { get => m_UserTypes ??= new UserTypes(); }

        private UserTypes? m_UserTypes;

        /// <summary>
        /// Needed because both Execute overloads that Run calls return ExitRequired unchanged.
        /// </summary>
        private static ExecuteResult FilterExecuteResult(ExecuteResult executeResult)
        {
            if (executeResult == ExecuteResult.ExitRequired)
            {
                // Exit Required is consumed by being translated into Execution Completed.
                executeResult = ExecuteResult.ExecutionCompleted;
            }

            return executeResult;
        }

        public ErrorAction OnError(RuntimeContext runtimeContext, RuntimeError runtimeError)
        {
            // The cast relies on DispatchIfNecessary handing back OnErrorSynchronised's return
            // value, whichever thread runs it.
            return (ErrorAction)Dispatcher.DispatchIfNecessary(new Func<RuntimeContext, RuntimeError, ErrorAction>(OnErrorSynchronised), runtimeContext, runtimeError)!;
        }

        /// <summary>
        /// Member access notifications are marshalled so the base handler always runs on the
        /// dispatcher's thread. The base handlers are wrapped in lambdas: Mono's DynamicInvoke of
        /// a delegate made from a base method dispatches virtually and would call the override.
        /// </summary>
        public override bool OnGetOrSetMember(int code, string name, string propertyName)
        {
            return (bool)Dispatcher.DispatchIfNecessary(new Func<int, string, string, bool>((c, n, p) => base.OnGetOrSetMember(c, n, p)), code, name, propertyName)!;
        }

        protected override void OnVariableSet(Variable variable, Index index)
        {
            // Same marshalling as OnGetOrSetMember; these setters return nothing, so the
            // dispatcher's result is ignored.
            Dispatcher.DispatchIfNecessary(new Action<Variable, Index>((v, i) => base.OnVariableSet(v, i)), variable, index);
        }

        protected override void OnObjectSet(object theObject, string name)
        {
            Dispatcher.DispatchIfNecessary(new Action<object, string>((o, n) => base.OnObjectSet(o, n)), theObject, name);
        }

        protected override void OnRecordSet(VRecord record, string name)
        {
            Dispatcher.DispatchIfNecessary(new Action<VRecord, string>((r, n) => base.OnRecordSet(r, n)), record, name);
        }

        private ErrorAction OnErrorSynchronised(RuntimeContext runtimeContext, RuntimeError runtimeError)
        {
            RuntimeLogger.Error(runtimeError);
            // Every error is logged before handlers see it. With several Error subscribers, the
            // value returned by the last one invoked is the action used.
            return Error == null ? ErrorAction.ERROR_ACTION_CONTINUE : Error(runtimeContext, runtimeError);
        }

        public virtual bool InternalTryAssign(string expression, Value value, CalculateLValueOptions? options = null)
        {
            // A null or empty expression fails at once, without parsing or logging.
            if (string.IsNullOrEmpty(expression))
                return false;

            var result = InternalTryCalculateLValue(expression, out var lValue, options);
            // Set runs only when an LValue was found, so the result is false if either the parse
            // or the assignment fails.
            return result && lValue.Set(value);
        }

        private bool InternalTryCalculateLValue(string expression, out LValue? lValue, CalculateLValueOptions? options = null)
        {
            // Stays null whenever the parse fails.
            lValue = null;
            // Options given by the caller win; without them auto-definition follows
            // AutoDefineUndefinedVariables, so it is on during a run and off otherwise.
            options ??= new CalculateLValueOptions()
            {
                AutoDefineUndefinedVariables = AutoDefineUndefinedVariables
            };

            var result = Parser.CalculateLValue(this, expression, options.Value);
            if (!result.Success)
            {
                RuntimeLogger.Warn(result.Exception!);
                return false;
            }

            lValue = result.Result;
            return true;
        }
    }
}
