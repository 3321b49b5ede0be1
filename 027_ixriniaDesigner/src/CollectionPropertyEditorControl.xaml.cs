using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for CollectionPropertyEditorControl.xaml
    /// </summary>
    public partial class CollectionPropertyEditorControl : UserControl
    {
        #region Constructors...

        /// <summary>
        /// Create a new CollectionPropertyEditorControl
        /// </summary>
        public CollectionPropertyEditorControl()
        {
            // No code-behind logic; the button and its behaviour come from the markup and
            // bindings.
            InitializeComponent();
        }

        #endregion
    }
}
