/*
 * Shows one watch entry in the inspector: a name that the user typed, evaluated against the
 * runtime environment. At construction and on each rename, CheckLValue tries to resolve the name
 * as a location; if that works, the value is read from it directly and can be edited, otherwise
 * the name is calculated as an expression. The result is cached until a rename or Refresh clears
 * IsEvaluated. A blank name shows empty text and no icon.
 */
using System.Windows.Media;

using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.Inspector
{
	public class WatchItemViewModel : InspectorItemViewModelBase
	{
		#region Private/Protected Properties

		/// <summary>
		/// DefinedObjectMetaInfo is cleared only when a different LValue is stored; storing the
		/// same one again keeps it.
		/// </summary>
		private LValue LValue
		{
			get => m_LValue;
			set
			{
				if (value != m_LValue)
				{
					m_LValue = value;
					DefinedObjectMetaInfo = null;
				}
			}
		}
		private LValue m_LValue;

		#endregion Private/Protected Properties

		#region Private/Protected Fields

		/// <summary>
		/// Static, so each icon is loaded once on first use and shared by all watch items.
		/// </summary>
		static private ImageSource s_ErrorIcon;
		static private ImageSource s_WatchIcon;

		private bool m_IsEvaluated;
		private object m_Value;

		#endregion Private/Protected Fields

		#region Public constructor

		public WatchItemViewModel(IInspectorWindow inspectorWindow, IRuntimeEnvironment runtimeEnvironment, string fullName) 
            : base(inspectorWindow, runtimeEnvironment)
		{
            // Sets the field directly, bypassing the Name setter and its notifications, and then
            // resolves the LValue for the new name.
            m_Name = fullName;
			CheckLValue();
            IsInitialised = true;
		}

		#endregion Public constructor

		#region Public properties

		public bool IsBlank => string.IsNullOrEmpty(m_Name);

		private ImageSource ErrorIcon => s_ErrorIcon ?? (s_ErrorIcon = ResourceHelper.LoadImage("lookErrorImage", "lookUnknownImage"));
		private ImageSource WatchIcon => s_WatchIcon ?? (s_WatchIcon = ResourceHelper.LoadImage("lookWatchImage", "lookUnknownImage"));

		public override ImageSource TypeIcon => IsError ? ErrorIcon : (IsBlank ? null : WatchIcon);

		public override string ValueString => IsBlank ? string.Empty : base.ValueString;
		public override string DataType
		{
			get 
			{
				if (IsBlank)
					return string.Empty;

				string type = base.DataType;
				// The read-only label is used only for a resolved, non-assignable location;
				// expressions, whose LValue is null, keep the plain label.
				if (type == UIStrings.TypeValue && LValue != null && !LValue.IsAssignable)
					type = UIStrings.TypeValueReadOnly;

				return type;
			}
		}

		public bool IsEvaluated
		{
			get => m_IsEvaluated;
			// Changing this flag notifies the value-related properties, so bindings read them
			// again and trigger a fresh evaluation.
			private set => SetPropertyNotify(ref m_IsEvaluated, value).Will("Value", "ValueString", "ValueTranslatedString", "CanValueBeEdited").DoNotifyChange();
		}

		public override bool CanValueBeEdited => LValue?.IsAssignable ?? false;

        public override string Name
        {
            get => base.Name;
            set
            {
                // Notifications are batched for the scope; inside it the cache is cleared first
                // and the LValue is resolved again for the new name, so the next read evaluates
                // that name.
                using (new ScopePropertyChanged(this, 
                        "IsEvaluated", 
                        "Name", 
                        "Value", 
                        "ValueString", 
                        "ValueTranslatedString",
                        "IsBlank",
                        "DataType",
                        "TypeIcon",
                        "Children"))
                {
                    IsEvaluated = false;
                    base.Name = value;
                    CheckLValue();
                }
            }
        }

		#endregion Public properties

		#region Protected methods

		/// <summary>
		/// The flag, not a null check, marks the cache, so a null result is cached as well.
		/// </summary>
		protected override object CalculateValueInternal()
		{
			if (IsEvaluated)
				return m_Value;

			m_Value = Evaluate();
			IsEvaluated = true;

			return m_Value;
		}

		/// <summary>
		/// Equal or null-to-null values are ignored; without an LValue the new value is only kept
		/// in m_Value and stays cached because IsEvaluated is not reset.
		/// </summary>
		protected override void SetValueInternal(object value)
		{
			if (m_Value == null)
			{
				if (value == null)
					return;
			}
			else if (m_Value.Equals(value))
				return;

			m_Value = value;
			if (LValue != null)
				AssignValue(LValue, value);
		}

		private object Evaluate()
		{
			if (LValue != null)
			{
				// We know that this watch item refers directly to a variable.
                return LValue.GetRawValue();
			}

			// Either: an expression, or a constant.
			if (string.IsNullOrWhiteSpace(Name))
				return null;

			// Both options are turned off, so the expression is calculated without auto-defining
			// undefined variables or evaluating default properties.
			var value = RuntimeEnvironment.CalculateExpression(Name, new CalculateExpressionOptions {AutoDefineUndefinedVariables = false, EvaluateDefaultProperties = false});
            return ixrinia.Objects.Value.Converter.ToObject(value);
		}

		public override void Refresh(bool updateIsChanged = false)
		{
			using (new ScopeEverythingChanged(this))
			{
                // Clearing the cache inside the scope makes the base refresh and every listener
                // see a freshly evaluated value.
                IsEvaluated = false;
				base.Refresh(updateIsChanged);
			}
		}

		#endregion Protected methods

		#region Private methods

		private void CheckLValue()
		{
			if (string.IsNullOrEmpty(Name))
			{
				LValue = null;
				return;
			}

            // A ParserException means the name cannot be read as a location, so it falls back to
            // expression evaluation; other exceptions reach the constructor or the Name setter.
            try
            {
                var options = new CalculateLValueOptions
                {
                    EvaluateDefaultProperties = false
                };
                LValue = RuntimeEnvironment.CalculateLValue(Name, options);
            }
            catch (ParserException)
            {
                LValue = null;
            }
        }

		#endregion Private methods
	}
}
