namespace ixrinia.OpenAccess
{
    /// <summary>
    /// Values follow declaration order from 0, so None is the default and inserting a member
    /// renumbers every member after it.
    /// </summary>
    public enum IndicatorActions
    {
        /// <summary>
        /// No associated action
        /// </summary>
        None,
        /// <summary>
        /// Set the indicator off (_IOF)
        /// </summary>
        SetOff,
        /// <summary>
        /// Set the indicator on when this field was changed by the user
        /// </summary>
        SetOnFieldChange,
        /// <summary>
        /// Set the indicator on when the record containing this field has been changed by the user
        /// </summary>
        SetOnRecordChange,
        /// <summary>
        /// Set the indicator on when, and only when, a key with Indicator=1 has been pressed
        /// </summary>
        SetOnValidKey
    };
}
