using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
	/// <summary>
	/// The variables of one runtime scope, kept in the order they were added. Names are matched
	/// ignoring case, as the script language does. Each variable reports its writes back here, and
	/// they are raised as VariableSet.
	/// </summary>
	public class VariableManager : IVariableManager
	{
		private readonly List<Variable> m_Variables = new List<Variable>();
		private readonly Dictionary<string, Variable> m_ByName = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);

		public event VariableSetHandler VariableSet;

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public Variable this[int index] => m_Variables[index];

		/// <summary>
		/// Null when no variable has the name.
		/// </summary>
		public Variable this[string name] => Find(name);

		public int Count => m_Variables.Count;

		public Variable Add(string name)
		{
			return Add(name, default(Value));
		}

		/// <summary>
		/// A name that is already defined is refused with an ArgumentException.
		/// </summary>
		public Variable Add(string name, Value value)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}
			if (m_ByName.ContainsKey(name))
			{
				throw new ArgumentException($"The variable '{name}' is already defined.", nameof(name));
			}

			var variable = new Variable(name, value, OnVariableSet);
			m_ByName.Add(name, variable);
			m_Variables.Add(variable);
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, variable, m_Variables.Count - 1));
			return variable;
		}

		public Variable Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			m_ByName.TryGetValue(name, out var variable);
			return variable;
		}

		public void Remove(string name)
		{
			var variable = Find(name);
			if (variable == null)
			{
				return;
			}

			var index = m_Variables.IndexOf(variable);
			m_Variables.RemoveAt(index);
			m_ByName.Remove(name);
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, variable, index));
		}

		public void Clear()
		{
			m_Variables.Clear();
			m_ByName.Clear();
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public IEnumerator<Variable> GetEnumerator()
		{
			return m_Variables.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
			VariableSet = null;
			CollectionChanged = null;
			m_Variables.Clear();
			m_ByName.Clear();
		}

		private void OnVariableSet(Variable variable, Index index)
		{
			VariableSet?.Invoke(variable, index);
		}
	}
}
