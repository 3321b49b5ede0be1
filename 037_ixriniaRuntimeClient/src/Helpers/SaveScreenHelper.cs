/*
 * Writes screens to files, either when Save is called directly or automatically when the display
 * manager reports a received screen. The constructor subscribes a handler that queues each event
 * through the dispatcher, and Dispose removes that same delegate. For each queued screen from the
 * host, the handler can overwrite a fixed last-screen file and, with ContinuousSave on, pick a
 * fresh numbered name in SaveDirectory and pass it to Save. Save asks before replacing an existing
 * file and reports failures and, optionally, success in message boxes.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;

using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Helpers
{
    public class SaveScreenHelper : ISaveScreenHelper, IDisposable
    {
        #region Public Constants

        public const string DefaultFileName = "Save.nl";
        public const string DefaultExtension = ".nl";

        #endregion Public Constants

        #region Private Constants

        const string DefaultLastScreenFileName = "LastScr.nl";

        #endregion Private Constants

        #region Private Properties

        /// <summary>
        /// Built from DataPathResolver.BasePath on each access, not from SaveDirectory, so changing
        /// SaveDirectory never moves the last-screen file.
        /// </summary>
        private string DefaultLastScreenFilePath => Path.Combine(DataPathResolver.BasePath, DefaultLastScreenFileName);
        
        private IDisplayManager DisplayManager { get; }
        private IMessageBoxService MessageBoxService { get; }
        /// <summary>
        /// Kept so Dispose can remove the exact delegate it added; a new lambda would not match and
        /// would leave the subscription in place.
        /// </summary>
        private EventHandler<ScreenEventArgs> OnReceivedHandler { get; }

        #endregion Private Properties

        #region Public Properties

        public bool SaveLastScreen { get; set; }
        public bool ContinuousSave { get; set; }
        public bool NotifySaveScreen { get; set; }
        public string SaveDirectory { get; set; }
        public string SaveExtension { get; set; }

        #endregion Public Properties

        #region Constructor

        public SaveScreenHelper(IDisplayManager displayManager, IMessageBoxService messageBoxService, IDispatcher dispatcher)
        {
            DisplayManager = displayManager;
            MessageBoxService = messageBoxService;

            SaveExtension = DefaultExtension;
            SaveDirectory = DataPathResolver.BasePath;

            // The event is not handled on the thread that raised it; BeginInvoke queues the
            // handler through the dispatcher.
            OnReceivedHandler = (_, args) => dispatcher.BeginInvoke(new EventHandler<ScreenEventArgs>(OnDisplayManagerReceivedScreenChanged), _, args);
            displayManager.ReceivedScreen += OnReceivedHandler;
        }

        #endregion Constructor

        #region Public Methods

        public void Save(IScreen screen, string filename)
        {
            // Path.Combine returns filename unchanged when it is already a rooted path, so
            // SaveDirectory is ignored in that case.
            string filePath = Path.Combine(SaveDirectory, filename);
            if (File.Exists(filePath))
            {
                // Any answer other than OK, including closing the box, leaves the existing file
                // untouched.
                if (MessageBoxResult.OK != MessageBoxService.Show(string.Format(UIStrings.ReplaceFile, filename), UIStrings.SaveHostFileTitle, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
                    return;
            }

            try
            {
                screen.SaveScreenData(filePath);
            }
            catch (Exception ex)
            {
                // Returning here means the success notice below appears only after a write that
                // did not throw.
                MessageBoxService.Show(string.Format(UIStrings.ErrorSavingFile, filePath, ex.Message), UIStrings.SaveHostFileTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (NotifySaveScreen)
            {
                MessageBoxService.Show(string.Format(UIStrings.FileSaved, filename), UIStrings.SaveHostFileTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Unlike Save, there is no overwrite prompt and no success notice, whatever
        /// NotifySaveScreen says.
        /// </summary>
        private void DoSaveLastScreen(IScreen screen)
        {
            try
            {
                screen.SaveScreenData(DefaultLastScreenFilePath);
            }
            catch (Exception ex)
            {
                MessageBoxService.Show(string.Format(UIStrings.ErrorSavingFile, DefaultLastScreenFilePath, ex.Message), UIStrings.SaveHostFileTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        private void OnDisplayManagerReceivedScreenChanged(object sender, ScreenEventArgs screenEventArgs)
        {
            var screen = screenEventArgs.Screen;
            if (screen == null)
                return;

            // Screens not marked as coming from the host are never saved by this handler.
            if (!screen.ScreenData.IsFromHost)
                return;

            // The last-screen copy and the continuous save are independent, so one screen can be
            // written twice.
            if (SaveLastScreen)
            {
                DoSaveLastScreen(screen);
            }

            if (!ContinuousSave)
            {
                return;
            }

            var filename = NextFileName(SaveDirectory, SaveExtension);
            Save(screenEventArgs.Screen, filename);
        }

        /// <summary>
        /// Lists the files matching the extension, strips their extensions and asks
        /// UniqueNameGenerator for a name with prefix "Screen" and counters starting at 1; "D4"
        /// pads the counter, so 7 becomes "0007", and the extension is added afterwards.
        /// </summary>
        public static string NextFileName(string filePath, string fileExtension)
        {
            string filter = "*" + fileExtension;
            string[] existingNames = Directory.GetFiles(filePath, filter).Select(Path.GetFileNameWithoutExtension).ToArray();
            string prefix = Path.GetFileNameWithoutExtension("Screen");
            string uniqueTitle = UniqueNameGenerator.NextUniqueName(existingNames, prefix, count => count.ToString("D4"), 1);
            return Path.ChangeExtension(uniqueTitle, fileExtension);
        }

        #endregion Private Methods

        #region IDisposable Implementation        

        public void Dispose()
        {
            DisplayManager.ReceivedScreen -= OnReceivedHandler;
        }

        #endregion IDisposable Implementation        

    }
}
