using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// One row of the inspector: a name, a value computed by the derived class, its display texts
	/// and type, and its children (shared through the window's value cache). Rows sort by name.
	/// </summary>
	public abstract class InspectorItemViewModelBase : ObservableObject, IComparable<InspectorItemViewModelBase>, IWeakEventListener, IDisposable
	{
		/// <summary>
		/// The blank row shown under a collapsed node so that it gets an expander.
		/// </summary>
		public sealed class EmptyInspectorItemViewModel : InspectorItemViewModelBase
		{
			public EmptyInspectorItemViewModel()
				: base(null, null)
			{
				m_Name = string.Empty;
				IsInitialised = true;
			}

			public override ObservableCollection<InspectorItemViewModelBase> Children => null;

			protected override object CalculateValueInternal() => null;

			protected override void SetValueInternal(object value)
			{
			}
		}

		/// <summary>
		/// The result of <see cref="SetPropertyNotify{T}"/>: the names to raise when the value
		/// changed.
		/// </summary>
		protected sealed class PropertyNotification
		{
			private readonly InspectorItemViewModelBase m_Owner;
			private readonly bool m_Changed;
			private readonly List<string> m_Names = new List<string>();

			internal PropertyNotification(InspectorItemViewModelBase owner, bool changed, string propertyName)
			{
				m_Owner = owner;
				m_Changed = changed;
				m_Names.Add(propertyName);
			}

			public PropertyNotification Will(params string[] propertyNames)
			{
				m_Names.AddRange(propertyNames);
				return this;
			}

			public bool DoNotifyChange()
			{
				if (m_Changed)
				{
					m_Names.ForEach(name => m_Owner.OnPropertyChanged(name));
				}

				return m_Changed;
			}
		}

		protected string m_Name;
		private IInspectorValue m_InspectorValue;
		private bool m_IsChanged;
		private bool m_IsError;
		private string m_ErrorMessage;

		protected InspectorItemViewModelBase(IInspectorWindow inspectorWindow, IRuntimeEnvironment runtimeEnvironment)
		{
			InspectorWindow = inspectorWindow;
			RuntimeEnvironment = runtimeEnvironment;
		}

		protected IInspectorWindow InspectorWindow { get; }

		protected IRuntimeEnvironment RuntimeEnvironment { get; }

		/// <summary>
		/// Set by the derived class once it is built; events before that are not acted on.
		/// </summary>
		protected bool IsInitialised { get; set; }

		/// <summary>
		/// The meta information the row's value is defined with, when known beforehand.
		/// </summary>
		protected ObjectMetaInfo DefinedObjectMetaInfo { get; set; }

		public virtual string Name
		{
			get => m_Name;
			set
			{
				if (m_Name != value)
				{
					m_Name = value;
					OnPropertyChanged(nameof(Name));
				}
			}
		}

		/// <summary>
		/// The value; an error while computing it gives null and sets <see cref="IsError"/>.
		/// </summary>
		public object Value
		{
			get
			{
				try
				{
					var value = CalculateValueInternal();
					IsError = false;
					return value;
				}
				catch (Exception exception)
				{
					m_ErrorMessage = exception.Message;
					IsError = true;
					return null;
				}
			}
			set
			{
				SetValueInternal(value);
				if (IsInitialised)
				{
					Refresh(false);
				}
			}
		}

		public bool IsError
		{
			get => m_IsError;
			private set => SetProperty(ref m_IsError, value);
		}

		/// <summary>
		/// Changed since the last stop: shown highlighted.
		/// </summary>
		public bool IsChanged
		{
			get => m_IsChanged;
			set => SetProperty(ref m_IsChanged, value);
		}

		/// <summary>
		/// The number of stops the row stays in the Auto tab; null when it is to leave.
		/// </summary>
		public int? Age { get; set; }

		/// <summary>
		/// The value as text: text as it is, numbers and dates in the current culture, objects by
		/// name in braces, lists with their length.
		/// </summary>
		public virtual string ValueString
		{
			get
			{
				var value = Value;
				if (IsError)
				{
					return m_ErrorMessage;
				}

				switch (value)
				{
					case null:
						return string.Empty;
					case string text:
						return text;
					case Array array:
						return "(" + array.Length + ")";
					case ICollection collection:
						return "(" + collection.Count + ")";
					case IFormattable formattable:
						return formattable.ToString(null, CultureInfo.CurrentCulture);
				}

				if (value.GetType().IsPrimitive || value.GetType().IsEnum)
				{
					return value.ToString();
				}

				var name = ObjectMetaInfo.GetName(value);
				return "{" + (string.IsNullOrEmpty(name) ? value.GetType().Name : name) + "}";
			}
		}

		/// <summary>
		/// The value as a script would write it: text in double quotes (inner quotes doubled).
		/// </summary>
		public virtual string ValueTranslatedString
		{
			get
			{
				var value = Value;
				if (!IsError && value is string text)
				{
					return "\"" + text.Replace("\"", "\"\"") + "\"";
				}

				return ValueString;
			}
		}

		public virtual string DataType
		{
			get
			{
				var value = Value;
				switch (value)
				{
					case null:
					case string _:
						return UIStrings.TypeValue;
					case Array _:
						return UIStrings.TypeArray;
					case VRecord _:
						return UIStrings.TypeUserDefined;
					case ICollection _:
						return UIStrings.TypeCollection;
				}

				if (value.GetType().IsPrimitive || value.GetType().IsValueType)
				{
					return UIStrings.TypeValue;
				}

				return (DefinedObjectMetaInfo ?? ObjectMetaInfoRegistry.Get(value)) != null ? UIStrings.TypeObject : UIStrings.Type;
			}
		}

		public virtual ImageSource TypeIcon
		{
			get
			{
				var type = DataType;
				if (type == UIStrings.TypeObject)
					return ResourceHelper.LoadImage("lookObjectImage", "lookUnknownImage");
				if (type == UIStrings.TypeArray || type == UIStrings.TypeCollection)
					return ResourceHelper.LoadImage("lookCollectionImage", "lookUnknownImage");
				return ResourceHelper.LoadImage("lookValueImage", "lookUnknownImage");
			}
		}

		/// <summary>
		/// Only plain values (text, numbers, dates) can be typed over.
		/// </summary>
		public virtual bool CanValueBeEdited
		{
			get
			{
				var value = Value;
				return !IsError && (value == null || value is string || value.GetType().IsPrimitive || value is System.DateTime);
			}
		}

		/// <summary>
		/// The children view model of the value, taken from the window's cache on first read.
		/// </summary>
		public IInspectorValue InspectorValue
		{
			get
			{
				if (m_InspectorValue == null && InspectorWindow != null)
				{
					m_InspectorValue = InspectorWindow.CreateInspectorValue(Value);
					PropertyChangedEventManager.AddListener(m_InspectorValue, this, nameof(Children));
				}

				return m_InspectorValue;
			}
		}

		public virtual ObservableCollection<InspectorItemViewModelBase> Children => InspectorValue?.Children;

		/// <summary>
		/// Reports the value and its texts again; with updateIsChanged the row is also marked
		/// changed.
		/// </summary>
		public virtual void Refresh(bool updateIsChanged = false)
		{
			if (updateIsChanged)
			{
				IsChanged = true;
				InspectorWindow?.AddChangedItem(this);
			}

			OnPropertyChanged(nameof(Value));
			OnPropertyChanged(nameof(ValueString));
			OnPropertyChanged(nameof(ValueTranslatedString));
			OnPropertyChanged(nameof(DataType));
			OnPropertyChanged(nameof(TypeIcon));
			OnPropertyChanged(nameof(CanValueBeEdited));
		}

		/// <summary>
		/// The value changed as a whole: the children are built again and everything is reported.
		/// </summary>
		public void Reset()
		{
			ResetChildren();
			Refresh(false);
		}

		public int CompareTo(InspectorItemViewModelBase other)
		{
			return string.Compare(Name, other?.Name, StringComparison.OrdinalIgnoreCase);
		}

		public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (sender == m_InspectorValue)
			{
				OnPropertyChanged(nameof(Children));
				return true;
			}

			if (IsInitialised)
			{
				Refresh(true);
			}

			return true;
		}

		public virtual void Dispose()
		{
			ResetChildren();
		}

		protected abstract object CalculateValueInternal();

		protected abstract void SetValueInternal(object value);

		/// <summary>
		/// Releases the children, so they are built from the current value when next read.
		/// </summary>
		protected void ResetChildren()
		{
			if (m_InspectorValue != null)
			{
				PropertyChangedEventManager.RemoveListener(m_InspectorValue, this, nameof(Children));
				InspectorWindow?.ReleaseInspectorValue(m_InspectorValue);
				m_InspectorValue = null;
				OnPropertyChanged(nameof(Children));
			}
		}

		/// <summary>
		/// Assigns the value through the script target (variable, property or record element).
		/// </summary>
		protected void AssignValue(LValue lValue, object value)
		{
			lValue.Set(value is Objects.Value scriptValue ? scriptValue : Objects.Value.Converter.ToValue(value));
		}

		/// <summary>
		/// Stores the value when it differs; the result raises the property (and those added with
		/// Will) on DoNotifyChange.
		/// </summary>
		protected PropertyNotification SetPropertyNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			var changed = !EqualityComparer<T>.Default.Equals(field, value);
			if (changed)
			{
				field = value;
			}

			return new PropertyNotification(this, changed, propertyName);
		}
	}
}
