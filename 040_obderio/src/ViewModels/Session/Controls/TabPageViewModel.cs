/*
 * Builds the render data for one tab page and its tab button. The button's size is measured from
 * the caption through the parent's layout, padded, raised to minimums and handed to a
 * TabButtonViewModel built for the same field. The page itself gets the "tabpage" class,
 * foreground, border and background styling, and its picture settings as data attributes. A
 * separate attribute collection carries the picture's color and opacity. The caption is exposed
 * only as HTML, and reading Text throws.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using obderio.Web.Helpers;
using ixrinia.Fields;

namespace obderio.ViewModels.Session.Controls
{
    public class TabPageViewModel : FieldViewModelBase<ITabPageField>
    {
        /// <summary>
        /// Lower bounds for the button size; the padding values are added to the measured caption
        /// before these bounds apply.
        /// </summary>
        public const int MinTabWidth = 38;

        public const int MinTabHeight = 21;

        public const int TabPaddingWidth = 15;

        public const int TabPaddingHeight = 6;

        private bool m_IsActive;

        public override HtmlString HtmlText
        {
            get
            {
                // The caption goes through HtmlStringHelper and is wrapped as an HtmlString, so it
                // is not encoded again on output.
                return new HtmlString(HtmlStringHelper.BuildHtmlString(Field.Caption));
            }
        }

        public int Index
        {
            get
            {
                return Field.Index;
            }
        }

        public int NodeIndex
        {
            get
            {
                // Returns the field's ID, not its Index.
                return Field.ID;
            }
        }

        public override bool RawText
        {
            get
            { 
                return true; 
            }
        }

        public int TabButtonWidth { get; private set; }

        public int TabButtonHeight { get; private set; }

        public override string Text
        {
            get
            {
                // Any caller that reads Text fails at once; views must read HtmlText.
                throw new InvalidOperationException("Use the 'HtmlText' property.");
            }
        }

        public bool IsActive
        {
            get
            {
                return m_IsActive;
            }
            set
            {
                // Classes change only on a real change; since the flag starts false, assigning
                // false in the constructor adds nothing.
                if (value != m_IsActive)
                {
                    m_IsActive = value;
                    if (m_IsActive)
                    {
                        Attributes.AppendCssClass("active");
                    }
                    else
                    {
                        Attributes.RemoveCssClass("active");
                    }
                }
            }
        }

        public AttributeCollection ImageAttributes { get; private set; }

        public TabButtonViewModel TabButton { get; private set; }

        public TabPageViewModel(
            HttpBrowserCapabilitiesBase browserCapabilities,
            IHttpSettings httpSettings,
            ITabPageField field,
            bool isActive) : base(browserCapabilities, httpSettings, field)
        {
            // The parent's layout must be an IClassicFieldLayout or the cast throws. Example: a
            // caption measured at 20 by 12 pixels gives 35 by 18, which the minimums raise to 38
            // by 21; one at 60 by 14 gives 75 by 21.
            TabButtonWidth = ((ixrinia.Fields.Interfaces.IClassicFieldLayout)field.Parent.Layout).CalculateTextSize(Field.Caption).Width + TabPaddingWidth;
            TabButtonHeight = ((ixrinia.Fields.Interfaces.IClassicFieldLayout)field.Parent.Layout).CalculateTextSize(Field.Caption).Height + TabPaddingHeight;

            TabButtonWidth = Math.Max(TabButtonWidth, MinTabWidth);
            TabButtonHeight = Math.Max(TabButtonHeight, MinTabHeight);

            IsActive = isActive;

            TabButton = new TabButtonViewModel(browserCapabilities, httpSettings, field, isActive)
            {
                Width = TabButtonWidth,
                Height = TabButtonHeight
            };

            Attributes.AppendCssClass("tabpage");

            Attributes.CssStyle.ApplyForegroundColor(Field);
            Attributes.CssStyle.SetBorder(Field);
            // A missing back color falls back to a new default LookColor instead of being skipped.
            Attributes.CssStyle[HtmlTextWriterStyle.BackgroundColor] = (Field.BackColor ?? new ixrinia.Utilities.LookColor()).ToHtmlColorString();
            // Enum settings are sent as their integer values, with ',' passed as the separator for
            // appending.
            Attributes.AppendDataAttribute("picture-size", ((int)Field.PictureSize).ToString(), ',');
            Attributes.AppendDataAttribute("picture-opacity", Field.PictureOpacity.ToString(), ',');
            Attributes.AppendDataAttribute("picture-alignment", ((int)Field.PictureAlignment).ToString(), ',');
            Attributes.AppendDataAttribute("picture-tile", ((int)Field.PictureTile).ToString(), ',');

            ImageAttributes = new AttributeCollection(new StateBag());
            // Browser capabilities are passed so the color and opacity styles can depend on the
            // requesting browser.
            ImageAttributes.CssStyle.SetPictureColor(browserCapabilities, Field.PictureColor);
            ImageAttributes.CssStyle.SetPictureOpacity(browserCapabilities, Field.PictureOpacity);


            // Click and mouse events are hooked whether or not the page is enabled.
            SetClickEvents(Attributes);
            SetMouseEvents(Attributes);
        }
    }
}
