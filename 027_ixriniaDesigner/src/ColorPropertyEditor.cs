using System.ComponentModel;
using System.Windows;
using System.Windows.Controls; 
namespace ixrinia.Designer
{
    //This class simply overrides the "GetEditor" method in the
    //  base clase.
    public class ColorPropertyEditor : PropertyEditor
    {
        /// <summary>
        /// Editor whose only job is to host the colour control, with itself as data context.
        /// </summary>
        public ColorPropertyEditor(PropertyItem item) : base(item)
        {
            
        }

        public override Control GetEditor()
        {
            return new ColorPropertyEditorControl() { DataContext = this };
        }
    }
}
