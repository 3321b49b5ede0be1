/*
 * Creates assignable LValues over a variable, a named object property or a record element, with
 * one event declared for assignments to each of the three kinds.
 */
using System;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
    public delegate void VariableSetHandler(Variable variable, Index index);

    public interface ILValueFactory
    {
        LValue CreateLValue(Variable variable);

        LValue CreateLValue(object obj, string propertyName);

        LValue CreateLValue(VRecord record, string elementName);

        event EventHandler<VariableSetArgs> VariableSet;

        event EventHandler<ObjectSetArgs> ObjectSet;

        event EventHandler<RecordSetArgs> RecordSet;
    }
}
