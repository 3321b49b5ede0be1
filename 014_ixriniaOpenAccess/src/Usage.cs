namespace ixrinia.OpenAccess
{
    /// <summary>
    /// Specifies the usage/purpose of individual function key - used in key processing in screen controller
    /// </summary>
    public enum Usage
    {
		/// <summary>
		/// Default value; should be avoided.
		/// </summary>
		Unknown	= 0,
        /// <summary>
        /// The key should be handled by the coded-in screen logic
        /// </summary>
        Hidden,
        /// <summary>
        /// The data on a subfile card record is ready to be sent to the host.
        /// It looks like "Input" means that the key press should _always_ result in an Enter
        /// keypress being sent to the host, like, for example, PF2 in the WRKSHTWRKF display.
        /// </summary>
        Input,
        /// <summary>
        /// The key should request new or changed data in an open subfile area from the host
        /// </summary>
        Output,
        /// <summary>
        /// The key should request new or changed data in an open subfile area and send data changed by the user to the host
        /// </summary>
        Both,
        /// <summary>
        /// 'Program' keys are those which perform some operation specific to the underlying application.
        /// </summary>
        Program,
        /// <summary>
        /// The key is used when the screen is displaying a message: Examples: Enter or pressing PF3 key when a F3=Exit message
        /// is being displayed on the current screen.
        /// </summary>
        Message,
        // Name ixrinia.ApplicationContext (019) uses: a visible field the user can change (I/O, not DSPATR(PR)).
        [System.ComponentModel.Browsable(false)] Enabled = Both
    }
}
