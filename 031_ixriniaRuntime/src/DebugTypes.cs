/*
 * Defines the data carried with debugger and runtime notifications: a displayable script variable,
 * plus EventArgs types that wrap a debug state, a breakpoint, a set variable with its index, an
 * object property, a record element or a member access. Constructors set every property once.
 * GetOrSetMemberArgs.Continue is the only property with a setter, so a handler can change it.
 */
using System;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
    public class ScriptVariable
    {
        public string Name
        {
            get;
        }

        public string FullName
        {
            get;
        }

        public string Type
        {
            get;
        }

        public string Value
        {
            get;
        }

        public ScriptVariableAttributes Attributes
        {
            get;
        }

        public ScriptVariable(string name, string fullName, string type, string value, ScriptVariableAttributes attributes)
        {
            Name = name;
            FullName = fullName;
            Type = type;
            Value = value;
            Attributes = attributes;
            // A null or empty full name falls back to the short name, so equality, hashing and
            // ToString use the short name when no qualified name is given.
            if (string.IsNullOrEmpty(FullName))
            {
                FullName = name;
            }
        }

        public override string ToString()
        {
            return FullName;
        }

        public override bool Equals(object obj)
        {
            // Two variables are equal when their full names match exactly, by ordinal and
            // case-sensitive comparison; type, value and attributes are ignored, so one variable
            // read again with a new value still compares equal.
            return obj is ScriptVariable variable && FullName == variable.FullName;
        }

        public override int GetHashCode()
        {
            // Hashes only FullName to stay consistent with Equals; a null FullName hashes to 0.
            return FullName != null ? FullName.GetHashCode() : 0;
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public DebugState DebugState
        {
            get;
        }

        public StateChangedEventArgs(DebugState debugState)
        {
            DebugState = debugState;
        }
    }

    public class BreakEventArgs : EventArgs
    {
        public BreakPointInfo BreakPointInfo
        {
            get;
        }

        public BreakEventArgs(BreakPointInfo breakPointInfo)
        {
            BreakPointInfo = breakPointInfo;
        }
    }

    public class VariableSetArgs : EventArgs
    {
        public Variable Variable
        {
            get;
        }

        public Index Index
        {
            get;
        }

        public VariableSetArgs(Variable variable, Index index)
        {
            Variable = variable;
            Index = index;
        }
    }

    public class ObjectSetArgs : EventArgs
    {
        public object Object
        {
            get;
        }

        public string PropertyName
        {
            get;
        }

        /// <summary>
        /// The @ prefix lets the parameter use the keyword object as its name.
        /// </summary>
        public ObjectSetArgs(object @object, string propertyName)
        {
            Object = @object;
            PropertyName = propertyName;
        }
    }

    public class RecordSetArgs : EventArgs
    {
        public VRecord Record
        {
            get;
        }

        public string ElementName
        {
            get;
        }

        public RecordSetArgs(VRecord record, string elementName)
        {
            Record = record;
            ElementName = elementName;
        }
    }

    public class GetOrSetMemberArgs : EventArgs
    {
        public int Code
        {
            get;
        }

        public string Name
        {
            get;
        }

        public string ElementName
        {
            get;
        }

        /// <summary>
        /// Starts as true; being settable, it lets an event handler write back a decision for the
        /// code that raised the event to read.
        /// </summary>
        public bool Continue
        {
            get;
            set;
        } = true;

        public GetOrSetMemberArgs(int code, string name, string elementName)
        {
            Code = code;
            Name = name;
            ElementName = elementName;
        }
    }
}
