/*
 * Exposes builtin constants and functions, plus their group names, as read-only lists and as
 * lookups by name, with Find and TryFind forms of each lookup.
 */
using System.Collections.Generic;

namespace ixrinia.Runtime
{
    public interface IBuiltins
    {
        IReadOnlyList<Constant> Constants { get; }
        IReadOnlyList<string> ConstantGroups { get; }
        IReadOnlyList<Function> Functions { get; }
        IReadOnlyList<string> FunctionGroups { get; }

        Function FindFunction(string name);
        Constant FindConstant(string name);

        bool TryFindFunction(string name, out Function function);
        bool TryFindConstant(string name, out Constant constant);
    }
}
