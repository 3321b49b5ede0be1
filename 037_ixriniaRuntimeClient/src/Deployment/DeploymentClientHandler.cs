/*
 * Handles installer lifecycle events for the deployed client. Start reads deployment.config from
 * the install folder, swaps in the host license, then acts on the SquirrelState parsed from the
 * command line. Install and update events remove the desktop shortcuts listed by the previous
 * versioned app folder, create the ones in the current configuration, record the uninstall icon in
 * the registry and shut the WPF application down; uninstall removes the current shortcuts. A
 * normal start copies files named in an overwrite list from the previous version folder and may
 * check for updates. The previous folder is the sibling "app-x.y.z" directory with the highest
 * version below the current one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using ixrinia.License;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.IO;
using ixrinia.Utilities.Logging;

namespace ixrinia.RuntimeClient.Deployment
{
   using Version = System.Version;

   public partial class DeploymentClientHandler
   {
      private CommandLineParameters CommandLineParameters { get; }
      /// <summary>
      /// Derived from InstallFolder on every read, so setting InstallFolder also moves where the
      /// configuration is looked for.
      /// </summary>
      public string DeploymentConfigurationFilePath => Path.Combine(InstallFolder, "deployment.config");
      private ILicenseProvider LicenseProvider { get; }
      private IFileSystem FileSystem { get; }
      private ILogger Logger { get; }
      private IDeploymentClientUpdater DeploymentClientUpdater { get; }
      public string InstallFolder { get; set; } = AppPathResolver.BasePath;
      /// <summary>
      /// Plain-text list of relative file paths, one per line, read from the folder passed to
      /// ApplyOverwriteList.
      /// </summary>
      public const string OverwriteFileName = "deploymentoverwritelist.txt";

      /// <summary>
      /// Uses the real file system; the other constructor lets a different IFileSystem be supplied.
      /// </summary>
      public DeploymentClientHandler(CommandLineParameters commandLineParameters, ILicenseProvider licenseProvider, ILoggerFactory loggerFactory, IDeploymentClientUpdater deploymentClientUpdater) : this(commandLineParameters, licenseProvider, new FileSystem(), loggerFactory, deploymentClientUpdater) { }

      public DeploymentClientHandler(CommandLineParameters commandLineParameters, ILicenseProvider licenseProvider, IFileSystem fileSystem, ILoggerFactory loggerFactory, IDeploymentClientUpdater deploymentClientUpdater)
      {
         CommandLineParameters = commandLineParameters ?? throw new ArgumentNullException(nameof(commandLineParameters));
         LicenseProvider = licenseProvider ?? throw new ArgumentNullException(nameof(licenseProvider));
         FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
         if (loggerFactory == null) throw new ArgumentNullException(nameof(loggerFactory));
         // All logging in this class goes through the adaptor wrapping the trace-category logger.
         Logger = new DeploymentTraceAdaptor(loggerFactory.CreateLogger(LogCategory.Trace));
         // Unlike the other dependencies this one is not null-checked; Start only calls it on a
         // normal start when the update mode is not Manual.
         DeploymentClientUpdater = deploymentClientUpdater;
      }

      /// <summary>
      /// Reads the overwrite list from basePath and applies it. When the list file is missing it
      /// returns before the try, so nothing is deleted; otherwise the list file is deleted whether
      /// applying succeeded or threw, and a later call then finds no file and does nothing.
      /// </summary>
      public void ApplyOverwriteList(string basePath)
      {
         string overwriteFile = Path.Combine(basePath, OverwriteFileName);
         if (!FileSystem.FileExists(overwriteFile))
         {
            Logger.Info($"Overwrite file '{overwriteFile}' not found.");
            return;
         }
         try
         {
            List<string> overwriteFiles;
            using (FileStream overwriteStream = FileSystem.Open(overwriteFile, FileMode.Open, FileAccess.Read))
            using (StreamReader streamReader = new StreamReader(overwriteStream))
            {
               // ReadLines is lazy, so ToList must run here to read every line before the stream
               // and reader are disposed; blank and whitespace-only lines are dropped.
               overwriteFiles = streamReader.ReadLines()
                  .Where(value => !string.IsNullOrWhiteSpace(value))
                  .ToList();
            }
            ApplyOverwriteList(basePath, overwriteFiles);
         }
         catch (Exception exception)
         {
            Logger.Error(exception);
         }
         finally
         {
            try
            {
               // Deletion failures are logged rather than thrown, so the caller never sees an
               // exception from this method.
               FileSystem.Delete(overwriteFile);
            }
            catch (Exception exception)
            {
               Logger.Error(exception);
            }
         }
      }

      /// <summary>
      /// Copies each listed relative path from the previous version folder into basePath,
      /// overwriting existing files and creating missing directories. Entries whose source is
      /// missing are logged and skipped; it stops early only when no previous folder exists.
      /// </summary>
      public void ApplyOverwriteList(string basePath, IEnumerable<string> overwriteFiles)
      {
         string previousAppPath = GetPreviousAppPath(basePath);
         if (!FileSystem.DirectoryExists(previousAppPath))
         {
            Logger.Info($"Previous app path '{previousAppPath}' for '{basePath}' could not be found.");
            return;
         }
         foreach (string overwriteFile in overwriteFiles)
         {
            string fromFile = Path.Combine(previousAppPath, overwriteFile);
            string destinationFile = Path.Combine(basePath, overwriteFile);
            string directoryPath = Path.GetDirectoryName(destinationFile);
            if (!FileSystem.FileExists(fromFile))
            {
               Logger.Info($"Source file '{fromFile}' could not be found.");
               continue;
            }
            if (!FileSystem.DirectoryExists(directoryPath))
            {
               Logger.Info($"Creating directory '{directoryPath}'.");
               FileSystem.CreateDirectory(directoryPath);
            }
            Logger.Info($"Copying file '{fromFile}' to '{destinationFile}'.");
            bool retry;
            do
            {
               retry = false;
               try
               {
                  FileSystem.Copy(fromFile, destinationFile, true);
               }
               catch (System.IO.IOException ioException)
               {
                  // The low 16 bits of an IOException HResult carry the Win32 error code, e.g.
                  // 0x80070020 & 0xFFFF = 0x20 = 32.
                  int win32Error = ioException.HResult & 0xFFFF;
                  switch (win32Error)
                  {
                     // access error or sharing violation
                     case 33:
                     case 32:
                        {
                           // A locked file keeps the loop going while the user clicks OK; Cancel
                           // leaves the file uncopied and moves on to the next entry.
                           retry = MessageBoxResult.Cancel != WarnUserLockedFile(ioException, destinationFile);
                        }
                        break;
                     default:
                        {
                           // Any other IO error is reported once and the loop ends for this file,
                           // so the remaining entries are still copied.
                           string deploymentTitle = GetDeploymentTitle();
                           MessageBox.Show("Failed to copy file '" + destinationFile + "'.  " + ioException.Message, deploymentTitle + " update failure!", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;
                  }
               }
               catch (Exception exception)
               {
                  string deploymentTitle = GetDeploymentTitle();
                  MessageBox.Show("Failed to copy file '" + destinationFile + "'.  " + exception.Message, deploymentTitle + " update failure!", MessageBoxButton.OK, MessageBoxImage.Error);
               }
            }
            while (retry);
         }
      }

      /// <summary>
      /// Returns the user's OK or Cancel choice, which decides whether the copy is retried.
      /// </summary>
      private MessageBoxResult WarnUserLockedFile(System.IO.IOException ioException, string destinationFile)
      {
         string deploymentTitle = GetDeploymentTitle();
         return MessageBox.Show(
            "Another instance of '" + deploymentTitle + "' is running.  Please close all other instances of '" + deploymentTitle + "' then click 'OK' to retry.\n\n" +
            "Failed to copy file '" + destinationFile + "' as it is locked.  ",
            deploymentTitle + " update failure!", MessageBoxButton.OKCancel, MessageBoxImage.Error
            );
      }

      /// <summary>
      /// Starts from the licensed product name and replaces it with the configuration's Title when
      /// that is not blank. The configuration file is reloaded from disk on each call; if loading
      /// fails the product name is returned.
      /// </summary>
      private string GetDeploymentTitle()
      {
         string deploymentTitle = LicenseProvider.License.ProductName;

         DeploymentConfiguration deploymentConfiguration;
         Exception exception;
         if (DeploymentConfiguration.TryLoadFromFile(DeploymentConfigurationFilePath, out deploymentConfiguration, out exception))
         {
            if (!string.IsNullOrWhiteSpace(deploymentConfiguration.Title))
            {
               deploymentTitle = deploymentConfiguration.Title;
            }
         }
         else
         {
            Logger.Info($"Deployment configuration file '{DeploymentConfigurationFilePath}' could not be loaded. Error: '{exception.Message}");
         }
         return deploymentTitle;
      }

      /// <summary>
      /// Each Squirrel event ends in its own case: install, update, uninstall and obsolete shut the
      /// application down, while a normal start keeps it running.
      /// </summary>
      public void Start()
      {
         // Logs the filtered static argument list, not the raw process command line.
         Logger.Info($"Command line: '{string.Join(" ", CommandLineParameters.AppCommandLineArgs)}'");
         // Without a configuration file the method returns before touching the license, so a plain
         // non-deployed run is left unchanged.
         if (!FileSystem.FileExists(DeploymentConfigurationFilePath))
         {
            Logger.Info($"Deployment configuration file '{DeploymentConfigurationFilePath}' not found.");
            return;
         }

         // The license is replaced before the configuration is parsed, so it stays in effect even
         // when loading fails below.
         LicenseProvider.License = LicenseProvider.LicenseFactory.CreateHostLicense();
         Logger.Info("Default license updated to host license.");

         DeploymentConfiguration deploymentConfiguration;
         Exception exception;
         if (!DeploymentConfiguration.TryLoadFromFile(DeploymentConfigurationFilePath, out deploymentConfiguration, out exception))
         {
            Logger.Info($"Deployment configuration file '{DeploymentConfigurationFilePath}' could not be loaded. Error: '{exception.Message}");
            return;
         }

         Logger.Info($"'{DeploymentConfigurationFilePath}' loaded.");

         Logger.Info($"Squirrel event '{CommandLineParameters.SquirrelState}'. Starting.");

         switch (CommandLineParameters.SquirrelState)
         {
            case SquirrelState.Install:
               Logger.Info($"Squirrel event '{CommandLineParameters.SquirrelState}'. Starting.");
               // Shortcuts are deleted using the previous folder's configuration before the
               // current ones are created, so renamed or removed shortcuts do not linger on the
               // desktop.
               string previousAppPathInstall = GetPreviousAppPath(InstallFolder);
               DeletePreviousShortcuts(previousAppPathInstall);
               deploymentConfiguration.Shortcuts.ForEach(CreateDesktopShortCut);
               SetAddRemoveProgramIcon(deploymentConfiguration);
               ShowInstallMessage(deploymentConfiguration);
               Logger.Info($"Squirrel event '{CommandLineParameters.SquirrelState}'. Exiting.");
               // Application.Current is null when no WPF application is running, and the
               // null-conditional call then skips the shutdown.
               System.Windows.Application.Current?.Shutdown();
               break;
            case SquirrelState.Updated:
               string previousAppPathUpdated = GetPreviousAppPath(InstallFolder);
               DeletePreviousShortcuts(previousAppPathUpdated);
               Logger.Info($"Configuration contains ({deploymentConfiguration.Shortcuts.Count}) shortcuts.");
               deploymentConfiguration.Shortcuts.ForEach(CreateDesktopShortCut);
               SetAddRemoveProgramIcon(deploymentConfiguration);
               Logger.Info($"Squirrel event '{CommandLineParameters.SquirrelState}'. Exiting.");
               System.Windows.Application.Current?.Shutdown();
               break;
            case SquirrelState.Uninstall:
               // Uninstall reads the configuration in the install folder itself, removing the
               // shortcuts of the version being removed.
               DeletePreviousShortcuts(InstallFolder);
               Logger.Info($"Squirrel event '{CommandLineParameters.SquirrelState}'. Exiting.");
               System.Windows.Application.Current?.Shutdown();
               break;
            case SquirrelState.Obsolete:
               Logger.Info($"Squirrel event '{CommandLineParameters.SquirrelState}'. Exiting.");
               System.Windows.Application.Current?.Shutdown();
               break;
            // None and FirstRun are handled alike: apply any pending overwrite list, then check
            // for updates unless the configuration asks for manual updates.
            case SquirrelState.None:
            case SquirrelState.FirstRun:
               ApplyOverwriteList(InstallFolder);
               if (deploymentConfiguration.UpdateMode != DeploymentUpdateMode.Manual)
               {
                  Logger.Info($"Checking for updates at URI '{deploymentConfiguration.SquirrelUrlOrPath}'.");
                  DeploymentClientUpdater.CheckForUpdates();
               }
               break;
            default:
               Logger.Info($"Squirrel event '{CommandLineParameters.SquirrelState}' not handled. Ignoring.");
               break;
         }
      }

      /// <summary>
      /// Uses the same title fallback as GetDeploymentTitle, but takes the configuration that was
      /// already loaded.
      /// </summary>
      private void ShowInstallMessage(DeploymentConfiguration deploymentConfiguration)
      {
         string title = !string.IsNullOrWhiteSpace(deploymentConfiguration.Title) ? deploymentConfiguration.Title : LicenseProvider.License.ProductName;
         MessageBox.Show(string.Format(UIStrings.InstalledPackage, title), title, MessageBoxButton.OK, MessageBoxImage.Information);
      }

      /// <summary>
      /// Case-insensitive and unanchored, so a folder name such as "app-2.10.3" yields the groups
      /// Major 2, Minor 10, Build 3, and text before or after the match is allowed.
      /// </summary>
      static Regex AppRegEx { get; } = new Regex("(?i)app-(?<Major>[0-9]+).(?<Minor>[0-9]+).(?<Build>[0-9]+)");

      /// <summary>
      /// Returns the sibling of currentAppPath with the highest parsable version strictly below the
      /// current one. For the current folder app-1.3.0 and siblings app-1.1.0, app-1.2.5 and
      /// app-1.4.0, it filters to 1.1.0 and 1.2.5, orders them and returns app-1.2.5. Returns null
      /// when there is no parent, when the current folder name has no version, or when no lower
      /// version exists.
      /// </summary>
      string GetPreviousAppPath(string currentAppPath)
      {
         string parentDirectory = FileSystem.GetParent(currentAppPath);
         Logger.Info($"Parent directory: '{parentDirectory}'.");
         if (parentDirectory != null)
         {
            Version currentVersion;
            if (GetVersion(currentAppPath, out currentVersion))
            {
               Logger.Info($"Current version: '{currentVersion}'.");
               return FileSystem.EnumerateDirectories(parentDirectory)
                                .Select(subDirectory =>
                                       {
                                          Version version;
                                          return GetVersion(subDirectory, out version)
                                             ? new { Path = subDirectory, Version = version }
                                             : new { Path = subDirectory, Version = (Version)null };
                                       }).Where(subDirectoryInfo => subDirectoryInfo.Version != null &&
                                                                    NormalizePath(subDirectoryInfo.Path) != NormalizePath(currentAppPath) &&
                                                                    subDirectoryInfo.Version < currentVersion)
                                .OrderBy(subDirectoryInfo => subDirectoryInfo.Version)
                                .LastOrDefault()?.Path;
            }
         }
         return null;
      }

      /// <summary>
      /// Parses the version from the last path segment only; a path ending in a separator has an
      /// empty file name and returns false.
      /// </summary>
      static bool GetVersion(string path, out Version version)
      {
         version = null;
         string folderName = Path.GetFileName(path);
         if (!string.IsNullOrWhiteSpace(folderName))
         {
            Match match = AppRegEx.Match(folderName);
            if (!match.Success) return false;
            version = new Version(int.Parse(match.Groups["Major"].Value), int.Parse(match.Groups["Minor"].Value), int.Parse(match.Groups["Build"].Value));
            return true;
         }
         return false;
      }

      /// <summary>
      /// Makes two spellings of one folder compare equal: "c:\apps\app-1.2.3\" and
      /// "C:\Apps\app-1.2.3" both become "C:\APPS\APP-1.2.3". The path must be absolute, as new Uri
      /// rejects relative strings.
      /// </summary>
      static string NormalizePath(string path)
      {
         return Path.GetFullPath(new Uri(path).LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant();
      }

      /// <summary>
      /// Builds a shell link through the Shell's COM link object: the target is the executable
      /// under InstallFolder, with description, arguments, optional icon and window show mode. It
      /// is saved on the user's desktop as Text plus ".lnk". Errors are logged rather than thrown,
      /// so the ForEach over all shortcuts keeps going after a failure.
      /// </summary>
      private void CreateDesktopShortCut(DesktopShortcut desktopShortcut)
      {
         Logger.Info($"Creating shortcut({desktopShortcut})");

         try
         {
            IShellLink shellLink = (IShellLink)(new ShellLink());

            shellLink.SetDescription(desktopShortcut.Text);
            shellLink.SetPath(Path.Combine(InstallFolder, desktopShortcut.Executable));
            shellLink.SetArguments(desktopShortcut.CommandLine);
            if (!string.IsNullOrEmpty(desktopShortcut.IconFile))
            {
               // Icon paths in the configuration are relative and are resolved to absolute paths
               // before being stored in the link.
               shellLink.SetIconLocation(DataPathResolver.RelativeToAbsolute(desktopShortcut.IconFile), 0);
            }
            shellLink.SetShowCmd(desktopShortcut.ShowWindow);

            // Save the link by calling IPersistFile::Save.
            IPersistFile file = (IPersistFile)shellLink;
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            file.Save(Path.Combine(desktopPath, desktopShortcut.Text + ".lnk"), false);
         }
         catch (Exception exception)
         {
            Logger.Error(exception, $"Could not create shortcut file '{desktopShortcut}'.");
         }
      }

      /// <summary>
      /// Deletes the desktop shortcuts listed in the deployment.config inside the given folder. A
      /// null or blank path, as returned when there is no previous version, does nothing.
      /// </summary>
      private void DeletePreviousShortcuts(string deploymentInstallPath)
      {
         if (!string.IsNullOrWhiteSpace(deploymentInstallPath))
         {
            string previousDeploymentConfigFilePath = Path.Combine(deploymentInstallPath, "deployment.config");
            if (FileSystem.FileExists(previousDeploymentConfigFilePath))
            {
               Logger.Info($"Loading previous configuration file ({previousDeploymentConfigFilePath}) shortcuts.");
               DeploymentConfiguration deploymentConfiguration;
               Exception exception;
               if (DeploymentConfiguration.TryLoadFromFile(previousDeploymentConfigFilePath, out deploymentConfiguration, out exception))
               {
                  Logger.Info($"Previous configuration contains ({deploymentConfiguration.Shortcuts.Count}) shortcuts.");
                  deploymentConfiguration.Shortcuts.ForEach(DeleteDesktopShortCut);
               }
               else if (exception != null)
               {
                  Logger.Info($"Could not load previous configuration file '{previousDeploymentConfigFilePath}': {exception.Message}.");
               }
            }
            else
            {
               Logger.Info($"Previous configuration file '{previousDeploymentConfigFilePath}' could not be found.");
            }
         }
      }

      /// <summary>
      /// Shortcuts are found only by their Text plus ".lnk" on the desktop, matching the name
      /// CreateDesktopShortCut saves under.
      /// </summary>
      private void DeleteDesktopShortCut(DesktopShortcut desktopShortcut)
      {
         Logger.Info($"Deleting shortcut({desktopShortcut})");

         try
         {
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string path = Path.Combine(desktopPath, desktopShortcut.Text + ".lnk");
            if (!FileSystem.FileExists(path))
            {
               Logger.Info($"Shortcut file '{desktopShortcut}' could not be found.");
            }

            // Deletion is attempted even after the missing-file log line; any exception is logged,
            // not thrown.
            FileSystem.Delete(path);
         }
         catch (Exception exception)
         {
            Logger.Error(exception, $"Could not delete shortcut file '{desktopShortcut}'.");
         }
      }

      /// <summary>
      /// Only the first shortcut that has an icon is used; with none, no registry value is written.
      /// The icon is stored as DisplayIcon under the current user's Uninstall key named after the
      /// configuration's Name.
      /// </summary>
      private void SetAddRemoveProgramIcon(DeploymentConfiguration deploymentConfiguration)
      {
         DesktopShortcut deploymentShortcut = deploymentConfiguration.Shortcuts.FirstOrDefault(x => !string.IsNullOrEmpty(x.IconFile));
         if (deploymentShortcut != null)
         {
            string productName = deploymentConfiguration.Name;
            string productRegKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + productName;
            string iconFile = DataPathResolver.RelativeToAbsolute(deploymentShortcut.IconFile);
            Registry registryHelper = new Registry();
            registryHelper.SetValue(RegistrySection.CurrentUser, productRegKey, "DisplayIcon", RegistryType.REG_SZ, iconFile);
         }
      }

      /// <summary>
      /// Declares the Shell's IShellLinkW COM interface; with InterfaceIsIUnknown, calls go by
      /// vtable slot, so the method order must match the native interface exactly. Strings are
      /// marshalled as wide (LPWStr) text.
      /// </summary>
      [ComImport(), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
      internal interface IShellLink
      {
         void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, out IntPtr pfd, int fFlags);
         void GetIDList(out IntPtr ppidl);
         void SetIDList(IntPtr pidl);
         void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);
         void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
         void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
         void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
         void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
         void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
         void GetHotkey(out short pwHotkey);
         void SetHotkey(short wHotkey);
         void GetShowCmd(out int piShowCmd);
         void SetShowCmd(int iShowCmd);
         void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath,
          int cchIconPath, out int piIcon);
         void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
         void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
         void Resolve(IntPtr hwnd, int fFlags);
         void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
      }

      /// <summary>
      /// Passes every logging call straight through to the wrapped logger.
      /// </summary>
      private class DeploymentTraceAdaptor : ILogger
      {
         private ILogger Logger { get; }
         private int ProcessId { get; }

         public DeploymentTraceAdaptor(ILogger logger)
         {
            Logger = logger;
            ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
         }

         public bool IsEnabled(LogLevel logLevel) => Logger.IsEnabled(logLevel);

         public IDisposable BeginScope<TState>(TState state) => Logger.BeginScope(state);

         public void Log(LogLevel logLevel, Exception exception, FormattableString value)
         {
            Logger.Log(logLevel, exception, value);
         }
      }
   }

   public static class StreamReaderExtensions
   {
      /// <summary>
      /// Yields lines lazily until ReadLine returns null at end of stream, so the reader must stay
      /// open until enumeration is finished.
      /// </summary>
      public static IEnumerable<string> ReadLines(this StreamReader streamReader)
      {
         string line;

         while ((line = streamReader.ReadLine()) != null)
         {
            yield return line;
         }
      }
   }
}
