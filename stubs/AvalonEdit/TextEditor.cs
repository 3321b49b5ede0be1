// Stand-in for ICSharpCode.AvalonEdit.TextEditor (AvalonEdit package, not served here): a plain
// multi-line text box in a fixed-width font under the package's XAML namespace, with the Text
// property and TextChanged event the editor is driven by. No syntax highlighting or folding.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.NoWrap;
            FontFamily = new FontFamily("Consolas, Courier New");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}
