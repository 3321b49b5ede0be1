namespace ixrinia.Runtime
{
    /// <summary>
    /// Stores meta data describing a parameter within an action instance. 
    /// Generally defined in the body of action info instances.
    /// </summary>
    public class ActionParameterInfo
    {
        private string m_Name;
        private int m_HelpID;
        private int m_MaxLen;
        private ActionParameterFlags m_Flags;
        private string m_Constants;

        public ActionParameterInfo(string name, int helpID, int maxLen, uint flags)
        {
            m_Name = name;
            m_HelpID = helpID;
            m_MaxLen = maxLen;
            // The uint flags use the same AP_ bit layout as the ActionInfo constants.
            m_Flags = (ActionParameterFlags)flags;
            m_Constants = string.Empty;
        }

        public ActionParameterInfo(string name, int helpID, int maxLen, uint flags, string constants)
        {
            m_Name = name;
            m_HelpID = helpID;
            m_MaxLen = maxLen;
            m_Flags = (ActionParameterFlags)flags;
            m_Constants = constants;
        }

        public ActionParameterInfo(string name, int helpID, int maxLen, ActionParameterFlags flags, string constants)
        {
            m_Name = name;
            m_HelpID = helpID;
            m_MaxLen = maxLen;
            m_Flags = flags;
            m_Constants = constants;
        }

        /// <summary>
        /// A plain int flags value (the same AP_ layout); written literals such as 0 pick this one.
        /// </summary>
        public ActionParameterInfo(string name, int helpID, int maxLen, int flags)
            : this(name, helpID, maxLen, (uint)flags)
        {
        }

        public ActionParameterInfo(string name, int helpID, int maxLen, int flags, string constants)
            : this(name, helpID, maxLen, (uint)flags, constants)
        {
        }

        /// <summary>
        /// Older shape: the parameter type and slot flags; a constants group makes a combo box.
        /// </summary>
        public ActionParameterInfo(string name, ActionParameterType type, ActionParameterFlags flags, string constants = "")
            : this(name, 0, 0, flags | FromType(type, constants), constants ?? string.Empty)
        {
        }

        /// <summary>
        /// Older shape: help id, length and parameter type.
        /// </summary>
        public ActionParameterInfo(string name, int helpID, int maxLen, ActionParameterType type, string constants = "")
            : this(name, helpID, maxLen, FromType(type, constants), constants ?? string.Empty)
        {
        }

        /// <summary>
        /// Older shape: usage, length and AP_ flags.
        /// </summary>
        public ActionParameterInfo(string name, ParameterUsage usage, int maxLen, int flags, string constants = "")
            : this(name, 0, maxLen, (ActionParameterFlags)((uint)flags | (uint)usage), constants ?? string.Empty)
        {
        }

        /// <summary>
        /// Older shape: usage, length and editing capabilities.
        /// </summary>
        public ActionParameterInfo(string name, ParameterUsage usage, int maxLen, Capabilities capabilities)
            : this(name, 0, maxLen, (ActionParameterFlags)((uint)capabilities | (uint)usage), string.Empty)
        {
        }

        private static ActionParameterFlags FromType(ActionParameterType type, string constants)
        {
            var flags = ActionParameterFlags.In;
            if ((type & ActionParameterType.Numeric) != 0)
            {
                flags |= ActionParameterFlags.Int;
            }
            if ((type & ActionParameterType.Expression) != 0)
            {
                flags |= ActionParameterFlags.ExpBuild;
            }
            if (!string.IsNullOrEmpty(constants))
            {
                flags |= ActionParameterFlags.Combo;
            }
            return flags;
        }

        /// <summary>
        /// Gets the parameter name
        /// </summary>
        public string Name => m_Name;

        /// <summary>
        /// Gets the maximum length of the data represented by this parameter.
        /// </summary>
        public int MaximumLength => m_MaxLen;

        /// <summary>
        /// Gets the associated help file reference.
        /// </summary>
        public int HelpResourceID => m_HelpID;

        /// <summary>
        /// Gets a value indicating if this parameter is an input parameter.
        /// </summary>
        public bool IsInput => (m_Flags & ActionParameterFlags.Out) != ActionParameterFlags.Out;

        /// <summary>
        /// Gets a value indicating if this paramater is an output parameter.
        /// </summary>
        public bool IsOutput => (m_Flags & ActionParameterFlags.Out) == ActionParameterFlags.Out;

        /// <summary>
        /// Gets a value indicating if this parameter is a mandatory input parameter.
        /// </summary>
        public bool IsMandatory => (m_Flags & ActionParameterFlags.Optional) != ActionParameterFlags.Optional;

        /// <summary>
        /// Gets a value indicating if this parameter is an optional input parameter.
        /// </summary>
        public bool IsOptional => (m_Flags & ActionParameterFlags.Optional) == ActionParameterFlags.Optional;

        /// <summary>
        /// Gets a value indicating if this parameter is a sorted combo box parameter.
        /// </summary>
        public bool IsSortedComboBox => (m_Flags & ActionParameterFlags.Sort) == ActionParameterFlags.Sort;

        /// <summary>
        /// Gets a value indicating if this paramter is a string type value.
        /// </summary>
        public bool IsStringType => (m_Flags & ActionParameterFlags.TypeMask) == 0;

        /// <summary>
        /// Gets a value indicating if this parameter is an integer type value.
        /// </summary>
        public bool IsIntegerType => (m_Flags & ActionParameterFlags.TypeMask) == ActionParameterFlags.Int;

        /// <summary>
        /// Gets a value indicating if this parameter is a boolean type value.
        /// </summary>
        public bool IsBooleanType => (m_Flags & ActionParameterFlags.TypeMask) == ActionParameterFlags.Bool;

        /// <summary>
        /// Gets a value indicating if this parameter has field browse support.
        /// </summary>
        public bool HasBrowseButton => (m_Flags & ActionParameterFlags.Browse) == ActionParameterFlags.Browse;

        /// <summary>
        /// Gets a value indicating if this parameter has expression builder support.
        /// </summary>
        public bool HasExpressionBuilderButton => (m_Flags & ActionParameterFlags.ExpBuild) == ActionParameterFlags.ExpBuild;

        /// <summary>
        /// The parameter control to be rendered when displaying this paramter
        /// </summary>
        public ActionParameterControl ControlType => (ActionParameterControl)((uint)m_Flags & ActionInfo.AP_FIELDMASK);

        /// <summary>
        /// Gets the name of any constant values group to render in any display. If the name is empty
        /// or there are no associated ActionConstant definitions then no constants have been specified.
        /// </summary>
        public string ConstantsGroup => m_Constants;
    }
}
