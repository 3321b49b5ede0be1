using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.WindowsScriptHost
{
    /// <summary>
    /// What a ScriptRuntime needs from its host: the global objects the scripts see by name, the
    /// factory that resolves their members, the breakpoint source and the dispatcher that member
    /// calls are marshalled through.
    /// </summary>
    public class ScriptContext
    {
        public ScriptContext(InvokeHelperFactory invokeHelperFactory,
            IGlobalObjectCollection globals,
            IBreakPointSource breakPoints,
            IDispatcher dispatcher)
        {
            InvokeHelperFactory = invokeHelperFactory ?? new InvokeHelperFactory();
            Globals = globals;
            BreakPoints = breakPoints ?? EmptyBreakPointSource.Instance;
            Dispatcher = dispatcher ?? NullDispatcher.Instance;
        }

        public InvokeHelperFactory InvokeHelperFactory { get; }

        public IGlobalObjectCollection Globals { get; }

        public IBreakPointSource BreakPoints { get; }

        public IDispatcher Dispatcher { get; }
    }
}
