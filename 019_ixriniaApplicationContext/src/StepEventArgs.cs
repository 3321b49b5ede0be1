using System;
using ixrinia.Repository;

namespace ixrinia.ApplicationContext
{
    public class StepEventArgs: EventArgs
    {
        /// <summary>Gets the step.</summary>
        public TransactionStep Step { get; }

        /// <summary>Flags that skipping functionality was used.</summary>
        public bool WasSkipped { get; }

        /// <summary>
        /// Defaults skipped to false so ordinary step events need only the step.
        /// </summary>
        public StepEventArgs(TransactionStep step, bool skipped = false)
        {
            Step = step;
            WasSkipped = skipped;
        }
    }
}
