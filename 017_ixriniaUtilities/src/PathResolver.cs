using System;
using System.IO;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Turns paths relative to <see cref="BasePath"/> into absolute paths and back.
    /// </summary>
    public class PathResolver
    {
        private string m_BasePath = string.Empty;

        public string BasePath
        {
            get => m_BasePath;
            set => m_BasePath = value ?? string.Empty;
        }

        /// <summary>
        /// A rooted path is returned as it is; any other path is taken relative to the base path.
        /// </summary>
        public string RelativeToAbsolute(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return BasePath;
            }

            if (Path.IsPathRooted(path) || Uri.TryCreate(path, UriKind.Absolute, out var uri) && !uri.IsFile)
            {
                return path;
            }

            return Path.GetFullPath(Path.Combine(BasePath, path));
        }

        /// <summary>
        /// A path inside the base path loses the base path ("C:\Data\a\b.ini" with base "C:\Data"
        /// gives "a\b.ini"); any other path is returned as it is.
        /// </summary>
        public string AbsoluteToRelative(string path)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(BasePath) || !Path.IsPathRooted(path))
            {
                return path;
            }

            var basePath = BasePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (path.Length > basePath.Length &&
                path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) &&
                (path[basePath.Length] == Path.DirectorySeparatorChar || path[basePath.Length] == Path.AltDirectorySeparatorChar))
            {
                return path.Substring(basePath.Length + 1);
            }

            return path;
        }
    }

    /// <summary>
    /// Resolves paths against the data folder (solutions, settings, repositories), by default
    /// "ixrinia" in the user's documents. A program may point it elsewhere at start-up.
    /// </summary>
    public static class DataPathResolver
    {
        public const string InstallPathValueName = "InstallPath";

        private static readonly PathResolver s_Resolver = new PathResolver
        {
            BasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ixrinia"),
        };

        public static string BasePath
        {
            get => s_Resolver.BasePath;
            set => s_Resolver.BasePath = value;
        }

        public static string RelativeToAbsolute(string path) => s_Resolver.RelativeToAbsolute(path);

        public static string AbsoluteToRelative(string path) => s_Resolver.AbsoluteToRelative(path);

        /// <summary>
        /// The folder the product was installed to, as the installer recorded it (value
        /// InstallPath of the product key, machine-wide first, then for the user).
        /// </summary>
        public static bool TryGetInstallAppPath(IRegistry registry, out string path)
        {
            path = null;
            foreach (var section in new[] { RegistrySection.LocalMachine, RegistrySection.User })
            {
                try
                {
                    if (registry.TryGetValue(section, RegistryKeys.RegistryPath, InstallPathValueName, RegistryType.String, out var value) &&
                        value is string text && !string.IsNullOrWhiteSpace(text))
                    {
                        path = text;
                        return true;
                    }
                }
                catch (Exception exception) when (exception is System.Security.SecurityException || exception is UnauthorizedAccessException || exception is IOException)
                {
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Resolves paths against the folder of the program's files.
    /// </summary>
    public static class AppPathResolver
    {
        private static readonly PathResolver s_Resolver = new PathResolver
        {
            BasePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
        };

        public static string BasePath
        {
            get => s_Resolver.BasePath;
            set => s_Resolver.BasePath = value;
        }

        public static string RelativeToAbsolute(string path) => s_Resolver.RelativeToAbsolute(path);

        public static string AbsoluteToRelative(string path) => s_Resolver.AbsoluteToRelative(path);
    }

    public static class PathResolverExtensions
    {
        /// <summary>
        /// The path resolved against the data folder (<see cref="DataPathResolver"/>).
        /// </summary>
        public static string RelativeToAbsolute(this string path) => DataPathResolver.RelativeToAbsolute(path);
    }
}
