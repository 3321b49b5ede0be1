/*
 * Gives the left-hand side of a script assignment one surface over three kinds of target: a
 * variable, a property of an object (or the object itself), or a named element of a record. Each
 * public constructor picks a private LValueInternal subclass, and LValue forwards Get,
 * GetRawValue, Set, SetIndex, Visit and IsAssignable to it. An index given to SetIndex is stored
 * as a copy inside the target and is passed on reads, writes and visits where that target uses it.
 * After a successful write, the target invokes the optional callback given at construction. A
 * default-built LValue has no target, so it reads as default, refuses writes and visits nothing.
 */
using System;
using ixrinia.Objects;

namespace ixrinia.Runtime
{	/// <summary>
	/// This class handles accessing the lhs of an assignment in a Smart Client Script
	/// </summary>
	public class LValue
	{
		#region Constructors
		
		/// <summary>
		/// Build with no parameters
		/// </summary>
		public LValue()
		{
		}

		/// <summary>
		/// The callback, if given, runs after each successful Set and receives the variable and the
		/// current index.
		/// </summary>
		public LValue(Variable variable, VariableSetHandler callback = null)
		{
			m_Internal = new LVariableValue(variable, callback);
		}

		/// <summary>
		/// With no property name, reads return obj itself rather than one of its properties.
		/// </summary>
		public LValue(object obj, string propertyName = null, ObjectSetHandler callback = null)
		{
			m_Internal = new LObjectValue(obj, propertyName, callback);
		}

		public LValue(VRecord record, string elementName, RecordSetHandler callback = null)
		{
			m_Internal = new LRecordValue(record, elementName, callback);
		}

		/// <summary>
		/// Takes a clone of lv's target, so a later SetIndex on either LValue does not affect the
		/// other.
		/// </summary>
		public LValue(LValue lv)
		{
			Copy(lv);
		}

		#endregion

		#region Public functions

		/// <summary>
		/// Copy the target of another lvalue
		/// </summary>
		/// <param name="rhs">lvalue to copy from</param>
		public LValue Copy(LValue rhs)
		{
			// Copying onto itself does nothing, and a source with no target leaves this LValue's
			// existing target in place rather than clearing it.
			if(this != rhs)
			{
				if(rhs.m_Internal != null)
				{
					m_Internal = rhs.m_Internal.Clone();
				}
			}
			return this;
		}

		public void Visit(LValueVisitor visitor)
		{
			m_Internal?.Visit(visitor);
		}

		/// <summary>
		/// False when there is no target.
		/// </summary>
		public bool IsAssignable => m_Internal?.IsAssignable ?? false;

		public void SetIndex(Index index)
		{
			m_Internal?.SetIndex(index);
		}

		public Value Get()
		{
			// No target yields default(Value).
			return m_Internal?.Get() ?? default(Value);
		}

		public object GetRawValue()
		{
			return m_Internal?.GetRawValue();
		}

		public bool Set(Value value)
		{
			// With no target, returns false without calling anything.
			return m_Internal != null && m_Internal.Set(value);
		}

		#endregion

		#region Private Internal classes

		/// <summary>
		/// Shared base for the three target kinds; m_Index starts empty and each subclass decides
		/// how to apply it.
		/// </summary>
		private abstract class LValueInternal
		{
			protected Index m_Index;

			public abstract Value Get();
			public abstract object GetRawValue();
			public abstract bool Set(Value value);
			public abstract void Visit(LValueVisitor visitor);
			public abstract LValueInternal Clone();

			public virtual bool IsAssignable => false;

			/// <summary>
			/// Stores a copy, so later changes to the caller's Index do not reach this target.
			/// </summary>
			public virtual void SetIndex(Index index)
			{
				m_Index = new Index(index);
			}

			protected LValueInternal()
			{
				m_Index = new Index();
			}

			/// <summary>
			/// Used by clones so that the copy gets its own Index instance.
			/// </summary>
			protected LValueInternal(LValueInternal original)
			{
				m_Index = new Index(original.m_Index);
			}
		}

		private class LObjectValue : LValueInternal
		{
			private readonly ObjectSetHandler m_Callback;
			private readonly object m_Object;
			private readonly string m_PropertyName;

			public LObjectValue(object obj, string propertyName, ObjectSetHandler callback)
			{
				m_Object = obj;
				m_PropertyName = propertyName;

				m_Callback = callback;
			}

			public override bool IsAssignable
			{
				get
				{
					// True only when the metadata lookup succeeds, returns a property, and that
					// property is not read-only.
					return ObjectMetaInfo.TryGetPropertyMetaInfo(m_Object, m_PropertyName, out var prop)
					       && prop != null
					       && !prop.IsReadOnly;
				}
			}

			public override Value Get()
			{
				var obj = GetRawValue();
				return obj == null ? default(Value) : Value.Converter.ToValue(obj);
			}

			public override object GetRawValue()
			{
				// With no property name the target is the object itself; otherwise the indexed
				// overload is used only once an index has been set, and a failed lookup gives
				// null.
				if(!string.IsNullOrEmpty(m_PropertyName))
				{
					if(m_Index.Count == 0)
					{
						return ObjectMetaInfo.TryGetProperty(m_Object, m_PropertyName, out var obj)
							? obj
							: null;
					}
					else
					{
						return ObjectMetaInfo.TryGetProperty(m_Object, m_PropertyName, m_Index, out var obj)
							? obj
							: null;
					}
				}
				return m_Object;
			}

			public override bool Set(Value value)
			{
				// A property that is missing from the registry or marked design-time-only makes
				// Set return false without writing anything.
				var prop = ObjectMetaInfoRegistry.Get(m_Object).Properties.Find(m_PropertyName);
				if(prop == null || prop.DesignTimeOnly)
				{
					return false;
				}
				// When the value cannot be converted to the property's type, its plain object form
				// is written instead.
				if(!Value.Converter.TryConvert(value, prop.PropertyType, out var targetValue))
				{
					targetValue = Value.Converter.ToObject(value);
				}

				ObjectMetaInfo.SetProperty(m_Object, m_PropertyName, m_Index, targetValue);
				// Runs only after the write and receives the object and property name, not the
				// index.
				m_Callback?.Invoke(m_Object, m_PropertyName);

				return true;
			}

			public override void Visit(LValueVisitor visitor)
			{
				// Visitors receive the indexed overload only when an index is set, so an empty
				// index and no index look the same to them.
				if(m_Index.Count == 0)
				{
					visitor.VisitObject(m_Object, m_PropertyName);
				}
				else
				{
					visitor.VisitObject(m_Object, m_PropertyName, m_Index);
				}
			}

			/// <summary>
			/// This clone keeps a copy of any index set on the original.
			/// </summary>
			public override LValueInternal Clone() => new LObjectValue(m_Object, m_PropertyName, m_Callback) { m_Index = new Index(m_Index) };
		}

		private class LVariableValue : LValueInternal
		{
			private readonly VariableSetHandler m_VariableSetCallback;
			private readonly Variable m_Variable;

			/// <summary>
			/// A variable target always reports assignable; whether a write actually succeeds is
			/// decided by Variable.Set.
			/// </summary>
			public override bool IsAssignable => true;

			public LVariableValue(Variable variable, VariableSetHandler callback)
			{
				m_Variable = variable;
				m_VariableSetCallback = callback;
			}

			public override Value Get()
			{
				// The current index is passed even when it is empty.
				return m_Variable.Get(m_Index);
			}

			public override object GetRawValue()
			{
				return Value.Converter.ToObject(Get());
			}

			public override bool Set(Value value)
			{
				// The callback fires only when the variable accepts the write.
				if(!m_Variable.Set(m_Index, value))
				{
					return false;
				}
				m_VariableSetCallback?.Invoke(m_Variable, m_Index);
				return true;
			}

			public override void Visit(LValueVisitor visitor)
			{
				if(m_Index.Count == 0)
				{
					visitor.VisitVariable(m_Variable);
				}
				else
				{
					visitor.VisitVariable(m_Variable, m_Index);
				}
			}

			public override LValueInternal Clone()
			{
				return new LVariableValue(this);
			}

			/// <summary>
			/// base(original) copies the index, while the variable and the callback are shared with
			/// the original.
			/// </summary>
			private LVariableValue(LVariableValue original) : base(original)
			{
				m_Variable = original.m_Variable;
				m_VariableSetCallback = original.m_VariableSetCallback;
			}
		}

		private class LRecordValue : LValueInternal
		{
			private readonly RecordSetHandler m_Callback;
			private readonly string m_ElementName;
			private readonly VRecord m_Record;

			public LRecordValue(VRecord record, string elementName, RecordSetHandler callback)
			{
				m_Record = record;
				m_ElementName = elementName;
				m_Callback = callback;
			}

			public override bool IsAssignable
			{
				get
				{
					// Assignable as long as the record currently has an element with this name.
					var element = m_Record[m_ElementName];
					return element != null;
				}
			}

			public override Value Get()
			{
				var element = m_Record[m_ElementName];
				// A missing element reads as default(Value).
				return element != null ? element.Value : default(Value);
			}

			public override object GetRawValue()
			{
				return Get().ToObject();
			}

			public override bool Set(Value value)
			{
				// An empty element name is rejected before the record is touched, and the callback
				// runs only after a successful write.
				if(string.IsNullOrEmpty(m_ElementName) || !m_Record.Set(m_ElementName, m_Index, value))
				{
					return false;
				}
				m_Callback?.Invoke(m_Record, m_ElementName);
				return true;
			}

			public override void Visit(LValueVisitor visitor)
			{
				if(m_Index.Count == 0)
				{
					visitor.VisitRecord(m_Record, m_ElementName);
				}
				else
				{
					visitor.VisitRecord(m_Record, m_ElementName, m_Index);
				}
			}

			/// <summary>
			/// Like the object target, the clone keeps a copy of the index.
			/// </summary>
			public override LValueInternal Clone() => new LRecordValue(m_Record, m_ElementName, m_Callback) { m_Index = new Index(m_Index) };
		}

		#endregion

		#region Data members

		private LValueInternal m_Internal;

		#endregion
	}
}
