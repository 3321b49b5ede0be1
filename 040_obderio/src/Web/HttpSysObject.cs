using ixrinia.ApplicationContext;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;

namespace obderio.Web
{
    /// <summary>
    /// Application system object for Http.Sys web host.
    /// </summary>
    ///
    /// <seealso cref="SystemObject"/>
    public class HttpSysObject : SystemObject
    {
        #region Class protected methods and properties

        /// <summary>
        /// Construct an instance of the Http.Sys system object.
        /// </summary>
        ///
        /// <param name="displayManager">
        /// The display manager associated with this object.
        /// </param>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <param name="runtimeEnvironment">
        /// The runtime environment.
        /// </param>
        /// <param name="eventQueue">
        /// The event queue.
        /// </param>
        /// <param name="keyQueue">
        /// The key queue associated with the display manager.
        /// </param>
        public HttpSysObject(IDisplayManager displayManager, IRepository repository, IRuntimeEnvironment runtimeEnvironment, IEventQueue eventQueue, IKeyQueue keyQueue) : base(displayManager, repository, runtimeEnvironment, eventQueue, keyQueue)
        {
        }

        /// <summary>
        /// Method that requests that a hyperlink be opened to the hosting interface.
        /// </summary>
        ///
        /// <param name="sUrl">
        /// The hyperlink target.
        /// </param>
        /// <param name="sBookmark">
        /// The destination bookmark.
        /// </param>
        public override void OpenHyperlink(string sUrl, string sBookmark = "")
        {
            // No browser is opened on the server. The URL is only stored, and the bookmark is
            // ignored.
            RedirectionUrl = sUrl;
        }

        /// <summary>
        /// Method that plays the specified sound.
        /// </summary>
        ///
        /// <param name="iSound">
        /// Enum value that specifies the sound to be played.
        /// </param>
        /// <param name="sFilename">
        /// Filename for embedded sound.
        /// </param>
        /// <param name="bWait">
        /// If true, wait for the sound to finnish before returning control to the program.
        /// </param>
        public override void PlaySound(int iSound, string sFilename, bool bWait)
        {
            // Unable to play sound on Http.sys context request.
        }

        /// <summary>
        /// Property to retrieve and set the redirection URL for redirecting to an external URL.
        /// </summary>
        public string RedirectionUrl { get; set; }

        #endregion
    }
}
