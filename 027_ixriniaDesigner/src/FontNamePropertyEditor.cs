/*
 * Editor for a font name property that gives its control the installed fonts list, read from
 * InstalledFonts.AllFonts on each access.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
    public class FontNamePropertyEditor : PropertyEditor
    {
        public FontNamePropertyEditor(PropertyItem item) : base(item)
        {
        }

        public IEnumerable<InstalledFonts.FontInfo> Fonts
        {
            get { return InstalledFonts.AllFonts; }
        }

        public override Control GetEditor()
        {
            return new FontNamePropertyEditorControl() { DataContext = this };
        }
    }
}
