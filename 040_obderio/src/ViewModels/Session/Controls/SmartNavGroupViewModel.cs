/*
 * Builds the render data for one collapsible group of a navigation panel. It makes two attribute
 * collections, one for the group's header button and one for its content area, each built on first
 * use from the field's colors and style. IsActive swaps the header and "active" CSS classes on
 * both collections. The setter stores the new value before it touches them, so a collection first
 * built inside the setter already reflects the new state. Colors are fixed when a collection is
 * built, and later toggles change only classes.
 */
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using ixrinia.Fields;
using ixrinia.Utilities;
using System.Web;
using System.Web.UI;

namespace obderio.ViewModels.Session.Controls
{
    public class SmartNavGroupViewModel : FieldViewModelBase<ISmartNavGroupField>
    {
        #region Constants and Fields

        private const string HeaderStartColor = "#7EA6E1";

        private const string HeaderEndColor = "#C9DAF3";

        /// <summary>
        /// Parsed forms of the two default colors, compared with the computed start and end pair
        /// when the button attributes are built.
        /// </summary>
        private readonly LookColor HeaderStartColorDefault = new LookColor(HeaderStartColor);

        private readonly LookColor HeaderEndColorDefault = new LookColor(HeaderEndColor);

        private AttributeCollection m_GroupButtonAttributes;

        private AttributeCollection m_GroupAttributes;

        private bool m_IsActive;

        #endregion

        #region Properties

        public AttributeCollection GroupButtonAttributes
        {
            get
            {
                // Built once on first read and then cached; a read inside the IsActive setter is
                // one way creation can be triggered.
                return m_GroupButtonAttributes ?? (m_GroupButtonAttributes = CreateGroupButtonAttributes());
            }
        }

        public AttributeCollection GroupAttributes
        {
            get
            {
                return m_GroupAttributes ?? (m_GroupAttributes = CreateGroupAttributes());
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
                // Assigning the current value again does nothing, so repeated assignments never
                // append the classes twice.
                if (value != m_IsActive) 
                {
                    m_IsActive = value;
                    if (m_IsActive) 
                    {
                        // The header class is swapped between the normal and selected forms rather
                        // than appended.
                        GroupButtonAttributes.ReplaceCssClass("look-accordionheader", "look-accordionheaderselected");
                        GroupButtonAttributes.AppendCssClass("active");
                        GroupAttributes.AppendCssClass("active");
                    }
                    else
                    {
                        GroupButtonAttributes.ReplaceCssClass("look-accordionheaderselected", "look-accordionheader");
                        GroupButtonAttributes.RemoveCssClass("active");
                        GroupAttributes.RemoveCssClass("active");
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        public static SmartNavGroupViewModel FromContext(
            HttpContextBase httpContext,
            ISmartNavGroupField field)
        {
            return new SmartNavGroupViewModel(
                httpContext.Request.Browser,
                httpContext.Session.HttpSettings(),
                field);
        }

        /// <summary>
        /// Lightens each channel to give the gradient's end color. For channel 0, (255 - 0 - 2.75)
        /// / 2.375 is about 106.2, and 255 - 106.2 is about 148.8, which truncates to 148. For
        /// channel 255 the inner value is about -1.16, giving 256.16, which is capped to 255.
        /// Results therefore stay between 148 and 255, and the byte cast truncates rather than
        /// rounds.
        /// </summary>
        public static LookColor GetGradientColor(LookColor color)
        {
            // Result is 255 - (255 - c - 2.75) / 2.375 for each channel c, capped at 255.
            double red = (255 - color.R - 2.75) / 2.375;
            double green = (255 - color.G - 2.75) / 2.375;
            double blue = (255 - color.B - 2.75) / 2.375;

            return new LookColor(
                (byte)System.Math.Min(255.0, 255 - red),
                (byte)System.Math.Min(255.0, 255 - green),
                (byte)System.Math.Min(255.0, 255 - blue));
        }

        #endregion

        #region Constructors

        public SmartNavGroupViewModel(
            HttpBrowserCapabilitiesBase browserCapabilities,
            IHttpSettings httpSettings,
            ISmartNavGroupField field) : base(browserCapabilities, httpSettings, field)
        {
            // Only the tooltip goes on the base attributes; header and content styling live in the
            // two lazily built collections.
            Attributes.SetToolTip(Field.ToolTipText);
        }

        #endregion

        #region Methods

        private AttributeCollection CreateGroupAttributes()
        {
            var attributes = new AttributeCollection(new StateBag());
            attributes.AppendCssClass("group");

            // A transparent group gets a CSS class instead of an inline background color.
            if (Field.BackStyle == BackStyle.Transparent)
            {
                attributes.AppendCssClass("look-transparent");
            }
            else
            {
                attributes.CssStyle.ApplyBackgroundColor(Field);
            }

            return attributes;
        }

        private AttributeCollection CreateGroupButtonAttributes()
        {
            var attributes = new AttributeCollection(new StateBag());
            attributes.AppendCssClasses("look-accordionheader", "groupbutton");
            attributes.CssStyle[HtmlTextWriterStyle.Color] = Field.ButtonForeColor.ToHtmlColorString();

            // Read at build time. If the collection is first built while IsActive is true, the
            // selected color is used, and it is not recomputed on later toggles.
            var backColor = IsActive ? Field.ButtonSelectedColor : Field.ButtonBackColor;
            var endColor = GetGradientColor(backColor);

            // The inline gradient is written only when the background or its computed end differs
            // from the defaults, as LookColor.Equals judges. When both match, no inline background
            // is emitted.
            if (!HeaderStartColorDefault.Equals(backColor) || !HeaderEndColorDefault.Equals(endColor))
            {
                attributes.SetBackgroundVerticalGradient(
                    backColor,
                    endColor);
            }

            return attributes;
        }
        #endregion
    }

}
