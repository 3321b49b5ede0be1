using System;
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.Recognition;
using ixrinia.Utilities;
using obderio.Models.Session;
using IHttpConfigurationProvider = obderio.Web.Configuration.IConfigurationProvider;

namespace obderio.Web
{
    /// <summary>
    /// Defines the content, operations and events of a user session that
    /// is maintained on the local HTTP server.
    /// </summary>
    public interface IHttpSession : IDisposed
    {
        /// <summary>
        /// Gets the obdeRio session ID.
        /// </summary>
        string SessionID { get; }

        /// <summary>
        /// Gets the type of client browsing the site.
        /// </summary>
        ClientType ClientType { get; }

        /// <summary>
        /// Title of the session.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets the top of the outer screen stack for the session.
        /// </summary>
        IScreen MasterScreen { get; }

        /// <summary>
        /// Gets the active screen in the session.
        /// </summary>
        IScreen ActiveScreen { get; }

        /// <summary>
        /// Gets the last screen on the top screen layer stack for the session.
        /// </summary>
        IScreen TopScreen { get; }

        /// <summary>
        /// Gets the nested Base Display.
        /// </summary>
        IScreen BaseScreen { get; }

        /// <summary>
        /// Gets the last screen pushed onto the outer screen layer stack for the session.
        /// </summary>
        IScreen OuterMostScreen { get; }

        /// <summary>
        /// Gets the background color of the session.
        /// </summary>
        LookColor BackColor { get; }

        /// <summary>
        /// Tag for the source of the <see cref="SessionState"/> HTTP-Request: either MVC or ASPX (WebAPI).
        /// </summary>
        RequestClient StateRequestClient { get; set; }

        /// <summary>
        /// Gets the shared session resources for the session.
        /// </summary>
        ISharedSessionResources Resources { get; }

        /// <summary>
        /// Gets whether the session is open with the required licensing model.
        /// </summary>
        bool IsLicenseSessionCountConsumer { get; }

        /// <summary>
        /// The pending input. SessionController sets InputAction on it and passes it to
        /// ProcessInput.
        /// </summary>
        ActionConversionResult Action { get; set; }

        /// <summary>
        /// Set by SessionController when input processing throws, instead of the exception
        /// propagating.
        /// </summary>
        Exception LastPostBackException { get; set; }

        /// <summary>
        /// Gets a blank <see cref="Screen"/>.
        /// </summary>
        /// <returns>The blank screen.</returns>
        Screen BlankScreen();

        /// <summary>
        /// Synchronizes the session's current display state so that any Web Service request can access it.
        /// </summary>
        void SyncDisplayState();

        /// <summary>
        /// Process input based on key and input visibility parameters.
        /// </summary>
        /// <param name="action">Converted value for the entered key.</param>
        void ProcessInput(ActionConversionResult action);

        /// <summary>
        /// Checks whether the session needs to be redirected.
        /// </summary>
        /// <param name="redirectionUrl">Redirection URL.</param>
        bool CheckForRedirection(out string redirectionUrl);

        /// <summary>
        /// Runtime environment of the session.
        /// </summary>
        IApplicationRuntimeEnvironment RuntimeEnvironment { get; }
    }
}
