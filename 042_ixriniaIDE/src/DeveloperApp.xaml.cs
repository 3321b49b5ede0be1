/*
 * Sets up the WPF application for the IDE. The constructor applies the saved language before the
 * markup loads, registers crash handling and applies the saved skin. ApplySkin swaps the skin
 * dictionary at merged index 1, then reads the new skin's "lookImageSet" resource and passes it to
 * ApplyImageSet, which replaces or inserts the image dictionary at index 2, so a skin change also
 * changes the images. Startup shows a splash screen for a minimum time unless the command line
 * asks for quiet mode. Exit releases the license and shuts down the browser engine.
 */
using ixrinia.CrashReporter;
using ixrinia.RuntimeClient;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for DeveloperApp.xaml
    /// </summary>
    public partial class DeveloperApp : Application
    {
        private const int MinimumSplashTime = 1500;     // 1.5 seconds
        private const int SplashFadeTime = 500;         // 0.5 second

        public DeveloperApp(CommandLineParameters commandLineParameters)
        {
            // Runs before InitializeComponent so that string resources read while the markup loads
            // already use the chosen culture.
            ApplyLanguage(Configuration.OptionsSingleton.Options.Language);
            InitializeComponent();
            CrashHandler.Register(this);

            // Indexes into Resources.MergedDictionaries, which must already hold at least two
            // entries, so it has to follow InitializeComponent.
            ApplySkin(Configuration.OptionsSingleton.Options.SkinName);
            CommandLineParameters = commandLineParameters;
        }

        public DeveloperFrameViewModel Frame
        {
            get
            {
                // Before the main window exists, such as during startup, the view model comes from
                // the application resource keyed "Frame" rather than from the window's
                // DataContext. Either cast yields null if the object is not a
                // DeveloperFrameViewModel.
                if (MainWindow != null)
                {
                    return MainWindow.DataContext as DeveloperFrameViewModel;
                }
                else
                {
                    return this.FindResource("Frame") as DeveloperFrameViewModel;
                }
            }
        }

        public string Title => License.LicenseSingleton.License.ProductName;

        public DeveloperSolution Solution { get; set; }

        public CommandLineParameters CommandLineParameters { get; }

        public void ApplySkin(string skin)
        {
            Uri uriResourceDictionary;

            // Each known skin name maps to its own dictionary, and any other name, including null,
            // falls back to the default skin. For example, "Metro Light" loads
            // MetroLightSkin.xaml, while "Dark" loads DefaultSkin.xaml.
            switch (skin)
            {
                case "Plain":
                    uriResourceDictionary = new Uri("/ixrinia.IDE.Resources;Component/Styles/Skins/Plain/PlainSkin.xaml", UriKind.Relative);
                    break;
                case "Classic":
                    uriResourceDictionary = new Uri("/ixrinia.IDE.Resources;Component/Styles/Skins/Classic/ClassicSkin.xaml", UriKind.Relative);
                    break;
                case "Designer":
                    uriResourceDictionary = new Uri("/ixrinia.IDE.Resources;Component/Styles/Skins/Designer/DesignerSkin.xaml", UriKind.Relative);
                    break;
                case "Metro Light":
                    uriResourceDictionary = new Uri("/ixrinia.IDE.Resources;Component/Styles/Skins/Metro Light/MetroLightSkin.xaml", UriKind.Relative);
                    break;
                default:
                    uriResourceDictionary = new Uri("/ixrinia.IDE.Resources;Component/Styles/Skins/Default/DefaultSkin.xaml", UriKind.Relative);
                    break;
            }

            var resourceDictionary = new ResourceDictionary() { Source = uriResourceDictionary };

            try
            {
                // Index 1 is the skin slot. Replacing it in place keeps the order of the other
                // merged dictionaries, so later dictionaries still override earlier ones as
                // before.
                Resources.MergedDictionaries[1] = resourceDictionary;
            }
            catch { }

            // Looked up after the swap, so the image set named by the new skin is the one applied.
            // FindResource throws if no dictionary defines the key.
            string lookImageSet = (string)this.FindResource("lookImageSet");
            this.ApplyImageSet(lookImageSet);
        }

        public void ApplyImageSet(string imageSet)
        {
            // The image set is an assembly named ixrinia.Images plus the set name, holding a
            // Resources.xaml at its root.
            var imageSetSubNamespace = $"ixrinia.Images.{imageSet}";
            // For an image set named "Flat", this points at Resources.xaml in the root of the
            // assembly ixrinia.Images.Flat.
            var resourceDictionaryUri = new Uri($"pack://application:,,,/{imageSetSubNamespace};component/Resources.xaml");
            var resourceDictionary = new ResourceDictionary() { Source = resourceDictionaryUri };
            
            // Index 2 is treated as the image-set slot. If it already holds an image-set
            // dictionary, it is replaced. Otherwise the new one is inserted there and the
            // dictionaries after it move up one place, so repeated calls replace image sets rather
            // than stack them.
            if (Resources.MergedDictionaries[2].Source.ToString().Contains("ixrinia.Images")) {
                Resources.MergedDictionaries[2] = resourceDictionary;
            } else {
                Resources.MergedDictionaries.Insert(2, resourceDictionary);
            }
        }

        public void ApplyLanguage(string language)
        {
            // Only the value "Japanese" changes anything; any other value leaves both resource
            // cultures as they were.
            if (language == "Japanese")
            {
                var culture = new CultureInfo("ja-JP");

                // Change the culture of the string resources.
                ixrinia.Resources.ResourceStrings.Culture = culture;
                ixrinia.Resources.UIStrings.Culture = culture;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The license is disposed and the singleton cleared, so a later pass through here
            // finds null and skips the dispose.
            if(License.LicenseSingleton.License != null)
            {
                License.LicenseSingleton.License.Dispose();
                License.LicenseSingleton.License = null;
            }

            // Shuts down the CefSharp browser engine before the base exit handling runs.
            CefSharp.Cef.Shutdown();

            base.OnExit(e);

            // Not required, but will save time and memory for the system, which
            // may need it to open the next app.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Invalid command-line parameters end startup here, before either the splash screen or
            // the base startup handling runs.
            if (!this.CommandLineParameters.IsValid)
            {
                return;
            }
            // Quiet mode skips the splash screen and the timing below.
            if (!this.CommandLineParameters.Quiet)
            {
                var splashFileName = "NewlookDeveloperSplash.png";
                // The Enterprise and Professional product types get a different splash image from
                // all other types.
                if (this.CommandLineParameters.ProductType == License.ProductType.Enterprise || this.CommandLineParameters.ProductType == License.ProductType.Professional)
                {
                    splashFileName = "NewlookEnterpriseSplash.png";
                }
                var splash = new SplashScreen(splashFileName);
                // Passing false stops the splash from closing by itself once the app starts, so it
                // stays up until the Close call below.
                splash.Show(false);

                var stopwatch = new Stopwatch();
                stopwatch.Start();

                base.OnStartup(e);

                stopwatch.Stop();
                // Pads the splash to at least MinimumSplashTime. If base startup took 400 ms, the
                // thread sleeps 1100 ms; if it took 2000 ms, delay is -500 and there is no wait.
                // The sleep blocks the UI thread.
                var delay = DeveloperApp.MinimumSplashTime - (int)stopwatch.ElapsedMilliseconds;
                if (delay > 0)
                {
                    Thread.Sleep(delay);
                }
                // Fades the splash out over SplashFadeTime, which is 500 ms.
                splash.Close(TimeSpan.FromMilliseconds(DeveloperApp.SplashFadeTime));
            }
        }
    }
}
