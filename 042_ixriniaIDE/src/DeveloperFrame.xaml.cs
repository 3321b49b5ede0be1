/*
 * Main IDE window code-behind. At construction it wires every public static ICommand on three
 * command holder types, plus Open, Close and Help, into sink bindings. It then restores the saved
 * window bounds from the registry and adopts the current culture. Once content renders, it checks
 * the user's details and the license, then opens a solution given on the command line or the most
 * recent existing .ini file. Closing goes through WindowClosingCommand, which can veto it; after
 * closing, the bounds are saved and the application shuts down.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Threading;
using ixrinia.RuntimeClient;
using Microsoft.Win32;
using ixrinia.Utilities.UI;
using static ixrinia.Utilities.MRUFileList;
using ixrinia.IDE.Helpers;
using System.Windows.Input;
using System.Linq;
using System.Reflection;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for DeveloperFrame.xaml
    /// </summary>
    public partial class DeveloperFrame
    {
        /// <summary>
        /// Registered as attached but read and written through the instance wrapper below;
        /// OnClosing returns early when it is null.
        /// </summary>
        public static readonly DependencyProperty WindowClosingCommandProperty =
            DependencyProperty.RegisterAttached("WindowClosingCommand", typeof(ICommand), typeof(DeveloperFrame));

        public ICommand WindowClosingCommand
        {
            get { return (ICommand)GetValue(WindowClosingCommandProperty); }
            set { SetValue(WindowClosingCommandProperty, value); }
        }

        /// <summary>
        /// Kept from construction for OnContentRendered, where StartupSolution decides what gets
        /// opened first.
        /// </summary>
        readonly CommandLineParameters m_CommandLineParameters;

        public DeveloperFrame(CommandLineParameters commandLineParameters)
        {
            m_CommandLineParameters = commandLineParameters;
            // The commands the view model registers reach its sink (CommandSinkBinding.CommandSink in the XAML) through these.
            CommandBindings.AddRange(new[] { typeof(DeveloperCommands), typeof(DebuggerCommands), typeof(DeveloperRuntimeCommands) }
                .SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.Static)).Select(field => field.GetValue(null)).OfType<ICommand>()
                .Concat(new ICommand[] { ApplicationCommands.Open, ApplicationCommands.Close, ApplicationCommands.Help })
                .Select(command => new ixrinia.Utilities.CommandSinkBinding { Command = command }).ToArray());

            // The saved bounds are applied only after InitializeComponent has loaded the XAML.
            InitializeComponent();
            LoadWindowPosition();

            // WPF formats bound values as en-US unless Language is set; using the current
            // culture's name makes dates and numbers follow the user's settings.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name); 
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised more than once, so the transform is set only the first time.
            if (m_Loaded) return;

            // ActualHeight is known only after layout; this centers the transform vertically on
            // the border, e.g. CenterY 40 for a border 80 units high.
            reflectionTransform.CenterY = bdrCompany.ActualHeight / 2;
            m_Loaded = true;
        }

        protected override void OnClosing(CancelEventArgs cancelEventArgs)
        {
            if (WindowClosingCommand == null) return;

            // A veto from CanExecute cancels the close, and Execute then runs only when nothing
            // has cancelled it, including a Cancel already set before this override.
            if (!WindowClosingCommand.CanExecute(cancelEventArgs))
                cancelEventArgs.Cancel = true;

            if (!cancelEventArgs.Cancel)
                WindowClosingCommand.Execute(cancelEventArgs);

            base.OnClosing(cancelEventArgs);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Bounds are written after the base handling, under the same "\IDE" key that
            // LoadWindowPosition reads.
            SaveWindowPosition();

            // Closing this window ends the whole application.
            Application.Current.Shutdown();
        }

        bool m_Loaded;

        private void OnContentRendered(object sender, EventArgs e)
        {
            var frameModel = (DeveloperFrameViewModel) DataContext;
            // Captured before the license check, which replaces it when the license is not valid.
            var showStartup = frameModel.Options.ShowStartupPage;

            CheckUserInformation();

            // Fetches the license before License.LicenseSingleton is read below.
            frameModel.GetLicense();

            // A license whose product name matches one specific other product is rejected with a
            // message, and the close path runs, saving the bounds and shutting down.
            if(License.LicenseSingleton.License.ProductName == "Presto Insights")
            {
                MessageBox.Show("Error: License type is invalid for this program.");
                OnClosed(e);
            }

            if (License.LicenseSingleton.License.IsValid)
            {
                // A solution passed on the command line takes priority over reopening from the
                // recent list.
                if (!string.IsNullOrEmpty(m_CommandLineParameters.StartupSolution))
                {
                    ApplicationCommands.Open.Execute(m_CommandLineParameters.StartupSolution, this);
                }
                else if (frameModel.Options.LoadLastIniFile)
                {
                    // Only the first recent entry that ends in .ini (any case) and still exists on
                    // disk is opened; e.g. with entries a.txt, a missing b.INI and an existing
                    // c.ini, only c.ini opens.
                    foreach (MRUEntry mruEntry in frameModel.MRUSolutions.Files)
                    {
                        var ini = mruEntry.FullPath;

                        if (!ini.EndsWith(".ini", StringComparison.CurrentCultureIgnoreCase)) continue;


                        if (!File.Exists(ini)) continue;
                        ApplicationCommands.Open.Execute(ini, this);
                        break;
                    }
                }
            }
            else showStartup = License.LicenseSingleton.License.IsPreTrial();

            // With an invalid license, the start page shows only in the pre-trial state, whatever
            // the option says.
            if (showStartup)
            {
                frameModel.ShowStartPage();
            }
        }

        private void CheckUserInformation()
        {
            var frameModel = (DeveloperFrameViewModel) DataContext;

            // If either field is empty, the user is sent to Options with the
            // "UserInformationRequired" parameter.
            if (string.IsNullOrEmpty(frameModel.Options.UserName) || string.IsNullOrEmpty(frameModel.Options.Company))
            {
                DeveloperCommands.Options.Execute("UserInformationRequired", this);
            }
        }

        void LoadWindowPosition()
        {
            var workArea = new Rect(
                SystemParameters.WorkArea.Left + 10,
                SystemParameters.WorkArea.Top + 10,
                SystemParameters.WorkArea.Width - 20,
                SystemParameters.WorkArea.Height - 20);

            Rect bounds;

            // Bounds are applied only when a saved position is found; otherwise the window keeps
            // its XAML size and place.
            if(RegistryHelper.LoadWindowPosition("\\IDE", out bounds))
            {
                VisualHelper.PositionWindow(this, bounds);
            }
        }

        void SaveWindowPosition()
        {
            RegistryHelper.SaveWindowPosition("\\IDE",
                new Rect(this.Left, this.Top, this.Width, this.Height));
        }
    }
}
