using System;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Used for loading and saving variables. It provides access to the parent and runnable variable scopes via the VariableManager
    /// </summary>
    public interface IParserEnvironment : ILValueFactory
    {
        /// <summary>
        /// Gets Builtin functions and constants
        /// </summary>
        IBuiltins Builtins { get; }

        /// <summary>
        /// Gets global objects collection
        /// </summary>
        IGlobalObjectCollection Globals { get; }

        /// <summary>
        /// Gets the variable manager
        /// </summary>
        IVariableManager VariableManager { get; }

        /// <summary>
        /// Runs a hook for a member read or write; code, name and property name match
        /// ParserHookHandler's arguments.
        /// </summary>
        bool OnGetOrSetMember(int code, string name, string propertyName);

        /// <summary>
        /// Subscribers are told about each member get or set raised through OnGetOrSetMember.
        /// </summary>
        event EventHandler<GetOrSetMemberArgs> GetOrSetMember;
    }
}
