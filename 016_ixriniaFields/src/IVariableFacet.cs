/*
 * Gets and updates the value of the named Variable; the getter may return null.
 */
using ixrinia.Objects;
namespace ixrinia.Fields
{
    public interface IVariableFacet
    {
        string Variable { get; set; }
        Value? GetVariableValue();
        void UpdateVariableValue(Value value);

    }
}
