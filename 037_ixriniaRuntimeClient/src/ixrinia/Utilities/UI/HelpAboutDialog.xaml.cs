/*
 * Shows the product name, version and build date taken from a VersionInformation data context, and
 * turns typed letter and digit sequences into visual changes. OnLoaded fills in the title, the
 * version line and the product logo, and saves the warning text, font size, foreground and both
 * image sources into fields. OnKeyDown adds each letter or digit to a short rolling buffer and
 * tests the end of it against a chain of fixed words. The first match changes overlays, transforms
 * or the warning. Any key that completes no word runs the reset branch, which writes the saved
 * values back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

using ixrinia.License;

namespace ixrinia.Utilities.UI
{
	/// <summary>
	/// Interaction logic for HelpAboutDialog.xaml
	/// </summary>
    public partial class HelpAboutDialog : System.Windows.Window
    {
        public bool IsInsightsOnly => false;

        public HelpAboutDialog()
        {
            InitializeComponent();

            // Reading DataContext waits for Loaded, so a DataContext assigned after construction
            // but before the window loads is still seen.
            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The data context must be a VersionInformation. For any other value or null, the
            // as-cast yields null and the next line throws a NullReferenceException.
            VersionInformation versionInfo = DataContext as VersionInformation;

            Title = "About " + versionInfo.ProductName;

            if (IsInsightsOnly)
            {
                try
                {
                    imgSplash.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/PrestoInsightsSplash.png"));
                    imgProductName.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/PrestoInsights.png"));
                    Icon = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/Presto.ico"));
                }
                catch (Exception)
                {
                }
            }

            // Saves the warning's text, size and foreground and both image sources before the
            // product-type logo below replaces imgProductName. The reset branch in OnKeyDown
            // restores exactly these values.
            m_LegalWarning = legalWarning.Text;
            m_LegalWarningFontSize = legalWarning.FontSize;
            m_LegalWarningForeground = legalWarning.Foreground;
            m_SplashSource = imgSplash.Source;
            m_ProductSource = imgProductName.Source;

            // Concatenates the values, so a ProductName of "Studio", a Version of "2.1" and a
            // BuildDate of "B7" give "Studio version 2.1 (B7)".
            tbVersion.Text = versionInfo.ProductName + " version " + versionInfo.Version + " (" + versionInfo.BuildDate + ")";

            // Only the SmartClient and Development product types pick a logo. For any other type
            // the variable stays null and the image from the XAML is kept.
            string productLogoResource = null;
            switch (versionInfo.ProductType)
            {
                case ProductType.SmartClient:
                    productLogoResource = "pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/NewlookSmartclient.png";
                    break;
                case ProductType.Development:
                    productLogoResource = "pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/NewlookDeveloper.png";
                    break;
            }

            if (productLogoResource != null)
            {
                imgProductName.Source = new BitmapImage(new Uri(productLogoResource));
            }
        }

        /// <summary>
        /// Every key goes through base handling first. After that, only A to Z and the top-row
        /// digits 0 to 9 are recorded. Other keys, including numeric keypad digits, change nothing
        /// and do not trigger the reset either.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            char key = '\0';
            if (e.Key >= Key.A && e.Key <= Key.Z)
            {
                // The Key enum lists A to Z in order, so the offset from Key.A gives the letter:
                // Key.C minus Key.A is 2, which gives 'C'. The result is always upper case because
                // Shift is never read.
                key = (char)('A' + (e.Key - Key.A));
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                // The main-row digits use the same offset mapping, so Key.D7 gives '7'.
                key = (char)('0' + (e.Key - Key.D0));
            }

            if (key != '\0')
            {
                // Appends the character, then trims from the front by the old length minus ten.
                // Starting from ten spaces, the first key makes 11 characters and Substring(0)
                // keeps them all. From then on the old length is 11, so Substring(1) drops one
                // character each time and the buffer holds the last 11 keys, which is longer than
                // any word tested below.
                m_KeysPressed = (m_KeysPressed + key).Substring(m_KeysPressed.Length - 10);

                // The tests run in order and the first matching ending wins, so at most one branch
                // runs per key. A word that adds digits to an earlier word is reached by typing
                // on: once the shorter word fires, the next digit makes only the longer word
                // match.
                if (m_KeysPressed.EndsWith("CRASH", StringComparison.Ordinal))
                {
                    // Throws out of the key handler on the UI thread. Nothing here catches it, so
                    // it reaches whatever unhandled-exception handling the application has.
                    throw new Exception("Simulated crash");
                }
                else if (m_KeysPressed.EndsWith("FELICE", StringComparison.Ordinal))
                {
                    // Recolours the warning text and its background and sets size 12. Reset puts
                    // the size and foreground back from the saved fields and sets the background
                    // to Transparent.
                    legalWarning.Foreground = Brushes.Green;
                    legalWarning.Background = Brushes.Red;
                    legalWarning.FontSize = 12;
                }
                else if (m_KeysPressed.EndsWith("BERTO", StringComparison.Ordinal) || m_KeysPressed.EndsWith("HABS", StringComparison.Ordinal))
                {
                    // Loads a picture into imgOverlay and makes it visible. Two different words
                    // lead to this same image.
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Habs.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("CORBIN", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Smoke.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("DARIO", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/123.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                    // Besides showing the overlay, empties the warning text, which reset restores
                    // from m_LegalWarning.
                    legalWarning.Text = string.Empty;
                }
                else if (m_KeysPressed.EndsWith("CHUCKY", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Chucky.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("FABIO", StringComparison.Ordinal))
                {
                    // Hides the product panel and replaces the warning with fixed text in black at
                    // size 14. Reset shows the panel again and restores the saved text, size and
                    // colour.
                    pnlProduct.Visibility = Visibility.Collapsed;
                    legalWarning.Text = "DINGLISH: That computer program are protected in law of\ncopyright and treaty of inter nation. Unaccessed reproducement\nthat distribute this computer, or portion there in it, result\nat severest civility and criminal penalty, and is be\nprosecute the maximal extent able on the law with it.\n";
                    legalWarning.Foreground = Brushes.Black;
                    legalWarning.FontSize = 14;
                }
                else if(m_KeysPressed.EndsWith("GIDEON", StringComparison.Ordinal))
                {
                    legalWarning.Foreground = Brushes.HotPink;
                    legalWarning.FontSize = 12;
                }
                else if (m_KeysPressed.EndsWith("HUGO", StringComparison.Ordinal))
                {
                    // Blurs the whole root grid and tilts it by 3 degrees. A RenderTransform
                    // changes only drawing, not layout, so the dialog keeps its size.
                    rootGrid.Effect = new BlurEffect { Radius = 10 };
                    rootGrid.RenderTransform = new RotateTransform { Angle = 3 };
                }
                else if (m_KeysPressed.EndsWith("HUGO2", StringComparison.Ordinal))
                {
                    // Reached by typing 2 straight after the word above. The stronger blur and the
                    // 6-degree tilt replace the earlier effect rather than adding to it.
                    rootGrid.Effect = new BlurEffect { Radius = 15 };
                    rootGrid.RenderTransform = new RotateTransform { Angle = 6 };
                }
                else if (m_KeysPressed.EndsWith("HUGO23", StringComparison.Ordinal))
                {
                    // Leaves the blur and tilt from the previous step in place, since no reset
                    // runs between matching keys, and adds an overlay image.
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Idea.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("HUGO234", StringComparison.Ordinal))
                {
                    // The last step of this sequence hides the overlay again and raises the blur
                    // radius to 25 and the tilt to 9 degrees.
                    imgOverlay.Visibility = Visibility.Collapsed;
                    rootGrid.Effect = new BlurEffect { Radius = 25 };
                    rootGrid.RenderTransform = new RotateTransform { Angle = 9 };
                }
                else if (m_KeysPressed.EndsWith("IGOR", StringComparison.Ordinal))
                {
                    pnlProduct.Visibility = Visibility.Collapsed;
                    // Follows the same pattern as the other text swaps: the product panel is
                    // hidden, then long replacement text is shown in black at size 12.
                    legalWarning.Text =
                        "In case you didn't know, this software package (you could call it a\ncomputer program as well) and all of it's associated components and\nother bits and pieces are all protected by copyright laws, international\ntreaties and other agreements. Unauthorized (i.e. we didn't give approval)\ncopying, duplication, replication, reproduction, photocopying, retyping,\nreiteration, plagiarizing, recoding by hand, storage on punched cards,\ntape or disk or other retrieval systems, distribution or other forms of\ndispersal of this program, or any portion of it, or even the tiniest\nlittle part of it, however small, or even the thought of doing so, may\nresult in severe civil and criminal penalties, or at the very least, will\nbe severely frowned upon and might get you into lots of trouble, and you\nwouldn't want that! I'd suggest you don't do doing any of these things\nand avoid all future hassles, unless of course we give you permission to\ndo so, then that would be perfectly legitimate, although, I'm not a\nlawyer, so I can't say for certain. Ahhhhhhh dear...";
                    legalWarning.Foreground = Brushes.Black;
                    legalWarning.FontSize = 12;
                }
                else if (m_KeysPressed.EndsWith("JASPER", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Diwali.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("KENJI", StringComparison.Ordinal))
                {
                    pnlProduct.Visibility = Visibility.Collapsed;
                    // Another text swap, here at size 16 so the shorter lines fill the space.
                    legalWarning.Text = "경고 :이 컴퓨터 프로그램은 저작권법\n및 국제 조약에 의해 보호됩니다. 이 프\n로그램 또는 그 일부를 무단으로 복제\n또는 배포하는 경우에는 민사 및 형사\n상의 가중 처벌을받을 수 있으며 법에\n따라 가능한 한 최대로 기소됩니다.";
                    legalWarning.Foreground = Brushes.Black;
                    legalWarning.FontSize = 16;
                }
                else if (m_KeysPressed.EndsWith("LUNA", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Censored.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("KITTY", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Kitty.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("NOVA", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Mandatory.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("MONTREAL", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Snow.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("OTTO", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Rainy.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                    // Also collapses the warning. Only the reset branch makes it visible again.
                    legalWarning.Visibility = Visibility.Collapsed;
                }
                else if (m_KeysPressed.EndsWith("OTTO2", StringComparison.Ordinal))
                {
                    // Uses the second overlay, so this image is shown together with the one
                    // already visible from the previous step.
                    imgOverlay2.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Scope.png"));
                    imgOverlay2.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("OTTO23", StringComparison.Ordinal))
                {
                    // Changes only the source and leaves visibility alone. Reaching this word
                    // takes three matching steps in a row, so imgOverlay is still visible from the
                    // first of them.
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Otto.png"));
                }
                else if (m_KeysPressed.EndsWith("OZ", StringComparison.Ordinal))
                {
                    // Mirrors the whole grid vertically. Reset removes this by setting
                    // RenderTransform to null.
                    rootGrid.RenderTransform = new ScaleTransform { ScaleY = -1 };
                }
                else if (m_KeysPressed.EndsWith("PERCY", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Italian.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("QUINN", StringComparison.Ordinal))
                {
                    // Replaces the product-name image instead of using an overlay. Reset restores
                    // it from m_ProductSource.
                    imgProductName.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/RPGEdition.png"));
                }
                else if (m_KeysPressed.EndsWith("RUFUS", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/BulletHole.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("SILAS", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Tasks.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("TOBIAS", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Singon.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("URSULA", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Holi.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("SOL", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Sun.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("VICTOR", StringComparison.Ordinal))
                {
                    pnlProduct.Visibility = Visibility.Collapsed;
                    // Replaces the warning with fixed text laid out like an exception trace.
                    // Nothing is thrown here.
                    legalWarning.Text = "System.Threading.AbandonedMutexException: The wait completed due to an abandoned mutex.\n  at System.Threading.WaitHandle.WaitOne(Int32 millisecondsTimeout, Boolean exitContext)\n  at System.Threading.WaitHandle.WaitOne()\n  at System.Windows.Window.OnContentRendered(EventArgs e)\n  at System.Windows.Window.&lt;PostContentRendered&gt;b__4(Object unused)\n\n\n\n";
                    legalWarning.Foreground = Brushes.Black;
                    legalWarning.FontSize = 12;
                }
                else if (m_KeysPressed.EndsWith("WALDO", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Recursive.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("WALDO2", StringComparison.Ordinal))
                {
                    imgOverlay2.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Waldo.png"));
                    imgOverlay2.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("XENO", StringComparison.Ordinal))
                {
                    // Mirrors the grid horizontally. The two follow-up words add overlay images
                    // while the mirror stays in place.
                    rootGrid.RenderTransform = new ScaleTransform { ScaleX = -1 };
                }
                else if (m_KeysPressed.EndsWith("XENO2", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Jelly.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("XENO23", StringComparison.Ordinal))
                {
                    imgOverlay2.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Hairy.png"));
                    imgOverlay2.Visibility = Visibility.Visible;
                }
                else if (m_KeysPressed.EndsWith("YORICK", StringComparison.Ordinal))
                {
                    imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Camping.png"));
                    imgOverlay.Visibility = Visibility.Visible;
                }
                else
                {
                    // Reset
                    rootGrid.Effect = null;
                    // Runs for every recorded key that completes no word, including each letter
                    // typed on the way to a word. An effect therefore lasts only until the next
                    // letter or digit that does not extend a match. Reset puts every panel, image,
                    // transform and warning property back using the values saved in OnLoaded.
                    rootGrid.RenderTransform = null;
                    pnlLogo.Visibility = Visibility.Visible;
                    pnlProduct.Visibility = Visibility.Visible;
                    pnlWarning.Visibility = Visibility.Visible;
                    imgSplash.Visibility = Visibility.Visible;
                    imgSplash.Source = m_SplashSource;
                    imgProductName.Source = m_ProductSource;
                    imgOverlay.Visibility = Visibility.Collapsed;
                    imgOverlay2.Visibility = Visibility.Collapsed;
                    legalWarning.Visibility = Visibility.Visible;
                    legalWarning.Text = m_LegalWarning;
                    legalWarning.FontSize = m_LegalWarningFontSize;
                    legalWarning.Foreground = m_LegalWarningForeground;
                    legalWarning.Background = Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Rolling buffer of recent keys. It starts as ten spaces so the trimming arithmetic in
        /// OnKeyDown begins at Substring(0) and never goes below zero.
        /// </summary>
        string m_KeysPressed = new string(' ', 10);
        /// <summary>
        /// These five fields are filled in OnLoaded and written back by the reset branch. Until
        /// Loaded runs they hold default values.
        /// </summary>
        string m_LegalWarning;
        double m_LegalWarningFontSize;
        Brush m_LegalWarningForeground;
        ImageSource m_SplashSource;
        ImageSource m_ProductSource;
	}
}
