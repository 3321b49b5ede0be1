using System.Windows.Media;
using ixrinia.Fields;

namespace ixrinia.WpfControls {
    /// <summary>
    /// Bar-chart view model; like the pie chart, colours are fixed to black on white, and the
    /// title, design, animation, enabled and tab stop come from the field.
    /// </summary>
    public class GoogleBarChartViewModel : ControlViewModel<IGoogleBarChartField> {
        public GoogleBarChartViewModel(FormViewModel form, IGoogleBarChartField field) : base(form, field) {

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

        public bool MaterialDesign {
            get {
                return Field.MaterialDesign;
            }
        }

        public GoogleChartAnimation Animation {
            get {
                return Field.Animation;
            }
        }

        public int AnimationDuration {
            get {
                return Field.AnimationDuration;
            }
        }

        public bool TabStop {
            get {
                return Field.TabStop;
            }
        }
    }
}
