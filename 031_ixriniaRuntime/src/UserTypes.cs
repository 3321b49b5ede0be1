using System;
using System.Collections.Generic;
using ixrinia.Objects;
using ValueType = ixrinia.Objects.ValueType;

namespace ixrinia.Runtime
{
	/// <summary>
	/// The record types the Type action defines for a runtime environment, used by Dim and the RPC
	/// declarations. The element list is written "Name As Type, Name As Type"; the type is a
	/// data type name (DataType) or an earlier user type, "String*10" gives a fixed length, and
	/// "As" may be left out. Elements are separated by commas, semicolons or line breaks.
	/// </summary>
	public class UserTypes
	{
		private readonly Dictionary<string, VRecordDefinition> m_Types = new Dictionary<string, VRecordDefinition>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// A name already defined gives DuplicateUserTypeException; an element that cannot be read
		/// gives InvalidUserTypeElementException with its one-based number.
		/// </summary>
		public VRecordDefinition Define(string typeName, string elements)
		{
			typeName = typeName?.Trim();
			if (m_Types.ContainsKey(typeName))
			{
				throw new DuplicateUserTypeException(typeName);
			}

			var definitions = new List<VElementDefinition>();
			var parts = elements.Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var part in parts)
			{
				if (string.IsNullOrWhiteSpace(part))
				{
					continue;
				}
				definitions.Add(ParseElement(typeName, part, definitions.Count + 1));
			}
			if (definitions.Count == 0)
			{
				throw new InvalidUserTypeElementException(typeName, 1);
			}

			var definition = new VRecordDefinition(typeName, definitions.ToArray());
			m_Types.Add(typeName, definition);
			return definition;
		}

		/// <summary>
		/// The type of that name, whatever its case; null when there is none.
		/// </summary>
		public VRecordDefinition FindIgnoreCase(string typeName)
		{
			if (typeName == null)
			{
				return null;
			}
			m_Types.TryGetValue(typeName.Trim(), out var definition);
			return definition;
		}

		private VElementDefinition ParseElement(string typeName, string text, int number)
		{
			var words = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 3 && string.Equals(words[1], "As", StringComparison.OrdinalIgnoreCase))
			{
				words = new[] { words[0], words[2] };
			}
			if (words.Length != 2)
			{
				throw new InvalidUserTypeElementException(typeName, number);
			}

			var name = words[0];
			var type = words[1];
			int? fixedLength = null;
			var star = type.IndexOf('*');
			if (star >= 0)
			{
				if (!int.TryParse(type.Substring(star + 1), out var length) || length <= 0)
				{
					throw new InvalidUserTypeElementException(typeName, number);
				}
				fixedLength = length;
				type = type.Substring(0, star);
			}

			if (DataType.TryConvertFromDescription(type, out ValueType valueType))
			{
				return new VElementDefinition(name, false, fixedLength, 1, valueType);
			}

			var userType = FindIgnoreCase(type);
			if (userType != null && fixedLength == null)
			{
				return new VElementDefinition(name, false, null, 1, userType);
			}
			throw new InvalidUserTypeElementException(typeName, number);
		}
	}
}
