/*
 * Gives callers one runtime environment that always acts on the currently active session. Each
 * evaluation, assignment, run and property call looks up the current session's runtime at call
 * time and forwards to it. It throws InvalidOperationException when no session is active. The
 * runtime events are re-raised from whichever session most recently became active through
 * ActiveSessionChanged. Handlers are moved from the old session's runtime to the new one. Globals
 * is a separate forwarding collection that tracks session switches on its own.
 */
using System;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext.Session
{
    public class MultiSessionRuntimeEnvironment : IApplicationRuntimeEnvironment
    {
        private const string NoActiveSession = "There is no active session";
        private ISessionProvider MultiSession { get; }
        /// <summary>
        /// Resolved on every access rather than cached, so a call made after a session switch
        /// reaches the new session's runtime.
        /// </summary>
        private IApplicationRuntimeEnvironment ActiveRuntime =>
            MultiSession.CurrentSession?.RuntimeEnvironment ?? throw new InvalidOperationException(NoActiveSession);
        public Libraries Libraries => ActiveRuntime.Libraries;
        public bool CapturingKeys
        {
            get => ActiveRuntime.CapturingKeys;
            set => ActiveRuntime.CapturingKeys = value;
        }
        public IDispatcher Dispatcher => ActiveRuntime.Dispatcher;
        public IRunnableManager RunnableManager => ActiveRuntime.RunnableManager;
        public IRuntimeManager RuntimeManager => ActiveRuntime.RuntimeManager;
        public UserTypes UserTypes => ActiveRuntime.UserTypes;
        public IBuiltins Builtins => ActiveRuntime.Builtins;
        private MultiSessionGlobalObjectCollection m_Globals;
        /// <summary>
        /// Created on first read and then reused; the explicit interface member below returns this
        /// same instance.
        /// </summary>
        public MultiSessionGlobalObjectCollection Globals => m_Globals ?? (m_Globals = new MultiSessionGlobalObjectCollection(MultiSession));
        IGlobalObjectCollection IParserEnvironment.Globals => Globals;
        public IVariableManager VariableManager => ActiveRuntime.VariableManager;

        public MultiSessionRuntimeEnvironment(ISessionProvider multiSession)
        {
            MultiSession = multiSession;
            MultiSession.ActiveSessionChanged += OnActiveSessionChanged;
        }

        /// <summary>
        /// The handlers are attached only inside this method. A runtime that was already current
        /// when this object was created forwards no events until a switch to a session happens.
        /// </summary>
        private void OnActiveSessionChanged(object o, SessionChangedEventArgs args)
        {
            // Detaching the old runtime first keeps an inactive session's errors and member or
            // variable changes from reaching listeners here.
            if (args.OldSession != null)
            {
                args.OldSession.RuntimeEnvironment.Error -= OnInternalError;
                args.OldSession.RuntimeEnvironment.GetOrSetMember -= OnGetOrSetMember;
                args.OldSession.RuntimeEnvironment.VariableSet -= OnVariableSet;
                args.OldSession.RuntimeEnvironment.ObjectSet -= OnObjectSet;
                args.OldSession.RuntimeEnvironment.RecordSet -= OnRecordSet;
            }

            if (args.NewSession != null)
            {
                args.NewSession.RuntimeEnvironment.Error += OnInternalError;
                args.NewSession.RuntimeEnvironment.GetOrSetMember += OnGetOrSetMember;
                args.NewSession.RuntimeEnvironment.VariableSet += OnVariableSet;
                args.NewSession.RuntimeEnvironment.ObjectSet += OnObjectSet;
                args.NewSession.RuntimeEnvironment.RecordSet += OnRecordSet;
            }
        }

        public event ErrorHandler Error;
        public event EventHandler<GetOrSetMemberArgs> GetOrSetMember;
        public event EventHandler<VariableSetArgs> VariableSet;
        public event EventHandler<ObjectSetArgs> ObjectSet;
        public event EventHandler<RecordSetArgs> RecordSet;

        private ErrorAction OnInternalError(RuntimeContext runtimeContext, RuntimeError runtimeError)
        {
            // With no Error subscriber, any runtime error is answered with ErrorAction.Cancel.
            return Error?.Invoke(runtimeContext, runtimeError) ?? ErrorAction.Cancel;
        }

        private void OnGetOrSetMember(object sender, GetOrSetMemberArgs args)
        {
            // The original sender is kept, so listeners can still tell which runtime raised the
            // event; the same holds for the handlers below.
            GetOrSetMember?.Invoke(sender, args);
        }

        private void OnVariableSet(object sender, VariableSetArgs args)
        {
            VariableSet?.Invoke(sender, args);
        }

        private void OnObjectSet(object sender, ObjectSetArgs args)
        {
            ObjectSet?.Invoke(sender, args);
        }

        private void OnRecordSet(object sender, RecordSetArgs args)
        {
            RecordSet?.Invoke(sender, args);
        }

        /// <summary>
        /// From here on, each member forwards to ActiveRuntime unchanged, so it throws the same
        /// exception when there is no active session.
        /// </summary>
        public bool TryAssign(string expression, Value value, CalculateLValueOptions? options = null)
        {
            return ActiveRuntime.TryAssign(expression, value, options);
        }

        public bool TryCalculateLValue(string expression, out LValue lValue, CalculateLValueOptions? options = null)
        {
            return ActiveRuntime.TryCalculateLValue(expression, out lValue, options);
        }

        public LValue CalculateLValue(string expression, CalculateLValueOptions? options = null)
        {
            return ActiveRuntime.CalculateLValue(expression, options);
        }

        public bool TryCalculateExpression(string expression, out Value value, out int endPosition,
            CalculateExpressionOptions? options = null)
        {
            return ActiveRuntime.TryCalculateExpression(expression, out value, out endPosition, options);
        }

        public Value CalculateExpression(string expression, CalculateExpressionOptions? options = null)
        {
            return ActiveRuntime.CalculateExpression(expression, options);
        }

        public bool TryCalculateText(string expression, out Value value,
            CalculateTextOptions? calculateTextOptions = null)
        {
            return ActiveRuntime.TryCalculateText(expression, out value, calculateTextOptions);
        }

        public Value CalculateText(string expression, CalculateTextOptions? calculateTextOptions = null)
        {
            return ActiveRuntime.CalculateText(expression, calculateTextOptions);
        }

        public ExecuteResult Run(IRunnable runnable, RunOptions runOptions)
        {
            return ActiveRuntime.Run(runnable, runOptions);
        }

        public ErrorAction OnError(RuntimeContext runtimeContext, RuntimeError runtimeError)
        {
            return ActiveRuntime.OnError(runtimeContext, runtimeError);
        }

        /// <summary>
        /// This public method shares its name with the private event handler above; the two are
        /// told apart by their parameter lists.
        /// </summary>
        public bool OnGetOrSetMember(int code, string name, string propertyName)
        {
            return ActiveRuntime.OnGetOrSetMember(code, name, propertyName);
        }

        public LValue CreateLValue(Variable variable)
        {
            return ActiveRuntime.CreateLValue(variable);
        }

        public LValue CreateLValue(object obj, string propertyName)
        {
            return ActiveRuntime.CreateLValue(obj, propertyName);
        }

        public LValue CreateLValue(Objects.VRecord record, string elementName)
        {
            return ActiveRuntime.CreateLValue(record, elementName);
        }

        public void Dispose()
        {
            // Disposes the runtime of whichever session is current at the time of the call, and
            // leaves this object's own subscriptions in place.
            ActiveRuntime.Dispose();
        }
    }
}
