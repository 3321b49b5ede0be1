/*
 * Combo field rules: the line limit of command combos, and choice filtering switches alongside the
 * stored ChoiceFilterFlags value.
 */
namespace ixrinia.Repository.Interfaces
{
    public interface IComboFieldRules
    {
        int MaxLinesInCommandCombo { get; }
        bool UseSmartChoiceFiltering { get; }
        bool UseDateFiltering { get; }
        bool UseNumericRangeFiltering { get; }
        ChoiceFilterFlags ChoiceFilterFlags { get; }
    }
}
