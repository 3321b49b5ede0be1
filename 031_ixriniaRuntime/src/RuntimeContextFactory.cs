/*
 * Builds a runtime context for a runnable by finding a registered type the runnable is an instance
 * of and invoking the delegate stored for that type; with no match it throws
 * InvalidOperationException.
 */
using ixrinia.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Runtime
{
    public class RuntimeContextFactory : IRuntimeContextFactory
    {
        /// <summary>
        /// Empty <see cref="RuntimeContextFactory"/>.
        /// </summary>
        public static RuntimeContextFactory Empty { get; } = new RuntimeContextFactory(new Dictionary<Type, RuntimeContextCreateDelegate>());

        public RuntimeContextFactory(IDictionary<Type, RuntimeContextCreateDelegate> factoryDelegates)
        {
            m_FactoryDelegates = factoryDelegates;
        }

        public RuntimeContext Create(IRuntimeEnvironment runtimeEnvironment, IRunnable runnable)
        {
            // Keys match base types and interfaces too, so when several keys fit, the one reached
            // first in the dictionary's enumeration wins. The cast to a nullable pair makes no
            // match yield null instead of a default pair.
            var pair = m_FactoryDelegates.Where(
                pair => pair.Key.IsInstanceOfType(runnable)
                ).Select(e => (KeyValuePair<Type, RuntimeContextCreateDelegate>?)e).FirstOrDefault();

            if (pair.HasValue)
            {
                return pair.Value.Value.Invoke(runtimeEnvironment, runnable);
            }

            throw new InvalidOperationException($"Unexpected runnable type '{runnable.GetType()}'.");
        }

        private readonly IDictionary<Type, RuntimeContextCreateDelegate> m_FactoryDelegates;
    }
}
