/*
 * Assembles the model for a whole session page from the session's outer-most and active screens.
 * The outer-most screen always becomes BaseForm. The active screen gets its own FormViewModel
 * unless it is the same object, in which case ActiveForm and BaseForm are one instance. Element
 * IDs, the session background colour and the status line are derived next. FunctionKeys is a
 * deferred query over the active screen's visible keys in ascending ZOrder, and it builds new
 * models on each enumeration. Scaling is applied last, to BaseForm only.
 */
namespace obderio.ViewModels.Session
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Web;
	using System.Web.UI;

	using obderio.Models.Session;
	using obderio.ViewModels.Session.Controls;
	using obderio.Web;
	using obderio.Web.Configuration;
	using obderio.Web.Extensions;

	using ixrinia.Fields;

	public class SessionViewModel : ViewModelBase
    {
        private const string MasterScreenString = "MasterScreen";
        private const string TopScreenString = "TopScreen";
        private const string BaseScreenString = "BaseScreen";

        private IHttpSession Session { get; set; }

        public FormViewModel BaseForm { get; private set; }

        public FormViewModel ActiveForm { get; private set; }

        public AttributeCollection ActiveFormAttributes
        {
            get
            {
                return ActiveForm.Attributes.GetFormDataAttributes();
            }
        }

        public IEnumerable<FunctionKeyViewModel> FunctionKeys { get; private set; }

        public StatusViewModel Status { get; private set; }

        public string Title
        {
            get
            {
                return Session.Title;
            }
        }

        public static SessionViewModel FromContext(HttpContextBase context, SessionModel session)
        {
            var settings = context.Session.HttpSettings();

            // Fails fast with InvalidOperationException when either the session model or the HTTP
            // settings are missing.
            if (session == null || settings == null)
            {
                throw new System.InvalidOperationException();
            }

            return new SessionViewModel(context.Request.Browser, settings, session);
        }

        public SessionViewModel(
            HttpBrowserCapabilitiesBase browserCapabilities,
            IHttpSettings settings,
            SessionModel session)
            : base(browserCapabilities)
        {
			Session = session.Session;

			var activeScreen = Session.ActiveScreen;
			var outerMostScreen = Session.OuterMostScreen;

            BaseForm = new FormViewModel(browserCapabilities, settings, outerMostScreen);

            // A popup is layered over the base: the base becomes MasterScreen or BaseScreen, and
            // the popup takes TopScreen. Otherwise the base itself is TopScreen unless it is a
            // master form.
            if (activeScreen.Popup)
            {
                BaseForm.ID = outerMostScreen.MasterForm ? MasterScreenString : BaseScreenString;
                ActiveForm = new FormViewModel(browserCapabilities, settings, activeScreen, outerMostScreen)
                               {
                                   ID = TopScreenString
                               };
            }
            else
            {
                BaseForm.ID = outerMostScreen.MasterForm ? MasterScreenString : TopScreenString;
                // Screens are compared by reference. A distinct non-popup active screen gets its
                // own model with no ID.
                if (!ReferenceEquals(outerMostScreen, activeScreen))
                {
                    ActiveForm = new FormViewModel(browserCapabilities, settings, activeScreen, outerMostScreen);
                }
                else
                {
                    ActiveForm = BaseForm;
                }
            }

            var sessionColor = Session?.BackColor;
            // The session colour fills in only where a screen has no BackColor of its own, and an
            // absent or transparent colour changes nothing. BaseForm is styled separately only
            // when it is a different object from ActiveForm, so the same instance is not styled
            // twice.
            if (sessionColor != null && !sessionColor.Equals(ixrinia.Utilities.LookColor.Transparent))
            {
                if (!ActiveForm.Screen.HasPropertyValue("BackColor"))
                {
                    ActiveForm.Attributes.AppendCssClass("look-background");
                    ActiveForm.Attributes.CssStyle["background-color"] = sessionColor.ToHtmlColorString();
                }

                if (!ActiveForm.Equals(BaseForm) && !BaseForm.Screen.HasPropertyValue("BackColor"))
                {
                    BaseForm.Attributes.AppendCssClass("look-background");
                    BaseForm.Attributes.CssStyle["background-color"] = sessionColor.ToHtmlColorString();
                }
            }

            // Takes screen's function keys and create the models for this view.
            FunctionKeys = activeScreen.FunctionKeys.Cast<IFunctionKeyField>()
                .Where(functionKey => functionKey.Visible)
                .OrderBy(functionKey => functionKey.ZOrder)
                .Select(functionKey => new FunctionKeyViewModel(browserCapabilities, settings, functionKey));

            Status = new StatusViewModel
                     {
                       Message = activeScreen.Message,
                       MessageColor = activeScreen.MessageColor.ToHtmlColorString(),
                       Transitional = activeScreen.Transitional
                     };

			// Only the outer-most form receives the scaling attribute. ActiveForm has it as well
			// only when both are the same instance.
			BaseForm.ApplyScaling();
        }
    }

    /// <summary>
    /// Plain data for the status line. MessageColor holds the colour already converted to an HTML
    /// string.
    /// </summary>
    public class StatusViewModel
    {
        public string MessageColor { get; set; }

        public string Message { get; set; }

        public bool Transitional { get; set; }
    }
}
