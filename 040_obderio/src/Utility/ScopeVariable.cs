/*
 * Adds each name and value to a variable manager on construction and removes the same names on
 * Dispose, so a using block limits the variables to its body; ParserHelper.CalculateMethod uses it
 * for generated argument variables.
 */
using System.Collections.Generic;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace obderio.Utility
{
    public class ScopeVariable : System.IDisposable
    {
        public ScopeVariable(IVariableManager variableManager, IDictionary<string, Value> variableNames)
        {
            m_VariableNames = variableNames;
            m_VariableManager = variableManager;
            m_VariableNames.ForEach(variable => m_VariableManager.Add(variable.Key, variable.Value));
        }

        public void Dispose()
        {
            m_VariableNames.ForEach(variable =>
            {
                m_VariableManager.Remove(variable.Key);
            });
        }

        private readonly IDictionary<string, Value> m_VariableNames;
        private readonly IVariableManager m_VariableManager;
    }
}
