using System;
using System.Collections.Generic;
using ixrinia.Runtime;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// The external library procedures a runtime has declared (the Declare action): each is found
    /// again by its alias, or by its procedure name when no alias was given, ignoring case. A
    /// later declaration under the same name replaces the earlier one.
    /// </summary>
    public class Libraries
    {
        /// <summary>
        /// One declared procedure; ReturnType is an <see cref="ixrinia.Objects.ValueType"/> value
        /// (Blank for none) and Arguments the argument list as written in the declaration.
        /// </summary>
        public class Procedure
        {
            public Procedure(string library, string name, string alias, int returnType, string arguments)
            {
                Library = library;
                Name = name;
                Alias = alias;
                ReturnType = returnType;
                Arguments = arguments ?? string.Empty;
            }

            public string Library { get; }
            public string Name { get; }
            public string Alias { get; }
            public int ReturnType { get; }
            public string Arguments { get; }

            /// <summary>
            /// The name scripts call it by.
            /// </summary>
            public string CallName => string.IsNullOrWhiteSpace(Alias) ? Name : Alias;
        }

        private readonly Dictionary<string, Procedure> m_Procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

        public Libraries(UserTypes userTypes)
        {
            UserTypes = userTypes;
        }

        /// <summary>
        /// The record types of the runtime, which declared arguments may name.
        /// </summary>
        public UserTypes UserTypes { get; }

        public IEnumerable<Procedure> Procedures => m_Procedures.Values;

        public void DeclareProcedure(string libraryName, string procedureName, string alias, int returnType, string arguments)
        {
            if (string.IsNullOrWhiteSpace(libraryName))
                throw new ArgumentException("A library name is required.", nameof(libraryName));
            if (string.IsNullOrWhiteSpace(procedureName))
                throw new ArgumentException("A procedure name is required.", nameof(procedureName));

            var procedure = new Procedure(libraryName.Trim(), procedureName.Trim(), alias?.Trim(), returnType, arguments);
            m_Procedures[procedure.CallName] = procedure;
        }

        /// <summary>
        /// The procedure declared under that name, or null.
        /// </summary>
        public Procedure Find(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;
            m_Procedures.TryGetValue(name.Trim(), out var procedure);
            return procedure;
        }
    }
}
