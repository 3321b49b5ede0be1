/*
 * Shows one element of a VRecord as an inspector item, named after the element's definition, with
 * its value converted through Value.Converter.ToObject. A write reaches the element only when it
 * is given an Objects.Value. If the initial value raises property changes, it gets a weak
 * listener, and Dispose removes that same listener before the base cleanup runs.
 */
using ixrinia.Objects;
using ixrinia.Runtime;
using System;
using System.ComponentModel;

namespace ixrinia.RuntimeClient.Inspector
{
	// Represents element in a RecordType or ClassType.
	public class InspectorVElementViewModel : InspectorItemViewModelBase
	{
		private readonly VElement m_Element;

		public InspectorVElementViewModel(IInspectorWindow inspectorWindow, IRuntimeEnvironment runtimeEnvironment, VElement element) : base(inspectorWindow, runtimeEnvironment)
		{
			m_Element = element;
			m_Name = element.Definition.Name;
			Value = element.Value;
			IsInitialised = true;

			// Listen to property changes of notifying values only
			if (Value is INotifyPropertyChanged notifyingObject)
				PropertyChangedEventManager.AddListener(notifyingObject, this, String.Empty);
		}

		public override void Dispose()
		{
			if (Value is INotifyPropertyChanged notifyingObject)
				PropertyChangedEventManager.RemoveListener(notifyingObject, this, String.Empty);

			base.Dispose();
		}

		protected override object CalculateValueInternal()
		{
			return Objects.Value.Converter.ToObject(m_Element.Value);
		}

		protected override void SetValueInternal(object value)
		{
			// A value of any other type leaves the element unchanged and raises no error.
			if (value is Objects.Value)
			{
				var elementValue = (Objects.Value)value;
				m_Element.Value = elementValue;
			}
		}
	}
}
