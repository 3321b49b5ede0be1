using ixrinia.Resources;
using ixrinia.Utilities;
using System;
using System.Text;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Represents a single action macro instruction that may contain conditional execution and/or 
    /// action.
    /// </summary>
    public class Action : System.ComponentModel.INotifyPropertyChanged
    {
        private ActionInfo m_ActionInfo;
        private string m_Label;
        private string m_Condition;
        private uint m_Flags;

        /// <summary>
        /// Stays null until Parameters is first read or Info is replaced; the Parameters getter
        /// then rebuilds it from the ActionInfo metadata.
        /// </summary>
        private System.Collections.Generic.List<ActionParameter> m_Parameters;

        /// <summary>
        /// INTERNAL INTERFACE ONLY. The user interface may use this object as a read only 
        /// holder of the action and its associated parameters.
        /// </summary>
        public Action(ActionInfo actionInfo, string label, string condition, string parameters)
        {
            m_ActionInfo = actionInfo;
            m_Flags = 0;
            // Set through the property so a leading apostrophe also sets the comment flag; a null
            // label here makes StartsWith throw.
            Label = label;
            Condition = condition;

            // With no ActionInfo the action has no parameters and the parameter text is ignored.
            if (m_ActionInfo != null)
            {
                // Order matters: type defaults are set first so that values missing from the text
                // keep the defaults, and loading then overwrites only the values present.
                InitialiseParameters();
                LoadParameters(parameters);
            }
        }

        /// <summary>
        /// Raised when the label, the condition or the action (and so the code text) changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The macro this action belongs to (set when the macro takes the action in).
        /// </summary>
        public Macro Owner { get; internal set; }

        /// <summary>
        /// The label associated with this macro action
        /// </summary>
        public string Label
        {
            get => m_Label;
            set
            {
                if (m_Label == value) return;
                m_Label = value;
                OnPropertyChanged(nameof(Label));
                // Ordinal comparison, so only a literal apostrophe as the first character marks
                // the step as a comment, whatever the current culture.
                if (value.StartsWith("'", StringComparison.Ordinal))
                {
                    // We have a comment, set our internal flag to indicate this
                    if ((m_Flags & ActionInfo.AF_COMMENT) != ActionInfo.AF_COMMENT)
                    {
                        m_Flags |= ActionInfo.AF_COMMENT;
                    }
                }
                else
                {
                    // Not a comment
                    if ((m_Flags & ActionInfo.AF_COMMENT) == ActionInfo.AF_COMMENT)
                    {
                        // Clear our comment flag
                        m_Flags &= ~(ActionInfo.AF_COMMENT);
                    }

                }
            }
        }

        /// <summary>
        /// The conditional expression to indicate execution state when running the macro
        /// </summary>
        public string Condition
        {
            get => m_Condition;
            set
            {
                if (m_Condition == value) return;
                m_Condition = value;
                OnPropertyChanged(nameof(Condition));
            }
        }

        /// <summary>
        /// Returns the ActionInfo associated with this instance
        /// </summary>
        public ActionInfo Info
        {
            get => m_ActionInfo;

            set
            {
                if (m_ActionInfo == value) return;
                m_ActionInfo = value;
                OnPropertyChanged(nameof(Info));
                OnPropertyChanged(nameof(Code));

                // Drops the old parameter list so the next read of Parameters rebuilds it from the
                // new ActionInfo; old values are not carried across.
                if (m_Parameters != null)
                {
                    m_Parameters.Clear();
                    m_Parameters = null;
                }

                if (value != null)
                {
                    // Reading Parameters inside this call builds the new list before the defaults
                    // are applied to it.
                    value.InitialiseParameters(this);
                }
            }
        }

        /// <summary>
        /// Returns a list of ActionParameters that define the values that this macro action
        /// instruction will operate with.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<ActionParameter> Parameters
        {
            get
            {
                // The list is wrapped read-only so callers can change values but cannot add or
                // remove parameters.
                if (m_Parameters != null) return m_Parameters.AsReadOnly();

                m_Parameters = new System.Collections.Generic.List<ActionParameter>();
                ActionInfo info = Info;
                // The empty list is cached, so later reads stay empty until Info is set again.
                if (info == null) return m_Parameters.AsReadOnly();

                foreach (ActionParameterInfo param in info.Parameters)
                {
                    ActionParameter parameter = new ActionParameter(param) { Owner = this };
                    m_Parameters.Add(parameter);
                }

                return m_Parameters.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns a string representing the full encoded statement; used by platform to update
        /// displayed macro text after user interaction.
        /// </summary>
        public string Code
        {
            get
            {
                ActionInfo info = Info;
                if (info == null) return "";

                string code = info.Name;

                // Builds "Name (a, b)" for display; when every value is empty the result is " ()",
                // and then only the name is returned.
                string paramlist = " (";
                for (int i = 0; i < Parameters.Count; i++)
                {
                    ActionParameter param = Parameters[i];

                    if (i != 0)
                        paramlist += ", ";

                    paramlist += param.Value;
                }

                // Tidy up trailing comma and spaces
                while (paramlist.EndsWith(", ", StringComparison.Ordinal))
                    paramlist = paramlist.Remove(paramlist.Length - 2, 2);

                paramlist += ")";

                if (paramlist != " ()")
                    code += paramlist;

                return code;
            }

            // Assignments are ignored; the code text is always derived from Info and the parameter
            // values.
            set { }
        }

        /// <summary>
        /// Returns true if this instance is a comment
        /// </summary>
        public bool IsComment => ((m_Flags & ActionInfo.AF_COMMENT) == ActionInfo.AF_COMMENT);

        /// <summary>
        /// Returns true if this instance is empty
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (!string.IsNullOrEmpty(m_Label)) return false;
                if (!string.IsNullOrEmpty(m_Condition)) return false;
                // An action with an ActionInfo counts as non-empty even when its label, condition
                // and parameters are all blank.
                if (Info != null) return false;
                if ((m_Flags & ActionInfo.AF_COMMENT) == ActionInfo.AF_COMMENT) return false;
                return true;
            }
        }

        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();

            // Writes "label","condition","name" followed by each quoted parameter, with embedded
            // quotes doubled so CreateFromBuffer can read the line back.
            buffer.Append("\"");
            buffer.Append(StringHelper.ConvertQuotesToDoubleQuotes(m_Label, '"'));
            buffer.Append("\"");

            buffer.Append(",\"");
            buffer.Append(StringHelper.ConvertQuotesToDoubleQuotes(m_Condition, '"'));
            buffer.Append("\"");

            ActionInfo info = Info;
            if (info == null)
            {
                // An empty quoted name keeps the three-field layout when there is no action.
                buffer.Append(",\"\"");
            }
            else
            {
                buffer.Append(",\"");
                buffer.Append(info.Name);
                buffer.Append("\"");

                info.SaveParameters(this, out string parameters);

                if (!string.IsNullOrEmpty(parameters))
                {
                    buffer.Append(",");
                    buffer.Append(parameters);
                }
            }

            return buffer.ToString();
        }

        // ========================== Private methods ================

        //
        // Creates the required parameter data structures to support this instance.
        // This is only required for action instances created via the action name
        // rather than deserialisation
        private void InitialiseParameters()
        {
            ActionInfo info;
            info = Info;
            if (info == null) return;
            info.InitialiseParameters(this);
        }

        //
        // Deserialise the buffer into the parameter values array, as defined in the
        // action parameters meta data for this instance.
        //
        private void LoadParameters(string args)
        {
            ActionInfo info;
            info = Info;
            if (info == null) return;
            info.LoadParameters(this, args);
        }

        // ========================== Internal methods ================

        /// <summary>
        /// Executes this Macro.Action instance
        /// </summary>
        public void Execute(MacroRuntime runtime, Macro macro)
        {
            ActionInfo info;
            info = Info;
            // Steps with no ActionInfo, such as label-only or comment lines, do nothing when run.
            if (info == null) return;
            info.Execute(runtime, macro, this);
        }

        public void CopyTo(Action action)
        {
            // Info must be assigned first, because assigning it clears the target's parameters and
            // replaces them with defaults.
            action.Info = Info;
            action.Label = Label;
            action.Condition = Condition;
            action.m_Flags = m_Flags;
            // Each parameter is a new object, so editing the copy leaves this action's values
            // untouched.
            action.m_Parameters = new System.Collections.Generic.List<ActionParameter>();
            foreach (ActionParameter parameter in this.Parameters)
            {
                ActionParameter param = new ActionParameter(parameter.Info) { Owner = action };
                action.m_Parameters.Add(param);
                param.Value = parameter.Value;
            }
        }
        /// <summary>
        /// Blank action with empty label and condition and no ActionInfo; IsEmpty is true until the
        /// caller fills it in.
        /// </summary>
        internal Action()
        {
            m_Flags = 0;
            m_Label = string.Empty;
            m_Condition = string.Empty;
        }

    }




}
