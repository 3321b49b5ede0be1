using System.Web.Mvc;
using obderio.Web;

namespace obderio.Models.Session
{
    /// <summary>
    /// The model of the session page and of its post back: the session, the action the user took,
    /// the input it applies to and the input that has the focus. The field values themselves are
    /// bound onto the screens' fields by SessionModelBinder.
    /// </summary>
    [Bind(Exclude = nameof(Session) + "," + nameof(ActionResult))]
    public class SessionModel
    {
        public SessionModel(IHttpSession session)
        {
            Session = session;
        }

        public IHttpSession Session { get; }

        /// <summary>
        /// Gets or sets the action: a key in braces such as "{Enter}", or an event in parentheses
        /// such as "(OnClick)".
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets the input the action applies to.
        /// </summary>
        public InputIdentifier ActiveInput { get; set; }

        /// <summary>
        /// Gets or sets the input that has the focus.
        /// </summary>
        public InputIdentifier FocusedInput { get; set; }

        /// <summary>
        /// Gets or sets the screen the page was posted from.
        /// </summary>
        public ScreenType Screen { get; set; } = ScreenType.TopScreen;

        public string OldOptionValue { get; set; }

        public string LastOption { get; set; }

        /// <summary>
        /// Gets the posted input converted for the session.
        /// </summary>
        public ActionConversionResult ActionResult
        {
            get
            {
                var result = new ActionConversionResult
                {
                    InputAction = Action,
                    InputScreen = ToInputScreen(ActiveInput?.Screen ?? Screen),
                    FocusScreen = ToInputScreen(FocusedInput?.Screen ?? Screen),
                    OldOptionValue = OldOptionValue,
                    LastOption = LastOption,
                };

                if (ActiveInput != null)
                {
                    result.InputFieldID = ActiveInput.ID;
                    result.InputRow = ActiveInput.Row;
                    result.InputColumn = ActiveInput.Column;
                }

                if (FocusedInput != null)
                {
                    result.InputFocusID = FocusedInput.ID;
                    result.InputFocusRow = FocusedInput.Row;
                    result.InputFocusColumn = FocusedInput.Column;
                }

                return result;
            }
        }

        /// <summary>
        /// The top screen is the active screen; the base screen under a popup is neither, so the
        /// session looks the field up on the active screen and then on the master screen.
        /// </summary>
        private static InputScreenType ToInputScreen(ScreenType screenType)
        {
            switch (screenType)
            {
                case ScreenType.TopScreen:
                    return InputScreenType.ActiveScreen;
                case ScreenType.MasterScreen:
                    return InputScreenType.MasterScreen;
                default:
                    return InputScreenType.Unknown;
            }
        }
    }
}
