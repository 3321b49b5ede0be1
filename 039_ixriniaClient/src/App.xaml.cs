/*
 * The WPF application class registers a crash handler as soon as it is constructed and may show a
 * splash screen on startup. On exit it forces a full garbage collection and waits for pending
 * finalizers. Whether the splash screen appears depends on the default session of the main
 * window's ClientWindowViewModel.
 */
using System;
using System.Windows;
using ixrinia.CrashReporter;
using ixrinia.RuntimeClient.Deployment;

namespace ixrinia.Client
{
    /// <summary>
    ///     Interaction logic for App.xaml.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        ///     Forces a garbage collection when the application exits.
        /// </summary>
        /// <param name="e">Exit event.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #region Constructor

        public App()
        {
            InitializeComponent();

            CrashHandler.Register(this);
        }

        #endregion

        #region OnStartup

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            ShowSplashScreen();
        }

        private void ShowSplashScreen()
        {
            // Defaults to true, so the splash screen still appears when MainWindow is null or its
            // DataContext is not a ClientWindowViewModel.
            var showSplashScreen = true;
            if (MainWindow?.DataContext is ClientWindowViewModel viewModel)
            {
                showSplashScreen = viewModel.MultiSessionViewModel.DefaultSession.ShowSplashScreen;
            }

            if (showSplashScreen)
            {
                var splashScreen = new SplashScreen("smartclientSplash.png");
                // Passing true makes WPF close the splash screen automatically once the
                // application has loaded.
                splashScreen.Show(true);
            }
        }

        #endregion
    }
}
