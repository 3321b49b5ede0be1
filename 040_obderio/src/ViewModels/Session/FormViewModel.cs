/*
 * Builds the attribute set for one screen's outer element: CSS classes, padding, size, background
 * colour and picture, border and z-index, plus optional page-up and page-down markers. The
 * constructor does all of this once, in order, from the IScreen it receives. If no screen is
 * given, it returns before touching any attribute. BaseScreen is used only to choose Level, which
 * in turn lowers the z-index. Scaling is kept out of the constructor and is added by ApplyScaling
 * when the caller asks for it.
 */
namespace obderio.ViewModels.Session
{
	using System.Diagnostics;
	using System.Drawing;
	using System.Globalization;
	using System.Web;
	using System.Web.UI;

	using obderio.Web.Configuration;
	using obderio.Web.Extensions;

	using ixrinia.Configuration;
	using ixrinia.Fields;

	public class FormViewModel : ViewModelBase
    {
        public const int PopupBorderWidth = 5;
        public const int PageUpDownSize = 15;
        public const int BaseZIndex = 999;
        public const int PopupZIndex = 2999;
        public static readonly string REDIRECT_NODE_NAME = "/Redirect";
        public static readonly string ROOT_FORM_NODE_NAME = "/Form";
        public static readonly string CHILD_FORM_NODE_NAME = "Form";

        public IScreen Screen { get; private set; }

        public IScreen BaseScreen { get; private set; }

        public IHttpSettings Settings { get; private set; }

	    public int FocusFieldID
	    {
		    get
		    {
                // -1 signals that the screen has no active control.
                if (Screen.ActiveControl == null)
                    return -1;

				return Screen.ActiveControl.ID;
	        }
	    }

        /// <summary>
        /// Master screens get 3 and popups get 0. Screens whose BaseScreen is null or a different
        /// object also get 0, and only a screen passed as its own base gets 1. The value is
        /// subtracted from the z-index base.
        /// </summary>
        public int Level
        {
            get
            {
                if (Screen.MasterForm)
                {
                    return 3;
                }
                else if (Screen.Popup)
                {
                    return 0;
                }
                else if (BaseScreen != Screen)
                {
                    return 0;
                }

                return 1;
            }
        }

        public AttributeCollection BackgroundImageAttributes { get; private set; }

        public string BackgroundImage { get; private set; }

        public AttributeCollection PageUpAttributes { get; private set; }

        public AttributeCollection PageDownAttributes { get; private set; }

        public bool Popup
        {
            get
            {
                return Screen.Popup;
            }
        }

        public static FormViewModel FromContext(HttpContextBase httpContext, IScreen screen, IScreen baseScreen = null)
        {
            return new FormViewModel(httpContext.Request.Browser, httpContext.Session.HttpSettings(), screen, baseScreen);
        }

        public FormViewModel(
            HttpBrowserCapabilitiesBase browserCapabilities,
            IHttpSettings httpSettings,
            IScreen screen,
            IScreen baseScreen = null)
            : base(browserCapabilities)
        {
            Settings = httpSettings;
            Screen = screen;
            BaseScreen = baseScreen;

			// Without a screen, the model keeps only its settings and an empty attribute
			// collection.
			if (Screen == null)
			{
				return;
			}

			var size = CalculatePanelSize();

			{
				var padding = Screen.ScreenLayout.Padding;

				// CSS shorthand order is top, right, bottom, left, so padding 1, 2, 3, 4 gives
				// "1px 2px 3px 4px".
				Attributes.CssStyle[HtmlTextWriterStyle.Padding] = $"{padding.Top}px {padding.Right}px {padding.Bottom}px {padding.Left}px";
			}

			Attributes.AppendCssClass("look-screen");
            Attributes.AppendCssClass(Screen.Popup ? "look-background look-popupscreen look-popup" : "look-scaled");
            Attributes.AppendCssClass(Screen.CssClass);

            Attributes.SetFormAttributes(Screen);

            CalculatePanelSize();

            // An explicit screen BackColor adds the background class and colour. SessionViewModel
            // makes the same check when it decides whether to apply the session colour.
            if (Screen.HasPropertyValue("BackColor"))
            {
                Attributes.AppendCssClass("look-background");
                Attributes.CssStyle["background-color"] = Screen.BackColor.ToHtmlColorString();
            }

            GenerateBackgroundPicture();

            if (Screen.Popup)
            {
                Attributes.CssStyle["border-width"] = $"{PopupBorderWidth}px";
            }

            Attributes.CssStyle["width"] = $"{size.Width}px";
            Attributes.CssStyle["height"] = $"{size.Height}px";
            // Normal screens sit at 999 minus Level and popups at 2999 minus Level, so any popup
            // is above any non-popup form. A master form gets 996, a plain base form 999 or 998,
            // and a non-master popup 2999.
            Attributes.CssStyle["z-index"] = (BaseZIndex - Level).ToString();
            if (Screen.Popup)
            {
                Attributes.CssStyle["z-index"] = (PopupZIndex - Level).ToString();
            }

            CreatePageUpDown(size);
        }

	    /// <summary>
	    /// Writes the scale factor only when it differs from 100 percent and the browser supports
	    /// CSS transforms, so 125 gives "1.25". The invariant culture keeps a dot as the separator
	    /// whatever the server culture is.
	    /// </summary>
	    public void ApplyScaling()
	    {
		    if (Settings.Display.ScalingPercentage != 100 && BrowserCapabilities.SupportsCssTransform())
		    {
				double factor = Settings.Display.ScalingPercentage / 100.0;

			    Attributes["data-screen-scaling"] = factor.ToString(CultureInfo.InvariantCulture);
		    }
	    }

	    /// <summary>
	    /// Popups get 10 pixels added to each dimension, so a 400 by 300 popup yields 410 by 310.
	    /// The asserts require a positive width and height.
	    /// </summary>
	    private Size CalculatePanelSize()
        {
            var width = Screen.Width;
            var height = Screen.Height;

        	Trace.Assert(width > 0);
        	Trace.Assert(height > 0);

			if (Screen.Popup)
            {
                width += 10;
                height += 10;
            }

            Trace.Assert(width > 0);
            Trace.Assert(height > 0);
            return new Size(width, height);
        }

        private void GenerateBackgroundPicture()
        {
            // Without a picture, BackgroundImage and BackgroundImageAttributes stay null.
            if (string.IsNullOrEmpty(Screen.Picture))
            {
                return;
            }

            BackgroundImage = Screen.Picture;
            BackgroundImageAttributes = new AttributeCollection(new StateBag());

			BackgroundImageAttributes.CssStyle.SetPictureOpacity(BrowserCapabilities, Screen.PictureOpacity);
			BackgroundImageAttributes.CssStyle.SetPictureColor(BrowserCapabilities, Screen.PictureColor);
        }

        /// <summary>
        /// Both marker attribute sets are created when either scroll direction exists. The
        /// unavailable direction is marked disabled but is still positioned, and with neither
        /// direction both sets stay null. Positions subtract the marker size and twice the popup
        /// border, so a 410-wide popup puts both markers at left 385px, and a 310-high one puts
        /// page down at top 285px.
        /// </summary>
        private void CreatePageUpDown(Size size)
        {
            var border = 0;
            if (Screen.Popup)
            {
                border = PopupBorderWidth;
            }

            if (Screen.HasScrollUp || Screen.HasScrollDown)
            {
                PageUpAttributes = new AttributeCollection(new StateBag());
                PageDownAttributes = new AttributeCollection(new StateBag());

                // Page up
                if (Screen.HasScrollUp == false)
                {
                    PageUpAttributes.Disabled();
                }

                PageUpAttributes.AppendCssClass("look-pageup");
                PageUpAttributes.CssStyle["left"] = $"{size.Width - PageUpDownSize - border * 2}px";
                PageUpAttributes.CssStyle["top"] = "0px";

                // Page down
                if (Screen.HasScrollDown == false)
                {
                    PageDownAttributes.Disabled();
                }

                PageDownAttributes.AppendCssClass("look-pagedown");
                PageDownAttributes.CssStyle["left"] = $"{size.Width - PageUpDownSize - border * 2}px";
                PageDownAttributes.CssStyle["top"] = $"{size.Height - PageUpDownSize - border * 2}px";
            }
        }
    }
}
