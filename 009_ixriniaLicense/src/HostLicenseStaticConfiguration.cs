using System.Diagnostics;
using ixrinia.Utilities;

namespace ixrinia.License
{
    /// <summary>
    /// The <see cref="HostLicenseStaticConfiguration"/>
    /// needs to be static because it is used in the
    /// Constructors of both the <see cref="HostLicenseManager"/>
    /// and the <see cref="HostLicenseProxy"/>.
    /// </summary>
    public static class HostLicenseStaticConfiguration
    {
        /// <summary>
        /// All four base names are suffixed the same way by BuildIdentifier, so a manager and its
        /// proxies meet only when both resolve the same postfix.
        /// </summary>
        private const string MutexName = @"newlook/Mutex/License";
        private const string ShareName = @"newlook/SharedLicense";
        private const string EventName = @"newlook/Event/HostLicenseManager";
        private const string WindowName = @"newlookHostLicenseManager";

        private const string ArgName = "--hostlicpostfix=";

        /// <summary>
        /// Built an identifier used for ipc and shared memory used by the <see cref="IHostLicenseManager"/> and <see cref="IHostLicense"/>
        /// </summary>
        /// <param name="name"></param>
        /// <param name="postFix"></param>
        /// <returns></returns>
        private static string BuildIdentifier(string name, string postFix)
        {
            // With no postfix or the feature off, the bare name is used, so every process shares
            // one manager, one mutex and one shared memory block.
            if (string.IsNullOrEmpty(postFix)
                || !Features.UniqueHostLicenseManager.IsEnabled)
                return name;

            // Example: name "newlookHostLicenseManager" with postfix "4242" gives
            // "newlookHostLicenseManager-4242".
            return $"{name}-{postFix}";
        }

        /// <summary>
        /// Gets the postfix from the <paramref name="args"/>.
        /// </summary>
        /// <remarks>
        /// If not found the host <see cref="Process"/> id is used.
        /// </remarks>
        /// <param name="args"></param>
        /// <returns></returns>
        private static string GetPostFixFromArgs(string[] args)
        {
            // The process id is the default, so a process started without the argument gets names
            // of its own.
            string postfix = Process.GetCurrentProcess().Id.ToString();
            // Only the first matching argument counts; "--hostlicpostfix=" with nothing after it
            // yields an empty postfix, which BuildIdentifier treats as no suffix.
            int index = args.FindIndex(item => item.StartsWith(ArgName, System.StringComparison.Ordinal));
            if (index != -1)
                postfix = args[index].Substring(ArgName.Length);

            return postfix;
        }

        /// <summary>
        /// Gets the HostLicense command line argument
        /// </summary>
        public static string CommandLineArg
        {
            // Pass this to a child process so that it resolves the same postfix as this one.
            get
            {
                // With the feature off, only the postfix is passed and the child's BuildIdentifier
                // still drops it unless the child enables the feature itself.
                if (!Features.UniqueHostLicenseManager.IsEnabled)
                    return $"{ArgName}{HostLicenseManagerPostFix}";

                // The feature switch is passed as well so the child builds the same suffixed
                // names.
                return
                    $"--features=UniqueHostLicenseManager --hostlicpostfix={HostLicenseManagerPostFix}";
            }
        }

        /// <summary>
        /// The HostLicense event name.
        /// </summary>
        public static string HostlicenseEventName => BuildIdentifier(EventName, HostLicenseManagerPostFix);

        /// <summary>
        /// The HostLicense mutex name.
        /// </summary>
        public static string HostLicenseMutextName => BuildIdentifier(MutexName, HostLicenseManagerPostFix);

        /// <summary>
        /// The HostLicense shared memory name.
        /// </summary>
        public static string HostLicenseShareName => BuildIdentifier(ShareName, HostLicenseManagerPostFix);

        /// <summary>
        /// The HostLicense window class name.
        /// </summary>
        public static string HostLicenseWindowClassName => BuildIdentifier(WindowName, HostLicenseManagerPostFix);
        
        /// <summary>
        /// Gets the HostLicensePostFix calculated by inspecting the current 
        /// comand line arguments.
        /// </summary>
        private static string HostLicenseManagerPostFix { get; } = GetPostFixFromArgs(System.Environment.GetCommandLineArgs());
    }
}
