/*
 * Supplies a pie chart view with the field's title, 3D flag, enabled state and tab stop. The back
 * and fore colors are fixed at white and black and are never read from the field, so color changes
 * on the field have no effect on this chart.
 */
using System.Windows.Media;
using ixrinia.Fields;

namespace ixrinia.WpfControls {
    public class GooglePieChartViewModel : ControlViewModel<IGooglePieChartField> {
        public GooglePieChartViewModel(FormViewModel form, IGooglePieChartField field) : base(form, field) {

        }

        public Brush BackColor {
            get {
                return Brushes.White;
            }
        }

        public string Title {
            get {
                return Field.Title;
            }
        }

        public bool Enabled {
            get {
                return Field.Enabled;
            }
        }

        public Brush ForeColor {
            get {
                return Brushes.Black;
            }
        }

        public bool Is3D {
            get {
                return Field.Is3D;
            }
        }

        public bool TabStop {
            get {
                return Field.TabStop;
            }
        }
    }
}
