/*
 * Builds the render state for one function-key button from an IFunctionKeyField. A static table
 * maps each FunctionKey value to its image names, a JavaScript action name and the keystroke label
 * shown to users. The constructor sets CSS classes on the outer, anchor, image and span attribute
 * collections, then looks the field's OutputKey up in that table. From the entry it finds, it
 * picks the enabled or disabled image and fills the alt text, tooltips and data attributes. A key
 * absent from the table leaves Details and ImagePath null and skips every step after the lookup.
 */
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using static ixrinia.Fields.FunctionKey;

namespace obderio.ViewModels.Session.Controls
{
    /// <summary>
    /// Every attribute set and Details is filled once in the constructor and only read afterwards;
    /// the private setters keep views from replacing them.
    /// </summary>
    public class FunctionKeyViewModel : FieldViewModelBase<IFunctionKeyField>
    {
        /// <summary>
        /// Per-key rendering data. Image and DisabledImage are bare file names that the constructor
        /// wraps as "~/images/{name}.gif", and KeyStroke is the label reused as alt text, tooltip
        /// and data-title.
        /// </summary>
        public struct FunctionKeyDetails
        {
            public string Image;
            public string DisabledImage;
            public string JavascriptAction;
            public string KeyStroke;
        }

        /// <summary>
        /// One table shared by all instances. Help, Print and PA1 to PA3 have no graphic of their
        /// own and reuse FKBlank/FDBlank. F13 to F24 are labelled as Shift plus F1 to F12, so F17
        /// shows "Shift+F5".
        /// </summary>
        private static readonly Dictionary<FunctionKey, FunctionKeyDetails> s_FunctionKeys = new Dictionary<FunctionKey, FunctionKeyDetails>
        {
            { FunctionKeyAttn, new FunctionKeyDetails { Image = "FKAttn", DisabledImage = "FDAttn", JavascriptAction = "ActionAttn",KeyStroke = "Shift+Esc"} },
            { FunctionKeyEnter, new FunctionKeyDetails { Image = "FKEnter", DisabledImage = "FDEnter", JavascriptAction = "ActionEnter",KeyStroke = "Enter"} },
            { FunctionKeyHelp, new FunctionKeyDetails { Image = "FKBlank", DisabledImage = "FDBlank", JavascriptAction = "ActionHelp",KeyStroke = "Alt+F1"} },
            { FunctionKeyPageDown, new FunctionKeyDetails { Image = "FKPageDown", DisabledImage = "FDPageDown", JavascriptAction = "ActionPageDown",KeyStroke = "Page Down"} },
            { FunctionKeyPageUp, new FunctionKeyDetails { Image = "FKPageUp", DisabledImage = "FDPageUp", JavascriptAction = "ActionPageUp",KeyStroke = "Page Up"} },
            { FunctionKeyPrint, new FunctionKeyDetails { Image = "FKBlank", DisabledImage = "FDBlank", JavascriptAction = "ActionPrint",KeyStroke = "Shift+Alt+Print Screen"} },
            { FunctionKeySysReq, new FunctionKeyDetails { Image = "FKSysReq", DisabledImage = "FDSysReq", JavascriptAction = "ActionSysReq",KeyStroke = "Alt+Print Screen"} },
            { FunctionKeyF1, new FunctionKeyDetails { Image = "FKF1", DisabledImage = "FDF1", JavascriptAction = "ActionF1",KeyStroke = "F1"} },
            { FunctionKeyF2, new FunctionKeyDetails { Image = "FKF2", DisabledImage = "FDF2", JavascriptAction = "ActionF2",KeyStroke = "F2"} },
            { FunctionKeyF3, new FunctionKeyDetails { Image = "FKF3", DisabledImage = "FDF3", JavascriptAction = "ActionF3",KeyStroke = "F3"} },
            { FunctionKeyF4, new FunctionKeyDetails { Image = "FKF4", DisabledImage = "FDF4", JavascriptAction = "ActionF4",KeyStroke = "F4"} },
            { FunctionKeyF5, new FunctionKeyDetails { Image = "FKF5", DisabledImage = "FDF5", JavascriptAction = "ActionF5",KeyStroke = "F5"} },
            { FunctionKeyF6, new FunctionKeyDetails { Image = "FKF6", DisabledImage = "FDF6", JavascriptAction = "ActionF6",KeyStroke = "F6"} },
            { FunctionKeyF7, new FunctionKeyDetails { Image = "FKF7", DisabledImage = "FDF7", JavascriptAction = "ActionF7",KeyStroke = "F7"} },
            { FunctionKeyF8, new FunctionKeyDetails { Image = "FKF8", DisabledImage = "FDF8", JavascriptAction = "ActionF8",KeyStroke = "F8"} },
            { FunctionKeyF9, new FunctionKeyDetails { Image = "FKF9", DisabledImage = "FDF9", JavascriptAction = "ActionF9",KeyStroke = "F9"} },
            { FunctionKeyF10, new FunctionKeyDetails { Image = "FKF10", DisabledImage = "FDF10", JavascriptAction = "ActionF10",KeyStroke = "F10"} },
            { FunctionKeyF11, new FunctionKeyDetails { Image = "FKF11", DisabledImage = "FDF11", JavascriptAction = "ActionF11",KeyStroke = "F11"} },
            { FunctionKeyF12, new FunctionKeyDetails { Image = "FKF12", DisabledImage = "FDF12", JavascriptAction = "ActionF12",KeyStroke = "F12"} },
            { FunctionKeyF13, new FunctionKeyDetails { Image = "FKF13", DisabledImage = "FDF13", JavascriptAction = "ActionF13",KeyStroke = "Shift+F1"} },
            { FunctionKeyF14, new FunctionKeyDetails { Image = "FKF14", DisabledImage = "FDF14", JavascriptAction = "ActionF14",KeyStroke = "Shift+F2"} },
            { FunctionKeyF15, new FunctionKeyDetails { Image = "FKF15", DisabledImage = "FDF15", JavascriptAction = "ActionF15",KeyStroke = "Shift+F3"} },
            { FunctionKeyF16, new FunctionKeyDetails { Image = "FKF16", DisabledImage = "FDF16", JavascriptAction = "ActionF16",KeyStroke = "Shift+F4"} },
            { FunctionKeyF17, new FunctionKeyDetails { Image = "FKF17", DisabledImage = "FDF17", JavascriptAction = "ActionF17",KeyStroke = "Shift+F5"} },
            { FunctionKeyF18, new FunctionKeyDetails { Image = "FKF18", DisabledImage = "FDF18", JavascriptAction = "ActionF18",KeyStroke = "Shift+F6"} },
            { FunctionKeyF19, new FunctionKeyDetails { Image = "FKF19", DisabledImage = "FDF19", JavascriptAction = "ActionF19",KeyStroke = "Shift+F7"} },
            { FunctionKeyF20, new FunctionKeyDetails { Image = "FKF20", DisabledImage = "FDF20", JavascriptAction = "ActionF20",KeyStroke = "Shift+F8"} },
            { FunctionKeyF21, new FunctionKeyDetails { Image = "FKF21", DisabledImage = "FDF21", JavascriptAction = "ActionF21",KeyStroke = "Shift+F9"} },
            { FunctionKeyF22, new FunctionKeyDetails { Image = "FKF22", DisabledImage = "FDF22", JavascriptAction = "ActionF22",KeyStroke = "Shift+F10"} },
            { FunctionKeyF23, new FunctionKeyDetails { Image = "FKF23", DisabledImage = "FDF23", JavascriptAction = "ActionF23",KeyStroke = "Shift+F11"} },
            { FunctionKeyF24, new FunctionKeyDetails { Image = "FKF24", DisabledImage = "FDF24", JavascriptAction = "ActionF24",KeyStroke = "Shift+F12"} },
            { FunctionKeyPA1, new FunctionKeyDetails { Image = "FKBlank", DisabledImage = "FDBlank", JavascriptAction = "ActionPA1",KeyStroke = "PA1"} },
            { FunctionKeyPA2, new FunctionKeyDetails { Image = "FKBlank", DisabledImage = "FDBlank", JavascriptAction = "ActionPA2",KeyStroke = "PA2"} },
            { FunctionKeyPA3, new FunctionKeyDetails { Image = "FKBlank", DisabledImage = "FDBlank", JavascriptAction = "ActionPA3",KeyStroke = "PA3"} }
        };
        /// <summary>
        /// Returns the static dictionary itself, so a caller that changes it changes the table for
        /// every view model built afterwards.
        /// </summary>
        public static Dictionary<FunctionKey, FunctionKeyDetails> FunctionKeys => s_FunctionKeys;

        /// <summary>
        /// Attributes for the anchor around the key; it gets the click event only when the field
        /// has a non-blank OnClick and SendKey is off.
        /// </summary>
        public AttributeCollection AnchorAttributes { get; private set; }

        /// <summary>
        /// Gets the "-image" class and, for a key found in the table, the keystroke label as alt
        /// text.
        /// </summary>
        public AttributeCollection ImageAttributes { get; private set; }

        /// <summary>
        /// Gets the "-text" class, the unselectable flag and, for a key found in the table, the
        /// keystroke as tooltip.
        /// </summary>
        public AttributeCollection SpanAttributes { get; private set; }

        /// <summary>
        /// Application-relative path of the enabled or disabled image; it stays null when OutputKey
        /// has no table entry.
        /// </summary>
        public string ImagePath { get; private set; }

        /// <summary>
        /// Nullable so a view can tell an unknown key (null) from a known one; holds a copy of the
        /// table entry.
        /// </summary>
        public FunctionKeyDetails? Details { get; private set; }

        public FunctionKeyViewModel(HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IFunctionKeyField field) : base(browserCapabilities, httpSettings, field)
        {
            Attributes.AppendCssClass(Field.CssDisplayCategoryName);
            // Each collection gets its own StateBag, so attributes set on one never show up on
            // another.
            AnchorAttributes = new AttributeCollection(new StateBag());
            ImageAttributes = new AttributeCollection(new StateBag());
            SpanAttributes = new AttributeCollection(new StateBag());
            if (!string.IsNullOrWhiteSpace(Field.OnClick) && !Field.SendKey)
            {
                AnchorAttributes.AppendEvent("click");
            }
            ImageAttributes.AppendCssClass(field.CreateCssClassName("-image"));
            SpanAttributes["class"] = field.CreateCssClassName("-text");

            FunctionKeyDetails functionKeyDetails;
            // OutputKey is cast to FunctionKey for the lookup. With no table entry, the
            // constructor writes a trace line and returns, leaving Details and ImagePath null and
            // Visible at the base class's value, with no tooltips or data attributes.
            if (!FunctionKeys.TryGetValue((FunctionKey)Field.OutputKey, out functionKeyDetails))
            {
                Trace.WriteLine("Unsupported KeyInvalid function key");
                return;
            }
            Details = functionKeyDetails;
            // Visible is copied from the field only for keys found in the table.
            Visible = Field.Visible;

            // Example: FunctionKeyF5 gives ~/images/FKF5.gif when Enabled and ~/images/FDF5.gif
            // otherwise.
            if (Enabled)
            {
                ImagePath = "~/images/" + functionKeyDetails.Image + ".gif";
            }
            else
            {
                ImagePath = "~/images/" + functionKeyDetails.DisabledImage + ".gif";
            }
            // The same keystroke text feeds the image alt, the span tooltip attribute and the
            // anchor tooltip, for example "Shift+Esc" for FunctionKeyAttn.
            ImageAttributes["alt"] = functionKeyDetails.KeyStroke;
            SpanAttributes["tooltip"] = functionKeyDetails.KeyStroke;
            AnchorAttributes.SetToolTip(functionKeyDetails.KeyStroke);

            // Set whether or not the key is enabled.
            SpanAttributes["unselectable"] = "on";

            // aidkey carries OutputKey's own ToString form, not the cast FunctionKey name; text
            // and title carry the field text and the keystroke label.
            Attributes.AppendDataAttribute("aidkey",field.OutputKey.ToString());
            Attributes.AppendDataAttribute("text", field.Text);
            Attributes.AppendDataAttribute("title", functionKeyDetails.KeyStroke);
        }
    }
}
