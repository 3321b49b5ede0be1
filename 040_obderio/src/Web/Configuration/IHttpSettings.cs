using ixrinia.Configuration;
using ixrinia.Utilities;

namespace obderio.Web.Configuration
{
    /// <summary>
    /// Defines settings available in the AppSettings section of the web.config file.
    /// </summary>
    public interface IHttpSettings : ISettings, ICommonUserConfiguration
    {
        /// <summary>
        /// Name of the active skin. RedirectionDelay below is read in seconds when the Refresh
        /// header is built for transitional screens.
        /// </summary>
        string ActiveSkin { get; set; }

        /// <summary>
        /// Gets or sets the list of admin users.
        /// </summary>
        string[] AdminsList { get; set; }

        /// <summary>
        /// Gets or sets the default name of the default ODBC connection.
        /// </summary>
        string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the number of seconds to delay JavaScript redirection to allow for
        /// script processing on the client.
        /// </summary>
        int RedirectionDelay { get; set; }

        /// <summary>
        /// Gets or sets the name of the macro to run to set the state of the session when it is started.
        /// </summary>
        string StartupMacro { get; set; }

        /// <summary>
        /// Gets or sets the primary use of the home page.
        /// </summary>
        string StartupOption { get; set; }

        /// <summary>
        /// Gets or sets the value of the showImages setting.
        /// </summary>
        string ShowImages { get; set; }

        /// <summary>
        /// Gets or sets the value of the showFunctionKey setting.
        /// </summary>
        string ShowFunctionkey { get; set; }

        /// <summary>
        /// Gets or sets the amount of time to wait in milliseconds for the expected next screen to display before continuing.
        /// </summary>
        int WaitForScreenDelay { get; set; }

        /// <summary>
        /// Gets or sets the value of the 'WebServicesNamespace' setting.
        /// </summary>
        string WebServicesNamespace { get; set; }
    }
}
