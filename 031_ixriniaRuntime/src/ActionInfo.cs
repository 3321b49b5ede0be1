using ixrinia.License;
using ixrinia.Resources;
using ixrinia.Utilities;
using System;
using System.Collections.Generic;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Abstract class to support known macro actions. All actions must implement this and which are discoverable
    /// for registration via the ActionManager.
    /// </summary>
    public abstract class ActionInfo
    {
        private string m_Name;
        private uint m_Flags;
        private System.Collections.Generic.List<ActionParameterInfo> m_Parameters;

        //
        // action parameter flags
        public const int AP_IN = 0;
        public const int AP_OUT = (1 << 0);

        public const int AP_MAN = 0;
        public const int AP_OPT = (1 << 3);

        public const int AP_STR = 0;
        public const int AP_INT = (1 << 4);
        public const int AP_BOOL = (1 << 5);
        /// <summary>
        /// Bits 4 to 7 hold the value type; a parameter is a string type when all of these bits are
        /// clear.
        /// </summary>
        public const int AP_TYPEMASK = ((1 << 4) | (1 << 5) | (1 << 6) | (1 << 7));

        public const int AP_ENTRY = (0);
        public const int AP_MLE = (1 << 8);
        public const int AP_COMBO = (1 << 9);
        /// <summary>
        /// Bits 8 to 11 choose the edit control; ControlType reads this masked value.
        /// </summary>
        public const int AP_FIELDMASK = ((1 << 8) | (1 << 9) | (1 << 10) | (1 << 11));

        public const int AP_BROWSE = (1 << 12);
        public const int AP_EXPBUILD = (1 << 13);
        public const int AP_SORT = (1 << 14);

        public const int AP_DISABLED = (1 << 16);

        //
        // action flags: flags per action instance
        public const uint AF_SELECTED = (1 << 0);
        public const uint AF_TEMPBREAKPOINT = (1 << 2);

        public const uint AF_CONNECTION = (1 << 16);
        /// <summary>
        /// Set and cleared on an Action by its Label setter when the label starts with an
        /// apostrophe.
        /// </summary>
        public const uint AF_COMMENT = (1 << 17);
        public const uint AF_AVAILSTD = (1 << 18);

        public abstract void Execute(MacroRuntime runtime, Macro macro, Action action);

        /// <summary>
        /// The name of this instance
        /// </summary>
        public string Name => m_Name;

        /// <summary>
        /// The instance description.
        /// </summary>
        public string Description => "";

        /// <summary>
        /// Gets a reference to the set of parameters defined for this instance.
        /// </summary>
        public System.Collections.Generic.List<ActionParameterInfo> Parameters => GetParameters();

        /// <summary>
        /// Gets a value indicating if this instance requires a valid newlook license to function.
        /// </summary>
        public bool RequiresNewlookLicense => (m_Flags & AF_AVAILSTD) != AF_AVAILSTD;

        /// <summary>
        /// Called to perform action specific parameter initialisation prior to use.
        /// </summary>
        public virtual void InitialiseParameters(Action action)
        {
            foreach (ActionParameter parameter in action.Parameters)
            {
                if (parameter.Info.IsStringType)
                {
                    parameter.Value = string.Empty;
                }
                else if (parameter.Info.IsIntegerType)
                {
                    parameter.Value = "0";
                }
                else if (parameter.Info.IsBooleanType)
                {
                    parameter.Value = "No";
                }
            }
        }

        /// <summary>
        /// Loads the parameters from the presented string based upon this action info.
        /// </summary>
        public virtual void LoadParameters(Action action, string args)
        {
            // Reads quoted values in declaration order, separated by commas. Parsing stops at the
            // end of the text or a newline, so any later parameters keep the values they already
            // had.
            int i = StringHelper.SkipSpaces(args, 0);
            int sourceLen = args.Length;

            foreach (ActionParameter parameter in action.Parameters)
            {
                if (i < sourceLen && args[i] == ',')
                {
                    i = StringHelper.SkipSpaces(args, ++i);
                }

                if (i >= sourceLen)
                {
                    return;
                }

                if (args[i] == '\n')
                {
                    return;
                }

                parameter.Value = StringHelper.ParseQuotes(args, i, out i);
            }
        }

        /// <summary>
        /// Flattens the action parameters collection into a string for serialisation to macro text.
        /// </summary>
        public void SaveParameters(Action action, out string flattenedParameters)
        {
            // Writes every parameter, including empty ones, so each value keeps its position when
            // reloaded.
            int i = 0;
            flattenedParameters = string.Empty;

            foreach (ActionParameter parameter in action.Parameters)
            {
                if (i > 0)
                {
                    flattenedParameters += ",";
                }

                flattenedParameters += "\"";
                flattenedParameters += StringHelper.ConvertQuotesToDoubleQuotes(parameter.Value, '"');
                flattenedParameters += "\"";

                i++;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            ActionInfo other = obj as ActionInfo;
            if (other == null) return false;

            // Identity is the name alone, compared case-sensitively, while FindActionInfo matches
            // names ignoring case.
            return Name == other.Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        // ========================== Private methods ========================

        private System.Collections.Generic.List<ActionParameterInfo> GetParameters()
        {
            return m_Parameters;
        }

        public ActionInfo(string name, uint flags, params ActionParameterInfo[] args)
        {
            m_Name = name;
            m_Flags = flags;
            m_Parameters = new System.Collections.Generic.List<ActionParameterInfo>();
            m_Parameters.AddRange(args);
        }

        protected static void ThrowWhenLicenseExpiredOrFeatureNotSupported(Func<ILicense, bool> validate)
        {
            try
            {
                // A false result and a LicenseException both become an ActionException; the
                // licence exception's message is kept under eE_LICENSE.
                var valid = validate(LicenseSingleton.License);
                if (!valid) throw new ActionException(RuntimeErrors.eE_52_LICFUNCTION);
            }
            catch (LicenseException e)
            {
                throw new ActionException(e.Message, (int)RuntimeErrors.eE_LICENSE);
            }
        }
    }

}
