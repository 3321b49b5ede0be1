/*
 * Lets the user pick a control on the designer surface. The command focuses the editor's text box,
 * then raises DesignerView.PickControlEvent with this editor as the source, so a handler further
 * up the visual tree can start the picking.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ixrinia.Objects;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Designer;
using ixrinia.Utilities.UI;


namespace ixrinia.Designer
{
    public class ControlPickerPropertyEditor : PropertyEditor
    {
        public DelegateCommand PickControlCommand { get; private set; }
        
        /// <summary>
        /// Creates a new <see cref="ControlPickerPropertyEditor"/>.
        /// </summary>
        public ControlPickerPropertyEditor(PropertyItem item) : base(item)
        {
            this.PickControlCommand = new DelegateCommand(obj => { DoPickControl(obj); }, (obj) => { return true; });
        }

        public override Control GetEditor()
        {
            return new ControlPickerPropertyEditorControl() { DataContext = this };
        }

        private void DoPickControl(object sender)
        {
            // The command parameter is expected to be the editor control itself, since its text
            // box and RaiseEvent are used.
            ControlPickerPropertyEditorControl editorControl = sender as ControlPickerPropertyEditorControl;
            editorControl.TextBox.Focus();
            editorControl.RaiseEvent(new RoutedEventArgs(DesignerView.PickControlEvent, this));
        }
    }
}
