using ixrinia.Runtime;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// A row for a local variable of the script stopped in the debugger, as the script engine
	/// reports it (name, type and value as text). Its value is updated at each stop and shown
	/// changed when it differs.
	/// </summary>
	public class InspectorScriptVariableViewModel : InspectorItemViewModelBase
	{
		private string m_Value;

		public InspectorScriptVariableViewModel(IInspectorWindow inspectorWindow, IRuntimeEnvironment runtimeEnvironment, ScriptVariable variable)
			: base(inspectorWindow, runtimeEnvironment)
		{
			Variable = variable;
			m_Name = variable.Name;
			m_Value = variable.Value;
			IsInitialised = true;
		}

		public ScriptVariable Variable { get; }

		public override string DataType => Variable.Type;

		public override bool CanValueBeEdited => false;

		protected override object CalculateValueInternal() => m_Value;

		protected override void SetValueInternal(object value)
		{
			m_Value = value as string ?? value?.ToString();
			if (IsInitialised)
			{
				IsChanged = true;
			}
		}
	}
}
