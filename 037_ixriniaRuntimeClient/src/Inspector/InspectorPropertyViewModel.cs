using System;
using ixrinia.Objects;
using ixrinia.Runtime;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// A row for one property of an object, read and written through its meta information.
	/// </summary>
	public class InspectorPropertyViewModel : InspectorItemViewModelBase
	{
		private readonly object m_Owner;
		private readonly PropertyMetaInfo m_PropertyInfo;

		public InspectorPropertyViewModel(IInspectorWindow inspectorWindow, IRuntimeEnvironment runtimeEnvironment, object owner, PropertyMetaInfo propertyInfo)
			: base(inspectorWindow, runtimeEnvironment)
		{
			m_Owner = owner;
			m_PropertyInfo = propertyInfo;
			m_Name = propertyInfo.Name;
			IsInitialised = true;
		}

		public override bool CanValueBeEdited => !m_PropertyInfo.IsReadOnly && base.CanValueBeEdited;

		protected override object CalculateValueInternal() => m_PropertyInfo.GetValue(m_Owner);

		/// <summary>
		/// Text typed for a property of another type is converted to it first.
		/// </summary>
		protected override void SetValueInternal(object value)
		{
			if (m_PropertyInfo.IsReadOnly)
			{
				return;
			}

			if (value is string text && m_PropertyInfo.PropertyType != typeof(string) && m_PropertyInfo.PropertyType != typeof(object))
			{
				value = Convert.ChangeType(text, Nullable.GetUnderlyingType(m_PropertyInfo.PropertyType) ?? m_PropertyInfo.PropertyType, System.Globalization.CultureInfo.CurrentCulture);
			}

			m_PropertyInfo.SetValue(m_Owner, value);
		}
	}
}
