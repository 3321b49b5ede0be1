/*
 * Edits a boolean property with a check box control whose DataContext is this editor, so the
 * control binds to the editor's own members.
 */
using System.Windows.Controls;

namespace ixrinia.Designer
{
    public class BooleanPropertyEditor : PropertyEditor
    {
        public BooleanPropertyEditor(PropertyItem item) : 
            base(item)
        {
        }

        public override Control GetEditor()
        {
            return new CheckBoxPropertyEditorControl
            {
                DataContext = this
            };
        }
    }
}
