/*
 * Adapts an IDataField, which steps through records (first, last, next, previous, BOF, EOF), for
 * WPF binding. Each bindable command forwards to the field, and the two focus commands also raise
 * the field's scripted focus events through TriggerEvent. The color properties turn the field's
 * LookColor values into brushes. Under the Material skin, colors the field never set fall back to
 * the theme's primary colors. OnFieldPropertyChanged re-raises field color changes under the names
 * the Material brushes are bound to.
 */
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls {
    public class DataViewModel : ControlViewModel<IDataField> {

        /// <summary>
        /// The commands ignore their parameter and forward straight to the field, so the field
        /// decides what each navigation step means.
        /// </summary>
        public DataViewModel(FormViewModel form, IDataField field) : base(form, field) {
            this.OnBOF = new DelegateCommand((p) => { Field.BOF(); });
            this.OnChange = new DelegateCommand((p) => { Field.Change(); });
            OnClickFirst = new DelegateCommand(p => Field.ClickFirst());
            OnClickLast = new DelegateCommand(p => Field.ClickLast());
            OnClickNext = new DelegateCommand(p => Field.ClickNext());
            OnClickPrevious = new DelegateCommand(p => Field.ClickPrevious());
            this.OnEOF = new DelegateCommand((p) => { Field.EOF(); });
            // Form.ActiveControl is set before the scripted OnGotFocus handler runs, so that
            // handler already sees this control as the form's active one.
            this.OnGotFocus = new DelegateCommand((p) => {
                Form.ActiveControl = this;
                TriggerEvent("OnGotFocus", ((IEventFacet)Field).OnGotFocus);
            });
            this.OnLostFocus = new DelegateCommand((p) => { TriggerEvent("OnLostFocus", ((IEventFacet)Field).OnLostFocus); });
        }

        /// <summary>
        /// The cast to object forces a reference null check that skips any overloaded == on
        /// LookColor; an unset color yields a null brush.
        /// </summary>
        public Brush BackColor {
            get {
                var color = Field.BackColor;
                if ((object)color == null) {
                    return null;
                }
                return color.ToSolidColorBrush();
            }
        }

        public bool Enabled {
            get { return Field.Enabled; }
        }

        public Brush ForeColor {
            get {
                var color = Field.ForeColor;
                if ((object)color == null) {
                    return null;
                }
                return color.ToSolidColorBrush();
            }
        }

        /// <summary>
        /// HasPropertyValue tells an explicitly set FORECLR apart from a default one; only an
        /// explicit value is returned, so CreateBrush can fall back to the theme color otherwise.
        /// </summary>
        private LookColor OnlyIfSetForeColor {
            get {
                if (!Field.HasPropertyValue((ushort)FieldPropertyCodes.FORECLR)) {
                    return null;
                }
                return Field.ForeColor;
            }
        }

        private LookColor OnlyIfSetBackColor {
            get {
                if (!Field.HasPropertyValue((ushort)FieldPropertyCodes.BACKCLR)) {
                    return null;
                }
                return Field.BackColor;
            }
        }

        /// <summary>
        /// All six Material brushes share this pattern: an explicit field color if one is set, else
        /// a theme color, with only the last CreateBrush argument changing per visual state.
        /// </summary>
        public Brush MaterialOnBrush {
            get {
                return Material.CreateBrush(OnlyIfSetForeColor, Material.OnPrimaryColor, 0d);
            }
        }

        public Brush MaterialBrush {
            get { return Material.CreateBrush(OnlyIfSetBackColor, Material.PrimaryColor, 0d); }
        }

        public Brush MaterialHoverBrush {
            get { return Material.CreateBrush(OnlyIfSetBackColor, Material.PrimaryColor, 0.1); }
        }

        public Brush MaterialFocusedBrush {
            get { return Material.CreateBrush(OnlyIfSetBackColor, Material.PrimaryColor, 0.2); }
        }

        public Brush MaterialPressedBrush {
            get { return Material.CreateBrush(OnlyIfSetBackColor, Material.PrimaryColor, 0.3); }
        }

        public Brush MaterialSeparatorBrush {
            get { return Material.CreateBrush(OnlyIfSetBackColor, Material.PrimaryColor, -0.2); }
        }

        public DelegateCommand OnBOF { get; private set; }

        public DelegateCommand OnChange { get; private set; }

        public DelegateCommand OnEOF { get; private set; }

        public DelegateCommand OnGotFocus { get; private set; }

        public DelegateCommand OnLostFocus { get; private set; }

        public DelegateCommand OnClickFirst { get; private set; }

        public DelegateCommand OnClickLast { get; private set; }

        public DelegateCommand OnClickNext { get; private set; }

        public DelegateCommand OnClickPrevious { get; private set; }

        public bool TabStop {
            get { return Field.TabStop; }
        }

        /// <summary>
        /// Only MaterialBrush and MaterialOnBrush are re-raised, and only under the Material skin;
        /// the hover, focused, pressed and separator brushes get no notification here.
        /// </summary>
        protected override void OnFieldPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            base.OnFieldPropertyChanged(sender, e);
            switch (e.PropertyName) {
            case "BackColor":
                if (SkinHelper.IsMaterial) {
                    OnPropertyChanged("MaterialBrush");
                }

                break;
            case "ForeColor":
                if (SkinHelper.IsMaterial) {
                    OnPropertyChanged("MaterialOnBrush");
                }

                break;
            }
        }
    }
}
