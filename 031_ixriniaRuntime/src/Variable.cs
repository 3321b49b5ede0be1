using System.ComponentModel;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
	/// <summary>
	/// A named script variable. Its value may be an array, whose elements are read and written
	/// through an Index; an empty or null index means the whole value. Every successful write raises
	/// PropertyChanged and then the set callback given by the owner (the variable manager).
	/// </summary>
	public class Variable : INotifyPropertyChanged
	{
		private Value m_Value;
		private readonly VariableSetHandler m_SetCallback;

		public Variable(string name, Value value, VariableSetHandler callback = null)
		{
			Name = name;
			m_Value = value;
			m_SetCallback = callback;
		}

		public string Name { get; }

		/// <summary>
		/// The whole value; assigning it is a write of the whole variable.
		/// </summary>
		public Value Value
		{
			get => m_Value;
			set => Set(null, value);
		}

		/// <summary>
		/// Hidden variables (for example those bound to hidden host fields) do not show their value.
		/// </summary>
		public bool Hidden { get; set; }

		/// <summary>
		/// Variables the system defines; the user may not delete them.
		/// </summary>
		public bool SystemVariable { get; set; }

		public Value Get()
		{
			return m_Value;
		}

		/// <summary>
		/// Reading an element of a value that is no array gives null.
		/// </summary>
		public Value Get(Index index)
		{
			if (index == null || index.Count == 0)
			{
				return m_Value;
			}
			return m_Value.IsArray ? ((VArray)m_Value)[index] : default(Value);
		}

		/// <summary>
		/// Writing an element of a value that is no array is refused (false).
		/// </summary>
		public bool Set(Index index, Value value)
		{
			if (index == null || index.Count == 0)
			{
				m_Value = value;
			}
			else if (m_Value.IsArray)
			{
				((VArray)m_Value)[index] = value;
			}
			else
			{
				return false;
			}

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
			m_SetCallback?.Invoke(this, index ?? new Index());
			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public override string ToString()
		{
			return Name;
		}
	}
}
