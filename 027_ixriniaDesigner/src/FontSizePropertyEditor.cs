/*
 * Editor for a font size property that offers preset sizes from 6 to 72; a new array is created on
 * each read of FontSizes.
 */
using System.ComponentModel;
using System.Windows.Controls;
namespace ixrinia.Designer
{
    public class FontSizePropertyEditor : PropertyEditor
    {
        public FontSizePropertyEditor(PropertyItem item) : base(item)
        {
        }

        public int[] FontSizes
        {
            get { return new int[] { 6, 7, 8, 9, 10, 11, 12, 13, 14, 16, 18, 20, 22, 24, 36, 48, 72 }; }
        }

        public override Control GetEditor()
        {
            return new FontSizePropertyEditorControl() { DataContext = this};
        }
    }
}
