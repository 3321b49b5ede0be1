namespace ixrinia.Runtime
{
    /// <summary>
    /// A <see cref="RuntimeException"/> that is specifically raised when stopping a runtime as a result
    /// of an error that was raised in a sub-unit.
    /// </summary>
    /// <remarks>
    /// It's a special error case that allows the <see cref="IDispatcher"/> to distinguish between an actual event where an error is raised
    /// vs the stopping of a subunit due to a <see cref="RuntimeException"/> (which will be raised as events get stopped).
    /// </remarks>
    public class ReraisedRuntimeException : RuntimeException
    {
        /// <summary>
        /// Used only to mark a stop caused by an error in a sub-unit, so it adds no state of its
        /// own.
        /// </summary>
        public ReraisedRuntimeException(RuntimeError runtime) : base(runtime)
        {
        }
    }
}
