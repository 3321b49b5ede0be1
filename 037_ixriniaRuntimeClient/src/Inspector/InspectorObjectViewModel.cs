using ixrinia.Objects;
using ixrinia.Runtime;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// A row for an object: a global object (named by its meta information) or an element of an
	/// array or collection (named by its index in parentheses).
	/// </summary>
	public class InspectorObjectViewModel : InspectorItemViewModelBase
	{
		private readonly object m_Value;

		public InspectorObjectViewModel(IInspectorWindow inspectorWindow, IRuntimeEnvironment runtimeEnvironment, int index, object value)
			: base(inspectorWindow, runtimeEnvironment)
		{
			m_Value = value;
			m_Name = index >= 0 ? "(" + index + ")" : ObjectMetaInfo.GetName(value);
			IsInitialised = true;
		}

		public override bool CanValueBeEdited => false;

		protected override object CalculateValueInternal() => m_Value;

		protected override void SetValueInternal(object value)
		{
		}
	}
}
