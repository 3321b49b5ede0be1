/*
 * Prints SCS output through WPF. drawText and newLine collect strings into a list between startDoc
 * and endDoc, and endDoc turns that list into a one-paragraph FlowDocument sized from the
 * connection's paper settings, then hands its paginator to the subclass's PrintXpsDocument. The
 * density, distance and maximum overrides turn host commands into the inherited per-inch and
 * per-page fields; depending on m_bMaintainHostCPIandLPI and m_bHostPaperSize, they also update
 * g_HostPaperSize. Paper width and length are kept there as whole inches times 254, which the
 * density methods divide back to inches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
    public abstract class SCSXpsWriter : SCSWriter
    {
        private readonly bool m_bAutoFontSize;

        protected SCSXpsWriter(ILoggerFactory loggerFactory, Connection connection, IDispatcher dispatcher) : base(loggerFactory, connection)
        {
            this.Dispatcher = dispatcher;
            // True only when the configured SCS font size is exactly 0; it makes setMaxColumns and
            // setMaxLineCount take host maximums without the 132 and 66 caps.
            m_bAutoFontSize = connection.PrinterSCSFontSize == 0;
        }

        protected abstract void PrintXpsDocument(DocumentPaginator documentPaginator);

        protected IDispatcher Dispatcher { get; }

        private List<string> Lines { get; } = new List<string>();

        protected override bool startDoc()
        {
            // Clearing here keeps text from a previous document out of the next one.
            Lines.Clear();

            return true;
        }

        protected sealed override void endDoc()
        {
            double MillimetersToInches(int value)
            {
                return value / 25.4;
            }

            // Default is A4 portrait in WPF units of 96 per inch: 210 mm gives about 793.7 and 297
            // mm about 1122.5.
            var pageSize = new Size(MillimetersToInches(210) * 96, MillimetersToInches(297) * 96);

            // Each listed size sets its dimensions and jumps to the shared Default/A4 block; any
            // unlisted value reaches default and throws ArgumentOutOfRangeException.
            switch (Connection.PrinterPaperSize)
            {
                case PrinterPaperSizes.A3:
                    pageSize = new Size(MillimetersToInches(297) * 96, MillimetersToInches(420) * 96);
                    goto case PrinterPaperSizes.Default;
                case PrinterPaperSizes.A5:
                    pageSize = new Size(MillimetersToInches(148) * 96, MillimetersToInches(210) * 96);
                    goto case PrinterPaperSizes.Default;
                case PrinterPaperSizes.B4:
                    pageSize = new Size(MillimetersToInches(257) * 96, MillimetersToInches(364) * 96);
                    goto case PrinterPaperSizes.Default;
                case PrinterPaperSizes.B5:
                    pageSize = new Size(MillimetersToInches(182) * 96, MillimetersToInches(257) * 96);
                    goto case PrinterPaperSizes.Default;
                case PrinterPaperSizes.Executive:
                    pageSize = new Size(672, 1008);
                    goto case PrinterPaperSizes.Default;
                case PrinterPaperSizes.Ledger:
                    pageSize = new Size(1632, 1056);
                    goto case PrinterPaperSizes.Default;
                case PrinterPaperSizes.Legal:
                    pageSize = new Size(816, 1344);
                    goto case PrinterPaperSizes.Default;
                case PrinterPaperSizes.Letter:
                    pageSize = new Size(816, 1056);
                    goto case PrinterPaperSizes.Default;
                case PrinterPaperSizes.Custom:
                    // Configured width and length are multiplied by 96, so they are taken as
                    // inches.
                    var pageWidth = Connection.PrinterPaperWidth * 96;
                    var pageHeight = Connection.PrinterPaperLength * 96;
                    pageSize = new Size(pageWidth, pageHeight);
                    goto case PrinterPaperSizes.Default;
                default:
                    throw new ArgumentOutOfRangeException();
                case PrinterPaperSizes.Default:
                case PrinterPaperSizes.A4:
                    // Example: Letter with Landscape makes IsPrinterOrientationLandscape return
                    // false, so 816 by 1056 becomes 1056 by 816; Portrait without host paper size
                    // keeps 816 by 1056.
                    if (!IsPrinterOrientationLandscape())
                    {
                        // Swap height and width
                        pageSize = new Size(pageSize.Height, pageSize.Width);
                    }
                    // One inch of padding on every side. The paginator applies it inside the page
                    // size below.
                    var pagePadding = new Thickness(96);

                    // Any configured size of zero or less prints at 9.
                    int printerFontSize = Connection.PrinterSCSFontSize;
                    if (printerFontSize <= 0) printerFontSize = 9;

                    // Need to invoke on dispatcher to make all this work.
                    Dispatcher.Invoke(() =>
                    {
                        // Create document.
                        var document = new FlowDocument
                        {
                            ColumnWidth = double.MaxValue,
                            PagePadding = pagePadding,
                            PageWidth = pageSize.Width,
                            PageHeight = pageSize.Height,
                            FontFamily = new FontFamily(Connection.PrinterFontName),
                            FontSize = printerFontSize
                        };

                        // Margins sit on the section, inside the page padding. Each is parsed as a
                        // whole number of inches, and a value that fails to parse or is not
                        // positive keeps the section's default.
                        var section = new Section();
                        var margin = section.Margin;

                        int intentTo;
                        if (int.TryParse(Connection.PrinterTopMargin, out intentTo) && intentTo > 0) margin.Top = intentTo * 96;
                        if (int.TryParse(Connection.PrinterBottomMargin, out intentTo) && intentTo > 0) margin.Bottom = intentTo * 96;
                        if (int.TryParse(Connection.PrinterLeftMargin, out intentTo) && intentTo > 0) margin.Left = intentTo * 96;
                        if (int.TryParse(Connection.PrinterRightMargin, out intentTo) && intentTo > 0) margin.Right = intentTo * 96;

                        section.Margin = margin;

                        var paragraph = new Paragraph();
                        // Every collected string, including the NewLine entries that newLine adds,
                        // becomes one Run in one paragraph; no other line breaks are inserted.
                        paragraph.Inlines.AddRange(Lines.Select(line => new Run(line)));
                        section.Blocks.Add(paragraph);
                        document.Blocks.Add(section);

                        // Configure paginator for page size.
                        var paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
                        // Letter, for example, gives 816 by 1056 when it
                        // is not swapped.
                        paginator.PageSize = new Size(pageSize.Width, pageSize.Height);

                        // The paginator is passed to the subclass inside the dispatcher callback,
                        // so printing uses the document on the thread that created it.
                        PrintXpsDocument(paginator);
                    });
                    break;
            }
        }

        protected override void drawText(string text)
        {
            this.Lines.Add(text);
        }

        protected override void newLine()
        {
            base.newLine();
            // The line break is recorded only when checkNewPage returns true; otherwise newLine
            // leaves the list unchanged.
            if (!checkNewPage()) return;

            this.Lines.Add(Environment.NewLine);
        }

        protected override void setCharDensity(int iDensity)
        {
            base.setCharDensity(iDensity);

            // Mapping is skipped unless m_bMaintainHostCPIandLPI or m_bHostPaperSize is set;
            // base.setCharDensity still runs first either way.
            if (!m_bMaintainHostCPIandLPI && !m_bHostPaperSize) return;

            // 5, 10, 12 and 15 map to themselves, 255 maps to 10, and any other value leaves
            // m_iColsPerInch as it was.
            switch (iDensity)
            {
                case 5:
                    m_iColsPerInch = 5;
                    break;
                case 10:
                    m_iColsPerInch = 10;
                    break;
                case 12:
                    m_iColsPerInch = 12;
                    break;
                case 15:
                    m_iColsPerInch = 15;
                    break;
                case 255:
                    m_iColsPerInch = 10;
                    break;
            }

            // Integer division drops fractions: a width stored as 2032 gives 8 inches, so 12
            // characters per inch yields 96 columns.
            if (g_HostPaperSize.sPaperWidth > 0)
                m_iColsPerPage = g_HostPaperSize.sPaperWidth / 254 * m_iColsPerInch;
        }

        protected override void setLineDensity(int iDensity)
        {
            if (!m_bMaintainHostCPIandLPI && !m_bHostPaperSize) return;

            // 8 and 9 swap to 9 and 8, 12 gives 6 and 18 gives 4; 10, 11 and other values keep the
            // current lines per inch. Unlike setLineDistance, this does not recompute
            // m_iLinesPerPage.
            switch (iDensity)
            {
                case 8:
                    m_iLinesPerInch = 9;
                    break;
                case 9:
                    m_iLinesPerInch = 8;
                    break;
                case 10:
                case 11:
                    break;
                case 12:
                    m_iLinesPerInch = 6;
                    break;
                case 18:
                    m_iLinesPerInch = 4;
                    break;
            }
        }

        protected override void setLineDistance(int iDistance)
        {
            if (!m_bMaintainHostCPIandLPI && !m_bHostPaperSize) return;

            // 270, 150 and unlisted distances keep the current lines per inch but still recompute
            // the page below.
            switch (iDistance)
            {
                case 270:
                case 150:
                    break;
                case 30:
                    m_iLinesPerInch = 48;
                    break;
                case 60:
                    m_iLinesPerInch = 24;
                    break;
                case 120:
                    m_iLinesPerInch = 12;
                    break;
                case 180:
                    m_iLinesPerInch = 8;
                    break;
                case 240:
                    m_iLinesPerInch = 6;
                    break;
                case 360:
                    m_iLinesPerInch = 4;
                    break;
                case 570:
                    m_iLinesPerInch = 1;
                    break;
            }

            // Example: a length stored as 2794 is 11 inches, so distance 240 (6 lines per inch)
            // gives 66 lines; the bSpecial set here is cleared again by setMaxLineCount.
            if (g_HostPaperSize.sPaperLength > 0)
            {
                g_HostPaperSize.bSpecial = true;
                m_iLinesPerPage = g_HostPaperSize.sPaperLength / 254 * m_iLinesPerInch;
            }
        }

        protected override void setMaxColumns(int iMax)
        {
            // With automatic font size and no host paper size, the host maximum is used as is,
            // returning early if unchanged so g_HostPaperSize is not refreshed. A fixed font size
            // without host paper size caps at 132 (198 becomes 132), and host paper size takes any
            // value.
            if (m_bAutoFontSize && !m_bHostPaperSize)
            {
                if (m_iColsPerPage == iMax) return;
                m_iColsPerPage = iMax;
            }
            else if (!m_bHostPaperSize && iMax > 132)
                m_iColsPerPage = 132;
            else
                m_iColsPerPage = iMax;

            // Copies the current column and line counts and densities so g_HostPaperSize matches
            // them.
            if (m_bMaintainHostCPIandLPI)
            {
                g_HostPaperSize.iColCnt = m_iColsPerPage;
                g_HostPaperSize.iColsPerInch = m_iColsPerInch;
                g_HostPaperSize.iLineCnt = m_iLinesPerPage;
                g_HostPaperSize.iLinesPerInch = m_iLinesPerInch;
            }
        }

        protected override void setMaxLineCount(int iMax)
        {
            g_HostPaperSize.bSpecial = false;

            // Same rule as setMaxColumns with a cap of 66 lines, but with no early return for an
            // unchanged value.
            if (m_bAutoFontSize && !m_bHostPaperSize)
                m_iLinesPerPage = iMax;
            else if (!m_bHostPaperSize && iMax > 66)
                m_iLinesPerPage = 66;
            else
                m_iLinesPerPage = iMax;
        }

        protected override void setPageSize(int iWidth, int iHeight)
        {
            base.setPageSize(iWidth, iHeight);

            // Sizes arrive in units of 1440 per inch and are truncated to whole inches before
            // columns and lines are computed, then stored back times 254. Example: 12240 by 15840
            // gives 8 by 11 inches, 8 × m_iColsPerInch columns, and stored values 2032 and 2794.
            g_HostPaperSize.sPaperWidth = (short)(iWidth / 1440);
            g_HostPaperSize.sPaperLength = (short)(iHeight / 1440);

            m_iColsPerPage = g_HostPaperSize.sPaperWidth * m_iColsPerInch;
            m_iLinesPerPage = g_HostPaperSize.sPaperLength * m_iLinesPerInch;

            g_HostPaperSize.sPaperWidth = (short)(g_HostPaperSize.sPaperWidth * 254);
            g_HostPaperSize.sPaperLength = (short)(g_HostPaperSize.sPaperLength * 254);
        }

        /// <summary>
        /// Maps the configured orientation to the flag endDoc uses to decide whether to swap width
        /// and height. In Auto, 100 columns or fewer selects the non-swapping branch unless the
        /// host paper size is used. Unlisted values return true.
        /// </summary>
        private bool IsPrinterOrientationLandscape()
        {
            switch (Connection.PrinterOrientation)
            {
                case PrinterOrientations.Portrait:
                    return !m_bHostPaperSize;
                case PrinterOrientations.Landscape:
                    return false;
                case PrinterOrientations.Auto:
                    return !m_bHostPaperSize && m_iColsPerPage <= 100;
                default:
                    return true;
            }
        }
    }
}
