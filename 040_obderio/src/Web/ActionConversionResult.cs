namespace obderio.Web
{
    /// <summary>
    /// The input of one post back converted for the session: the action to perform (a key such as
    /// "{Enter}" or an event such as "(OnClick)"), the field and screen it applies to, and the field,
    /// grid row and column that have the focus. -1 means "not given".
    /// </summary>
    public class ActionConversionResult
    {
        public ActionConversionResult()
        {
            InputFieldID = -1;
            InputFocusID = -1;
            InputRow = -1;
            InputColumn = -1;
            InputFocusRow = -1;
            InputFocusColumn = -1;
        }

        /// <summary>
        /// Gets or sets the action: a key in braces, an event in parentheses.
        /// </summary>
        public string InputAction { get; set; }

        public InputScreenType InputScreen { get; set; }

        public int InputFieldID { get; set; }

        public int InputRow { get; set; }

        public int InputColumn { get; set; }

        public InputScreenType FocusScreen { get; set; }

        public int InputFocusID { get; set; }

        public int InputFocusRow { get; set; }

        public int InputFocusColumn { get; set; }

        /// <summary>
        /// Gets or sets the value before the change (the page number of a paging action, the old
        /// text of a tree selection).
        /// </summary>
        public string OldOptionValue { get; set; }

        /// <summary>
        /// Gets or sets the option last chosen (the new text of a tree selection).
        /// </summary>
        public string LastOption { get; set; }
    }
}
