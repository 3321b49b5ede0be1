using System.Reflection;
using obderio.Web.Configuration;
using ixrinia.Repository;

namespace obderio.Web
{
    /// <summary>
    /// Defines objects that are shared by the sessions being managed on the local HTTP server.
    /// </summary>
    public interface ISharedSessionResources
    {
        /// <summary>
        /// Gets the runtime repository of the 4GL component libraries currently loaded to HttpApplicationState.
        /// </summary>
        SidRepository Repository { get;  }

        /// <summary>
        /// Gets the configuration settings loaded from ASP.NET Web.config.
        /// </summary>
        IHttpSettings Settings { get; }

        /// <summary>
        /// Gets the Web Services assembly that is being dynamically loaded/compiled on startup.
        /// </summary>
        Assembly WebServicesAssembly { get; }
    }
}
