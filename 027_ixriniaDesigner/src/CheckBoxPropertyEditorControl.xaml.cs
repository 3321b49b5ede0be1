/*
 * Code-behind for the check box property editor; its constructor only loads the control's
 * XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
    /// <summary>
    /// Interaction logic for CheckBoxPropertyEditorControl.xaml
    /// </summary>
    public partial class CheckBoxPropertyEditorControl : UserControl
    {
        public CheckBoxPropertyEditorControl()
        {
            InitializeComponent();
        }
    }
}
