using System;
using System.Reflection;
using ixrinia.Actions;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.Utilities;
using obderio.Web.Configuration;

namespace obderio.Web
{
    /// <summary>
    /// The repository of a solution, opened once and shared by the sessions that use its settings.
    /// </summary>
    public class SharedSessionResources : ISharedSessionResources, IDisposable
    {
        public SharedSessionResources(IHttpSettings settings)
        {
            Settings = settings;
            Repository = new SidRepository(CreateActionManager(), NullDispatcher.Instance, null);
            if (!string.IsNullOrEmpty(settings.General.RepositoryShared))
            {
                Repository.SharedFileName = settings.General.RepositoryShared;
            }

            if (!string.IsNullOrEmpty(settings.General.RepositoryUser))
            {
                Repository.LocalFileName = settings.General.RepositoryUser;
            }
        }

        /// <summary>
        /// The macro actions: the runtime's own and those of ixrinia.Actions (which the desktop
        /// programs register through its ActionsModule).
        /// </summary>
        private static ActionManager CreateActionManager()
        {
            var actionManager = new ActionManager();
            actionManager.RegisterActionsInAssembly(typeof(ActionsModule).Assembly);
            return actionManager;
        }

        public SidRepository Repository { get; }

        public IHttpSettings Settings { get; }

        /// <summary>
        /// Gets the assembly of compiled web services; none is compiled by this application.
        /// </summary>
        public Assembly WebServicesAssembly => null;

        public void Dispose()
        {
            Repository.Dispose();
        }
    }
}
