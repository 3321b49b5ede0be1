/*
 * Models a function-key button from a function-key field. The button shows either a picture, or a
 * themed key image chosen by AidKey. PF1–PF24 and PA1–PA3 also get a short number label.
 * HasPicture controls NumberVisibility and OutputKeyImage, so a picture hides both the number and
 * the key image. When OutputKey or Picture changes, OnFieldPropertyChanged re-raises every
 * dependent property before the base handling. FireOnClick passes clicks on to the field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities.UI;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.WpfControls {
    public class FunctionKeyViewModel : ControlViewModel<IFunctionKeyField> {
        /// <summary>
        /// Holds the resource-name fragment for each key that has its own image. Any key not listed
        /// falls back to "Blank" in GetFunctionKeyImage.
        /// </summary>
        private static readonly Dictionary<AidKey, string> s_FunctionKeyImages = new Dictionary<AidKey, string>() {
            {AidKey.Attn, "Attn"},
            {AidKey.Enter, "Enter"},
            {AidKey.Help, "Help"},
            {AidKey.PgDown, "PageDown"},
            {AidKey.PgUp, "PageUp"},
            {AidKey.Print, "Print"},
            {AidKey.SysReq, "SysReq"}
        };

        public FunctionKeyViewModel(FormViewModel form, IFunctionKeyField field) : base(form, field) {

        }

        public bool Enabled {
            get {
                return Field.Enabled;
            }
        }

        public Brush ForeColor {
            get {
                var color = Field.ForeColor;
                if (color == null)
                    return null;
                return color.ToSolidColorBrush();
            }
        }

        public Visibility NumberVisibility {
            get {
                if (this.HasPicture)
                    return Visibility.Collapsed;
                // The range test compares the integer values, so it relies on PF1 through PF24
                // being consecutive in AidKey. NumberText relies on the same ordering.
                if (((int) OutputKey >= (int) AidKey.PF1 && (int) OutputKey <= (int) AidKey.PF24) ||
                    OutputKey == AidKey.PA1 ||
                    OutputKey == AidKey.PA2 ||
                    OutputKey == AidKey.PA3)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// PA keys map to "A1"–"A3". For PF keys the label is the offset from PF1 plus one: PF12
        /// gives (int)PF12 − (int)PF1 + 1 = 12, which prints as "12". Every other key gives an
        /// empty string.
        /// </summary>
        public string NumberText {
            get {
                string text = string.Empty;
                switch (OutputKey) {
                    case AidKey.PA2:
                        text = "A2";
                        break;
                    case AidKey.PA3:
                        text = "A3";
                        break;
                    case AidKey.PA1:
                        text = "A1";
                        break;
                    default:
                        if (OutputKey >= AidKey.PF1 && OutputKey <= AidKey.PF24)
                            text = string.Format("{0}", ((int)OutputKey - (int)AidKey.PF1) + 1);
                        break;
                }
                return text;
            }
        }

        public AidKey OutputKey {
            get {
                return Field.OutputKey;
            }
        }

        public string OutputKeyImageName {
            get {
                return GetFunctionKeyImage(Field.OutputKey);
            }
        }
        /// <summary>
        /// Builds a braced resource name from the table. PgDown gives "{lookKeyPageDownImage}", and
        /// any unlisted key, such as a PF key, gives "{lookKeyBlankImage}".
        /// </summary>
        public static string GetFunctionKeyImage(AidKey outputKey) {
            string key = "Blank";
            if (s_FunctionKeyImages.ContainsKey(outputKey))
                key = s_FunctionKeyImages[outputKey];

            return "{lookKey" + key + "Image}";
        }

        /// <summary>
        /// Returns null when a picture is set, so the key image and the picture are never shown
        /// together. Otherwise the lookup is passed "lookUnknownImage" as its second argument.
        /// </summary>
        public ImageSource OutputKeyImage {
            get {
                if (this.HasPicture)
                    return null;
                else
                    return ResourceHelper.LoadImage(this.OutputKeyImageName, "lookUnknownImage");
            }
        }

        public string Picture {
            get {
                return MakeImage(Field.Picture, "");
            }
        }

        /// <summary>
        /// True only when MakeImage returns a non-empty string. An unset picture resolves to the ""
        /// default passed in Picture.
        /// </summary>
        public bool HasPicture {
            get {
                return !string.IsNullOrEmpty(this.Picture);
            }
        }

        public bool SendKey {
            get {
                return Field.SendKey;
            }
        }

        public string Text {
            get {
                return Field.Text;
            }
        }


        /// <summary>
        /// Uses the enum member name with a leading "Key" removed. Matching is ordinal and
        /// case-sensitive, so only an exact "Key" prefix is stripped, and a name like Enter is
        /// returned unchanged.
        /// </summary>
        public string ToolTip {
            get {
                string text = this.OutputKey.ToString();
                if (!string.IsNullOrEmpty(text)) {
                    if (text.StartsWith("Key", StringComparison.Ordinal))
                        text = text.Remove(0, 3);
                    return text;
                }

                return null;
            }
        }

        public void FireOnClick() {
            this.Field.Click();
        }

        /// <summary>
        /// The five properties all derive from OutputKey or Picture, so they are raised together
        /// whenever either of those changes.
        /// </summary>
        protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args) {
            if (args.PropertyName == "OutputKey" || args.PropertyName == "Picture") {
                this.OnPropertyChanged("NumberText");
                this.OnPropertyChanged("NumberVisibility");
                this.OnPropertyChanged("Picture");
                this.OnPropertyChanged("HasPicture");
                this.OnPropertyChanged("OutputKeyImage");
            }

            base.OnFieldPropertyChanged(sender, args);
        }
    }
}
