/*
 * Supplies breakpoints per runnable name and script flag, and holds temporary breakpoints that are
 * cleared together.
 */
using System.Collections.Generic;

namespace ixrinia.Runtime
{
    public interface IBreakPointSource
    {
        IEnumerable<BreakPoint> ForRunnable(string runnableName, bool isScript);
        void AddTemporary(BreakPoint breakPoint);
        void ClearTemporary();
    }
}
