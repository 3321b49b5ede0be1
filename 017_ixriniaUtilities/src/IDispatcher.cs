using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.Utilities;

/// <summary>
/// Marshals work onto the dispatcher (UI) thread.
/// </summary>
public interface IDispatcher
{
    /// <summary>
    /// Returns true when the caller is already on the dispatcher thread, where the synchronous
    /// Invoke calls should be avoided.
    /// </summary>
    bool CheckAccess();

    /// <summary>
    /// Invokes the specified action synchronously on the UI thread. 
    /// This method blocks until the action is complete, This must be called from non-UI thread.
    /// </summary>
    /// <param name="action">The action to execute.</param>
    void Invoke(Action action);

    /// <summary>
    /// Invokes the specified function synchronously on the UI thread with a specified priority 
    /// and returns its result.
    /// </summary>
    /// <typeparam name="T">Type of value</typeparam>
    /// <param name="func">The function to invoke</param>
    /// <param name="priority">The priority with which this function is run.</param>
    T Invoke<T>(Func<T> func, DispatcherPriority priority);

    /// <summary>
    /// Executes the specified delegate synchronously on the thread the Dispatcher is associated with,
    /// with the specified arguments. This method blocks until the action is complete.
    /// </summary>
    /// <param name="method">Target Method</param>
    /// <param name="args">Arguments</param>
    /// <returns>The Return value of the method passed in.</returns>
    object Invoke(Delegate method, params object[] args);

    /// <summary>
    /// Executes the specified delegate synchronously on the thread the Dispatcher is associated with,
    /// at the specified priority, with the specified arguments.
    /// This method blocks until the action is complete.
    /// </summary>
    /// <param name="method">Target delegate</param>
    /// <param name="priority">The priority to use when invoking this</param>
    /// <param name="args">Arguments</param>
    object Invoke(Delegate method, DispatcherPriority priority, params object[] args);

    /// <summary>
    /// Executes the specified delegate asynchronously on the thread the Dispatcher is
    /// associated with, with the specifed arguments.
    /// </summary>
    /// <param name="method">Target delegate</param>
    /// <param name="args"> Arguments </param>
    void BeginInvoke(Delegate method, params object[] args);

    /// <summary>
    /// Executes the specified delegate asynchronously on the thread the Dispatcher is
    /// associated with, at the specified priority,with the specifed arguments.
    /// </summary>
    /// <param name="method">Target delegate</param>
    /// <param name="priority">The priority to use when invoking this</param>
    /// <param name="args"> Arguments </param>
    void BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args);


    /*
    The following methods are from ExceptionFilter.cs, this extension for the Dispatcher wraps method execution in a try-catch block that logs Exceptions that may occur.
    */

    /// <summary>
    /// Executes the specified delegate synchronously on the Dispatcher thread.
    /// </summary>
    /// <param name="task">A delegate to a method that takes no arguments.</param>
    void Run(Action task);

    /// <summary>
    /// Executes the specified delegate synchronously on the Dispatcher thread.
    /// </summary>
    /// <typeparam name="T">The type parameter of the function returning a value</typeparam>
    /// <param name="func">A delegate to a method that takes no arguments.</param>
    /// <returns>the return value from the delegate being invoked or null if delegate returns void.</returns>
    T Run<T>(Func<T> func);

    /// <summary>
    /// Executes the specified delegate asynchronously on the dispatcher thread.
    /// </summary>
    /// <param name="task">function for new task</param>
    /// <param name="cancellationToken">cancell token for task creation</param>
    void Run(Func<Task> task, CancellationToken cancellationToken);

    /// <summary>
    /// Executes the specified delegate asynchronously on the dispatcher thread.
    /// </summary>
    /// <typeparam name="T">value type</typeparam>
    /// <param name="task">function with return value for the new task</param>
    /// <param name="cancellationToken">cancell token for task creation</param>
    T Run<T>(Func<Task<T>> task, CancellationToken cancellationToken);

    /// <summary>
    /// Executes the specified delegate asynchronously on the dispatcher thread.
    /// </summary>
    /// <param name="task">function for new task</param>
    void RunAsync(Func<Task> task);

    /// <summary> 
    /// Executes the given callback with the specified priority asynchronously on the dispatcher thread. 
    /// </summary> 
    /// <param name="callback">The callback to dispatch. </param>
    /// <param name="priority">The priority to dispatch with.</param>
    /// <param name="cancellationToken">cancell token for task creation</param>
    /// <returns>Task handle.</returns> 
    Task InvokeAsync(Action callback, DispatcherPriority priority, CancellationToken cancellationToken);

    /// <summary> 
    /// Executes the given callback with the specified priority asynchronously on the dispatcher thread. 
    /// </summary> 
    /// <typeparam name="T">value type</typeparam>
    /// <param name="callback">The callback to dispatch. </param>
    /// <param name="priority">The priority to dispatch with.</param>
    /// <param name="cancellationToken">cancell token for task creation</param>
    /// <returns>Task&lt;T&gt; handle.</returns> 
    Task<T> InvokeAsync<T>(Func<T> callback, DispatcherPriority priority, CancellationToken cancellationToken);

    /// <summary>
    /// Lets the dispatcher process queued work before the caller continues.
    /// </summary>
    void Yield();
    /// <summary>
    /// Queued work at this priority or higher runs first.
    /// </summary>
    void Yield(DispatcherPriority priority);
}
