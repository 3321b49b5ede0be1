/*
 * Check box rules: the value pairs that turn fields into check boxes, plus the option switches.
 */
using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    public interface ICheckFieldRules
    {
        IEnumerable<ICheckValue> CheckValues { get; }

        bool UseExplicitChoices { get; }
        bool UseTriState { get; }
        CheckOptionFlags CheckOptionFlags { get; }
    }
}
