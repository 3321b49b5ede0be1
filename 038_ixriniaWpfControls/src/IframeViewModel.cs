/*
 * Provides an iframe view with a fixed white background, the field's enabled state, and a URL.
 */
using System;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace ixrinia.WpfControls {
    public class IframeViewModel : ControlViewModel<IIframeField> {
        public IframeViewModel(FormViewModel form, IIframeField field) : base(form, field) {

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

        /// <summary>
        /// A value that fails Validate.IsUrl and is not empty is treated as a path and resolved
        /// with DataPathResolver.RelativeToAbsolute. If resolution throws, the result becomes "".
        /// Valid URLs, null and empty values are returned unchanged.
        /// </summary>
        public string URL {
            get {
                var url = Field.URL;
                if (Validate.IsUrl(url) == false && string.IsNullOrEmpty(url) == false) {
                    try {
                        url = DataPathResolver.RelativeToAbsolute(url);
                    }
                    catch (Exception) {
                        url = "";
                    }
                }

                return url;
            }
        }
    }
}
