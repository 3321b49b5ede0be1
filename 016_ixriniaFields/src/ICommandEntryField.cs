namespace ixrinia.Fields
{
    /// <summary>
    /// A combo box whose list is the command history of the settings.
    /// </summary>
    public interface ICommandEntryField : IComboBoxField
    {
    }
}
