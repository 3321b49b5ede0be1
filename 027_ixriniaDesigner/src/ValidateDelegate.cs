namespace ixrinia.Designer
{
    /// <summary>
    /// Delegate used for validating information.
    /// </summary>
    /// <param name="object">The object.</param>
    /// <param name="args">The <see cref="ValidateEventArgs"/> instance containing the event data.</param>
    public delegate void ValidateDelegate(object @object, ValidateEventArgs args);
}
