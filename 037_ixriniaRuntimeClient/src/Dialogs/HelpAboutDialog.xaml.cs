/*
 * Drives an About dialog that shows version text and product images from a
 * HelpAboutDialogViewModel, with a set of keyboard-triggered visual changes and a small Pong game
 * behind it. OnLoaded writes the version line and picks the product image, then caches the legal
 * notice styling and product image, which ResetEverything later copies back. OnKeyDown keeps a
 * rolling buffer of typed letters and digits and matches its tail against fixed words. A match
 * alters the notice, the overlays or the root grid, while any other letter or digit calls
 * ResetEverything, as does a mouse click. One match starts Pong, run by a 20 ms DispatcherTimer
 * that moves the ball, the mouse-driven left bat and the computer's right bat, with a second timer
 * pausing play for two seconds after each point; the explicit interface members forward straight
 * to the matching Window members.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using ixrinia.License;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Dialogs
{
    /// <summary>
    /// Interaction logic for HelpAboutDialog.xaml
    /// </summary>
    public partial class HelpAboutDialog : Window, IModalWindowView
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public HelpAboutDialog()
        {
            // InitializeComponent must run before anything touches the named elements. Deferring
            // setup to the Loaded event means the view model is read when the window loads, so a
            // DataContext assigned after construction but before showing is still seen.
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
        }

        /// <summary>
        /// OnLoaded consults this to choose alternate splash, product and icon images; the getter
        /// returns a constant false.
        /// </summary>
        public bool IsInsightsOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Called when the window and all child content has been loaded. Sets up the product images and version text.
        /// </summary>
        /// <param name="sender">Reference to the parent object.</param>
        /// <param name="e">Reference to the event arguments associated with the event.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null for a missing DataContext or one of another type. In either
            // case the method stops, so no version text is written and the cached fields that
            // ResetEverything copies back keep their default values.
            HelpAboutDialogViewModel viewModel = this.DataContext as HelpAboutDialogViewModel;
            if(viewModel == null)
            {
                return;
            }

            // Swaps the splash, product name and icon for alternate images and hides the company
            // image.
            if(this.IsInsightsOnly)
            {
                // If building any URI or bitmap here throws, the exception is swallowed and
                // whatever images were already assigned stay; a failure on the second line, for
                // example, keeps the new splash but the original product name image.
                try
                {
                    this.imgSplash.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/PrestoInsightsSplash.png"));
                    this.imgProductName.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/PrestoInsights.png"));

                    this.imgCompany.Visibility = Visibility.Collapsed;
                    this.Icon = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/Presto.ico"));
                }
                catch (Exception)
                {
                    // do nothing
                }
            }

            // Example: ProductName "Runtime" and Version "1.2.3", with BuildDate rendering as X,
            // give "Runtime version 1.2.3 (X)"; non-string parts are concatenated through their
            // ToString.
            this.tbVersion.Text = viewModel.ProductName + " version " + viewModel.Version + " (" + viewModel.BuildDate + ")";
         
            // Null means keep whatever product image the XAML or the branch above supplied; only
            // SmartUi maps to a replacement image.
            string productResource = null;
            if (viewModel.ProductType == ProductType.SmartUi)
            {
                productResource = "pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/NewlookSmartclient.png";
            }

            if (productResource != null)
            {
                this.imgProductName.Source = new BitmapImage(new Uri(productResource));
            }

            // cache current state
            this.m_LegalWarning = this.legalWarning.Text;
            // These captures must follow the setup above. m_ProductSource, for instance, records
            // the SmartUi image if one was chosen, so ResetEverything restores that image rather
            // than the XAML default. Background is not cached here; reset sets it to Transparent
            // instead.
            this.m_LegalWarningFontFamily = this.legalWarning.FontFamily;
            this.m_LegalWarningFontSize = this.legalWarning.FontSize;
            this.m_LegalWarningForeground = this.legalWarning.Foreground;
            this.m_ProductSource = this.imgProductName.Source;
        }

        /// <summary>
        /// Rolling buffer of recent keys, seeded with ten blanks so EndsWith has a full-length
        /// string before anything is typed. The blanks never match a pattern, because only letters
        /// and digits are appended.
        /// </summary>
        private string m_KeysPressed = new string(' ', 10); // 10 character string consisting of blanks
        /// <summary>
        /// Converts the pressed key to an uppercase letter or digit, appends it to the buffer and
        /// tests the buffer's tail against each pattern in order. The first match applies its
        /// effect, and a letter or digit that completes no pattern calls ResetEverything. Keys
        /// outside A to Z and the top-row digits, such as Shift, Space or the numeric keypad, leave
        /// both the buffer and the display untouched.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            char chr = '\0';
            if (e.Key >= Key.A && e.Key <= Key.Z)
            {
                // The Key enum keeps A to Z contiguous, so the offset from Key.A gives the letter:
                // Key.C minus Key.A is 2, giving 'C'. Shift state is ignored, so lowercase and
                // uppercase typing match alike.
                chr = (char)('A' + (e.Key - Key.A));
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                // Same mapping for the main-row digits D0 to D9; Key.D7 gives '7'.
                chr = (char)('0' + (e.Key - Key.D0));
            }

            // '\0' marks an unmapped key. Such a key is ignored entirely rather than treated as a
            // mismatch, so modifier keys do not clear an active effect.
            if (chr != '\0')
            {
                // Appends the character, then drops characters from the front starting at the old
                // length minus ten. The buffer starts at ten characters, so the first key keeps
                // all eleven and each later key drops one, leaving the eleven most recent
                // characters; that is enough for the longest pattern of nine. Example: after
                // typing P, O, N, G the tail reads "PONG".
                this.m_KeysPressed = (this.m_KeysPressed + chr.ToString()).Substring(this.m_KeysPressed.Length - 10);

                // Throws an exception wrapping an inner exception, so a two-level exception chain
                // propagates out of OnKeyDown to the dispatcher. No effect or reset runs for this
                // key, though the buffer has already been updated.
                if (this.m_KeysPressed.EndsWith("CRASH", StringComparison.Ordinal))
                {
                    try
                    {
                        throw new Exception("PLEASE IGNORE - Simulated inner exception");
                    }
                    catch (Exception exception)
                    {
                        throw new Exception("PLEASE IGNORE - Simulated crash", exception);
                    }
                }

                // Each branch tests only the end of the buffer, so a pattern matches no matter
                // what was typed before it, and the first matching branch wins.
                if (this.m_KeysPressed.EndsWith("BELINDA", StringComparison.Ordinal))
                {
                    // Recolours the notice and shrinks its font. ResetEverything restores the
                    // foreground and size from the cache and sets the background back to
                    // Transparent.
                    this.legalWarning.Foreground = Brushes.Green;
                    this.legalWarning.Background = Brushes.Red;
                    this.legalWarning.FontSize = 12;
                }
                else if (this.m_KeysPressed.EndsWith("ROLAND", StringComparison.Ordinal) || this.m_KeysPressed.EndsWith("HABS", StringComparison.Ordinal))
                {
                    // Most branches follow this shape: load an image from the resource assembly
                    // into imgOverlay and make it visible. The previous source is replaced, and
                    // ResetEverything later hides the overlay without clearing its source.
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Habs.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("FERGUS", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Cricket.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("OSWALD", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/123.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                    // Also blanks the notice text; reset restores it from m_LegalWarning.
                    this.legalWarning.Text = string.Empty;
                }
                else if (this.m_KeysPressed.EndsWith("LEOPOLD", StringComparison.Ordinal) || this.m_KeysPressed.EndsWith("CHUCKY", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Chucky.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("COFFEE", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Coffee.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("COVID", StringComparison.Ordinal) || this.m_KeysPressed.EndsWith("2020", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/FaceMask.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("GUSTAV", StringComparison.Ordinal))
                {
                    // Hides the product panel and swaps the notice for alternate multi-line
                    // wording in black at size 14; ResetEverything restores all three.
                    this.pnlProduct.Visibility = Visibility.Collapsed;
                    this.legalWarning.Text = "DINGLISH: That computer program are protected in law of\n" +
                                              "copyright and treaty of inter nation. Unaccessed reproducement\n" +
                                              "that distribute this computer, or portion there in it, result\n" +
                                              "at severest civility and criminal penalty, and is be\n" +
                                              "prosecute the maximal extent able on the law with it.\n";
                    this.legalWarning.Foreground = Brushes.Black;
                    this.legalWarning.FontSize = 14;
                }
                else if (this.m_KeysPressed.EndsWith("HORACE", StringComparison.Ordinal))
                {
                    this.legalWarning.Foreground = Brushes.HotPink;
                    this.legalWarning.FontSize = 12;
                }
                else if (this.m_KeysPressed.EndsWith("IGNATZ", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Guitar.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("JOLYON", StringComparison.Ordinal))
                {
                    // Blurs the whole root grid and tilts it by 3 degrees. The next three branches
                    // extend this word with the digits 2, 3 and 4, and each digit completes a new
                    // pattern, so no reset happens between them and the effects accumulate. For
                    // example, the "23" step shows an overlay on top of the stronger blur and
                    // 6-degree tilt left by the "2" step.
                    this.rootGrid.Effect = new BlurEffect() { Radius = 10 };
                    this.rootGrid.RenderTransform = new RotateTransform() { Angle = 3 };
                }
                else if (this.m_KeysPressed.EndsWith("JOLYON2", StringComparison.Ordinal))
                {
                    // Assigns a new effect and transform rather than adding to the earlier ones,
                    // so the blur becomes 15 and the tilt 6 degrees in absolute terms.
                    this.rootGrid.Effect = new BlurEffect() { Radius = 15 };
                    this.rootGrid.RenderTransform = new RotateTransform() { Angle = 6 };
                }
                else if (this.m_KeysPressed.EndsWith("JOLYON23", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Idea.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("JOLYON234", StringComparison.Ordinal))
                {
                    // Final step of the chain: hides the overlay shown by the previous step and
                    // raises the blur to 25 and the tilt to 9 degrees.
                    this.imgOverlay.Visibility = Visibility.Collapsed;
                    this.rootGrid.Effect = new BlurEffect() { Radius = 25 };
                    this.rootGrid.RenderTransform = new RotateTransform() { Angle = 9 };
                }
                else if (this.m_KeysPressed.EndsWith("KASPAR", StringComparison.Ordinal) || this.m_KeysPressed.EndsWith("KLARA", StringComparison.Ordinal))
                {
                    this.pnlProduct.Visibility = Visibility.Collapsed;
                    this.legalWarning.Text = "In case you didn't know, this software package (you could call it a\n" +
                                              "computer program as well) and all of it's associated components and\n" +
                                              "other bits and pieces are all protected by copyright laws, international\n" +
                                              "treaties and other agreements. Unauthorized (i.e. we didn't give approval)\n" +
                                              "copying, duplication, replication, reproduction, photocopying, retyping,\n" +
                                              "reiteration, plagiarizing, recoding by hand, storage on punched cards,\n" +
                                              "tape or disk or other retrieval systems, distribution or other forms of\n" +
                                              "dispersal of this program, or any portion of it, or even the tiniest\n" +
                                              "little part of it, however small, or even the thought of doing so, may\n" +
                                              "result in severe civil and criminal penalties, or at the very least, will\n" +
                                              "be severely frowned upon and might get you into lots of trouble, and you\n" +
                                              "wouldn't want that! I'd suggest you don't do doing any of these things\n" +
                                              "and avoid all future hassles, unless of course we give you permission to\n" +
                                              "do so, then that would be perfectly legitimate, although, I'm not a\n" +
                                              "lawyer, so I can't say for certain. Ahhhhhhh dear...";
                    this.legalWarning.Foreground = Brushes.Black;
                    this.legalWarning.FontSize = 12;
                }
                else if (this.m_KeysPressed.EndsWith("LUDMILA", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Diwali.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("ODELIA", StringComparison.Ordinal))
                {
                    this.pnlProduct.Visibility = Visibility.Collapsed;
                    // Hides the product panel and shows the notice in another language at the
                    // largest font used here, 16.
                    this.legalWarning.Text = "경고 :이 컴퓨터 프로그램은 저작권법\n" + 
                                              "및 국제 조약에 의해 보호됩니다. 이 프\n" +
                                              "로그램 또는 그 일부를 무단으로 복제\n" +
                                              "또는 배포하는 경우에는 민사 및 형사\n" +
                                              "상의 가중 처벌을받을 수 있으며 법에\n" +
                                              "따라 가능한 한 최대로 기소됩니다.";
                    this.legalWarning.Foreground = Brushes.Black;
                    this.legalWarning.FontSize = 16;
                }
                else if (this.m_KeysPressed.EndsWith("QUENTIN", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Censored.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("KITTY", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Kitty.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("ROSCOE", StringComparison.Ordinal))
                {
                    this.legalWarning.Foreground = Brushes.LimeGreen;
                    this.legalWarning.Background = Brushes.Black;
                    // Also switches the font family; the cached family restores it on reset.
                    this.legalWarning.FontFamily = new FontFamily("Courier New");
                    this.legalWarning.FontSize = 11;
                }
                else if (this.m_KeysPressed.EndsWith("ROSAMUND", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Rosamund.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("SYLVIA", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Fantastic.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("MEETING", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Meeting.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("MONTREAL", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Snow.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("TOBIAS", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Rainy.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                    // Hides the notice entirely; reset makes it visible again. The next two
                    // branches extend this word with 2 and then 3. The "2" step adds a second
                    // image on imgOverlay2 while the first overlay stays, and the "23" step swaps
                    // the first overlay's image without touching its visibility.
                    this.legalWarning.Visibility = Visibility.Collapsed;
                }
                else if (this.m_KeysPressed.EndsWith("TOBIAS2", StringComparison.Ordinal))
                {
                    this.imgOverlay2.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Scope.png"));
                    this.imgOverlay2.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("TOBIAS23", StringComparison.Ordinal))
                {
                    // Only the source changes here. Typing the chain in sequence leaves imgOverlay
                    // visible from the first step, but a mouse click between keys hides it, and
                    // this step alone does not show it again.
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Tobias.png"));
                }
                else if (this.m_KeysPressed.EndsWith("OZ", StringComparison.Ordinal) || this.m_KeysPressed.EndsWith("AUS", StringComparison.Ordinal))
                {
                    // A ScaleY of -1 mirrors the grid vertically about its render origin, and
                    // reset clears RenderTransform. A later branch does the same horizontally with
                    // ScaleX -1.
                    this.rootGrid.RenderTransform = new ScaleTransform() { ScaleY = -1 };
                }
                else if (this.m_KeysPressed.EndsWith("ULRICH", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Italian.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("VERNON", StringComparison.Ordinal))
                {
                    // Replaces the product-name image; reset restores m_ProductSource.
                    this.imgProductName.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/RPGEdition.png"));
                }
                else if (this.m_KeysPressed.EndsWith("PONG", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Pong.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                    // Shows the table image and starts the game. P, O and N each complete no
                    // pattern and so reset the dialog first, which means StopPong has already
                    // ended any earlier game by the time this runs.
                    this.StartPong();
                }
                else if (this.m_KeysPressed.EndsWith("WALDO", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/BulletHole.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("XAVIER", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Tasks.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("YORICK", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Singon.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("ZELDA", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Holi.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("SOL", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Sun.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("BARNABY", StringComparison.Ordinal))
                {
                    this.pnlProduct.Visibility = Visibility.Collapsed;
                    // Hides the product panel and shows a stack-trace-like text as the notice, in
                    // black at size 12.
                    this.legalWarning.Text = "System.Threading.AbandonedMutexException: The wait completed due to an abandoned mutex." +
                                             "\n  at System.Threading.WaitHandle.WaitOne(Int32 millisecondsTimeout, Boolean exitContext)" +
                                             "\n  at System.Threading.WaitHandle.WaitOne()" +
                                             "\n  at System.Windows.Window.OnContentRendered(EventArgs e)" +
                                             "\n  at System.Windows.Window.&lt;PostContentRendered&gt;b__4(Object unused)" +
                                             "\n" +
                                             "\n" +
                                             "\n" +
                                             "\n";
                    this.legalWarning.Foreground = Brushes.Black;
                    this.legalWarning.FontSize = 12;
                }
                else if (this.m_KeysPressed.EndsWith("CORNELIUS", StringComparison.Ordinal))
                {
                    // Sets the product image to the same one the alternate branch in OnLoaded
                    // would use.
                    this.imgProductName.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/PrestoInsights.png"));
                }
                else if (this.m_KeysPressed.EndsWith("TEA", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Tea.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("DESMOND", StringComparison.Ordinal))
                {
                    // The next branch, for this word followed by 2, adds a second image on
                    // imgOverlay2 while this overlay stays visible.
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Recursive.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("DESMOND2", StringComparison.Ordinal))
                {
                    this.imgOverlay2.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Desmond.png"));
                    this.imgOverlay2.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("ERASMUS", StringComparison.Ordinal))
                {
                    // Mirrors the grid horizontally. Its 2 and 23 extensions keep this transform
                    // and add imgOverlay, then imgOverlay2, on top.
                    this.rootGrid.RenderTransform = new ScaleTransform() { ScaleX = -1 };
                }
                else if (this.m_KeysPressed.EndsWith("ERASMUS2", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Jelly.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("ERASMUS23", StringComparison.Ordinal))
                {
                    this.imgOverlay2.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Hairy.png"));
                    this.imgOverlay2.Visibility = Visibility.Visible;
                }
                else if (this.m_KeysPressed.EndsWith("FLORIAN", StringComparison.Ordinal))
                {
                    this.imgOverlay.Source = new BitmapImage(new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Hidden/Camping.png"));
                    this.imgOverlay.Visibility = Visibility.Visible;
                }
                else
                {
                    // Any letter or digit that completes no pattern lands here, including the
                    // earlier letters of a pattern being typed. Every effect therefore lasts only
                    // until the next unmatched key, and this is also the only keyboard route to
                    // StopPong.
                    this.ResetEverything();
                }
            }
        }

        /// <summary>
        /// Restores the dialog to the state captured at the end of OnLoaded, undoing every effect
        /// the key patterns can apply. It runs on every unmatched key and every mouse click, so it
        /// must tolerate being called when nothing is active.
        /// </summary>
        private void ResetEverything()
        {
            // Fancy visual effect
            this.rootGrid.Effect = null;
            // Clears both the blur and any rotation or mirror transform from the root grid.
            this.rootGrid.RenderTransform = null;

            // Banner
            this.pnlLogo.Visibility = Visibility.Visible;

            // The product overlay
            this.pnlProduct.Visibility = Visibility.Visible;  
            // The logo, product and warning panels are made visible unconditionally, whatever
            // state they were in.
            this.pnlWarning.Visibility = Visibility.Visible;

            // Splash image
            this.imgSplash.Visibility = Visibility.Visible;
            // Re-establishes a binding from the DataContext's Splash path to imgSplash through
            // ImageBrush.ImageSourceProperty, replacing any binding previously set on that
            // property.
            BindingOperations.SetBinding(this.imgSplash, ImageBrush.ImageSourceProperty, new Binding("Splash"));

            // Product name
            this.imgProductName.Source = this.m_ProductSource;

            // Overlay image
            this.imgOverlay.Visibility = Visibility.Collapsed;
            // Both overlays are hidden but keep their sources; the next branch that shows one
            // loads a new image anyway.
            this.imgOverlay2.Visibility = Visibility.Collapsed;

            // Legal warning
            this.legalWarning.Visibility = Visibility.Visible;
            // Text, family, size and foreground come back from the fields filled at the end of
            // OnLoaded.
            this.legalWarning.Text = this.m_LegalWarning;
            this.legalWarning.FontFamily = this.m_LegalWarningFontFamily;
            this.legalWarning.FontSize = this.m_LegalWarningFontSize;
            this.legalWarning.Foreground = this.m_LegalWarningForeground;
            // Background is not cached, so it is reset to Transparent; two branches above change
            // it.
            this.legalWarning.Background = Brushes.Transparent;

            // Disable Pong
            this.StopPong();
        }

        #region Pong

        /// <summary>
        /// Cached legal-notice state and product image, written once at the end of OnLoaded and
        /// read by ResetEverything.
        /// </summary>
        private string m_LegalWarning;
        private FontFamily m_LegalWarningFontFamily;
        private double m_LegalWarningFontSize;
        private Brush m_LegalWarningForeground;
        private ImageSource m_ProductSource;

        /// <summary>
        /// Created in StartPong and used by ResetBall to pick the ball's vertical direction, so
        /// ResetBall must not run before StartPong.
        /// </summary>
        private Random m_Random;
        /// <summary>
        /// Set once either score reaches 11. From then on bat collisions, scoring and the computer
        /// bat stop, while the ball bounces off all four walls.
        /// </summary>
        private bool m_GameOver;

        /// <summary>
        /// Top edges, not centres, of the left mouse-driven bat and the right computer bat, in
        /// canvas coordinates.
        /// </summary>
        private double m_Bat1Y;
        private double m_Bat2Y;

        /// <summary>
        /// Top-left corner of the ball in canvas coordinates.
        /// </summary>
        private double m_BallPositionX;
        private double m_BallPositionY;

        /// <summary>
        /// Each component is +1 or -1, so the ball always travels at 45 degrees, moving m_BallSpeed
        /// pixels on each axis per tick.
        /// </summary>
        private double m_BallDirectionX;
        private double m_BallDirectionY;

        /// <summary>
        /// Pixels per tick on each axis. It starts at 5 and gains 0.5 per return by the left bat,
        /// never decreasing until the next ResetBall.
        /// </summary>
        private double m_BallSpeed;
        /// <summary>
        /// Drives the game at one tick per 20 ms, about 50 updates a second; created in StartPong
        /// and stopped in StopPong.
        /// </summary>
        private DispatcherTimer m_BallTimer;
        /// <summary>
        /// Non-null while a point pause is running; the ball timer checks it and skips its tick.
        /// </summary>
        private DispatcherTimer m_PauseTimer;

        /// <summary>
        /// Points for the left player and the computer; 11 for either side ends the game.
        /// </summary>
        private int m_Score1;
        private int m_Score2;

        /// <summary>
        /// Bounds of the table
        /// </summary>
        private readonly Rect m_Bounds = new Rect(new Point(8, 8), new Size(550, 344));

        /// <summary>
        /// Starts the game: zeroes the scores and centres the ball. Both bats start at the vertical
        /// middle, 8 + 344 / 2 = 180, with a height of 50. The mouse is then captured to the window
        /// and a new ball timer started.
        /// </summary>
        private void StartPong()
        {
            this.m_Random = new Random();
            this.m_GameOver = false;

            // Enable pong
            this.m_Bat1Y = this.m_Bounds.Top + this.m_Bounds.Height / 2;
            this.m_Bat2Y = this.m_Bounds.Top + this.m_Bounds.Height / 2;

            this.canvasPong.Visibility = Visibility.Visible;
            // Bat heights return to 50 at each start, undoing the resizing that scoring applies.
            this.shpBat1.Height = this.shpBat2.Height = 50;
            this.shpBat2.Visibility = this.shpBat1.Visibility = Visibility.Visible;

            // Passing true zeroes both scores before they are shown. With zeros the 11-point check
            // passes, so game over is not set.
            this.ShowScore(true);

            // Relies on m_Random having been created just above.
            this.ResetBall();

            // Capturing keeps mouse input routed to this window while the game runs, and StopPong
            // releases it. The bat position itself is read with Mouse.GetPosition on each tick.
            this.CaptureMouse();

            // Each start creates a fresh timer; StopPong stops and drops the previous one.
            this.m_BallTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
            this.m_BallTimer.Tick += this.OnBallTimerTick;
            this.m_BallTimer.Start();
        }

        /// <summary>
        /// Acts only when the canvas is showing, so the many ResetEverything calls made outside a
        /// game do not release a mouse capture they did not take.
        /// </summary>
        private void StopPong()
        {
            // Disable pong
            if (this.canvasPong.Visibility == Visibility.Visible)
            {
                this.ReleaseMouseCapture();

                this.m_BallTimer?.Stop();
                // m_PauseTimer is left alone here; if a pause is running, it still fires once and
                // clears itself.
                this.m_BallTimer = null;
                this.canvasPong.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Any mouse button press in the dialog undoes all effects and stops a running game, so
        /// clicking during Pong ends it.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            this.ResetEverything();
        }

        /// <summary>
        /// One game step every 20 ms. Unless paused, it moves the left bat to the mouse, advances
        /// and bounces the ball, then resolves bat hits. After that it scores side-wall hits and
        /// finally moves the computer bat.
        /// </summary>
        private void OnBallTimerTick(object sender, EventArgs e)
        {
            // During the two-second pause after a point the whole tick is skipped, so neither the
            // ball nor the mouse-driven bat moves.
            if (this.m_PauseTimer != null)
            {
                return;
            }

            if (this.m_PauseTimer != null)
            {
                return;
            }

            // The mouse coordinates relative to the dialog
            Point position = Mouse.GetPosition(this);

            // The bat's top follows the mouse Y, clamped so the bat stays inside the table. With
            // the 50-pixel start height, its top ranges from 8 to 352 - 50 = 302.
            this.m_Bat1Y = Math.Max(position.Y, this.m_Bounds.Top);
            this.m_Bat1Y = Math.Min(this.m_Bat1Y, this.m_Bounds.Bottom - this.shpBat1.ActualHeight);
            Canvas.SetTop(this.shpBat1, this.m_Bat1Y);

            // Example: at speed 5, heading right and up, a ball at (283, 180) moves to (288, 175).
            this.m_BallPositionX += this.m_BallDirectionX * this.m_BallSpeed;
            this.m_BallPositionY += this.m_BallDirectionY * this.m_BallSpeed;

            // X is clamped into the table so the ball cannot pass the side walls. The wall checks
            // further down then see a left edge of 8 or a right edge of 558.
            this.m_BallPositionX = Math.Max(this.m_BallPositionX, this.m_Bounds.Left);
            this.m_BallPositionX = Math.Min(this.m_BallPositionX, this.m_Bounds.Right - this.shpBall.ActualWidth);

            // The top and bottom walls reflect the vertical direction and snap the ball back
            // inside, so it does not stay past the wall and flip again on the next tick.
            if (this.m_BallPositionY < this.m_Bounds.Top)
            {
                this.m_BallDirectionY *= -1;
                this.m_BallPositionY = this.m_Bounds.Top;
            }

            if (this.m_BallPositionY + this.shpBall.ActualHeight > this.m_Bounds.Bottom)
            {
                this.m_BallDirectionY *= -1;
                this.m_BallPositionY = this.m_Bounds.Bottom - this.shpBall.ActualHeight;
            }

            Canvas.SetLeft(this.shpBall, this.m_BallPositionX);
            Canvas.SetTop(this.shpBall, this.m_BallPositionY);

            // These rectangles are taken after wall handling but before bat handling. The later
            // side-wall scoring checks use this same ballRectangle, not the position the bat code
            // may adjust.
            Rect ballRectangle = new Rect(new Point(this.m_BallPositionX, this.m_BallPositionY), new Size(this.shpBall.ActualWidth, this.shpBall.ActualHeight));
            // The bats' horizontal positions come from their attached Canvas.Left values; only
            // their tops are held in fields.
            Rect bat1Rectangle = new Rect(new Point(Canvas.GetLeft(this.shpBat1), this.m_Bat1Y), new Size(this.shpBat1.ActualWidth, this.shpBat1.ActualHeight));
            Rect bat2Rectangle = new Rect(new Point(Canvas.GetLeft(this.shpBat2), this.m_Bat2Y), new Size(this.shpBat2.ActualWidth, this.shpBat2.ActualHeight));

            // Rect is a struct, so intersection is a copy and Intersect changes only it, leaving
            // ballRectangle intact for the second test. When there is no overlap, Intersect makes
            // the copy Empty.
            Rect intersection = ballRectangle;

            intersection.Intersect(bat1Rectangle);
            if (!intersection.IsEmpty && !this.m_GameOver)
            {
                // A hit on the left bat sends the ball right and moves it to the bat's right edge,
                // so it does not register again on the next tick.
                this.m_BallDirectionX *= -1;
                this.m_BallPositionX = bat1Rectangle.Right;

                // This is to check we are only doing the change once if the collision overlaps with 2 corners
                if (this.m_BallDirectionY > 0 && ballRectangle.Contains(new Point(bat1Rectangle.Right, bat1Rectangle.Top)) || this.m_BallDirectionY < 0 && ballRectangle.Contains(new Point(bat1Rectangle.Right, bat1Rectangle.Bottom)))
                {
                    // The ball also bounces vertically only when it covers the bat's leading
                    // corner in its direction of travel. That is the top corner while moving down
                    // or the bottom corner while moving up, as if struck by the end of the bat.
                    this.m_BallDirectionY *= -1;
                }

                // Only left-bat returns speed the ball up. After four returns the speed is 5 + 4 ×
                // 0.5 = 7 pixels per tick on each axis.
                this.m_BallSpeed += 0.5;
            }

            intersection = ballRectangle;

            intersection.Intersect(bat2Rectangle);
            if (!intersection.IsEmpty && !this.m_GameOver)
            {
                this.m_BallDirectionX *= -1;
                // Places the ball so its right edge meets the bat's left edge; computer returns
                // keep the current speed.
                this.m_BallPositionX = bat2Rectangle.Left - this.shpBall.ActualWidth;

                // This is to check we are only doing the change once if the collision overlaps with 2 corners
                if (this.m_BallDirectionY > 0 && ballRectangle.Contains(new Point(bat2Rectangle.Left, bat2Rectangle.Top)) || this.m_BallDirectionY < 0 && ballRectangle.Contains(new Point(bat2Rectangle.Left, bat2Rectangle.Bottom)))
                {
                    this.m_BallDirectionY *= -1;
                }
            }

            // After game over the side walls simply reflect the ball; otherwise reaching the left
            // wall scores for the computer.
            if (ballRectangle.Left <= this.m_Bounds.Left)
            {
                if (this.m_GameOver)
                {
                    this.m_BallDirectionX *= -1;
                }
                else
                {
                    ++this.m_Score2;
                    // A false return means the score just reached 11, and ShowScore has hidden the
                    // bats and set game over. The tick returns before resetting, so the ball keeps
                    // its course and from then on bounces off every wall.
                    if (!this.ShowScore())
                    {
                        return;
                    }

                    // Order matters here. PauseBall sets m_PauseTimer so the next ticks are
                    // skipped, and ResetBall recentres the ball so play resumes from the middle
                    // after two seconds.
                    this.PauseBall();
                    this.ResetBall();
                }
            }

            if (ballRectangle.Right >= this.m_Bounds.Right)
            {
                if (this.m_GameOver)
                {
                    this.m_BallDirectionX *= -1;
                }
                else
                {
                    // Reaching the right wall scores for the player.
                    ++this.m_Score1;
                    if (!this.ShowScore())
                    {
                        return;
                    }

                    // Each player point shrinks the player's bat by 5, to no less than 20, and
                    // grows the computer's by 10, to no more than 200. After three player points
                    // the heights are 35 and 80.
                    this.shpBat1.Height = Math.Max(20, this.shpBat1.ActualHeight - 5);
                    this.shpBat2.Height = Math.Min(200, this.shpBat2.ActualHeight + 10);

                    this.PauseBall();
                    this.ResetBall();
                }
            }

            // The computer bat moves after collisions are resolved, so it reacts to the ball's
            // direction after any bounce in this tick.
            this.MoveComputer();
        }

        /// <summary>
        /// Moves the right bat toward the ball, but only while the ball heads its way. It compares
        /// the two centres and steps at 80 percent of the ball speed, so at speed 5 it moves 4
        /// pixels per tick against the ball's 5 and can fall behind on long rallies.
        /// </summary>
        private void MoveComputer()
        {
            // While the ball heads left or the game is over, the computer bat stays where it is.
            if (this.m_BallDirectionX < 0 || this.m_GameOver)
            {
                return;
            }

            Rect ballRectangle = new Rect(new Point(this.m_BallPositionX, this.m_BallPositionY), new Size(this.shpBall.ActualWidth, this.shpBall.ActualHeight));
            Rect bat2Rectangle = new Rect(new Point(Canvas.GetLeft(this.shpBat2), this.m_Bat2Y), new Size(this.shpBat2.ActualWidth, this.shpBat2.ActualHeight));

            double ballY = ballRectangle.Top + ballRectangle.Height / 2;
            double bat2Y = bat2Rectangle.Top + bat2Rectangle.Height / 2;

            double speed = this.m_BallSpeed * 0.8;

            // Equal centres leave the bat still.
            if (ballY < bat2Y)
            {
                this.m_Bat2Y -= speed;
            }
            else if (ballY > bat2Y)
            {
                this.m_Bat2Y += speed;
            }

            // Clamped like the player's bat, using the computer bat's current rendered height,
            // which scoring grows up to 200.
            this.m_Bat2Y = Math.Max(this.m_Bat2Y, this.m_Bounds.Top);
            this.m_Bat2Y = Math.Min(this.m_Bat2Y, this.m_Bounds.Bottom - this.shpBat2.ActualHeight);
            Canvas.SetTop(this.shpBat2, this.m_Bat2Y);
        }

        /// <summary>
        /// Creates a one-shot two-second timer whose tick stops and clears itself. The ball timer
        /// keeps firing meanwhile but skips its work while m_PauseTimer is non-null.
        /// </summary>
        private void PauseBall()
        {
            this.m_PauseTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            this.m_PauseTimer.Tick += (object s, EventArgs e) =>
            {
                this.m_PauseTimer.Stop();
                // Clearing the field is what resumes play.
                this.m_PauseTimer = null;
            };
            this.m_PauseTimer.Start();
        }

        /// <summary>
        /// Recentres the ball at (8 + 550 / 2, 8 + 344 / 2) = (283, 180) at the starting speed of
        /// 5. It always heads right, toward the computer, and up or down at random with roughly
        /// even odds.
        /// </summary>
        private void ResetBall()
        {
            this.m_BallPositionX = this.m_Bounds.Left + this.m_Bounds.Width / 2;
            this.m_BallPositionY = this.m_Bounds.Top + this.m_Bounds.Height / 2;
            this.m_BallDirectionX = 1;
            // NextDouble returns values in [0, 1), so a value above 0.5 gives 1 and any other
            // gives -1.
            this.m_BallDirectionY = this.m_Random.NextDouble() > 0.5 ? 1 : -1;
            this.m_BallSpeed = 5;
        }

        /// <summary>
        /// Optionally zeroes both scores, writes them to the score text blocks and reports whether
        /// play continues. False means one side has 11 or more, in which case it also hides both
        /// bats and sets m_GameOver; callers that get false must not reset the ball.
        /// </summary>
        private bool ShowScore(bool reset = false)
        {
            if (reset)
            {
                this.m_Score1 = this.m_Score2 = 0;
            }

            this.score1.Text = this.m_Score1.ToString();
            this.score2.Text = this.m_Score2.ToString();

            // Reached 11?
            if (this.m_Score1 >= 11 || this.m_Score2 >= 11)
            {
                this.shpBat1.Visibility = this.shpBat2.Visibility = Visibility.Collapsed;
                this.m_GameOver = true;

                return false;
            }

            return true;
        }

        #endregion

        #region IModalWindowView implementation

        /// <summary>
        /// Shows the view as modal dialog.
        /// </summary>
        /// <returns>True if the user accepts a view; otherwise, false if the view was closed or cancelled.</returns>
        bool? IModalWindowView.ShowDialog()
        {
            // Forwards to Window.ShowDialog, which blocks until the window closes and then returns
            // its DialogResult.
            return this.ShowDialog();
        }

        /// <summary>
        /// Gets or sets the view DialogResult.
        /// </summary>
        bool? IModalWindowView.DialogResult
        {
            get
            {
                // Forwards to Window.DialogResult; setting it while the window is shown modally
                // closes the window.
                return this.DialogResult;
            }
            set
            {
                this.DialogResult = value;
            }
        }

        /// <summary>
        /// Called when the view is closed.
        /// </summary>
        event EventHandler IModalWindowView.Closed
        {
            add
            {
                // Handlers added through the interface attach to the Window's own Closed event, so
                // they fire however the window is closed.
                Closed += value;
            }
            remove
            {
                Closed -= value;
            }
        }

        /// <summary>
        /// Closes the view.
        /// </summary>
        void IModalWindowView.Close()
        {
            // Closes the window, raising Closed for handlers added through either route.
            this.Close();
        }

        #endregion

        #region IView implementation

        /// <summary>
        /// Searches the parent for an object with the given identifier.
        /// </summary>
        /// <param name="name">The identifier for which to search.</param>
        /// <returns>Reference to the found object or null if not found.</returns>
        object IView.FindName(string name)
        {
            // Resolves names in this window's namescope, such as the elements named in its XAML.
            return this.FindName(name);
        }

        /// <summary>
        /// A reference to the data context object bound to the view.
        /// </summary>
        object IView.DataContext
        {
            get
            {
                // The same property OnLoaded reads. Assigning a HelpAboutDialogViewModel here
                // before the window loads is what lets OnLoaded fill in the version and images.
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Called when the view is loaded.
        /// </summary>
        event RoutedEventHandler IView.Loaded
        {
            add
            {
                // Forwards to the Window's Loaded event, the same one the constructor uses for
                // OnLoaded.
                this.Loaded += value;
            }
            remove
            {
                this.Loaded -= value;
            }
        }

        /// <summary>
        /// Shows the view.
        /// </summary>
        void IView.Show()
        {
            // Shows the window non-modally and returns at once; setting DialogResult on a window
            // shown this way throws InvalidOperationException.
            this.Show();
        }

        #endregion // IView implementation
    }
}
