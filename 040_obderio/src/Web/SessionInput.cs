namespace obderio.Web
{
    /// <summary>
    /// A class that represents the input from the user.
    /// </summary>
    public class SessionInput
    {
        #region Public Members

        /// <summary>
        /// Field that contains the action associated with the session input.
        /// </summary>
        public string Action;

        /// <summary>
        /// Field that contains the field identification number.
        /// </summary>
        public int FieldID;

        /// <summary>
        /// Field that contains the focus identification number.
        /// </summary>
        public int FocusID;

        #endregion
    }
}
