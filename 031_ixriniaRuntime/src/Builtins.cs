using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Registry of built-in constants and functions. Names are matched case-insensitively, and
    /// group lists are cached until a constant or function is added.
    /// </summary>
    public class Builtins : IBuiltins
    {
        /// <summary>
        ///     A delegate function that will be invoked for loading any external functions
        /// </summary>
        private Func<Function[]> FunctionLoaderFunc
        {
            get;
        }

        /// <summary>
        ///     Create an instance of the Builtins class
        /// </summary>
        /// <param name="functionLoaderFunc">delegate used for loading external functions, or null if not required</param>
        public Builtins(Func<Function[]> functionLoaderFunc = null)
        {
            // Constants are loaded here, but functions load on first access through
            // InternalFunctions, so assigning the loader after LoadConstants does no harm.
            Constants = new List<Constant>();
            LoadConstants();

            FunctionLoaderFunc = functionLoaderFunc;
        }

        /// <summary>
        ///     The collection of Builtin Constants available to the Runtime
        /// </summary>
        public List<Constant> Constants
        {
            get;
            set;
        }

        IReadOnlyList<Constant> IBuiltins.Constants => Constants;

        private List<string> m_ConstantGroups;
        /// <summary>
        ///     A <see cref="List{String}" /> of all the GROUPs of constants
        /// </summary>
        public List<string> ConstantGroups => m_ConstantGroups ?? (m_ConstantGroups = BuildConstantGroups(Constants));
        IReadOnlyList<string> IBuiltins.ConstantGroups => ConstantGroups;

        public  List<Function> Functions => InternalFunctions;
        IReadOnlyList<Function> IBuiltins.Functions => Functions;

        private List<string> m_FunctionGroups;
        /// <summary>
        /// A <see cref="List{String}"/> of all the GROUPs of functions.
        /// </summary>
        public List<string> FunctionGroups => m_FunctionGroups ?? (m_FunctionGroups = BuildFunctionGroups(Functions));
        IReadOnlyList<string> IBuiltins.FunctionGroups => FunctionGroups;

        public void AddConstant(Constant constant)
        {
            Constants.Add(constant);
            /* So we force a build for the next time it is accessed */
            m_ConstantGroups = null;
        }

        public void AddFunction(Function function)
        {
            InternalFunctions.Add(function);
            // Forces the group list to be rebuilt on its next read.
            m_FunctionGroups = null;
        }

        private static List<string> BuildConstantGroups(List<Constant> constants)
        {
            return constants.Select(constant => constant.Group).Distinct().ToList();
        }

        private static List<string> BuildFunctionGroups(List<Function> functions)
        {
            return functions.Select(function => function.Group).Distinct().ToList();
        }

        /// <summary>
        ///     Attempts to locate a <see cref="Function" /> from the builtins that matches the specified name
        /// </summary>
        /// <param name="name">The name of the function to locate</param>
        /// <returns>The <see cref="Function" /> builtin</returns>
        /// <exception cref="System.ArgumentException"></exception>
        public virtual Function FindFunction(string name)
        {
            if (!TryFindFunction(name, out Function function))
            {
                throw new ArgumentException(name);
            }

            return function;
        }

        /// <summary>
        ///     Attempts to locate a <see cref="Constant"/> from the builtins that matches the specified name
        /// </summary>
        /// <param name="name">The name of the constant to locate</param>
        /// <returns>The builtin</returns>
        /// <exception cref="System.ArgumentException"></exception>
        public virtual Constant FindConstant(string name)
        {
            if (!TryFindConstant(name, out Constant constant))
            {
                throw new ArgumentException(name);
            }

            return constant;
        }

        /// <summary>
        ///     Attempt to locate a <see cref="Function" /> from the builtins that matches the specified name
        /// </summary>
        /// <param name="name">The name of the function to locate</param>
        /// <param name="outFunction">the found function</param>
        /// <returns>true if the function was found</returns>
        public bool TryFindFunction(string name, out Function outFunction)
        {
            // On a miss the caller gets a default Function whose Name, Group and Parameters are
            // null.
            outFunction = new Function();
            // The first match in list order wins, so a loader function cannot shadow a default
            // function of the same name.
            foreach (Function function in InternalFunctions)
            {
                if (string.Compare(function.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    outFunction = function;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Attempt to locate a <see cref="Constant"/> from the builtins that matches the specified name
        /// </summary>
        /// <param name="name">The name of the function to locate</param>
        /// <param name="outConstant">The found constant, or the empty struct</param>
        /// <returns>true if the constant was found</returns>
        public bool TryFindConstant(string name, out Constant outConstant)
        {
            // On a miss the out value is a default Constant with null Group, Name and Value.
            outConstant = new Constant();
            foreach (Constant constant in Constants)
            {
                if (string.Compare(constant.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    outConstant = constant;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Load all of the builtin constants
        /// </summary>
        private void LoadConstants()
        {
            // Entries whose name starts with "@" are group markers: they are not added, but set
            // the group for every following entry until the next marker. Entries before the first
            // marker get the empty group.
            string group = string.Empty;
            foreach (BuiltinConstants.ConstantDefinition definition in BuiltinConstants.Constants)
            {
                if (definition.Name.StartsWith("@", StringComparison.Ordinal))
                {
                    group = definition.Name.Substring(1);
                    continue;
                }

                var constant = new Constant(group, definition.Name, definition.StringValue, definition.Type, definition.DoubleValue, definition.Flags);

                AddConstant(constant);
            }
        }

        private static IEnumerable<Function> DefaultFunctions()
        {
            yield return new Function("IsEmpty", "Inspection", BuiltinFunctions.FncIsEmpty, new Parameter((int)ObjectType.VString, "string"));
            // The enum values are added into one type word. Parameter keeps only the bits within
            // PRMMASK plus the OPT and REP flags.
            yield return new Function("IsError", "Inspection", BuiltinFunctions.FncIsError, new Parameter((int)ObjectType.VError + (int)ObjectType.Any, "expression"));
            yield return new Function("IsNull", "Inspection", BuiltinFunctions.FncIsNull, new Parameter((int)ObjectType.VNull + (int)ObjectType.Any, "expression"));
            yield return new Function("IsSpaces", "Inspection", BuiltinFunctions.FncIsSpaces, new Parameter((int)ObjectType.VString, "string"));
        }

        private List<Function> InternalFunctions
        {
            get
            {
                // Defaults come first and the loader output follows. Both are built once, on first
                // access, and the loader is never called again. AddFunction appends to this same
                // list.
                if (m_InternalFunctions == null)
                {
                    m_InternalFunctions = new List<Function>(DefaultFunctions());
                    if (FunctionLoaderFunc != null)
                    {
                        m_InternalFunctions.AddRange(FunctionLoaderFunc());
                    }
                }

                return m_InternalFunctions;
            }
        }

        private List<Function> m_InternalFunctions;
    }

}
