using System;

namespace ixrinia.SmartFrame
{
    /// <summary>
    /// Focus Changed event args. These args are passed when focus is moved within a web page or between web pages.
    /// </summary>
    public class FocusChangedArgs : EventArgs
    {
        /// <summary>
        /// Constructor for FocusChangedArgs.
        /// </summary>
        /// <param name="id">Id of the client being given focus.</param>
        /// <param name="direction">The direction of focus. Can be <c>next</c> or <c>previous</c></param>
        /// <remarks>Direction is only used when giving focus to smart frame. Otherwise it can be (and often is) an empty string.</remarks>
        public FocusChangedArgs(string id, string direction = "")
        {
            Id = id;
            // Defaults to an empty string rather than null, so handlers can compare the direction
            // without a null check.
            Direction = direction;
        }

        /// <summary>
        /// Id of the client being given focus.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The direction of focus. Can be <c>next</c>, <c>previous</c> or empty string.
        /// </summary>
        /// <remarks>
        /// Direction is only used when giving focus to smart frame. Otherwise it can be (and often is) an empty string.
        /// </remarks>
        public string Direction { get; }
    }
}
