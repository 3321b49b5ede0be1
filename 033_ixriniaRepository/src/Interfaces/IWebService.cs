/*
 * Describes one web service entry: its script, function, return type and arguments, and whether
 * the parameter order is reversed.
 */
using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    public interface IWebService
    {
        string Name { get; }
        string Type { get; }

        string Script { get; }
        string Function { get; }
        string ReturnType { get; }

        bool ReverseParameterOrder { get; }

        IEnumerable<IArgument> Arguments { get; }
    }
}
