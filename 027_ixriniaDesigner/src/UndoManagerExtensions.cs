/*
 * Records undo and redo entries for property edits. Each public method builds an Undoable from two
 * closures: one writes back the old value, the other writes the new value, or null for a reset. A
 * field is not captured directly; it is remembered by its screen and ID and looked up again when
 * the closure runs. Any other object is captured as is. Applying a value finds the property's meta
 * info by name, treats null as a reset, and rethrows any failure with a message naming the object,
 * property and value.
 */
using System;
using System.Text;

using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
	/// <summary />
	public static class UndoManagerExtensions
	{
		/// <summary>
		/// Creates <see cref="IUndoable"/> event for a property change.
		/// </summary>
		public static void CreateUndoForPropertyChange(this IUndoManager undoManager, object theObject, string propertyName, object oldValue, object newValue)
		{
			// Fields are sent to the screen-and-ID overload instead of being captured directly.
			if (theObject is IField field)
			{
				undoManager.CreateUndoForPropertyChange(field, propertyName, oldValue, newValue);
				return;
			}

			var undoable = new Undoable
			(
				() =>
				{
					ApplyUndoForPropertyChange(theObject, propertyName, oldValue);
					return true;
				},
				() =>
				{
					ApplyUndoForPropertyChange(theObject, propertyName, newValue);
					return true;
				}
			);
			undoManager.Add(undoable);
		}

		/// <summary>
		/// Creates <see cref="IUndoable"/> event for an <see cref="IField"/>.
		/// </summary>
		static void CreateUndoForPropertyChange(this IUndoManager undoManager, IField field, string propertyName, object oldValue, object newValue)
		{
			// A field with no screen, or with an ID of zero or less, gets no undo entry at all.
			if (field?.Screen == null || field.ID <= 0)
			{
				return;
			}

			var screen = field.Screen;
			var undoable = new Undoable
			(
				() =>
				{
					// The field is found again through the screen when undo or redo runs, so the
					// change applies to whatever field the screen then holds under that ID.
					ApplyUndoForPropertyChange(screen, field.ID, propertyName, oldValue);
					return true;
				},
				() =>
				{
					ApplyUndoForPropertyChange(screen, field.ID, propertyName, newValue);
					return true;
				}
			);
			undoManager.Add(undoable);
		}

		/// <summary>
		/// Creates <see cref="IUndoable"/> event for a property reset.
		/// </summary>
		public static void CreateUndoRedoForPropertyReset(this IUndoManager undoManager, object theObject, string propertyName, object oldValue)
		{
			if (theObject is IField field)
			{
				undoManager.CreateUndorForPropertyReset(field, propertyName, oldValue);
				return;
			}

			var undoable = new Undoable
			(
				() =>
				{
					ApplyUndoForPropertyChange(theObject, propertyName, oldValue);
					return true;
				},
				() =>
				{
					// Redo of a reset passes null, which ApplyUndoForPropertyChange treats as
					// "reset" rather than as a value to assign.
					ApplyUndoForPropertyChange(theObject, propertyName, null);
					return true;
				}
			);
			undoManager.Add(undoable);
		}

		/// <summary>
		/// Creates <see cref="IUndoable"/> event for an <see cref="IField"/>.
		/// </summary>
		static void CreateUndorForPropertyReset(this IUndoManager undoManager, IField field, string propertyName, object oldValue)
		{
			if (field?.Screen == null || field.ID <= 0)
			{
				return;
			}

			var screen = field.Screen;
			var undoable = new Undoable
			(
				() =>
				{
					ApplyUndoForPropertyChange(screen, field.ID, propertyName, oldValue);
					return true;
				},
				() =>
				{
					ApplyUndoForPropertyChange(screen, field.ID, propertyName, null);
					return true;
				}
			);
			undoManager.Add(undoable);
		}

		static void ApplyUndoForPropertyChange(IScreen screen, int fieldID, string propertyName, object value)
		{
			object theObject = screen;
			// With no screen or no positive ID, the value is applied to the screen object itself.
			// The callers above pass positive IDs only, so the uint cast cannot wrap.
			if (screen != null && fieldID > 0)
			{
				theObject = screen.FindFieldById((uint)fieldID);
			}

			// If no field has that ID anymore, the step does nothing.
			if (theObject != null)
			{
				ApplyUndoForPropertyChange(theObject, propertyName, value);
			}
		}

		static void ApplyUndoForPropertyChange(object theObject, string propertyName, object value)
		{
			if (theObject == null)
			{
				return;
			}

			// An object with no registered meta info, or no property with that name, is skipped
			// without error.
			var metaInfo = ObjectMetaInfoRegistry.Get(theObject);
			if (metaInfo != null)
			{
				var pmi = metaInfo.Properties.Find(propertyName);
				if (pmi != null)
				{
					ApplyUndoForPropertyChange(theObject, pmi, value);
				}
			}
		}

		static void ApplyUndoForPropertyChange(object theObject, PropertyMetaInfo propertyMetaInfo, object value)
		{
			try
			{
				// Because null means reset, a recorded old value of null is restored by a reset
				// and not by assigning null.
				if (value == null)
				{
					var objectAccessor = theObject as IObjectAccessor;
					if (objectAccessor != null)
					{
						// Objects that implement IObjectAccessor are reset through the numeric
						// property code; others reset through the meta info.
						objectAccessor.ResetPropertyValue((ushort)propertyMetaInfo.PropertyCode);
					}
					else
					{
						propertyMetaInfo.ResetValue(theObject);
					}
				}
				else
				{
					propertyMetaInfo.SetValue(theObject, value);
				}
			}
			catch (Exception ex)
			{
				// The original exception is kept as the inner exception. The message adds the
				// object, which appears as "Form" for a screen and as its type for a field.
				var sb = new StringBuilder("Unable to undo property change.\n\n");

				if (theObject is IScreen)
				{
					sb.Append("\nObject=Form");
				}
				else if (theObject is IField field)
				{
					sb.Append($"\nObject={field.Type}");
				}
				else
				{
					sb.Append($"\nObject={theObject}");
				}

				// Falls back to the numeric property code when the property has no display name.
				if (string.IsNullOrEmpty(propertyMetaInfo.DisplayName))
				{
					sb.Append($"\nPropertyCode={propertyMetaInfo.PropertyCode}");
				}
				else
				{
					sb.Append("\nProperty=" + propertyMetaInfo.DisplayName);
				}

				sb.Append(value == null
					? "\nValue=null"
					: $"\nValue={value}");

				throw new Exception(sb.ToString(), ex);
			}
		}
	}
}
