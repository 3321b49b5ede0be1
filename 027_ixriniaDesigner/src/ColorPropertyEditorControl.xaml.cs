using System.Windows;
using System.Windows.Controls;

using ixrinia.Controls;

namespace ixrinia.Designer
{
    /// <summary>
    /// Property editor for color properties.
    /// </summary>
    public partial class ColorPropertyEditorControl : UserControl
    {
        #region Constructors...

        /// <summary>
        /// Creates a new ColorPropertyEditorControl
        /// </summary>
        public ColorPropertyEditorControl()
        {
            // The color combo box handles selection itself; this control only hosts it.
            InitializeComponent();
        }

        #endregion
    }
}
