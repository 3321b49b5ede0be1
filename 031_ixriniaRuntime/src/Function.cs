/*
 * Describes a builtin function: its name, its group, the delegate that runs it on a Value array,
 * and a fixed-size parameter array.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
    [DebuggerDisplay("Function(Name: {Name})")]
    public struct Function
    {
        public const int MAX_FNCPRMS = 10;

        public Function(string name, string group, Func<Value[], Value> functionCall, params Parameter[] parameters)
        {
            // Sets every field to its default first, so the struct is fully assigned before its
            // get-only properties are given values.
            this = new Function();
            Name = name;
            Group = group;
            FunctionCall = functionCall;
            // Parameters always has MAX_FNCPRMS slots. The supplied parameters fill them from
            // index 0, and any beyond ten are not copied; for example, three parameters leave
            // slots 3 to 9 holding default Parameter values.
            Parameters = new Parameter[MAX_FNCPRMS];
            Array.Copy(parameters, Parameters, Math.Min(MAX_FNCPRMS, parameters.Length));
        }

        public string Group
        {
            get;
        }

        public string Name
        {
            get;
        }

        public Parameter[] Parameters
        {
            get;
        }

        public Func<Value[], Value> FunctionCall
        {
            get;
        }
    }
}
