/*
 * Passes an HTML field's content, enabled state and scrollbar settings straight to a WPF view. The
 * back color is always white and is never taken from the field, and no value is transformed,
 * validated or cached on the way.
 */
using System.Windows.Media;
using ixrinia.Fields;

namespace ixrinia.WpfControls {
    public class HtmlViewModel : ControlViewModel<IHtmlField> {
        public HtmlViewModel(FormViewModel form, IHtmlField field) : base(form, field) {

        }

        public Brush BackColor {
            get {
                return Brushes.White;
            }
        }

        public bool Enabled {
            get {
                return Field.Enabled;
            }
        }

        public string HtmlContent {
            get {
                return Field.HtmlContent;
            }
        }

        public ShowScroll ShowVertScrollBar {
            get {
                return Field.ShowVertScrollBar;
            }
        }

        public ShowScroll ShowHorzScrollBar {
            get {
                return Field.ShowHorzScrollBar;
            }
        }
    }
}
