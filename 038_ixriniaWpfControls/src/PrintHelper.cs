using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using ixrinia.Communications;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Prints a terminal screen either as a rendered image of its window or as monospaced text
    /// built from the screen's cells.
    /// </summary>
    public static class PrintHelper
    {
        private const int LOGPIXELSX = 88;

        /// <summary>
        /// Any exception is logged and shown in a message box rather than passed to the caller.
        /// </summary>
        public static void PrintScreen(Visual visual, Fields.PrintFormat format, ixrinia.Fields.IScreen screen, string title)
        {
            try
            {
                Window visualWindow = System.Windows.Window.GetWindow(visual);
                Window mainWindow = System.Windows.Application.Current.MainWindow;
                if (visualWindow != null)
                {
                    // The print dialog is owned by MainWindow, so the window holding the visual is
                    // made main for the duration of printing.
                    System.Windows.Application.Current.MainWindow = visualWindow;
                }

                if (format == Fields.PrintFormat.Text)
                {
                    PrintAsText(screen, title);
                }
                else
                {
                    // Non-popup screens print the whole window; popups print only the given
                    // visual.
                    if (screen != null && !screen.Popup && visualWindow != null)
                    {
                        visual = visualWindow;
                    }

                    PrintAsImage(visual, title);
                }

                // Restore main window and re-focus, should never be null as it can be swapped between multi and single forms
                if (mainWindow != null)
                {
                    System.Windows.Application.Current.MainWindow = mainWindow;
                }
                // If we swapped reset
                else
                {
                    // With no previous main window there is nothing to restore, so the current
                    // foreground window is activated instead.
                    Win32Pinvoke.SetActiveWindow(Win32Pinvoke.GetForegroundWindow());
                }
            }
            catch (Exception exception)
            {
                DebugSingleton.Trace(LogCategory.Error, string.Format(UIStrings.NewlookPrintingErrorMessage, exception.Message));
                System.Windows.MessageBox.Show(
                    string.Format(UIStrings.NewlookPrintingErrorMessage, exception.Message), UIStrings.NewlookPrintingErrorCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private static void PrintAsImage(Visual visual, string description)
        {
            if (visual == null)
            {
                return;
            }

            System.Windows.Controls.PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                System.Windows.Controls.Image image = VisualToImage(visual);
                if (image == null)
                {
                    return;
                }

                // Determine how much should be clipped from the edges.
                // OriginWidth and OriginHeight represent the X and Y coordinates of the first printable point on the page.
                // (The margin is in relation to the page size and is not otherwise accounted for.)
                var capabilities = printDialog.PrintQueue.GetPrintCapabilities();
                // The imageable-area origin is used as the top-left offset of the content.
                var clipWidth = capabilities.PageImageableArea.OriginWidth;
                var clipHeight = capabilities.PageImageableArea.OriginHeight;

                var viewBox = new Viewbox()
                {
                    Stretch = Stretch.Uniform,
                    VerticalAlignment = VerticalAlignment.Top,
                    Child = image
                };
                // Uniform stretch keeps the screen's aspect ratio, and VerticalAlignment Top keeps
                // it at the top of the page.
                viewBox.Arrange(new Rect(
                    clipWidth,
                    clipHeight,
                    printDialog.PrintableAreaWidth - clipWidth,
                    printDialog.PrintableAreaHeight - clipHeight));

                printDialog.PrintVisual(viewBox, description);
            }
        }

        private static System.Windows.Controls.Image VisualToImage(Visual visual)
        {
            // A direct cast throws on a Visual that is not a FrameworkElement, so the null check
            // only catches a null visual.
            var frameworkElement = (System.Windows.FrameworkElement)visual;
            if (frameworkElement == null)
            {
                return null;
            }

            var dc = Win32Pinvoke.GetDC(IntPtr.Zero);
            // The screen's horizontal DPI is used for both axes so the bitmap matches the screen's
            // pixel density.
            var dpiX = Win32Pinvoke.GetDeviceCaps(dc, LOGPIXELSX);
            // Fractional ActualWidth and ActualHeight are truncated by the int cast; a zero size
            // makes the bitmap constructor throw.
            var renderTargetBitmap = new RenderTargetBitmap((int)frameworkElement.ActualWidth, (int)frameworkElement.ActualHeight, dpiX, dpiX, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(visual);
            var image = new System.Windows.Controls.Image { Source = renderTargetBitmap };
            // The screen DC is released only after rendering; an exception above skips the
            // release.
            Win32Pinvoke.ReleaseDC(IntPtr.Zero, dc);
            return image;
        }

        private static void PrintAsText(Fields.IScreen screen, string description)
        {
            System.Windows.Controls.PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() != true)
            {
                return;
            }

            FixedDocument fixedDocument = new FixedDocument();
            // Only one FixedPage is produced, so rows past the printable height are cut off rather
            // than flowing to a second page.
            fixedDocument.DocumentPaginator.PageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);

            FixedPage fixedPage = new FixedPage()
            {
                Width = fixedDocument.DocumentPaginator.PageSize.Width,
                Height = fixedDocument.DocumentPaginator.PageSize.Height
            };

            var textBlock = new TextBlock()
            {
                FontFamily = new FontFamily("Courier New"),
                Margin = new Thickness(0, 50, 0, 0)
            };

            // Starting underline state
            var isUnderline = false;

            // This is the faster iterator, other one relies on getting individual line which is a bit slower
            for (int row = 0; row < screen.PsRows; row++)
            {
                var lineBuilder = new StringBuilder(screen.PsCols);
                // The builder is flushed at each attribute cell, so one row can become several
                // Runs with different underline settings.
                for (int col = 0; col < screen.PsCols; col++)
                {
                    var cell = screen.PS.Cell(row, col);
                    if (cell.IsAttribute)
                    {
                        // Text collected before the attribute keeps the underline state of the
                        // previous attribute; the new state applies only after.
                        var oldLine = new Run(lineBuilder.ToString());
                        if (isUnderline)
                        {
                            oldLine.TextDecorations = TextDecorations.Underline;
                        }
                        textBlock.Inlines.Add(oldLine);
                        // NOTE: Need padding space to separate the lines and preserve attribute spaces
                        textBlock.Inlines.Add(new Run(" "));
                        lineBuilder.Clear();
                        // Underline state carries across row ends and lasts until the next
                        // attribute cell.
                        isUnderline = cell.IsUnderlined;
                    }
                    else
                    {
                        // NOTE: Need to use Unicode value here or some chars ie. Indicators etc will not render
                        var unicodeChar = cell.Character;
                        // NOTE: Convert NUL to space
                        if (unicodeChar == '\x00')
                        {
                            unicodeChar = ' ';
                        }
                        // NOTE: Keep underlined spaces alive
                        if ((unicodeChar == ' ') && isUnderline)
                        {
                            // A non-breaking space keeps its underline, where a plain trailing
                            // space could lose it.
                            unicodeChar = '\xA0';
                        }
                        // NOTE: Convert display (invisible) to space
                        if (!cell.IsDisplay)
                        {
                            // This check comes last, so hidden cells print blank even if they were
                            // underlined.
                            unicodeChar = ' ';
                        }
                        lineBuilder.Append(unicodeChar);
                    }
                }

                // Remaining text on line
                if (lineBuilder.Length > 0)
                {
                    var lastLine = new Run(lineBuilder.ToString());
                    if (isUnderline)
                    {
                        lastLine.TextDecorations = System.Windows.TextDecorations.Underline;
                    }
                    textBlock.Inlines.Add(lastLine);
                }

                textBlock.Inlines.Add(new LineBreak());
            }

            // Next four lines are the way document is build
            // If anything is off nothing will be printed or the document display will fail
            // so make sure all are used and final PageContent is added to the Pages and then
            // the FixedDocument is added to the Paginator
            fixedPage.Children.Add(textBlock);
            var flowDocument = new PageContent();
            ((IAddChild)flowDocument).AddChild(fixedPage);
            fixedDocument.Pages.Add(flowDocument);
            printDialog.PrintDocument(fixedDocument.DocumentPaginator, description);
        }
    }
}
