namespace ixrinia.WpfControls
{
    /// <summary>
    /// Marks a control that bounds keyboard tabbing: InputHelper moves the focus among the
    /// tabbable elements inside the nearest such parent instead of leaving it.
    /// </summary>
    public interface ITabBoundry
    {
    }
}
