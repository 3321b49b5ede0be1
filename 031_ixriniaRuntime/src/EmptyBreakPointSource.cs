/*
 * Supplies no breakpoints. Temporary breakpoints are accepted and dropped, clearing does nothing,
 * and ForRunnable returns an empty sequence for any runnable. A shared Instance is provided,
 * though the public default constructor still allows other copies.
 */
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Runtime
{
    public class EmptyBreakPointSource : IBreakPointSource
    {
        /// <summary>
        /// The breakpoint is not stored, so a later ForRunnable call still returns nothing.
        /// </summary>
        public void AddTemporary(BreakPoint breakPoint)
        {
            /* Intentionally Empty */
        }

        public void ClearTemporary()
        {
            /* Intentionally Empty */
        }

        /// <summary>
        /// Get the relevant Breakpoints
        /// </summary>
        public IEnumerable<BreakPoint> ForRunnable(string runnableName, bool isScript)
        {
            return Enumerable.Empty<BreakPoint>();
        }

        public static readonly EmptyBreakPointSource Instance = new EmptyBreakPointSource();
    }
}
