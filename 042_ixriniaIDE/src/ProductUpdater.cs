/*
 * Checks for a newer product release and offers it to the user. Construction schedules an
 * automatic check. Every check is queued on the dispatcher at idle priority and then runs
 * CheckForUpdatesAsync, whose first successful query caches the result so later checks reuse it
 * without asking again. NotifyUserIfNewVersion applies the skip and up-to-date rules, shows the
 * dialog, saves the settings under the "ProductUpdates" section and opens the download when the
 * user accepts. Automatic checks stay silent on errors and when nothing is newer; manual checks
 * report both.
 */
using System;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Communications;
using ixrinia.Controls;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows;
using System.Threading.Tasks;
using DateTime = System.DateTime;


namespace ixrinia.IDE
{
    public class ProductUpdater
    {
        public ProductUpdater(IUserSettings userSettings)
        {
            UserSettings = userSettings;
            // Starts an automatic check, so the weekly limit and any skipped version apply.
            CheckForUpdates(false);
        }

        private IUserSettings UserSettings { get; }
        private HintAssistant HintAssistant => HintAssistant.Current;

        private static string CurrentVersion => ixrinia.Version.NewlookVersion.FULLVERSION;
        private ProductUpdate? LastProductUpdate { get; set; }
        private ProductUpdaterSettings ProductUpdaterSettings { get; set; }

        public void CheckForUpdates(bool manualCheck = true)
        {
            // Without a current Application, no check is made.
            if(Application.Current != null)
            {
                // ApplicationIdle holds the check back until the dispatcher has no higher-priority
                // work left, such as layout and rendering.
                Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    await CheckForUpdatesAsync(manualCheck);
                }, DispatcherPriority.ApplicationIdle);
            }
        }

        private async Task CheckForUpdatesAsync(bool manualCheck = true)
        {
            // Settings are loaded and the server is queried only while nothing is cached. A
            // throttled or failed check leaves LastProductUpdate empty, so the next call tries
            // again.
            if (!LastProductUpdate.HasValue)
            {
                ProductUpdaterSettings = ProductUpdaterSettings.FromUserSettings(UserSettings);

                if(!manualCheck)
                {
                    // Don't prompt the user to install an update more then once a week.
                    if(((DateTime.Now.Subtract(ProductUpdaterSettings.DateNotified)).TotalDays < 7))
                    {
                        return;
                    }
                }

                try
                {
                    var productUpdateHelper = new ProductUpdateHelper();

                    var productUpdate = await productUpdateHelper.CheckForUpdatesAsync("NewlookDeveloper", CurrentVersion);
                    LastProductUpdate = productUpdate;
                    NotifyUserIfNewVersion(productUpdate, manualCheck);
                }
                catch(Exception exception)
                {
                    // Failures during automatic checks are not reported to the user.
                    if(manualCheck)
                    {
                        HintAssistant.ShowError($"Unable to check for updates.\n\n{exception.Message}");
                    }
                }
            }
            else
            {
                NotifyUserIfNewVersion(LastProductUpdate.Value, manualCheck);
            }
        }

        private static bool IsCurrentVersionUpToDate(string latestVersion)
        {
            System.Version current;
            System.Version latest;

            // When both strings parse, they are compared as System.Version, so "2.10" counts as
            // newer than "2.9". Otherwise an ordinal string comparison is used, under which "2.10"
            // sorts before "2.9".
            if (System.Version.TryParse(CurrentVersion, out current) && System.Version.TryParse(latestVersion, out latest))
            {
                return current >= latest;
            }

            return string.CompareOrdinal(CurrentVersion, latestVersion) >= 0;
        }

        private void NotifyUserIfNewVersion(ProductUpdate productUpdate, bool manualCheck)
        {
            // A skipped version is honoured only on automatic checks, and only while it equals the
            // latest version offered, so a later release prompts again. Manual checks ignore the
            // skip setting.
            if(!manualCheck)
            {
                if (ProductUpdaterSettings.SkipThisVersion)
                {
                    if (!string.IsNullOrEmpty(ProductUpdaterSettings.NotifiedVersion))
                    {
                        if (ProductUpdaterSettings.NotifiedVersion == productUpdate.LatestVersion)
                        {
                            return;
                        }
                    }
                }
            }

            if (IsCurrentVersionUpToDate(productUpdate.LatestVersion))
            {
                if(manualCheck)
                {
                    HintAssistant.ShowNote(UIStrings.HaveLatestVersion);
                }

                return;
            }

            var dialog = new NewVersionDialog()
            {
                DataContext = new NewVersionDialogViewModel(CurrentVersion, productUpdate.LatestVersion, productUpdate.ReleaseNotes),
                Owner = Application.Current.MainWindow
            };

            var result = dialog.ShowDialog();

            // Saved whatever the dialog result was, so the new date restarts the weekly limit and
            // the skip choice is tied to this latest version.
            ProductUpdaterSettings = new ProductUpdaterSettings(DateTime.Now, productUpdate.LatestVersion, dialog.SkipThisVersion);
            UserSettings.SetSection("ProductUpdates", ProductUpdaterSettings.ToXElement());
            UserSettings.Save();

            // ShowDialog returns a nullable bool, and only true opens the download.
            if (result == true)
            {
                try
                {
                    Process.Start(productUpdate.DownloadUrl);
                }
                catch(Exception exception)
                {
                    HintAssistant.ShowError($"Unable to access download file.\n\n{exception.Message}");
                }
            }
        }
    }
}
