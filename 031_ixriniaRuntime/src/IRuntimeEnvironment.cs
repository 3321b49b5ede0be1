using ixrinia.Utilities;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Context when running expressions, functions and macros
    /// </summary>
    public interface IRuntimeEnvironment : IParserEnvironment
    {
        /// <summary>
        /// Gives access to runnables and to the stack of runtime contexts.
        /// </summary>
        IRunnableManager RunnableManager { get; }
        IRuntimeManager RuntimeManager { get; }

        bool CapturingKeys { get; set; }

        /// <summary>
        /// Gets an IDispatcher which can be used to dispatch function to a UI thread. This may be null.
        /// </summary>
        IDispatcher Dispatcher { get; }

        /// <summary>
        /// User-defined types available to expressions.
        /// </summary>
        UserTypes UserTypes { get; }

        event ErrorHandler Error;

        /// <summary>
        /// Raises Error and returns the action chosen, which decides how execution goes on.
        /// </summary>
        ErrorAction OnError(RuntimeContext runtimeContext, RuntimeError runtimeError);

        /// <summary>
        /// Runs the specified runnable
        /// </summary>
        /// <param name="runnable"></param>
        /// <param name="runOptions"></param>
        ExecuteResult Run(IRunnable runnable, RunOptions runOptions);

        /// <summary>
        /// Calculate the lValue
        /// </summary>
        /// <param name="expression">The expression</param>
        /// <param name="options">Additional flags to modify the calculation</param>
        /// <returns>The lValue</returns>
        bool TryCalculateLValue(string expression, out LValue lValue, CalculateLValueOptions? options = null);

        /// <summary>
        /// Throwing form of TryCalculateLValue; options default to null.
        /// </summary>
        LValue CalculateLValue(string expression, CalculateLValueOptions? options = null);

        /// <summary>
        /// endPosition reports where parsing stopped in the expression.
        /// </summary>
        bool TryCalculateExpression(string expression, out Value value, out int endPosition, CalculateExpressionOptions? options = null);

        Value CalculateExpression(string expression, CalculateExpressionOptions? options = null);

        bool TryCalculateText(string expression, out Value value, CalculateTextOptions? calculateTextOptions = null);

        Value CalculateText(string expression, CalculateTextOptions? calculateTextOptions = null);

        /// <summary>
        /// Returns false instead of throwing when the expression cannot be assigned.
        /// </summary>
        bool TryAssign(string expression, Value value, CalculateLValueOptions? options = null);
    }
}
