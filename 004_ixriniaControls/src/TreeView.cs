namespace ixrinia.Controls
{
    /// <summary>
    /// The tree of the designer's and IDE's views; it behaves as the WPF TreeView.
    /// </summary>
    public class TreeView : System.Windows.Controls.TreeView
    {
    }
}
