using System;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Options relevant to the execution of IScripts and IRunnables
    /// </summary>
    [Flags]
    public enum ExecuteOptions
    {
        /// <summary>
        /// No options
        /// </summary>
        None = 0,

        /// <summary>
        /// Convert the result object to a Value
        /// </summary>
        ConvertResult = 1,

        /// <summary>
        /// Execute the script with Step Into mode enabled
        /// </summary>
        StepInto = 2
    }
}
