namespace ixrinia.Runtime
{
    /// <summary>
    /// Action parameters (and their values) contain a reference to their meta information required
    /// to determine how they are rendered for edit by the user interface.
    /// </summary>
    public class ActionParameter
    {
        // Store parameter value rather than cause a ToString(int)
        // for every instance
        private string m_Value;

        public ActionParameter(ActionParameterInfo info)
        {
            Info = info;
        }

        /// <summary>
        /// Gets a reference to the ActionParameterInfo instance that defines the parameter properties
        /// </summary>
        public ActionParameterInfo Info { get; }

        /// <summary>
        /// The action this parameter belongs to.
        /// </summary>
        public Action Owner { get; internal set; }

        /// <summary>
        /// Gets or sets the value of the parameter
        /// </summary>
        public string Value
        {
            // Reads never return null, even before any value has been assigned.
            get => m_Value ?? string.Empty;
            set
            {
                // Assigning null when no value is set leaves the stored value null, since the
                // getter returns empty for both.
                if (value == Value) return;
                m_Value = value;
            }
        }
    }
}
